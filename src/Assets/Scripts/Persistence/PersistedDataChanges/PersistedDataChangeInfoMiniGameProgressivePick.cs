/*
 * Progressive pick mini-game change that records the chest count and lives.
 */
using CodeStage.AntiCheat.ObscuredTypes;
public class PersistedDataChangeInfoMiniGameProgressivePick : PersistedDataChangeInfoMiniGameBase
{
  public int _chestsNumber;
  public int _lives;
}
