/*
 * Runs a chest-picking mini game in which every prize is decided up front. Awake builds a
 * ProgressivePickGameModel from the weights text; the model computes each round's prizes and a
 * queue of picked chest indexes. Each click takes the next index from that queue, so the clicked
 * chest only decides where the prize appears, not which prize it is. ChestOnClick applies the
 * prize, shows its view, advances _currentRound when the round ends, then calls CheckCompletion.
 * If the game is not ending, StartNextRound reveals the rest of the round and rebuilds the chests.
 * The first round starts from Awake, or from the instructions' close event when an instructions
 * prefab is set.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using Holoville.HOTween;
using ProgressivePick;

public class ProgressivePickGame : MiniGameBase
{
    /// <summary>
    /// Assigned in Awake while playing, so other code can reach the running game.
    /// </summary>
    public static ProgressivePickGame instance;
    
    [Header("Game config")]
    public TextAsset _configWeights;
    /// <summary>
    /// Starting lives for the game come from _model._livesInitial. This field is still used
    /// directly to choose per-life bad pick sounds and to index the life views.
    /// </summary>
    public int _livesInitial;
    
    [Header("Gameplay objects")]
    public ProgressivePickChest _chestPrefab;
    public ProgressivePickPrize _prizePrefab;

    /// <summary>
    /// The length sets how many chests each round has. Index n means the same slot in this array,
    /// in _chests and in _currentRoundPrizes.
    /// </summary>
    public Transform[] _chestPositions;
    /// <summary>
    /// One step is revealed per Coins pick, indexed by how many good picks came before that pick.
    /// </summary>
    public GameObject[] _steps;
    /// <summary>
    /// Shown one by one as lives are lost. RemoveOneLife turns the lives left into an index.
    /// </summary>
    public Transform[] _livesViews;
    /// <summary>
    /// Used in order by GetNextMultiplierView, one view for each live Multiplier prize shown.
    /// </summary>
    public Transform[] _multiplierViews;
    public ParticleSystem _completeFx;
    public GameObject _completeFxGO;
    public ParticleSystem _onStepRevalFx;
    /// <summary>
    /// Passed to the model constructor; its effect on prizes happens inside the model.
    /// </summary>
    public bool _forceFirstGoodPick = true;

    [Header("UI config")]
    public RectTransform _uiRoot;
    public MiniGameTopBar _topBarPrefab;
    public Transform _jackpotLabel;
    public TextBoxProxy _jackpotLabelTextProxy;
    public TextBoxProxy _hintLabel;
    public Transform _levelText;
    public TextBoxProxy _levelTextProxy;
    public string _levelTextString;
    [Multiline]
    public string _jackpotTextString;
    public Transform _jackpotCoinsStart;
    public GameObject _debugButton;
    /// <summary>
    /// When true, the next pick in a round with a good-pick target counts as reaching it.
    /// DebugButtonOnClick sets it.
    /// </summary>
    public bool _debugWinGame;
    public GameObject[] _uiToHide;

    FCSoundClip[] _goodPickSounds;
    FCSoundClip[] _badPickSounds;
 
    [Header("Instructions screen")]
    public ProgressivePickInstructions _instructionsPrefab;
    public InstructionsPrize[] _instructionsPrizes;
    public string _instructionsTitle;
    [Multiline]
    public string _instructionsDescription;
    
    /// <summary>
    /// Update subtracts frame time while this is above zero. It is not clamped, so it can end
    /// slightly below zero.
    /// </summary>
    [HideInInspector] public float _pickChestDelay;

    List<ProgressivePickChest> _chests = new List<ProgressivePickChest>();
    bool _isGameIntitialized;
    /// <summary>
    /// CheckCompletion does nothing until the first round has started.
    /// </summary>
    bool _isGameStarted;
    /// <summary>
    /// True from StartNextRound until the next StartNewRound; clicks in that window are ignored.
    /// </summary>
    bool _isLoadingNextRound;
    /// <summary>
    /// Anti-cheat int. It is cast or rounded to int wherever it is compared or used as an index.
    /// </summary>
    ObscuredInt _lives;
    int _currentRound;
    /// <summary>
    /// Picks in the current round. StartNewRound resets it, and it is checked against the round's
    /// pick limit and the chest count.
    /// </summary>
    int _chestsNumberPicked;
    int _chestsNumberPickedTotal;
    /// <summary>
    /// Counts good picks (any prize other than Skull) across all rounds. It is never reset between
    /// rounds, so each round's good-pick target is compared against this running total.
    /// </summary>
    int _numberOfGoodChestsPicked;
    /// <summary>
    /// Index of the next multiplier view. GetNextMultiplierView increments it after reading, so
    /// SetCurrentMultiplierView targets the view after the last one handed out.
    /// </summary>
    int _multiplierCounter;
    /// <summary>
    /// Set when RevealAll is picked in the final round. The jackpot coin spew starts here when no
    /// start transform is assigned.
    /// </summary>
    Transform _jackpotPrizeTransform;
    MiniGameTopBar _topBar;
    ProgressivePickInstructions _instructions;
    /// <summary>
    /// Scale-in and scale-out tweens for the middle label. ShowMiddleText completes both before
    /// starting new ones, so overlapping calls do not fight over the scale.
    /// </summary>
    Tweener _middleLabelTweener1;
    Tweener _middleLabelTweener2;
    /// <summary>
    /// The current round's prizes, indexed by chest slot, replaced from the model at each round
    /// start.
    /// </summary>
    List<PickChestPrize> _currentRoundPrizes = new List<PickChestPrize>();
    /// <summary>
    /// Every prize view shown since the last HideAllPrizes; they are destroyed together.
    /// </summary>
    List<ProgressivePickPrize> _prizeViews = new List<ProgressivePickPrize>();
    ProgressivePickGameModel _model;
    /// <summary>
    /// Set by PlayJackpotAnimation and not cleared in this class. On a jackpot win it stretches the
    /// end delay to 5.5 s.
    /// </summary>
    bool _playingJackpotAnimation;
    
    // Events
    //---------------------------------------------------------------------------
    public event Action<ProgressivePickGame, ProgressivePickChest, PickChestPrize, double> OnChestPick;
    /// <summary>
    /// Raised at the end of StartNewRound, after the new chests exist.
    /// </summary>
    public event Action<ProgressivePickGame> OnRoundStart;
    
    // Properties
    //---------------------------------------------------------------------------
    public float currentRound {
        // Returns the int round index widened to float.
        get { return _currentRound; }
    }
    
    // Events
    //-----------------------------------------------
    protected override void Awake()
    {
        // In edit mode Awake stops here, so none of the setup below runs.
        if (!Application.isPlaying)
        {
            return;
        }
        instance = this;

        Brain brain = Brain.instance;
        // Load weights
        _model = new ProgressivePickGameModel(brain, _configWeights.text, _chestPositions.Length, _livesInitial, _forceFirstGoodPick);

        // A model with one round is tracked as a game, one with more rounds as a room.
        // CheckCompletion records different tracking values for each.
        _miniGameType = (_model._numberOfRounds == 1) ? TrackingEventType.excalibur_game : TrackingEventType.excalibur_room;
        _trackingName = _model._trackingName;
        // The model raises this when its weights table has no data for a round; the handler ends
        // the game after 1.5 s.
        _model.OnWeightsOut += OnWeightsOut;
        
        _goodPickSounds = AudioPlayer.instance._globalAudio._goodPickSounds;
        _badPickSounds = AudioPlayer.instance._globalAudio._badPickSounds;

        // With a top bar, its credit balance and hint text replace any set in the inspector. Both
        // are assigned before base.Awake runs.
        if (_topBarPrefab != null)
        {
            _topBar = Instantiate(_topBarPrefab);
            _topBar.transform.SetParent(_uiRoot, false);
            if (!string.IsNullOrEmpty(SlotMachine.instance._lastSpinResultSummary._tournamentKey))
            {
            }
            _totalCoinsCreditBalance = _topBar._creditBalance;
            _hintLabel = _topBar._hintText;
        }
        
        base.Awake();

        if (_debugButton != null)
        {
            _debugButton.SetActive(false);
        }

        // Lives come from the model's starting value.
        _lives = _model._livesInitial;
        // The steps, the level label and the jackpot label start hidden. Each label's text proxy
        // is looked up among its children only if none was assigned.
        HideAllSteps();
        if (_levelText != null)
        {
            _levelText.gameObject.SetActive(false);
            if (_levelTextProxy == null)
            {
                _levelTextProxy = _levelText.GetComponentInChildren<TextBoxProxy>();
            }
        }

        if (_jackpotLabel != null)
        {
            _jackpotLabel.gameObject.SetActive(false);
            if (_jackpotLabelTextProxy == null)
            {
                _jackpotLabelTextProxy = _jackpotLabel.GetComponentInChildren<TextBoxProxy>();
            }
        }

        // Without an instructions prefab the first round starts at once; otherwise
        // InstructionsOnClose starts it.
        if (_instructionsPrefab != null)
        {
            ShowInstructions();
        }
        else
        {
            StartNewRound();
        }
    }
    
    protected override void Start()
    {
        if (!Application.isPlaying)
        {
            return;
        }
        base.Start();
        // Copies the total winnings the model worked out for every round when it was built in
        // Awake.
        _totalWinnings = _model._totalWinnings;
    }
    
    void Update()
    {
        if (!_isGameIntitialized)
        {
            _isGameIntitialized = true;
        }
        // Counts the public pick delay down each frame.
        if (_pickChestDelay > 0f)
        {
            _pickChestDelay -= Time.deltaTime;
        }
    }
    
    /// <summary>
    /// Runs after every handled pick, once _currentRound has already advanced. Lives at zero end
    /// the game as OutOfLives; failing that, a round index past the last round ends it as
    /// JackpotWin. Example: with three rounds, a Grail in round index 2 raises _currentRound to 3,
    /// and 3 &gt;= 3 gives JackpotWin. Lives are checked first, so a last pick that loses the last
    /// life and also ends the final round counts as OutOfLives.
    /// </summary>
    void CheckCompletion()
    {
        if (!_isGameStarted || _endingGame)
        {
            return;
        }

        EndGameReason endReason = EndGameReason.Unknown;
        bool performCollect = true;

        // Game mode tracks good picks and the model's multiplier; room mode tracks the round
        // reached.
        if (_miniGameType == TrackingEventType.excalibur_game)
        {
            _trackingVal1 = _numberOfGoodChestsPicked;
            _trackingVal2 = _model._winningsMultiplier;
        }
        else
        {
            _trackingVal1 = _currentRound;
        }

        // A Skull removes one life, so this is true on the pick that uses up the last life.
        if ((int)_lives <= 0)
        {
            endReason = EndGameReason.OutOfLives;
            StartCoroutine(ShowAllPrizesCor(0.7f));
            StartCoroutine(EndGame(2.5f, performCollect));
            HideAllChestsAndPrizes(2f);
            HideUI();
        }
        else if (_currentRound >= _model._numberOfRounds)
        {
            endReason = EndGameReason.JackpotWin;
            StartCoroutine(ShowAllPrizesCor(0.7f));
            HideAllChestsAndPrizes(2.5f);
            // The longer delay covers the jackpot animation: a 2 s wait, a 0.4 s scale-in and a 2
            // s hold, 4.4 s in all.
            StartCoroutine(EndGame(_playingJackpotAnimation ? 5.5f : 2.5f, performCollect));
            HideUI();
        }
        // When the game is ending, no chest can be picked any more and the dialog text follows the
        // end reason. Running out of lives still shows a win message.
        if (_endingGame)
        {
            UnsetChestsForPicking();
            if (endReason == EndGameReason.OutOfLives)
            {
                _customCongratsDialogText = "You won!";
            }
            else if (endReason == EndGameReason.JackpotWin)
            {
                _customCongratsDialogText = "Jackpot!";
            }
        }
    }
    
    void HideAllChestsAndPrizes(float delay)
    {
        StartCoroutine(HideAllChestsAndPrizesCor(delay));
    }

    /// <summary>
    /// Hides the hint label and each non-null object listed in _uiToHide.
    /// </summary>
    void HideUI()
    {
        if (_hintLabel != null)
        {
            _hintLabel.gameObject.SetActive(false);
        }
        foreach (GameObject go in _uiToHide)
        {
            if (go != null)
            {
                go.gameObject.SetActive(false);
            }
        }
    }
    
    /// <summary>
    /// Destroys the chests after the delay but leaves their entries in _chests; only CreateChests
    /// clears that list.
    /// </summary>
    IEnumerator HideAllChestsAndPrizesCor(float delay)
    {
        yield return new WaitForSeconds(delay);
        foreach (ProgressivePickChest chest in _chests)
        {
            Destroy(chest.gameObject);
        }
        HideAllPrizes();
    }

    void UnsetChestsForPicking()
    {
        foreach (ProgressivePickChest chest in _chests)
        {
            chest.UnsetForPicking();
        }
    }
    
    /// <summary>
    /// Sets the chest count back to the number of positions, resets the pick count and loads this
    /// round's prizes from the model. _currentRound must be below the number of computed rounds or
    /// the list indexer throws.
    /// </summary>
    void StartNewRound()
    {
        _model._chestsNumber = _chestPositions.Length;
        _chestsNumberPicked = 0;
        _currentRoundPrizes = _model._allRoundsPrizes[_currentRound];
        CreateChests();
        _isGameStarted = true;
        _isLoadingNextRound = false;
        if (OnRoundStart != null)
        {
            OnRoundStart(this);
        }
    }
    
    /// <summary>
    /// Makes every chest unpickable, then reveals the rest of the round after 0.7 s.
    /// </summary>
    void EndRound()
    {
        foreach (ProgressivePickChest chest in _chests)
        {
            chest.UnsetForPicking();
        }
        StartCoroutine(ShowAllPrizesCor(0.7f));
    }

    void StartNextRound()
    {
        _isLoadingNextRound = true;
        StartCoroutine(StartNextRoundCor());
    }

    /// <summary>
    /// The next round follows this order: reveal the remaining prizes, wait 3 s, remove all prize
    /// views, then build new chests. The build is skipped if the game started ending in the
    /// meantime, for example when the weights ran out.
    /// </summary>
    IEnumerator StartNextRoundCor()
    {
        EndRound();
        yield return new WaitForSeconds(3f);
        HideAllPrizes();
        if (!_endingGame)
        {
            StartNewRound();
        }
    }

    /// <summary>
    /// Does nothing once the game is ending. Old chests are destroyed and replaced, and each new
    /// one gets its slot index, this game as owner and the click handler.
    /// </summary>
    void CreateChests()
    {
        if (_endingGame)
        {
            return;
        }
        
        foreach (ProgressivePickChest chest in _chests)
        {
            Destroy(chest.gameObject);
        }
        _chests.Clear();
        
        for (int n = 0; n < _model._chestsNumber; ++n)
        {
            // Logged once per slot when the prefab is missing; _chests then ends up shorter than
            // the position list.
            if (_chestPrefab == null)
            {
                FC.Debug.LogError("Chest prefab not set.");
            }
            else
            {
                ProgressivePickChest chest = Instantiate(_chestPrefab);
                chest._t.SetParent(_uiRoot, false);
                chest._t.position = _chestPositions[n].position;
                chest._game = this;
                chest.name = "chest_" + n;
                chest.OnClick += ChestOnClick;
                chest._index = n;
                chest.SetForPicking();
                chest.Show();
                _chests.Add(chest);
            }
        }
    }
    
    /// <summary>
    /// Ends the game, collecting winnings, when the model reports it has no data for a round.
    /// </summary>
    void OnWeightsOut()
    {
        FC.Debug.LogError("No round data in weights table");
        StartCoroutine(EndGame(1.5f, true));
    }

    protected override void AfterShow()
    {
    }	
		
    /// <summary>
    /// In tournament points mode the amount spews as points toward the balance's coin target,
    /// tagged with a sprite. Otherwise a coin loop plays for the time the balance gives for this
    /// amount, at most 2 s.
    /// </summary>
    void SpewPoints(
        double coinsToAddToBank, float amount,
        Transform startTransform, Vector3 startPosMod,
        CreditBalance creditBalance,
        float speedMod = 1f, bool allCoinsAtOnce = false,
        Action onCoinSpewDone = null, CoinSpewType spewType = CoinSpewType.Normal,
        Action<double> onCoinHit = null,
        bool playSounds = true)
    {
        if (TournamentDataManager.instance.GuamStyleTournamentPoints())
        {
            SpewManager.instance.SpewTournamentPoints(coinsToAddToBank, amount, startTransform, creditBalance._coinTarget, onCoinHit, creditBalance, 0f, false, "<sprite=0>");
        }
        else
        {
            float time = Mathf.Min(CreditBalance.AnimationTimeForWinAmountSpew(coinsToAddToBank), 2f);
            SpewManager.instance.SpewCoinsLoop(time, startTransform, startPosMod, creditBalance, Vector3.zero, coinsToAddToBank, false);
        }
    }

    /// <summary>
    /// Ignored while the game is ending or the next round is loading. Example: if the queue's next
    /// index is 4 and chest 1 is clicked, prize 4 is marked given and its view appears at slot 1.
    /// </summary>
    void ChestOnClick(ProgressivePickChest chest)
    {
        if (_endingGame)
        {
            return;
        }

        if (_isLoadingNextRound)
        {
            return;
        }

        _chestsNumberPickedTotal++;
        _chestsNumberPicked++;

        // Dequeue throws on an empty queue, so the model must queue one index for each pick the
        // game can accept.
        int index = _model._chestIndexesPicked.Dequeue();
        PickChestPrize prize = _currentRoundPrizes[index];

        prize._isGiven = true;
        double coinsToAdd = prize._amount;
        bool nextRoundTrigger = false;
        // Lives before this pick. With three starting lives and three bad pick sounds, the first
        // Skull plays sound 0, the second sound 1 and the third sound 2.
        int lives = Mathf.RoundToInt(_lives);

        switch (prize._type)
        {
            case PrizeType.Skull:
            {
                if(_badPickSounds.Length > 0) 
                {
                    // Sounds are played in order only when there is exactly one per starting life;
                    // otherwise a random one plays.
                    if (_badPickSounds.Length == _livesInitial)
                    {
                        AudioPlayer.instance.PlaySoundEffect(_badPickSounds[_livesInitial - lives], 0f, 1f, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important, 0f);
                    }
                    else
                    {
                        AudioPlayer.instance.PlayRandomSoundEffect(_badPickSounds);
                    }
                }
                _lives--;
                if (coinsToAdd > 0)
                {
                    SpewPoints(coinsToAdd, 0.2f, chest._t, new Vector3(0f, 0f, -50f), _totalCoinsCreditBalance, 0.5f, false, null, CoinSpewType.Normal, null, false);
                }
            }
            break;
            
            case PrizeType.Coins:
            {
                SpewPoints(coinsToAdd, 0.2f, chest._t, new Vector3(0f, 0f, -50f), _totalCoinsCreditBalance, 0.5f, false, null, CoinSpewType.Normal, null, false);
                // Uses the good-pick count before this pick, because the counter is incremented
                // further down.
                RevealStep(_numberOfGoodChestsPicked);
            }
            break;
            
            // A Multiplier is a good pick. Its view and the multiplier label are handled in
            // ShowHiddenPrize.
            case PrizeType.Multiplier:
            {
                if (coinsToAdd > 0) {
                    SpewPoints(coinsToAdd, 0.2f, chest._t, new Vector3(0f, 0f, -50f), _totalCoinsCreditBalance, 0.5f, false, null, CoinSpewType.Normal, null, false);
                }
            }
            break;
            
            case PrizeType.Grail:
            {
                SpewPoints(coinsToAdd, 0.5f, chest._t, new Vector3(0f, 0f, -50f), _totalCoinsCreditBalance, 0.25f, false, null, CoinSpewType.Normal, null, false);
                // Picking a Grail ends the current round.
                nextRoundTrigger = true;
            }
            break;
            
            case PrizeType.FreeSpins:
            {
            }
            break;
            
            case PrizeType.RevealAll:
            {
                // The amount is multiplied by the last bet and added straight to the balance, with
                // no spew from this chest.
                AddCoins(coinsToAdd);

                // The second tracking value counts RevealAll picks.
                _trackingVal2++;

                // In the final round this slot becomes the start point for the jackpot coin spew.
                if (_currentRound+1 >= _model._numberOfRounds)
                {
                    _jackpotPrizeTransform = _chestPositions[chest._index];
                }
                
                // Opens every Coins or Diamonds prize in the round at its own slot. Diamonds spew
                // tournament points and coins spew coins. Each opened chest is marked clicked, so
                // ShowAllPrizesCor will not use it for another prize.
                for (int n = 0; n < _chests.Count; ++n)
                {
                    PickChestPrize p = _currentRoundPrizes[n];
                    ProgressivePickChest c = _chests[n];
                    if (p._type == PrizeType.Coins || p._type == PrizeType.Diamonds)
                    {
                        if (n == chest._index) 
                        {
                            c = _chests[index];
                        }
                        c._clickedByUser = true;
                        c.Hide();
                        if (p._type == PrizeType.Coins) 
                        {
                            SpewPoints(p._amount, 0.2f, c._t, Vector3.zero, _totalCoinsCreditBalance, 0.25f, false, null, CoinSpewType.Normal, null, true);
                        }
                        else                    
                        {
                            SpewManager.instance.SpewTournamentPoints(p._amount, 0.7f, c._t, null, null, null, 0f, false, string.Empty);
                        }
                        ShowHiddenPrize(p, c._index);
                    }
                }
                nextRoundTrigger = true;
            }
            break;
        }
        
        // In multi-round play the good pick sounds cycle by the number of good picks.
        if (prize._type != PrizeType.Skull)
        {
            if (_model._numberOfRounds != 1)
            {
                if(_goodPickSounds.Length > 0) 
                {
                    AudioPlayer.instance.PlaySoundEffect(_goodPickSounds[_numberOfGoodChestsPicked % _goodPickSounds.Length], 0f, 1f, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important, 0f);
                }
            }
            else
            {
                // In single-round play with exactly five sounds, picks 1 to 3 use sound 0, picks 4
                // and 5 sound 1, picks 6 and 7 sound 2, pick 8 sound 3 and pick 9 sound 4. Later
                // picks fall back to sound 0.
                if (_goodPickSounds.Length > 0 && _goodPickSounds.Length == 5)
                {
                    // Example: on the fourth good pick the counter is still 3, so currentPick is 4
                    // and sound 1 plays.
                    int currentPick = _numberOfGoodChestsPicked + 1;
                    int soundIndex = 0;
                    switch (currentPick)
                    {
                        case 1: soundIndex = 0; break;
                        case 2: soundIndex = 0; break;
                        case 3: soundIndex = 0; break;
                        case 4: soundIndex = 1; break;
                        case 5: soundIndex = 1; break;
                        case 6: soundIndex = 2; break;
                        case 7: soundIndex = 2; break;
                        case 8: soundIndex = 3; break;
                        case 9: soundIndex = 4; break;
                    }
                    AudioPlayer.instance.PlaySoundEffect(_goodPickSounds[soundIndex], 0f, 1f, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important, 0f);
                }
            }
            // Incremented only after RevealStep and the sound choice have used the old value.
            _numberOfGoodChestsPicked++;
        }
        
        // Marks this chest as opened so ShowAllPrizesCor places unrevealed prizes elsewhere.
        chest._clickedByUser = true;
        chest.Hide();
        ShowHiddenPrize(prize, chest._index);

        // The round settings need an entry for the current round. A value of -1 means no limit.
        int r = Mathf.RoundToInt(_currentRound);
        // Example: with _picks set to 3, the third pick of the round ends it.
        if (_model._roundSettings[r]._picks != -1 && _chestsNumberPicked >= _model._roundSettings[r]._picks)
        {
            nextRoundTrigger = true;
        }
        // A round also ends once every chest has been picked.
        if (_chestsNumberPicked >= _model._chestsNumber)
        {
            nextRoundTrigger = true;
        }
        
        // The good-pick target is checked against the total across all rounds. Hitting it, or the
        // debug flag, ends the round and plays the jackpot animation.
        if (_model._roundSettings[r]._goodpicks != -1)
        {
            if (_numberOfGoodChestsPicked == _model._roundSettings[r]._goodpicks || _debugWinGame)
            {
                nextRoundTrigger = true;
                PlayJackpotAnimation(_jackpotTextString);
            }
        }
        
        if (OnChestPick != null)
        {
            OnChestPick(this, chest, prize, coinsToAdd);
        }
        
        // The round advances before CheckCompletion, so a trigger in the last round pushes
        // _currentRound to _numberOfRounds and ends the game.
        if (nextRoundTrigger)
        {
            _currentRound++;
        }
        
        CheckCompletion();
        // Once ending, the next round is not loaded.
        if (_endingGame)
        {
            nextRoundTrigger = false;
        }
        if (nextRoundTrigger)
        {
            StartNextRound();
        }
    }
    
    void HideAllSteps()
    {
        for (int n = 0; n < _steps.Length; ++n)
        {
            _steps[n].SetActive(false);
        }
    }
    
    /// <summary>
    /// Indexes outside the steps array are ignored, so good picks beyond the number of steps show
    /// nothing. A step with custom show effects plays them. Otherwise the step slides up from 700
    /// units below over 1 s and then emits 70 particles at its real position.
    /// </summary>
    void RevealStep(int index)
    {
        if (index < 0 || index >= _steps.Length)
        {
            return;
        }
        
        _steps[index].SetActive(true);

        bool handled = false;
        ProgressivePickStep step = _steps[index].GetComponent<ProgressivePickStep>();
        if (step != null)
        {
            if (step._customShowFx != null)
            {
                step.PlayShow();
                handled = true;
            }
        }
        if (!handled)
        {
            Transform t = _steps[index].transform;
            HOTween.From(t, 1f, new TweenParms().Prop("position", new Vector3(0f, -700f, 0f), true).Ease(EaseType.EaseOutCirc)
                 .OnComplete(() =>
                 {
                     if (index < _steps.Length)
                     {
                         ProgressivePickStep s = _steps[index].GetComponent<ProgressivePickStep>();
                         if (s != null)
                         {
                             _onStepRevalFx.transform.position = s._realPosition.position;
                             _onStepRevalFx.Emit(70);
                         }
                     }
                 }));
        }
    }   
    
    /// <summary>
    /// Returns the view at the counter, then advances it. The counter advances even when it is out
    /// of range, in which case null is returned.
    /// </summary>
    Transform GetNextMultiplierView()
    {
        int index = _multiplierCounter;
        _multiplierCounter++;
        if (index < 0 || index >= _multiplierViews.Length)
        {
            return null;
        }
        return _multiplierViews[index];
    }
    
    /// <summary>
    /// The counter was already advanced by GetNextMultiplierView, so this changes the sprite of the
    /// next view still to be shown.
    /// </summary>
    public void SetCurrentMultiplierView(Sprite sprite)
    {
        if (_multiplierCounter < 0 || _multiplierCounter >= _multiplierViews.Length)
        {
            return;
        }
        _multiplierViews[_multiplierCounter].GetComponent<SpriteRenderer>().sprite = sprite;
    }
    
    /// <summary>
    /// Called after _lives has been decremented. Example: with three starting lives and two left,
    /// the index is 0; with none left it is 2. The view is switched on and grows from zero scale
    /// after 1.5 s.
    /// </summary>
    Transform RemoveOneLife()
    {
        int index = _livesInitial - Mathf.RoundToInt(_lives) - 1;
        if (index < 0 || index >= _livesViews.Length)
        {
            return null;
        }
        Transform t = _livesViews[index];
        t.gameObject.SetActive(true);

        HOTween.From(t, 0.5f, new TweenParms().Prop("localScale", new Vector3(0f, 0f, 0f)).Delay(1.5f));
        return t;
    }

    /// <summary>
    /// Shows each prize not yet given, grayed, on the next chest not yet clicked, both in slot
    /// order. Example: with prizes 1 and 3 not given and chests 0 and 2 not clicked, prize 1
    /// appears at slot 0 and prize 3 at slot 2. Dequeue throws if fewer chests are unclicked than
    /// prizes are ungiven.
    /// </summary>
    System.Collections.IEnumerator ShowAllPrizesCor(float delay)
    {
        yield return new WaitForSeconds(delay);
        // get all indexes which wasn't opened
        var unopenedChests = new Queue<int>();
        for (int i = 0; i < _chests.Count; i++)
        {
            if (!_chests[i]._clickedByUser)
            {
                unopenedChests.Enqueue(i);
            }
        }

        for (int i = 0; i < _chests.Count; i++)
        {
            var prize = _currentRoundPrizes[i];
            if (!prize._isGiven)
            {
                int unopenedChestIndex = unopenedChests.Dequeue();
                var chest = _chests[unopenedChestIndex];
                ShowHiddenPrize(prize, unopenedChestIndex, true);
                chest.Hide();
            }
        }
    }
    
    /// <summary>
    /// Places a new prize view at the slot's position, under the slot's parent. In tournament
    /// points mode the Coins sprite and any extra swap sprite become the big diamond at 0.65 scale.
    /// Grayed views skip all effects.
    /// </summary>
    void ShowHiddenPrize(PickChestPrize prize, int index, bool gray = false)
    {
        ProgressivePickPrize v = Instantiate(_prizePrefab);
        if (TournamentDataManager.instance.GuamStyleTournamentPoints())
        {
            foreach (ProgressivePickPrize.PrizeEntry entry in v._prizes)
            {
                if (entry._type == PrizeType.Coins)
                {
                    entry._prizeSprite.sprite = GameLoadingManager.instance._tournamentDiamondBig;
                    entry._prizeSprite.transform.localScale = new Vector3(0.65f, 0.65f, 1);
                }
                if (entry._extraTournamentSwap != null)
                {
                    entry._extraTournamentSwap.sprite = GameLoadingManager.instance._tournamentDiamondBig;
                    entry._extraTournamentSwap.transform.localScale = new Vector3(0.65f, 0.65f, 1);
                }
            }
        }
        v.transform.SetParent(_chestPositions[index].parent);
        v.transform.position = _chestPositions[index].position;
        v.Show(prize, gray);
        _prizeViews.Add(v);

        if (!gray)
        {            
            if (prize._type == PrizeType.Skull)
            {
                // A life view is used up each time a live Skull view is shown.
                Transform lifeView = RemoveOneLife();
                if (lifeView != null)
                {
                    v.AnimateSkull(lifeView.position);
                }
            }
            
            // A live Multiplier view moves toward the next multiplier view. That view then grows
            // in after 1.5 s and shows "x" followed by the multiplier.
            if (prize._type == PrizeType.Multiplier)
            {
                Transform multView = GetNextMultiplierView();
                if (multView != null)
                {
                    // The skull movement animation is reused to send the multiplier toward its
                    // view.
                    v.AnimateSkull(multView.position);
                    multView.gameObject.SetActive(true);
                    HOTween.From(multView, 0.5f, new TweenParms().Prop("localScale", new Vector3(0f, 0f, 0f)).Delay(1.5f));
                    TextBoxProxy mult = multView.GetComponentInChildren<TextBoxProxy>();
                    if (mult != null)
                    {
                        mult.text = "x" + prize._multiplier;
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Destroys every prize view shown so far and clears the list.
    /// </summary>
    void HideAllPrizes()
    {
        foreach (ProgressivePickPrize c in _prizeViews)
        {
            Destroy(c.gameObject);
        }
        _prizeViews.Clear();
    }
    
    /// <summary>
    /// Records that the jackpot played, so CheckCompletion uses the longer end delay.
    /// </summary>
    public void PlayJackpotAnimation(string text)
    {
        _playingJackpotAnimation = true;
        StartCoroutine(PlayJackpotAnimationCor(text));
    }

    /// <summary>
    /// Completion effects start at once. Without a jackpot label the coroutine ends there.
    /// Otherwise the label appears at zero scale, and after 2 s coins spew for 3 s outside
    /// tournament points mode. The label then grows to full size in 0.4 s, holds for 2 s and
    /// shrinks to zero in 0.3 s.
    /// </summary>
    IEnumerator PlayJackpotAnimationCor(string text)
    {
        if (_completeFx != null)
        {
            _completeFx.gameObject.SetActive(true);
            _completeFx.Play();
        }
        if (_completeFxGO != null)
        {
            _completeFxGO.SetActive(true);
        }
        if (_jackpotLabel == null)
        {
            yield break;
        }
        
        _jackpotLabel.gameObject.SetActive(true);
        if (_jackpotLabelTextProxy != null)
        {
            _jackpotLabelTextProxy.text = text;
        }
        _jackpotLabel.localScale = new Vector3(0f, 0f, 0f);
        yield return new WaitForSeconds(2f);
        
        // The fallback start object is created once under _t and kept in the field for later
        // calls.
        if (_jackpotCoinsStart == null)
        {
            GameObject start = new GameObject();
            _jackpotCoinsStart = start.transform;
            _jackpotCoinsStart.parent = _t;
            if (_jackpotPrizeTransform != null)
            {
                _jackpotCoinsStart.position = _jackpotPrizeTransform.position;
            }
            else
            {
                // Without a jackpot slot, the spew starts from this fixed world position.
                _jackpotCoinsStart.position = new Vector3(512f, 368f, -5f);
            }
        }
        
        if (_jackpotCoinsStart != null && !TournamentDataManager.instance.GuamStyleTournamentPoints())
        {
            SpewManager.instance.SpewCoinsLoop(3f, _jackpotCoinsStart, Vector3.zero, _totalCoinsCreditBalance, Vector3.zero, 0d, false);
        }
        
        Sequence seq = new Sequence();
        seq.Append(HOTween.To(_jackpotLabel, 0.4f, new TweenParms().Prop("localScale", new Vector3(1f, 1f, 1f)).Ease(EaseType.EaseOutBack)));
        seq.Play();
        yield return StartCoroutine(seq.WaitForCompletion());
        
        yield return new WaitForSeconds(2f);
        HOTween.To(_jackpotLabel, 0.3f, new TweenParms().Prop("localScale", new Vector3(0f, 0f, 0f)).Ease(EaseType.Linear));
    }
    
    /// <summary>
    /// The amount is a multiple of the last bet: 5 coins at a bet of 100 adds 500 credits.
    /// </summary>
    void AddCoins(double coins)
    {
        string guamType = TournamentDataManager.instance.GuamStyleTournamentPoints() ? "<sprite=0>" : string.Empty;
        _totalCoinsCreditBalance.AddCredits(SlotMachine.instance._model._lastBetAmount * coins, true, false, CreditBalanceModel.Giver.Normal, guamType, 0d, 0f, false);
    }
    
    /// <summary>
    /// Completes any earlier label tweens first. The label then shows at full scale, and the first
    /// tween keeps it there after 1 s. At 3 s it shrinks to zero width over 0.2 s and is hidden.
    /// </summary>
    public void ShowMiddleText(string text)
    {
        if (_levelText == null)
        {
            return;
        }
        if (_middleLabelTweener1 != null)
        {
            _middleLabelTweener1.Complete();
            _middleLabelTweener1 = null;
        }
        if (_middleLabelTweener2 != null)
        {
            _middleLabelTweener2.Complete();
            _middleLabelTweener2 = null;
        }
        _levelText.gameObject.SetActive(true);
        _levelTextProxy.text = text;
        _levelTextProxy.color = Color.white;
        _levelText.localScale = new Vector3(1f, 1f, 1f);
        _middleLabelTweener1 = HOTween.To(_levelText, 0.35f, new TweenParms().Prop("localScale", new Vector3(1f, 1f, 1f)).Ease(EaseType.EaseOutBack).Delay(1f));
        _middleLabelTweener2 = HOTween.To(_levelText, 0.2f, new TweenParms().Prop("localScale", new Vector3(0f, 1f, 1f)).Delay(3f).Ease(EaseType.Linear).OnComplete(() => {_levelText.gameObject.SetActive(false);}));
    }
    
    /// <summary>
    /// Each "#" becomes the one-based round number; _currentRound 1 shows as 2.
    /// </summary>
    void AnimateLevelUpLabel()
    {
        ShowMiddleText(_levelTextString.Replace("#", (_currentRound + 1).ToString()));
    }
    
    // Instructions
    //---------------------------------------------------------------------------
    void ShowInstructions()
    {
        // The first round starts at once when there is no prefab, when instantiation returns null,
        // or when the prefab's prize view count differs from _instructionsPrizes. Otherwise it
        // starts when the instructions close.
        if (_instructionsPrefab == null)
        {
            StartNewRound();
            return;
        }
        _instructions = Instantiate(_instructionsPrefab);
        if (_instructions == null)
        {
            StartNewRound();
            return;
        }
        if (_instructions._prizeViews.Length != _instructionsPrizes.Length)
        {
            Destroy(_instructions.gameObject);
            StartNewRound();
            return;
        }
        _instructions.transform.parent = transform;
        _instructions.OnClose += InstructionsOnClose;
        _instructions._title.text = _instructionsTitle;
        _instructions._description.text = _instructionsDescription;
        // Each prize view gets its name and description, its text meshes are resized to fit the
        // new text, and the icon's sprite style is copied.
        for (int n = 0; n < _instructions._prizeViews.Length; ++n)
        {
            _instructions._prizeViews[n]._name.text = _instructionsPrizes[n]._name;
            
            foreach (tk2dTextMesh tm in _instructions._prizeViews[n]._name._texts)
                tm.Resize();
                
            _instructions._prizeViews[n]._description.text = _instructionsPrizes[n]._description;
            foreach (tk2dTextMesh tm in _instructions._prizeViews[n]._description._texts)
                tm.Resize();
                
            Utils.CopyStyleSprite(_instructionsPrizes[n]._icon, _instructions._prizeViews[n]._icon);
        }
    }
    
    /// <summary>
    /// Closing the instructions starts the first round.
    /// </summary>
    void InstructionsOnClose(ProgressivePickInstructions instructions)
    {
        StartNewRound();
    }
    
    // Debug
    //---------------------------------------------------------------------------
    public void SetPicksNumber(int amount)
    {
        // Sets the first round's pick limit, creating a settings entry if there is none.
        if (_model._roundSettings.Count > 0)
        {
            _model._roundSettings[0]._picks = amount;
        }
        else
        {
            _model._roundSettings.Add(new RoundSettings());
            _model._roundSettings[0]._picks = amount;
        }
        // the model played its picks when the game woke: play them again with this number
        _model._allRoundsPrizes.Clear();
        _model._chestIndexesPicked.Clear();
        // The model's results are worked out again, which also updates the total winnings. The
        // current round's prizes are reloaded, but chests already on screen are left as they are.
        _model._totalWinnings = _model.CalculateResults();
        _currentRoundPrizes = _model._allRoundsPrizes[_currentRound];
    }
    
    public void SetHintText(string text)
    {
        // Does nothing without a hint label.
        if (_hintLabel == null)
        {
            return;
        }
        _hintLabel.text = text;
    }
    
    public void DebugButtonOnClick()
    {
        // Takes effect on the next pick in a round that has a good-pick target.
        _debugWinGame = true;
    }

    protected override bool Advance()
    {
        return base.Advance();
    }
}
