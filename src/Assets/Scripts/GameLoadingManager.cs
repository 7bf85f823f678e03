using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Vectrosity;
using UnityEngine.UI;

public class GameLoadingManager : MonoBehaviour 
{
	public GameObject _importantStuff;
	public GameObject _paylines;
	public ReelSpinManager _reelSpinManager;
	[HideInInspector]
	public PromoManager _promoManager;
	public GameObject _spewManager;
	public GameObject _bigWinText;
	public GameObject _uiManager;
	public GameSettings _gameSettings;
	public Transform _uiCanvas;
	public TreasurePrizeDefinitions _prizeDef;
	public TextAsset _defaultPaylineFile;
	public TextAsset _globalPaylineFile;
	public Sprite[] _tournamentGuestSprites;
	public Sprite _tournamentDiamondSmall;
	public Sprite _tournamentDiamondBig;
	
	public static GameLoadingManager instance;
	
	/// <summary>
	/// This is set only in LoadNonEssentialAssets, after the slot machine prefab has loaded.
	/// </summary>
	public static bool _loaded;

	public static bool _tabletSlotMachine = false;

	void Awake()
	{
		instance = this;

		// manage our asset manager singleton
		AsynchronousLoadingManager.ManageSingleton();

		// start the lobby load
		StartCoroutine(LoadLobbyAssets());
	}

	// Use this for initialization
	void Start () 
	{

	}

	IEnumerator LoadLobbyAssets()
	{
		// The persister is only constructed here. Its Start is called after game settings load.
		new DataPersister(); 

		GameObjectLoadingRequest gameSettingsLoadingRequest = AsynchronousLoadingManager._instance.RequestGameObjectLoad("game-settings", true);
		// If no resource request was created, the wait ends at once. Yielding 1 resumes on the
		// next frame.
		while(gameSettingsLoadingRequest._resourceRequest != null && gameSettingsLoadingRequest._resourceRequest.isDone == false)
		{
			yield return 1;
		}

		Brain brain = Brain.instance;
		brain._gameSettings = _gameSettings;
		brain._gameConsts = new GameConsts();

		new ServerTimeManager();

		// make sure data persister is started after game settings
		DataPersister.instance.Start();
		
		// instantiate all our stuff
		Instantiate(_importantStuff);
		brain.Init();
		
		// this simply initializes the WebView so 
		// webplayer states like full screen and RMT don't pass to the initial unity loaded web view.
		// this needs to be done before instantiating any ui that has BrainStateControl on it, 
		// otherwise the UiChangeSet execution won't be set to the unity web view. 
		// This was discovered when addressing G-197. 
		ScriptableObject.CreateInstance<FCWebView>();
		yield return 1;
		if(LoadingBackgroundController._instance != null)
		{
			// Progress values rise through 1.1, 1.2, 1.3, 1.36, 1.4, 1.45 and 1.5, so new steps
			// must keep this order.
			LoadingBackgroundController._instance.SetProgress(1.1f);
		}
		
		// setup our persister, save data etc.
		brain._credits = new CreditBalanceModel(false);
		// initialize prize definitions
		_prizeDef.LoadPrizes();

		string topBarPrefabName = "";
		string bottomBarPrefabName = "";
		PrefabFootprintConfig footprint = _gameSettings._footprint;

		if(footprint == null)
		{
			FC.Debug.LogError("no footprint set in game settings");
		}
		// instantiate our top bar
		AsynchronousLoadingManager alm = AsynchronousLoadingManager._instance; 
		topBarPrefabName = footprint.topBar;
		// Below 1.6 (4:3 is 1.333) the tablet bar is used if one is defined; otherwise the generic
		// bar chosen above stays.
		if(Brain._aspectRatio >= 1.6f)
		{
			topBarPrefabName = footprint.topBar;
		}
		else
		{
			// if a value is defined for the tablet, then we are only going to load that and not the generic topbar.
			if(!string.IsNullOrEmpty(footprint.topBarTablet))
			{
				topBarPrefabName = footprint.topBarTablet;
			}
		}

		GameObjectLoadingRequest topBarRequest = alm.RequestGameObjectLoad(topBarPrefabName, true);
		while(topBarRequest._resourceRequest != null && topBarRequest._resourceRequest.isDone == false)
		{
			yield return 1;
		}
		
		bottomBarPrefabName = footprint.bottomBar;
		if(Brain._aspectRatio >= 1.6f)
		{
			bottomBarPrefabName = footprint.bottomBar;
		}
		else
		{
			// if a value is defined for the tablet, then we are only going to load that and not the generic bottom bar.
			if(!string.IsNullOrEmpty(footprint.bottomBarTablet))
			{
				bottomBarPrefabName = footprint.bottomBarTablet;
			}
		}
		
		GameObjectLoadingRequest bottomBarRequest = alm.RequestGameObjectLoad(bottomBarPrefabName, true);
		while(bottomBarRequest._resourceRequest != null && bottomBarRequest._resourceRequest.isDone == false)
		{
			yield return 1;
		}

		// Sidebar
		if(!_gameSettings._isClassic)
		{
			// Only non-classic games get a sidebar.
			GameObjectLoadingRequest sideBarLoad = alm.RequestGameObjectLoad(footprint.sideBar, true);
			while(sideBarLoad._resourceRequest != null && sideBarLoad._resourceRequest.isDone == false)
			{
				yield return 1;
			}
		}

		GameObjectLoadingRequest winNotifLoad = alm.RequestGameObjectLoad(footprint.winNotifications, true);
		while(winNotifLoad._resourceRequest != null && winNotifLoad._resourceRequest.isDone == false)
		{
			yield return 1;
		}

		if(LoadingBackgroundController._instance != null)
		{
			LoadingBackgroundController._instance.SetProgress(1.2f);
		}

		// instantiate the promo manager
		GameObject promoManager = new GameObject("Promo Manager");
		_promoManager = promoManager.AddComponent<PromoManager>();

		// put the lobby cards together
		GameObjectLoadingRequest lobby = AsynchronousLoadingManager._instance.RequestGameObjectLoad(footprint.tiledLobby, true, (GameObject go)=>{
			RectTransform rt = go.GetComponent<RectTransform>();
			// Zero anchoredPosition and sizeDelta make the lobby match its anchor rectangle under
			// the UI canvas.
			rt.SetParent(_uiCanvas);
			rt.anchoredPosition = Vector2.zero;
			rt.sizeDelta = Vector2.zero;
		});
		while(lobby._resourceRequest != null && lobby._resourceRequest.isDone == false)
		{
			yield return 1;
		}
		
		if(_uiManager != null)
		{
			Instantiate(_uiManager);
		}
		else
		{
			FC.Debug.LogError("UIManager not set");
		}

		yield return 1;
		if(LoadingBackgroundController._instance != null)
		{
			LoadingBackgroundController._instance.SetProgress(1.3f);
		}

		// go fetch all the slot machine crap now
		StartCoroutine(LoadSlotMachineAssets());

	}

	void LoadNonEssentialAssets()
	{
		// make an instance of tracking
		new Tracking(Brain.instance);

		_loaded = true;
		
		// The slide-in tiles, the top bar hide and the first music only run when a loading
		// background exists.
		if(LoadingBackgroundController._instance != null)
		{
			LoadingBackgroundController._instance.SetProgress(1.5f);
			LoadingBackgroundController._instance.LoadingComplete();
			if(AudioPlayer.instance != null)
			{
				// now lets also set our global audio and play some music
				AudioPlayer.instance._globalAudio = GameSettings.instance.GetGlobalAudio();
				UiManager.instance.PlayFirstMusic();
			}
			UILobby.instance.GetVisibleTilesForSlideIn();
			LobbyTopBar.instance.Hide(true);
		}

		StartCoroutine(Brain.instance.CheckFullyLoaded());

	}

	IEnumerator LoadSlotMachineAssets()
	{
		if(LoadingBackgroundController._instance != null)
		{
			LoadingBackgroundController._instance.SetProgress(1.36f);
		}

		// paylines
		if(GameSettings.instance._customPaylines != null)
		{
			Instantiate(GameSettings.instance._customPaylines);
		}
		else
		{
			Instantiate(_paylines);
		}

		// spew manager
		Instantiate(_spewManager);

		// big win manager
		Instantiate(_bigWinText);
		yield return 1;

		if(LoadingBackgroundController._instance != null)
		{
			LoadingBackgroundController._instance.SetProgress(1.4f);
		}

		string slotMachinePrefabName = string.Empty;
		PrefabFootprintConfig footprint = _gameSettings._footprint;
		slotMachinePrefabName = footprint.phone;
		// Aspect thresholds differ by mode. At 16:10 (1.6), classic non-lights gets the phone
		// prefab, non-classic needs strictly more than 1.6 and gets the tablet prefab, and lights
		// needs at least 16:9 (1.7777778).
		if(_gameSettings._isClassic && _gameSettings._isLights == false && Brain._aspectRatio >= 1.6f ||
			(!_gameSettings._isClassic && Brain._aspectRatio > 1.6f) ||
			(_gameSettings._isLights == true && Brain._aspectRatio >= 1.7777778f)
		)
		{
			_tabletSlotMachine = false;
			slotMachinePrefabName = footprint.phone;
		}
		else
		{
			// _tabletSlotMachine is still set to true when no tablet prefab is defined and the
			// phone prefab loads instead.
			if(!string.IsNullOrEmpty(footprint.tablet))
			{
				slotMachinePrefabName = footprint.tablet;
			}
			_tabletSlotMachine = true;
		}

		// The callback stores the SlotMachine on Brain and then runs LoadNonEssentialAssets, which
		// sets _loaded; the loading screen finishes from here, not from the end of this coroutine.
		GameObjectLoadingRequest slotMachineRequest = AsynchronousLoadingManager._instance.RequestGameObjectLoad(slotMachinePrefabName, true, (GameObject go)=>{
			Brain.instance._slotMachine = go.GetComponent<SlotMachine>(); 
			LoadNonEssentialAssets();
		});
		// Unlike the other waits, this one keeps yielding while the resource request is still
		// null, so it only exits once a request exists and has finished.
		while(slotMachineRequest._resourceRequest == null || slotMachineRequest._resourceRequest.isDone == false)
		{
			yield return 1;
		}
		
		if(LoadingBackgroundController._instance != null)
		{
			LoadingBackgroundController._instance.SetProgress(1.45f);
		}
	}
}
