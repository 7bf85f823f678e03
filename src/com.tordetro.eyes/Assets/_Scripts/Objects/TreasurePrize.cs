/*
 * Holds one configured prize and hands it out to the player. The static GivePrize and its model
 * helpers change only game state on Brain. The instance GivePrize picks a method for the prize
 * type, which plays the matching animation when SyncType includes View and calls the same model
 * helper when it includes Model. Coins, experience, VIP points, max bet and keys are handled; any
 * other type logs an error and changes nothing. When _view is set, it receives the amount text for
 * display.
 */
using UnityEngine;

public class TreasurePrize : FCMonoBehaviour {
	[Multiline]
	public string			_description				= string.Empty;

	public TreasurePrizeType _type;
	public double			_quantity;
	/// <summary>
	/// When false, the coin path does nothing at all, neither view nor model.
	/// </summary>
	public bool				_giveCoinPrize;
	
	public string			_name;
	
	public tk2dSprite		_sprite;
	
	[HideInInspector] public TreasurePrizeAnimator _view;

	public void SetQuantity(double quantity, bool addCoinsToBank) {
		this._quantity = quantity;
		this._giveCoinPrize = addCoinsToBank;
	}

	#region Model-only API.
	public static void GivePrize(Brain brain, TreasurePrizeType type, double quantity) {
		// Every type, unknown ones included, gets a handler, so this always ends in a call.
		System.Action<Brain, double> givePrize = null;
		switch (type) {
			case TreasurePrizeType.CoinVariableAmount: {
				givePrize = GiveCoinsModel;
				break;
			}
			case TreasurePrizeType.ExperienceVariableAmount: {
				givePrize = GiveExperienceModel;
				break;
			}
			case TreasurePrizeType.VIPPoints: {
				givePrize = GiveVIPPointsModel;
				break;
			}
			case TreasurePrizeType.MaxBet: {
				givePrize = GiveMaxBetModel;
				break;
			}
			case TreasurePrizeType.Key: {
				givePrize = GiveKeyModel;
				break;
			}
			default: {
				givePrize = GiveUnknownModel;
				break;
			}
		}
		if (givePrize != null) {
			givePrize(brain, quantity);
		}
	}

	private static void GiveCoinsModel(
								Brain	brain,
								double	quantity) {
		brain._credits.AddCredits(quantity);
	}

	private static void GiveExperienceModel(
								Brain	brain,
								double	quantity) {
		brain._xp.AddExperienceRaw(quantity);
	}

	private static void GiveVIPPointsModel(
								Brain	brain,
								double	quantity) {
		brain._vipManagerModel.AddPointsNoMult(
								(float) quantity,
								TrackingEventSub2.level_up, ServerTimeManager.instance.GetServerTimeUtcNow(false));
	}

	private static void GiveMaxBetModel(
								Brain	brain,
								double	quantity) {
		// The quantity is ignored; the max-bet award is the bet list update itself.
		brain._slotMachineModel.UpdateBetAmounts(true);
	}

	private static void GiveKeyModel(
								Brain	brain,
								double	quantity) {
		// Truncates toward zero, so 2.7 gives 2 keys.
		brain._keyManager.AddKeys((int) quantity);
	}

	private static void GiveUnknownModel(
								Brain	brain,
								double	quantity) {
		
	}
	#endregion

	public static string GetNameForPrize(TreasurePrizeType prizeType) {
		if (IsCoinGift(prizeType)) {
			return "Coins";
		}
		if (prizeType == TreasurePrizeType.ExperienceVariableAmount) {
			return "Experience";
		}
		if (prizeType == TreasurePrizeType.Key) {
			return "Key";
		}
		if (prizeType == TreasurePrizeType.VIPPoints) {
			return "VIP Points";
		}
		return "Prize";
	}

	/// <summary>
	/// Same as the one-argument overload, except that keys become plural above one.
	/// </summary>
	public static string GetNameForPrize(TreasurePrizeType prizeType, double quantity) {
		if (IsCoinGift(prizeType)) {
			return "Coins";
		}
		if (prizeType == TreasurePrizeType.ExperienceVariableAmount) {
			return "Experience";
		}
		if (prizeType == TreasurePrizeType.Key) {
			return (quantity > 1) ? "Keys" : "Key";
		}
		if (prizeType == TreasurePrizeType.VIPPoints) {
			return "VIP Points";
		}
		return "Prize";
	}

	public static bool IsCoinGift(TreasurePrizeType prizeType) {
		return prizeType == TreasurePrizeType.CoinVariableAmount;
	}

	private Brain _brain {
		get { return Brain.instance; }
	}

	/// <summary>
	/// onPrizeGiveCb is invoked only by the coin path, 1.5 seconds after the non-classic or lights
	/// animation starts, and at once by the unknown-type path; other types never call it.
	/// </summary>
	public void GivePrize(
								System.Action onPrizeGiveCb = null,
								SyncType syncType = SyncType.ModelView) {
		System.Action<System.Action, SyncType> givePrize = null;
		switch (_type) {
			case TreasurePrizeType.CoinVariableAmount: {
				givePrize = GiveCoins;
				break;
			}
			case TreasurePrizeType.ExperienceVariableAmount: {
				givePrize = GiveExperience;
				break;
			}
			case TreasurePrizeType.VIPPoints: {
				givePrize = GiveVIPPoints;
				break;
			}
			case TreasurePrizeType.MaxBet: {
				givePrize = GiveMaxBet;
				break;
			}
			case TreasurePrizeType.Key: {
				givePrize = GiveKey;
				break;
			}
			default: {
				givePrize = GiveUnknown;
				break;
			}
		}
		if (givePrize != null) {
			givePrize(onPrizeGiveCb, syncType);
		}
		return;
	}

	private void GiveCoins(
								System.Action	onPrizeGiveCb,
								SyncType		syncType) {
		if (!_giveCoinPrize) {
			return;
		}
		// SyncType is tested as bit flags, so ModelView runs both the view block here and the
		// model block below.
		if (0 != (syncType & SyncType.View)) {
			Transform textT = (_view != null) ? _view.transform : transform;
			if (_view != null) {
				_view.ShowText(_quantity);
			}
			// Non-classic or lights themes spew coins into the visible balance; classic themes
			// without lights count the total up with looping coin audio instead.
			if (!GameSettings.instance._isClassic || GameSettings.instance._isLights) {
				Vector3 icons = Vector3.zero;
				if (SlotMachine.instance._model._isFreeSpinning) {
					// During free spins the spew aims at a fixed screen point instead of the zero
					// vector.
					icons = new Vector3(512, 300f, textT.position.z);
				}

				// The displayed balance is picked by free-spin state and credited here for display
				// only; the model is credited separately below.
				CreditBalance creditBalance = _brain._slotMachineModel._isFreeSpinning ?
								CreditBalance.instanceFreeSpin :
								CreditBalance.instanceTotalCredits;
				creditBalance.AddCredits(_quantity);
				SpewManager.instance.SpewCoinsLoop(1.5f, textT, Vector3.zero, creditBalance, icons);
				
				HelperMethods.CallAfterDelay(onPrizeGiveCb, 1.5f);

				if (GameSettings.instance._isLights) {
					UiManagerLights.instance.AnimateCredits(true);
					HelperMethods.CallAfterDelay(() => { UiManagerLights.instance.AnimateCredits(false); }, 3.5f);
				}
			} else {
				// Count-up speed is scaled by the last bet while a minigame runs, otherwise by a
				// configured default bet.
				double betAmountForCoinSpeed = (SlotMachine.instance._state == SlotMachine.State.MinigGame) ?
							SlotMachine.instance._model._lastBetAmount :
							GameSettings.instance._defaultBetAmountForCoinCountup;
				
				SpewManager.instance.LoopCoinAudio(
							CreditBalance.AnimationTimeForWinAmountSpew(
										_quantity,
										betAmountForCoinSpeed));
				
				CreditBalance.instanceTotalCredits.AddCredits(
							_quantity,
							false,
							false,
							CreditBalanceModel.Giver.Normal,
							string.Empty,
							betAmountForCoinSpeed);
			}
		}
		if (0 != (syncType & SyncType.Model)) {
			GiveCoinsModel(_brain, _quantity);
		}
	}

	private void GiveExperience(
								System.Action	onPrizeGiveCb,
								SyncType		syncType) {
		// The award is multiplied by the current VIP experience multiplier, so 100 with a
		// multiplier of 1.5 gives 150, and that larger value is both stored and shown.
		double expToExtraRewardPoints = (_quantity
									* Brain.instance._vipManagerModel.GetCurrentXpMultiplier());
		if (0 != (syncType & SyncType.Model)) {
			GiveExperienceModel(_brain, expToExtraRewardPoints);
		}
		if (0 != (syncType & SyncType.View)) {
			Transform textT = (_view != null) ? _view.transform : transform;
			Vector3 starExplosionLocation = ExpManager.instance.transform.position;
			if (ExpManager.instance._starT != null) {
				starExplosionLocation = ExpManager.instance._starT.position;
			}
			if (_view != null) {
				_view.ShowText(expToExtraRewardPoints);
				
				Vector3 textLocation = _view.transform.position;
				starExplosionLocation.z = textLocation.z;
			}
			// Depth difference between the text and the experience star, passed on so the spewed
			// stars travel at the right depth.
			float zOffset = textT.position.z - ((ExpManager.instance._starT != null) ? ExpManager.instance._starT.position.z : ExpManager.instance.transform.position.z);
			ExpManager.instance.AddFakeExperienceWithSpewingStars(
										expToExtraRewardPoints, textT, 5f, false,
										1.0f, false, 70f, 250f, false, -50.0f, zOffset);
			if (GameSettings.instance._isLights) {
				UiManagerLights.instance.AnimateLevel(true);
				HelperMethods.CallAfterDelay(() => { UiManagerLights.instance.AnimateLevel(false); }, 2.0f);
			}
		}
	}

	private void GiveVIPPoints(
								System.Action	onPrizeGiveCb,
								SyncType		syncType) {
		// VIP points are added with no multiplier and cast to float.
		if (0 != (syncType & SyncType.Model)) {
			GiveVIPPointsModel(_brain, _quantity);
		}
		if (0 != (syncType & SyncType.View)) {
			if (_view != null) {
				_view.ShowText(_quantity, " VIP");
			}
			VipManagerView.instance.AnimateVipPoints();
			return;
		}
	}

	private void GiveMaxBet(
								System.Action	onPrizeGiveCb,
								SyncType		syncType) {
		SlotMachineModel slotMachineModel = _brain._slotMachineModel;
		// Runs when either flag is set, so a view-only sync still changes the model.
		if ((0 != (syncType & SyncType.Model)) || (0 != (syncType & SyncType.View))) {
			GiveMaxBetModel(_brain, _quantity);

			// Resets the bet to the first index once the bet list has changed.
			SlotMachine.instance.ChangeBetIndex(0);

			if (_view != null) {
				// Shows the highest bet for the next level, the last element of that list.
				double[] betAmounts = BetAmountManager.GetBetAmountsForLevelAndTheme(_brain._xp._expLevel + 1);
				_view.ShowText(betAmounts[betAmounts.Length - 1]);
			}
		}
	}

	private void GiveKey(
								System.Action	onPrizeGiveCb,
								SyncType		syncType) {
		int numKeys = (int) _quantity;

		// Without a KeyManagerUI the view step is skipped, but the model still receives the keys.
		if (0 != (syncType & SyncType.View)) {
			if (KeyManagerUI.instance != null) {
				Vector3 sourcePosition = Vector3.zero;
				if (_view != null) {
					_view.ShowText(_quantity);
					sourcePosition = _view.transform.position;
					// When there is no _view, the keys fly from the origin.
					sourcePosition.z = 0f;
				}
				Vector3 destinationPosition = KeyManagerUI.instance._keyLocator.transform.position;
				destinationPosition.z = sourcePosition.z;

				// Computed before the model adds keys below, so it equals the current count plus
				// the award; it is applied when the animation finishes.
				int finalKeys = Brain.instance._keyManager._keys + numKeys;				
				
				KeyManagerUI.instance.AnimateKeys(sourcePosition, destinationPosition, numKeys, 1.0f,
											delegate {
												KeyManagerUI.instance.SetKeys(finalKeys);
											});
			}
		}
		if (0 != (syncType & SyncType.Model)) {
			GiveKeyModel(_brain, numKeys);
		}
	}

	private void GiveUnknown(
								System.Action	onPrizeGiveCb,
								SyncType		syncType) {
		// Nothing is awarded, and the callback runs at once so a caller waiting on it still
		// continues.
		FC.Debug.LogError("Prize type not determined.");
		GiveUnknownModel(_brain, _quantity);
		if (onPrizeGiveCb != null) {
			onPrizeGiveCb();
		}
	}
}
