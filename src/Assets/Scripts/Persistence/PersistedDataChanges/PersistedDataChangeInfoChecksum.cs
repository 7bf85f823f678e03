/*
 * Synchronous change record that carries a single checksum string.
 */
using CodeStage.AntiCheat.ObscuredTypes;
public class PersistedDataChangeInfoChecksum : PersistedDataChangeInfoBase
{
  public string _checksum;

  public PersistedDataChangeInfoChecksum() : base()
  {
    _isAsync = false;
  }
}
