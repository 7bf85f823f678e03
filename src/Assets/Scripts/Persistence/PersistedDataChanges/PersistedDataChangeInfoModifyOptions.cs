/*
 * Synchronous change record that saves the music and sound on/off settings.
 */
using CodeStage.AntiCheat.ObscuredTypes;
public class PersistedDataChangeInfoModifyOptions : PersistedDataChangeInfoBase
{
  public bool _music;
  public bool _sounds;

  public PersistedDataChangeInfoModifyOptions() : base()
  {
    _isAsync = false;
  }
}
