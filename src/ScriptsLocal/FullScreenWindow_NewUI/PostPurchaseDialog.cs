/*
 * Fills a purchase confirmation with the coins and VIP points a package awarded, the current and
 * next VIP tier, and a progress bar. Set must run before showing. It puts the bar at the points
 * held before the purchase. AfterShow then sets it to the current points. At max level, the
 * next-tier slot repeats the current tier and is labelled MAX LEVEL.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PostPurchaseDialog : FullScreenWindow 
{
	public TextBoxProxy _title;
	public TextBoxProxy _buttonLabel;

	[Header("Coins")]
	public TextBoxProxy _coinAmount;

	[Header("VIP Status")]
	public TextBoxProxy _awardedText;
	public TextBoxProxy _toNextText;
	public ProgressBarControl _progressBar;
	public VIPLevelView _currentVIP;
	public VIPLevelView _nextVIP;
	public GameObject _vipLevelUpHighlight;

	private const string _awarededVIPStr = "+{0} VIP POINTS";
	private const string _toNextVIPStr = "{0} VIP POINTS TO NEXT TIER";

	[Serializable]
	public class VIPLevelView
	{
		public Image _image;
		public TextBoxProxy _name;
	}

	public void CloseButtonOnClick()
	{
		Hide();
	}

	public void Set(IAPPackageData package)
	{
		var vipModel = Brain.instance._vipManagerModel;
		var vipManagerView = VipManagerView.instance;

		int coins = (int)package.FinalCoinAmount(vipModel);
		int currentLevel = vipModel.GetCurrentLevel();
		// At max level, the points-to-next text is left empty.
		bool maxLevel = currentLevel == vipModel.GetMaxLevel();

		_coinAmount.text = coins.ToString("##,#");
		_awardedText.text = String.Format(_awarededVIPStr, package.GetFinalVIPPointsAmount().ToString("##,#"));
		
		if (_toNextText != null)
		{
			if (maxLevel)
			{
				_toNextText.text = string.Empty;
			}
			else
			{
				_toNextText.text = string.Format(
					_toNextVIPStr, (vipModel.GetPointsForNextLevel() - vipModel.GetCurrentPointsForLevel()).ToString("N0")
				);
			}
		}

		_currentVIP._image.sprite = vipManagerView.GetBigSpriteForVipLevel(currentLevel);
		_currentVIP._name.text = string.Format(
			"<#{0}DC>{1}</color>", vipManagerView.GetTextColorHexForLevel(currentLevel), vipModel.GetNameForVipLevel(currentLevel).ToUpper()
		);

		if (!maxLevel)
		{
			_nextVIP._image.sprite = vipManagerView.GetBigSpriteForVipLevel(currentLevel + 1);
			_nextVIP._name.text = string.Format(
				"<#{0}DC>{1}</color>", vipManagerView.GetTextColorHexForLevel(currentLevel + 1), vipModel.GetNameForVipLevel(currentLevel + 1).ToUpper()
			);
		}
		else
		{
			_nextVIP._image.sprite = vipManagerView.GetBigSpriteForVipLevel(currentLevel);
			_nextVIP._name.text = "MAX LEVEL";
		}

		if(_progressBar != null)
		{
			_progressBar.SetValueRange(0, vipModel.GetPointsForNextLevel());
			// Points within the level minus the awarded points, so the bar first shows where the
			// player stood before buying.
			_progressBar.SetValue(vipModel.GetCurrentPointsForLevel() - package.GetFinalVIPPointsAmount(), true);
		}

		if (_vipLevelUpHighlight != null)
		{
			// A negative result means the award was larger than the points now held in this level,
			// so it crossed a tier; e.g. 300 points held after a 500-point award gives -200.
			if (vipModel.GetCurrentPointsForLevel() - package.GetFinalVIPPointsAmount() < 0.0f)
			{
				// they leveled up
				_vipLevelUpHighlight.SetActive(true);
			}
			else
			{
				_vipLevelUpHighlight.SetActive(false);
			}
		}
	}

	protected override void AfterShow()
	{
		base.AfterShow();

		if(_progressBar != null)
		{
			var vipModel = Brain.instance._vipManagerModel;
			// Sets the bar to the current points after the window is shown, moving it from the
			// pre-purchase value set in Set.
			_progressBar.SetValue(vipModel.GetCurrentPointsForLevel(), false);
		}
	}
}
