/*
 * Works out coin bonus and gift amounts from a tuning array, a collection item count and the
 * Facebook login state. The three gift getters each scale GetProgressionBonus by one of the
 * constants. GetBonusTime picks the hourly collect time from tuning data by VIP support and payer
 * status.
 */
using UnityEngine;
using Wellezo.Core.FriendManager;

public class BonusModel
{
	public const float BONUS_COINS_PER_COLLECTION_ITEM = 1000;
	public const float COIN_GIFT_AMT_MOD = 0.1f;
	public const float COIN_FEEDGIFTBACK_AMT_MOD = 0.075f;

	private Brain _brain;

	public BonusModel(Brain brain)
	{
		_brain = brain;
	}

	private float[] GetTuning()
	{
		return null;
	}

	public int GetTotalFriends()
	{
		return 0;
	}

	public bool GetFbLoggedIn()
	{
		return SocialNetworkFacebook._loggedIn;
	}

	public int GetCollectionItems() 
	{
		return 0;
	}

	public int GetTotalFriendsCapped() // The total friends used for equation calculations has a cap.
	{
		return Mathf.Min(GetTotalFriends(), Mathf.RoundToInt(GetTuning()[10]));
	}

	/// <summary>
	/// Returns the raw count as text while it is below the rounded cap, and "MAX" once it reaches
	/// the cap. With a cap of 50, 49 friends gives "49" and 50 gives "MAX".
	/// </summary>
	public string GetTotalFriendsCappedStr() // The total friends used for equation calculations has a cap of arg[10].
	{
		float[] tuning = GetTuning();
		int totalFriends = GetTotalFriends();
		int totalFriendsCap = Mathf.RoundToInt(tuning[10]);
		if (totalFriends < totalFriendsCap)
		{
			return totalFriends.ToString();
		}
		return "MAX";
	}

	public float GetFriendBonus()
	{
		return 0;
	}

	/// <summary>
	/// Sums a quadratic collection term, a linear social term, a flat build offset and a login
	/// bonus, then rounds. With 20 items, scaler 10, point bonus 50, social base 5, offset 100 and
	/// no login: (20/10)^2*50/100 = 2, times 100 is 200, plus 100 plus 100 gives 400.
	/// </summary>
	public float GetProgressionBonus(int collxLevelMod = 0)
	{
		float collectionItems = GetCollectionItems() + collxLevelMod;
		bool bFbLoggedIn = GetFbLoggedIn();
		float[] tuning = GetTuning();
		float buildOffset = tuning[5];
		int fbLoggedInBonus = bFbLoggedIn ? Mathf.RoundToInt(tuning[6]) : 0;
		float collectionBonusScaler = tuning[7];
		float socialBase = tuning[8];
		float collectionPointBonus = tuning[9];

		float base1 = (Mathf.Pow(collectionItems / collectionBonusScaler, 2) * collectionPointBonus) / 100;
		float base2 = (collectionItems * socialBase);
		float base3 = buildOffset;
		float base4 = fbLoggedInBonus;
		// The quadratic term is rounded to a whole number before it is multiplied by 100, so it
		// moves only in steps of 100.
		float base1w = (Mathf.Round(base1) * 100);
		float probaUnrounded = base1w + base2 + base3 + base4;
		float probaRounded = Mathf.Round(probaUnrounded);

		return probaRounded;
	}

	public float GetFreeCoinReqGiftAmount()
	{
		return GetProgressionBonus() * COIN_GIFT_AMT_MOD;
	}

    public float GetFreeCoinFeedGiftAmount()
    {
        return GetProgressionBonus() * COIN_GIFT_AMT_MOD;
    }

    public float GetFreeCoinFeedGiftBackAmount()
    {
        return GetProgressionBonus() * COIN_FEEDGIFTBACK_AMT_MOD;
    }

	/// <summary>
	/// Only a player who is both a payer and has VIP support gets the payer interval. Everyone else
	/// gets the regular one.
	/// </summary>
	public static float GetBonusTime (Brain brain)
	{
		return (float)((brain._vipManagerModel.IsVipSupported() && brain.IsPayer())
		? 	TuningDataManager._data.hourlyCollectTimePayer
		:	TuningDataManager._data.hourlyCollectTime);
	}
}
