using System;
using UnityEngine;

// The game's settings, read from the "game-settings" view: which flavour of the game runs (classic, lights, vacation),
// its themes and their unlock rules, the views it loads (footprint), animation and sound switches, start coins.
public class GameSettings : MonoBehaviour
{
	[Serializable]
	public class AnimationSettings
	{
		public bool _hasBigWinBanners = true;
		public bool _hasCoinAnimations = true;
		public bool _hasCoinsTextAnimations = true;
		public bool _hasCreditBalanceAnimations = true;
		public bool _hasFreeSpinSummaryBanner = true;
		public bool _bigWinCountUpTimeDependsOnAudioClipLength;
	}

	[Serializable]
	public class SoundSettings
	{
		// The reel spin sound bends its pitch down into the suspense sound instead of fading out.
		public bool _pitchTransitionToSuspenseSound;
	}

	// How a theme unlocks: at a player level and/or for keys. A theme without settings unlocks the default way.
	[Serializable]
	public class ThemeSpecificSettings
	{
		public SlotMachineLobbyConfig _theme;
		public int _unlockLevel;
		public int _unlockKeys;

		public bool RequiresLevel()
		{
			return _unlockLevel > 0;
		}

		public bool RequiresKeys()
		{
			return _unlockKeys > 0;
		}
	}

	// The bets offered in a theme instead of the tuning data's: "_betRange" lists bet indices, e.g. "0-4,6".
	[Serializable]
	public class BetRangeOverride
	{
		public string _theme;
		public string _betRange;
		public int defaultBetIndex;
	}

	public static GameSettings instance;

	[Header("Flavour")]
	public bool _isClassic;
	public bool _isLights;
	public bool _isSlotsVacation;

	[Header("Themes")]
	public SlotMachineLobbyConfig[] _themes = new SlotMachineLobbyConfig[0];
	public ThemeSpecificSettings[] _themeSpecificSettings = new ThemeSpecificSettings[0];
	public bool _allThemesUnlocked;
	public bool _unlockThemesByLevel;
	public BetRangeOverride[] _betRangeOverrides = new BetRangeOverride[0];

	[Header("Views")]
	public PrefabFootprintConfig _footprint = new PrefabFootprintConfig();
	public GameObject _customPaylines;
	public GameObject[] _customGameObjects = new GameObject[0];

	[Header("Lobby")]
	public bool _useTiledLobbyCustomScale;
	public Vector3 _tiledLobbyCustomScale = Vector3.one;
	public bool _useTiledLobbyCustomScaleTablet;
	public Vector3 _tiledLobbyCustomScaleTablet = Vector3.one;
	public bool _disableCardsAnimationRotations;
	public bool _usingUguiTags;
	public Vector3 _tagPos;
	public Vector3 _secondaryTagPos;

	[Header("Slot machine")]
	public SlotMachineSpinConfigAsset _spinConfig;
	public ReelSpinManager.ReelSpinManagerMode _reelSpinManagerMode;
	public AnimationSettings _animationSettings = new AnimationSettings();
	public SoundSettings _soundSettings = new SoundSettings();
	public AudioPlayerGlobalAudio _globalAudio;
	public float _coinAnimationTimeMulitiplier = 1f;
	public double _defaultBetAmountForCoinCountup = 100;
	public bool _confirmMaxBet;
	public bool _useInformationMessages;
	public bool _useCustomOverlayExpStars;
	public bool _noPrizesOnLevelUp;
	public bool _dailyBonusAnimate;

	[Header("Player")]
	public double startCoins = 100000;
	public float minVipProgressBarFill = 0.05f;

	void Awake()
	{
		instance = this;
	}

	public AudioPlayerGlobalAudio GetGlobalAudio()
	{
		return _globalAudio;
	}

	// The unlock settings of a theme, null when it has none.
	public ThemeSpecificSettings GetThemeSettings(string themeId)
	{
		foreach (ThemeSpecificSettings settings in _themeSpecificSettings)
		{
			if (settings != null && settings._theme != null && string.Equals(settings._theme._id, themeId, StringComparison.OrdinalIgnoreCase))
			{
				return settings;
			}
		}
		return null;
	}
}
