/*
 * Records a Facebook connection or info update (time, id, friend count) as a synchronous change.
 * GiftForConnection builds the coin gift for connecting. The gift is client-only and bypasses gift
 * limits, and its guid and amount come from the brain's game constants.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using ZENLANIX.Data;
using SimpleFramework.Data;
using TwoWayUI.Constants;

public class PersistedDataChangeInfoFacebook : PersistedDataChangeInfoBase
{
  public enum Action
  {
    ConnectToFacebook,
    InfoUpdate
  }

  public Action _action;
  public DateTime _actionTime;
  public string _fbId;
  public int _numFriends;

  public PersistedDataChangeInfoFacebook() : base()
  {
    _isAsync = false;
  }

  public static FreeGifts GiftForConnection( Brain brain, DateTime creationTime )
  {
    var gift = new FreeGifts()
    {
      giftDescription = "Thanks for connecting to Facebook!",
      giftGuid = brain._gameConsts.ON_CONNECTED_GIFT_GUID,
      giftSource = TrackingEventSub1.fb_connect.ToString(),
      isClientOnly = true,
      bypassGiftLimits = true,
      prizeId = 1001, // 1001 == coins
      quantity = brain._gameConsts.ON_CONNECTED_COIN_BONUS
    };

    // The creation date comes from the caller's time instead of being read from a clock here.
    gift.createdDate = creationTime;

    return gift;
  }
}
