using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;
using Debug = FC.Debug;

[RequireComponent(typeof(UiManagerSlotMachine))]
public class SlotMachine : MonoBehaviour
{
	public enum State
	{
		Idle,
		HandlingResults,
		MinigGame,
		FreeSpinsSummary
	}

    #region Constants
    public const float _DEFAULT_SYMBOL_WIDTH = 170;
	public const float _DEFAULT_SYMBOL_HEIGHT = 160;
	public const float _DEFAULT_REEL_PADDING = 11;
	public const float DEFAULT_PAYLINE_ANIM_TIME = 1.25f;
	public const float _noWinAutoSpinDelay = 0.5f;
	public const float _defaultSpinDelay = 0.5f;
	public const float _winAutoSpinDelay = 2.5f;
	public const float _bigWinSpinDelay = 2.5f;
	#endregion

	#region Public Fields
	[HideInInspector]
	public bool _simulatorRunning;

	[HideInInspector]
	public bool _simulatorAllRunning;

	[HideInInspector]
	public bool _simulatorAnyRunning
	{
		get { return _simulatorRunning || _simulatorAllRunning; }
	}

	public SlotReelDistance _reelPrefab;
	public SlotReelSymbol _symbolPrefab;
	public Transform _reelsHolder;

	[Header("Spin tuning")]
	public SlotMachineSpinConfigAsset _defaultSpinConfig;

	[Header("Components")]
	public SymbolCollectionManager _symbolCollectionManagerPrefab;
	public Transform _freeSpinEffectPrefab;
	public SymbolLandAnimation _symbolLandAnimationPrefab;
	public RegularWinMessages _regularWinMessagesPrefab;
	#endregion

	#region Hidden Public Fields
	[HideInInspector]
	public Transform _t;

	[HideInInspector]
	public GameObject _go;

	[HideInInspector]
	public UiManagerSlotMachine _uiManagerSlotMachine;

	[HideInInspector]
	public SlotMachineSpinResolverModel _spinResolver;

	[HideInInspector]
	public SymbolCollectionManager _symbolCollectionManager;

	[HideInInspector]
	public GameObject _themeSpecificUIObject;

	[HideInInspector]
	public FCMusicClip _music;

	[HideInInspector]
	public AudioSource _reelSpinSound;

	[HideInInspector]
	public ReelMask _reelMask;

	[HideInInspector]
	public float _processingDelay;

	[HideInInspector]
	public float _freeSpinsDelay;

	[HideInInspector]
	public float _freeSpinsBannerShowDelay;

    public float _delayNoWin = 0f;

	#if !UNITY_IPHONE
	[HideInInspector]
	#endif
	public bool _shouldUseScrollingReelBg;

	[HideInInspector]
	public float _reelSymbolPadding;

	[HideInInspector]
	public bool _doThousandSpinSimulations;

	[HideInInspector]
	public int _numberOfSimulations;

	public static int _numSymbols;
	public static float _symbolZ1;

	public static float _symbolZ2;
	public static float _loadingProgress;

	public static float _paylineAnimTime = 1.25f;
	#endregion

	#region Hidden State Fields
	[HideInInspector]
	public bool _didSpin;

	[HideInInspector]
	public bool _isWaitingToSpinFromLockout;

	[HideInInspector]
	public bool _isSpinning;

	[HideInInspector]
	public bool _isHandlingEndOfSpin;

	[HideInInspector]
	public bool _isStopping;

	[HideInInspector]
	public bool _isStarting;

	[HideInInspector]
	public bool _shouldStopAfterStart;

	[HideInInspector]
	public int _numReelsSpinning;

	[HideInInspector]
	public bool _isAutoSpinning;

	[HideInInspector]
	public bool _didQuickStop;

	[HideInInspector]
	public bool _forcedQuickStop;

	[HideInInspector]
	public bool _editReelMode;
	#endregion

	#region Hidden Bonus Game Fields
	[HideInInspector]
	public int _bonusGameNumFreeSpins;

	[HideInInspector]
	public int _bonusGameFreeSpins;

	[HideInInspector]
	public int _bonusGameFreeSpinsDone;

	[HideInInspector]
	public bool _doneFreeSpinning;

	[HideInInspector]
	public int _totalFreeSpins;

	[HideInInspector]
	public bool _wasAutoSpinning;

	[HideInInspector]
	public SymbolValue _suspenseSymbol;

	[HideInInspector]
	public bool _suspenseWin;

	[HideInInspector]
	public int _finalSuspenseSymbolReel;
	#endregion

	#region Hidden Spin State Fields
	[HideInInspector]
	public float _spinStartTime;

	[HideInInspector]
	public double _lastFreeSpinPayout;

	[HideInInspector]
	public int _prevNumFreeSpins;

	/// <summary>
	/// The intro for the current free spin.
	/// </summary>
	private Transform _currentFreeSpinEffect;

	public SpinResultSummary _lastSpinResultSummary;
	/// <summary>
	/// the last summary for a non-zero spin result
	/// </summary>
	public SpinResultSummary _lastWinResultSummary;
	public List<PaylineResult> _lastPaylineResults;
	#endregion

	#region Hidden Bonus State Fields
	[HideInInspector]
	public double _bonusGameWinnings;

	[HideInInspector]
	public bool _stoppedAnimatingSymbols;

	[HideInInspector]
	public SliderOutOfBoosts _sliderFreeSpin;
	#endregion

	#region Private Fields
	private List<SlotReelDistance> _reelsPool = new List<SlotReelDistance>();
	[HideInInspector]
	public List<SlotReelDistance> _reels = new List<SlotReelDistance>();

	public void AddStartFreeSpinsCallback(Action<int> callback)
	{
		if (callback != null)
		{
			OnStartFreeSpins -= callback;
			OnStartFreeSpins += callback;

			if (_model._numFreeSpins > 0f)
			{
				callback(_model._numFreeSpins);
			}
		}
	}

	private string _lastThemeId = "Lobby";

	[HideInInspector]
	public int _spinLockout;

	public Vector3[,] _symbolPositions;
	public Vector3[,] _allSymbolPositions;
	public float _delayBeforeAnyWin = 0.25f;
	[HideInInspector]
	public float _symbolWidth = _DEFAULT_SYMBOL_WIDTH;

	[HideInInspector]
	public float _symbolHeight = _DEFAULT_SYMBOL_HEIGHT;

	[HideInInspector]
	public float _reelPadding = _DEFAULT_REEL_PADDING;

	public SpinTracking _spinTracking = new SpinTracking();

	[HideInInspector]
	public float _baseUiZ;
	private int _symbolLayer;

	[HideInInspector]
	public bool _loaded;

	[HideInInspector]
	public bool _themeLoaded;

	[HideInInspector]
	public AudioSource _suspenseAudioSource;

	[HideInInspector]
	public Transform _spewCoinsTransform;

	[HideInInspector]
	public TripleJackpotSymbolEffect _tripleJackpotEffect;

	// Set up delegates so themes can override built-in logic.
	public Func<bool> ShouldPlayWinAccents;

	/// <summary>
	/// If this returns false, the built-in free spins accent is not played.
	/// </summary>
	public Func<bool> ShouldPlayFreeSpinsWinAccent;

	/// <summary>
	/// If this returns false, the built-in bonus game accent is not played.
	/// </summary>
	public Func<bool> ShouldPlayBonusGameWinAccent;

	public Func<SymbolValue, bool> ShouldPlayDefaultSymbolStopSounds;

	public Func<bool> ShouldPlayWinLineWhooshSound;

	/// <summary>
	/// If this returns false, the built-in free spins effect is not created.
	/// </summary>
	public Func<bool> ShouldUseDefaultFreeSpinsEffect;

	public Action<MiniGameBase, TreasurePrize> OnEndMinigame;

	public Action<int> OnReelSuspense;

	private bool _isBigWinSoundActive;

	public Reel3dManager _reels3d;
	private List<iReel> _rsmReels;

	public static SlotMachine instance;

	private bool _symbolTagChanged;

	[HideInInspector]
	public bool _gotBigWin;

	private bool _processOutOfCoinsEventRunning;
	public bool _oldReels = true;
	public bool _allowAutoSpin = true;
	public bool _allowForceStop = true;

	[HideInInspector]
	public SlotMachineSpinConfig _spinConfig = new SlotMachineSpinConfig();
	#endregion

	#region Properties
	public State _state { get; private set; }

	public SlotMachineThemeConfig _themeConfig
	{
		get { return _model._themeConfig; }
	}

	public string _id
	{
		get { return _model._id; }
	}

    public SlotMachineModel _model { get; set; }

	public bool _addSuspense { get; private set; }

	public int _scatterWinCount
	{
		get { return _model._scatterWinCount; }
	}

	public bool _waitingForUserInput { get; private set; }

	#endregion

	#region Private Fields
	public RegularWinMessages _regularWinMessages { get; private set; }
	#endregion

	#region Public Events
	public event Action<List<PaylineResult>> OnBeforeSpinResultCalculation;
	public event Action<List<PaylineResult>, SpinResultSummary> OnPostProcessSpinResults;
	public event Action<List<PaylineResult>, SpinResultSummary> OnAfterSpinResultCalculation;
	public event Func<bool> ShouldStartMinigame;

	public event Action<int> OnStartFreeSpins;
	public event Action<int> OnRetriggerFreeSpins;
	public event Func<int, IEnumerator> OnStartFreeSpinsBlocking;
	public event Action<double> OnEndFreeSpins;
	public event Action<double> OnBeforeFreeSpinsSummary;
	public event Action<double> OnAfterFreeSpinsSummary;
	public event Action OnResetForSpin;
	public event Action OnBeforeSpinReels;
	public event Action OnSpinStart;
	public event Action OnSpinStarted;
	public event Action<int> OnReelBounceBack;
	public event Action<int> OnReelStop;
	public event Action<int> OnReelStopLate;
	public event Action OnReelsStopped;
	public event Func<IEnumerator> OnReelsStopBlocking;
	public event Action OnPayout;
	public event Action OnBeforeDisable;
	public event Action OnEarlyLoad;
	public event Action OnLoad;
	public event Action OnBeforeShowPaylineResults;
	public event Func<IEnumerator> OnAfterShowPaylineResultsBlocking;
	#endregion

	#region Unity Events
	private void Awake()
	{
		instance = this;

		_go = gameObject;
		_t = transform;
		_uiManagerSlotMachine = GetComponent<UiManagerSlotMachine>();

		_symbolCollectionManager = GetComponent<SymbolCollectionManager>();
		_go.AddComponent<BetAmountManager>();

		if(GameSettings.instance._useInformationMessages)
		{
			_go.AddComponent<InformationMessages>();
		}

		_symbolCollectionManager = Instantiate<SymbolCollectionManager>(_symbolCollectionManagerPrefab);
		_symbolCollectionManager.transform.parent = _t;
		_symbolCollectionManager.InitModel(this);

		if(_symbolLandAnimationPrefab!=null)
		{
			SymbolLandAnimation slanim = Instantiate<SymbolLandAnimation>(_symbolLandAnimationPrefab);
			slanim.transform.parent = _t;
		}

		// Default spin times in case a theme doesn't supply a valid asset.
		_spinConfig._spinSpeed = _defaultSpinConfig._config._spinSpeed;
        _spinConfig._spinSpeed4x5 = _defaultSpinConfig._config._spinSpeed4x5;
		_spinConfig._spinSpeed3x3 = _defaultSpinConfig._config._spinSpeed3x3;
		_spinConfig._firstReelSpinTime = _defaultSpinConfig._config._firstReelSpinTime;
		_spinConfig._delayBetweenReelsToStartSpin = _defaultSpinConfig._config._delayBetweenReelsToStartSpin;
		_spinConfig._spinTimeDelta = _defaultSpinConfig._config._spinTimeDelta;
		_spinConfig._suspenseTimeDelta = _defaultSpinConfig._config._suspenseTimeDelta;
		_spinConfig._reelSpeedSuddenStopTuner = _defaultSpinConfig._config._reelSpeedSuddenStopTuner;
		_spinConfig._timeForSuddenStop = _defaultSpinConfig._config._timeForSuddenStop;

		_spinConfig._breathUp = _defaultSpinConfig._config._breathUp;
		_spinConfig._acceleration = _defaultSpinConfig._config._acceleration;
		_spinConfig._midSpin = _defaultSpinConfig._config._midSpin;
		_spinConfig._deceleration = _defaultSpinConfig._config._deceleration;
		_spinConfig._bounceBack = _defaultSpinConfig._config._bounceBack;

		Brain.instance._slotMachine = this;

		_model = new SlotMachineModel(Brain.instance, this);
		_symbolCollectionManager._model._slotMachineModel = _model;
		_spinResolver = _model._spinResolver;

		_loaded = false;
		_themeLoaded = false;

		_isHandlingEndOfSpin = false;
		_isSpinning = false;
		_waitingForUserInput = false;

		_state = State.Idle;

		_symbolLayer = Layers.symbolsLayer;
		_sliderFreeSpin = SliderOutOfBoosts.instanceFreeSpin;

		UiManager.instance._slotMachine = this;
		UiManager.instance._slotMachineModel = _model;
		UiManager.instance._slotMachineUi = _uiManagerSlotMachine;

		CreateReelsAndSymbols();

		BigWinText.instance.OnBigWinSoundStarted += EvtBigWinSoundStarted;
		BigWinText.instance.OnBigWinSoundFinished += EvtBigWinSoundFinished;
	}

	private void Start()
	{
		enabled = false;
		gameObject.SetActive(false);

		_spewCoinsTransform = _uiManagerSlotMachine._spinButton.transform;
		CreateRegularWinMessages();
		LobbyTopBar.instance.AddSlotMachineCallbacks();
	}

	private void CreateReelsAndSymbols()
	{
		if (_oldReels)
		{
			Debug.Log("Creating reels & Symbols");
			for(int i = 0; i<5; i++)
			{
				if (_reelPrefab != null)
				{
					SlotReelDistance reel = Instantiate<SlotReelDistance>(_reelPrefab);
					_reelsPool.Add(reel);

					reel._t.parent = _reelsHolder;
					reel.gameObject.layer = LayerMask.NameToLayer(Layers.symbols);
					reel._machine = this;
					reel._symbolCollection = _symbolCollectionManager;
					reel._symbolCollectionModel = _symbolCollectionManager._model;

					reel.SetModel(_model, i);
					reel.CreateSymbols(_symbolPrefab);
				}
				else
				{
					Debug.LogError("Reel prefab is not set");
				}
			}
		}
	}

	public void SetupReels()
	{
		Debug.Log("Positioning reels and symbols: " + _themeConfig._name);

		if(!_themeConfig._useCustomIconsSize)
		{
			if(_model._reelConfigId == SlotReelModel.ReelConfigId.Config5x3)
			{
				_symbolWidth = _DEFAULT_SYMBOL_WIDTH;
				_symbolHeight = _DEFAULT_SYMBOL_HEIGHT;
			}
			else if(_model._reelConfigId == SlotReelModel.ReelConfigId.Config4x5)
			{
				_symbolWidth = _DEFAULT_SYMBOL_WIDTH;
				_symbolHeight = 125;
			}
		}
		else
		{
			_symbolWidth = _themeConfig._customIconSize.x;
			_symbolHeight = _themeConfig._customIconSize.y;
		}

		_uiManagerSlotMachine._reelBgButtons = new tk2dButton[_model._numReels];

		_reels.Clear();
		for(int i = 0; i<_reelsPool.Count; i++)
		{
			SlotReelDistance reel = _reelsPool[i];
			if(i < _model._numReels)
			{
				SlotReelModel reelModel = _model._reels[i];
				_reels.Add(reel);

				reel.gameObject.SetActive(true);
				reel.PositionReelAndSymbols(reelModel);
			}
			else
			{
				reel.gameObject.SetActive(false);
			}
		}

		_symbolPositions = new Vector3[_model._numReels, _model._reels[0]._numSymbolsVisible];
		_allSymbolPositions = new Vector3[_model._numReels, _model._reels[0]._numSymbols];

		CreateReelMasks();
	}

	private void CreateReelMasks()
	{
		for(int i = 0; i<_reels.Count; i++)
		{
			float width = GetReelWidthNoPadding();
			float height = GetReelHeight();

			if(_themeConfig != null && _themeConfig._useCustomReelMaskSize)
			{
				width = _themeConfig._customReelMaskSize.x;
				height = _themeConfig._customReelMaskSize.y;
			}

			_reels[i].CreateReelMask(width, height);
		}
	}

	private void CreateRegularWinMessages()
	{
		if (_regularWinMessagesPrefab != null)
		{
			_regularWinMessages = Instantiate<RegularWinMessages>(_regularWinMessagesPrefab);
		}
	}
	#endregion

	#region Main Public Methods
	public void LoadSlotMachine()
	{
		_themeLoaded = false;
		_loadingProgress = 0.7f;

		bool enteringTournament = TournamentDataManager.instance.TournamentForThemeExists(_id) && UiManager.instance._enterTournament;
		bool isProgressiveTournament = (TournamentDataManager.instance.TryGetProgressiveTournament(_id) != null);

		if (TournamentGameUiFCE.instance != null)
		{
			var progressive = TournamentGameUiFCE.instance._progressivePanel;
			var tournamentPanel = TournamentGameUiFCE.instance._tournamentParent.gameObject;

			if (progressive != null)
			{
				progressive.SetActive(enteringTournament && isProgressiveTournament);
			}

			if (tournamentPanel != null)
			{
				tournamentPanel.SetActive(enteringTournament && !isProgressiveTournament);
			}

			if ( _reelsHolder != null )
			{
				_reelsHolder.localPosition = enteringTournament ? TournamentGameUiFCE.instance._tournamentReelsPos : TournamentGameUiFCE.instance._normalReelPos;
			}
		}

		if (_oldReels)
		{
			for(int i=0;i<_reels.Count;i++)
			{
				SlotReelDistance reel = _reels[i];

				SlotReelSymbol[] visibleSymbols = reel.GetVisibleSymbolHolders();
				for(int j=0;j<visibleSymbols.Length;j++)
				{
					if(visibleSymbols[j] == null)
					{
						Debug.LogError("Symbol is null " + j + " reel " + i);
					}
					_symbolPositions[i,j] = visibleSymbols[j]._t.position;
					if(_loaded)
					{
						_symbolPositions[i,j].z = _symbolZ1;
					}
				}

				for(int j=0;j<reel._symbolsList.Length;j++)
				{
					_allSymbolPositions[i,j] = reel._symbolsList[j]._t.localPosition;
					if(_loaded)
					{
						_allSymbolPositions[i, j].z = _symbolZ2;
					}
					_allSymbolPositions[i,j].z = 0;
				}
			}

			if(!_loaded)
			{
				_symbolZ1 = _symbolPositions[0,0].z;
				_symbolZ2 = _allSymbolPositions[0,0].z;

				for(int i = 0; i<_reelsPool.Count; i++)
				{
					SlotReelDistance reel = _reelsPool[i];
					reel._reelHasStopped += ReelHasStopped;
					reel._reelBounceBack += ReelBounceBack;
				}
			}
		}
		else if(_reels3d != null && !_loaded)
		{
			foreach(Reel3dController reel3d in _reels3d._reels)
			{
				reel3d._reelHasStopped += ReelHasStopped;
			}
		}

		ApplySpinConfig(_themeConfig);

		_spinLockout = 0;
		_didSpin = false;

		if(OnEarlyLoad != null)
		{
			OnEarlyLoad();
		}

		if(_themeConfig._themeSpecificUIObjectPrefab != null)
		{
			_themeSpecificUIObject = Instantiate<GameObject>(_themeConfig._themeSpecificUIObjectPrefab);
			_themeSpecificUIObject.transform.parent = transform;
		}

		UiManagerSlotMachine ui = UiManager.instance._slotMachineUi;
		if(ui._spinButton != null)
		{
			ui._spinButton.gameObject.SetActive(false);
			ui._spinButton.gameObject.SetActive(true);
		}

		if(ui._spinButtonCanvas != null)
		{
			// draw on top of the win line UI(text, spew, etc)
			ui._spinButtonCanvas.overrideSorting = true;
			ui._spinButtonCanvas.sortingLayerName = "Default";
			ui._spinButtonCanvas.sortingOrder = 1;
		}

		if(GameLoadingManager._tabletSlotMachine && enteringTournament && !isProgressiveTournament)
		{
			_reelsHolder.localScale = new Vector3(1f, 0.94f, 1f);
			_reelsHolder.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, 13f);
		}

		_rsmReels = new List<iReel>();

		if(_reels3d != null)
		{
			_rsmReels.AddRange(_reels3d._reels);
		}
		else
		{
			foreach(var r in _reels)
			{
				_rsmReels.Add(r);
			}
		}

		StartCoroutine(WaitForLoaded());
	}

	public void ShowNoBetSlider()
	{
		SliderOutOfBoosts.instanceNoBetChange.Show();
	}

	private IEnumerator WaitForLoaded()
	{
		_loadingProgress = 0.95f;

		yield return new WaitForEndOfFrame();
		_loaded = true;
		_state = State.Idle;

		_baseUiZ = _t.position.z;
		UiManager.instance.SetSlotMachineButtonStatus(false);

		PaylineController.instance.AddDoneShowingResultsCallback(PaylineResultsDone, false);

		DataPersister.instance.RemoveOnDataLoadedCallback(DataPersisterOnDataLoaded);
		DataPersister.instance.AddOnDataLoadedCallback(DataPersisterOnDataLoaded);

        if (!_editReelMode)
        {
            if (!GameSettings.instance._isClassic)
            {
                UiManager.instance.SetupReelDragHandler();
            }
        } 

		if (OnLoad != null)
		{
			OnLoad();
		}

		UILobby.instance._startPlayingAfterJump = false;

		Debug.Log("SlotMachine.LoadSlotMachine: done! " + _id);

		_themeLoaded = true;
		_loadingProgress = 1.0f;
	}

	private void ApplyValuesFromConfig(SlotMachineSpinConfigAsset configAsset, SlotMachineSpinConfig defaultConfig)
	{
		SlotMachineSpinConfigOverrides overrides = new SlotMachineSpinConfigOverrides();
		SlotMachineSpinConfig config = defaultConfig;

		if (configAsset != null)
		{
			overrides = configAsset._overrides;
			config = configAsset._config;
		}

		_spinConfig._spinSpeed = overrides._spinSpeed ? config._spinSpeed : defaultConfig._spinSpeed;
        _spinConfig._spinSpeed4x5 = overrides._spinSpeed4x5 ? config._spinSpeed4x5 : defaultConfig._spinSpeed4x5;
		_spinConfig._spinSpeed3x3 = overrides._spinSpeed3x3 ? config._spinSpeed3x3 : defaultConfig._spinSpeed3x3;
		_spinConfig._firstReelSpinTime = overrides._firstReelSpinTime ? config._firstReelSpinTime : defaultConfig._firstReelSpinTime;
		_spinConfig._spinTimeDelta = overrides._spinTimeDelta ? config._spinTimeDelta : defaultConfig._spinTimeDelta;
		_spinConfig._suspenseTimeDelta = overrides._suspenseTimeDelta ? config._suspenseTimeDelta : defaultConfig._suspenseTimeDelta;
		_spinConfig._suspenseReelMultiplier = overrides._suspenseReelMultiplier ? config._suspenseReelMultiplier : defaultConfig._suspenseReelMultiplier;
		_spinConfig._reelSpeedSuddenStopTuner = overrides._reelSpeedSuddenStopTuner ? config._reelSpeedSuddenStopTuner : defaultConfig._reelSpeedSuddenStopTuner;
		_spinConfig._timeForSuddenStop = overrides._timeForSuddenStop ? config._timeForSuddenStop : defaultConfig._timeForSuddenStop;

		_spinConfig._breathUp = overrides._breathUp ? config._breathUp : defaultConfig._breathUp;
		_spinConfig._acceleration = overrides._acceleration ? config._acceleration : defaultConfig._acceleration;
		_spinConfig._midSpin = overrides._midSpin ? config._midSpin : defaultConfig._midSpin;
		_spinConfig._deceleration = overrides._deceleration ? config._deceleration : defaultConfig._deceleration;
		_spinConfig._bounceBack = overrides._bounceBack ? config._bounceBack : defaultConfig._bounceBack;

		_allowAutoSpin = overrides._allowAutoSpin ? config._allowAutoSpin : defaultConfig._allowAutoSpin;
		_allowForceStop = overrides._allowForceStop ? config._allowForceStop : defaultConfig._allowForceStop;

		_spinConfig._delayBeforeFirstReelStartSpin = overrides._delayBeforeFirstReelStartSpin ? config._delayBeforeFirstReelStartSpin : defaultConfig._delayBeforeFirstReelStartSpin;
		_spinConfig._delayBetweenReelsToStartSpin = overrides._delayBetweenReelsToStartSpin ? config._delayBetweenReelsToStartSpin : defaultConfig._delayBetweenReelsToStartSpin;
	}

	private void ApplySpinConfig(SlotMachineThemeConfig themeConfig)
	{
		ApplyValuesFromConfig(GameSettings.instance._spinConfig, _defaultSpinConfig._config);
		ApplyValuesFromConfig(themeConfig._spinConfig, _spinConfig);
	}

	/// <summary>
	/// Event that triggers whenever SlotMachine data is loaded.
	/// </summary>
	/// <param name="data">Loaded data.</param>
	private void DataPersisterOnDataLoaded(PersistedData data)
	{
		if(DataPersister.instance._log.betAmounts == null)
		{
			DataPersister.instance._log.betAmounts = new Dictionary<string, int>();
			// Default Lobby bet amount.
			DataPersister.instance._log.betAmounts.Add("0", 2);
		}

		// Add this SlotMachine's default bet amount in case it's a new SlotMachine.
		if(!DataPersister.instance._log.betAmounts.ContainsKey(_id))
		{
			DataPersister.instance._log.betAmounts.Add(_id, BetAmountManager.GetDefaultBetAmount(_id));
		}

		// Set current bet index to saved one.
		_model._currentBetAmountIndex = DataPersister.instance._log.betAmounts[_id];

        if (gameObject.activeInHierarchy)
            ChangeBetIndex(0);
	}

	private void OnEnable()
	{
		instance = this;
		_t = transform;
		_isHandlingEndOfSpin = false;
		_isSpinning = false;

		SetAutoSpin(false);
		_model.DisableFreeSpinMode();
	}

	public void SlotMachineIsEntered()
	{
		_spinTracking.Reset();
		if(_id != _lastThemeId)
		{
			TrackingEngine.UploadEvent(
				new TrackingEvent(TrackingEventCategory.play, TrackingEventType.change_machine)
				{
					previous_machine = _lastThemeId
				});
		}
		_lastThemeId = _id;
		UiManager.instance.TryShowEnteringHelp();
	}

	private void OnDisable()
	{
		if(_loaded)
		{
			if(ConsoleLog.instance != null)
			{
				Debug.Log("OnDisable: " + _id + " => " + _model._currentBetAmountIndex);
				SaveData();
			}

			if(PaylineController.instance != null)
			{
				PaylineController.instance.RemoveDoneShowingResultsCallback(PaylineResultsDone);
			}

			if(_tripleJackpotEffect != null)
			{
				Destroy(_tripleJackpotEffect.gameObject);
				_tripleJackpotEffect = null;
			}

			SymbolPoolManager.DestroyPools();

			_model.UnloadSlotMachine();

			_processOutOfCoinsEventRunning = false;
		}
	}

	public void SaveData()
	{
		if (_id.IsNotEmpty() && _loaded && DataPersister.instance != null && DataPersister.instance._log != null && DataPersister.instance._log.betAmounts != null)
		{
			if(!DataPersister.instance._log.betAmounts.ContainsKey(_id))
			{
				DataPersister.instance._log.betAmounts.Add(_id, 0);
			}

			DataPersister.instance._log.betAmounts[_id] = _model._currentBetAmountIndex;
		}
		else
		{
			Debug.Log("SlotMachine: not saving because something is null");
		}
	}

	public void BeforeDisable()
	{
		if(!gameObject.activeInHierarchy)
		{
			return;
		}

		if(_symbolTagChanged && _oldReels)
		{
			_symbolTagChanged = false;
			SetSymbolsTagAndZ(_symbolLayer, 0f);
		}

		_spinTracking.SendAndReset("slot machine disabled");

		SpewManager.instance.StopCoinsLoop();

		if(OffScreenCameras.instance != null)
		{
			OffScreenCameras.instance.CleanAnimations();
		}

        if (_reelsHolder != null)
		    _reelsHolder.localScale = Vector3.one;

		if(OnBeforeDisable != null)
		{
			OnBeforeDisable();
		}
	}

	// This is called when user booted out or closed the game app
	public void OnPause()
	{
		// Send out spin results that's not full yet
		if(_spinTracking != null)
		{
			_spinTracking.SendAndReset("game paused");
		}
	}

	public float GetReelWidth()
	{
		return _symbolWidth + GetReelPadding();
	}

	public float GetReelHeight()
	{
        return (_symbolHeight + _reelSymbolPadding) * _model._reels[0]._numSymbolsVisible;
	}

	public float GetReelWidthNoPadding()
	{
		return _symbolWidth;
	}

	public float GetReelPadding()
	{
		if(_themeConfig != null && _themeConfig._useCustomReelPadding)
		{
			return _themeConfig._customReelPadding;
		}

		return _reelPadding;
	}
	#endregion

	#region Gameplay Methods
    public void SetAutoSpin(bool status)
    {
        if (_isAutoSpinning != status)
        {
            Debug.Log("auto spin: " + status);
        }

        if (!status)
        {
            _wasAutoSpinning = false;
        }

		_isAutoSpinning = status;

		if(_isHandlingEndOfSpin && status)
		{
			_didQuickStop = false; 
		}

		Screen.sleepTimeout = (_isAutoSpinning || _model._isFreeSpinning) ? SleepTimeout.NeverSleep : SleepTimeout.SystemSetting;
		if(!_model._isFreeSpinning)
		{
			_uiManagerSlotMachine.SetSpinSubText(GetSpinButtonSubText());
		}
	}

	public string GetSpinButtonSubText()
	{
		return _isAutoSpinning ? "Push to Stop" : "Hold for Auto Spin";
	}

	public void SpinReels(bool alsoStopReels = true)
	{
		_didSpin = true;

		if(!TuningDataManager.instance._tuningDataDownloaded)
		{
			Debug.Log("not spinning: waiting for tuning data");
			Brain.instance.ShowDownloadingAndErrorDialog(DownloadingAndErrorDialog.DialogState.DownloadingTuningData,
					"trying to spin without tuning data");
		}
		else if(_isWaitingToSpinFromLockout || _isHandlingEndOfSpin)
		{
			if(_waitingForUserInput)
			{
				_waitingForUserInput = false;
				if(SpewManager.instance._coinsLoopRunning)
				{
					SpewManager.instance.StopCoinsLoop();
				}
			}
			Debug.Log("not spinning: _isWaitingToSpinFromLockout(" + _isWaitingToSpinFromLockout + ") _isHandlingEndOfSpin(" +
					_isHandlingEndOfSpin +")");
		}
		else if(UiManager.instance._getNewestSave)
		{
			Debug.Log("not spinning: get newest save");
			UiManager.instance.ShowLobby();
		}
		else if(!_isSpinning)
		{
			StartCoroutine(SpinReelsRoutine());
		}
		else if(alsoStopReels)
		{
			Debug.Log("not spinning: stopping reels instead because we're already spinning.");
			StopReels(true);
			AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._uiButtonClick);
		}
		else
		{
			Debug.Log("not spinning: everything failed");
		}

		SpewManager.instance.StopCoinLoopAudio();
	}

	public void BetMax()
	{
		ChangeBetIndexToMaxAffordable();
	}

	public void BetIncrease()
	{
		ChangeBetIndex(1);
	}
	
	public void BetDecrease()
	{
		ChangeBetIndex(-1);
	}
	public void BetCycle()
	{
		ChangeBetIndex(1, true);
	}

	public bool SetReelEditMode()
	{
		_editReelMode = !_editReelMode;
		foreach(SlotReelDistance reel in _reels)
		{
			if(_editReelMode)
			{
				reel.AddButtonEvents();
			}
			else
			{
				reel.RemoveButtonEvents();
			}
		}

		if(_reels3d != null)
		{
			_reels3d.SetReelEdit(_editReelMode);
		}

		if(_editReelMode)
		{
			UiManager.instance.RemoveDragHandler();
		}

		return _editReelMode;
	}

	private void SetBetButtonsNormal()
	{
		UiManager.instance.SetBetPlusGrey(false);
		UiManager.instance.SetBetMinusGrey(false);
		UiManager.instance.SetMaxBetGrey(false);

		if(_model.IsMaxBetIndex())
		{
			UiManager.instance.SetBetPlusGrey(true);
		}

		if(_model._currentBetAmountIndex == 0)
		{
			UiManager.instance.SetBetMinusGrey(true);
		}
	}

	public void ChangeBetIndex(int amt, bool dropToLowestIfOutOfRange = false)
	{
        if (_model._numFreeSpins > 0) return;

        double current = CreditBalance.instanceBetAmount.GetCredits();
		_model._currentBetAmountIndex += amt;
		double newBetAmount = _model.GetBetAmount(dropToLowestIfOutOfRange);
		newBetAmount += TournamentDataManager.instance.GetBetAnteAmount(newBetAmount);
		CreditBalance.instanceBetAmount.AddCredits(newBetAmount - current, true, false);

        CheckForOutOfCoins();
		SetBetButtonsNormal();
	}

	public void ChangeBetIndexToMaxAffordable()
	{
		if (_model._numFreeSpins > 0) return;

		double current = CreditBalance.instanceBetAmount.GetCredits();
		int clampMaxBetIndex = -1;

        for (int i= _model._betAmounts.Length-1; i >=0; i--)
        {
            double newBetAmount = _model.GetBetAmountForIndex(i);

			if (_model._data.numCoins >= newBetAmount)
            {
				clampMaxBetIndex = i;
				break;
            }
        }

		if (clampMaxBetIndex != -1)
		{
			_model._currentBetAmountIndex = clampMaxBetIndex;
			double newBetAmount = _model.GetBetAmount();
			newBetAmount += TournamentDataManager.instance.GetBetAnteAmount(newBetAmount);
			CreditBalance.instanceBetAmount.AddCredits(newBetAmount - current, true, false);

			CheckForOutOfCoins();
			SetBetButtonsNormal();
		}
	}

	public void AdjustCurrentBetIndex()
	{
		double currentBetAmount = _model.GetBetAmount();
		double onePercentOfCredits = CreditBalance.instanceTotalCredits.GetCredits() / 10;

		if (onePercentOfCredits > currentBetAmount)
		{
			int newBetAmountIndex = -1;
			for (int i = 0; i < _model._betAmounts.Length; i++)
			{
				if (onePercentOfCredits > _model._betAmounts[i])
				{
					if (i == _model._betAmounts.Length - 1)
					{
						newBetAmountIndex = i;
					}

					continue;
				}
				else
				{
					newBetAmountIndex = i - 1;
					break;
				}
			}

			if (newBetAmountIndex != -1)
			{
				int multiplier = newBetAmountIndex - _model._currentBetAmountIndex;
				ChangeBetIndex(multiplier);
			}
			else
			{
				ChangeBetIndex(0);
			}
		}
		else
		{
			ChangeBetIndex(0);
		}
	}

	private void StopReels(bool isSuddenStop)
	{
		if(_isStopping)
		{
			return;
		}
		if(_isStarting)
		{
			_shouldStopAfterStart = true;
			return;
		}
		_isStopping = true;
		Debug.Log("stopping all slot machine coroutines");
		StopAllCoroutines();
		StartCoroutine(StopReelsRoutine(isSuddenStop));

		if(_reelSpinSound != null)
		{
			AudioPlayer.instance.FadeAudioSource(_reelSpinSound, 0.5f);
			_reelSpinSound = null;
		}
	}

	private IEnumerator StopReelsRoutine(bool isSuddenStop)
	{
		if(isSuddenStop)
		{
			_didQuickStop = true;

			// Sudden stop shouldn't auto spin
			SetAutoSpin(false);

			if(ReelSpinManager.instance != null && ReelSpinManager.instance.Enabled())
			{
				ReelSpinManager.instance.QuickStop();
			}
			else
			{
				foreach (SlotReelDistance reel in _reels)
					reel.StopSpin(isSuddenStop);
			}
		}
		else
		{
			// The time between reels coming to a stop
			float reelStopDelay = _spinConfig._spinTimeDelta;
			yield return new WaitForSeconds(_spinConfig._firstReelSpinTime);
			for(int i = 0; i < _reels.Count; i++)
			{
				SlotReelDistance reel = _reels[i];
				reel.StopSpin(isSuddenStop);
				if (i < _reels.Count - 1) {
					yield return new WaitForSeconds(reelStopDelay);
				}
			}
		}
	}

	public void SetSymbolsTagAndZ(int layer, float z)
	{
		for(int reelId = 0; reelId < _model._numReels; reelId++)
		{
			// process visible symbols top to bottom
			int totalVisibleAtCol = _model._reels[reelId]._numSymbolsVisible;
			for(int symCol = 0; symCol < totalVisibleAtCol; symCol++)
			{
				SlotReelSymbol symbol = GetSymbolForPosition(reelId, symCol + SlotReelModel.EXTRA_SYMBOLS_TOP);
				SetSymbolLayerAndZ(symbol, layer , z);
			}
		}
	}

	public void SetSymbolLayerAndZ(SlotReelSymbol symbol, int layer, float z)
	{
		symbol._sprite.gameObject.layer = layer;
		symbol._t.Translate(0, 0, z, Space.Self);
		symbol._symbolTagChanged = true;
		symbol._text.gameObject.layer = layer;
		
		symbol._animationSprite.gameObject.layer = layer;
	}
	private void ResetSymbolsZ(int layer)
	{
		for(int reelId = 0; reelId < _model._numReels; reelId++)
		{
			SlotReelDistance reel = _reels[reelId];

			// ALl symbols for a reel
			int totalSymbols = _model._reels[reelId]._numSymbols;
			for(int symCol = 0; symCol < totalSymbols; symCol++)
			{
				SlotReelSymbol symbol = reel._symbolsList[symCol];
				ResetSymbolLayerAndZ(symbol, layer);
				symbol._playSymbolAnimations = true;

			}
		}
	}

	public void ResetSymbolLayerAndZ(SlotReelSymbol symbol, int layer)
	{
		symbol._sprite.gameObject.layer = layer;
		symbol._text.gameObject.layer = layer;
		symbol._symbolTagChanged = false;
		Vector3 pos = symbol._t.localPosition;
		pos.z = symbol._finalPos.z;
		symbol._t.localPosition = pos;

		pos = symbol._sprite.transform.localPosition;
		pos.z = 0;
		symbol._sprite.transform.localPosition = pos;
		symbol._animationSprite.gameObject.layer = layer;
	}

	public void HideExpandedAnimations()
	{
		if(_oldReels)
		{
			for(int a = 0; a < _model._numReels; a++)
			{
				SlotReelDistance reel = _reels[a];
				int totalSymbols = _model._reels[a]._numSymbols;

				for(int i = 0; i < totalSymbols; i++)
				{
					SlotReelSymbol symbol = reel._symbolsList[i];

					if(symbol == null)
					{
						Debug.LogError("Null reference in reel symbols list");
						continue;
					}

					symbol.HideCustomAnim();
					symbol.ShowSymbol();
				}
			}
		}

		OffScreenCameras.instance.ResetForSpin();
	}

	private void ReelBounceBack(int reelId)
	{
		if(OnReelBounceBack != null)
		{
			OnReelBounceBack(reelId);
		}
	}

	private void ReelHasStopped(int reelId)
	{
		_numReelsSpinning--;

		PlayStopAnimations(reelId);

		if(OnReelStop != null)
		{
			OnReelStop(reelId);
		}

		// Some events must play/stop late because of sudden stop sounds.
		if(OnReelStopLate != null)
		{
			OnReelStopLate(reelId);
		}

		if(_suspenseAudioSource != null && _suspenseAudioSource.isPlaying)
		{
			if(reelId != _reels.Count - 1 && _reels[reelId + 1]._isSuspense)
			{
				_suspenseAudioSource.time = 0;
			}
			else
			{
				StopSuspenseSound(0.25f);
			}
		}

		if(_numReelsSpinning == 0)
		{
			StartCoroutine(ReelsHaveStoppedCor());
		}
	}

	private void PlayBounceBackSounds(int reelId)
	{
	}

	private void PlayStopAnimations(int reelId)
	{
		if(!_oldReels)
		{
			return;
		}

		SlotReelDistance reel = _reels[reelId];

		bool multipleExpanding = false;

		for(int i = 0; i < _model._reels[reelId]._numSymbolsVisible; i++)
		{
			SymbolValue symbolVal = GetFinalBoardSymbolData(reelId, i)._symbolValue;

			if(symbolVal == SymbolValue.Hi_Expanding_Scatter ||
				symbolVal == SymbolValue.Hi_Expanding_Wild)
			{
				Debug.LogError("Expanding symbols of this type are not supported.");
				multipleExpanding = true;
				break;
			}
		}

		bool playedBonusAnimation = false;

		for(int j = 0; j < _model._reels[reelId]._numSymbolsVisible; j++)
		{
			SlotReelSymbol symbol = reel._symbolsFromTopToBottom[j + SlotReelModel.EXTRA_SYMBOLS_TOP];

			if(GetFinalBoardSymbolData(reelId, j)._symbolValue == SymbolValue.Hi_Bonus && !multipleExpanding)
			{
				reel.AnimateBonusSymbol(symbol);
				reel.AnimateBonusSymbolIdle(symbol);
				playedBonusAnimation = true;
			}
		}

		if(!playedBonusAnimation)
		{
			reel.StopBonusAnimations();
		}
	}

	public bool _inBonusGame
	{
		get { return _state == State.MinigGame; }
	}

	private IEnumerator ReelsHaveStoppedCor()
	{
		_isHandlingEndOfSpin = true;
		_isSpinning = false;

		_gotBigWin = false;

		_freeSpinsBannerShowDelay = 0;

		if(_model._currentSpinResultSummary._containsAnyWin)
		{
			yield return new WaitForSeconds(_delayBeforeAnyWin);
		}
        else if (_delayNoWin > 0)
        {
            yield return new WaitForSeconds(_delayNoWin);
        }

		if(OnReelsStopped != null)
		{
			OnReelsStopped();
		}

		if(OnReelsStopBlocking != null)
		{
			yield return StartCoroutine(OnReelsStopBlocking());
		}

		if(_reelSpinSound != null)
		{
			AudioPlayer.instance.FadeAudioSource(_reelSpinSound, 0.0f, 0f, 0f, true);
			_reelSpinSound = null;
		}

		if(UiManager.instance._pendingExpManagerStars != null)
		{
			UiManager.instance._pendingExpManagerStars();
		}

		StopSuspenseSound(0.25f);

		_state = State.HandlingResults;

		_lastPaylineResults = null;
		_lastSpinResultSummary = null;
		if(_model._currentPaylineResults.Count > 0)
		{
			// prepare to set the symbol layer for lights
			_symbolTagChanged = true;
		}

		if(OnBeforeSpinResultCalculation != null)
		{
			OnBeforeSpinResultCalculation(_model._currentPaylineResults);
		}

		_lastPaylineResults = _model._currentPaylineResults;
		_lastSpinResultSummary = _model._currentSpinResultSummary;
		if(_lastSpinResultSummary != null && _lastSpinResultSummary._totalPayout > 0)
		{
			_lastWinResultSummary = _lastSpinResultSummary;
		}

		if(_processingDelay > 0)
		{
			yield return new WaitForSeconds(_processingDelay);
			_processingDelay = 0;
		}

		if(OnPostProcessSpinResults != null)
		{
			OnPostProcessSpinResults(_model._currentPaylineResults, _model._currentSpinResultSummary);
		}

		if(OnAfterSpinResultCalculation != null)
		{
			OnAfterSpinResultCalculation(_model._currentPaylineResults, _model._currentSpinResultSummary);
		}

		AddBonusExperience(_model._currentSpinResultSummary, _spinTracking);

		yield return StartCoroutine(MiniGameLoop(_model._currentSpinResultSummary));

		yield return StartCoroutine(HandleFreeSpins(_model._currentSpinResultSummary));

		if(OnPayout != null)
		{
			OnPayout();
		}

		CheckFreeSpinningDone();

		if(OnBeforeShowPaylineResults != null)
		{
			OnBeforeShowPaylineResults();
		}

		PaylineController.instance.ShowPaylineResults(_model._currentPaylineResults, false, true, _model._currentSpinResultSummary._freeSpins == 0);

		bool showingWindow = false;
		var won = TournamentDataManager.instance.IsProgressiveWinner();
		if (won && !_model._isFreeSpinning)
		{
			if (_themeConfig._canOverrideJackpot)
				instance._model._nextSpinForcedWinOverride = new ForcedWinOverride { _toWin = ForcedWinType.Bonus };
			else
			{
				double jackpotAmount = TournamentDataManager.instance.TryClaimProgressiveGift();
				if (jackpotAmount > 0)
				{
					showingWindow = true;
					UiManager.instance.ShowJackpotWinnerWindow(jackpotAmount, () => { showingWindow = false; });
				}
			}
		}

		if(OnAfterShowPaylineResultsBlocking != null)
		{
			yield return StartCoroutine(OnAfterShowPaylineResultsBlocking());
		}

		while(BigWinText.instance._isBlockingFlow)
		{
			yield return 1;
		}

		if(_model._currentSpinResultSummary._tournamentPoints > 0 || _bonusGameWinnings > 0)
		{
			if(!TournamentDataManager.instance.GuamStyleTournamentPoints())
			{
				string tourneyKey = _model._currentSpinResultSummary._tournamentKey;

				if(!string.IsNullOrEmpty(tourneyKey) && TournamentDataManager.instance.IsTournamentKeyStillValid(tourneyKey))
				{
					double points = _model._currentSpinResultSummary._tournamentPoints;
					var delay = 0f;

                    if (!TournamentDataManager.instance.GuamStyleTournamentPoints())
                    {
                        delay = 0.4f;
                        double bonusGameTournamentPoints = _bonusGameWinnings * (double)TournamentDataManager.instance.GetTournamentPointRatio();
                        TournamentDataManager.instance.AddPointsToModel(bonusGameTournamentPoints);
                        points += bonusGameTournamentPoints;
                    }

                    float customAmount = (float)(points / (_model._lastBetAmount * 10));

                    if (points > 0.0d && TournamentDataManager.instance.IsTournamentKeyStillValid(tourneyKey))
                    {
                        SpewManager.instance.SpewTournamentPoints(points, amount: customAmount, start: CreditBalance.instanceTotalCredits._coinTarget, delay: delay);
                    }
                }
			}
		}

		bool spewedCoins = false;

		if(_model._currentSpinResultSummary._totalPayout > 0 || _bonusGameWinnings > 0)
		{
			if(_regularWinMessages != null && GameSettings.instance._animationSettings._hasCoinsTextAnimations)
			{
				if(_model._isFreeSpinning)
				{
					_regularWinMessages.ShowWinAmount(
						_model._currentSpinResultSummary._totalPayout + _bonusGameWinnings,
						CreditBalance.instanceFreeSpin._coinTarget.position + new Vector3(0, 100, 0),
						1.6f, 1);
				}
				else
				{
					_regularWinMessages.ShowWinAmount(_model._currentSpinResultSummary._totalPayout + _bonusGameWinnings, 1.6f, 1);
				}
			}

			if(shouldShowBigTextAnimation && _model._currentSpinResultSummary._freeSpins <= 0)
			{
				if(_model._gotBigWin)
				{
					_gotBigWin = true;
					ShowBigWin(_model._currentSpinResultSummary);
				}
			}

			if(!_gotBigWin && _themeConfig._showRegularMessages)
			{
				if(_regularWinMessages != null)
				{
					_regularWinMessages.ShowRandom();
				}
			}

			if(!_model._isFreeSpinning && !GameSettings.instance._isClassic)
			{
				// clear last win (set to 0)
				CreditBalance.instanceLastWin.Reset();
			}

			double winAmount = _model._currentSpinResultSummary._totalPayout;

			bool addCreditsImmediately = false;
			CreditBalance creditBalance = CreditBalance.instanceLastWin;

			if(GameSettings.instance._isClassic && winAmount > 0)
			{
				creditBalance.Reset();
			}

			bool lastFreeSpinWin = false;

			if( _model._isFreeSpinning && _model._numFreeSpins <= 0 && !_gotBigWin )
			{
				addCreditsImmediately = true;
				creditBalance = CreditBalance.instanceFreeSpin;
				lastFreeSpinWin = true;
			}

			if(GameSettings.instance._isClassic)
			{
				if(_doneFreeSpinning)
				{
					addCreditsImmediately = true;
				}
			}

			float animationTime = CreditBalance.AnimationTimeForWinAmountSpew(winAmount, 0, _gotBigWin ? "big_win" : string.Empty);
			if( _gotBigWin && GameSettings.instance._isLights )
			{
				UiManagerLights.instance.AnimateCreditsFor( animationTime );
			}
			creditBalance.AddCredits(_model._currentSpinResultSummary._totalPayout, addCreditsImmediately, false, CreditBalanceModel.Giver.Normal, string.Empty, 0d, animationTime);

			if(GameSettings.instance._isClassic)
			{
				if(_bonusGameWinnings > 0)
				{
					// add bonus winnings immediately
					creditBalance.AddCredits(_bonusGameWinnings, true);
				}
			}

			CreditBalance activeCredits = _model._isFreeSpinning ? CreditBalance.instanceFreeSpin : CreditBalance.instanceTotalCredits;
			if(winAmount > 0)
			{
				if(!_gotBigWin || _themeConfig._alwaysSpewCoinsOnWin)
				{
					Vector3 customOffset = Vector3.zero;
					Vector3 startOffset = Vector3.zero;

					if(_model._isFreeSpinning)
					{
						customOffset = new Vector3(512f, 300f, _spewCoinsTransform.position.z);
						startOffset = new Vector3(-95f, 58f, 0f);
					}

					if(TournamentDataManager.instance.GuamStyleTournamentPoints() && _model._isFreeSpinning)
					{
						SpewManager.instance.SpewTournamentPoints(winAmount, 0.3f, _spewCoinsTransform, activeCredits._coinTarget, null, activeCredits, 0f, false, "<sprite=0>");
					}
					else if(!(GameSettings.instance._animationSettings._hasFreeSpinSummaryBanner && lastFreeSpinWin))
					{
						if(GameSettings.instance._isClassic)
						{
							SpewManager.instance.LoopCoinAudio(animationTime);
							activeCredits.AddCredits(winAmount, false, false, CreditBalanceModel.Giver.Normal, string.Empty, 0d, animationTime);
							spewedCoins = true;
						}
						else
						{
							spewedCoins = true;
							SpewManager.instance.SpewCoinsLoop(animationTime, _spewCoinsTransform, startOffset, activeCredits, customOffset, winAmount, false);
						}
					}
				}
			}

			if(!spewedCoins && !lastFreeSpinWin)
			{
				if(!TournamentDataManager.instance.GuamStyleTournamentPoints() || !_model._isFreeSpinning)
				{
					activeCredits.AddCredits(winAmount);
				}
			}

			while(BigWinText.instance._isBlockingFlow)
			{
				if(BigWinText.instance._interrupted)
				{
					SpewManager.instance.StopCoinsLoop();
				}
				yield return 1;
			}

			if(_model._gotBigWin && !_model._isFreeSpinning && ReviewScreen.ShouldShowPopUpReviewScreen())
			{
				UiManager.instance.ShowReviewScreen();
			}
		}
		else if(_model._currentSpinResultSummary._freeSpins <= 0 && _bonusGameWinnings > 0)
		{
			CreditBalance.instanceLastWin.Reset();
			CreditBalance.instanceLastWin.AddCredits(_bonusGameWinnings);
		}

		if(_doneFreeSpinning)
		{
			if(!TournamentDataManager.instance.GuamStyleTournamentPoints())
			{
				TrackFreeSpinResults();
			}

			if(OnBeforeFreeSpinsSummary != null)
			{
				OnBeforeFreeSpinsSummary(_model._freeSpinPayout);
			}

			// In free spins we had a total win, handle wallet change
			if(_model._freeSpinPayout > 0)
			{
				float timeWaiting = Time.time;

				// wait till any ongoing wins are finished
				while(BigWinText.instance._isBlockingFlow || BigWinText.instance._currentBigWin != null)
				{
					if(BigWinText.instance._interrupted)
					{
						SpewManager.instance.StopCoinsLoop();
					}
					yield return 1;
				}

				if(SpewManager.instance._coinsLoopRunning)
				{
					while(SpewManager.instance._coinsLoopRunning)
					{
						yield return 1;
					}
					yield return new WaitForSeconds(0.75f);
				}
				yield return new WaitForSeconds(0.5f);
				if(TournamentDataManager.instance.GuamStyleTournamentPoints())
				{
					yield return new WaitForSeconds(0.75f);
					if(_model._currentSpinResultSummary._totalPayout > 0)
					{
						yield return new WaitForSeconds(0.75f);
					}
				}

				// In autospin, we want to show the summary after the last normal win banner has been removed.
				// If a coin spew is occurring, it will have already delayed the re-enabling of the buttons, which we don't want in this case.
				// But if the coin spew has ended (typically because the last spin was a dud), we want to delay here, to prevent showing
				// the free spin summary banner immediately overtop a possible normal win win banner.
				// If we're not autospinning, we don't want to wait at all.
				float delta = Time.time - timeWaiting;
				if(!_gotBigWin && delta < _freeSpinsBannerShowDelay)
				{
					float timeToWait = _freeSpinsBannerShowDelay - delta;
					timeToWait = Mathf.Clamp(timeToWait, 0f, 3f);
					yield return new WaitForSeconds(timeToWait);
				}

				_state = State.FreeSpinsSummary;

				double fsPayout = _model._freeSpinPayout;
				if(!TournamentDataManager.instance.GuamStyleTournamentPoints())
				{
					float countUpTime = CreditBalance.AnimationTimeForWinAmountCountUp(fsPayout);
					if(GameSettings.instance._isClassic)
					{
						countUpTime = CreditBalance.AnimationTimeForWinAmountSpew(fsPayout);
					}

					// Add credits to total
					CreditBalance.instanceTotalCredits.AddCredits(fsPayout, false, false,
					CreditBalanceModel.Giver.Normal, string.Empty, 0, countUpTime);

					if(GameSettings.instance._isClassic)
					{
						if(spewedCoins)
						{
							SpewManager.instance.StopCoinsLoop();
							yield return 1;

							SpewManager.instance.LoopCoinAudio(countUpTime);
						}
					}
					else
					{
						// now run the total free spins count down
						SpewManager.instance.SpewCoinsLoop(CreditBalance.AnimationTimeForWinAmountCountUp(fsPayout),
						CreditBalance.instanceFreeSpin._coinTarget, Vector3.zero, CreditBalance.instanceTotalCredits);
					}
					CreditBalance.instanceFreeSpin.AddCredits(-fsPayout, false, false, CreditBalanceModel.Giver.Normal, string.Empty, 0,
					CreditBalance.AnimationTimeForWinAmountCountUp(fsPayout));
				}
				else
				{
					TrackFreeSpinResults();

					fsPayout = (double)CreditBalance.instanceFreeSpin._actualCredits;
					TournamentDataManager.instance.AddPointsToModel(fsPayout);
					SpewManager.instance.SpewTournamentPoints(fsPayout, amount: 0.6f, start: CreditBalance.instanceFreeSpin._coinTarget);

					CreditBalance.instanceFreeSpin.AddCredits(-fsPayout, false, false, CreditBalanceModel.Giver.Normal, "<sprite=0>");
				}

				SpinResultSummary summary = new SpinResultSummary(fsPayout);

				if(OnEndFreeSpins != null)
				{
					OnEndFreeSpins(_model._freeSpinPayout);
				}

				SetAutoSpin(_wasAutoSpinning);

				if(BigWinText.instance._customBigWinSkin != null && GameSettings.instance._animationSettings._hasFreeSpinSummaryBanner)
				{
					BigWinText.instance.ShowFreeSpinsSummary(summary, false);
					
					while(BigWinText.instance._isBlockingFlow)
					{
						if(BigWinText.instance._interrupted)
						{
							SpewManager.instance.StopCoinsLoop();
						}
						yield return 1;
					}

					if(_model._freeSpinPayout >= _model.bigWinAmount && ReviewScreen.ShouldShowPopUpReviewScreen())
					{
						UiManager.instance.ShowReviewScreen();
					}
				}
			}

			_uiManagerSlotMachine.SetFreeSpinUiEnabled(false, GameSettings.instance._isClassic);

			if(GameSettings.instance._isClassic)
			{
				CreditBalance.instanceLastWin.Reset();
				CreditBalance.instanceLastWin.AddCredits(_model._freeSpinPayout, true);
			}
			CreditBalance.instanceFreeSpin.Reset();

			if(OnAfterFreeSpinsSummary != null)
			{
				OnAfterFreeSpinsSummary(_model._freeSpinPayout);
			}
		}

		_state = State.HandlingResults;

		bool gotLevelUp = false;

		// perform wallet changes
		if(!_model._isFreeSpinning)
		{
			// This allows us to wait for the user to press spin before restarting the reels.
			_waitingForUserInput = true;

			// don't level up while player is slot machine at the coin flow stage
			while(SpewManager.instance._coinsLoopRunning && _waitingForUserInput)
			{
				yield return 1;
			}
			while(showingWindow)
			{
				yield return 1;
			}
			_waitingForUserInput = false;
			
			_model._readyForLevelUp = true;

			if(_model._xp.WillLevelUp())
			{
				gotLevelUp = true;
				while(UiManager.instance._state == UiState.FullScreenWindow)
				{
					yield return 1;
				}

				while(!_model._xp.CheckForLevelUp())
				{
					yield return 1;
					yield return 1;
				}
				// Level up happened, check if we unlocked any machines
				var themeUnlocked = GetThemeUnlocked();
				if(themeUnlocked != null)
				{
					while(ExpManager.instance.IsLevelingUp())
					{
						yield return 1;
					}

					UiManager.instance.ShowNewGameUnlocked(themeUnlocked);
				}
			}
			else
			{
				StartCoroutine(SaveAfterDelay(0.25f));
			}
		}

		_isHandlingEndOfSpin = false;

		if(!gotLevelUp)
		{
			UiManager.instance.SetSlotMachineButtonStatusForSpin(true);
			UiManager.instance.SetUiButtonStatus(true);

			if(AdManager.instance != null)
			{
				if( // The free spins summary should have already shown an ad prompt if enabled
					!UiManager.instance._getNewestSave && !_doneFreeSpinning
					&& _model._currentSpinResultSummary._totalPayout == 0
					&& _model._currentSpinResultSummary._minigamePlays == 0
					&& _model._currentSpinResultSummary._freeSpins == 0
					&& !_model._isFreeSpinning)
				{
					AdManager.instance.PotentiallyShowAd();
				}
			}
		}

		CheckForOutOfCoins();
		// if autospinning show a shorter delay in between spins
		float spinDelay = _model._currentSpinResultSummary._totalPayout <= 0 ? _defaultSpinDelay : PaylineController.instance._NUM_PULSES * _paylineAnimTime;

		if(!GameSettings.instance._isLights && _model._currentSpinResultSummary._freeSpins > 0)
		{
			spinDelay = _freeSpinsDelay;
		}

		StartCoroutine(SpinAgainWithDelayCor(spinDelay));

		if(UiManager.instance._getNewestSave)
		{
			Debug.Log("end of spin: we need to fetch a newer save");
			UiManager.instance.ShowLobby();
		}
	}

	private void CheckFreeSpinningDone()
	{
		if(_model._isFreeSpinning && _model._numFreeSpins <= 0)
		{
			// Setting boolean here so we only set it once.
			OnFreeSpinningDone();
		}
	}

	private void TrackFreeSpinResults()
	{
		_spinTracking.AddFeatureWin(
			new TrackingEvent(TrackingEventCategory.play, TrackingEventType.feature_win)
			{
				feature = TrackingEventType.free_spins.ToString(),
				val = _model._freeSpinCnt,
				val2 = _model._freeSpinReTriggers,
				coin_source = (ulong)_model._freeSpinPayout,
				tournament_gems_source = (ulong)(TournamentDataManager.instance.GuamStyleTournamentPoints() ? (double)CreditBalance.instanceFreeSpin._actualCredits : _model._freeSpinTournamentPoints),
				exp_source = (ulong)_model._freeSpinXp,
			});
	}


	// We need to avoid lots of code paths depending on GameSettings
	// this value is initalized and in use when the game settings were
	// already setup.
	public bool shouldShowBigTextAnimation { get {
		return GameSettings.instance._animationSettings._hasBigWinBanners;
	} }

	private void ShowBigWin(SpinResultSummary summary)
	{
		if(BigWinText.instance._customBigWinSkin != null)
		{
			BigWinText.instance.ShowBigWinBigWinCustom(summary);
		}
	}

	private void AddBonusExperience(SpinResultSummary summary, SpinTracking spinTracking)
	{
		if(summary._bonusXp != null)
		{
			for(int i = 0, totalCountAt = summary._bonusXp._symbolPositions.Length; i < totalCountAt; i++)
			{
				SlotReelSymbol symbol = GetSymbolForPosition(summary._bonusXp._reelPositions[i], summary._bonusXp._symbolPositions[i] + SlotReelModel.EXTRA_SYMBOLS_TOP);
				Transform bonusTransform = symbol._t;

				_model._xp._view.AddFakeExperienceWithSpewingStars(_model._lastBetAmountXp, bonusTransform, _model.GetExpStarAmount());
			}
		}
	}

	private SlotMachineLobbyConfig GetThemeUnlocked()
	{
		foreach(var themeSettings in GameSettings.instance._themeSpecificSettings)
		{
			if(themeSettings != null && themeSettings.RequiresLevel() && 
				// we've just leveled up...                 |  if we just unlocked                   | and if the theme isn't coming soon
				_model._xp._expLevel + 1 == themeSettings._unlockLevel && themeSettings._theme._TagType != ThemeSelectorTags.TagType.ComingSoon)
			{
				return themeSettings._theme;
			}
		}
		return null;
	}

	public void StopSuspenseSound(float fadeTime)
	{
		if(_suspenseAudioSource != null && _suspenseAudioSource.isPlaying)
		{
			AudioPlayer.instance.FadeAudioSource(_suspenseAudioSource, fadeTime);
			_suspenseAudioSource = null;
		}
	}

	private IEnumerator MiniGameLoop(SpinResultSummary summary)
	{
		bool showBonusPaylineAnimation = true;

		if(MidReelAnimation.instance != null)
		{
			yield return StartCoroutine(MidReelAnimation.instance.CheckBoard(this));

			if(_model._currentSpinResultSummary._minigamePlays == 0 && MidReelAnimation.instance._barFilled)
			{
				_model._currentSpinResultSummary._minigamePlays = 1;
				showBonusPaylineAnimation = false; // this is where the bonus payline display is suppressed with the mid reel animation
			}

			while(MidReelAnimation.instance._blockFlow)
			{
				yield return 1;
			}
		}
		//result is now from all these combined
		bool minigameCheckResult = summary._minigamePlays > 0 && _themeConfig._genericMiniGamePrefab != null;

		// call to check if we start or skip the minigame animations
		bool startBonusGame = false;

		if(minigameCheckResult)
		{
			startBonusGame = true;
			if(ShouldStartMinigame != null)
			{
				startBonusGame = ShouldStartMinigame();
			}
		}

		if(!startBonusGame)
		{
			// No bonus play, stop animations
			for(int i = 0; i < _reels.Count; i++)
			{
				_reels[i].StopBonusIdleAnimations();
			}
			// no bonus game played, break out to rest of spin layout.
			yield break;
		}

		UiManager.instance.SetUiButtonStatus(false);
		UiManager.instance.SetSlotMachineButtonStatus(false);

		// Show bonus payline animation
		if(showBonusPaylineAnimation && summary._minigamePaylines.Count > 0)
		{
			PaylineController.instance.ShowPaylineResults(summary._minigamePaylines, false, false, false);
		}

		float timer = 0;
		bool shouldPlaySound = instance.ShouldPlayBonusGameWinAccent != null ?
			instance.ShouldPlayBonusGameWinAccent() : true;

		while(timer < 1.5f)
		{
			yield return 1;
		
			timer += Time.deltaTime;

			if(shouldPlaySound)
			{
				shouldPlaySound = false;
				if(AudioPlayer.instance._globalAudio._defaultToBonusSound._audioClip != null)
				{
					AudioPlayer.instance.PlaySoundEffect(
						AudioPlayer.instance._globalAudio._defaultToBonusSound);
				}
			}

			if(Input.touchCount > 0 && timer >= 0.3f)
			{
				break;
			}
		}

		_state = State.MinigGame;

		if(startBonusGame)
		{
			MiniGameBase bonusGameInstance = null;
			Debug.Log("Starting bonus game " + _themeConfig._bonusGameType);

			if(_themeConfig._genericMiniGamePrefab != null)
			{
				var gameGO = Instantiate<GameObject>(_themeConfig._genericMiniGamePrefab);
				bonusGameInstance = gameGO.GetComponent<MiniGameBase>();
				if (bonusGameInstance == null)
					Debug.LogError("Bonus game component not found in Bonus Game " + _themeConfig._genericMiniGamePrefab);
			}
			else
			{
				Debug.LogError("Bonus game not assigned for theme");
			}
			while(bonusGameInstance != null)
			{
				yield return 1;
			}
		}

		if (_bonusGameWinnings >= _model.bigWinAmount && !_model._isFreeSpinning)
		{
			if (ReviewScreen.ShouldShowPopUpReviewScreen())
			{
				UiManager.instance.ShowReviewScreen();
			}
		}

		UiManager.instance.SetUiButtonStatus(true);
		UiManager.instance.SetSlotMachineButtonStatus(true);

		_state = State.HandlingResults;
		Debug.Log("Showing bonus game done");

		if(SliderFreeSpins.instance != null)
		{
			SliderFreeSpins.instance.Hide();
		}
	}
    #endregion

    #region Public Winlines and Freespin Checks

    public bool WonXInARow(int num, bool ignoreSpecialSymbols = false)
    {
        if (_model._currentSpinResultSummary._containsAnyWin)
        {
            if (_model._currentPaylineResults != null && _model._currentPaylineResults.Count > 0)
            {
                for (int i = 0; i < _model._currentPaylineResults.Count; ++i)
                {
                    PaylineResult result = _model._currentPaylineResults[i];

                    if (ignoreSpecialSymbols)
                    {
                        if (result._symbol == SymbolValue.Hi_Bonus || result._symbol == SymbolValue.Hi_Scatter)
                        {
                            continue;
                        }
                    }

                    if (result._count >= num)
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    public bool WonAnything()
    {
        return _model._currentSpinResultSummary._containsAnyWin;
    }

    // Tells if we where free spinning or not. Note: This value is set within ReelsHaveStopped().
    public bool IsFreeSpinning()
    {
        return _model._isFreeSpinning;
    }

    // Checks if we won at least one free spin. Note: This value is set within ReelsHaveStopped().
    public bool WonFreeSpins()
    {
        return _prevNumFreeSpins - 1 != _model._numFreeSpins && _model._numFreeSpins > 0;
    }

	public bool WonMoreFreeSpins() 
	{
		return _prevNumFreeSpins > 0 
			&& _model._numFreeSpins > 0
			&& _model._numFreeSpins != _prevNumFreeSpins - 1;
	}
	#endregion

	#region Free Spin Routine

	private IEnumerator HandleFreeSpins(SpinResultSummary summary)
	{
		int numFreeSpins = _model._numFreeSpins;

		if (!_model._retriggerOnFinalFreeSpin && _model._isFreeSpinning && _prevNumFreeSpins == 0 && numFreeSpins > 0)
		{
			if(OnStartFreeSpins != null)
			{
				OnStartFreeSpins(numFreeSpins);
			}

			// Play sfx for free spin scatter
			bool shouldPlaySound = instance.ShouldPlayFreeSpinsWinAccent == null ?
				true : instance.ShouldPlayFreeSpinsWinAccent();

			if(shouldPlaySound)
			{
				AudioPlayer.instance.PlaySoundEffect(
					AudioPlayer.instance._globalAudio._defaultToScatterSound);
			}

			bool shouldMakeFreeSpinsEffect = instance.ShouldUseDefaultFreeSpinsEffect != null ? instance.ShouldUseDefaultFreeSpinsEffect() : true;
			if(shouldMakeFreeSpinsEffect)
			{
				TryCreateFreeSpinsEffect();
			}

            if (TournamentDataManager.instance.GuamStyleTournamentPoints())
            {
                CreditBalance.instanceFreeSpin.AddCredits(_model._freeSpinPayout, false, false, CreditBalanceModel.Giver.Normal, "<sprite=0>");
            }
            else
            {
                CreditBalance.instanceFreeSpin.AddCredits(_model._freeSpinPayout);
            }

			if(OnStartFreeSpinsBlocking != null)
			{
				yield return StartCoroutine(OnStartFreeSpinsBlocking(numFreeSpins));
			}

			if(numFreeSpins > 0)
			{
				UiManager.instance.SetBetMinusGrey(true);
				UiManager.instance.SetBetPlusGrey(true);
				UiManager.instance.SetMaxBetGrey(true);
			}
			else
			{
				SetBetButtonsNormal();
			}
		}
		else if(WonMoreFreeSpins())
		{
			bool shouldPlaySound =
				instance.ShouldPlayFreeSpinsWinAccent == null ? true : instance.ShouldPlayFreeSpinsWinAccent();

			if(shouldPlaySound)
			{
				AudioPlayer.instance.PlaySoundEffect(
					AudioPlayer.instance._globalAudio._defaultToScatterSound);

				if(AudioPlayer.instance._globalAudio._lights_VO_Retrigger._audioClip != null)
				{
					AudioPlayer.instance.PlaySoundEffect(
						AudioPlayer.instance._globalAudio._lights_VO_Retrigger);
				}
			}

			// won more free spins, trigger the summary banner!

			if(OnRetriggerFreeSpins != null)
			{
				OnRetriggerFreeSpins(_lastSpinResultSummary._freeSpins);
			}
		}
	}

	private void TryCreateFreeSpinsEffect()
	{
		if(_freeSpinEffectPrefab != null && _currentFreeSpinEffect == null)
		{
			_currentFreeSpinEffect = Instantiate<Transform>(_freeSpinEffectPrefab);
			_currentFreeSpinEffect.parent = transform;
			_currentFreeSpinEffect.position = _uiManagerSlotMachine._reels.position;
		}
	}
    #endregion
    
    #region UI Functions

    private void CoinHitCallback(double amount)
    {
    }
    #endregion

    #region Data Saving
    public IEnumerator SaveAfterDelay(float delay)
	{
		yield return new WaitForSeconds(delay);
		DataPersister.instance.SaveData();
	}
    #endregion

    #region Check For Out Of Coins

    /// <summary>
    /// Purpose: Check to see if the user's balance is lower than their current bet. 
    /// This disables autospinning and prompts them to buy more coins.
    /// </summary>
    /// <param name="showDialog">Show a dialog if out of coins</param>
    /// <param name="processOutOfCoinsEvent">Start the delayed out of coins handling if out of coins</param>
    public bool CheckForOutOfCoins(bool showDialog = true, bool processOutOfCoinsEvent = true)
    {
        if (_model.CheckForOutOfCoins(false))
        {
            if (showDialog && InformationMessages.instance != null)
            {
                InformationMessages.instance.ShowOutOfCoins();
            }

            if (processOutOfCoinsEvent && !_processOutOfCoinsEventRunning)
            {
                StartCoroutine(ProcessOutOfCoinsEvent());
            }

            return true;
        }

        return false;
    }

	private DateTime _oocEventLimiter = DateTime.MinValue;

	private IEnumerator ProcessOutOfCoinsEvent()
    {
        _processOutOfCoinsEventRunning = true;

        yield return new WaitForSeconds(_model.CheckForOutOfCoins(true) ? 2f : 5f);

        if (_model.CheckForOutOfCoins(false))
        {
            Debug.LogWarning("OUT OF COINS!!!");
			DataPersister.instance._data.oocDate = ServerTimeManager.instance.GetServerTimeUtcNow();
			// only first time out of coins within last 1 minutes will the webtrends event be sent
			if (DateTime.UtcNow >= _oocEventLimiter)
			{
				_oocEventLimiter = DateTime.UtcNow.AddMinutes(1);
				// we need the system to remember that we're out of coins even if we restart the app.
				DataPersister.instance.SaveData(forceUploadSave: true);
				TrackingEngine.UploadEvent(
					new TrackingEvent(TrackingEventCategory.play, TrackingEventType.out_of_coin)
					{
						bet = (ulong)_model.GetBetAmount(false)
					}, true);
			}
        }

        _processOutOfCoinsEventRunning = false;
    }

    #endregion

    #region Free Spins

    public void OnFreeSpinningDone()
    {
        _doneFreeSpinning = true;

        if (!_simulatorRunning)
        {
            _isAutoSpinning = _wasAutoSpinning;

            if (SliderFreeSpins.instance != null)
            {
                SliderFreeSpins.instance.Hide();
            }

            if (_currentFreeSpinEffect != null)
            {
                Destroy(_currentFreeSpinEffect.gameObject);
                _currentFreeSpinEffect = null;
            }

            SetBetButtonsNormal();

            Brain.instance.SaveSoon();
        }
    }

    public string GetFreeSpinsText(int cnt)
    {
        return string.Format("{0} free spins", cnt);
    }

    public string GetFreeSpinResultsText(int numFreeSpins, double payout)
    {
        return string.Format("{0:N0}] with [{1}] free spins[", payout, numFreeSpins);
    }

    #endregion

    #region Bonus Game

    public string GetMinigamePlaysText(int cnt)
    {
        if (cnt == 1)
        {
            return "a free mini-game play";
        }
        else
        {
            return string.Format("{0} free mini-game plays", cnt);
        }
    }
    #endregion

    #region Slot Machine Status Update
    private void PaylineResultsDone()
    {
		if (ShouldSpinAgain())
        {
            StartCoroutine(SpinAgainWithDelayCor(0.1f));
        }
    }

    public void SpinAgain()
    {
        // Don't want auto spins to fire if some of the events caused us to leave the slot machine
        // (for example tournament entry at the end of a spin).
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        StartCoroutine(SpinAgainWithDelayCor(0.5f));
    }

    public void EvtBigWinSoundStarted(float length)
    {
        _isBigWinSoundActive = true;
    }

    public void EvtBigWinSoundFinished()
    {
        _isBigWinSoundActive = false;

        if (ShouldSpinAgain())
        {
            TrySpinAgain();
        }
    }

    private IEnumerator SpinAgainWithDelayCor(float delay)
    {
        if (delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }

        TrySpinAgain();
    }

    public void TrySpinAgain()
    {
        if (ShouldSpinAgain())
        {
            SpinReels(false);
        }
    }

    private bool ShouldSpinAgain()
    {
        if (!enabled || !gameObject.activeInHierarchy)
        {
            return false;
        }

        if (UiManager.instance._inStateTransition)
        {
            return false;
        }

        if (_isHandlingEndOfSpin)
        {
            return false;
        }

        if (_isBigWinSoundActive)
        {
            return false;
        }

        if (OptionsScreen._nonAutoFreeSpin)
        {
            return false;
        }

        if (_editReelMode) // should not spin after paylines shown, if you are already in edit mode
        {
            return false;
        }

        if (_model._isFreeSpinning && _model._numFreeSpins > 0)
        {
            return true;
        }

        // Autospin shouldn't kick in after a quick stop.
        if (_didQuickStop && !_forcedQuickStop)
        {
            return false;
        }

        if (_isAutoSpinning)
        {
            return true;
        }

        if (ReelSpinManager.instance._autoSpin)
        {
            return true;
        }

        return false;
    }

    public void ResetSymbolsAndPaylineForSpin()
	{
		if(_symbolTagChanged && _oldReels)
		{
			_symbolTagChanged = false;
			ResetSymbolsZ(_symbolLayer);
		}

		PaylineController.instance.Hide();

		if(OnResetForSpin != null)
		{
			OnResetForSpin();
		}

		StopCountUp();
		HideExpandedAnimations();
	}

	public void StopCountUp()
	{
		if(CreditBalance.instanceLastWin != null)
		{
			CreditBalance.instanceLastWin.StopCreditsAnimation();
		}
		if(CreditBalance.instanceTotalCredits != null)
		{
			CreditBalance.instanceTotalCredits.StopCreditsAnimation();
		}
		if(CreditBalance.instanceFreeSpin != null)
		{
			CreditBalance.instanceFreeSpin.StopCreditsAnimation();
		}

		SpewManager.instance.StopCoinsLoop();

		if(GameSettings.instance._isLights)
		{
			UiManagerLights.instance.AnimateCredits(false);
		}
	}

	public bool IsCountingUp()
	{
		if(CreditBalance.instanceLastWin != null && CreditBalance.instanceLastWin._uiIsUpdating)
		{
			return true;
		}

		if(CreditBalance.instanceTotalCredits != null && CreditBalance.instanceTotalCredits._uiIsUpdating)
		{
			return true;
		}

		if(CreditBalance.instanceFreeSpin != null && CreditBalance.instanceFreeSpin._uiIsUpdating)
		{
			return true;
		}

		return false;
	}
	#endregion

	#region Spin Reels Routine
	private IEnumerator SpinReelsRoutine()
	{
		if(!_uiManagerSlotMachine._spinButton.enabled)
		{
			Debug.Log("not spinning: spin button is not enabled");
			yield break;
		}

		if(ExpManager.instance.IsLevelingUp())
		{
			Debug.Log("not spinning: we are leveling up");
			yield break;
		}

		if (_tripleJackpotEffect != null)
			_tripleJackpotEffect.StopAnimation();

		_stoppedAnimatingSymbols = false;

		if(!_model.CanSpin())
		{
			// Display message, prompting to change bet because we're out of credits.
			CheckForOutOfCoins(true, false);
			SetAutoSpin(false);
			UiManager.instance.AddCreditsButton();
			if(IAPScreen.instance != null)
			{
				IAPScreen.instance._expandFromPosition = _uiManagerSlotMachine._spinButton.transform;
			}
			Debug.Log("not spinning: out of coins");
			yield break;
		}

		_model.InitSpin();

		if (_model._numFreeSpins > 0)
		{
			UiManager.instance.SetBetMinusGrey(true);
			UiManager.instance.SetBetPlusGrey(true);
			UiManager.instance.SetMaxBetGrey(true);
		}
		else
		{
			SetBetButtonsNormal();
		}

		_doneFreeSpinning = false;

		ResetSymbolsAndPaylineForSpin();
		_model.DisableFreeSpinMode();
		
		UiManager.instance.SetSlotMachineButtonStatusForSpin(false);

		if(_model._isFreeSpinning)
		{
			_totalFreeSpins++;
		}

		bool didTrueSpin = _model.PayCreditsToSpin();

		if(didTrueSpin)
		{
			Debug.Log(string.Format("SpinReelsRoutine: Spinning slot machine for {0}. Current balance before spin: {1} Autospin: {2} Theme: {3} ",
				_model._lastBetAmount.ToString("N0"), DataPersister.instance._data.numCoins.ToString("N0"), _isAutoSpinning, _themeConfig == null ? "null" : _themeConfig._id));
		}
		else
		{
			_bonusGameFreeSpinsDone++;
			Debug.Log(string.Format("SpinReelsRoutine: FREE Spinning slot machine for {0}. Free spins remaining: {1} Theme: {2} ",
				_model._lastBetAmount.ToString("N0"), _model._numFreeSpins.ToString(), (_themeConfig == null ? "null" : _themeConfig._id)));
		}

		_model.IncrementSpinCounter();

		_spinStartTime = Time.time;
		_isSpinning = true;
		_isStopping = false;
		_isStarting = true;
		_didQuickStop = false;
		_forcedQuickStop = false;
		_shouldStopAfterStart = false;
		_bonusGameWinnings = 0;

		while(_spinLockout > 0)
		{
			Debug.Log("spin lockout: " + _spinLockout);
			_isWaitingToSpinFromLockout = true;
			yield return 1;
		}

		_isWaitingToSpinFromLockout = false;

		_model.GenerateAndApplyFinalBoard();
		if(ReelSpinManager.instance.Enabled())
		{
			ReelSpinManager.instance.SetupSpin(_rsmReels);
		}

		EnableFreeSpinMode();

		AddSpinResult();

		int reelsCount = _reels.Count;
		_numReelsSpinning = _model._numReels;

		_addSuspense = false;
		_suspenseWin = false;
		int numberOfScatters = 0;
		int numberOfBonus = 0;
		int numberOfExtra = 0;
		float lastSpinTime = 0;
		_finalSuspenseSymbolReel = -1;
		int scatterWinCount = Mathf.Max(_scatterWinCount, 3);

		int bonusWinCount = 3;
		int extraSymbolWinCount = 3;

		if(OnBeforeSpinReels != null)
		{
			OnBeforeSpinReels();
		}

		if(_spinConfig._delayBeforeFirstReelStartSpin > 0)
		{
			yield return new WaitForSeconds(_spinConfig._delayBeforeFirstReelStartSpin);
		}

		TryPlaySpinLoopSound();

		if(ReelSpinManager.instance.Enabled())
		{
			ReelSpinManager.instance.Spin();

			if(OnSpinStart != null)
			{
				OnSpinStart();
			}
		}
		else
		{
			for(int reelId = 0; reelId < reelsCount; reelId++)
			{
				SlotReelDistance reel = _reels[reelId];
				reel._isSuspense = false;

				float thisReelSpinTime = 0;

				if(GameSettings.instance._isClassic && !GameSettings.instance._isLights)
				{
					_addSuspense = false;
				}

				if(_addSuspense)
				{
					bool doAddSuspense = numberOfScatters < scatterWinCount && numberOfBonus < bonusWinCount;
					bool winTriggered = (numberOfScatters >= scatterWinCount || !(numberOfBonus < bonusWinCount));

					if(_model._themeConfig._extraSuspenseSymbol != SymbolValue.None)
					{
						doAddSuspense = doAddSuspense && numberOfExtra < extraSymbolWinCount;
						winTriggered = winTriggered || (!(numberOfExtra < extraSymbolWinCount));
					}

					if(doAddSuspense)
					{
						thisReelSpinTime = (lastSpinTime + _spinConfig._suspenseTimeDelta);
					}
					else if(winTriggered)
					{
						thisReelSpinTime = lastSpinTime + 0.2f;
					}
				}
				else
				{
					thisReelSpinTime = _spinConfig._firstReelSpinTime + reelId *_spinConfig._spinTimeDelta;
				}

				float spinSpeed = _spinConfig._spinSpeed;
				switch (_themeConfig._reelConfigId)
				{
                    case SlotReelModel.ReelConfigId.Config4x5:
                        spinSpeed = _spinConfig._spinSpeed4x5;
                        break;
                    case SlotReelModel.ReelConfigId.Config3x3:
                        spinSpeed = _spinConfig._spinSpeed3x3;
                        break;
				}
				
				int symbolsToPass = (int)(thisReelSpinTime * spinSpeed);

				reel.Spin(thisReelSpinTime, symbolsToPass);
				lastSpinTime = thisReelSpinTime;

				if(_spinConfig._delayBetweenReelsToStartSpin > 0)
				{
					yield return new WaitForSeconds(_spinConfig._delayBetweenReelsToStartSpin);
				}

				bool prevAddSuspense = _addSuspense;

				int symbolIndex = 0;
				while(symbolIndex < _model._reels[reelId]._numSymbolsVisible)
				{
					SymbolValue sym = GetFinalBoardSymbolData(reelId, symbolIndex)._symbolValue;
					if(sym == SymbolValue.Hi_Scatter)
					{
						numberOfScatters++;
					}
					else if(sym == SymbolValue.Hi_Bonus)
					{
						numberOfBonus++;
					}
					else if(_model._themeConfig._extraSuspenseSymbol != SymbolValue.None)
					{
						if(sym == _model._themeConfig._extraSuspenseSymbol)
						{
							numberOfExtra++;
						}
					}

					symbolIndex++;
				}

				if(numberOfScatters >= scatterWinCount || numberOfBonus >= bonusWinCount || numberOfExtra >= extraSymbolWinCount)
				{
					if(_finalSuspenseSymbolReel == -1)
					{
						_finalSuspenseSymbolReel = reelId;
					}
				}

				if(numberOfScatters == scatterWinCount - 1 || numberOfBonus == bonusWinCount - 1 || numberOfExtra == extraSymbolWinCount - 1)
				{
					if(reelId != (_model._numReels - 1))
					{
						_addSuspense = true;

						if(numberOfScatters == scatterWinCount - 1)
						{
							_suspenseSymbol = SymbolValue.Hi_Scatter;
						}
						else if(numberOfBonus == bonusWinCount - 1)
						{
							_suspenseSymbol = SymbolValue.Hi_Bonus;
						}
						else if(numberOfExtra == extraSymbolWinCount - 1)
						{
							_suspenseSymbol = _model._themeConfig._extraSuspenseSymbol;
						}
					}
				}

				reel._firstSuspense = (prevAddSuspense != _addSuspense);

				if(_addSuspense && prevAddSuspense == _addSuspense)
				{
					if(_finalSuspenseSymbolReel == -1 || reel._reelId <= _finalSuspenseSymbolReel)
					{
						reel._isSuspense = true;
					}

				}

				if(_themeConfig._useSlotDesignerTuning)
				{
					_symbolCollectionManager._model.SetOrderedReelPos(reelId, _model._reels[reelId].symbolsToPass - reel._endingDummySymbolsToPass);
				}

				if(OnSpinStart != null)
				{
					OnSpinStart();
				}
			}
		}

		if (OnSpinStarted != null)
			OnSpinStarted();

		if (_addSuspense)
		{
		    if (_symbolCollectionManager._model._boardSymbols.ContainsKey(SymbolValue.Hi_Scatter))
		    {
		        if (_symbolCollectionManager._model._boardSymbols[SymbolValue.Hi_Scatter] >= scatterWinCount)
		        {
		            _suspenseWin = true;
		        }
		    }

		    if (_symbolCollectionManager._model._boardSymbols.ContainsKey(SymbolValue.Hi_Bonus))
		    {
		        if (_symbolCollectionManager._model._boardSymbols[SymbolValue.Hi_Bonus] >= bonusWinCount)
		        {
		            _suspenseWin = true;
		        }
		    }
		}

		_isStarting = false;

		if(_shouldStopAfterStart && _allowForceStop)
		{
			StopReels(true);
		}

        if (TournamentDataManager.instance.GuamStyleTournamentPoints())
        {
            var points = TournamentDataManagerModel.GetNormalPointsForBet(_model._lastBetAmount);

            if (_model._isFreeSpinning && _totalFreeSpins != 0)
            {
                SpewManager.instance.SpewTournamentPoints(points, 0.1f, _spewCoinsTransform, CreditBalance.instanceFreeSpin._coinTarget, null, CreditBalance.instanceFreeSpin, 0f, false, "<sprite=0>");
            }
            else
            {
                SpewManager.instance.SpewTournamentPoints(points, amount: 0.1f, delay: 0, start: _spewCoinsTransform, creditBalance: null);
            }
        }
    }

    private void AddSpinResult()
	{
		if (!_model._isFreeSpinning)
		{
			_spinTracking.AddSpinResult((float)_model._lastBetAmount, _model._currentSpinResultSummary);
		}
		else
		{
			_spinTracking.AddWinFrequency((float)_model._lastBetAmount, _model._currentSpinResultSummary._totalPayout);
		}
	}

    private bool EnableFreeSpinMode()
    {
        if (_model.EnableFreeSpinMode())
        {
            ActivateFreeSpinMode();

			_spinTracking.AddSpinResult((float)_model._lastBetAmount, _model._currentSpinResultSummary);
            
            return true;
        }

        return false;
    }

    public void ActivateFreeSpinMode()
    {
        _lastFreeSpinPayout = _model._freeSpinPayout;
        _totalFreeSpins = 0;
        _wasAutoSpinning = _isAutoSpinning;

        if (!_simulatorRunning)
        {
            SetAutoSpin(true);
        }
    }

	public bool IsSpinningOrEndOfSpin
	{
		get { return _isSpinning || _isHandlingEndOfSpin; }
	}

	private void TryPlaySpinLoopSound()
	{
		FCSoundClip sound = null;

		// Check the global setting
		if(sound == null)
		{
			FCSoundClip[] potentialSounds = null;
			if(AudioPlayer.instance._globalAudio != null)
			{
				potentialSounds = AudioPlayer.instance._globalAudio._defaultReelSpinLoops;
			}

			if(potentialSounds != null && potentialSounds.Length > 0)
			{
				sound = potentialSounds[UnityEngine.Random.Range(0, potentialSounds.Length)];
			}
		}

		if(sound != null && sound._audioClip != null)
		{
			float wobbleTime = 0;
			AudioPlayer.instance.PlaySoundEffect(sound, wobbleTime, 1f, src => _reelSpinSound = src);
		}
	}

	public SlotReelSymbol GetSymbolForPosition(int col, int row)
	{
		SlotReelSymbol sym = _reels[col]._symbolsFromTopToBottom[row];
		SymbolSpriteData symData = _symbolCollectionManager._model._finalBoard[col, (row - SlotReelModel.EXTRA_SYMBOLS_TOP)];

		sym._symbolValue = symData._symbolValue;
		sym._tallSymbolHeight = symData._tallSymbolHeight;

		return sym;
	}

	public SymbolPosition GetPositionForSymbol(SlotReelSymbol symbol)
	{
		for(int col = 0; col < _model._numReels; col++)
		{
			SlotReelDistance reel = _reels[col];
			for(int row = 0; row < _model._reels[col]._numSymbolsVisible; row++)
			{
				SlotReelSymbol sym = reel._symbolsFromTopToBottom[row + SlotReelModel.EXTRA_SYMBOLS_TOP];
				if(sym == symbol)
				{
					return new SymbolPosition(col, row);
				}
			}
		}

		return new SymbolPosition(-1, -1);
	}

	public SymbolSpriteData GetFinalBoardSymbolData(int reelId, int index)
	{
		return _symbolCollectionManager._model._finalBoard[reelId, index];
	}

	private IEnumerator DoSpinSimulations()
	{
		yield return new WaitForSeconds(1f);
		Debug.Log("Doing " + _numberOfSimulations + " 1000 spin simulations.");

		for(int i = 0; i < _numberOfSimulations; i++)
		{
			for(int j = 0; j < 1000; j++)
			{
				_model._spinResolver.ProcessSpinResult(_symbolCollectionManager._model._finalBoard);
			}
		}
	}
	#endregion

	#region Editor

	private void ShowPaytable()
	{
		FullScreenWindow._sExpandFromPosition = null;
		UiManager.instance.ShowPaytable(PaytablePage.Layout.None, 0, themeStart: false);
	}

	public void StopTest()
	{
		if(_stoppedAnimatingSymbols == false)
		{
			_stoppedAnimatingSymbols = true;
			HideExpandedAnimations();
			ResetSymbolsAndPaylineForSpin();
			_isHandlingEndOfSpin = false;
			_waitingForUserInput = false;
			StopAllCoroutines();
		}
	}

	private void ButtonSpinReels()
	{
		UiManager.instance.SpinReels();
	}

	private void ButtonBetDecrease()
	{
		UiManager.instance.BetDecrease();
	}

	private void ButtonBetIncrease()
	{
		UiManager.instance.BetIncrease();
	}

	#endregion

	internal void UnloadSlotMachine()
	{
		if(_themeSpecificUIObject != null)
		{
			Destroy(_themeSpecificUIObject);
			_themeSpecificUIObject = null;
		}

		_themeLoaded = false;
	}

	[Serializable]
	public class ReelsPosition
	{
		public SlotReelModel.ReelConfigId _reelConfigId = 0;
		public Transform[] _positions = null;
	}

	[Serializable]
	public class BreathUpConfig
	{
		public AnimationCurve _curve = AnimationCurve.Linear(0f, 0f, 1f, -1f);
		public float _time = 0.2f;
		public float _symbolsCount = 0.5f;
	}

	[Serializable]
	public class AccelerationConfig
	{
		public AnimationCurve _curve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
		public float _time = 0.1f;
		public float _symbolsCount = 2.0f;
	}

	[Serializable]
	public class DecelerationConfig
	{
		public AnimationCurve _curve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
		public float _time = 0.1f;
		public float _symbolsCount = 2.0f;

	}

	[Serializable]
	public class MidSpinConfig
	{
		public AnimationCurve _curve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
	}

	[Serializable]
	public class BounceBackConfig
	{
		public AnimationCurve _curve = AnimationCurve.Linear(0f, 0f, 1f, 0f);
		public float _time = 1;
		public float _timeSuddenStop = 0.1f;
		public float _symbolsCount = 2;
	}
}
