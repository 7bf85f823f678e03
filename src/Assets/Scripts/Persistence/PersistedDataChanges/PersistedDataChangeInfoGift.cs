/*
 * Records a gift action (claiming a gift box gift, claiming a tournament gift, or sending a
 * Facebook gift) with its time, gifts, prize type and sender. Unlike most change records here, it
 * runs asynchronously.
 */
using System;
using ZENLANIX.Data;

public class PersistedDataChangeInfoGift : PersistedDataChangeInfoBase
{
  public enum Action
  {
    ClaimGiftBoxGift,
    ClaimTournamentGift,
    SendFacebookGift
  }

  public Action _action;
  public DateTime _actionTime;
  public FreeGifts _gift;

  public bool _fbLoggedIn;
  public int _numFriends;

  public FreeGifts _tournamentGift1;
  public FreeGifts _tournamentGift2;

  public TreasurePrizeType _prizeType;
  public string _senderFbId;

  public PersistedDataChangeInfoGift() : base()
  {
    _isAsync = true;
  }
}
