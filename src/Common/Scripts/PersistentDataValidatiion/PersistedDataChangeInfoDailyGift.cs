/*
 * Synchronous change record for collecting the daily gift, with the collection time and a time
 * offset.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;

public class PersistedDataChangeInfoDailyGift : PersistedDataChangeInfoBase
{
  public DateTime _collectionTime;
  public TimeSpan _timeOffset;

  public PersistedDataChangeInfoDailyGift() : base()
  {
    _isAsync = false;
  }
}
