/*
 * A serializable holder edited in the inspector, with no logic of its own: resource path strings
 * grouped by lobby, slot machine, dialogs and VIP, plus one art-and-colour entry per VIP level.
 * Some views come as phone and tablet pairs, such as topBar and topBarTablet, or phone and tablet.
 */
using System;
using UnityEngine;

// The resource paths of the views the game loads (set in the game-settings view), and the VIP levels' art.
[Serializable]
public class PrefabFootprintConfig
{
	/// <summary>
	/// Art and colours for one VIP level; both colours start as white.
	/// </summary>
	[Serializable]
	public class VipLevelSettings
	{
		public Sprite _badge;
		public Sprite _badgeSmall;
		public Sprite _border;
		public Color _color = Color.white;
		public Color _textColor = Color.white;
	}

	[Header("Lobby")]
	public string topBar;
	public string topBarTablet;
	public string bottomBar;
	public string bottomBarTablet;
	public string sideBar;
	public string tiledLobby;
	public string winNotifications;
	public string themeLoadingAnimation;
	public string downloadingAnimation;

	[Header("Slot machine")]
	public string phone;
	public string tablet;
	/// <summary>
	/// Unlike the strings around it, this is a direct asset reference, not a resource path.
	/// </summary>
	public BigWinTextSkin genericBigWin;
	public string slotsProgressiveCounter;
	public string coinFountain;
	public string levelUp;
	public string paytable;
	public string betInterstitial;

	[Header("Dialogs")]
	public string generic;
	public string options;
	public string coinStore;
	public string coinStorePostPurchase;
	public string giftBox;
	public string dailyBonus;
	public string hourlyBonusPopup;
	public string rateUs;
	public string cloudSync;
	public string deviceGuidConflict;
	public string newGameUnlockedScreen;
	public string progressiveWinDialogPhone;
	public string progressiveWinDialogTablet;
	public string identityScreen;
	public string rankScreen;
	public string resultsScreen;

	[Header("VIP")]
	public string vipMain;
	public string vipPopUp;
	public string vipLevelInfoPrefab;
	/// <summary>
	/// Starts as an empty array rather than null, so it can be looped over without a null check.
	/// </summary>
	public VipLevelSettings[] _vipLevelSettings = new VipLevelSettings[0];
}
