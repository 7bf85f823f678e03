/*
 * Synchronous change record that holds a count of invited friends.
 */
using CodeStage.AntiCheat.ObscuredTypes;

public class PersistedDataChangeInfoFacebookInvite : PersistedDataChangeInfoBase
{
  public int  friendsInvited;

  public PersistedDataChangeInfoFacebookInvite() : base()
  {
    _isAsync = false;
  }
}
