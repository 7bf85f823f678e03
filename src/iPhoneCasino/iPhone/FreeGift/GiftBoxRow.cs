/*
 * Shows one free gift in the gift box list and collects it when clicked. SetGift stores the gift
 * and fills in the title, the quantity text and the prize sprite. CollectOnClick asks the window's
 * GiftBoxModel to process the gift, which updates Brain data. It then plays a coin,
 * experience-star or key animation for the prize type and destroys the row, either at once or in
 * the animation's completion callback. The isCollecting flag blocks repeat clicks for as long as
 * the row exists.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class GiftBoxRow : MonoBehaviour
{
	/// <summary>
	/// Inspector pairing of a prize type with its icon; SetGift scans these entries by type.
	/// </summary>
	[Serializable]
	private struct PrizeTypeSprite
	{
		public TreasurePrizeType _prizeType;

		public Sprite _prizeSprite;
	}

	public Image _prizeImage;

	public TextBoxProxy _title;

	public TextBoxProxy _description;

	[SerializeField]
	private PrizeTypeSprite[] _prizeSprites;

	private bool isCollecting;

	public FreeGifts _gift
	{
		get;
		private set;
	}

	private DateTime _now
	{
		get
		{
			return DateTime.UtcNow;
		}
	}

	public void SetGift(FreeGifts gift)
	{
		_gift = gift;
		// prizeId is cast without a range check; a type with no matching entry leaves the image's
		// current sprite unchanged.
		TreasurePrizeType prizeType = (TreasurePrizeType)_gift.prizeId;
		_title.text = _gift.giftDescription;
		if ((ulong)gift.quantity > 0)
		{
			// For example, a quantity of 5000 gives "5,000 " followed by the lowercased prize name
			// in an English culture; N0 adds group separators and drops decimals.
			_description.text = string.Format("{0:N0} {1}", gift.quantity, TreasurePrize.GetNameForPrize(prizeType, (double)(ulong)_gift.quantity).ToLower());
		}
		else
		{
			_description.text = string.Empty;
		}
		if (_prizeImage != null)
		{
			// There is no break, so if several entries share a type the last one wins.
			for (int i = 0; i < _prizeSprites.Length; i++)
			{
				if (_prizeSprites[i]._prizeType == prizeType)
				{
					_prizeImage.sprite = _prizeSprites[i]._prizeSprite;
				}
			}
		}
	}

	public void CollectOnClick()
	{
		// The flag is set once and not cleared, so later clicks on this row are ignored, even
		// while its animation is still running.
		if (isCollecting)
		{
			return;
		}
		isCollecting = true;
		// One timestamp is taken so that verification and the model's claim use the same UTC time.
		DateTime now = _now;
		PDCVVerify(_gift, now);
		// The model has already granted the goods by the time the branches below run; they only
		// animate the result on screen.
		GiftBoxModel.Result result = GiftBoxWindow.instance._model.ProcessGift(_gift, now);
		if (result._success)
		{
			switch ((TreasurePrizeType)_gift.prizeId)
			{
			case TreasurePrizeType.CoinVariableAmount:
				// In classic mode the coins go straight to the visible balance with looping coin
				// audio, timed from quantity/10 (1000 coins gives 100), and the row is removed at
				// once.
				if (GameSettings.instance._isClassic)
				{
					SpewManager.instance.LoopCoinAudio(CreditBalance.AnimationTimeForWinAmountSpew((ulong)_gift.quantity, (float)(ulong)_gift.quantity / 10f));
					CreditBalance.instanceTotalCredits.AddCredits((ulong)_gift.quantity, false, false, CreditBalanceModel.Giver.Normal, string.Empty, (float)(ulong)_gift.quantity / 10f, 0f, false);
					UnityEngine.Object.Destroy(base.gameObject);
				}
				else
				{
					// Otherwise fake coins fly from the prize image to the total-credits display,
					// and the row is removed in the completion callback.
					SpewManager.instance.SpewFakeCoins((ulong)_gift.quantity, 0.5f, _prizeImage.transform, Vector3.zero, CreditBalance.instanceTotalCredits, 1f, false, delegate
					{
						// The callback may run after the row is already gone, so Unity's null
						// check guards the Destroy call.
						if (this != null && base.gameObject != null)
						{
							UnityEngine.Object.Destroy(base.gameObject);
						}
					});
				}
				break;
			case TreasurePrizeType.ExperienceVariableAmount:
			{
				if (!GameSettings.instance._isClassic)
				{
					ExpManager instance = ExpManager.instance;
					float z = _prizeImage.transform.position.z;
					// Falls back to the manager's own transform when no star target is set. The z
					// difference puts spawned stars at the prize image's depth.
					Vector3 position = (ExpManager.instance._starT != null) ? ExpManager.instance._starT.position : ExpManager.instance.transform.position;
					float starSpawnZBias = z - position.z;
					Action onComplete = delegate
					{
						if (this != null && base.gameObject != null)
						{
							UnityEngine.Object.Destroy(base.gameObject);
						}
					};
					instance.AddFakeExperienceWithSpewingStars((ulong)_gift.quantity, _prizeImage.transform, 5f, false, 1.0, false, 70f, 250f, false, -50f, starSpawnZBias, onComplete);
				}
				else
				{
					UnityEngine.Object.Destroy(base.gameObject);
				}
				break;
			}
			case TreasurePrizeType.Key:
			{
				// Keys fly from the prize image to the key counter, with both points forced to z
				// -20.
				Vector3 position2 = _prizeImage.transform.position;
				position2.z = -20f;
				Vector3 position3 = KeyManagerUI.instance._keyLocator.transform.position;
				position3.z = position2.z;
				// This is read after ProcessGift has added the keys, so the counter jumps to the
				// final total only when the animation ends.
				int newValue = Brain.instance._keyManager._keys;
				KeyManagerUI.instance.AnimateKeys(position2, position3, (int)(ulong)_gift.quantity, 0f, delegate
				{
					KeyManagerUI.instance.SetKeys(newValue);
					if (this != null && base.gameObject != null)
					{
						UnityEngine.Object.Destroy(base.gameObject);
					}
				});
				break;
			}
			// VIP points have no animation, so the row is removed straight away.
			case TreasurePrizeType.VIPPoints:
				if (this != null && base.gameObject != null)
				{
					UnityEngine.Object.Destroy(base.gameObject);
				}
				break;
			// Reached when the model succeeded for a type with no animation here, for example a
			// zero quantity of another type. The row stays in place.
			default:
				FC.Debug.LogError("Not supported gift type: " + _gift.prizeId);
				break;
			}
		}
		else
		{
			FC.Debug.LogError("Error Collecting Gift: " + result._errorMsg);
		}
	}

	private void PDCVVerify(FreeGifts gift, DateTime claimTime)
	{
	}
}
