/*
 * Stores chosen free-spin multipliers in the brain's generic key-value collection. SetMultipliers
 * writes the same value under both keys, and ResetMultipliers removes only the starting key. The
 * constructor is not overridden, so _isAsync stays false from the base.
 */
using ZENLANIX.Data;

public class PersistedDataChangeInfoCustomFreeSpinsMultiplier : PersistedDataChangeInfoBase
{
  public static string STARTING_OPTION_KEY = "free_spins_with_multiplier_starting_option";
  public static string BETWEEN_SPINS_OPTION_KEY = "free_spins_multiplier_between_spins_option";
  
  public FreeSpinsWithMultipliers.Multipliers _multipliers;

  public static void SetMultipliers( Brain brain, FreeSpinsWithMultipliers.Multipliers multipliers )
  {
    var collection = brain.GetGenericKeyValueCollection();
    collection.Set( STARTING_OPTION_KEY, multipliers );
    // The between-spins option is written with the same multipliers as the starting option.
    collection.Set( BETWEEN_SPINS_OPTION_KEY, multipliers );
  }

  public static void ResetMultipliers( Brain brain )
  {
    var collection = brain.GetGenericKeyValueCollection();
    collection.Remove( STARTING_OPTION_KEY );
  }
}
