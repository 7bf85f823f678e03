/*
 * Pachinko mini-game change that adds a total win to the asynchronous base.
 */
using CodeStage.AntiCheat.ObscuredTypes;

public class PersistedDataChangeInfoMiniGamePachinko : PersistedDataChangeInfoMiniGameBase
{
  const int countOfBalls = 10;

  public double _totalWin;
}
