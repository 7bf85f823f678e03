/*
 * Base class for change records. It holds the result codes and the async flag that each subclass
 * constructor sets. It also holds an id and user data, and PrepareChange does nothing here.
 */
using CodeStage.AntiCheat.ObscuredTypes;

public class PersistedDataChangeInfoBase
{
  public const int RESULT_UNSET = -5;
  public const int RESULT_OOS = -4;
  public const int RESULT_RETRY = -3;
  public const int RESULT_SUCCESS = 0;
  public bool _isAsync = false;
  public ulong _cid;
  public string _userData;

  public virtual void PrepareChange()
  {

  }
}
