/*
 * Asynchronous base for mini-game changes: the last bet, tournament state and data, and the theme
 * played.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using SimpleFramework.Data;

public class PersistedDataChangeInfoMiniGameBase : PersistedDataChangeInfoBase
{
  public double _lastBetAmount;
  public bool _inTournament;
  public Tournament _tournamentData;
  public string _theme;

  public PersistedDataChangeInfoMiniGameBase() : base()
  {
    _isAsync = true;
  }
}
