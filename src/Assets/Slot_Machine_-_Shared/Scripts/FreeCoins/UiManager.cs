/*
 * Switches the game between the lobby and a slot machine, opens full-screen windows, controls
 * which buttons accept input, and drives cloud-save reloads. A single instance is set in Awake and
 * reached through the static instance field. The fields _state, _parentState and
 * _inStateTransition are shared state that the show, hide and click-caching methods read and
 * write. Windows report opening and closing through FullScreenWindow events, which flip _state to
 * FullScreenWindow and back. Entering a machine goes HideLobbyAndLoadSlotMachine, then a download
 * or Resources load, then LoadSlotMachineAssetBundle, which configures the machine and calls
 * HideLobby; ShowLobby reverses this. Clicks that arrive while the UI is busy are deferred by
 * CacheSlotMachineButtonClick and replayed later.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System;

using UnityEngine;
using System.Collections;
using Vectrosity;
using JsonFx.Json;
using System.Security;

//https://docs.unity3d.com/ScriptReference/UI.Image.html
using UnityEngine.UI;
using UnityEngine.Assertions;
using DG.Tweening;
using Holoville.HOTween;

public class UiManager : MonoBehaviour
{
	/// <summary>
	/// ShowMessageRotation cycles through this many messages: the rotator taken modulo 3 gives 0,
	/// 1, 2, 0 and so on.
	/// </summary>
	private const int MAX_LINES_PLAYED_MESSAGES = 3; 
	
	public Canvas _canvas;
	public Camera _cameraUi;
	public MachineSymbolTutorial _machineSymbolTutorial;
	public AnimationCurve _bounceCurve;
	public AnimationCurve _easeInOutCurve;
	public AnimationCurve _easeInCurve;
	public AnimationCurve _easeOutCurve;
	public AnimationCurve _prizeMoveCurve;
	public AnimationCurve _prizeMoveCurveUp;
	public AnimationCurve _prizeScaleCurve;
	public AnimationCurve _prizeTextScaleCurveIn;
	public AnimationCurve _prizeTextScaleCurveOut;
	public AnimationCurve _textComeInCurve;
	/// <summary>
	/// Lobby configs keyed by lower-cased theme id and filled in Awake. When two configs share an
	/// id in any letter case, the first one in GameSettings order is kept.
	/// </summary>
	public Dictionary<string, SlotMachineLobbyConfig> _themeConfigs = new Dictionary<string, SlotMachineLobbyConfig>();

	/// <summary>
	/// Top-bar and bottom-bar lobby buttons, gathered in Awake and switched on or off together by
	/// SetUiButtonStatus.
	/// </summary>
	public List<tk2dFcButtonWrapper> _uiButtons;
	
	public SlotMachine _slotMachine;
	public SlotMachineModel _slotMachineModel;
	public UiManagerSlotMachine _slotMachineUi;
	public UIComponent _mainScreenMiddle;
	public Image _black;
	public Image _white;
	/// <summary>
	/// Set while the lobby and the slot machine swap places, and cleared by the completion code in
	/// HideLobby and ShowLobby. While it is true, GoBack swallows the back press and
	/// CacheSlotMachineButtonClick defers clicks until it drops.
	/// </summary>
	public bool _inStateTransition = false;
	
	/// <summary>
	/// The current screen: Lobby, SlotMachine, or FullScreenWindow while a window covers either of
	/// them. OnOtherUiClosed restores it from _parentState.
	/// </summary>
	public UiState _state;
	
	public UiState _lastState;
	/// <summary>
	/// The underlying screen, Lobby or SlotMachine. It stays set while a full-screen window is
	/// open, so closing the window knows which screen to return to.
	/// </summary>
	public UiState _parentState;

	/// <summary>
	/// Read by BackButtonPressed, BlackClicked, GoBack, EnterThemeDelayedCor and
	/// SetUiButtonsToProperStatus. A non-null value means a window is up, and the lobby buttons
	/// then stay off.
	/// </summary>
	public iWindow _currentFullScreenWindow;
	
	/// <summary>
	/// Only its y is used. HideLobby slides the lobby scroll rect to minus this y, so the default
	/// of -1000 sends the lobby to y = 1000.
	/// </summary>
	public Vector3 _lobbyPositionOut = new Vector3(0, -1000, 0);

	/// <summary>
	/// When set, TryShowingFullscreenWindow and BackButtonPressed invoke it before opening a window
	/// or running the back action. This class only reads it.
	/// </summary>
	public Action _pendingExpManagerStars = null;
	
	/// <summary>
	/// False while the reels are busy. SetSlotMachineButtonStatusForSpin toggles it, and on
	/// re-enable it runs the one click held in _onSlotMachineButtonEnableCallback. StartedDrag and
	/// StoppedDrag also require it.
	/// </summary>
	public bool _slotMachineButtonsEnabled = true;
	/// <summary>
	/// Holds a single deferred click. The add method assigns rather than combines, so a newer
	/// cached click replaces an older one.
	/// </summary>
	private Action _onSlotMachineButtonEnableCallback = null;
	/// <summary>
	/// Multicast listeners that run at the start of SpinReels and when ShowPaytable is about to
	/// open a paytable.
	/// </summary>
	private Action _onMakeAction = null;
	/// <summary>
	/// True while a CallAfterTransition coroutine is waiting. IsInLobby reports false during that
	/// time, so nothing treats the lobby as idle.
	/// </summary>
	private bool _callAfterTransition = false;

	/// <summary>
	/// Scales touch deltas by 768 divided by the real screen height. On a 1536-pixel-tall screen
	/// the ratio is 0.5, so a 20-pixel swipe adds 10 to the drag distance.
	/// </summary>
	private float _screenRatio = 0;
	
	public event Action<bool> _onBlackScreenChanged = null;
	public event Action _onLobbyShow = null;
	public event Action _onPaytableClosed = null;
	public event Action<SlotMachineThemeConfig> _onSlotMachineChanged = null;
	
	/// <summary>
	/// Guards OnDataLoaded so its setup runs only once. ResetDataCor clears it before announcing
	/// fresh data.
	/// </summary>
	public bool _loaded = false;
	public bool _enteringLobbyAnimationsPlaying = false;
	
	private PrefabFootprintConfig _footprint;
	
	/// <summary>
	/// Assigned in Awake. Static helpers such as IsInLobby and GetThemeLobbyConfig, and several
	/// methods here, go through it.
	/// </summary>
	public static UiManager instance = null;

	public bool _enterTournament = false;
	/// <summary>
	/// Fade tween for the black backdrop. It is killed before a new fade starts, so an unfinished
	/// fade does not compete with the new one for the image color.
	/// </summary>
	private Holoville.HOTween.Tweener _blackTween;
	/// <summary>
	/// The last requested backdrop state. SetBlackStatus returns early when asked for the same
	/// value, and StartedDrag refuses to begin a reel drag while it is true.
	/// </summary>
	public bool _blackStatus;
	
	[HideInInspector]
	public AudioSource _ambientMusic;
	[HideInInspector]
	public bool _ambientMusicStarted;
    /// <summary>
    /// Also true while a full-screen window covers the machine, because _parentState keeps
    /// SlotMachine while _state is FullScreenWindow.
    /// </summary>
    public bool InSlotMachine
    {
        get
        {
            if(_parentState == UiState.SlotMachine || _state == UiState.SlotMachine)
            {
                return true;
            }
            return false;
        }
    }

	/// <summary>
	/// Publishes the instance, builds the theme table, hooks the window open and close events, and
	/// gathers the lobby bar buttons. The buttons are left disabled until data loading and game
	/// loading finish.
	/// </summary>
	void Awake()
	{
		this._loaded = false;
		FC.Debug.Log ("UiManager Awake: " + Time.realtimeSinceStartup);
		instance = this;

		// This is computed before GetScreenSize is called on the next line, so it uses whatever
		// Brain._realScreenHeight holds at this moment.
		this._screenRatio = 768.0f / Brain._realScreenHeight;

        Brain.instance.GetScreenSize();

        foreach (SlotMachineLobbyConfig config in GameSettings.instance._themes)
		{
			// Keys are lower-cased so that GetThemeConfig and IsThemeValidForGame can match ids
			// written in any case.
			string id = config._id.ToLower();
			if (this._themeConfigs.ContainsKey(id))
			{
				continue;
			}
			this._themeConfigs.Add(id, config);
		}

		this._footprint = GameSettings.instance._footprint;

		// These are static events, so a window opening or closing anywhere switches _state through
		// OnOtherUiOpen and OnOtherUiClosed.
		FullScreenWindow._onOtherWindowClosed += OnOtherUiClosed;
		FullScreenWindow._onOtherWindowOpening += OnOtherUiOpen;
		
		this._cameraUi = CameraLocator.instance._ui;

		if (HelperMethods.IsApplicationPlaying())
		{
			this._uiButtons = new List<tk2dFcButtonWrapper>();
			for (int i = 0; i < LobbyTopBar.instance._buttons.Length; ++i)
			{
				this._uiButtons.Add(LobbyTopBar.instance._buttons[i]);
			}
			for (int i = 0; i < LobbyBottomBar.instance._buttons.Length; ++i)
			{
				this._uiButtons.Add(LobbyBottomBar.instance._buttons[i]);
			}	
			// The buttons start disabled. WaitForLoaded turns them on through
			// SetUiButtonsToProperStatus once loading is complete.
			this.SetUiButtonStatus(false);
		}
	}

	// Use this for initialization
	void Start () 
	{
		FC.Debug.Log ("UiManager Start: " + Time.realtimeSinceStartup);

		if (HelperMethods.IsApplicationPlaying())
		{
			// OnDataLoaded starts the startup sequence: it sets up music, reports the guid and
			// starts the WaitForLoaded coroutine.
			DataPersister.instance.AddOnDataLoadedCallback(OnDataLoaded);
		}
		

		// SetBlackStatus returns when the state is unchanged. So this call only acts when
		// _blackStatus was left true while the image is disabled, and it then resets the backdrop
		// to hidden.
		if (!this._black.enabled)
		{
			this.SetBlackStatus(false);
		}
    }

    /// <summary>
    /// Called from OnDataLoaded and on every ShowLobby. Lobby music starts whenever the music group
    /// is on. Ambience starts only when its clip exists and either no ambience has started or its
    /// source reference is null.
    /// </summary>
    public void PlayFirstMusic()
    {
        if (AudioPlayer.instance._globalAudio == null)
        {
            return;
        }
        if (AudioPlayer.instance.GetGroupEnabled(AudioPlayer.SoundGroup.Music))
        {
            AudioPlayer.instance.PlayLobbyMusic();
        }
        if (AudioPlayer.instance._globalAudio._lobbyAmbience._audioClip != null)
        {
            if (!this._ambientMusicStarted || this._ambientMusic == null)
            {
                if (AudioPlayer.instance.GetGroupEnabled(AudioPlayer.SoundGroup.Music))
                {
                    // Ambience plays when GameSettings._isLights is set, or whenever _isClassic is
                    // not set.
                    if (GameSettings.instance._isLights || !GameSettings.instance._isClassic)
                    {
                        this._ambientMusicStarted = true;
                        AudioPlayer.instance._globalAudio._lobbyAmbience._mixer = AudioPlayer.instance._secondaryMusicMixerGroup;
                        // The source arrives through this callback, so _ambientMusic can still be
                        // null right after _ambientMusicStarted becomes true.
                        AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._lobbyAmbience, 0, 1, (UnityEngine.AudioSource aSrc) =>
                        {
							this._ambientMusic = aSrc;
						}, null, 0, 1, 0, null, AudioPlayer.SoundGroup.Important);
                        if (GameSettings.instance._isLights)
                        {
                            AudioPlayer.instance.SetGroupEnabled(AudioPlayer.SoundGroup.Music, true, true);
                        }
                    }
                }
            }
        }
    }

	/// <summary>
	/// Called when a machine finishes loading. Clearing both fields lets PlayFirstMusic start the
	/// ambience again on the next lobby visit.
	/// </summary>
	public void StopLobbyAmbience()
	{
        if(this._ambientMusicStarted)
		{
            AudioPlayer.instance.FadeAudioSource(this._ambientMusic, 1, 0);
			this._ambientMusicStarted = false;
			this._ambientMusic = null;
		}
	}

	/// <summary>
	/// Started once from OnDataLoaded. It snaps the lobby into place, waits for Brain.FullyLoaded
	/// and then for FreeGiftManager to exist, wires up gifts, promos and the tuning manager, and
	/// finally sets the buttons to their proper state.
	/// </summary>
	private IEnumerator WaitForLoaded()
	{
		this.SetUiButtonStatus(false);
		this.ShowLobby(true, true);

		while(!Brain.FullyLoaded)
		{
			// Two yields per pass, so the flag is checked every other frame.
			yield return 1;
			yield return 1;
		}

		//setup the free gift object
		while(FreeGiftManager.instance == null)
		{
			yield return 1;
			yield return 1;
		}

		FreeGiftManager.instance.Init();
		FreeGiftManager.instance.AddGotTournamentGiftsCallback(TournamentDataManager.instance.TournamentGiftsReceived);
		
		base.StartCoroutine(this.CheckAndShowPromoAfterDelay());


		// Created only when missing, so a later reload keeps the existing tuning manager.
		if(Brain.instance._dtm == null)
        {
			Brain.instance._dtm = new DynamicTuningManager(Brain.instance);
		}

		// The buttons disabled at the top of this coroutine come back on here, but only if no
		// full-screen window is open and the lobby reports loaded.
		this.SetUiButtonsToProperStatus();
	}
	
	/// <summary>
	/// Returns false while a newer cloud save is pending.
	/// GotExistingGuidSoShowDialogAndLoadExistingSave sets _getNewestSave, and its load and decline
	/// paths clear it.
	/// </summary>
	public bool CanLeaveLobby()
	{
		return !this._getNewestSave;
	}
	
	/// <summary>
	/// Blocks entering a machine during a data reset, while the gift box is shown, and in any state
	/// other than Lobby, including a full-screen window or a machine already in progress.
	/// </summary>
	public bool ShouldLoadSlotMachine()
	{
		if(this._isDataResetting)
		{
			FC.Debug.Log("ShouldLoadSlotMachine: not loading slot machine because we're reloading data.");
			return false;
		}
		
		if(GiftBoxWindow.instance != null && GiftBoxWindow.instance._shown)
		{
			FC.Debug.Log("ShouldLoadSlotMachine: not loading slot machine because we're in the gift box window");
			return false;
		}
		
		if(this._state != UiState.Lobby)
		{
			FC.Debug.Log("ShouldLoadSlotMachine: not loading slot machine because we're not in UiState == Lobby. state(" + this._state + ")");
			return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// The theme chosen in the lobby. Each load request is compared against it, so a download or
	/// bundle for an earlier choice is ignored or released.
	/// </summary>
	private SlotMachineLobbyConfig _themeConfigForLobby;
	/// <summary>
	/// Passed to HideLobby once the machine is configured. It picks between the animated lobby exit
	/// and the instant one.
	/// </summary>
	private bool _loadSlotMachineImmediately;

	/// <summary>
	/// The loaded machine config. It is kept across visits to the same theme, so
	/// LoadSlotMachineFromResources can skip the prefab load. It is cleared when a different theme
	/// is picked or when data loads.
	/// </summary>
	public SlotMachineThemeConfig _themeConfig;
	private GameObject _lastSlotMachineResource = null;

	/// <summary>
	/// The download request whose asset bundle backs the loaded machine. It is released with
	/// DoneWithAssetBundle when a different theme is chosen.
	/// </summary>
	private DownloadRequest _currentAssetBundle;
	
	/// <summary>
	/// Set for the whole of ResetDataCor. ShouldLoadSlotMachine refuses to load a machine while it
	/// is true.
	/// </summary>
	private bool _isDataResetting = false;
	
	private TournamentIdentityScreen _tournamentFacebookIdentityScreen;

	/// <summary>
	/// True only during the Hide call in BlackClicked, so a closing window can tell that the close
	/// came from a tap on the backdrop.
	/// </summary>
	public bool _blackIsClicked = false;

	/// <summary>
	/// Starts entering a machine. The state flips to SlotMachine at once, while the lobby stays
	/// visible until LoadSlotMachineAssetBundle calls HideLobby. A downloadable theme goes through
	/// DownloadManager: its success callback calls LoadSlotMachine, and its bundle-loaded callback
	/// is LoadSlotMachineAssetBundle. A built-in theme goes through LoadSlotMachineFromResources.
	/// </summary>
	public void HideLobbyAndLoadSlotMachine(SlotMachineLobbyConfig theme, bool immediately = false, bool tryEnterTournament = false)
	{
		// Switching to a different theme drops the cached config, the resource reference and the
		// bundle, then unloads unused assets. Picking the same theme again keeps them, so the
		// cached config can be reused.
		if (this._themeConfigForLobby != null && this._themeConfigForLobby._id != theme._id)
		{
			if (this._themeConfig != null)
			{
				this._themeConfig = null;
			}
			if (this._currentAssetBundle != null)
			{
				this._currentAssetBundle.DoneWithAssetBundle(DownloadRequestSource.SlotMachine);
				this._currentAssetBundle = null;
			}
			if (this._lastSlotMachineResource != null)
			{
				this._lastSlotMachineResource = null;
			}

			this.UnloadAssets(0f);
		}

		UILobby.instance.SetLockStatus(true);
		
		// Stays set until a later transition completes and clears it. In the meantime clicks are
		// cached and GoBack does nothing.
		this._inStateTransition = true;
		FC.Debug.Log (string.Format ("UiManager.HideLobbyAndLoadSlotMachine: {0}, newTheme={1}", GetCurrentStateDebugInfo(), theme._id));
		this._state = UiState.SlotMachine;
		this._parentState = UiState.SlotMachine;
		this._themeConfigForLobby = theme;
		this._loadSlotMachineImmediately = immediately;

		
		LobbyTopBar.instance.SetupForSlots(immediately);
		
		// A theme without _forceNoJackpot that has a progressive tournament always enters
		// tournament mode, even when tryEnterTournament is false.
		this._enterTournament = tryEnterTournament;
		
		if (!theme._forceNoJackpot)
		{
			Tournament progressiveTournament = TournamentDataManager.instance.TryGetProgressiveTournament(theme._id); 
			if (progressiveTournament != null)
			{
				this._enterTournament = true;
			}
		}

		if(theme._Download)
		{
			//downloadable asset bundle
			
			DownloadRequestCallbackGroup group = new DownloadRequestCallbackGroup();
			group._successCb = SlotMachineDownloaded;
			group._assetBundleLoadedCb = this.LoadSlotMachineAssetBundle;
			
			DownloadManager.instance.DownloadTheme(theme._id, DownloadRequestSource.SlotMachine, group);
		}
		else
		{
			//local asset bundle
			base.StartCoroutine(this.LoadSlotMachineFromResources(theme));
		}
	}

	/// <summary>
	/// Path for built-in themes. It waits for any bundle unload to finish, then loads the prefab
	/// named "slot machine - " plus the lower-cased id; for example, id Abc loads "slot machine -
	/// abc". It then passes a null request to LoadSlotMachineAssetBundle. When a config is already
	/// cached for this theme, the load is skipped.
	/// </summary>
	private IEnumerator LoadSlotMachineFromResources(SlotMachineLobbyConfig theme)
	{
		if (this._themeConfig == null)
        {
            yield return this.StartCoroutine(DownloadManager.WaitForAssetBundleUnloaded());

            SlotMachine._loadingProgress = 0.6f;

            this._lastSlotMachineResource = Resources.Load("slot machine - " + theme._id.ToLower()) as GameObject;
			this._themeConfig = this._lastSlotMachineResource.GetComponent<SlotMachineThemeConfig>();
		}
		
		this.LoadSlotMachineAssetBundle(null);
	}
	
	/// <summary>
	/// Success callback for a download. It passes the request to LoadSlotMachine and returns true
	/// whatever LoadSlotMachine decides.
	/// </summary>
	private bool SlotMachineDownloaded(DownloadRequest req)
	{
		this.LoadSlotMachine(req);
		return true;
	}
	

	/// <summary>
	/// Loads the downloaded bundle only when no enabled machine exists, a theme has been chosen,
	/// and the request is for that theme. A finished download for a theme the player has since left
	/// is logged and ignored.
	/// </summary>
	private void LoadSlotMachine(DownloadRequest req)
	{
		if (SlotMachine.instance != null && SlotMachine.instance.enabled)
		{
			FC.Debug.Log("not playing slot machine because we already have one enabled");
			return;
		}
		
		if (this._themeConfigForLobby == null)
		{
			FC.Debug.LogError("ThemeConfig is null in UiManager.LoadSlotMachine!");
			return;
		}
		
		bool ok = false;
		
		if(req == null)
		{
			FC.Debug.LogError("LoadSlotMachine: DownloadRequest is null. this should not happen.");
			return;
		}
		
		if(req._theme == this._themeConfigForLobby._id)
		{
			ok = true;
		}
		
		if(!ok)
		{
			FC.Debug.Log("not playing slot machine because we are trying to play " + this._themeConfigForLobby._id + " but it isnt downloaded yet");
			return;
		}
		
		req.LoadAssetBundle(DownloadRequestSource.SlotMachine);
	}
	
	
	/// <summary>
	/// Configures the machine once its assets exist. The order matters: the model gets the config
	/// and reel layout before reels are built, symbols load before pools are created, bets update
	/// after the reels exist, and HideLobby runs before the model's LoadSlotMachine. The request is
	/// stored last as the bundle to release on the next theme change.
	/// </summary>
	private void LoadSlotMachineAssetBundle(DownloadRequest req)
	{
		// Returns when the player went back to the lobby while the machine was loading, since
		// ShowLobby resets _parentState, or when the machine UI is missing.
		if (this._parentState != UiState.SlotMachine || this._slotMachineUi == null)
		{
			return;
		}

		if(req == null && this._themeConfigForLobby._Download)
		{
			FC.Debug.Log("LoadSlotMachineAssetBundle: DownloadRequest is null. this should not happen.");
			return;
		}

		if (req != null)
        {
			// A bundle for a theme that is no longer chosen is released right away instead of
			// being loaded.
			if(req._theme != this._themeConfigForLobby._id)
			{
				req.DoneWithAssetBundle(DownloadRequestSource.SlotMachine);
				return;
			}

			AssetBundleManager.addBundle(req._assetBundle);
			UnityEngine.Object[] fLutAssets = req._assetBundle.LoadAllAssets();
			// The bundle's first asset is taken as the machine prefab that carries the theme
			// config.
			this._themeConfig = (fLutAssets[0] as GameObject).GetComponent<SlotMachineThemeConfig>();
		}

		if(this._themeConfig == null)
		{
			FC.Debug.LogError("LoadSlotMachineAssetBundle: _themeConfig is null!");
			return;
		}
		
		this._slotMachineModel._themeConfig = this._themeConfig;

		this._slotMachineModel.SetupReelsForConfig(this._themeConfig._reelConfigId);
		
		if (this._slotMachine._oldReels)
		{
			this._slotMachine.SetupReels();
		}
		else
		{
			Reel3dManager.instance.SetupReels();
		}
		
		this._slotMachineUi.LoadTheme(this._themeConfig);
		
		if (!this._slotMachine.enabled || !this._slotMachine.gameObject.activeSelf)
		{
			this._slotMachine.enabled = true;
			this._slotMachine.gameObject.SetActive(true);
		}
		
		this.StopLobbyAmbience();

		if(GameSettings.instance._isLights && this._slotMachine._themeConfig != null && this._slotMachine._themeConfig._music._audioClip != null)
		{
			MusicController.instance.Play(AudioPlayer.instance._globalAudio._inGameAmbience, false, 0f, 100, 0.25f);
		}

		// This is compared before lastSlotMachine is overwritten below. Swapping the two lines
		// would stop the event from ever firing.
		if (DataPersister.instance._log.lastSlotMachine != this._themeConfig._id && this._onSlotMachineChanged != null)
		{
			this._onSlotMachineChanged(this._themeConfig);
		}

		DataPersister.instance._log.lastSlotMachine = this._themeConfig._id;
		
		this._slotMachine.SlotMachineIsEntered();

		if(this._themeConfig._tuningConfig != null)
		{
			this._slotMachine._spinResolver.LoadDataNew(this._themeConfig);
		}

		this._slotMachine._symbolCollectionManager._model.LoadSymbols(this._themeConfig._symbols);

		// Themes without their own list fall back to reels 0, 2 and 4.
		if (this._themeConfig._helpScreenReels != null && this._themeConfig._helpScreenReels.Length > 0)
		{
			SlotReelDistance.REELS_WITH_HELP_SYMBOL = this._themeConfig._helpScreenReels;
		}
		else
		{
			SlotReelDistance.REELS_WITH_HELP_SYMBOL = new int[] { 0, 2, 4 };
		}

		// Each symbol that has an animation is assigned to the first highlight in turn, so the
		// highlight ends up holding the library of the last animated symbol.
		if (PaylineController.instance._symbolHighlights.Count > 0)
		{
			SymbolHighlight sh = PaylineController.instance._symbolHighlights[0];
			foreach (Symbol ss in this._themeConfig._symbols)
			{
				if (ss._anim != null && sh != null)
				{
					sh._animSprite.Library = ss._anim;
					sh._animSprite.Play("clip");
				}
			}
		}

		SlotMachine._loadingProgress = .6f;

		SymbolPoolManager.CreatePools(this._themeConfig);

		// Old-style reels need per-reel bonus animation, tall-symbol and seed setup. 3D reels were
		// already set up by Reel3dManager above.
		if (this._slotMachine._oldReels)
		{
			for (int k = 0; k < this._slotMachine._model._numReels; k++)
			{
				SlotReelDistance reel = this._slotMachine._reels[k];
				reel.CreateBonusSymbolAnimation();
				reel.CreateTallSymbol();
				reel.SeedReelSymbols();
			}
		}

		this._slotMachine._model.UpdateBetAmounts(false);

		PaylineController.instance.gameObject.SetActive(true);

		PaylineController.instance.SetupSymbolHighlightSprites();

		// The payline depth depends on whether the machine has a reel mask: the default SetZ
		// without one, and 194 with one.
		if (this._slotMachine._reelMask == null)
		{
			PaylineController.instance.SetZ();
		}
		else
		{
			PaylineController.instance.SetZ(194.0f);
		}
		PaylineController.instance.Hide();

		CreditBalance.instanceLastWin.Reset();

		this._slotMachine._music = this._themeConfig._music;
		MusicController.instance.SetSlotMachineRef(this._slotMachine);

		// When the theme has no music, non-classic games fade out the current music and drop the
		// reference to the music source.
		if (this._themeConfig._music != null && this._themeConfig._music._audioClip != null)
		{
			MusicController.instance.PlayMusic(0f);
		}
		else
		{
			if (!GameSettings.instance._isClassic)
			{
				MusicController.instance.FadeMusic(0.0f);
				if (AudioPlayer.instance._musicAudioSource != null)
				{
					AudioPlayer.instance._musicAudioSource = null;
				}
			}
		}

		this.HideLobby(this._loadSlotMachineImmediately);

		this._slotMachineModel.LoadSlotMachine();

        this._currentAssetBundle = req;
	}

	/// <summary>
	/// Assigns rather than adds, so only one deferred click is kept.
	/// SetSlotMachineButtonStatusForSpin runs it, and OnOtherUiClosed discards it.
	/// </summary>
	public void AddOnSlotMachineButtonEnableCallback(Action cb)
	{
		this._onSlotMachineButtonEnableCallback = cb;
	}
	
	/// <summary>
	/// Unlike the click cache, these callbacks accumulate. Every subscriber runs on each SpinReels
	/// call and before a paytable opens.
	/// </summary>
	public void AddOnMakeActionCallback(Action cb)
	{
		this._onMakeAction += cb;
	}

	public void RemoveOnMakeActionCallback(Action cb)
	{
		this._onMakeAction -= cb;
	}

	/// <summary>
	/// Replays a click once _inStateTransition drops, checking every frame. Several of these can
	/// wait at once, and the first to finish clears _callAfterTransition even if others are still
	/// waiting.
	/// </summary>
	private IEnumerator CallAfterTransition(Action toCall)
	{
		this._callAfterTransition = true;
		while (this._inStateTransition)
		{
			yield return 1;
		}
		this._callAfterTransition = false;
		toCall();
	}
	
	/// <summary>
	/// Returns true when the caller must not act now. Before loading finishes the click is dropped.
	/// During a transition it is replayed afterward. Mid-spin in the machine it is stored until the
	/// buttons come back, and SpinReels is called. Behind a full-screen window it runs when the
	/// last window hides. False means the caller should act immediately.
	/// </summary>
	public bool CacheSlotMachineButtonClick(Action cb)
	{
		if (!Brain.FullyLoaded)
		{
			FC.Debug.Log("CacheSlotMachineButtonClick: Brain.FullyLoaded == false, not doing anything!");
			return true;
		}
		
		if (this._inStateTransition)
		{
			FC.Debug.Log("CacheSlotMachineButtonClick: _inStateTransition = true, caching click via CallAfterTransition");
			base.StartCoroutine(this.CallAfterTransition(cb));
			return true;
		}
		else if (this._slotMachine.enabled && this._slotMachine._loaded && this._state == UiState.SlotMachine && !this._slotMachineButtonsEnabled)
		{
			FC.Debug.Log("CacheSlotMachineButtonClick: in slot machine while spinning and no other windows are up, caching click via AddOnSlotMachineButtonEnableCallback");
			this.AddOnSlotMachineButtonEnableCallback(cb);
			this.SpinReels();
			return true;
		}
		else if (this._state == UiState.FullScreenWindow)
		{
			FC.Debug.Log("CacheSlotMachineButtonClick: in FSW state, caching click via AddLastWindowHidingCallback");
			FullScreenWindow.AddLastWindowHidingCallback(cb);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Returns the Coroutine so callers can yield on it, as ResetDataAndLoadSaveCor does.
	/// </summary>
	public Coroutine ResetData(bool fromOptionsScreen = true, System.Action doneCb = null) {
        return this.StartCoroutine(this.ResetDataCor(fromOptionsScreen, doneCb));
	}

	/// <summary>
	/// Brings the UI back to an idle lobby and then clears runtime state. With fromOptionsScreen it
	/// also wipes downloaded files, the download queue, the bundles and Unity's asset cache, and
	/// writes a fresh save. The cloud-save path passes false, so local data stays until the
	/// downloaded save replaces it.
	/// </summary>
	private IEnumerator ResetDataCor(bool fromOptionsScreen, System.Action doneCb) {
		this._isDataResetting = true;
		
		while(!Brain.FullyLoaded) {
			yield return 1;
		}
		
		// Loops until the lobby is reached. Windows are hidden and given three seconds; a machine
		// is left through ShowLobby; each pass then waits for any transition to finish. If
		// ShowLobby refuses, for example because free spins are left or a level-up is running, the
		// loop tries again on the next frame.
		while(this._state != UiState.Lobby) {
			if(this._state == UiState.FullScreenWindow) {
				FullScreenWindow.HideAllWindows();
				yield return new WaitForSeconds(3.0f);
			} else {
				instance.ShowLobby();
				yield return 1;
			}
			while(this._inStateTransition) {
				yield return 1;
			}
		}
		
		RemoteSaves.instance.StopAllCoroutines();
		RemoteSaves.instance.ResetData();

		TuningDataManager.ResetCheckTime();
		
		if (GiftBoxWindow.instance != null && GiftBoxWindow.instance._shown)
		{
			GiftBoxWindow.instance.Hide();
		}
		
		if (TournamentLobbySideBar.instance != null)
		{
			TournamentLobbySideBar.instance.HideImmediate();
			TournamentLobbySideBar.instance.Clear();
		}
		
		UILobby.instance.Reset();

		IAPManager.instance._unconsumedPurchases = new HashSet<string>();
		
		this.SetUiButtonStatus(false);
		
		if(fromOptionsScreen)
		{
			DownloadManager.instance.DeleteDirectory("");
			DownloadManager.instance._queue.Clear();
			DownloadManager.instance._downloads.Clear();
			DownloadManager.instance.StopAllCoroutines();
			DownloadManager.instance._currentDownload = null;
			
			// Cleared before the new data is announced, so OnDataLoaded, which returns early while
			// _loaded is set, runs its setup again.
			this._loaded = false;			
			
			DataPersister.instance.SetupNewData();
			DataPersister.instance.OnDataLoaded();
			
			DataPersister.instance.SaveData(true, false);
			
			AssetBundleManager.removeAllBundles();
		}
		
		this._state = UiState.Lobby;
		this._parentState = UiState.Lobby;
		
		this.SetUiButtonStatus(false);
		
		yield return new WaitForSeconds(0.1f);
		
		if(fromOptionsScreen)
		{
			Caching.CleanCache();
		}
		
		// The lobby buttons come back on here without the window and lobby-loaded checks that
		// SetUiButtonsToProperStatus makes.
		this.SetUiButtonStatus(true);
		
		// Set again after the wait, so the reset always ends in Lobby whatever ran during the 0.1
		// seconds.
		this._state = UiState.Lobby;
		this._parentState = UiState.Lobby;
		
		this._isDataResetting = false;

		if(doneCb != null)
		{
			doneCb();
		}
	}
	
	/// <summary>
	/// Called by reel drags, GoBack, cached clicks and the public button handlers. In classic mode,
	/// a tap while winnings are still counting up only stops the count-up. Otherwise the machine
	/// spins, passing its own _allowForceStop flag.
	/// </summary>
	public void SpinReels()
	{
		if (this._onMakeAction != null)
		{
			this._onMakeAction();
		}

		bool spinAllowed = true;

		if (GameSettings.instance._isClassic && this._slotMachine.IsCountingUp())
		{
			spinAllowed = false;

			this._slotMachine.StopCountUp();

		}

		if (spinAllowed)
		{
			this._slotMachine.SpinReels(this._slotMachine._allowForceStop);
		}
	}
	
	public void BetIncrease()
	{
		this._slotMachine.BetIncrease();
	}

	public void BetMax()
	{
		this._slotMachine.BetMax();
	}

	public void BetDecrease()
	{
		this._slotMachine.BetDecrease();
	}

	public void BetCycle()
	{
		this._slotMachine.BetCycle();
	}

	/// <summary>
	/// Records where the store window should expand from and whether it was opened from the
	/// out-of-coins state, then follows the normal add-credits path.
	/// </summary>
	public void AddCreditsButton(Transform windowOpenPosition, bool fromOutOfCoins = false)
	{
		FullScreenWindow._sExpandFromPosition = windowOpenPosition;
		IAPScreen._fromOutOfCoins = fromOutOfCoins;
		this.AddCreditsButton();
	}

	/// <summary>
	/// Gives a sale promo the first chance. When PromoManager shows one, the store opens from its
	/// callback unless _cancelShowingCoinStore was set, and that flag is then cleared. When no
	/// promo is shown, the store opens directly.
	/// </summary>
	public void AddCreditsButton()
	{
		FC.Debug.Log("Pressed add credits button");
		if (this.CacheSlotMachineButtonClick(this.AddCreditsButton))
		{
			FC.Debug.Log("Cached button click, can't open coin store");
			return;
		}
		
		FC.Debug.Log("Trying to show coin store...");
		if (this.TryShowingFullscreenWindow())
		{
			if (!PromoManager.instance.ShowSalePromo(
				() =>
				{
					if (!PromoManager._cancelShowingCoinStore)
					{
						this.ShowIAPScreenInternal();
					}
					else
					{
						PromoManager._cancelShowingCoinStore = false;
					}
				}))
			{
				this.ShowIAPScreenInternal();
			}
		}
	}
	
	public void ShowIAPScreen(Transform windowOpenPosition = null, bool fromOutOfCoins = false, bool fromPromo = false)
	{
		FullScreenWindow._sExpandFromPosition = windowOpenPosition;
		IAPScreen._fromOutOfCoins = fromOutOfCoins;
		this.ShowIAPScreenInternal(FullScreenWindow.TransitionType.scale, fromPromo);
	}
	
	public void ShowIAPScreenInternal()
	{
		this.ShowIAPScreenInternal(FullScreenWindow.TransitionType.scale);
	}

	/// <summary>
	/// Does nothing when the store is already open. fromPromo skips the coin-store promo check.
	/// Without downloaded tuning data the store stays closed and a downloading dialog appears
	/// instead.
	/// </summary>
	public void ShowIAPScreenInternal(FullScreenWindow.TransitionType transitionIn, bool fromPromo = false)
	{
		if (IAPScreen.instance == null)
		{
			if (this.CacheSlotMachineButtonClick(() => { this.ShowIAPScreenInternal(transitionIn); }))
            {
                return;
            }

			if (this.TryShowingFullscreenWindow())
			{
				if (!fromPromo)
				{
					if (PromoManager.instance.ShowCoinStorePromo())
					{
						return;
					}
				}

				IAPScreen._refer = "lobby";

				if (TuningDataManager.instance == null || !TuningDataManager.instance._tuningDataDownloaded)
				{
					Brain.instance.ShowDownloadingAndErrorDialog(
						DownloadingAndErrorDialog.DialogState.DownloadingTuningData,
						"trying to open coin store without tuning data");
					return;
				}
			
				// The prefab loads asynchronously. The transition is set in the load callback, so
				// it applies only when the prefab actually loads.
				AsynchronousLoadingManager._instance.RequestGameObjectLoad(
					this._footprint.coinStore,
					true,
					(GameObject go) =>	{
						if (go != null)
						{
							FullScreenWindow iapScreen = go.GetComponent<FullScreenWindow>();
							iapScreen._transitionIn = transitionIn;
						}
					}
				);
			
			}
        }
	}
	
	/// <summary>
	/// Skipped when the footprint names no post-purchase prefab. It uses a synchronous
	/// Resources.Load, and each null check stops the dialog from showing without any message.
	/// </summary>
	public void ShowIAPPostPurchase(IAPPackageData package)
	{
		if (string.IsNullOrEmpty(this._footprint.coinStorePostPurchase))
		{
			return;
		}
	
		if (this.CacheSlotMachineButtonClick(() => { ShowIAPPostPurchase(package); }))
		{
			return;
		}
		
		if (this.TryShowingFullscreenWindow())
		{
            UnityEngine.Object dialogPrefab = Resources.Load(this._footprint.coinStorePostPurchase);
            if (dialogPrefab != null)
            {
                GameObject dialogObj = Instantiate(dialogPrefab) as GameObject;
                if (dialogObj != null)
                {
                    PostPurchaseDialog dialog = dialogObj.GetComponent<PostPurchaseDialog>();
                    if (dialog != null)
                    {
                        dialog.Set(package);
                    }
                }
            }
		}
	}
	
	/// <summary>
	/// In the classic and slots-vacation settings, the screen gets neither the theme name nor the
	/// tier name.
	/// </summary>
	public void ShowNewGameUnlocked(SlotMachineLobbyConfig theme)
	{
		if (this.TryShowingFullscreenWindow())
		{
			if (GameSettings.instance._footprint.newGameUnlockedScreen != string.Empty)
			{
                UnityEngine.Object dialogPrefab = Resources.Load(GameSettings.instance._footprint.newGameUnlockedScreen);
                if (dialogPrefab != null)
                {
                    GameObject dialogObj = Instantiate(dialogPrefab) as GameObject;
                    if (dialogObj != null)
                    {
                        NewGameUnlockedScreen screen = dialogObj.GetComponent<NewGameUnlockedScreen>();
                        if (screen != null)
                        {
                            bool showTierName = true;
                            string themeName = theme._name;
                            if (GameSettings.instance._isClassic || GameSettings.instance._isSlotsVacation)
                            {
                                showTierName = false;
                                themeName = string.Empty;
                            }
                            screen.Set(theme._id, themeName, showTierName);
                        }
                    }
                }
			}
		}
	}
	
	private void SetQuitButtonStatus(bool status, float animationTime = 0.0f)
	{
		status = false;
	}
	
	/// <summary>
	/// Reached from GoBack in the lobby. The dialog's answer goes to QuitResponseReturned, which
	/// quits the application only on yes.
	/// </summary>
	public void QuitButtonPressed()
	{
		FC.Debug.Log("UiManager.QuitButtonPressed");
		string bodyText = "Quit Jackpot Bonus Casino?";
		instance.ShowGenericDialog("Quit?", bodyText, QuitResponseReturned, "Quit", "Cancel");
	}
	
	private void QuitResponseReturned(bool response)
	{
		if (response)
		{
			Application.Quit();
		}
	}

	/// <summary>
	/// GoBack returns true for an ongoing transition and for the Lobby, SlotMachine and
	/// FullScreenWindow states. The steps below therefore run only when _state holds some other
	/// value. They cache the click, settle any pending stars, and then close the current window or
	/// return to the lobby.
	/// </summary>
	public void BackButtonPressed()
	{
		SpewManager.instance.StopCoinLoopAudio();
		
		if (this.GoBack())
		{
			return;
		}
		
		if (this.CacheSlotMachineButtonClick(this.BackButtonPressed))
		{
			return;
		}
		
		if(this._pendingExpManagerStars != null)
		{
			this._pendingExpManagerStars();
		}
		
		if (instance._currentFullScreenWindow != null)
		{
			instance._currentFullScreenWindow.Hide();
		}
		else
		{
			instance.ShowLobby();
		}
	}

	/// <summary>
	/// Same pattern as the other window openers: cache the click if the UI is busy, then ask
	/// TryShowingFullscreenWindow, then load the prefab asynchronously.
	/// </summary>
	public void OptionsButtonPressed()
	{
		if (this.CacheSlotMachineButtonClick(this.OptionsButtonPressed))
		{
			return;
		}
		
		if (this.TryShowingFullscreenWindow())
		{
			AsynchronousLoadingManager._instance.RequestGameObjectLoad(this._footprint.options, true);
		}
	}

	public void ShowDeviceGuidConflictScreen()
    {
		if (this.CacheSlotMachineButtonClick(this.ShowDeviceGuidConflictScreen))
		{
			return;
		}
		
		if (this.TryShowingFullscreenWindow())
		{
			if (DeviceGuidConflictDialog.instance == null)
			{
				AsynchronousLoadingManager._instance.RequestGameObjectLoad(this._footprint.deviceGuidConflict, true);
			}
		}
	}
	
	/// <summary>
	/// The lambda given to the click cache keeps fromPos and transitionIn, so a replayed click
	/// opens the window in the same way.
	/// </summary>
	public void ShowVIPMainWindow(Transform fromPos = null, FullScreenWindow.TransitionType transitionIn = FullScreenWindow.TransitionType.scale)
	{
		if (VipMainWindow.instance == null)
		{
			if (this.CacheSlotMachineButtonClick(() => { ShowVIPMainWindow(fromPos, transitionIn); }))
			{
				return;
			}

			if (this.TryShowingFullscreenWindow())
			{
				AsynchronousLoadingManager._instance.RequestGameObjectLoad(
					this._footprint.vipMain,
					true,
					(GameObject go) =>
				{
					if (go != null)
					{
						FullScreenWindow vipMainWindow = go.GetComponent<FullScreenWindow>();
						vipMainWindow._expandFromPosition = fromPos;
						vipMainWindow._transitionIn = transitionIn;
					}
				});
			}
		}
	}
	
	/// <summary>
	/// Checks every frame until UILobby finishes its jump into a theme, then runs the callback if
	/// one was given.
	/// </summary>
	private IEnumerator ShowPromoAfterThemeEnter(System.Action cb)
	{
		while (UILobby.instance._startPlayingAfterJump)
		{
			yield return 1;
		}
		
		if(cb != null)
		{
			cb();
		}
	}

	/// <summary>
	/// Returns true only when a window or the coin store was opened now. Full-screen promos wait
	/// for a lobby jump to finish or for a cached click to replay, returning false in both cases. A
	/// coin-store promo with no prefab or store screen opens the store with fromPromo set.
	/// </summary>
	public bool ShowPromoPopup(Promo promo, System.Action onCloseCallback = null, string refer = "auto", Transform clickedObject = null)
	{
		if (promo._fullScreenPromoWindowPrefab != null || promo._iapScreen != null)
		{
			if (UILobby.instance._startPlayingAfterJump)
			{
				base.StartCoroutine(ShowPromoAfterThemeEnter(() => { this.ShowPromoPopup(promo, onCloseCallback, refer); }));
				return false;
			}
		
			if (this.CacheSlotMachineButtonClick(() => { this.ShowPromoPopup(promo, onCloseCallback, refer); }))
			{
				return false;
			}
		
			if (this.TryShowingFullscreenWindow())
			{
				FullScreenWindow window = promo.CreateFullScreenPromo(refer);
				// The close callback is attached only when CreateFullScreenPromo returns a window.
				if (window != null && onCloseCallback != null)
				{
					window.AddOnCloseCallback(onCloseCallback);
				}
				return true;
			}
		}
		else if (promo._info.IsCoinStorePromo())
		{
			this.ShowIAPScreen(clickedObject, false, true);
			return true;
		}
		return false;
	}

	public void ShowDailyBonusWindow()
	{
		if (DailyHourlyWindow.instance == null)
		{
			if (this.CacheSlotMachineButtonClick(this.ShowDailyBonusWindow))
			{
				return;
			}

			if (this.TryShowingFullscreenWindow())
			{
				DailyHourlyGiftController._instance.OpenDailyBonus();
			}
		}
	}
	
	public void ShowGiftBoxWindow(Transform fromPos = null)
	{
		if (GiftBoxWindow.instance == null && this.TryShowingFullscreenWindow())
		{
			AsynchronousLoadingManager._instance.RequestGameObjectLoad(this._footprint.giftBox, true,
				(GameObject go) =>
			{
				if (go != null)
				{
					GiftBoxWindow window = go.GetComponent<GiftBoxWindow>();
					window._expandFromPosition = fromPos;
				}
			});
		}
	}
	
	/// <summary>
	/// Credits are added in the load callback, so the jackpot is paid only once the dialog prefab
	/// loads. Classic games also loop coin audio for a spew time computed from the amount and the
	/// max bet. Neither the click cache nor TryShowingFullscreenWindow gates this dialog.
	/// </summary>
	public void ShowJackpotWinnerWindow(double jackpotAmount, Action onShow = null)
	{
		
		// Picks the tablet or the phone prefab depending on GameLoadingManager._tabletSlotMachine.
		string progDialogPrefab = GameLoadingManager._tabletSlotMachine ? GameSettings.instance._footprint.progressiveWinDialogTablet : GameSettings.instance._footprint.progressiveWinDialogPhone;
		AsynchronousLoadingManager._instance.RequestGameObjectLoad(
			progDialogPrefab,
			true,
			(GameObject go) =>	{
				if (go != null)
				{
					JackpotWinnerDialog dialog = go.GetComponent<JackpotWinnerDialog>();
					dialog._tournamentKey = TournamentDataManager._data.key;
					double maxBet = SlotMachine.instance._model._maxBetAmount;
					
					if(GameSettings.instance._isClassic)
					{
						SpewManager.instance.LoopCoinAudio(CreditBalance.AnimationTimeForWinAmountSpew(jackpotAmount, maxBet));
						CreditBalance.instanceTotalCredits.AddCredits(jackpotAmount, false, false, CreditBalanceModel.Giver.Normal, "", maxBet);
					}
					else
					{
						CreditBalance.instanceTotalCredits.AddCredits(jackpotAmount, false, false, CreditBalanceModel.Giver.Normal, "", 0d, 30f);
					}
					JackpotCounterManager.instance.SetWin(TournamentDataManager._data.key, jackpotAmount); 
					
					if(onShow != null)
					{
						onShow();
					}
				}
			}
		);
	}
	
	/// <summary>
	/// Opens the paytable asynchronously when none is open. themeStart is set by
	/// TryShowEnteringHelp on machine entry. A startLayout of None leaves the page as loaded; any
	/// other layout goes to SetPageToLayout together with numPageSkips.
	/// </summary>
	public void ShowPaytable(PaytablePage.Layout startLayout = PaytablePage.Layout.None, int numPageSkips = 0, bool themeStart = false)
	{

		if (Paytable.instance == null)
		{
			if (this.CacheSlotMachineButtonClick(() => { ShowPaytable(startLayout, numPageSkips, themeStart); }))
			{
				return;
			}

			// The _onMakeAction listeners run before the window check, so they run even if
			// TryShowingFullscreenWindow then refuses.
			if (this._onMakeAction != null)
			{
				this._onMakeAction();
			}
			
			
			if (this.TryShowingFullscreenWindow())
			{
				AsynchronousLoadingManager._instance.RequestGameObjectLoad(
					this._footprint.paytable,
					true,
					(GameObject go) =>
				{
					if (go != null)
					{
						Paytable paytableObj = go.GetComponent<Paytable>();
						paytableObj._themeStart = themeStart;
						
						if(startLayout != PaytablePage.Layout.None)
							paytableObj.SetPageToLayout(startLayout, numPageSkips);
					}
                });
			}
		}
	}

	public void PaytableClosed()
	{
		if (this._onPaytableClosed != null)
		{
			this._onPaytableClosed();
		}
	}
	
	public void ShowTournamentBetDialog()
	{
		if (TournamentBetInterstitial.instance == null)
		{
			if (this.CacheSlotMachineButtonClick(this.ShowTournamentBetDialog))
			{
				return;
			}
			
			if (this.TryShowingFullscreenWindow())
			{
				AsynchronousLoadingManager._instance.RequestGameObjectLoad(this._footprint.betInterstitial, true);
				
			}
		}

	}
	
	/// <summary>
	/// Runs on machine entry. It skips help right after joining a non-progressive tournament, shows
	/// the symbol tutorial when the theme lists help symbols, and opens the paytable when the theme
	/// asks for it.
	/// </summary>
	public void TryShowEnteringHelp()
	{
		if (this.CacheSlotMachineButtonClick(this.TryShowEnteringHelp))
		{
			return;
		}

		//do not show help if we just entered a tournament
		if(TournamentDataManager.instance != null && TournamentDataManager.instance.CanPlayInTournament(true) &&
			!TournamentDataManager.instance.ProgressiveTournamentActive())
		{
			return;
		}
		
		// A theme's custom tutorial takes precedence over the shared one.
		MachineSymbolTutorial msTutorial = (this._themeConfig != null && this._themeConfig._customTutorial != null) ? this._themeConfig._customTutorial : this._machineSymbolTutorial;

        // TryShowingFullscreenWindow is evaluated first, so any pending stars are awarded even if
        // no tutorial follows.
        if (this.TryShowingFullscreenWindow() && msTutorial != null && this._themeConfig._helpScreenSymbols != null && this._themeConfig._helpScreenSymbols.Length > 0)
        {
			GameObject.Instantiate(msTutorial);
        }
		
		if (this._themeConfig != null && this._themeConfig._showPaytableOnStart)
		{
			if (this.TryShowingFullscreenWindow())
			{
				PaytablePage.Layout paytableLayout = PaytablePage.Layout.None;
				if (!GameSettings.instance._isClassic)
				{
					if (TournamentDataManager.instance != null)
					{
						if (TournamentDataManager._data != null)
						{
							if (TournamentDataManager.instance.CanPlayInTournament(true))
							{
								// Non-classic games with a playable tournament open on the
								// progressive tournament page or the tournament page; every other
								// case uses the default page.
								paytableLayout = TournamentDataManager.instance.ProgressiveTournamentActive() ? PaytablePage.Layout.ProgressiveTournament : PaytablePage.Layout.Tournament;
							}
						}
					}
				}
				this.ShowPaytable(paytableLayout, 0, true);
			}
		}
	}
	
	public bool ShowTournamentUi()
	{
		return false;
	}

	protected static Vector3 _youWonXSize = new Vector3(35, 35, 1f);
	
	public void ShowTournamentRankingScreen()
	{
		this.ShowTournamentRankingScreen(false);
	}
	/// <summary>
	/// avoidCache true bypasses the click cache. A cached click replays through the parameterless
	/// overload, which passes false.
	/// </summary>
	public void ShowTournamentRankingScreen(bool avoidCache)
	{
        
		if (!avoidCache && this.CacheSlotMachineButtonClick(this.ShowTournamentRankingScreen))
		{
			return;
		}
		
		if (this.TryShowingFullscreenWindow())
		{
			AsynchronousLoadingManager._instance.RequestGameObjectLoad(this._footprint.rankScreen, true);
		}
	}
	
	/// <summary>
	/// Opens only outside the lobby and when a tournament can be played. The loaded screen is kept
	/// so that ShowTournamentResultsScreen can hide it.
	/// </summary>
	public void ShowTournamentFacebookIdentityScreen()
	{
		if (this.CacheSlotMachineButtonClick(ShowTournamentFacebookIdentityScreen))
		{
			return;
		}
		
		if (this.TryShowingFullscreenWindow() && TournamentDataManager.instance.CanPlayInTournament(false) && UiManager.instance._state != UiState.Lobby)
		{	
			AsynchronousLoadingManager._instance.RequestGameObjectLoad(this._footprint.identityScreen, true, 
			                                                 (GameObject go) =>
			{
				if (go != null)
				{
					this._tournamentFacebookIdentityScreen = go.GetComponent<TournamentIdentityScreen>();
				}
			}
			);
		}
	}

	/// <summary>
	/// True during a transition, a bonus game, or while the reels spin or finish a spin. In that
	/// case GoBack calls SpinReels instead of leaving the machine.
	/// </summary>
	private bool WaitingOnSlotMachine
	{
		get
		{
			return this._inStateTransition || (SlotMachine.instance != null && (SlotMachine.instance._inBonusGame || SlotMachine.instance.IsSpinningOrEndOfSpin));
		}
	}
	
	/// <summary>
	/// Returns true only when the load was requested now. An existing results screen, a cached
	/// click or a refused window each return false.
	/// </summary>
	public bool ShowTournamentResultsScreen(TournamentUserScore data = null, TrackingEventSub5 trackingData = TrackingEventSub5.none)
	{
        if (TournamentResultsScreenFCE.instance != null)
        {
            //we are going to be doing the enter/exit tourny animations, so everything just needs to be hidden & played
            //already.
            return false;
        }
        
        if(this._tournamentFacebookIdentityScreen != null)
		{
			this._tournamentFacebookIdentityScreen.Hide(true);
		}
		
		if (this.CacheSlotMachineButtonClick(() => { ShowTournamentResultsScreen(data, trackingData); }))
		{
			return false;
		}
		
		if (this.TryShowingFullscreenWindow())
		{
			AsynchronousLoadingManager._instance.RequestGameObjectLoad(this._footprint.resultsScreen, true,
				(GameObject go) =>	{
				if (go != null)
				{
					TournamentResultsScreenFCE screen = go.GetComponent<TournamentResultsScreenFCE>();
					screen.SetData(data);
				}
			});
	
			return true;
		}
		else
		{
			FC.Debug.LogWarning("TRY SHOWING FULLSCREEN WINDOW FAILED FOR TOURNAMENT RESULTS SCREEN");
		}
		
		return false;
	}
	
	public bool ShowTournamentsUnlockedScreen()
	{
		return true;
	}

	/// <summary>
	/// Only a window that allows it can be closed by a tap on the backdrop.
	/// </summary>
	public void BlackClicked()
	{
		if (this._currentFullScreenWindow != null && this._currentFullScreenWindow.CanCloseFromBlackClick())
		{
			this._blackIsClicked = true;
			this._currentFullScreenWindow.Hide();
			this._blackIsClicked = false;
		}
	}
	
	/// <summary>
	/// Gate used by the window openers here. It refuses before the game is fully loaded, awards any
	/// pending stars first, and blocks the window outside an idle lobby while a level-up is in
	/// progress.
	/// </summary>
	public bool TryShowingFullscreenWindow()
	{
		if(!Brain.FullyLoaded)
		{
			return false;
		}
		
		if(this._pendingExpManagerStars != null)
		{
			this._pendingExpManagerStars();
		}
		
		// IsInLobby is strict: during a transition, or while any click is still cached, it reports
		// false, so a level-up then blocks the window too.
		if (!IsInLobby() && ExpManager.instance.IsLevelingUp())
		{
			return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// Returns true when it handled the press. A transition swallows it and the lobby asks to quit.
	/// In a machine, an active drag swallows it, a busy machine gets SpinReels, and an idle machine
	/// returns to the lobby. A window is hidden.
	/// </summary>
	public bool GoBack()
	{
		if (this._inStateTransition)
		{
			FC.Debug.Log ("UiManager.GoBack - _inStateTransition");
			return true;
		}
		else
		{
			switch (this._state)
			{
			case UiState.Lobby:
				FC.Debug.Log ("UiManager.GoBack - Lobby");
				instance.QuitButtonPressed();
				return true;
				
			case UiState.SlotMachine:
				if(this._dragging)
				{
					return true;
				}

				if (this.WaitingOnSlotMachine)
				{
					this.SpinReels();
					return true;
				}
				else
				{
					this.ShowLobby();
					return true;
				}
				
			case UiState.FullScreenWindow:
				FC.Debug.Log ("UiManager.GoBack - FullScreenWindow");
				this._currentFullScreenWindow.Hide();
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Hides the lobby and reveals the loaded machine. The animated path disables all buttons and
	/// sets _inStateTransition until the slide finishes, then re-enables the buttons. The immediate
	/// path enables the buttons at once. Both paths stop the credit animation, hide the debug
	/// buttons and schedule an asset unload one second later.
	/// </summary>
	public void HideLobby(bool immediately = false)
	{
		//we are in the lobby. Hide lobby & show slot machine
		if (!immediately)
		{
			this.SetUiButtonStatus(false);
			this.SetSlotMachineButtonStatus(false);

			this._inStateTransition = true;

			// Declared as null first so the lambda can refer to itself and unsubscribe after
			// running once.
			Action lbbHideComplete = null;
			lbbHideComplete = () =>
			{
				LobbyBottomBar.instance.gameObject.SetActive(false);
				LobbyBottomBar.instance._onHideComplete -= lbbHideComplete;
			};
			LobbyBottomBar.instance._onHideComplete += lbbHideComplete;
			LobbyBottomBar.instance.Hide();

			if (TournamentLobbySideBar.instance != null)
			{
				TournamentLobbySideBar.instance.Hide();
			}
			
			// Without a UILobby, the main-screen panel is tweened to its start position instead.
			if (UILobby.instance == null)
			{
				Vector3 goalPos = this._mainScreenMiddle._startPosition;
            	HOTween.To (this._mainScreenMiddle._t, 0.5f, new TweenParms ().Prop ("localPosition", goalPos).Ease (EaseType.EaseInCubic).OnComplete(() =>
            	{
            		this.SetUiButtonStatus(true);
            		this.SetSlotMachineButtonStatus(true);
            		
            		this._mainScreenMiddle._go.SetActive(false);
					
					this._inStateTransition = false;
            	}));
			}
			else
			{
				TweenCallback onComplete = () =>
				{
					this.SetUiButtonStatus(true);
					this.SetSlotMachineButtonStatus(true);
					
					UILobby.instance.Hide();
					
					if (this._mainScreenMiddle != null)
					{
						this._mainScreenMiddle._go.SetActive(false);
					}
					
					this._inStateTransition = false;
				};

				// With the default _lobbyPositionOut of (0, -1000, 0), the scroll rect moves to y
				// = 1000 and keeps its shown x.
				Vector2 targetPos = new Vector2(UILobby.instance._scrollRectShownPos.x, -this._lobbyPositionOut.y);

				float moveTime = 0.3f;
				
                if (ThemeSelectorAnimation._runningInstance != null)
                {
                    ThemeSelectorAnimation._runningInstance.OnMachineLoad();
                }

                // Classic games hold the lobby in place for one second and then snap it away.
                // Other games slide it over 0.3 seconds with a cubic ease-in.
                if (GameSettings.instance._isClassic)
				{
					moveTime = 1.0f;
					DOVirtual.DelayedCall(moveTime, () =>
						{
							UILobby.instance._scrollRectTransform.localPosition = targetPos;
							onComplete();
						}
                    );
				}
				else
				{
					DOTween.To (()	=> (Vector2)UILobby.instance._scrollRectTransform.localPosition, x	=> UILobby.instance._scrollRectTransform.localPosition = x,
					    targetPos, moveTime)
					    .SetEase (Ease.InCubic).OnComplete (onComplete);
				}
			}
			
			tk2dFcButtonWrapper back = LobbyTopBar.instance._backButton;
			if (back != null)
			{
				back.Show(true, 0.5f);
				back.transform.localPosition = new Vector3(back.transform.localPosition.x, back.transform.localPosition.y, -1.0f);
			}
			
			this.SetQuitButtonStatus(false, 0.5f);
		}
		else
		{
			this.SetUiButtonStatus(true);
			this.SetSlotMachineButtonStatus(true);
			this.SetQuitButtonStatus(false);
			LobbyTopBar.instance._backButton.Show(true, 0f);
			
			UILobby.instance.Hide();
			
			this._mainScreenMiddle._go.SetActive(false);
		}

		CreditBalance.instanceTotalCredits.StopCreditsAnimation();

		LobbyTopBar.instance.EnableDebugButtons(false);

		// if lobby takes a while to load, check to see if we need to unload any unneeded assetbundles
		this.UnloadAssets(1.0f);
	}
	
	/// <summary>
	/// The earliest time a throttled UnloadAssets call may run. It is set to now plus three seconds
	/// on every run, whether throttled or not.
	/// </summary>
	private float _nextUnloadTime = 0;
	/// <summary>
	/// ignoreTimer defaults to true, so only callers that pass false are throttled. Example: a run
	/// at t = 10 sets the next time to 13; a throttled call at t = 12 then returns null, and one at
	/// t = 13 runs. Unity's equality check treats a destroyed component as null, so a destroyed
	/// manager starts no coroutine.
	/// </summary>
	public Coroutine UnloadAssets(float delay = 0f, bool ignoreTimer = true)
	{
		if(this == null || this.gameObject == null)
		{
			return null;
		}
		
		if(ignoreTimer || Time.time >= this._nextUnloadTime)
		{
			this._nextUnloadTime = Time.time + 3.0f;
        	return this.StartCoroutine(this.UnloadAssetsCor(delay));
		}

		return null;
	}
		
	/// <summary>
	/// Waits the delay, then yields until the unused-asset unload completes, waits one more frame,
	/// and forces a garbage collection.
	/// </summary>
	private IEnumerator UnloadAssetsCor(float delay)
	{
		if (delay > 0)
		{
			yield return new WaitForSeconds(delay);
		}
		
		FC.Debug.Log("UiManager: unloading assets!");
		yield return Resources.UnloadUnusedAssets();
		yield return 1;
		GC.Collect();
	}
	
	private IEnumerator LoadSlotMachineAtStartup()
	{
		while (this._slotMachineUi == null || !Brain.FullyLoaded)
		{
			yield return 1;
		}
	}


	public void ShowLobby()
	{
		this.ShowLobby(false);
	}
	
	/// <summary>
	/// Returns from a machine to the lobby. It is refused while free spins remain on a loaded theme
	/// and while a level-up runs. The animated path saves data, refreshes purchases, shows lobby
	/// pop-ups and slides the lobby back over one second; the machine is disabled only when that
	/// slide completes. The immediate path snaps everything into place. Both paths end the
	/// tournament, stop symbol animations and unload assets after two seconds.
	/// </summary>
	public void ShowLobby(bool immediately, bool onFirstLoad = false)
	{
        if (this._slotMachine != null)
        {
            if (this._slotMachine._model._themeConfig != null)
            {
                if (this._slotMachine._model._numFreeSpins > 0)
                {
                    return;
                }
            }
        }

		FC.Debug.Log("UiManager.ShowLobby: " + GetCurrentStateDebugInfo());
		
		if(ExpManager.instance.IsLevelingUp())
		{
			FC.Debug.LogError("Cannot return to the lobby because we are leveling up!");
			return;
		}

		if(!immediately)
		{
			DataPersister.instance.SaveData(true, false);
            IAPManager.instance.RefreshPurchaseData();
        }
		
		LobbyTopBar.instance.EnableDebugButtons(true);
		LobbyTopBar.instance.SetupForLobby(immediately);
		
		CreditBalance.instanceTotalCredits.StopCreditsAnimation();
		
		// Set before the slide starts, so a LoadSlotMachineAssetBundle call still in flight sees
		// the lobby state and stops.
		this._state = UiState.Lobby;
		this._parentState = UiState.Lobby;

		if (SlotMachine.instance != null)
		{
			SlotMachine.instance.BeforeDisable();
			if (PaylineController.instance != null)
			{
				PaylineController.instance.Hide();
			}
		}
		
		//free spins & misc
		if(SliderFreeSpins.instance != null && SliderFreeSpins.instance._go.activeInHierarchy)
		{
			SliderFreeSpins.instance.Hide();
		}
		
		if (UILobby.instance != null)
		{
			UILobby.instance.Show();
		}
		
		if(!immediately)
		{
			PromoManager.instance.TryShowingLobbyPopUps(false);
		}

		this.PlayFirstMusic();

		if (!immediately)
		{
			this.SetSlotMachineButtonStatus(false);
			this.SetUiButtonStatus(false);
			
			this._inStateTransition = true;
			
			AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._menuSlideClosedOut, 0f, 1f, null, null, 0, 1f, 0, null, AudioPlayer.SoundGroup.Important);
			if(SpewManager.instance != null)
			{
				SpewManager.instance.StartDisabling();
			}

			LobbyBottomBar.instance.gameObject.SetActive(true);

			// onFirstLoad activates the bottom bar without calling its Show animation.
			if(!onFirstLoad)
				LobbyBottomBar.instance.Show();
			
			
			if (TournamentLobbySideBar.instance != null)
			{
				TournamentLobbySideBar.instance.Reset();
				TournamentLobbySideBar.instance.ShowCollapsed(true);
			}
			
			LobbyTopBar.instance.RunCollapseAnimation(0.5f);
			LobbyTopBar.instance.UpdateCustomerSupportBadgeCount();

			if (UILobby.instance == null)
			{
				HOTween.To (this._mainScreenMiddle._t, 0.5f, new TweenParms().Prop("localPosition", this._mainScreenMiddle._startPosition).Ease(EaseType.EaseOutCubic).OnComplete(()=>{
					if (SlotMachine.instance != null)
					{
						SlotMachine.instance.enabled = false;
						SlotMachine.instance.gameObject.SetActive(false);
					}
					
					if(FreeGiftManager.instance != null)
					{
						FreeGiftManager.instance.CheckForGifts(false);							
					}
					
					this.SetUiButtonsToProperStatus();
					
					this._inStateTransition = false;
					
					if (SpewManager.instance != null)
					{
						SpewManager.instance.DisableGameObject();
					}
				}));
			}
			else
			{
				// The lobby's lock, set in HideLobbyAndLoadSlotMachine, is released only when this
				// slide completes.
				DOTween.To (()	=> (Vector2)UILobby.instance._scrollRectTransform.localPosition, x	=> UILobby.instance._scrollRectTransform.localPosition = x, 
					UILobby.instance._scrollRectShownPos, 1f).SetEase (Ease.InQuint)
					.OnComplete (() =>
					{
						if (SlotMachine.instance != null)
						{
							SlotMachine.instance.enabled = false;
							SlotMachine.instance.gameObject.SetActive(false);
						}
						
						if (FreeGiftManager.instance != null)
						{
							FreeGiftManager.instance.CheckForGifts(false);						
						}
						
						this.SetUiButtonsToProperStatus();
						
						this._inStateTransition = false;
						
						UILobby.instance.SetLockStatus(false);

						if (SpewManager.instance != null)
						{
							SpewManager.instance.DisableGameObject();
						}
					});
			}
			


			LobbyTopBar.instance._backButton.Show(false, 0.5f);
			
			this.SetQuitButtonStatus(true, 0.5f);

			if (this._onLobbyShow != null)
			{
				this._onLobbyShow();
			}
			
			SliderOutOfBoosts.HideAllSliders(true);
			TournamentDataManager.instance.LoadTournaments();
		}
		else
		{
			LobbyTopBar.instance.RunCollapseAnimation(0);
			
			if (UILobby.instance != null)
			{
				UILobby.instance._scrollRectTransform.localPosition = UILobby.instance._scrollRectShownPos;
				UILobby.instance.SetLockStatus(false);
			}
			else
			{
				this._mainScreenMiddle._t.localPosition = this._mainScreenMiddle._startPosition;
			}
			
			if (SlotMachine.instance != null)
			{
				SlotMachine.instance.enabled = false;
				SlotMachine.instance.gameObject.SetActive(false);
			}
			
			if (FreeGiftManager.instance != null)
			{
				FreeGiftManager.instance.CheckForGifts(false);						
			}
			
			this.SetUiButtonsToProperStatus();
			
			this._inStateTransition = false;
			
			// The machine was disabled just above, so SetUiButtonsToProperStatus skipped its
			// buttons. They are turned off explicitly here.
			this.SetSlotMachineButtonStatus(false);
			
			if (SpewManager.instance != null)
			{
				SpewManager.instance.DisableGameObject();
			}

			LobbyTopBar.instance._backButton.Show(false, 0);

			this.SetQuitButtonStatus(true, 0);

			SliderOutOfBoosts.HideAllSliders(true);
			TournamentDataManager.instance.LoadTournaments();
		}

		//now that we're not in the slot machine
		TournamentDataManager.instance.EndTournament(false);
		
		if(PaylineController.instance != null)
		{
			PaylineController.instance.StopAfterNextAnimFinishes();
		}
		
		SlotReelSymbol.StopAllAnimations();

		RemoteSaves.instance.CheckConnection();
		
		instance.UnloadAssets(2f);

	}

	private IEnumerator LoadTournamentsAfterDelay(float delay)
	{
		yield return new WaitForSeconds(delay);
		TournamentDataManager.instance.LoadTournaments();
	}
	
	/// <summary>
	/// Hides any device-guid conflict dialog first, and does nothing if the new-version dialog is
	/// already shown. required is passed to the dialog once it loads.
	/// </summary>
	public void ShowNewVersionAvailableDialog(bool required = true)
	{
		if (this.TryShowingFullscreenWindow())
		{
			if (DeviceGuidConflictDialog.instance != null)
			{
				DeviceGuidConflictDialog.instance.Hide(true);
			}

			if (NewVersionAvailableDialog.instance != null && NewVersionAvailableDialog.instance.Shown())
			{
				return;
			}
			AsynchronousLoadingManager._instance.RequestGameObjectLoad("views/newVersionAvailable", true, (GameObject go) => { if (go != null) go.GetComponent<NewVersionAvailableDialog>()._required = required; });
		}
	}

    /// /////////
    public void ShowCollectChestWindow()
    {
        // Not gated by TryShowingFullscreenWindow. The loaded popup is parented under this
        // manager's canvas.
        AsynchronousLoadingManager._instance.RequestGameObjectLoad(this._footprint.hourlyBonusPopup, true,
            (GameObject go) =>
          {
              if (go != null)
              {
                  go.transform.SetParent(this._canvas.transform);
              }
          }
        );
    }

	/// /////////

	public void ShowFriendInvitedWindow()
	{
		Brain.instance.ShowGenericInfoMessage("Your friend bonus will be upgraded once your friend accepts your invite.", null, "OK", "WELL DONE!", false);
	}
	
	public void ShowIncentivizedPushWindow()
	{
		if (this.TryShowingFullscreenWindow())
		{
		}
	}
	
	/// <summary>
	/// Case-insensitive lookup that returns null for unknown ids.
	/// </summary>
	public SlotMachineLobbyConfig GetThemeConfig(string themeId)
	{
		return this._themeConfigs.ContainsKey(themeId.ToLower()) ? this._themeConfigs[themeId.ToLower()] : null;
	}
	
	/// <summary>
	/// False for unknown ids and for themes tagged ComingSoon.
	/// </summary>
	public bool IsThemeValidForGame(string themeId)
	{
		return this._themeConfigs != null && this._themeConfigs.ContainsKey(themeId.ToLower()) &&
			this._themeConfigs[themeId.ToLower()]._TagType != ThemeSelectorTags.TagType.ComingSoon;
	}

	/// <summary>
	/// Example: five configs with two tagged ComingSoon give 3. An empty or null table gives 0.
	/// </summary>
	public int GetNumPlayableThemes()
	{
		int playableThemes = 0;
		
		if (this._themeConfigs != null)
		{
			if (this._themeConfigs.Count > 0)
			{
				foreach (SlotMachineLobbyConfig lobbyConfig in this._themeConfigs.Values)
				{
					if (lobbyConfig._TagType != ThemeSelectorTags.TagType.ComingSoon)
					{
						playableThemes++;
					}
				}
			}
		}
		
		return playableThemes;
	}

	/// <summary>
	/// True only for an idle lobby: an instance exists, the state is Lobby, no transition is
	/// running, and no click waits in any of the three deferral paths (the last-window callback,
	/// the slot-button callback or CallAfterTransition).
	/// </summary>
	public static bool IsInLobby()
	{
		if (instance == null)
		{
			return false;
		}
		else if (instance._state != UiState.Lobby)
		{
			return false;
		}
		else if (instance._inStateTransition)
		{
			return false;
		}
		else if (FullScreenWindow._lastWindowHidingCallback != null)
		{
			return false;
		}

		else if (instance._onSlotMachineButtonEnableCallback != null)
		{
			return false;
		}
		else if (instance._callAfterTransition)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// A second request made while a dialog exists is dropped, not queued.
	/// </summary>
	public void ShowGenericDialog(string title, string bodyText, Action<bool> callback, string yesButtonText = "Yes", string noButtonText = "No")
	{
		if (GenericDialog.instance == null)
		{
			AsynchronousLoadingManager._instance.RequestGameObjectLoad(this._footprint.generic, true,
				(GameObject go) =>	{
				if (go != null)
				{
					GenericDialog dialog = go.GetComponent<GenericDialog>();
					dialog.SetData(title, bodyText, callback, yesButtonText, noButtonText);
				}
			});
		}
	}
	
	/// <summary>
	/// Instantiates the prefab synchronously when no dialog exists, then calls SetData on
	/// CloudSyncDialog.instance. The new object must therefore set that instance while it is being
	/// instantiated.
	/// </summary>
	public void ShowCloudSyncDialog(string bodyText1, string bodyText2, Action<CloudSyncDialog.CloudSyncData> callback, string newSaveJson, string newSaveGuid, int newSaveRid, int newSaveVersion)
	{
		DownloadingAndErrorDialog dEDialogInstance = DownloadingAndErrorDialog.GetInstance(DownloadingAndErrorDialog.DialogState.DownloadedSaveReadyToLoad);
		
		if (dEDialogInstance != null)
		{
			dEDialogInstance.HideImmediately();
		}

		if (CloudSyncDialog.instance == null)
		{
			GameObject dialogPrefab = Resources.Load(GameSettings.instance._footprint.cloudSync) as GameObject;
			Instantiate(dialogPrefab);
		}
		
		CloudSyncDialog.instance.SetData(bodyText1, bodyText2, callback, newSaveJson, newSaveGuid, newSaveRid, newSaveVersion);

	}
	
	/// <summary>
	/// Remembers the screen under the window in _lastState and marks _state as FullScreenWindow.
	/// The machine buttons are disabled only when that screen is the machine; _parentState is left
	/// unchanged.
	/// </summary>
	public void OnOtherUiOpen(iWindow window)
	{
		if (this._parentState == UiState.SlotMachine)
		{
			this.SetSlotMachineButtonStatus(false);
		}
		
		this._lastState = this._parentState;
		this._state = UiState.FullScreenWindow;
	}

	public void UpdateUIButtonStatusToWindow(iWindow window)
	{
        this.SetUiButtonStatus(false);
	}

	/// <summary>
	/// A cached slot-button click is cleared before the spin flag is re-enabled, so it is discarded
	/// rather than run. _state then returns to _parentState.
	/// </summary>
	public void OnOtherUiClosed()
	{
		if (this._parentState == UiState.SlotMachine)
		{
			this._onSlotMachineButtonEnableCallback = null;
			this.SetSlotMachineButtonStatusForSpin(true);
			this.SetSlotMachineButtonStatus(true);
		}
		
		this.SetUiButtonsToProperStatus();
		
		
		this._state = this._parentState;
	}
	
	/// <summary>
	/// The callback is cleared before it runs, so a callback that toggles the buttons again cannot
	/// run it twice. If a level-up is coming, the cached click is discarded.
	/// </summary>
	public void SetSlotMachineButtonStatusForSpin(bool status)
	{
		this._slotMachineButtonsEnabled = status;
		
		if (status == true)
		{
			if (this._onSlotMachineButtonEnableCallback != null)
			{
				Action cb = this._onSlotMachineButtonEnableCallback;
				this._onSlotMachineButtonEnableCallback = null;
				
				FC.Debug.Log ("running callback 1");
				if (!ExpManager.instance.WillLevelUp())
				{
					FC.Debug.Log ("running callback 2");
					cb();
				}
			}
		}
		else if (status == false)
		{
			BigWinText.instance.HideBigWinMessage(false);
		}
	}

	/// <summary>
	/// Does nothing when the machine UI is missing or the status is unchanged, so SpinAgain runs
	/// only on a real change from false to true. Disabling hides the big-win message unless
	/// hideBigWinMessage is false or a level-up is running.
	/// </summary>
	public void SetSlotMachineButtonStatus(bool status, bool hideBigWinMessage = true)
	{
		if (this._slotMachineUi == null || this._slotMachineUi._slotMachineButtonStatus == status)
		{
			return;
		}
		this._slotMachineUi._slotMachineButtonStatus = status;
			
		for (int i = 0; i < this._slotMachineUi._slotMachineButtons.Length; ++i)
		{
			tk2dFcButtonWrapper ms = this._slotMachineUi._slotMachineButtons[i];
            
			ms.Enabled = status;
		}
		for (int i = 0; i < this._slotMachineUi._reelBgButtons.Length; ++i)
		{
			tk2dButton reelButton = this._slotMachineUi._reelBgButtons[i];
			reelButton.enabled = status;
		}
		if (!status && hideBigWinMessage && !ExpManager.instance.IsLevelingUp())
		{
			BigWinText.instance.HideBigWinMessage(false);
		}

		if (status)
		{
			this._slotMachine.SpinAgain();
		}
	}

	/// <summary>
	/// Reads the first lobby button as representative of all of them, so _uiButtons must not be
	/// empty.
	/// </summary>
	public bool GetUiButtonStatus()
	{
		return this._uiButtons[0].enabled;
	}
	
	public void SetUiButtonStatus(bool status)
	{
		for (int i = 0; i < this._uiButtons.Count; ++i)
		{
			if(this._uiButtons[i] != null)
			{
				this._uiButtons[i].Enabled = status;
			}
		}
	}

    /// <summary>
    /// The buttons are on only when no full-screen window is open and the lobby exists and reports
    /// loaded. The machine's buttons follow the same value while an enabled machine exists.
    /// </summary>
    public void SetUiButtonsToProperStatus()
    {
        bool shouldBeOn = false;

        if (this._currentFullScreenWindow == null)
        {
            shouldBeOn = true;
        }
		if (UILobby.instance == null || !UILobby.instance._loaded)
		{
			shouldBeOn = false;
		}

		this.SetUiButtonStatus(shouldBeOn);
		if (SlotMachine.instance != null && SlotMachine.instance.enabled)
		{
			this.SetSlotMachineButtonStatus(shouldBeOn);
		}
	}
	
	
	/// <summary>
	/// Shows or hides the dimming backdrop. The event fires before any visual change. Animated
	/// fades run for duration after delay with a linear ease, and a hide deactivates the object
	/// only when the fade completes. Unanimated changes apply at once. alpha sets the shown
	/// opacity; for example, 0.8 gives black at 80 percent.
	/// </summary>
	public void SetBlackStatus(bool status, bool animated = false, float duration = 2f, float delay = 0f, float alpha = 0.8f)
	{
		if (status == this._blackStatus)
		{
			return;
		}
		this._blackStatus = status;

		if (this._onBlackScreenChanged != null)
		{
			this._onBlackScreenChanged(this._blackStatus);
		}
		
		if (this._blackTween != null)
		{
			if (!this._blackTween.destroyed)
			{
				if (!this._blackTween.isComplete)
				{
					this._blackTween.Kill();
				}
			}
		}
		
		Color goalColor;
		
		if (status)
		{
			goalColor = new Color(0, 0, 0, alpha);
		}
		else
		{
			goalColor = new Color(0, 0, 0, 0);
		}
		
		if (animated || status)
		{
			HelperMethods.ChangeLayer(this._black.gameObject, "svUI");
		}
		
		this._black.GetComponent<UnityEngine.UI.Button>().interactable = status;
		
		if (animated)
		{
			if(status)
			{
				// interactable was just set to status, which is true here, so this condition comes
				// down to whether the object is inactive.
				if(!this._black.GetComponent<UnityEngine.UI.Button>().interactable || !this._black.gameObject.activeSelf)
				{
					this._black.enabled = true;
					this._black.gameObject.SetActive(true);
				}
			}

			FC.Debug.Log(Time.realtimeSinceStartup + ": setting black status: " + status);

			this._blackTween = HOTween.To (this._black, duration, new TweenParms ().Prop ("color", goalColor).Delay(delay).Ease(EaseType.Linear).OnComplete ((TweenEvent p_callbackData) => 
			{
				if (status == false)
				{
					this._black.enabled = false;
					this._black.gameObject.SetActive(false);
					HelperMethods.ChangeLayer(this._black.gameObject, "svUI");
				}
			}));
		}
		else
		{
			this._black.GetComponent<UnityEngine.UI.Button>().interactable = status;
			this._black.gameObject.SetActive(status);
			this._black.color = goalColor;
		}
	}

    /// <summary>
    /// Does nothing without a _white image. Otherwise the overlay is activated when the tween
    /// starts and deactivated when it completes.
    /// </summary>
    public void FadeFromWhite(float time, float delay)
    {
        if (this._white == null)
        {
            return;
        }
        HOTween.From(this._white.color, time, new TweenParms().Prop("color", new Color(1f, 1f, 1f, 1f)).Delay(delay).OnStart((TweenEvent data) =>
        {
            FC.Debug.Log("on start");
            this._white.gameObject.SetActive(true);
        }).OnComplete((TweenEvent data) =>
        {
            this._white.gameObject.SetActive(false);
        }));
    }
	
	/// <summary>
	/// Passes the inverse: status true keeps the top bar where the backdrop can dim it, and false
	/// moves it above the backdrop.
	/// </summary>
	public void SetTopBarCanGreyOut(bool status = true)
	{
		LobbyTopBar.instance.MoveAboveBlack(!status);
	}
	
	/// <summary>
	/// Example output: lobbyState=Lobby, gameState=Lobby, machineTheme=null, machineState=null,
	/// frame=1,234, where the frame number uses the culture's group separator.
	/// </summary>
	public string GetCurrentStateDebugInfo()
	{
		SlotMachine sm = SlotMachine.instance;
		string info = string.Format("lobbyState={0}, gameState={1}, machineTheme={2}, machineState={3}, frame={4:N0}",
		                            instance._state, this.GetCurrentGameState(), (sm != null ? sm._id : "null"), (sm != null ? sm._state.ToString() : "null"), Time.frameCount);
		
		return info;
	}
	
	/// <summary>
	/// Decided by whether the machine component is enabled, not by _state, so the result can differ
	/// from _state during transitions.
	/// </summary>
	public GameState GetCurrentGameState()
	{
		if (SlotMachine.instance != null && SlotMachine.instance.enabled)
		{
			return GameState.SlotMachine;
		}
		
		return GameState.Lobby;
	}
	
	/// <summary>
	/// Returns the machine's theme id while in a machine, and otherwise the enum name, such as
	/// Lobby.
	/// </summary>
	public string GetCurrentGameStateTheme()
	{
		GameState gs = this.GetCurrentGameState();
		if (gs == GameState.SlotMachine)
		{
			return SlotMachine.instance._themeConfig._id;
		}
		else
		{
			return gs.ToString();
		}
	}

	/// /////////

	// Functions from control object:

	public void ShowFreeSpinsRemaining(int cnt)
	{
		// The two text objects are exclusive: each of these helpers enables one and disables the
		// other. Example: 5 gives "5 free spins remaining."
		this._slotMachineUi._xPaysY.text = string.Format("{0} free spins remaining.", cnt);
		this._slotMachineUi._xPaysY.gameObject.SetActive(true);
		this._slotMachineUi._youWonX.gameObject.SetActive(false);
	}

	public void ShowTextJackpotLevel()
	{
		this._slotMachineUi._xPaysY.gameObject.SetActive(false);
		this._slotMachineUi._youWonX.gameObject.SetActive(true);
	}

	public void ShowTextXPaysY(int cnt, string symbolName, double winAmount, int paylineId)
	{
		// Example: 3, Bell and 1500 give "3 x Bell pays 1,500.", since N0 adds group separators
		// according to the culture.
		this._slotMachineUi._xPaysY.text = string.Format("{0} x {1} pays {2:N0}.", cnt, symbolName, winAmount);
		this._slotMachineUi._xPaysY.gameObject.SetActive(true);
		this._slotMachineUi._youWonX.gameObject.SetActive(false);
	}

	public void ShowTextXPaylinesWinsY(int numPaylines, double winAmount)
	{
		// Example: 2 paylines winning 800 give "2 paylines wins 800!"
		if (numPaylines == 1)
		{
			this._slotMachineUi._youWonX.text = string.Format("{0} payline wins {1:N0}!", numPaylines, winAmount);
		}
		else
		{
			this._slotMachineUi._youWonX.text = string.Format("{0} paylines wins {1:N0}!", numPaylines, winAmount);	
		}
		this._slotMachineUi._xPaysY.gameObject.SetActive(false);
		this._slotMachineUi._youWonX.gameObject.SetActive(true);
	}

	public void ShowTextYouWonX(string win)
	{
		this._slotMachineUi._youWonX.text = string.Format("You won {0}!", win);
		this._slotMachineUi._xPaysY.gameObject.SetActive(false);
		this._slotMachineUi._youWonX.gameObject.SetActive(true);
	}

	public void ShowOutOfCoins()
	{
		// The objective is recorded each time the message is shown.
		Tracking.CompleteObjective(TrackingObjective.SawOutOfMoneyMessage);
		this._slotMachineUi._youWonX.text = "You're out of coins. Get more now!";
		this._slotMachineUi._xPaysY.gameObject.SetActive(false);
		this._slotMachineUi._youWonX.gameObject.SetActive(true);
	}

	/// <summary>
	/// Counts calls and is never reset, so the cycle carries on across machines.
	/// </summary>
	private int _messageRotator = 0;
	public void ShowMessageRotation()
	{
		// Example: the first four calls use rot 0, 1, 2 and then 0 again.
		int rot = this._messageRotator % MAX_LINES_PLAYED_MESSAGES;
		++this._messageRotator;
		switch (rot)
		{
			case 0:
				this.ShowLinesPlayed();
				break;
			case 1:
				this.ShowLinesPlayed("Level up to unlock scene!");
				break;
			case 2:
				this.ShowLinesPlayed("Bigger bets level up faster!");
				break;
		}
	}

	public void ShowLinesPlayed(string otherMsg = null)
	{
		this._slotMachineUi._xPaysY.gameObject.SetActive(false);
		this._slotMachineUi._youWonX.gameObject.SetActive(true);

		// Null selects the default lines message. Any other string, including an empty one,
		// replaces it.
		if (otherMsg == null)
		{
            this._slotMachineUi._youWonX.text = "Playing 30 lines - Good Luck!";
        }
        else
        {
			this._slotMachineUi._youWonX.text = otherMsg;
		}
	}

	public void SetBetPlusGrey(bool isGrey)
	{
		// Greying the bet-plus button also hides both the bet-plus and the max-bet effects.
		this._slotMachineUi._betPlus.Interactable = !isGrey;
		if(this._slotMachineUi._betPlusFX != null)
			this._slotMachineUi._betPlusFX.SetActive(!isGrey);
		if(this._slotMachineUi._betMaxFX != null)
			this._slotMachineUi._betMaxFX.SetActive(!isGrey);
	}

	public void SetMaxBetGrey(bool isGrey)
	{
		this._slotMachineUi._maxBet.Interactable = !isGrey;
	}

	public void SetBetMinusGrey(bool isGrey)
	{
		this._slotMachineUi._betMinus.Interactable = !isGrey;
	}
	
	/// /////////
	
	public void SetInStateTransition(bool value)
	{
		this._inStateTransition = value;
	}
	
	/// <summary>
	/// Moves a transform to endPos along a bowed path over totalTime. The transform must stay alive
	/// for that long.
	/// </summary>
	public void GenericMoveTransformInArc(Transform prize, Vector3 endPos, float totalTime, float arcAmount = 250f, System.Action onDoneCb = null)
	{
		base.StartCoroutine(this.GenericMoveTransformInArcCor(prize, endPos, totalTime, arcAmount, onDoneCb));
	}
	
	private IEnumerator GenericMoveTransformInArcCor(Transform prize, Vector3 endPos, float totalTime, float arcAmount, System.Action onDoneCb)
	{
		Vector3 startPos = prize.position;
		float time = 0;
		
		// Both ends are placed 100 below the smaller z, so the flight stays on one plane. Example:
		// a start z of 0 and an end z of 50 put both at -100.
		startPos.z = Mathf.Min(endPos.z, startPos.z) - 100;
		endPos.z = startPos.z;
		
		prize.position = startPos;
		
		Vector3 diff = (endPos - startPos).normalized;
		// An offset perpendicular to the path in the XY plane, scaled by arcAmount. Moving right,
		// diff is (1,0,0) and its cross with forward is (0,-1,0), so the default 250 bows the path
		// 250 units down when the curve value is 1.
		Vector3 upVec = Vector3.Cross(diff, Vector3.forward) * arcAmount;
		
		upVec.z = 0f;
		
		while(true)
		{
			// Yields before the first move, so the position first changes on the next frame. With
			// a totalTime of 0, t becomes infinite on that frame and the loop ends.
			yield return 1;
			
			time += Time.deltaTime;
			
			float t = time / totalTime;
			
			// Progress along the line and the height of the bow are shaped by separate curves. t
			// can exceed 1 on the final frame.
			prize.position = Vector3.Lerp(startPos, endPos, this._prizeMoveCurve.Evaluate(t)) +
				Vector3.Lerp(Vector3.zero, upVec, this._prizeMoveCurveUp.Evaluate(t));
			
			if(t >= 1)
			{
				break;
			}
		}
		
		if(onDoneCb != null)
		{
			onDoneCb();
		}
	}

    /// <summary>
    /// Used as the action of the downloading dialog, and as the load step of the cloud-save flow.
    /// </summary>
    public void ResetDataAndLoadSave(string json, string newGuid, int expectedRandomId)
    {
        base.StartCoroutine(this.ResetDataAndLoadSaveCor(json, newGuid, expectedRandomId));
    }
	
	/// <summary>
	/// True from the moment a newer cloud save is detected until it is loaded or declined.
	/// CanLeaveLobby returns false in the meantime.
	/// </summary>
	public bool _getNewestSave = false;
	
	/// <summary>
	/// Waits for the full reset, which keeps downloads because fromOptionsScreen is false, before
	/// replacing the data. It then snaps to the lobby, clears _getNewestSave and reports the new
	/// guid.
	/// </summary>
	private IEnumerator ResetDataAndLoadSaveCor(string json, string newGuid, int expectedRandomId)
	{
		yield return this.ResetData(false, () =>
		{
			UiManager.instance.SetUiButtonStatus(false);
			
			
			DataPersister.instance.ReplaceDataWithDownloadedSave(json, newGuid, expectedRandomId,
				() => {
				//show lobby, remove downloading and error dialog
				DownloadingAndErrorDialog dEDialogInstance = DownloadingAndErrorDialog.GetInstance(DownloadingAndErrorDialog.DialogState.DownloadedSaveReadyToLoad);
		
				if (dEDialogInstance != null)
					dEDialogInstance.HideImmediately();
				
				UiManager.instance.ShowLobby(true);
				this._getNewestSave = false;
				
				HelperMethods.LaunchedGameAndGuidHasBeenSet(newGuid);
			});
		});
	}
    
    /// <summary>
    /// Handles a cloud save found for a known guid. With autoLoadSave the data is replaced at once
    /// and the lobby shown. Otherwise the method waits for an idle lobby, returning if a
    /// downloading dialog already covers the screen. It then shows a comparison dialog when
    /// _facebookConnectedCloudSync is 2, or a downloading dialog whose action resets and loads the
    /// save. The counter is reset to 0 only on this second path.
    /// </summary>
    public void GotExistingGuidSoShowDialogAndLoadExistingSave(string guid, bool autoLoadSave, string pdJson, int expectedRandomId)
    {
        this._getNewestSave = true;

        if (!autoLoadSave)
        {
            DownloadingAndErrorDialog dEDialogInstance = DownloadingAndErrorDialog.GetInstance(DownloadingAndErrorDialog.DialogState.DownloadedSaveReadyToLoad);
		
            //if there is already a currently visible "downloading data" dialog, then we shouodnt have to do anything and can return
            if (this._state == UiState.FullScreenWindow && dEDialogInstance != null)
            {
                    FC.Debug.Log("GotExistingGuid but Downloading save dialog already exists.  Returning!");
                return;
            }

            if (this._state != UiState.Lobby || this._inStateTransition == true)
            {
                this._getNewestSave = true;
                
                // The coroutine calls back into this method with autoLoadSave false once the lobby
                // is idle.
                base.StartCoroutine(this.WaitForLobbyToReloadSaveCor(guid, pdJson, expectedRandomId));
                return;
            }
        }
        
        //if 'autoload', then dont show a dialog and say yes immediately
        if (autoLoadSave)
        {
            DataPersister.instance.ReplaceDataWithDownloadedSave(pdJson, guid, expectedRandomId,
                () => 
                {
                    DownloadingAndErrorDialog dEDialogInstance = DownloadingAndErrorDialog.GetInstance(DownloadingAndErrorDialog.DialogState.DownloadedSaveReadyToLoad);
		
                    if (dEDialogInstance != null)
                        dEDialogInstance.HideImmediately();

                    UiManager.instance.ShowLobby(true);
                    this._getNewestSave = false;
                }
            );
            return;
        }
        else
        {
            if (_facebookConnectedCloudSync == 2)
            {
                PersistedData newSave = null;
                try
                {
                    // Parses the text after the first twelve characters. A parse failure is logged
                    // and leaves newSave null, and then no comparison dialog appears.
                    newSave = JsonReader.Deserialize<PersistedData>(pdJson.Substring(12));
                }
                catch (Exception e)
                {
                    newSave = null;
                    
                    FC.Debug.LogError("LoadNewData fail! failed parsing json: JsonFx exception: " + e.Message + ", " + pdJson);
                }
                
                if (newSave != null)
                {
                    DateTime localSaveTime = DataPersister.instance._data.updateDate;
                    
                    // An unset save date is shown as the current date.
                    if (!HelperMethods.IsSet(localSaveTime))
                    {
                        localSaveTime = DateTime.Now;
                    }
                    
                    DateTime newSaveTime = newSave.updateDate;
                    
                    if (!HelperMethods.IsSet(newSaveTime))
                    {
                        newSaveTime = DateTime.Now;
                    }
                    
                    // Both panels use the same layout: the date as full month name, day and year,
                    // then the level, then the coins with group separators.
                    string current = string.Format("Last Played: {0}\nLevel: {1}\nCoins: {2}",
                                                    localSaveTime.ToString ("MMMM dd, yyyy"), DataPersister.instance._data.xpLevel,
                                                    DataPersister.instance._data.numCoins.ToString("N0"));
                    string newSav = string.Format("Last Played: {0}\nLevel: {1}\nCoins: {2}",
                                                  newSaveTime.ToString ("MMMM dd, yyyy"), newSave.xpLevel, newSave.numCoins.ToString("N0"));
                    
                    instance.ShowCloudSyncDialog(current, newSav, LoadSaveCallback, pdJson, guid, expectedRandomId, newSave.versionNumber);
                }
                else
                {
                    FC.Debug.LogWarning("LoadNewData fail! deserialized object was null.");
                }
                
                
                // The downloading dialog is hidden whether or not the comparison dialog could be
                // built.
                DownloadingAndErrorDialog dEDialogInstance = DownloadingAndErrorDialog.GetInstance(DownloadingAndErrorDialog.DialogState.DownloadedSaveReadyToLoad);
		
                if (dEDialogInstance != null)
                    dEDialogInstance.HideImmediately();
            }
            else
            {
                Brain.instance.ShowDownloadingAndErrorDialog(
                    DownloadingAndErrorDialog.DialogState.DownloadedSaveReadyToLoad,
                    this.GetCloudSyncSaveInfoString("loading save"),
                    () =>
                    {
                        ResetDataAndLoadSave(pdJson, guid, expectedRandomId);
                    }
                );
            }
        }
        
        _facebookConnectedCloudSync = 0;
    }
    
    public static int _facebookConnectedCloudSync = 0;
    
    /// <summary>
    /// p1 true loads the downloaded save through a full reset. False keeps the local data but gives
    /// it the downloaded save's version number, writes it, and clears _getNewestSave.
    /// </summary>
    private void LoadSaveCallback(CloudSyncDialog.CloudSyncData data)
    {
        if (data.p1)
        {
            base.StartCoroutine(this.ResetDataAndLoadSaveCor(data.newSaveJson, data.newSaveGuid, data.newSaveRid));
        }
        else
        {
            this._getNewestSave = false;
            
            DataPersister.instance._data.versionNumber = data.newSaveVersion;
            
            DataPersister.instance.WriteData(true, true);
        }
    }
    
    /// <summary>
    /// Example: "loading save" gives "loading save:  daysPlayedInARow(4)" with two spaces, one from
    /// the appended ": " and one from the format's leading space.
    /// </summary>
    public string GetCloudSyncSaveInfoString(string txt)
    {
        StringBuilder sb = new StringBuilder();
        
        if (sb == null)
        {
            FC.Debug.LogError("SB is null in GetCloudSyncSaveInfoString!");
            return "Bad info";
        }
        
        sb.Append(txt + ": ");
        
        PersistedData data = Brain.instance._pd;
        sb.AppendFormat(" daysPlayedInARow({0})", data.daysPlayedInARow);
		
        return sb.ToString();
    }

    /// /////////

	
	private IEnumerator WaitForLobbyToReloadSaveCor(string guid, string pdJson, int expectedRandomId)
	{
		// Checks every frame until the lobby is idle, or stops waiting early when the downloading
		// dialog is on screen. It then disables the lobby buttons, waits a quarter second and
		// calls the handler again.
		FC.Debug.Log("WaitForLobbyToReloadSaveCor start");
		//wait for lobby & no full screen window
		while (this._state != UiState.Lobby || this._inStateTransition == true)
		{
			//if we are looking directly at the 'downloading data from server...' screen then we should break out
			DownloadingAndErrorDialog dEDialogInstance = DownloadingAndErrorDialog.GetInstance(DownloadingAndErrorDialog.DialogState.DownloadedSaveReadyToLoad);
		
			if (_state == UiState.FullScreenWindow && dEDialogInstance != null)
			{
				FC.Debug.Log("WaitForLobbyToReloadSaveCor breaking out because we're looking at the downloading stuff dialog");
				break;
			}
			else
			{
				yield return 1;
			}
		}
		
		FC.Debug.Log("WaitForLobbyToReloadSaveCor reloading save now");
		
		UiManager.instance.SetUiButtonStatus(false);
		
		yield return new WaitForSeconds(0.25f);

		this.GotExistingGuidSoShowDialogAndLoadExistingSave(guid, false, pdJson, expectedRandomId);
	}
	
	/// <summary>
	/// Applies saved sound and music preferences, starts music, reports a stored guid and starts
	/// WaitForLoaded. Later calls return at once until ResetDataCor clears _loaded.
	/// </summary>
	private void OnDataLoaded(PersistedData d)
    {
		FC.Debug.Log ("UiManager.OnDataLoaded is called; _loaded = " + this._loaded);
        if(this._loaded)
		{
			//nothing to do. this function can be called multiple times, so we only call the important stuff once...
			return;
		}
		
        // A fresh data load forgets any cached machine config, so the next entry loads it again.
        this._themeConfig = null;

        AudioPlayer.instance.SetGroupEnabled(AudioPlayer.SoundGroup.Important, d.sounds, true);
        AudioPlayer.instance.SetGroupEnabled(AudioPlayer.SoundGroup.Music, d.music, true);
		
		PlayFirstMusic();

		if(StringExtensions.IsNotEmpty(d.guid))
		{
			HelperMethods.LaunchedGameAndGuidHasBeenSet(d.guid);
		}
		
		this._loaded = true;
		base.StartCoroutine(this.WaitForLoaded());
	}

	/// <summary>
	/// Lobby pop-ups are requested two seconds after the lobby is ready.
	/// </summary>
	private IEnumerator CheckAndShowPromoAfterDelay()
	{
		yield return new WaitForSeconds(2);
		
		PromoManager.instance.TryShowingLobbyPopUps(false);
	}
	

	#region ReelDragHandling

	/// <summary>
	/// Each reel background button feeds the drag: pressing starts it, auto-fire moves it, and
	/// releasing ends it. Calling this twice subscribes twice, and each RemoveDragHandler call
	/// removes one subscription per handler.
	/// </summary>
	public void SetupReelDragHandler()
	{
		foreach (tk2dButton b in _slotMachine._uiManagerSlotMachine._reelBgButtons)
		{
			b.ButtonAutoFireEvent += DraggedReel;
			b.ButtonUpEvent += StoppedDrag;
			b.ButtonDownEvent += StartedDrag;
		}
	}

	public void RemoveDragHandler()
	{
		foreach (tk2dButton b in _slotMachine._uiManagerSlotMachine._reelBgButtons)
		{
			b.ButtonAutoFireEvent -= DraggedReel;
			b.ButtonUpEvent -= StoppedDrag;
			b.ButtonDownEvent -= StartedDrag;
		}
	}

	/// <summary>
	/// Once the total passes this limit, the reels stop following the finger, although the distance
	/// keeps growing.
	/// </summary>
	private float _maxReelDragDistance = 300.0f;
	private float _reelDragDistance = 0.0f;
	private float _startTime;
	private bool _dragging = false;
	/// <summary>
	/// A drag begins only when spinning is allowed, no drag is active and the backdrop is hidden.
	/// It raises the spin lockout by the reel count (5 reels add 5), and StoppedDrag later takes
	/// that amount back or leaves the reels to finish the drag.
	/// </summary>
	private void StartedDrag(tk2dButton source)
	{
		if(this._slotMachineButtonsEnabled && !this._dragging && !this._blackStatus)
		{
			this._dragging = true;
			this._reelDragDistance = 0f;
			this._startTime = Time.time;
			this._slotMachine.ResetSymbolsAndPaylineForSpin ();
			this._slotMachine._spinLockout += this._slotMachine._reels.Count;
		}
	}

	/// <summary>
	/// A drag of 30 units or more, with the buttons still enabled, releases the lockout and spins
	/// with autospin turned off. On shorter drags each reel is told to stop dragging; the lockout
	/// is released here only when the machine is already waiting on it.
	/// </summary>
	private void StoppedDrag(tk2dButton source)
	{
		if(this._dragging == true)
		{
			this._dragging = false;

			float totalTime = Time.time - this._startTime;
			float speed = this._reelDragDistance / totalTime;

			if( Mathf.Abs(this._reelDragDistance) >= 30f &&
			    Mathf.Abs(speed) >= 0f &&
			   this._slotMachineButtonsEnabled)
			{
				this._slotMachine._spinLockout -= this._slotMachine._reels.Count;
				this._slotMachine.SetAutoSpin (false);
				this.SpinReels ();
			}
			else
			{
				if(!this._slotMachine._isWaitingToSpinFromLockout)
				{
					foreach(SlotReelDistance reel in this._slotMachine._reels)
					{
						reel.DragReelStop ();
					}
				}
				else
				{
					this._slotMachine._spinLockout -= this._slotMachine._reels.Count;
				}
			}
		}
	}

	/// <summary>
	/// The distance grows by the unsigned vertical delta times _screenRatio, so upward and downward
	/// drags both count. Example with a ratio of 0.5: 40-pixel moves add 20 each. After 15 moves
	/// the total is 300 and the reels still move; the 16th reaches 320 and the reels stop
	/// following.
	/// </summary>
	private void DraggedReel(tk2dButton source)
	{
		if(this._dragging == true)
		{
			float absDragY = Mathf.Abs(source._touch.deltaPosition.y)*this._screenRatio;

            this._reelDragDistance += absDragY;
			if(this._reelDragDistance <= this._maxReelDragDistance)
			{
				foreach(SlotReelDistance reel in this._slotMachine._reels)
				{
					reel.DragReel (absDragY);
				}
			}
		}
	}
	
	#endregion

    /// <summary>
    /// Opens the native review prompt directly, without the click cache or window checks, and
    /// passes cancelable as false.
    /// </summary>
    public void ShowReview()
    {
        string title = "Like Jackpot Bonus Casino?";
        
        bool cancelable = false;
        
        EtceteraAndroid.askForReviewNow(title, "Leave us a 5-star review!", cancelable);
		
        return;
    }
	
	#region new review shit
	

	/// <summary>
	/// Waits the delay, then goes through the same click-cache and window checks as an immediate
	/// pop-up.
	/// </summary>
	private IEnumerator PopUpReviewScreenCor(float delay)
	{
		yield return new WaitForSeconds(delay);
		PopUpReviewScreenImmediately();
	}
	
	/// <summary>
	/// Requests the rate-us prefab and tells ReviewScreen to use its pop-up mode.
	/// ShowNormalReviewScreen does the same in normal mode, without the click cache.
	/// </summary>
	private void PopUpReviewScreenImmediately()
	{
		if (this.CacheSlotMachineButtonClick(this.PopUpReviewScreenImmediately))
		{
			return;
		}
	
		if (this.TryShowingFullscreenWindow())
		{
			AsynchronousLoadingManager._instance.RequestGameObjectLoad(this._footprint.rateUs, true);
			ReviewScreen.ShowPopUpReviewScreen();	
		}
	}
	
	/// <summary>
	/// When popUpReview is false, delay is ignored. A delay of exactly 0 opens the pop-up in the
	/// same frame.
	/// </summary>
	public void ShowReviewScreen(bool popUpReview = true, float delay = 0)
	{

		if (popUpReview)
		{
			if (delay == 0)
			{
				this.PopUpReviewScreenImmediately();
			}
			else
			{
				base.StartCoroutine(this.PopUpReviewScreenCor(delay));	
			}
		}
		else
		{
			this.ShowNormalReviewScreen();
		}
	}
	
	private void ShowNormalReviewScreen()
	{
		if (this.TryShowingFullscreenWindow())
		{
			AsynchronousLoadingManager._instance.RequestGameObjectLoad(this._footprint.rateUs, true);
			ReviewScreen.ShowNormalReviewScreen();	
		}
	}


	#endregion


    /// <summary>
    /// Returns the enumerator without starting it, so callers must run it with StartCoroutine. A
    /// null action is logged rather than thrown.
    /// </summary>
    public IEnumerator RunAfterDelay(Action cb, float secondsDelay)
    {
        yield return new WaitForSeconds(secondsDelay);

        if(cb != null)
            cb();
        else
            FC.Debug.LogError("UiManager.RunAfterDelay: you are trying to run null action");
    }
	
	//THEME STUFF
	public static string GetFirstTheme()
	{
		// Index 0 of the raw settings list, whose ids may be in any case. An empty list throws.
		return GameSettings.instance._themes[0]._id;
	}

	/// <summary>
	/// Looks up themeId unchanged, while Awake stored the keys lower-cased, so callers must pass a
	/// lower-case id. GetThemeConfig lower-cases the id itself.
	/// </summary>
	public static SlotMachineLobbyConfig GetThemeLobbyConfig(string themeId)
	{
		SlotMachineLobbyConfig cfg = null;
		if (UiManager.instance._themeConfigs.TryGetValue(themeId, out cfg))
		{
			return cfg;
		}
		else
		{
			return null;
		}
	}
	
	public void EnterThemeDelayed(UITileNew tile)
	{
		base.StartCoroutine(this.EnterThemeDelayedCor(tile));
	}
	
	/// <summary>
	/// Waits until no full-screen window is tracked, then simulates a tap on the tile with no
	/// pointer data. A tile destroyed in the meantime is skipped.
	/// </summary>
	private IEnumerator EnterThemeDelayedCor(UITileNew tile)
	{
		while (this._currentFullScreenWindow != null)
		{
			yield return 1;
		}
		
		if (tile != null)
		{
			tile.OnPointerClick(null);
		}
	}

	/// <summary>
	/// Sets _enteringLobbyAnimationsPlaying, which this class does not clear, then shows both bars
	/// and slides the visible lobby tiles in.
	/// </summary>
	public void PlayGameLoadedAnimations()
	{
        this._enteringLobbyAnimationsPlaying = true;
        LobbyBottomBar.instance.Show();
        LobbyTopBar.instance.Show(false);
        base.StartCoroutine(UILobby.instance.SlideInVisibleTiles());
    }

}
