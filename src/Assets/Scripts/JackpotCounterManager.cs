/*
 * Keeps one animated jackpot amount per tournament key and passes it to every JackpotCounter
 * registered under that key. Each CounterContainer runs an endless coroutine that adds velocity
 * times 2 seconds, at least 1, to its amount and sends that increment to its counters. Prize-pool
 * syncs arrive through TournamentsUpdated and UpdatePrizePool, which either restart a container
 * from the new pool or retune its velocity toward it. SetWin freezes a container on a win amount
 * and blocks pool updates until it is called with zero; SaveData copies the amounts into the
 * persisted log by theme id.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

public class JackpotCounterManager : MonoBehaviour
{
    public Dictionary<string, CounterContainer> _counterList;
    public bool _showingWin;

    public static JackpotCounterManager instance;
    public event Action<JackpotCounter> OnSet;

    DateTime _lastSync;

    public class CounterContainer
    {
        public double _currentAmount { get; private set; }
        List<JackpotCounter> _counters;
        /// <summary>
        /// Latest pool value received; _currentAmount moves toward it at _velocity units per
        /// second.
        /// </summary>
        double _targetPrizePool;
        double _velocity;
        float _animInterval;

        public Coroutine _animCor;

        /// <summary>
        /// Recent per-second pool growth rates, at most four, averaged to smooth the velocity.
        /// </summary>
        Queue<double> _velocityList;
        public string _themeId;

        public CounterContainer()
        {
            _animInterval = 2f;
            _velocity = 0.0;
            _velocityList = new Queue<double>();
            _counters = new List<JackpotCounter>();
        }

        public void SetCounter(JackpotCounter counter)
        {
            if (counter == null)
            {
                return;
            }
            // Drops entries whose Unity objects were destroyed; i-- keeps the index on the element
            // shifted into the removed slot.
            for (int i = 0; i < _counters.Count; i++)
            {
                if (_counters[i] == null)
                {
                    _counters.RemoveAt(i);
                    i--;
                }
            }

            if (!_counters.Contains(counter))
            {
                _counters.Add(counter);
            }

            // A newly attached counter jumps straight to the current amount without animating.
            counter.SetAmount(_currentAmount, 0f);
        }

        public void ResetCounter(double newValue)
        {
            _currentAmount = newValue;
            _targetPrizePool = _currentAmount;

            foreach (JackpotCounter counter in _counters)
            {
                if (counter != null)
                {
                    counter.SetAmount(_currentAmount, _animInterval);
                }
            }
            ResetVelocity();
        }

        void ResetVelocity()
        {
            _velocity = 0.0;
            _velocityList.Clear();
            // Two zero seeds damp the first averaged velocity after a reset.
            _velocityList.Enqueue(0.0);
            _velocityList.Enqueue(0.0);
        }

        public void SetPrizePool(double prizePool, float syncTimeDifference)
        {

            // A lower pool resets the display to it; prevTarget then equals prizePool, so the
            // growth computed below is zero.
            if (prizePool < _targetPrizePool)
            {
                ResetCounter(prizePool);
            }

            double prevTarget = _targetPrizePool;
            _targetPrizePool = prizePool;
            // When the display is already above the pool, velocity drops to zero, though
            // UpdateAnimation still adds its minimum of 1 per tick.
            if (_currentAmount > _targetPrizePool)
            {
                ResetVelocity();
            }
            else if (syncTimeDifference != 0f)
            {
                // Worked example: current 1000, previous target 1000, new target 1300, 10 s since
                // the last sync gives halfTarget 1100, vel 30, a queue of [0,0,30] averaging 10, t
                // 1100, fullTarget 1100, so velocity becomes 10 per second, or 20 per 2-second
                // tick.
                double halfTarget = (_targetPrizePool - _currentAmount) / 3.0f + _currentAmount;

                double vel = (_targetPrizePool - prevTarget) / syncTimeDifference;

                UpdateVelocityList(vel);
                double avgVelocity = _velocityList.Sum(v => v) / _velocityList.Count;

                double t = avgVelocity * syncTimeDifference + _currentAmount;
                double fullTarget = (t + halfTarget) / 2.0f;

                _velocity = (fullTarget - _currentAmount) / syncTimeDifference;
            }
        }

        void UpdateVelocityList(double newVel)
        {
            _velocityList.Enqueue(newVel);
            while (_velocityList.Count > 4)
            {
                _velocityList.Dequeue();
            }
        }

        public IEnumerator UpdateAnimation()
        {
            while (true)
            {
                double addAmount = _velocity * _animInterval;
                // The clamp makes the display tick up by at least 1 even with zero or negative
                // velocity.
                if (addAmount < 1.0)
                {
                    addAmount = 1.0;
                }
                _currentAmount += addAmount;
                foreach (JackpotCounter counter in _counters)
                {
                    if (counter != null)
                    {
                        // Each step animates over the same interval as the wait, so one tween ends
                        // as the next begins.
                        counter.AddToCounter(addAmount, this._animInterval);
                    }
                }

                yield return new WaitForSeconds(_animInterval);
            }
        }
    }

    void Awake()
    {
        instance = this;
    }

    public void SaveData()
    {
        if (DataPersister.instance == null)
        {
            return;
        }

        PersistedDataLog log = DataPersister.instance._log;
        if (log != null)
        {
            Dictionary<string, double> jackpotAmounts = new Dictionary<string, double>();
            Dictionary<string, string> jackpotThemeToKey = new Dictionary<string, string>();
            foreach(KeyValuePair<string, CounterContainer> container in _counterList)
            {
                // Entries without a key or theme id are skipped; two containers sharing a theme id
                // would make Dictionary.Add throw.
                if (string.IsNullOrEmpty(container.Key) || container.Value == null || string.IsNullOrEmpty(container.Value._themeId))
                {
                    continue;
                }
                jackpotAmounts.Add(container.Value._themeId, container.Value._currentAmount);
                jackpotThemeToKey.Add(container.Value._themeId, container.Key);
            }
            log.jackpotAmounts = jackpotAmounts;
            log.jackpotThemeToKey = jackpotThemeToKey;
        }
    }
    void Start()
    {
        _showingWin = false;
        _lastSync = DateTime.UtcNow;
        _counterList = new Dictionary<string, CounterContainer>();
        // _counterList only exists from this point on.
        TournamentDataManager.instance.TournamentsUpdated += TournamentsUpdated;
    }

    void TournamentsUpdated(Tournament[] tournaments)
    {
        foreach(Tournament tournament in tournaments)
        {
            if (tournament.IsProgressiveTournament())
            {
                UpdatePrizePool(tournament.key, tournament.prizePool, tournament.supportedThemes);
            }
        }
        // Stamped after the whole batch, so each pool in one update measures its rate against the
        // previous batch's time.
        _lastSync = DateTime.UtcNow;
    }

    public void SetWin(string key, double win)
    {
        // Any non-zero win blocks UpdatePrizePool for every key until SetWin is called with 0, as
        // JackpotWinnerDialog does on close.
        _showingWin = win != 0;
        if (_counterList.ContainsKey(key))
        {
            CounterContainer counter = _counterList[key];
            counter.ResetCounter(win);
            // Stopping the coroutine holds the win on screen; the next UpdatePrizePool for this
            // key restarts it from the new pool.
            if (counter._animCor != null)
            {
                StopCoroutine(counter._animCor);
                counter._animCor = null;
            }
        }
    }

    public void UpdatePrizePool(string key, double prizePool, string themeId)
    {
        if(_showingWin){
            return;
        }

        DateTime requestTime = DateTime.UtcNow;
        if (!_counterList.ContainsKey(key))
        {
            _counterList.Add(key, new CounterContainer());
            // A new key also resets the shared sync time.
            _lastSync = requestTime;
        }

        // With no animation running (new key or after a win), the pool is taken as-is and the
        // animation restarted; otherwise only the velocity is retuned.
        if (_counterList[key]._animCor == null)
        {
            _counterList[key].ResetCounter(prizePool);
            _counterList[key]._animCor = StartCoroutine(_counterList[key].UpdateAnimation());
        }
        else
        {
            _counterList[key].SetPrizePool(prizePool, (float)(requestTime - _lastSync).TotalSeconds);
        }
        _counterList[key]._themeId = themeId;
    }

    public void SetCounter(string key, JackpotCounter counter, double customPrizePool = -1)
    {
        if (string.IsNullOrEmpty(key))
        {
            FC.Debug.LogError("JackpotCounterManager.SetCounter Error: null tourney!!");
            return;
        }
        if (!_counterList.ContainsKey(key))
        {
            _counterList.Add(key, new CounterContainer());
        }

        _counterList[key].SetCounter(counter);

        TournamentDataManager tournamentManager = TournamentDataManager.instance;

        if (tournamentManager.ProgressiveTournamentActive())
        {
            // The shown threshold is the minimum bet plus the ante computed for that bet,
            // formatted with group separators and no decimals.
            double progressiveContribution = tournamentManager.GetMinBetAmount() + tournamentManager.GetBetAnteAmount(tournamentManager.GetMinBetAmount());

            counter.SetText(string.Format("Bet {0} or above to win Jackpot", progressiveContribution.ToString("N0")));
        }

        if (_counterList[key]._animCor == null)
        {
            // A non-negative customPrizePool overrides the tournament manager's value, applied
            // only when the container is not already animating.
            _counterList[key].ResetCounter(customPrizePool >= 0 ? customPrizePool : tournamentManager.GetPrizePool(key));
            _counterList[key]._animCor = StartCoroutine(_counterList[key].UpdateAnimation());
        }
        if (OnSet != null)
        {
            OnSet(counter);
        }
    }
    /// <summary>
    /// Used to update non-jackpot tournament counters. JC uses these numbers to animate the counters by sending a win to the current number.
    /// When the jackpot counters receive their sync, they combine their counters with their animations correctly.
    /// </summary>
    /// <param name="tournementKey"></param>
    public double GetCounterShowAmount(string tournementKey)
    {
        // Unknown keys read as 0.
        if (_counterList.ContainsKey(tournementKey))
        {
            return _counterList[tournementKey]._currentAmount;
        }
        return 0;
    }
}
