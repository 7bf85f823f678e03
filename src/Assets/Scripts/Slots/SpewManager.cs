/*
 * Flies pooled coin, star and tournament-symbol objects from a start point to a target, and
 * credits balances, experience or callbacks as each one lands. Awake fills three linked-list
 * pools. MoveCoin and SpewCoinsLoopCor take an object from a list's tail and put it back at the
 * head when its flight ends. The public Spew methods turn a requested amount into a count and
 * start coroutines that launch objects at intervals, split a total value among them, and settle
 * any remainder afterwards. The _spewing and _spewingStars counters gate Advance, jackpot mode and
 * disabling, while Update drives the coin accent loop from scheduled start and end times. The
 * class also runs the level-up prize sequence as a full-screen window.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Vectrosity;
using ZENLANIX.UI;
using Holoville.HOTween;
using Holoville.HOTween.Plugins;
using ZENLANIX.Logging;

public class SpewManager : MonoBehaviour, iWindow {
  #region Enums/subclasses

  /// <summary>
  /// Wraps a coin so the tween's completion handler can remove this exact wrapper from
  /// _animatedCoins by reference.
  /// </summary>
  private class AnimatedCoin
  {
    public TreasureCoin _coin;

    public AnimatedCoin(TreasureCoin tr)
    {
      _coin = tr;
    }
  }

  #endregion //Enums/subclasses


  #region Constants
  /// <summary>
  /// Seconds between launches in SpewCoinsLoopCor; over a 1.6 s run that is about 13 coins, if the
  /// pool holds enough.
  /// </summary>
  private const float COIN_LAUNCH_INTERVAL = .13f;
  public const float COIN_ANIMATION_TIME = 1f;
  //the coin sound played at the start of the coin spew should play approx.
  //this many seconds earlier so the spew begins with the loop
  private const float COIN_SOUND_OFFSET = 0f;
  #endregion //Constants


  #region UI Properties

  public GameObject _coinPrefab;

  /// <summary>
  /// Coin pool; its length is also the scale for coin counts, since the clamped 0 to 1 amount is
  /// multiplied by it.
  /// </summary>
  public TreasureCoin[] _coins;
  public GameObject[] _starsPrefab;
  /// <summary>
  /// Star pool, shuffled in Awake before queueing so the order in which stars are used varies.
  /// </summary>
  public TreasureCoin[] _stars;
  public GameObject _tournamentSymbolPrefab;
  /// <summary>
  /// Pool used by MoveCoin for TreasureCoin.Type.Tournament flights.
  /// </summary>
  public TreasureCoin[] _tournamentSymbols;

  public Transform _coinParent;

  public AnimationCurve _upRotateCurve;  //for the out and back motion
  public AnimationCurve _upRotateCurveEarly;  //for the out and back motion
  public AnimationCurve _upRotateCurveLate;  //for the out and back motion
  public AnimationCurve _debugRotateCurve;  //for the out and back motion

  /// <summary>
  /// Maps normalized flight time to progress along the straight start-to-end line in MoveCoin; the
  /// sideways arc is added separately.
  /// </summary>
  public AnimationCurve _prizeMoveCurve; //for the vertical movement

  /// <summary>
  /// Counts running SpewFakeCoinsCor coroutines; _spewingStars counts SpewFakeStarsCor ones.
  /// Advance returns early and jackpot mode waits while either is nonzero, and DisableGameObjectCor
  /// also waits on _spewingJackpot.
  /// </summary>
  public int _spewing;
  public int _spewingStars;
  public int _spewingJackpot;
  /// <summary>
  /// True between the start callback and the end of ActivateJackpotModeCor; while set, Advance
  /// records a click in _jackpotModeClicked.
  /// </summary>
  public bool _inJackpotMode;
  public bool _jackpotModeClicked;

  public CoinHitAnimation _coinHitFxPrefab;
  public CoinHitAnimation _coinHitFxPrefabTablet;

  /// <summary>
  /// Set by StopCoinsLoop to end SpewCoinsLoopCor on its next frame and to keep the start-sound
  /// finish callback from starting the loop; both spew coroutines reset it to false.
  /// </summary>
  private bool _stopCoinsLoop;
  private TreasureCoin _coinLoopLastCoin;
  private float _coinsLoopAnimationTimeElapsed;
  private float _coinsLoopAnimationTimeForceStop;
  /// <summary>
  /// Blocks the loop from starting after the start accent finishes; set when the last coin lands
  /// with no spew running, or by StopCoinLoopAudio, and cleared when a new spew sets up its sound.
  /// </summary>
  private bool _stopCoinsLoopAudio;
  private bool _stopCoinsStartAudio;
  private bool _startCoinsLoopAudio;

  /// <summary>
  /// Objects are taken from Last and returned with AddFirst, so a returned object is reused only
  /// after all the others. Because Awake fills with AddFirst, array element 0 ends at the tail and
  /// is taken first.
  /// </summary>
  private LinkedList<TreasureCoin> _coinQueue = new LinkedList<TreasureCoin>();
  private LinkedList<TreasureCoin> _starQueue = new LinkedList<TreasureCoin>();
  private LinkedList<TreasureCoin> _tournamentSymbolQueue = new LinkedList<TreasureCoin>();
  /// <summary>
  /// Set in Awake and OnEnable, so the most recently enabled manager is the one reached through
  /// instance.
  /// </summary>
  public static SpewManager instance;

  public ExpManager _xpView { get; private set; }
  public LevelUpAnimationBase _levelUpAnimation { get; private set; }
  
  // Coin Hit Animations //
  private AudioSource _coinsLoopAudioSource;
  /// <summary>
  /// Filled asynchronously by PlaySoundEffect callbacks; null means no loop source has been
  /// reported. Update and both coin coroutines test it before starting another loop.
  /// </summary>
  private AudioSource _coinsStartAudioSource;

  // Animation Playing?
  public bool _coinsLoopRunning { get; private set; }

  // Play End Sound?
  private bool _playedEndSound;

  // Speedup Flag
  public bool _speedUpPrize = false;

  // Tournament Points Flying
  private int _tournamentPointsFlying;

  // Stars Audio
  private AudioSource _starsAudioSource;

  // Stars currently spewed from a spin
  private bool _currentFromSpin;

  // Coin Hit FX
  public float _coinHitVolume { get; set; }
  /// <summary>
  /// Created only when credit balance animations are enabled; PlayCoinHitFxCor skips playing while
  /// it is null.
  /// </summary>
  private CoinHitAnimation _coinHitFx;

  private bool _shown;
  /// <summary>
  /// While set, MoveCoin skips its one-frame wait before crediting. StartDisabling and
  /// WantsToDisableCor set it; OnEnable, jackpot mode and DisableGameObjectCor clear it.
  /// </summary>
  private bool _wantsToDisable;

  //if we're spewing more than this many coins, make it look more frantic
  //but start to do it sooner if the user is out of credits
  public float _coinSpewTimeMinCoins = .1f;
  /// <summary>
  /// These are Lerp endpoints in SpewFakeCoinsCor, over numCoins divided by the pool size: 50 coins
  /// from a 100-coin pool give an interval of .065 s.
  /// </summary>
  public float _coinSpewTimeMaxCoins = .03f;
  /// <summary>
  /// MoveCoin flight time is distance / speed * .55 / speedMod, so 1200 units at speedMod 1 takes
  /// .55 s.
  /// </summary>
  public float _coinSpewMovementSpeed = 1200;
  public float _diceFaceSize = -8.5f;

  /// <summary>
  /// Coins currently tweening in SpewCoinsLoopCor (MoveCoin does not add here); when it empties,
  /// Update lets the loop audio run out.
  /// </summary>
  List<AnimatedCoin> _animatedCoins = new List<AnimatedCoin>();

  /// <summary>
  /// -1 means not scheduled. Update starts the loop when Time.time reaches the start, and in
  /// classic mode stops it once the end is reached.
  /// </summary>
  private float _startCoinLoopTime = -1;
  private float _endCoinLoopTime = -1;

  #endregion


  #region iWindow functions
  /// <summary>
  /// Invoked once and then cleared at the end of ActivateJackpotModeCor.
  /// </summary>
  private event Action _onClose;
  #endregion

  #region Monobehaviour
  /// <summary>
  /// Fills the pools, hides the coin visuals when coin animations are off, and places the credit
  /// hit effect under the top bar.
  /// </summary>
  private void Awake() {
    instance = this;
    _xpView = ExpManager.instance;

    _coinsLoopRunning = false;

    _coinHitVolume = 1f;

    foreach (TreasureCoin tr in _coins) {
      // AddFirst reverses the array order, so the first coin in _coins is launched first.
      _coinQueue.AddFirst(tr);
    }

    HelperMethods.Shuffle(_stars);

    foreach (TreasureCoin tr in _stars) {
      _starQueue.AddFirst(tr);
    }

    foreach (TreasureCoin tr in _tournamentSymbols) {
      _tournamentSymbolQueue.AddFirst(tr);
    }

    // With coin animations disabled, every child of every coin is deactivated once here; only the
    // coin roots stay active.
    if (GameSettings.instance._animationSettings._hasCoinAnimations == false) {
      foreach (TreasureCoin tc in _coins) {
        Transform parent = tc.transform;

        for (int i = 0; i < parent.childCount; i++) {
          Transform child = parent.GetChild(i);
          child.gameObject.SetActive(false);
        }
      }
    }


    if (GameSettings.instance._animationSettings._hasCreditBalanceAnimations == true) {
      // Picks the widescreen or tablet effect according to Brain._widescreen.
      CoinHitAnimation coinFXPrefab = Brain._widescreen ? _coinHitFxPrefab : _coinHitFxPrefabTablet;
      _coinHitFx = Instantiate(coinFXPrefab) as CoinHitAnimation;
      if (_coinHitFx != null) {
        // Parents the effect under the top bar's hit position and zeroes its local position, so it
        // plays exactly at that point.
        _coinHitFx._t.parent = LobbyTopBar.instance._coinHitFxPos;
        _coinHitFx._t.localPosition = Vector3.zero;
      }
    }
  }


  /// <summary>
  /// Re-registers the singleton and clears a pending disable, so MoveCoin waits its extra frame
  /// again.
  /// </summary>
  private void OnEnable() {
    instance = this;
    _wantsToDisable = false;
  }

  public void AddOnCloseCallback(Action cb)
  {
    _onClose += cb;
  }

  // Update is called once per frame
  void Update() {
    // Start Loop, when time reached //
    if (_startCoinLoopTime != -1f)
    {
      // Once the scheduled start time passes, the schedule is cleared and the accent loop is
      // started, but only if no loop source exists yet.
      if (Time.time >= _startCoinLoopTime)
      {
        _playedEndSound = false;
        _startCoinLoopTime = -1f;
        
        // Accent Loop Play //
        if (_coinsLoopAudioSource == null) {
          // The source only becomes known through this callback, which is why later null checks
          // stand in for whether the loop is playing.
          Action<AudioSource> loopStartCb = (AudioSource src) => {
            _coinsLoopAudioSource = src;
          };

          AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._coinAccentLoop, 0f, 1f, loopStartCb);
        }
      }
    }

    // End Event //
    if (GameSettings.instance._isClassic) {
      // Classic mode only. The end time is not reset after use, so once it has passed, any loop
      // source that exists is stopped and followed by the end accent on the next frame.
      if (_endCoinLoopTime != -1f) {
        if (Time.time >= _endCoinLoopTime) {
          if (_coinsLoopAudioSource != null) {
            _coinsLoopAudioSource.Stop();
            _coinsLoopAudioSource = null;

            if (AudioPlayer.instance._globalAudio._coinAccentEnd._audioClip != null)
            {
              AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._coinAccentEnd);
            }
          } 
        }
      }
    }

    // Animation List Empty //
    if (!GameSettings.instance._isClassic || GameSettings.instance._isLights)
    {
      // With no loop coins flying, looping is turned off so the current cycle is the last. The end
      // accent fires once near the clip's end, and the reference is dropped when the source stops.
      if (_animatedCoins.Count == 0)
      {
        if (_coinsLoopAudioSource != null)
        {
          // Finish Yet? //
          _coinsLoopAudioSource.loop = false;

          // The end accent starts when playback is within .07 s of the clip end, for example past
          // 1.93 s on a 2 s clip.
          if (_coinsLoopAudioSource.time > AudioPlayer.instance._globalAudio._coinAccentLoop._audioClip.length - 0.07f && !_playedEndSound)
          {
            if (AudioPlayer.instance._globalAudio._coinAccentEnd != null)
            {
              AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._coinAccentEnd);
            }

            _playedEndSound = true;
          }

          // Stopped? //
          if (!_coinsLoopAudioSource.isPlaying)
          {
            _startCoinLoopTime = -1f;

            _coinsLoopAudioSource = null;
          }
        }
      }
    }
  }

  /// <summary>
  /// Marks the manager as disabling, waits one frame, then runs Advance.
  /// </summary>
  private IEnumerator WantsToDisableCor() {
    _wantsToDisable = true;

    yield return 1;
    Advance();
  }

  /// <summary>
  /// Ignored while any coin or star spew is running. Otherwise it flags prize speed-up, records a
  /// jackpot click, and forwards the advance to the level-up animation if one exists.
  /// </summary>
  public void Advance() {
    if (_spewing > 0 || _spewingStars > 0) {
      return;
    }
    _speedUpPrize = true;
    if (_inJackpotMode) {
      _jackpotModeClicked = true;
    }
    if (_levelUpAnimation != null) {
      _levelUpAnimation.Advance();
    }
  }
  #endregion //Monobehaviour


  #region Logic functions

  public void HideImmediately() {
    Hide();
  }

  /// <summary>
  /// Hiding only advances; there is no separate hide animation here.
  /// </summary>
  public void Hide() {
    Advance();
  }

  /// <summary>
  /// The clamped amount is a fraction of the pool: 0.3 with a 40-coin pool gives 12 coins. The
  /// minimum is 5, and slow devices cap at 7. A null start falls back to _coinParent, and
  /// creditBalance must be non-null because its _coinTarget is read.
  /// </summary>
  public void SpewFakeCoins(double coinsToAddToBank, float amount, Transform startTransform, Vector3 startPosMod, CreditBalance creditBalance, float speedMod = 1, bool allCoinsAtOnce = false, Action onCoinSpewDone = null, CoinSpewType spewType = CoinSpewType.Normal, Action<double> onCoinHit= null, bool playSounds = true) {
    amount = Mathf.Clamp01(amount);
    int numCoinsToSpew = Mathf.RoundToInt(amount * _coins.Length);
    numCoinsToSpew = Mathf.Max(5, numCoinsToSpew);

    if(Brain._slowDevice)
    {
      numCoinsToSpew = Mathf.Min(7, numCoinsToSpew);
    }
    if(startTransform == null)
    {
      startTransform = _coinParent;
    }

    StartCoroutine(SpewFakeCoinsCor(numCoinsToSpew, startTransform, startPosMod, creditBalance._coinTarget, speedMod, allCoinsAtOnce, true, spewType, onCoinSpewDone, coinsToAddToBank, onCoinHit, creditBalance, playSounds));

  }

  /// <summary>
  /// Time-driven coin stream that carries no value per coin; credits are counted up by the balance
  /// over the rounded duration.
  /// </summary>
  private IEnumerator SpewCoinsLoopCor(float animationTime, Transform startTransform, Vector3 startPosMod, CreditBalance creditBalance, Vector3 customOffset = new Vector3(), double coinsToAddToView = 0, bool forceNonClassic = false) {
    _stopCoinsLoop = false;

    float soundLength = AudioPlayer.instance._globalAudio._coinAccentLoop._audioClip.length;
    float loops = 2f;
    // The duration becomes (smallest n >= 2 with n*length >= time, minus 1) times length. With a
    // .8 s clip and 2 s requested, n reaches 3 and the duration is 1.6 s; any request up to 2 clip
    // lengths gives exactly one clip length.
    while (loops * soundLength < animationTime) {
      loops++;
    }

    animationTime = soundLength * (loops - 1f);

    float endTime = Time.time + animationTime;
    float nextCoinLaunchTime = Time.time;

    if (coinsToAddToView > 0) {
      // Credits start counting one second later, spread over animationTime, independent of coin
      // arrivals.
      HelperMethods.CallAfterDelay(() => creditBalance.AddCredits(coinsToAddToView, immediately: false, playCoinSounds: false, giver: CreditBalanceModel.Giver.Normal, preText: string.Empty, betOverride: 0, timeOverride: animationTime, forceNonClassic: forceNonClassic), 1.0f);
    }

    Vector3 startPos = startTransform.position + startPosMod;
    Vector3 endPos = creditBalance._coinTarget.position;
    endPos.z = Mathf.Max(endPos.z, -1200f);

    // Middle control point sits 60% of the way to the end, shifted 120 along x, bending the curved
    // path. A zero customOffset means none was given.
    Vector3 offset = Vector3.Lerp(startPos, endPos, .6f) + new Vector3(120, 0, 0);
    
    if (customOffset != Vector3.zero) {
      offset = customOffset;
    }

    Vector3[] path = new Vector3[3] { startPos, offset, endPos };

    // Runs until endTime. A coin launches only when the interval has passed and the pool is not
    // empty, and the loop exits early on stop or when the start or balance is gone.
    while (nextCoinLaunchTime < endTime) {
      if (_stopCoinsLoop) {
        yield break;
      }

      if (startTransform == null || creditBalance == null) {
        yield break;
      }

      if (nextCoinLaunchTime <= Time.time && _coinQueue.Count > 0) {
        nextCoinLaunchTime = Time.time + COIN_LAUNCH_INTERVAL;

        TreasureCoin coin = _coinQueue.Last.Value;
        _coinQueue.RemoveLast();
        AnimatedCoin anim = new AnimatedCoin(coin);
        _animatedCoins.Add(anim);
        HelperMethods.ChangeLayer(coin.gameObject, LayerMask.NameToLayer("Treasure"));
        coin.gameObject.SetActive(true);
        coin._topT.position = startPos;

        if (_coinsLoopAudioSource == null) {
          // The first coin, with no loop playing and none scheduled, schedules the loop one second
          // ahead. If a source exists, looping is re-enabled because Update turns it off whenever
          // _animatedCoins empties.
          if (_animatedCoins.Count == 1 && _startCoinLoopTime == -1) {
            _startCoinLoopTime = Time.time + 1f;
          }
        } else {
          _coinsLoopAudioSource.loop = true;
        }

        // One-second curved tween; the wrapper travels in the tween params and the completion
        // handler unpacks it to hide the coin, drop it from the list and return it to the pool
        // head.
        HOTween.To(coin._topT, 1f, new TweenParms().Prop("position", new PlugVector3Path(path, PathType.Curved)).OnComplete((TweenEvent data) => {
          AnimatedCoin a = (data.parms as object[])[0] as AnimatedCoin;
          a._coin.gameObject.SetActive(false);
          _animatedCoins.Remove(a);
          _coinQueue.AddFirst(a._coin);
        }, anim));
      }

      yield return 1;
    }
  }

  /// <summary>
  /// Shortens the time by the classic coin sound length and starts the loop now if none exists. The
  /// end time only moves later, never earlier, and the immediate Update call lets the start take
  /// effect this frame.
  /// </summary>
  public void LoopCoinAudio(float animationTime)
  {
    animationTime -= AudioPlayer.CLASSIC_COIN_SOUND_LENGTH;

    if (_coinsLoopAudioSource == null)
    {
      _startCoinLoopTime = Time.time;
    }

    if (Time.time + animationTime > _endCoinLoopTime)
    {
      _endCoinLoopTime = Time.time + animationTime;
    }

    Update();
  }

  public void SpewCoinsLoop(float animationTime, Transform startTransform, Vector3 startPosMod, CreditBalance creditBalance, Vector3 customOffset = new Vector3(), double coinsToAddToView = 0, bool forceNonClassic = false) {
    StartCoroutine(SpewCoinsLoopCor(animationTime, startTransform, startPosMod, creditBalance, customOffset, coinsToAddToView, forceNonClassic));
  }

  /// <summary>
  /// Stops launches and sets the end time to now so classic Update stops the audio; coins already
  /// tweening still finish.
  /// </summary>
  public void StopCoinsLoop() {
    _stopCoinsLoop = true;
    _coinsLoopRunning = false;

    _endCoinLoopTime = Time.time;
  }

  /// <summary>
  /// Sets the end time to now for classic Update, and blocks a pending loop from starting after the
  /// start accent.
  /// </summary>
  public void StopCoinLoopAudio() {
    _stopCoinsLoopAudio = true;
    _endCoinLoopTime = Time.time;
  }

  public bool TournamentPointsFlying() {
    return _tournamentPointsFlying > 0;
  }

  /// <summary>
  /// Uses the same count formula as coins but with no slow-device cap. With neither a balance nor a
  /// callback, hits go to TournamentDataManager's AddPointsToView when that manager exists.
  /// </summary>
  public void SpewTournamentPoints(double points, float amount, Transform start, Transform end = null, Action<double> onHitCb = null, CreditBalance creditBalance = null, float delay = 0, bool oppositeCurve = false, string preText = "") {
    amount = Mathf.Clamp01(amount);
    int numCoinsToSpew = Mathf.RoundToInt(amount * _coins.Length);
    numCoinsToSpew = Mathf.Max(5, numCoinsToSpew);

    if(creditBalance == null && onHitCb == null && TournamentDataManager.instance != null)
    {
      onHitCb = TournamentDataManager.instance.AddPointsToView;
    }

    StartCoroutine(SpewTournamentPointsCor(TreasureCoin.Type.Tournament, points, numCoinsToSpew, start, end, onHitCb, creditBalance, delay, oppositeCurve, preText));
  }

  /// <summary>
  /// Waits for a free symbol and resolves the end from the tournament UI when none was given. The
  /// launches are spread over about .2 s (5 symbols are .04 s apart), and all the points ride on
  /// the first symbol.
  /// </summary>
  private IEnumerator SpewTournamentPointsCor(TreasureCoin.Type type, double points, float amount, Transform start, Transform end, Action<double> onHitCb, CreditBalance creditBalance = null, float delay = 0, bool oppositeCurve = false, String preText = "") {
    if (delay > 0f) 
    {
      yield return new WaitForSeconds(delay);
    }

    LinkedList<TreasureCoin> queue = _tournamentSymbolQueue;

    while (queue.Count <= 0) {
      yield return 1;
    }

    if (end == null && TournamentGameUiFCE.instance != null) {
      end = TournamentGameUiFCE.instance.GetPointsHitTransform();
    }

    if (end == null || start == null) {
      FC.Debug.LogError("NULL START OR END POSITION IN SPEWTOURNAMENTPOINTSCOR");
      yield break;
    }

    Vector3 endPosition = end.position;

    float starSpewTime = .2f / (float)amount;
    float onHitCbDelay = -.1f;
    for (int i = 0; i < amount; i++) {
      if (queue.Count > 0) {
        double starXp = 0;
        if (i == 0) {
          // Only index 0 carries value; the other symbols carry 0, so MoveCoin neither credits nor
          // calls back for them.
          starXp = points;
        }

        Vector3 startPosition = start.position;
        // The start is moved into the end's z plane so the symbol flies flat toward it.
        startPosition.z = endPosition.z;

        StartCoroutine(MoveCoin(startPosition, endPosition, false, .3f, null, 70, 250, type, hitCbDelay: onHitCbDelay, endTransform: end, credits: starXp, onCoinHit: onHitCb, creditBalance: creditBalance, oppositeCurve: oppositeCurve, preText: preText));
        yield return new WaitForSeconds(starSpewTime);

        // Stops launching when either transform was destroyed during the wait.
        if (end == null || start == null) {
          break;
        }
      }
    }
  }
  
  // zOffsetStart: z offset for specifically start position
  public void SpewFakeStars(float starAmount, Transform startT, Transform endT, Action onFirstHitCB, Action onLastHitCB, FlowControl flowControl, bool fromBonusXpMsg, double totalXp, bool noCurve, float minUp = 70, float maxUp = 250, bool fromSpin = false, float zOffsetStart = 0f, float zOffsetEnd = 0f) {
    // Rounds max(3, amount*8): an amount of 2 gives 16. Slow devices divide by 3 and clamp to 2 to
    // 7, so 16 becomes 5 and 4 becomes 2.
    int numStarsToSpew = Mathf.RoundToInt(Mathf.Max(3, starAmount * 8f));
    if(Brain._slowDevice)
    {
      numStarsToSpew /= 3;
      numStarsToSpew = Mathf.Min(7, Mathf.Max(2, numStarsToSpew));
    }
    StartCoroutine(SpewFakeStarsCor(numStarsToSpew, startT, endT, onFirstHitCB, onLastHitCB, flowControl, fromBonusXpMsg, totalXp, noCurve, minUp, maxUp, fromSpin, zOffsetStart, zOffsetEnd));
  }

  /// <summary>
  /// Splits totalXp across the stars. The first hit fires its callback plus the star audio, the
  /// last fires its callback plus the fade-out, and any xp not carried is added directly at the
  /// end.
  /// </summary>
  private IEnumerator SpewFakeStarsCor(int numStars, Transform startTransform, Transform endTransform, Action onFirstHitCallback, Action onLastHitCallback, FlowControl flowControl, bool fromBonusXpMsg, double totalXp, bool noCurve, float minUp, float maxUp, bool fromSpin, float zOffsetStart = 0f, float zOffsetEnd = 0f) {

    //if there are no stars, wait until one is back in the queue
    while (_starQueue.Count <= 0) {
      yield return 1;
    }

    Vector3 endPosition = endTransform.position;
    // Incremented only after a star is free, so a coroutine still waiting for the pool does not
    // block Advance.
    _spewingStars++;

    float starSpewTime = .2f / (float)numStars;
    Action onHitCb = onFirstHitCallback;
    // Multicast delegate; it is set to null after the first launched star, so the middle stars
    // carry no callback.
    onHitCb += OnStarsStart;

    _currentFromSpin = fromSpin;

    float onHitCbDelay = -.1f;

    // With one star, the first and last would be the same star and the last callback would replace
    // the first, so at least 2 are flown.
    if (numStars <= 1)
    {
      numStars = 2;
      FC.Debug.Log("ERROR!! ######### min stars is 2.");
    }

    double xpAdded = 0;

    // Example: 100 xp over 3 stars gives 33, 33, and a last star of 100 - 66 = 34. Math.Round
    // rounds halves to even, so 2.5 becomes 2.
    double averageXpPerStar = Math.Round(totalXp /(double)numStars);

    for (int i = 0; i < numStars; i++) {

      // When flow control is disabled, the index jumps to the last one, so one more star flies
      // carrying the remaining xp and the last callbacks; the first star still launches normally.
      if (flowControl != null && !flowControl._enabled) {
        if (i > 0) {
          i = numStars - 1;
        }
      }

      // A skipped index does not wait and keeps its callback for the next launch; if the last
      // index is skipped, its callbacks never fire and its xp goes through the direct add below.
      if (startTransform != null && _starQueue.Count > 0) {
        double starXp = averageXpPerStar;
        if (i == (numStars - 1)) {
          onHitCb = onLastHitCallback;
          onHitCb += OnStarsEnd;
          onHitCbDelay = .1f;
          starXp = totalXp - xpAdded;
        } else if (xpAdded + averageXpPerStar > totalXp) {
          starXp = totalXp - xpAdded;
        }

        Vector3 startPosition = startTransform.position;

        // Jitters the start around the bonus message, then maps it from the big-text camera's
        // world through screen space into the UI camera's world, so the star appears at the same
        // screen spot. Each z is set to the distance from the respective camera.
        if (fromBonusXpMsg) {
          startPosition += startTransform.up * UnityEngine.Random.Range(200f, 400f);
          startPosition += startTransform.right * UnityEngine.Random.Range(-800f, 1000f);
          startPosition += startTransform.forward * zOffsetStart;
          startPosition.z = Mathf.Abs(BigWinText.instance._bigTextCamera.transform.position.z - startPosition.z);
          startPosition = BigWinText.instance._bigTextCamera.WorldToScreenPoint(startPosition);
          startPosition.z = Mathf.Abs(BigWinText.instance._bigTextCamera.transform.position.z - startPosition.z);
          startPosition = UiManager.instance._cameraUi.ScreenToWorldPoint(startPosition);
        }

        xpAdded += starXp;
        StartCoroutine(MoveCoin(startPosition, endPosition + endTransform.forward * zOffsetEnd, false, .3f, null, minUp, maxUp, TreasureCoin.Type.Star, hitCbDelay: onHitCbDelay, onHitCallback: onHitCb, endTransform: endTransform, credits: starXp, noCurve: noCurve));
        yield return new WaitForSeconds(starSpewTime);

        onHitCb = null;
      }
    }

    // Adds the xp of stars that were skipped straight to the view.
    if (xpAdded < totalXp)
    {
      double toAdd = totalXp - xpAdded;
      _xpView.AddExperienceToView(toAdd);
    }

    _spewingStars--;
  }

  /// <summary>
  /// Silent for spin-triggered stars. Outside the lobby, the sound plays only if the current slot
  /// theme allows the experience sound, and only one star source is kept at a time.
  /// </summary>
  private void OnStarsStart()
  {
    if (_currentFromSpin)
    {
      return;
    }

    SlotMachine reference = SlotMachine.instance;

    if (_starsAudioSource == null)
    {
      bool canPlayAudio = true;

      if (UiManager.instance.GetCurrentGameState() != GameState.Lobby)
      {
        canPlayAudio = reference != null && reference._themeConfig != null && reference._themeConfig._playExperienceSound;
      }

      if (canPlayAudio)
      {
        AudioPlayer.instance.PlayRandomSoundEffect(AudioPlayer.instance._globalAudio._starAccent, 0f, sourceCb: delegate(AudioSource audioSource)
        {
          _starsAudioSource = audioSource;
        });
      }
    }
  }

  /// <summary>
  /// Fades the star source to zero over .2 s and forgets it.
  /// </summary>
  private void OnStarsEnd()
  {
    if (_starsAudioSource != null)
    {
      AudioPlayer.instance.FadeAudioSource(_starsAudioSource, 0.2f, 0f, 0f, false);
      _starsAudioSource = null;
    }
  }


  /// <summary>
  /// Launches value-carrying coins with their sound. All-at-once plays only the end accent.
  /// Otherwise the first concurrent spew plays the start accent and then the loop, or the loop
  /// right away when there is no start clip.
  /// </summary>
  private IEnumerator SpewFakeCoinsCor(int numCoins, Transform startTransform, Vector3 startPosMod, Transform endTransform, float speedMod, bool allCoinsAtOnce, bool closeLidWhenDone, CoinSpewType spewType, Action onCoinSpewDone, double totalCoinsToAddToBank, Action<double> onCoinHit = null, CreditBalance creditBalance = null, bool playSounds = true) {
    Vector3 endPosition = endTransform.position;
    endPosition.z = Mathf.Max(endPosition.z, -1200f);

    _coinHitVolume = 1f;

    _stopCoinsLoop = false;

    float coinSpewTime;
    if (allCoinsAtOnce)
    {
      // WaitForSeconds still resumes no sooner than the next frame, so coins go out about one per
      // frame.
      coinSpewTime = .001f;
      if(playSounds)
      {
        AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._coinAccentEnd, 0f, 1f);
      }
    }
    else
    {
      // With 20 of 40 coins, the interval is halfway between the two settings: .065 s with the
      // defaults.
      coinSpewTime = Mathf.Lerp(_coinSpewTimeMinCoins, _coinSpewTimeMaxCoins, numCoins / (float)_coins.Length);
      if(playSounds)
      {
        if(_spewing == 0)
        {
          Action<AudioSource> loopStartCb = (AudioSource src) => {
            _coinsLoopAudioSource = src;
          };
          Action<AudioSource> finishCb = (AudioSource src) => {
            // Starts the loop only if no stop was requested and no loop exists by the time the
            // start accent ends.
            if (!_stopCoinsLoop && !_stopCoinsLoopAudio && _coinsLoopAudioSource == null)
            {
              AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._coinAccentLoop, 0f, 1f, loopStartCb);
            }
          };

          _stopCoinsLoopAudio = false;

          // Coin Start Sound //
          if (AudioPlayer.instance._globalAudio._coinAccentStart._audioClip != null)
          {
            AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._coinAccentStart, 0, _coinHitVolume, null, finishCb);   
          }
            
          // No Start, Play Loop Instead //
          else if (finishCb != null)
          {
            finishCb(null);
          }
        }
      }
    }
    // Incremented after the sound setup, so the _spewing == 0 test above means no other spew was
    // running.
    _spewing++;

    // Floored share: 1000 over 7 coins gives 142 each, 994 in total, and the remaining 6 are
    // credited after the loop.
    double averageCoinValue = Math.Floor(totalCoinsToAddToBank / (double)numCoins);
    double coinsAdded = 0;

    // Checks _spewing when the last coin lands; if another spew still runs, the loop keeps playing
    // and no end accent sounds.
    Action<double> lastCoinHitCb = (amt) => {
      if (_spewing == 0) {
        if (playSounds && AudioPlayer.instance._globalAudio._coinAccentEnd._audioClip != null) {
          AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._coinAccentEnd, volume: _coinHitVolume);
        }
        _stopCoinsLoopAudio = true;
      }

      if (onCoinHit != null) {
        onCoinHit(amt);
      }
    };

    for (int i = 0; i < numCoins; i++) {
      // With no free coin this index is skipped without waiting; its value is not counted, so it
      // ends up in the remainder.
      if (_coinQueue.Count == 0) {
        continue;
      }

      if (startTransform == null) {
        //break from the for loop instead of returning, otherwise we won't do the last round of added credits
        break;
      }

      Vector3 startPosition = startTransform.position + startPosMod;

      double coinsToAdd = averageCoinValue;

      if (coinsToAdd + coinsAdded > totalCoinsToAddToBank) {
        coinsToAdd = totalCoinsToAddToBank - coinsAdded;
      }

      coinsAdded += coinsToAdd;

      // Only the final index gets the end-sound callback; the others call onCoinHit directly.
      Action<double> hitCb = (i == (numCoins - 1) ? lastCoinHitCb : onCoinHit);

      // The spew types differ only in the arc range, which MoveCoin applies perpendicular to the
      // path: negative values bend to the opposite side.
      if (spewType == CoinSpewType.Normal)
      {
        StartCoroutine(MoveCoin(startPosition, endPosition, false, speedMod, _upRotateCurveEarly, 200, 10, hitCbDelay: 0, endTransform: null, credits: coinsToAdd, onCoinHit: hitCb, creditBalance: creditBalance));
      }
      else if (spewType == CoinSpewType.NormalReversed)
      {
        StartCoroutine(MoveCoin(startPosition, endPosition, false, speedMod, _upRotateCurveEarly, -200, -10, hitCbDelay: 0, endTransform: null, credits: coinsToAdd, onCoinHit: hitCb, creditBalance: creditBalance));
      }
      else
      {
        StartCoroutine(MoveCoin(startPosition, endPosition, false, speedMod, _upRotateCurveEarly, 50, 150, hitCbDelay: 0, endTransform: null, credits: coinsToAdd, onCoinHit: hitCb, creditBalance: creditBalance));
      }

      if (!allCoinsAtOnce) {
        // Plays the balance hit effect a fixed .2 s after each launch, not when the coin lands.
        StartCoroutine(PlayCoinHitFxCor(0.2f, endPosition, 5));
      }

      yield return new WaitForSeconds(coinSpewTime);
    }
    _spewing--;
    // Credits the remainder to the given balance, or to the total-credits balance, then runs
    // lastCoinHitCb with it; a break on a lost start also ends up here.
    double coinsDiff = totalCoinsToAddToBank - coinsAdded;
    if (coinsDiff > 0) {
      CreditBalance targetCreditBalance = creditBalance ?? CreditBalance.instanceTotalCredits;
      targetCreditBalance.AddCredits(coinsDiff);
      lastCoinHitCb(coinsDiff);
    }
    

    // Runs as soon as launching ends, before the last coins land.
    if (onCoinSpewDone != null) {
      onCoinSpewDone();
    }
  }

  /// <summary>
  /// Waits, then plays the hit effect if it exists, and the hit sound only when playAudio is set.
  /// </summary>
  private IEnumerator PlayCoinHitFxCor(float delay, Vector3 endPosition, int amount, bool playAudio = false) {
    yield return new WaitForSeconds(delay);
    if (_coinHitFx != null) {
      _coinHitFx.Play();
    }

    if (playAudio) {
      AudioPlayer.instance.PlayRandomSoundEffect(AudioPlayer.instance._globalAudio._coinHit, 0.2f);
    }
  }

  private IEnumerator RunCallbackWithDelay(float delay, Action cb) {
    yield return new WaitForSeconds(delay);
    cb();
  }

  /// <summary>
  /// Precondition: the pool for the chosen type must be non-empty, because the last node is read
  /// without a check. Every caller tests Count first.
  /// </summary>
  private IEnumerator MoveCoin(Vector3 startPos, Vector3 endPos, bool inJackpot = false, float speedMod = 1, AnimationCurve upRotateCurve = null, float minUp = -100, float maxUp = 100, TreasureCoin.Type type = TreasureCoin.Type.Coin, Action onHitCallback = null, float hitCbDelay = 0, Transform endTransform = null, double credits = 0, Action<double> onCoinHit = null, CreditBalance creditBalance = null, bool noCurve = false, bool oppositeCurve = false, string preText = "") {
    LinkedList<TreasureCoin> queue;
    if (type == TreasureCoin.Type.Star) {
      queue = _starQueue;
    } else if (type == TreasureCoin.Type.Tournament) {
      queue = _tournamentSymbolQueue;
    } else {
      queue = _coinQueue;
    }

    TreasureCoin coin = queue.Last.Value;
    queue.RemoveLast();

    coin._topT.position = startPos;
    // Turns the middle transform to face the target.
    coin._middleT.LookAt(endPos);
    coin.StartMoving(inJackpot);
    HelperMethods.ChangeLayer(coin.gameObject, LayerMask.NameToLayer("Treasure"));

    // Jitters the flight start by up to 5 units; the coin is first drawn at the unjittered point.
    Vector2 rndStart = UnityEngine.Random.insideUnitCircle * 5f;
    startPos.x += rndStart.x;
    startPos.y += rndStart.y;

    // At 1200 units the flight takes .55 s at speedMod 1 and about 1.83 s at speedMod .3.
    float totalTime = Vector3.Distance(startPos, endPos) / _coinSpewMovementSpeed * .55f / speedMod;
    float time = 0;
    float t = 0;

    // The hit callback runs on its own timer at flight time plus hitCbDelay, not on arrival: -.1
    // fires just before and .1 just after.
    if (onHitCallback != null) {
      StartCoroutine(RunCallbackWithDelay(totalTime + hitCbDelay, onHitCallback));
    }

    Vector3 diff = (endPos - startPos).normalized;

    // Arc vector perpendicular to the travel direction in the XY plane, scaled by a random value
    // in the range; oppositeCurve flips the side, and zeroing z keeps the arc flat.
    Vector3 upVec = Vector3.Cross(diff, oppositeCurve ? Vector3.back : Vector3.forward) * UnityEngine.Random.Range(minUp, maxUp);
    upVec.z = 0;

    if (upRotateCurve == null) {
      upRotateCurve = _upRotateCurve;
    }

    if (type == TreasureCoin.Type.Tournament) {
      _tournamentPointsFlying++;
    }

    // t is computed before time advances, so the first frame draws at the start; the loop ends
    // after a frame drawn at t >= 1. Deltatime keeps the duration frame-rate independent.
    while (t < 1) {
      t = time / totalTime;

      // Follows a moving target: non-stars keep the start's z, and stars aim 150 units toward
      // negative z from the target.
      if (endTransform != null) {
        endPos = endTransform.position;
        if (type != TreasureCoin.Type.Star)
        {
          endPos.z = startPos.z;
        }
        else
        {
          endPos.z -= 150;
        }
      }
      Vector3 upMovement = noCurve ? Vector3.zero : Vector3.Lerp(Vector3.zero, upVec, upRotateCurve.Evaluate(t));
      coin._topT.position = Vector3.Lerp(startPos, endPos, _prizeMoveCurve.Evaluate(t)) + upMovement;
      
      yield return 1;
      time += Time.deltaTime;
    }

    // The coin is back in the pool before any crediting happens.
    coin.Hide();
    queue.AddFirst(coin);

    if (!_wantsToDisable) {
      // A float yield waits exactly one frame in Unity, not hitCbDelay seconds; the wait is
      // skipped while disabling.
      yield return hitCbDelay;
    }

    // Routing: stars add experience; coins credit the given balance or the total-credits balance;
    // tournament points credit only a given balance. Zero value credits nothing.
    if (credits > 0) {
      if (type == TreasureCoin.Type.Star) {
        _xpView.AddExperienceToView(credits);
      } else if (type == TreasureCoin.Type.Coin) {
        if (creditBalance == null) {
          CreditBalance.instanceTotalCredits.AddCredits(credits);
        } else {
          creditBalance.AddCredits(credits, immediately: true, playCoinSounds: false, giver: CreditBalanceModel.Giver.Normal, preText: preText);
        }
      } else
      {
        if (creditBalance != null)
        {
          creditBalance.AddCredits(credits, immediately: true, playCoinSounds: false, giver: CreditBalanceModel.Giver.Normal, preText: preText);
        }
      }
    }

    if (onCoinHit != null) {
      if (credits > 0) {
        onCoinHit(credits);
      }
    }

    if (type == TreasureCoin.Type.Tournament) {
      _tournamentPointsFlying--;
    }
  }
  #endregion //Logic functions

  #region iWindow functions
  /// <summary>
  /// True only while the jackpot sequence runs.
  /// </summary>
  public bool Shown() {
    return _shown;
  }

  public void ActivateJackpotMode(Action onJackpotPrizeGiven, Action onJackpotStart, Action onCongratsScreenShow) {
    StartCoroutine(ActivateJackpotModeCor(onJackpotPrizeGiven, onJackpotStart, onCongratsScreenShow));
  }

  /// <summary>
  /// Registers as a full-screen window, waits for coin and star spews to end, then shows the
  /// level-up prize animation or gives the prizes directly. Afterwards it resets the xp bar, hides
  /// the window and fires onClose once.
  /// </summary>
  private IEnumerator ActivateJackpotModeCor(Action onJackpotPrizeGiven, Action onJackpotStart, Action onCongratsScreenShow) {
    FullScreenWindow.WindowIsShowing(this, false);
    _wantsToDisable = false;
    _shown = true;
    while (_spewing > 0 || _spewingStars > 0) {
      yield return 1;
    }

    if (onJackpotStart != null) {
      onJackpotStart();
    }

    _inJackpotMode = true;
    _jackpotModeClicked = false;


    LevelUpModel model = Brain.instance._levelUpModel;

    // Prizes are generated before the animation and given only after it has shown its result.
    model.GeneratePrizes();

    if (!GameSettings.instance._noPrizesOnLevelUp) {
      _levelUpAnimation = CreateLevelUpAnimation();

      if (_levelUpAnimation == null) {
        yield break;
      }

      //wait a frame so the animation is all the way loaded and any animation that's
      //going to be played by watching the child has time to go.  If we don't wait, it
      //starts down below, before the animation has had time to get going
      yield return 1;
      _levelUpAnimation.StartAnimation();

      // Advance can push the animation forward through _levelUpAnimation.Advance while this waits.
      yield return StartCoroutine(_levelUpAnimation.WaitForShowingResult());

      model.GivePrizes();

      _wantsToDisable = false;
      _levelUpAnimation.FinalizeAnim();
      Destroy(_levelUpAnimation.gameObject);
      // Clearing the reference stops Advance from forwarding to the destroyed animation.
      _levelUpAnimation = null;
    } else {
      model.GivePrizes();
    }

    if (onJackpotPrizeGiven != null) {
      onJackpotPrizeGiven();
    }

    _xpView.ResetBar(false);

    FullScreenWindow.WindowIsHiding(this);
    FullScreenWindow.WindowIsHidden(this);
    _shown = false;

    _inJackpotMode = false;

    if (_onClose != null) {
      _onClose();
      // Cleared after invoking so the callbacks registered for this sequence run only once.
      _onClose = null;
    }
  }

  /// <summary>
  /// Loads the prefab named by the footprint's level-up path; it logs and returns null if the
  /// prefab or its LevelUpAnimationBase component is missing.
  /// </summary>
  private LevelUpAnimationBase CreateLevelUpAnimation() {
    string path = GameSettings.instance._footprint.levelUp;


    UnityEngine.Object prefab = Resources.Load(path);

    if (prefab == null) {
      FC.Debug.LogError("Level up animation not found");
      return null;
    }

    GameObject go = Instantiate(prefab) as GameObject;
    LevelUpAnimationBase result = go.GetComponent<LevelUpAnimationBase>();

    if (result == null) {
      FC.Debug.LogError("Level up animation failed to load");
      return null;
    }

    return result;
  }

  /// <summary>
  /// Fades the black overlay in or out at full alpha over .8 s.
  /// </summary>
  public virtual void SetBlackStatus(bool status) {
    if (status) {
      UiManager.instance.SetBlackStatus(true, animated: true, alpha: 1, delay: 0f, duration: 0.8f);
    } else {
      UiManager.instance.SetBlackStatus(false, animated: true, alpha: 1, delay: 0f, duration: 0.8f);
    }
  }

  public bool StillShowTopBar() {
    return false;
  }

  public bool CanCloseFromBlackClick() {
    return true;
  }

  /// <summary>
  /// Makes MoveCoin skip its one-frame wait before crediting.
  /// </summary>
  public void StartDisabling() {
    _wantsToDisable = true;
  }

  public void DisableGameObject() {
    StartCoroutine(DisableGameObjectCor());
  }

  /// <summary>
  /// Clears the disabling flag only after every coin, star and jackpot spew counter has reached
  /// zero.
  /// </summary>
  private IEnumerator DisableGameObjectCor() {
    //Make sure the coins are fully cleared.  For some reason this is happening after it gets disabled
    while (_spewing > 0 || _spewingStars > 0 || _spewingJackpot > 0) {
      yield return 1;
    }

    _wantsToDisable = false;
  }

  public bool IsBlackEnabled() {
    return true;
  }

  public void LostFocus() {
  }

  public void GainedFocus() {
  }
  #endregion
}
