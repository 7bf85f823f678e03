/*
 * Applies a free gift's reward to the player's Brain data. ProcessGift removes the gift from
 * FreeGiftManager, grants the goods for its prize type through AddGoods and reports the outcome to
 * the gift. GiftBoxRow reads the returned Result. A gift that is already claimed gets a default
 * Result with _success false.
 */
using System;

public class GiftBoxModel
{
	public class Result
	{
		public bool _success;

		public string _errorMsg;
	}

	private readonly Brain _brain;

	private readonly FreeGiftManager _freeGiftManager;

	public GiftBoxModel(Brain brain, FreeGiftManager freeGiftManager)
	{
		_brain = brain;
		_freeGiftManager = freeGiftManager;
	}

	public Result ProcessGift(FreeGifts gift, DateTime claimTime)
	{
		Result result = new Result();
		if (!gift.claimed)
		{
			// The gift is removed from the manager before the grant, so it stays out of the list
			// even if the grant fails.
			_freeGiftManager.ClaimFreeGift(gift);
			result = AddGoods(gift, claimTime);
			gift.ClaimGiftComplete(result._success);
		}
		return result;
	}

	private Result AddGoods(FreeGifts gift, DateTime claimTime)
	{
		Result result = new Result();
		result._success = true;
		TreasurePrizeType treasurePrizeType = (TreasurePrizeType)gift.prizeId;
		ulong num = gift.quantity;
		// A None type or a zero quantity succeeds without granting anything and without setting
		// claimed.
		if (treasurePrizeType == TreasurePrizeType.None || num == 0)
		{
			return result;
		}
		// claimed is set before granting and reset only in the unsupported-type branch.
		gift.claimed = true;
		switch (treasurePrizeType)
		{
		case TreasurePrizeType.CoinVariableAmount:
			_brain._credits.AddCredits(num, false, CreditBalanceModel.Giver.Normal, 0.0);
			break;
		case TreasurePrizeType.ExperienceVariableAmount:
			_brain._xp.AddExperienceRaw(num, false);
			break;
		case TreasurePrizeType.VIPPoints:
			// VIP points are added without a multiplier, tagged as a gift and stamped with
			// claimTime.
			_brain._vipManagerModel.AddPointsNoMult((float)num, TrackingEventSub2.gift, claimTime);
			break;
		case TreasurePrizeType.Key:
			_brain._keyManager.AddKeys((int)num, false);
			break;
		default:
			// Unsupported types show a message, return failure with an error text and set claimed
			// back to false.
			FC.Debug.LogError("todo: add support for " + treasurePrizeType + " in FreeGiftWindow");
			Brain.instance.ShowGenericInfoMessage("Oops, we don't support " + treasurePrizeType + " gifts. This is either a bug, or you need to update Jackpot Bonus Casino to the latest version.", null, "OK", "Jackpot Bonus Casino");
			result._errorMsg = "Error: we don't support " + treasurePrizeType + " gifts.";
			result._success = false;
			gift.claimed = false;
			break;
		}
		return result;
	}
}
