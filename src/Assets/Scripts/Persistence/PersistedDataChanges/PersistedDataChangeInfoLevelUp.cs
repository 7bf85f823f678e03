/*
 * Synchronous level-up change that carries tournament data, plus a key name for a pending
 * collection item.
 */
using CodeStage.AntiCheat.ObscuredTypes;

public class PersistedDataChangeInfoLevelUp : PersistedDataChangeInfoBase
{
  public const string KEY_PENDING_COLLECTION_ITEM = "pdcv_levelup_pending_collection_item";

  public Tournament _tournamentData;

  public PersistedDataChangeInfoLevelUp() : base()
  {
    _isAsync = false;
  }
}
