/*
 * Upgrades saves made by client version 40 or earlier; DataPersister.Start calls both methods.
 */
using System.Collections.Generic;

public static class Migrations
{
  /// <summary>
  /// Numbers inside the legacy enum range become their names, out-of-range numbers are dropped,
  /// other strings are kept, and duplicates merge.
  /// </summary>
  public static void UpdateLastPlayedAndUnlockedThemes(PersistedData data)
  {
    HashSet<string> updatedUnlockedMachines = new HashSet<string>();
    foreach (var machineString in data.unlockedMachines)
    {
      int machineEnumValue = -1;

      if (int.TryParse(machineString, out machineEnumValue)) // legacy numeric enum values are converted to their names
      {
        if (machineEnumValue >= 0 && machineEnumValue < (int)SlotMachineThemeTypeLegacy.END_ENUM)
        {
          string machineEnumString = ((SlotMachineThemeTypeLegacy)machineEnumValue).ToString();
          updatedUnlockedMachines.Add(machineEnumString);
        }
      }
      else
      {
        updatedUnlockedMachines.Add(machineString);
      }
    }
    data.unlockedMachines = updatedUnlockedMachines;
  }

  public static void UpdateLastDayPlayed(PersistedData data)
  {
    // A set last-played day is moved back one day.
    if (data.lastDayPlayed.IsSet())
    {
      data.lastDayPlayed = data.lastDayPlayed.AddDays(-1.0d);
    }
  }
}
