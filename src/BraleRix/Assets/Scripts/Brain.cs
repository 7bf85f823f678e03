/*
 * Brain is the scene-wide singleton that ties startup, screen metrics, input and periodic
 * housekeeping together. Awake publishes the instance and seeds _rnd. Init, called from outside,
 * chooses the render scale. Start reads the screen size and sets _loaded, which Update waits for.
 * The FullyLoaded getter keeps returning false until every required singleton exists, then latches
 * and runs one-time post-load work, which includes registering the tuning callback that seeds
 * _secureRnd. The class also throttles saves and memory-warning handling, filters dialogs, and
 * owns the timeout coroutines used by IAPManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Extensions;
using CodeStage.AntiCheat.ObscuredTypes;
using FC;
using Debug = FC.Debug;

public class Brain : MonoBehaviour
{
	/// <summary>
	/// GetScreenSize compares the landscape aspect ratio against this value: at 1.5 or above the
	/// screen counts as widescreen, and below it the widescreen multiplier scales down
	/// proportionally.
	/// </summary>
	public const float ASPECT_RATIO_FOR_WIDESCREEN = 1.5f;
	public const float ASPECT_RATIO_FOR_WIDESCREEN_SLOTMACHINE = 1.6f;
	public const float ASPECT_RATIO_FOR_IPHONE5 = 1.775f;
	public const float ASPECT_RATIO_FOR_WIDESCREEN_SLOTMACHINE_LIGHTS = 1.77777777777778f;

	/// <summary>
	/// Update uses this interval: each save it runs puts the next periodic save 120 real-time
	/// seconds later.
	/// </summary>
	const float MIN_SAVE_SECONDS = 120.0f;
	/// <summary>
	/// SaveSoon uses this lead time, so a requested save never fires sooner than a quarter second
	/// from now.
	/// </summary>
	const float FAST_SAVE_DELAY = 0.25f;

	public Transform _offscreenCoinSpewLoc;
	public BrainPrefab _brainPrefab;
	/// <summary>
	/// Init sets this together with _normalizeFactor, and the two always multiply to 2: the pair is
	/// 2 and 1 on a fast TwoX screen, and 1 and 2 otherwise.
	/// </summary>
	public int _scaleFactor;
	public float _normalizeFactor;
	public UnityRandom _rnd;
	private UnityRandom m_secureRnd;
	/// <summary>
	/// Both the getter and the setter throw while _lockSecureRndUsage is true, so even reading this
	/// property is not side-effect free. With _debugSecureRnd set, each access is logged before the
	/// lock is tested.
	/// </summary>
	public UnityRandom _secureRnd {
		get
		{
			if (_debugSecureRnd) {
				Debug.Log("_secureRnd: someone gets me");
			}
			if (_lockSecureRndUsage) {
				throw new Exception ("_secureRnd is locked, but someone tries to get it!");
			} else {
				return m_secureRnd;
			}
		}
		set
		{
			if (_debugSecureRnd) {
				Debug.Log("_secureRnd: someone sets me");
			}
			if (_lockSecureRndUsage) {
				throw new Exception ("_secureRnd is locked, but someone tries to set it!");
			} else {
				m_secureRnd = value;
			}
		}
	}
    public bool _debugSecureRnd;
    public bool _lockSecureRndUsage;
	public SlotMachineModel _slotMachineModel;
	public SlotMachineSpinResolverModel _slotMachineSpinResolverModel;
	public PersistedData _pd;
	public ExpManagerModel _xp;
	public TuningData _tuningData;
	public CreditBalanceModel _credits;
	public BonusModel _bonusModel;
	public  VipManagerModel _vipManagerModel;
	public  TournamentDataManager _tdm;
	public ReelSpinManager _rsm;
	public DynamicTuningManager _dtm;
	public GameSettings _gameSettings;
	public GameConsts _gameConsts;
	public KeyManager _keyManager;
	public SlotMachine _slotMachine;

	public event System.Action<SlotMachineModel> OnCreatedSlotMachineModel;
	/// <summary>
	/// Raises the event only when a handler is attached, so calling this with no subscribers does
	/// nothing.
	/// </summary>
	public void CreatedSlotMachineModel(SlotMachineModel obj) {
		if(OnCreatedSlotMachineModel != null) {
			OnCreatedSlotMachineModel(obj);
		}
	}

	/// <summary>
	/// These static screen metrics are written only by GetScreenSize, so they keep their default
	/// zero values until Start has run on a brain that is not fake.
	/// </summary>
	public static bool _widescreen;
	public static float _aspectRatio;
	public static float _screenWidth;
	public static float _aspectRatioMultiplierToWidescreen;

	public static float _realScreenHeight;
	public static float _realScreenWidth;
	public static Vector2 _normalizePixelFactor;

	public static float _slotMachineMiddle;
	/// <summary>
	/// Start sets this flag. Update does nothing until it is true, it is the last condition
	/// FullyLoaded checks, and it makes Init skip the HOTween setup.
	/// </summary>
	public static bool _loaded;

	private bool _awake;

	/// <summary>
	/// A fake brain skips reading the screen size, hooking the Android alert events and starting
	/// CUDLR.
	/// </summary>
	public bool _fakeBrain;

	public static bool _slowDevice = false;

	public static Shader _blendShader;
	public static Shader _premulShader;
	private static Shader _premulHueShiftShader;
	public static Shader _PremulHueShiftShader
	{
		get { return _premulHueShiftShader; }
	}
	private static Shader _blendHueShiftShader;
	public static Shader _BlendHueShiftShader
	{
		get { return _blendHueShiftShader; }
	}

	static void FindShaders()
	{
		_blendShader = Shader.Find("tk2d/BlendVertexColor");
		_premulShader = Shader.Find("tk2d/PremulVertexColor");
		_premulHueShiftShader = Shader.Find("tk2d/PremulVertexColorHueShift");
		_blendHueShiftShader = Shader.Find("tk2d/BlendVertexColorHueShift");
	}

	public LevelUpModel _levelUpModel;

	public static Brain instance;

	/// <summary>
	/// Adds the CUDLR server component one frame after being started.
	/// </summary>
	IEnumerator SetupCudlrInternal()
	{
		yield return 1;
		gameObject.AddComponent<CUDLR.Server>();
	}
	/// <summary>
	/// After the delay, this makes up to 10 attempts. Each attempt starts the server, waits one
	/// second and, if the server is still not enabled, picks a random port from 55000 to 55999 for
	/// the next try. On success it replays ConsoleLog's buffered lines into the CUDLR console. The
	/// final address line is logged even when the server was already enabled.
	/// </summary>
	public IEnumerator SetupCudlr(float delay)
	{
		if(!CUDLR.Server.Enabled)
		{
			yield return new WaitForSeconds(delay);
			if(!_fakeBrain && Application.isPlaying)
			{
				int retries = 0;
				while(retries < 10 && !CUDLR.Server.Enabled)
				{
					retries++;
					StartCoroutine(SetupCudlrInternal());
					yield return new WaitForSeconds(1);
					if(CUDLR.Server.Enabled)
					{
						break;
					}
					Debug.LogWarning("Error: CUDLR couldn't start on port " + CUDLR.Server.Port + ", so trying a new random port.");
					CUDLR.Server.Port = UnityEngine.Random.Range(55000, 56000);
				}
				if(CUDLR.Server.Enabled)
				{
					foreach (string currString in ConsoleLog.instance._logs)
					{
						CUDLR.Console.Log(currString);
					}
					Debug.Log("CUDLR: Started!");
				}
				else
				{
					Debug.LogWarning("Error: CUDLR couldn't start!");
				}
			}
		}

		Debug.Log("CUDLR IP: " + Network.player.ipAddress + ":" + CUDLR.Server.Port);
		yield return 1;
	}

	void Awake()
	{
		// Publishing the singleton first lets every later Awake or Start, and the rest of this
		// method, reach Brain.instance.
		instance = this;

		var val1 = HelperMethods.DeviceId.GetHashCode();
		// The explicit cast keeps only the low 32 bits of the tick count. Adding it to the
		// device-id hash makes the _rnd seed differ between launches on the same device.
		var val2 = (int)DateTime.UtcNow.Ticks;
		Brain.instance._rnd = new UnityRandom(val1 + val2 + 65+1);

		//CodeStage.AntiCheat
		ObscuredDouble.SetNewCryptoKey((long)Brain.instance._rnd._rand.NextDouble());
		ObscuredLong.SetNewCryptoKey((long)Brain.instance._rnd._rand.NextDouble());
		ObscuredULong.SetNewCryptoKey((ulong)Brain.instance._rnd._rand.NextDouble());
		ObscuredFloat.SetNewCryptoKey((float)Brain.instance._rnd._rand.Next());
		ObscuredInt.SetNewCryptoKey((int)Brain.instance._rnd._rand.Next());

		ObscuredString.SetNewCryptoKey("" + Brain.instance._rnd.Value());

		// Turns off this object's AudioListener, caps the frame rate at 60 and allows both
		// landscape orientations.
		GetComponent<AudioListener>().enabled = false;
		Application.targetFrameRate = 60;
		Screen.autorotateToLandscapeLeft = true;
		Screen.autorotateToLandscapeRight = true;
	}

	//gets called before the rest of game is loaded and before init of brain is something that happens before controllers are awaken
	public void Init()
	{
		// Everything above the _awake/_loaded guard runs on every call, including creating the
		// tournament GameObject and instantiating the reel spin manager. Only the HOTween defaults
		// are applied once.
		FindShaders();
		CollectMemoryStats(true);

		IAPManager iAPManager = new IAPManager();
		VipManagerModel vipManagerModel = new VipManagerModel(this);
		LevelUpModel levelUpModel = new LevelUpModel(this);

		GameObject tournamentGO = new GameObject("Tournament Manager");
		_tdm = tournamentGO.AddComponent<TournamentDataManager>();

		_rsm = Instantiate(GameLoadingManager.instance._reelSpinManager);

		// Gives the ratio from real pixels to the 1024x768 reference space. For example, a
		// 2048x1536 screen gives (0.5, 0.5).
		_normalizePixelFactor = new Vector2(1024.0f / Screen.width, 768.0f / Screen.height);

		PlatformResolutionPlatform platf = _brainPrefab._platformResolution;
		platf = PlatformResolutionPlatform.AutoDetect;
		if(platf == PlatformResolutionPlatform.AutoDetect)
		{
			// If the shorter screen side is 400 pixels or less the platform is OneX; any larger
			// screen is TwoX.
			float minScreenSideSize = Mathf.Min(Screen.height, Screen.width);
			if(minScreenSideSize <= 400)
			{
				platf = PlatformResolutionPlatform.OneX;
			}
			else if(minScreenSideSize <= 900)
			{
				platf = PlatformResolutionPlatform.TwoX;
			}
			else
			{
				platf = PlatformResolutionPlatform.TwoX;
			}
		}
		Debug.Log("platform resolution setting: " + platf + ", " + Screen.width + "x" + Screen.height);

		// The speed score comes from time since launch, so a TwoX screen gets the 2x scale only if
		// Init runs within the first 5 seconds. For example, Init at 7 s gives a score of 5, which
		// leads to scale 1, normalize 2 and _slowDevice true.
		if(platf == PlatformResolutionPlatform.TwoX && GetDeviceSpeedScore() >= 10)
		{
			_scaleFactor = 2;
			_normalizeFactor = 1;
			_slowDevice = false;
		}
		else
		{
			_scaleFactor = 1;
			_normalizeFactor = 2;
			_slowDevice = true;
		}
		Debug.Log("Speed Score is: " + GetDeviceSpeedScore() + ", slowDevice: " + _slowDevice + ", realTimeSinceStartUp: " + Time.realtimeSinceStartup);

		// Selects the tk2d asset platform string, "1x" or "2x", from the scale factor.
		tk2dSystem.CurrentPlatform = _scaleFactor.ToString() + "x";

		if(_awake || _loaded)
		{
			return;
		}
		_awake = true;

		Holoville.HOTween.HOTween.Init(false, false, true);
		Holoville.HOTween.HOTween.defEaseType = Holoville.HOTween.EaseType.EaseInOutCubic;
		Holoville.HOTween.HOTween.defUpdateType = Holoville.HOTween.UpdateType.Update;
		Holoville.HOTween.HOTween.EnableOverwriteManager(true);
	}

	// Use this for initialization
	void Start()
	{
		if(!_fakeBrain)
		{
			GetScreenSize();

			EtceteraAndroidManager.askForReviewWillOpenMarketEvent += AskForReviewYes;
			EtceteraAndroidManager.alertButtonClickedEvent += AlertButtonClickedEvent;
			EtceteraAndroidManager.alertCancelledEvent += AlertCancelledEvent;
		}
		_loaded = true;
	}

	/// <summary>
	/// Uses launch time as a proxy for device speed: under 5 s gives 10, 5 s up to under 10 s gives
	/// 5, and 10 s or more gives 0.
	/// </summary>
	public int GetDeviceSpeedScore()
	{
		if(Time.realtimeSinceStartup >= 10.0f)
		{
			return 0;
		}
		if(Time.realtimeSinceStartup >= 5.0f && Time.realtimeSinceStartup < 10.0f)
		{
			return 5;
		}
		return 10;
	}

	/// <summary>
	/// Normalizes to landscape by treating the longer tk2d extent as the width, and swaps the real
	/// Screen dimensions in the same way. For example, 1136x640 gives an aspect of 1.775, which
	/// counts as widescreen with middle 420 and multiplier 1. 1024x768 gives 1.333, which is not
	/// widescreen, with middle 512 and multiplier about 0.889.
	/// </summary>
	public void GetScreenSize()
	{
		Rect extents = CameraLocator.instance._uiTk2d.ScreenExtents;
		if(extents.width > extents.height)
		{
			Brain._aspectRatio = extents.width / extents.height;
			Brain._screenWidth = extents.width;
			Brain._realScreenHeight = Screen.height;
			Brain._realScreenWidth = Screen.width;
		}
		else
		{
			Brain._aspectRatio = extents.height / extents.width;
			Brain._screenWidth = extents.height;
			Brain._realScreenHeight = Screen.width;
			Brain._realScreenWidth = Screen.height;
		}

		if(Brain._aspectRatio >= ASPECT_RATIO_FOR_WIDESCREEN)
		{
			Brain._widescreen = true;
			Brain._slotMachineMiddle = 420;
			Brain._aspectRatioMultiplierToWidescreen = 1;
		}
		else
		{
			Brain._widescreen = false;
			Brain._slotMachineMiddle = 512;
			Brain._aspectRatioMultiplierToWidescreen = Brain._aspectRatio / ASPECT_RATIO_FOR_WIDESCREEN;
		}
		Debug.Log("realScreenSize(" + Screen.width + "x" + Screen.height + ") tk2dScreenSize(" + extents.width + "x" + extents.height + ") platform(" + tk2dSystem.CurrentPlatform + ") aspectRatio(" + Brain._aspectRatio + ") widescreen(" + Brain._widescreen + ") tk2dScreenWidth(" + Brain._screenWidth + ")");
	}

	/// <summary>
	/// Forwards the Android alert click to the single callback in _alertButtonClicked. That field
	/// is public, so assigning it replaces any earlier handler.
	/// </summary>
	private void AlertButtonClickedEvent(string buttonText)
	{
		Debug.Log("Alert button clicked: " + buttonText);
		
		if(_alertButtonClicked != null)
		{
			_alertButtonClicked(buttonText);
		}
	}
	public System.Action<string> _alertButtonClicked;
	private void AlertCancelledEvent()
	{
		Debug.Log("Alert button cancelled");
		
		if(_alertCancelled != null)
		{
			_alertCancelled();
		}
	}
	public System.Action _alertCancelled;

	/// <summary>
	/// Polls FullyLoaded once per frame. The getter's first success runs the one-time startup work,
	/// so this loop can trigger it. After that, each configured custom GameObject is instantiated
	/// once.
	/// </summary>
	public IEnumerator CheckFullyLoaded()
	{
		while(!FullyLoaded)
		{
			yield return 1;
		}
		if(GameSettings.instance._customGameObjects != null)
		{
			foreach(GameObject go in GameSettings.instance._customGameObjects)
			{
				Instantiate(go);
			}
		}
		Debug.Log("FULLY LOADED: time(" + Time.time.ToString("N2") + ") realTime(" + Time.realtimeSinceStartup.ToString("N2") + ") frame(" + Time.frameCount.ToString("N0") + ")");
	}
	public static bool _fullyLoaded;
	public static float _fullyLoadedTime;
	public static float _gameStartLoadingTime;
	/// <summary>
	/// Before the load latch is set, _fullyLoadedTime is 0, so this returns plain Time.time.
	/// </summary>
	public static float TimeSinceFullyLoaded
	{
		get
		{
			return Time.time - _fullyLoadedTime;
		}
	}
	/// <summary>
	/// The checks run in order and return false at the first singleton that is missing or not
	/// loaded. The call that passes them all sets the latch and runs the one-time post-load work,
	/// and later calls return true at once. Because the getter has side effects, any read of it,
	/// even for logging, can trigger startup.
	/// </summary>
	public static bool FullyLoaded
	{
		get
		{
			if(_fullyLoaded)
			{
				return true;
			}
			if(instance == null)
			{
				return false;
			}
			if(UILobby.instance == null || !UILobby.instance._loaded)
			{
				return false;
			}
			if(UiManager.instance == null || !UiManager.instance._loaded)
			{
				return false;
			}
			if(LobbyTopBar.instance == null)
			{
				return false;
			}
			if(!GameLoadingManager._loaded)
			{
				return false;
			}
			if(ConsoleLog.instance == null)
			{
				return false;
			}
			if(DataPersister.instance == null || !DataPersister.instance._loadedData || DataPersister.instance._data == null)
			{
				return false;
			}
			if(Bonus.instance == null)
			{
				return false;
			}
			if(AudioPlayer.instance == null)
			{
				return false;
			}
			if(IAPManager.instance == null)
			{
				return false;
			}
			if(SpewManager.instance == null)
			{
				return false;
			}
			if(FreeGiftManager.instance == null)
			{
				return false;
			}
			if(CreditBalance.instanceTotalCredits == null)
			{
				return false;
			}
			if(instance._xp == null)
			{
				return false;
			}
			if(!_loaded)
			{
				return false;
			}

			// The latch is set before the side effects, so any read of FullyLoaded made from
			// inside them sees true instead of running this block again.
			_fullyLoaded = true;
			_fullyLoadedTime = Time.time;

			if(Brain.instance._vipManagerModel != null)
			{
				Brain.instance._vipManagerModel.TryShowVipSyncPopUp();
			}

			// From now on, every tuning-data delivery replaces _secureRnd with a generator seeded
			// from tuningData.rng. The setter throws if usage is locked at that moment.
			TuningDataManager.instance.AddOnGotTuningDataCallback(GotTuningData);

			BrainForPausing.instance.AfterLoaded();
			IAPManager.instance.AfterLoaded();
			
			BackgroundThemeDownloader.Start();

			TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.debug) {sub1=TrackingEventSub1.startup_time, val=_gameStartLoadingTime, val2=_fullyLoadedTime, cnt=1, AndroidId = AdjustExtension.AndroidId, AdjustDeviceId = AdjustExtension.AdvertisingId});
			FlexibleUICamera.ForceUpdateAll();

			DataPersister.instance.SaveData();
			
			return true;
		}
	}

	private static void GotTuningData(TuningData tuningData)
	{
		Brain.instance._secureRnd = new UnityRandom(tuningData.rng);
	}

	/// <summary>
	/// A missing PersistedData or purchase list counts as a non-payer, as does an empty list.
	/// </summary>
	public bool IsPayer()
	{
		if(_pd == null || _pd.purchasedSkus == null)
		{
			return false;
		}
		return _pd.purchasedSkus.Count > 0;
	}

	/// <summary>
	/// Creates the collection lazily and stores it on the persisted data, so later calls return the
	/// same object. It returns null only when there is no persisted data. It reads Brain.instance
	/// rather than this.
	/// </summary>
	public GenericKeyValueCollection GetGenericKeyValueCollection()
	{
		if(Brain.instance._pd == null)
		{
			return null;
		}
		if(Brain.instance._pd.genericKeyValueCollection == null)
		{
			Brain.instance._pd.genericKeyValueCollection = new GenericKeyValueCollection();
		}
		return Brain.instance._pd.genericKeyValueCollection;
	}
	
	/// <summary>
	/// This is the centre of the 1024x768 reference space that _normalizePixelFactor maps onto.
	/// </summary>
	public static Vector3 GetMiddleScreenPosition()
	{
		return new Vector3(512, 384, 0);
	}

	void LateUpdate()
	{
	}

	public System.Action _escapeKeyOverrideCb;
	
	// Update is called once per frame
	void Update()
	{
		// Start sets _loaded, so input and periodic saves wait until then.
		if(!_loaded)
		{
			return;
		}
		
		// Escape is handled in priority order: ignored during a UI state transition, otherwise the
		// override callback if one is set, otherwise UiManager.GoBack.
		if(Input.GetKeyUp(KeyCode.Escape))
		{
			if(UiManager.instance != null && UiManager.instance._inStateTransition)
			{
				Debug.Log("Brain.Update: UiManager._inStateTransition");
			}
			else if(_escapeKeyOverrideCb != null)
			{
				Debug.Log("Brain.Update: _escapeKeyOverrideCb");
				_escapeKeyOverrideCb();
			}
			else if(UiManager.instance != null)
			{
				Debug.Log("Brain.Update: UiManager.GoBack");
				UiManager.instance.GoBack();
			}
			else
			{
				Debug.Log("Brain.Update: UiManager is null");
			}
		}

		// Space spins the reels only in the SlotMachine UI state while the slot machine object is
		// active in the hierarchy.
		if(Input.GetKeyUp(KeyCode.Space)
		    && UiManager.instance != null && UiManager.instance._state == UiState.SlotMachine
		        && SlotMachine.instance != null && SlotMachine.instance.gameObject != null && SlotMachine.instance.gameObject.activeInHierarchy
		  )
		{
			UiManager.instance.SpinReels();
		}
		else
		{
		}
		// _nextSaveTime starts at 0, so the first loaded frame saves immediately. After that the
		// interval is 120 s unless SaveSoon overwrites the time.
		if(Time.realtimeSinceStartup >= _nextSaveTime)
		{
			_nextSaveTime = Time.realtimeSinceStartup + MIN_SAVE_SECONDS;
			DataPersister.instance.SaveData();
		}
	}
	private float[] _startMemory = new float[3];
	private float[] _currentMemory = new float[3];

	public void CollectMemoryStats(bool startup = false)
	{
		Debug.Log("Memory startup stats: " + GetMemoryDebugMessage()); 
	}
	public string GetMemoryDebugMessage()
	{
		// Reports 0 warnings when no DataPersister exists yet.
		return string.Format("warnings={0:N0}, secondsSinceGameStart={1:N0}, systemMemorySize={2:N0}", DataPersister.instance != null ? DataPersister.instance._log.memoryWarnings : 0, Time.realtimeSinceStartup, SystemInfo.systemMemorySize); 
	}

	private float _nextMemoryWarning;
	private float _resetMemoryWarningTime;
	private bool _memoryReset;

	/// <summary>
	/// ReceivedMemoryWarning can move the deadline forward while this sleeps, so the loop waits
	/// again. The counter clears only after 30 s with no new warning. For example, warnings at
	/// t=100 and t=120 move the deadline to 150; the coroutine wakes at 130, waits 20 more seconds
	/// and resets at 150. _memoryReset keeps a single instance running.
	/// </summary>
	private IEnumerator ResetMemoryWarning()
	{
		_memoryReset = true;
		while(_resetMemoryWarningTime > 0 && _resetMemoryWarningTime > Time.time)
		{
			yield return new WaitForSeconds(_resetMemoryWarningTime - Time.time);
		}
		if(Time.time >= _resetMemoryWarningTime)
		{
			Debug.Log("ResetMemoryWarning: reset.");
			DataPersister.instance._log.memoryWarnings = 0;
		}
		_memoryReset = false;
	}
	public void ReceivedMemoryWarning(string message)
	{
		// Warnings that arrive before the game is fully loaded are ignored completely.
		if(!Brain.FullyLoaded)
		{
			return;
		}
		DataPersister.instance._log.memoryWarnings++;
		_resetMemoryWarningTime = Time.time + 30;
		if(!_memoryReset)
		{
			StartCoroutine(ResetMemoryWarning());
		}

		// unload some assets
		UiManager.instance.UnloadAssets(0);

		if(Time.time < _nextMemoryWarning)
		{
			Debug.Log("ReceivedMemoryWarning: need to wait");
			return;
		}
		_nextMemoryWarning = Time.time + 30;
		CollectMemoryStats();

		string debugMessage = null;
		string message2 = GetMemoryDebugMessage();
		debugMessage = String.Format("ReceivedMemoryWarning !!!!!!!!!!!!!!!: {0}", message2); 

		Debug.LogError(debugMessage);
		TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.debug) {sub1=TrackingEventSub1.memory_warning, cnt=DataPersister.instance._log.memoryWarnings, txt_val=message2, val=_currentMemory[1]-_startMemory[1]});

		// The console log is cleared only after the report has been built and uploaded.
		ConsoleLog.instance.Clear();
	}

	private void AskForReviewYes()
	{
		// Counts an accepted review prompt in the persisted log and tracks it.
		DataPersister.instance._log.ratedApp++;
		TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.channel) {sub1=TrackingEventSub1.rate, sub6=TrackingEventSub6.yes.ToString(), cnt=1 });
	}

	public void ShowDownloadingAndErrorDialog(DownloadingAndErrorDialog.DialogState dialogState, string internalError, System.Action onOneButtonCb = null, string oneButtonText = null, string genericError = null, string customTitle = null, bool stillShowTopBar = false, bool closeFromBlack = false)
	{
		Debug.Log("ShowDownloadingAndErrorDialog: " + dialogState + ", " + internalError);

		// The dialog is dropped, and its callback never runs, when a full-screen window is open
		// and either the coin spew is showing or the slot machine is spinning or finishing a spin.
		if(UiManager.instance != null && UiManager.instance._currentFullScreenWindow != null)
		{
			if(SpewManager.instance != null && SpewManager.instance.Shown())
			{
				return;
			}
			if(SlotMachine.instance != null && SlotMachine.instance.IsSpinningOrEndOfSpin)
			{
				return;
			}
		}

		DownloadingAndErrorDialog.ShowDialog(dialogState, internalError, onOneButtonCb, oneButtonText, genericError, customTitle, stillShowTopBar, closeFromBlack);
	}
	public void ShowGenericErrorMessage(string txt, System.Action cb = null, string buttonText = "Retry")
	{
		// The same text serves as both the internal and the generic error. The button defaults to
		// "Retry".
		ShowDownloadingAndErrorDialog(DownloadingAndErrorDialog.DialogState.GenericError, txt, cb, buttonText, txt);
	}
	public void ShowGenericInfoMessage(string txt, System.Action cb = null, string buttonText = "OK", string customTitle="Jackpot Bonus Casino", bool stillShowTopBar = false)
	{
		// Unlike the error variant, this passes closeFromBlack as true.
		ShowDownloadingAndErrorDialog(DownloadingAndErrorDialog.DialogState.Info, txt, cb, buttonText, txt, customTitle, stillShowTopBar, true);
	}
	
	public void CancelIapFailWaiter()
	{
		if(_iapFailWaiter != null)
		{
			StopCoroutine(_iapFailWaiter);
		}
	}

	/// <summary>
	/// Each IAP timer has at most one running coroutine. Its Run method cancels the previous one
	/// first, so calling Run again restarts the countdown.
	/// </summary>
	private Coroutine _iapStoreWaiter;
	private Coroutine _iapQueryInvWaiter;
	private Coroutine _iapFailWaiter;
	
	public void RunIapFailWaiter(string error)
	{
		CancelIapFailWaiter();
		// IAPManager.AfterFailWait runs two seconds after this call unless the waiter is cancelled
		// first.
		_iapFailWaiter = StartCoroutine(IapFailWaiter(error));
	}
	private IEnumerator IapFailWaiter(string error)
	{
		yield return new WaitForSeconds(2);
		IAPManager.instance.AfterFailWait(error);
	}
	
	public void CancelIapQueryInventoryWaiter()
	{
		if(_iapQueryInvWaiter != null)
		{
			StopCoroutine(_iapQueryInvWaiter);
		}
	}
	
	public void RunIapQueryInventoryWaiter()
	{
		CancelIapQueryInventoryWaiter();
		// Unless cancelled within 30 seconds, this reports a query-inventory failure to
		// IAPManager.
		_iapQueryInvWaiter = StartCoroutine(IapQueryInventoryWaiter());
	}
	private IEnumerator IapQueryInventoryWaiter()
	{
		yield return new WaitForSeconds(30);
		IAPManager.instance.QueryInventoryFailedEvent("Query Inventory timeout.");
	}
	
	public void CancelIapStoreWaiter()
	{
		if(_iapStoreWaiter != null)
		{
			StopCoroutine(_iapStoreWaiter);
		}
	}
	
	public void RunIapStoreWaiter()
	{
		CancelIapStoreWaiter();
		// Unless cancelled within 30 seconds, this reports a store purchase failure with code 0 to
		// IAPManager.
		_iapStoreWaiter = StartCoroutine(IapStoreWaiter());
	}
	private IEnumerator IapStoreWaiter()
	{
		yield return new WaitForSeconds(30);
		IAPManager.instance.PurchaseFailedEvent("Store timeout.", 0);
	}
	
	public void RunSetPromoWaitForBilling(PromoInfo promo)
	{
		// Starting the coroutine by name is what lets StopCoroutine cancel the previous run by
		// that same name.
		StopCoroutine("SetPromoWaitForBilling");
		StartCoroutine("SetPromoWaitForBilling", promo);
	}
	private IEnumerator SetPromoWaitForBilling(PromoInfo promo)
	{
		yield return 0;
	}

	/// <summary>
	/// This only returns an enumerator, so the caller must pass it to StartCoroutine. A null
	/// function is skipped once the delay ends.
	/// </summary>
	public IEnumerator CallWithDelay(Action function, float delay)
	{
		yield return new WaitForSeconds(delay);
		if(function != null)
		{
			function();
		}
	}

	private float _nextSaveTime;
	/// <summary>
	/// Replaces whatever save time was scheduled, earlier or later. For example, a server save due
	/// in 0.1 s schedules a save at now+0.25 s, and one due in 10 s schedules it at now+10.25 s.
	/// </summary>
	internal void SaveSoon()
	{
		float secondsUntilSave = DataPersister.instance.SecondsUntilNextServerSave();
		if(secondsUntilSave <= FAST_SAVE_DELAY)
		{
			_nextSaveTime = Time.realtimeSinceStartup + FAST_SAVE_DELAY;
		}
		else
		{
			_nextSaveTime = Time.realtimeSinceStartup + secondsUntilSave + FAST_SAVE_DELAY;
		}
	}
}
