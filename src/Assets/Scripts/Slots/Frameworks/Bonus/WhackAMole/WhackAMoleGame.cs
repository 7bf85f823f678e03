/*
 * Runs the whack-a-mole bonus round. On the first Update it instantiates the setup prefab to get
 * the ball and target prefabs, builds a target for each WhackAMoleTargetConfig child, loads
 * payouts, draws the hit quota and starts the countdown. Only the countdown's completion sets
 * _isGameStarted; after that, targets pop up at jittered intervals. A click fires a ball, and
 * BallOnArrive scores a hit only if the target is still visible. Each hit pays the growth of a
 * cumulative multiplier. Reaching the quota hides the hittable targets and starts EndGame.
 */
using DG.Tweening;
using Holoville.HOTween;
using UnityEngine;
using System;
using System.Globalization;
using ZENLANIX.Utils;

using System.Collections.Generic;

/// <summary>
/// Whack-a-mole (Gold digger with targets and balls) game.
/// Scene should contain object with script WhackAMoleSetup 
/// </summary>
public class WhackAMoleGame : MiniGameBase
{
    public static WhackAMoleGame instance;

    float _minShowTimeNoHit = 2.8f;
    float _maxShowTimeNoHit = 6.9f;
    float _minShowTimeHit = 8.5f;
    float _maxShowTimeHit = 11.5f;
    public float _ballAnimationTime;
    public Transform _ballStart;
    public TextAsset _configWeights;
    public TextAsset _configPayout;
    /// <summary>
    /// Number of shown targets after which _chanceToHit replaces _earlyChanceToHit when deciding
    /// whether a newly shown target may count.
    /// </summary>
    public int _numTargetsMustSee;
    public GameObject _testGameSetup;
    public float _chanceToHit;
    public float _earlyChanceToHit;
    public GameObject _hitParticlesPrefab;
    public CountdownAnimator _countdown;
    public Transform _backgroundRoot;

    private GameObject _ballPrefab;
    private GameObject _targetPrefab;
    private GameObject _gameSetupPrefab;

    float _timeBetweenTargetShow = 0.7f;
    bool _isGameIntitialized;
    bool _isGameStarted;
    List<WhackAMoleTarget> _targets = new List<WhackAMoleTarget>();
    WhackAMoleTargetConfig[] _targetsConfigs;
    Dictionary<int, float> _payoutTable = new Dictionary<int, float>();
    int _numTargetsSeen;

    int _targetsHit;
    int _coinsPayed;

    //just to keep the structure of config files
    struct ShowTargetQueueEntry
    {
        public int _index;
        public WhackAMoleTarget _target;
        public ShowTargetQueueEntry(int index, WhackAMoleTarget tg)
        {
            _index = index;
            _target = tg;
        }
    }

    float _timeBetweenTargetShowElapsed;
    /// <summary>
    /// Hit quota for the round, drawn once from the weights file; reaching it ends the game.
    /// </summary>
    int _numTargetsToHit;
    URandom.ShuffleBagCollection<int> _targetsShuffleBag;

    public void SetGameSetup(GameObject setup)
    {
        _gameSetupPrefab = setup;
    }

    protected override void Awake()
    {
        if (!Application.isPlaying)
        {
            return;
        }

        instance = this;
        base.Awake();
    }

    protected override void Start()
    {
        if (!Application.isPlaying)
        {
            return;
        }

        if (_testGameSetup != null)
        {
            _gameSetupPrefab = _testGameSetup;
        }

        base.Start();
    }

    private void Update()
    {
        // Setup runs on the first Update rather than in Awake or Start, so that a setup passed
        // through SetGameSetup, or the test setup assigned in Start, is already in place.
        if (!_isGameIntitialized)
        {
            _isGameIntitialized = true;

            if (_gameSetupPrefab != null)
            {
                GameObject setupInstance = Instantiate(_gameSetupPrefab);
                setupInstance.transform.parent = _backgroundRoot;
                setupInstance.transform.localPosition = Vector3.zero;
                WhackAMoleSetup setup = setupInstance.GetComponent<WhackAMoleSetup>();
                _ballPrefab = setup._ballPrefab;
                _targetPrefab = setup._targetPrefab;
            }
            else
            {
                FC.Debug.LogError("Setup for Whack-A-Mole game not set");
            }

            // Falls back to a CountdownAnimator on this object. Without any countdown, nothing
            // sets _isGameStarted and no targets ever appear.
            if (_countdown == null)
            {
                _countdown = GetComponent<CountdownAnimator>();
            }

            if (_countdown != null)
            {
                _countdown.OnCountdownComplete += OnCountdownComplete;
            }

            // CreateTargets needs the _targetPrefab taken from the setup above, so this order
            // matters.
            CreateTargets();
            ReadPayoutTable();

            _numTargetsToHit = ReadNumberCanBeHit();

            if (_countdown != null)
            {
                _countdown.Animate();
            }
        }

        if (_isGameStarted && !_endingGame)
        {
            _timeBetweenTargetShowElapsed += Time.deltaTime;

            if (_timeBetweenTargetShowElapsed >= _timeBetweenTargetShow)
            {
                if (ShowNextTarget())
                {
                    // The reset offsets the next wait by up to 0.3 seconds either way; with the
                    // 0.7 threshold, the next pop comes 0.4 to 1.0 seconds later.
                    _timeBetweenTargetShowElapsed = UnityEngine.Random.Range(-0.3f, 0.3f);
                }
            }
        }

        // Once the quota is met, targets still marked hittable stop counting. One with a ball in
        // flight is hidden with no delay; the rest hide after a random 0.5 to 2 seconds.
        if (_targetsHit >= _numTargetsToHit)
        {
            for (int i = 0; i < _targets.Count; i++)
            {
                if (_targets[i]._canBeHit)
                {
                    _targets[i]._canBeHit = false;

                    if (_targets[i]._ball != null)
                    {
                        _targets[i].Hide(0f, false);
                    }
                    else
                    {
                        _targets[i].Hide(UnityEngine.Random.Range(0.5f, 2f), false);
                    }
                }
            }

            StartCoroutine(EndGame(2.5f, true));
        }
    }

    void FixedUpdate()
    {
    }

    protected override void AfterShow()
    {

    }

    void CreateTargets()
    {
        if (_targetPrefab == null)
        {
            FC.Debug.LogError("Target prefab is null");
            return;
        }

        // Each config child marks one spot. The target copies that spot's parent, position,
        // rotation and scale, and the game hooks the target's click and hide events.
        _targetsConfigs = GetComponentsInChildren<WhackAMoleTargetConfig>();

        for (int i = 0; i < _targetsConfigs.Length; i++)
        {
            WhackAMoleTargetConfig conf = _targetsConfigs[i];
            GameObject targetInstance = Instantiate(_targetPrefab);
            if (targetInstance != null)
            {
                WhackAMoleTarget target = targetInstance.GetComponent<WhackAMoleTarget>();
                if (target != null)
                {
                    target.transform.parent = conf.transform.parent;
                    target.transform.position = conf.transform.position;
                    target.transform.rotation = conf.transform.rotation;
                    target.transform.localScale = conf.transform.localScale;
                    target.InitWithConfig(conf);
                    target.OnClick += TargetOnClick;
                    target.OnHide += TargetOnHide;
                    _targets.Add(target);
                }
            }
        }

        // The bag holds each target index once and draws with the random source from
        // Brain.instance.
        _targetsShuffleBag = new URandom.ShuffleBagCollection<int>(Brain.instance._secureRnd._rand);
        for (int i = 0; i < _targets.Count; i++)
        {
            _targetsShuffleBag.Add(i);
        }
    }

    bool ShowNextTarget()
    {
        // Makes at most one draw per target and shows the first drawn target that is hidden and
        // has no ball headed for it; if every draw fails, nothing is shown. It returns true in
        // every case, so the caller always resets its timer.
        for (int i = 0; i < _targets.Count; i++)
        {
            var index = _targetsShuffleBag.Next();
            WhackAMoleTarget tg = _targets[index];
            if (!tg.isVisible && (tg._ball == null))
            {
                _numTargetsSeen++;

                float chanceToHit = UnityEngine.Random.Range(0f, 1f);
                // _numTargetsSeen is incremented first, so with _numTargetsMustSee at 5 the first
                // four shown targets use _earlyChanceToHit and the fifth onward use _chanceToHit.
                if (_numTargetsSeen >= _numTargetsMustSee)
                {
                    tg._canBeHit = chanceToHit <= _chanceToHit ? true : false;
                }
                else
                {
                    tg._canBeHit = chanceToHit <= _earlyChanceToHit ? true : false;
                }

                tg.Show(TargetShowTime(tg._canBeHit));
                break;
            }
        }

        return true;
    }

    bool TargetCanBeHit(int index)
    {
        if (_endingGame)
        {
            return false;
        }

        return true;
    }

    float TargetShowTime(bool canBeHit)
    {
        float showTime = canBeHit ?
            UnityEngine.Random.Range(_minShowTimeNoHit, _maxShowTimeNoHit) :
            UnityEngine.Random.Range(_minShowTimeHit, _maxShowTimeHit);

        return showTime;
    }

    void OnCountdownComplete(CountdownAnimator sender)
    {
        _isGameStarted = true;
    }

    void TargetOnClick(WhackAMoleTarget target)
    {
        // Ignores clicks on targets that are already hit or already have a ball in flight.
        if (target.IsHit() || target._ball != null)
        {
            return;
        }

        if (_ballPrefab == null)
        {
            FC.Debug.LogError("Ball prefab is null");
            return;
        }

        GameObject ballInstance = Instantiate(_ballPrefab);
        if (ballInstance != null)
        {
            // The ball is placed under _ballStart's parent at the same local position, so it
            // starts where that marker sits.
            ballInstance.transform.parent = _ballStart.transform.parent;
            ballInstance.transform.localPosition = _ballStart.transform.localPosition;
            WhackAMoleBall ball = ballInstance.GetComponent<WhackAMoleBall>();
            if (ball != null)
            {
                ball.OnArrive += BallOnArrive;
                ball.Animate(target, _ballAnimationTime);
            }
        }

        // Near the quota a click can be made not to count. With _numTargetsToHit at 5, once 3 hits
        // are scored, a target clicked before _numTargetsSeen reaches _numTargetsMustSee stops
        // being hittable.
        if (_targetsHit >= _numTargetsToHit - 2 && _numTargetsSeen < _numTargetsMustSee)
        {
            target._canBeHit = false;
        }

        // An unhittable target starts hiding after 20% to 70% of the ball's flight time, before
        // the ball lands.
        if (!target._canBeHit)
        {
            target.Hide(UnityEngine.Random.Range(_ballAnimationTime * 0.2f, _ballAnimationTime * 0.7f), false);
        }
    }

    void TargetOnHide(WhackAMoleTarget target)
    {

    }

    void BallOnArrive(WhackAMoleBall ball)
    {
        if (ball.target.isVisible)
        {
            OnTargetHit(ball.target, ball);
        }
        else
        {
            OnTargetMissed(ball.target);
        }
    }

    void OnTargetHit(WhackAMoleTarget target, WhackAMoleBall ball)
    {
        if (!target.IsHit())
        {
            _targetsHit++;

            // Payout values are cumulative multipliers of the last bet, and each hit pays the
            // floored difference from what was already paid. With the fallback table and a bet of
            // 25, hit 1 gives 2.5, floored to 2. Hit 2 gives 12.5 - 2 = 10.5, floored to 10, for
            // 12 in total.
            double coins = PayoutMultiplier(_targetsHit) * SlotMachine.instance._model._lastBetAmount;
            double coinsToPay = Math.Floor(coins - _coinsPayed);
            _coinsPayed += (int)coinsToPay;
            AddCoins(coinsToPay);

            target.Hide(0, true);

            if (_hitParticlesPrefab != null)
            {
                // Particles spawn 30 units along z from the ball, are parented to this object and
                // are scaled like the target.
                GameObject particles = Instantiate(_hitParticlesPrefab,
                    ball.transform.position + new Vector3(0f, 0f, 30f), Quaternion.identity) as GameObject;
                if (particles != null)
                {
                    particles.transform.parent = transform;
                    particles.transform.localScale = target.transform.localScale;
                }
            }
        }
    }

    void OnTargetMissed(WhackAMoleTarget target)
    {

    }

    void AddCoins(double coins)
    {
        _totalCoinsCreditBalance.AddCredits(coins, true, false);
    }

    int ReadNumberCanBeHit()
    {
        // Each line holds a value and a count, separated by spaces or commas, and the value is
        // added to the bag count times, so counts act as weights: with lines "3 5" and "4 1", 3 is
        // five times as likely as 4. Lines with another number of fields are skipped, and a
        // non-numeric field makes int.Parse throw.
        string lines = _configWeights.text;
        int lineNum = 0;

        if (lines != null)
        {
            URandom.ShuffleBagCollection<int> bag =
                new URandom.ShuffleBagCollection<int>(Brain.instance._secureRnd._rand);

            string[] allLines = lines.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string curLine in allLines)
            {
                string[] lineNums = curLine.Split(new string[] { " ", "," }, StringSplitOptions.RemoveEmptyEntries);
                if (lineNums.Length == 2)
                {
                    int value = int.Parse(lineNums[0]);
                    int count = int.Parse(lineNums[1]);

                    for (int i = 0; i < count; i++)
                    {
                        bag.Add(value);
                    }
                }

                lineNum++;
            }

            // Twenty-five draws are discarded before the one that is returned.
            for (int i = 0; i < 25; i++)
            {
                bag.Next();
            }

            return bag.Next();
        }

        return 3;
    }

    void ReadPayoutTable()
    {
        // Each line maps a hit number to a multiplier. The multiplier is parsed with the invariant
        // culture, so a dot is the decimal separator. A repeated hit number keeps the last value
        // read.
        string lines = _configPayout.text;

        if (lines == null)
        {
            return;
        }

        string[] allLines = lines.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);

        foreach (string curLine in allLines)
        {
            string[] lineNums = curLine.Split(new string[] { " ", "," }, StringSplitOptions.RemoveEmptyEntries);
            if (lineNums.Length == 2)
            {
                int paramLevel = int.Parse(lineNums[0]);
                float value = float.Parse(lineNums[1], CultureInfo.InvariantCulture);

                if (_payoutTable.ContainsKey(paramLevel))
                {
                    _payoutTable[paramLevel] = value;
                }
                else
                {
                    _payoutTable.Add(paramLevel, value);
                }
            }
        }
    }

    float PayoutMultiplier(int hitNum)
    {
        // Hit numbers missing from the loaded table use the values below, and any number past 8
        // pays a multiplier of 0.
        if (_payoutTable.ContainsKey(hitNum))
        {
            return _payoutTable[hitNum];
        }

        FC.Debug.LogError("Payout table not loaded, using default values");
        switch (hitNum)
        {
            case 1:
                return 0.1f;
            case 2:
                return 0.5f;
            case 3:
                return 1.0f;
            case 4:
                return 2.0f;
            case 5:
                return 3.0f;
            case 6:
                return 5.0f;
            case 7:
                return 10.0f;
            case 8:
                return 20.0f;
        }

        return 0;
    }
}
