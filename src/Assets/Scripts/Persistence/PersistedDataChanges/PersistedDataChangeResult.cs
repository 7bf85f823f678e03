using CodeStage.AntiCheat.ObscuredTypes;
/// <summary>
/// Outcome of one persisted change, with separate player-facing and developer error texts.
/// </summary>
public class PersistedDataChangeResult
{
  public bool _success;
  public string _clientError;   // Error message made for player this time.
  public string _internalError; // Internal error for developer.
  public ulong _changeId;     // Index of the change needed.
  public int _numChanges;     // Number of changes that need to happen. 
}
