/*
 * Tracks the player's tournament state in the slot game. It fetches the tournament list and joins
 * a matching tournament while the player is in a slot machine. It collects points and bets
 * locally, posts them to the server, and shows leaderboards and end-of-tournament results. Points
 * and bets build up in pending fields until PostTournamentScore folds them into per-key
 * dictionaries; server replies come back through callbacks that update the model, the latest
 * leaderboard response and the end-time table. Update runs every fifth frame once the game and
 * gift manager are ready, and it drives posting, UI refresh, joining, final-score posting and list
 * refresh.
 */
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using FC;
using Zoom.MetricsCollector;
using FullInspector;
using UnityEngine.UI;
using Debug = FC.Debug;

/// <summary>
/// Runs as a single scene component: Awake publishes it in the static instance field, and
/// DataLoaded clears all per-key dictionaries whenever persisted data loads.
/// </summary>
public class TournamentDataManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; the static _data property reads through it, so _data is null until this
    /// component has woken.
    /// </summary>
    public static TournamentDataManager instance = null;
    public static bool _dataLoaded;
    
    public Tournament[] _tournaments = null;

    public LeaderboardRank _currentPlayerRank;
    public LeaderboardResponse _response = null;

    public bool _needTournamentsRefresh = false;
	public bool _awaitingFinalResponse = false;
    public bool _endedTournament = false;
    /// <summary>
    /// Load phase: 1 means the next LoadTournaments is a first load and records its start time; 0
    /// means that first request is in flight, so GotTournaments takes scores, bets and ranks from
    /// the server; -1 means a load has finished, so local dictionary values override the server's.
    /// </summary>
    private int _firstTournamentLoad = 1;
	
	public DateTime _lastTimeShownFacebookConnectDialog;

    /// <summary>
    /// Confirmed score per tournament key, seeded from the server on first load and updated by
    /// PostTournamentScore; it never includes _pendingPoints.
    /// </summary>
    public Dictionary<string, ObscuredDouble> _keyToScore = new Dictionary<string, ObscuredDouble>();
    public Dictionary<string, ObscuredDouble> _keyToBetAmount = new Dictionary<string, ObscuredDouble>();
    public Dictionary<string, long> _keyToRank = new Dictionary<string, long>();
    /// <summary>
    /// End times of tournaments the player has scored in; Update posts a final score for each entry
    /// once its time passes and drops the entry four minutes later.
    /// </summary>
    public Dictionary<string, DateTime> _keyToEndTime = new Dictionary<string, DateTime>();
    public Dictionary<string, TournamentStatistic> _keyToTournamentStatistic = new Dictionary<string, TournamentStatistic>();

    /// <summary>
    /// Final results waiting to be shown by TryShowTournamentResults, keyed by tournament key.
    /// </summary>
    private Dictionary<string, TournamentUserScore> _unclaimedTournamentResults = new Dictionary<string, TournamentUserScore>();
    private Dictionary<string, ProgressiveTournamentResponse> _progressiveWins = new Dictionary<string, ProgressiveTournamentResponse>();

    /// <summary>
    /// Points earned since the last post; PostTournamentScore adds it to _keyToScore and zeroes it.
    /// </summary>
    public double _pendingPoints = 0;
    public double _pendingBet = 0;
    /// <summary>
    /// Score shown in the game UI, kept apart from the model so the display can lag behind points
    /// that are still animating.
    /// </summary>
    public double _displayedPoints = 0;
    public bool _joinedFromTournamentLobby = false;

    public string _tournamentRankKey;
    public string _getPayoutsKey;


    /// <summary>
    /// Time.time of the first load request, used once for load-time tracking and then set to -1 so
    /// it is not reported again.
    /// </summary>
    private float _firstTournamentLoadTime = 0;

    public static string REQUEST_TIMEOUT_TEXT = "Your request is taking longer than expected.  \n\nYou can continue to wait or close this window and try again later.";
    public static int NUM_SECONDS_WAIT_FOR_DATA = 5;
    public static int LEVEL_TO_JOIN = 4;

    /// <summary>
    /// Debounce deadline: Update posts pending points only after this time has passed since they
    /// first appeared.
    /// </summary>
    private float _waitingTime = 0;
    private bool _newResponse = false;
    private bool _waiting = false;
    private int _secondsBetweenScoreUpdates;
    private float _waitTimeAfterFirstScore;
    private float _checkTournamentEndForGiftsTime = 0;
    private bool _tournamentActive = false;
    private float _lastUpdatedUiTime = 0;
    /// <summary>
    /// Together with _forceUpdateTime, this makes Update resend an unchanged score once the
    /// interval has passed with nothing pending.
    /// </summary>
    private double _lastSentScoreTime = 0;
    /// <summary>
    /// Seconds between forced resends; SetTournamentEndingMode can drop it to 5 when the player
    /// ranks near the top.
    /// </summary>
    private float _forceUpdateTime;
    private bool _tournamentEndingMode = false;
    private float _tryShowTournamentResultsScreenTime;

    private bool _downloadingRanks = false;
    private DateTime _lastRankRequestTime;

    private TournamentDataManagerModel _model;
    private Brain _brain;

    private double _firstPayoutTime;
    private float _finalScoreTime;

    /// <summary>
    /// Static shortcut to the model's current tournament; the getter returns null if the instance
    /// or model is missing, but the setter assumes both exist.
    /// </summary>
    public static Tournament _data
    {
        get
        {
            if (instance != null && instance._model != null && instance._model._data != null)
            {
                return instance._model._data;
            }
            return null;
        }
        set { instance._model._data = value; }
    }

    public LeaderboardRank[] _leaderboardRanks
    {
        get { return _model._leaderboardRanks; }
        set { _model._leaderboardRanks = value; }
    }

    public TournamentUserScore[] _tournamentHistory
    {
        get { return _model._tournamentHistory; }
    }

    public TournamentUserScore _finalUserScore
    {
        get { return _model._finalUserScore; }
    }

    /// <summary>
    /// Resets session state and creates a fresh model; _lastSentScore is -1 so the first real post
    /// always differs from it and is sent.
    /// </summary>
    private void Init(Brain brain)
    {
        _brain = brain;
        _pendingPoints = 0;
        _displayedPoints = 0;
        _model = new TournamentDataManagerModel();
        _newResponse = false;
        _waiting = false;
        _waitTimeAfterFirstScore = 2.5f;
        _tryShowTournamentResultsScreenTime = 5f;
        _response = null;
        _model._lastSentScore = -1;
        _checkTournamentEndForGiftsTime = 0;
        _forceUpdateTime = TournamentDataManagerModel.SEND_SCORE_TIME;
        _tournamentEndingMode = false;
		_lastTimeShownFacebookConnectDialog = DateTime.MinValue;
    }

    /// <summary>
    /// The instance must be set before Init so that code reading the static _data can reach the
    /// model as soon as it exists.
    /// </summary>
    private void Awake()
    {
        instance = this;
        Init(Brain.instance);
        _model.name = gameObject.name;
        gameObject.AddComponent<JackpotCounterManager>();
        // DataLoaded clears the per-key tables and reloads tournaments whenever persisted data is
        // loaded again.
        DataPersister.instance.AddOnDataLoadedCallback(DataLoaded);
    }


    private void Update()
    {
        // Runs only every fifth frame, and only once the game and the free gift manager are ready.
        if (Brain.FullyLoaded && Time.frameCount % 5 == 0 && FreeGiftManager.Ready)
        {
            if (_tournamentActive)
            {
                // Debounce: the first frame with pending points or bet starts a timer of
                // _waitTimeAfterFirstScore seconds, and the post happens on the first checked
                // frame after it. For example, points at time 10.0 set the deadline to 12.5, so
                // the post happens at 12.5 or shortly after.
                if (_pendingPoints > 0 || _pendingBet > 0)
                {
                    if (!_waiting)
                    {
                        _waiting = true;
                        _waitingTime = Time.time + _waitTimeAfterFirstScore;
                    }
                    else
                    {
                        if (Time.time > _waitingTime)
                        {
                            PostScore(false, false);
                            _waiting = false;
                        }
                    }
                }
                else if (_lastSentScoreTime + _forceUpdateTime < Time.time)
                {
                    PostScore(false, true);
                }
                // Pushes the latest leaderboard to the UI at most once every 1.5 seconds, and not
                // while tournament points are still flying on screen.
                if (_newResponse && _lastUpdatedUiTime + 1.5 < Time.time && !SpewManager.instance.TournamentPointsFlying())
                {
                    _newResponse = false;
                    _lastUpdatedUiTime = Time.time;
                    if (TournamentGameUiFCE.instance != null)
                    {
                        TournamentGameUiFCE.instance.UpdateUi(_response);
                    }
                }
            }
            else
            {
                PotentiallyStartTournament();
            }

            // Checked once every TIME_BETWEEN_CHECK_ENDED_TOURNAMENTS seconds, and only when some
            // tournament end time is registered.
            if (Time.time >= _checkTournamentEndForGiftsTime && _keyToEndTime.Count > 0 )
            {
                _checkTournamentEndForGiftsTime = Time.time + TournamentDataManagerModel.TIME_BETWEEN_CHECK_ENDED_TOURNAMENTS;
                // Compared in local time, the same form used for the end times that
                // TournamentScoreResponse stores.
                DateTime now = DateTime.UtcNow.ToLocalTime();
                HashSet<string> keys = null;
                foreach (var kvp in _keyToEndTime)
                { 
                    double delta = now.Subtract(kvp.Value).TotalMinutes;
                    
                    // For an end time of 12:00, at 12:02 delta is 2, so a final score is posted;
                    // at 12:05 delta is 5, so the key is dropped. Before the end, delta is
                    // negative and nothing happens. Keys are removed after the loop because a
                    // Dictionary cannot be changed while it is being enumerated.
                    if (delta >= 4)
                    {
                        if (keys == null)
                        {
                            keys = new HashSet<string>();
                        }
                        keys.Add(kvp.Key);
                    }
                    else if (delta >= 0)
                    {
                        // This repeats on every check until the final response removes the key or
                        // four minutes pass. The indexers need the key to exist in both the score
                        // and the bet tables.
                        PostFinalScore(FinalTournamentScoreReponseTournamentOver, kvp.Key, _keyToScore[kvp.Key], _keyToBetAmount[kvp.Key]);
                    }
                }
                if (keys != null)
                {
                    foreach (string key in keys)
                    {
                        _keyToEndTime.Remove(key);
                    }
                }
            }

            // Retries showing pending results every five seconds.
            if (_tryShowTournamentResultsScreenTime < Time.time)
            {
                _tryShowTournamentResultsScreenTime = Time.time + 5;
                TryShowTournamentResults();
            }

            // Reloads the tournament list once TOURNAMENT_REFRESH_TIME_SECONDS have passed since
            // the last request.
            if (_model._timeLastTournamentRefresh.AddSeconds(TournamentDataManagerModel.TOURNAMENT_REFRESH_TIME_SECONDS) < DateTime.Now)
            {
                LoadTournaments();
            }
        }
    }

    /// <summary>
    /// Confirmed score for the current tournament, without pending points; needs _model._data to be
    /// set.
    /// </summary>
    private double GetCurrentScore()
    {
        ObscuredDouble score = 0;
        _keyToScore.TryGetValue(_model._data.key, out score);
        return score;
    }

    public double GetTournamentPointsModel()
    {
        return GetCurrentScore() + _pendingPoints;
    }

    public long GetCurrentPlayerRank()
    {
        if (_currentPlayerRank != null)
        {
            return _currentPlayerRank.r;
        }
        return 0;
    }

    public event Action<Tournament[]> TournamentsUpdated;

    /// <summary>
    /// Scales points by the gem passive-buff modifier before adding them to pending. For example,
    /// 100 points at a 1.5 modifier add 150. The player's leaderboard row then shows confirmed plus
    /// pending at once, before any post.
    /// </summary>
    public void AddPointsToModel(double points, bool updateUI = false)
    {
        if (_model._data == null)
        {
            Debug.LogError("Not adding points to a tournament that doesn't exist!");
            return;
        }
        points *= PromoAction.GetPassiveBuffMod(PromoAction.GiftType.Gems);
        _pendingPoints += points;
        double currentScore = GetCurrentScore();
        currentScore += _pendingPoints;

        if (_currentPlayerRank != null)
        {
            _currentPlayerRank.s = currentScore;
        }

        if (updateUI)
        {
            SetPointsInView(currentScore);
        }
    }
    
    /// <summary>
    /// Changes only the displayed score, not the model, so the UI can count up as point animations
    /// land.
    /// </summary>
    public void AddPointsToView(double points)
    {                
        if (_data != null)
        {
            _displayedPoints += points;

            Debug.Log(String.Format("TV2: TDM.AddPointsToView added({0:N0}) total({1:N0}) " + _data.key, points, _displayedPoints));
            if (TournamentGameUiFCE.instance != null)
            {
                TournamentGameUiFCE.instance.UpdatePlayerScore(_displayedPoints);
            }
        }        
    }

    public void SetPointsInView( double points) 
    {
        Debug.Log("TV2: Set points in view: " + points.ToString("N0"));
        _displayedPoints = points;
        if (TournamentGameUiFCE.instance != null)
        {
            TournamentGameUiFCE.instance.UpdatePlayerScore(_displayedPoints);
        }
    }

    /// <summary>
    /// Confirmed bet plus pending bet for the current tournament, or 0 when there is no data or no
    /// bet entry; EndTournament posts only when this is above 0.
    /// </summary>
    private double GetBetScore()
    {
        double score = 0;
        if (_model._data != null && _keyToBetAmount.ContainsKey(_model._data.key))
        {
            score = _keyToBetAmount[_model._data.key] + _pendingBet;
        }
        return score;
    }
    public void AddBetScore( double bet)
    {
        _pendingBet += bet;
        Debug.Log("TV2: AddingBet: " + bet + " Total Pending: " + _pendingBet);
    }
    /// <summary>
    /// Returns -1 when no loaded tournament has the key.
    /// </summary>
    public double GetPrizePool(string key)
    {
        foreach (Tournament t in _tournaments)
        {
            if (t.key == key)
            {
                return t.prizePool;
            }
        }
        return -1;
    }
    
    /// <summary>
    /// Returns the stored statistic object itself after overwriting its score with confirmed plus
    /// pending points and its totalBet with the confirmed bet only; returns null for an unknown
    /// key.
    /// </summary>
    public TournamentStatistic GetTournamentStatistic(string key)
    {
        if (_keyToTournamentStatistic.ContainsKey(key))
        {
            TournamentStatistic tourstat = _keyToTournamentStatistic[key];
            tourstat.score = _keyToScore[key] + _pendingPoints;
            tourstat.totalBet = _keyToBetAmount[key];
            return tourstat;
        }
        return null;
    }

    public void AddSpin()
    {
        if (CreateTournamentStatistic())
        {
            _keyToTournamentStatistic[_model._data.key].numSpins++;
        }
    }

    public void AddBigWin()
    {
        if (CreateTournamentStatistic())
        {
            _keyToTournamentStatistic[_model._data.key].numBigWins++;
        }
    }

    public void AddBonusGameDiamonds(double diamonds)
    {
        if (CreateTournamentStatistic())
        {
            _keyToTournamentStatistic[_model._data.key].bonusGameDiamonds += diamonds;
        }
    }

    /// <summary>
    /// Adds a zeroed statistic for the current tournament if none exists yet, and returns false
    /// only when there is no current tournament.
    /// </summary>
    public bool CreateTournamentStatistic()
    {
        if (_model._data == null)
        {
            Debug.LogError("No data when trying to add a tournament statistic!");
            return false;
        }
        if (!_keyToTournamentStatistic.ContainsKey(_model._data.key))
        {
            TournamentStatistic tourstat = new TournamentStatistic();
            tourstat.bonusGameDiamonds = 0;
            tourstat.numBigWins = 0;
            tourstat.numSpins = 0;
            tourstat.totalBet = 0;
            tourstat.score = 0;
            _keyToTournamentStatistic.Add(_model._data.key, tourstat);
        }
     
        return true;
    }

    /// <summary>
    /// Keeps the first result stored for a key and ignores later duplicates, whereas
    /// FinalTournamentScoreReponseTournamentOver overwrites them.
    /// </summary>
    public void TournamentGiftsReceived(Dictionary<string, TournamentUserScore> dict)
    {
        foreach (var kvp in dict)
        {
            if (!_unclaimedTournamentResults.ContainsKey(kvp.Key))
            {
                _unclaimedTournamentResults.Add(kvp.Key, kvp.Value);
            }
        }
    }

    public void RemoveTournamentFromCheckingList(string key, bool removeKeyToEndDate = false)
    {
        if (removeKeyToEndDate && _keyToEndTime.ContainsKey(key))
        {
            _keyToEndTime.Remove(key);
        }
        if (_unclaimedTournamentResults.ContainsKey(key))
        {
            _unclaimedTournamentResults.Remove(key);
        }
    }

    /// <summary>
    /// Walks the unclaimed results and tries to show the first one that passes its checks. Results
    /// that are not final or that fail the gift checks are skipped. At most one results screen is
    /// attempted per call, because the loop stops after the first attempt whether or not the screen
    /// opened. Entries are not removed here.
    /// </summary>
    public bool TryShowTournamentResults()
    {
        if (_unclaimedTournamentResults != null && _unclaimedTournamentResults.Count > 0)
        {
            // The tracking tag is background_update unless the result carries a gift list, in
            // which case it becomes free_gift_manager.
            TrackingEventSub5 tes = TrackingEventSub5.background_update;

            foreach (var kvp in _unclaimedTournamentResults)
            {
                bool allGiftsArePending = true;
                List<FreeGifts> giftList = kvp.Value.giftList;

                if (!kvp.Value.final)
                {
                    Debug.LogError("Server sent back a tournament gift that isn't final! : " + kvp.Value.ToString());
                    continue;
                }

				// A result with neither an XP prize nor a coin prize completes its listed gifts
				// directly and goes straight to the screen, without any claimability check.
				if (kvp.Value.xpPrize == 0 && kvp.Value.coinPrize == 0)
				{
					if (giftList != null && giftList.Count > 0)
					{
						for (int i = 0; i < giftList.Count; i++)
						{
						    FreeGifts fg = giftList[i];
                            if (fg != null)
						    {
						        fg.ClaimGiftComplete(true, true);
						    }
						}
					}
				}
				else
				{
	                if (giftList != null && giftList.Count > 0)
	                {
	                    tes = TrackingEventSub5.free_gift_manager;

	                    for (int i = 0; i < giftList.Count; i++)
	                    {
	                        if (!FreeGiftManager.instance.IsGiftClaimable(giftList[i], true))
	                        {
	                            Debug.LogError("GIFT IS NOT CLAIMABLE");
	                            allGiftsArePending = false;
	                        }
	                    }
	                }
	                else if (!string.IsNullOrEmpty(kvp.Value.gifts))
	                {
	                    // A gift string must parse to exactly two gifts, and the result passes if
	                    // at least one of them is claimable.
	                    FreeGiftResponse resp = kvp.Value.ParseGifts();
	                    if (resp.freeGifts.Count == 2)
	                    {
	                        allGiftsArePending = false;
	                        for (int i = 0; i < 2; i++)
	                            if (resp.freeGifts[i] != null && FreeGiftManager.instance.IsGiftClaimable(resp.freeGifts[i], false))
	                                allGiftsArePending = true;
	                    }
	                    else
	                    {
	                        allGiftsArePending = false;
	                        Debug.LogError("Gift response has incorrect length");
	                    }
	                }
	                else
	                {
	                    allGiftsArePending = false;
	                    Debug.LogError("GIFTS ARE BAD");
	                }

	                if (!allGiftsArePending)
	                {
	                    Debug.LogError("This should never, ever happen in TryShowTournamentResults!");
	                    continue;
	                }
				}

                // The loop stops here whether or not the screen opened, so a refused screen is
                // retried on the next five-second tick.
                if (UiManager.instance.ShowTournamentResultsScreen(kvp.Value, tes))
                {
                    return true;
                }
                break;
            }
        }
        return false;
    }

    public TournamentPayoutLevel[] GetPayouts()
    {
        return _model._payouts;
    }

    /// <summary>
    /// Throttled to one request per PAYOUT_REQUEST_SECONDS. The key is recorded so that
    /// PayoutsReturned can discard a reply for a tournament that is no longer current.
    /// </summary>
    public void GetPayoutForTournament()
    {
        if (_model._data == null)
        {
            Debug.LogError("No data object in GetPayoutForTournament!");
            return;
        }
        if (_model._timeLastPayoutsSent.AddSeconds(TournamentDataManagerModel.PAYOUT_REQUEST_SECONDS) < DateTime.Now)
        {
	        _getPayoutsKey = _model._data.key;
            _model._timeLastPayoutsSent = DateTime.Now;

            if (_firstPayoutTime == 0)
                _firstPayoutTime = HelperMethods.ConvertToUnixTimestamp(DateTime.Now);

            RemoteSaves.instance.GetPayoutWithKeyForTournament(PayoutsReturned, _model._data.key);
        }
    }

    /// <summary>
    /// Reports the load time once; the stamp then becomes -1, so the check above it fails
    /// afterwards. Payouts are stored and OnPayoutsUpdated is raised only if the current tournament
    /// still matches the requested key.
    /// </summary>
    private void PayoutsReturned(TournamentPayoutLevel[] payouts)
    {
        if (_firstPayoutTime > 0)
        {
            double diff = HelperMethods.ConvertToUnixTimestamp(DateTime.Now) - _firstPayoutTime;
            TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.tournament)
            {
                sub1 = TrackingEventSub1.dialog,
                sub2 = TrackingEventSub2.top_bar,
                sub5 = TrackingEventSub5.tournament_load_time.ToString(),
                cnt = 1,
                val = diff
            });
            _firstPayoutTime = -1;
        }
		if (_model._data == null || _model._data.key != _getPayoutsKey) 
        {
            Debug.Log("Payouts returned but not updating");
		    return;
		}
        _model._payouts = payouts;

        if (OnPayoutsUpdated != null)
        {
            OnPayoutsUpdated(payouts);
        }
	}

    public Action<TournamentPayoutLevel[]> OnPayoutsUpdated;

    /// <summary>
    /// A request already running blocks a new one for up to one minute; after that the old request
    /// is treated as lost and a new one is sent. By default three ranks are requested on each side
    /// of the player. A player ranked 1 gets preRank 1 and postRank 8, which together with the
    /// player makes a window of ten rows.
    /// </summary>
    public void ShowRankingScreen(string key = "", bool avoidCache = false, int playerRank = -1)
    {
        if (_downloadingRanks)
        {
            if (_lastRankRequestTime > DateTime.Now.AddMinutes(-1))
            {
                return;
            }
        }
        _leaderboardRanks = null;

        Debug.Log("SHOWING THE TOURNAMENT RANKING SCREEN");

        if (string.IsNullOrEmpty(key))
        {
            // An empty key means the current tournament, so _model._data must be set in that case.
            key = _model._data.key;
        }
        if (playerRank == -1)
        {
            if (_currentPlayerRank != null)
            {
                // _currentPlayerRank.r is already 1-based, because TournamentScoreResponse adds 1
                // to every rank.
                playerRank = (int)_currentPlayerRank.r;
            }
            else
            {
                playerRank = (int)_model._data.yourRank;
            }
        }

        UiManager.instance.ShowTournamentRankingScreen(avoidCache);

        _tournamentRankKey = key;
        _lastRankRequestTime = DateTime.Now;
        _downloadingRanks = true;

        int preRank = 3;
        int postRank = 3;

        if (playerRank < 3)
        {
            preRank = playerRank;
            postRank = 10 - preRank - 1;
        }

        RemoteSaves.instance.GetResultsForTournament(delegate(LeaderboardRank[] ranks)
        {
            Debug.Log("TOURNAMENT RANKS RECEIVED");
            _model.GotTournamentRanks(ranks);
            _downloadingRanks = false;
        }, key, preRank, postRank);
    }

    /// <summary>
    /// Stores the history even when it is null or empty, after logging a warning.
    /// </summary>
    private void TournamentScoresReturned(TournamentUserScore[] scores)
    {
        if (scores == null || scores.Length <= 0)
        {
            Debug.LogWarning("No tournament scores returned!");
        }
        _model._tournamentHistory = scores;
    }

    /// <summary>
    /// Sends the stored score without any pending points and records it as _lastSentScore, so
    /// PostTournamentScore only sends again once the score or bet changes or a send is forced.
    /// Nothing is sent unless _keyToScore already holds the key, which GotTournaments provides.
    /// </summary>
    public void PostFirstScore()
    {
        if (_model == null || _model._data == null || String.IsNullOrEmpty(_model._data.key))
        {
            return;
        }
        if (_keyToScore == null || !_keyToScore.ContainsKey(_model._data.key))
        {
            Debug.LogError("NO KEY FOUND IN TOURNAMENT DATA MANAGER! " + _model._data.ToString());
            return;
        }
        Debug.Log("PostFirstScore: Sending first score");
        CreateTournamentStatistic();
        _model._lastSentScore = _keyToScore[_model._data.key];
        _lastSentScoreTime = Time.time;
        ObscuredDouble totalBet = 0;
        _keyToBetAmount.TryGetValue(_model._data.key, out totalBet);

        RemoteSaves.instance.PostTournamentScore(TournamentScoreResponse, _model._data.key,
            _keyToScore[_model._data.key], totalBet);
    }

    public void PostScore(bool postFinalScore = false, bool forceSendSameScore = false)
    {
        PostTournamentScore(postFinalScore, forceSendSameScore);
    }

	/// <summary>
	/// Folds pending points into the key's score and rounds it through a float. For example, 1234.4
	/// plus 10.3 gives 1244.7, which is stored and sent as 1245. Pending bet is folded in only when
	/// the key already has a bet entry; otherwise it stays pending.
	/// </summary>
	public void PostTournamentScore( bool postFinalScore = false, bool forceSendSameScore = false)
	{
		if (_keyToScore == null || _model._data == null)
		{
			Debug.LogError("SendTournamentScore: bad");
			return;
		}
		double score = 0;
		if (!_keyToScore.ContainsKey(_model._data.key))
		{
			_keyToScore.Add(_model._data.key, 0);
		}
		score = _keyToScore[_model._data.key] + _pendingPoints;
		score = Mathf.Round((float)score);
		_keyToScore[_model._data.key] = score;
		_pendingPoints = 0;
		ObscuredDouble totalBetAmount = 0;
        if (!_keyToBetAmount.TryGetValue(_model._data.key, out totalBetAmount))
        {
            Debug.Log("TOURNAMENT KEY NOT FOUND FOR BET AMOUNT!" + _model._data.key.ToString());
        }
        else
        {
            totalBetAmount += _pendingBet;
		    _keyToBetAmount[_model._data.key] = totalBetAmount;
		    _pendingBet = 0;
        }

		// A positive score registers the tournament's end time, so Update later posts a final
		// score for it even after the player leaves.
		if (score > 0)
		{
			DataPersister.instance._log.playedTournament = true;
			if (!_keyToEndTime.ContainsKey(_model._data.key))
            { 
				_keyToEndTime.Add(_model._data.key, _model._data.endTime);
            }
        }
        Debug.LogWarning("PostScore: " + score);

        // The request is skipped when both score and bet equal the last ones sent, unless a final
        // or forced post was asked for.
        if (_model._lastSentScore != score || _model._lastSentBet != totalBetAmount || postFinalScore || forceSendSameScore)
        {
            _model._lastSentScore = score;
			_model._lastSentBet = totalBetAmount;
			_lastSentScoreTime = Time.time;
		    if (postFinalScore)
		    {
		        Debug.Log("POSTING THE FINAL SCORE: " + score);
		        _finalScoreTime = Time.time;
				PostFinalScore(FinalTournamentScoreResponse, _model._data.key, score, totalBetAmount);
		    }
		    else
		    {
                // The progressive reply callback is attached only while a progressive tournament
                // is current.
                System.Action<ProgressiveTournamentResponse> progCb = null;
                if (ProgressiveTournamentActive())
                {
                    progCb = ProgressiveTournamentResponseReturned;
                }

		        RemoteSaves.instance.PostTournamentScore(TournamentScoreResponse, _model._data.key, score,
		            totalBetAmount, progCb);
		    }
		}
    }

    private void PostFinalScore(Action<TournamentUserScore> cb, String key, double score, double totalBetAmount) 
	{
        RemoteSaves.instance.PostTournamentScoreFinal(cb,
		            key, score, totalBetAmount);
    }

    /// <summary>
    /// Non-final replies are ignored. A final reply stops Update's end-time polling for that key
    /// and replaces any earlier stored result, so the newest final result is the one shown.
    /// </summary>
    private void FinalTournamentScoreReponseTournamentOver(TournamentUserScore response)
    {
        if (response.final)
        {
            if (_keyToEndTime.ContainsKey(response.key))
            {
                _keyToEndTime.Remove(response.key);
            }

            if (_unclaimedTournamentResults.ContainsKey(response.key))
            {
                _unclaimedTournamentResults[response.key] = response;
            }
            else
            {
                _unclaimedTournamentResults.Add(response.key, response);
            }
        }
        else
        {
            Debug.Log("FINAL TOURNAMENT RESPONSE RETURNED BUT THE SHIT AINT FINAL " + response.key);
        }
    }

    /// <summary>
    /// Clearing _awaitingFinalResponse lets TournamentScoreResponse accept leaderboard replies
    /// again.
    /// </summary>
    private void FinalTournamentScoreResponse(TournamentUserScore response)
    {
        _model._finalUserScore = response;
        _awaitingFinalResponse = false;

        if (_finalScoreTime > 0)
        {
            float diff = Time.time - _finalScoreTime;
            TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.tournament)
            {
                sub1 = TrackingEventSub1.dialog,
                sub2 = TrackingEventSub2.result,
                sub5 = TrackingEventSub5.tournament_load_time.ToString(),
                cnt = 1,
                val = diff
            });

            _finalScoreTime = 0;
        }

        FinalTournamentScoreReponseTournamentOver(response);
    }

    /// <summary>
    /// A reply carrying a gift is stored once per current key, and an earlier stored gift is not
    /// replaced. A reply without a gift removes any stored one.
    /// </summary>
    private void ProgressiveTournamentResponseReturned(ProgressiveTournamentResponse response)
    {
        if (response != null)
        {
            if (_progressiveWins != null && _data != null)
            {
                if (response.g != null && !_progressiveWins.ContainsKey(_data.key))
                {
                    _progressiveWins.Add(_data.key, response);
                }
                else if (response.g == null && _progressiveWins.ContainsKey(_data.key))
                {
                    _progressiveWins.Remove(_data.key);
                }
            }
        }
        else
        {
            Debug.LogError("Progressive response is null wtfuck");
        }
    }

    /// <summary>
    /// A stored win expires once its time t plus s seconds is earlier than UTC now, and it is
    /// removed at that point. It counts only while its gift is unclaimed and the last bet met the
    /// tournament minimum.
    /// </summary>
    public bool IsProgressiveWinner()
    {
        if (_data != null && _progressiveWins != null && _progressiveWins.ContainsKey(_data.key) && ProgressiveTournamentActive())
        {
            ProgressiveTournamentResponse resp = _progressiveWins[_data.key];
            if (resp.t.AddSeconds(resp.s) < DateTime.UtcNow)
            {
                _progressiveWins.Remove(_data.key);
                return false;
            }

            if (!resp.g.claimed && SlotMachine.instance._model._lastBetAmount >= _data.minBetAmount)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Claims the gift and credits its quantity, and returns that quantity converted through ulong;
    /// returns 0 when the player is not a winner.
    /// </summary>
    public double TryClaimProgressiveGift()
    {
        if (!IsProgressiveWinner())
            return 0;
        var gift = _progressiveWins[_data.key].g;
        FreeGiftManager.instance.ClaimFreeGift(gift);
        Brain.instance._credits.AddCredits((ulong)gift.quantity, false);
        gift.ClaimGiftComplete(true, true);

        return (ulong)gift.quantity;
    }

    /// <summary>
    /// Replies are dropped while a final score is awaited, since they would overwrite state with
    /// non-final data.
    /// </summary>
    private void TournamentScoreResponse(LeaderboardResponse response)
	{
        if (response == null || response.r == null || response.r.Count == 0 || _awaitingFinalResponse)
        {
            string errorString = "Response is null";
            if (response != null)
            {
                if (response.r == null)
                {
                    errorString = "response.r is null";
                }
                else if (response.r.Count == 0)
                {
                    errorString = "response.r.Count is 0";
                }
                else if (_awaitingFinalResponse)
                {
                    errorString = "Waiting for final response";
                }
            }
            Debug.Log("Bad tournament score response IN TDM! Error: " + errorString);
            return;
        }
        if (!IsTournamentKeyStillValid(response.k))
        {
            Debug.LogError("Tournament response does not match current tournament key! " + response.k);
            return;
        }

        // Stale-reply check: if the player's server score in this reply is lower than the score
        // from the last accepted reply, the reply is older and is discarded. For example, if the
        // last accepted reply showed 500, a later one showing 450 is dropped.
        List<LeaderboardRank> ranks = response.r;
        if (_response != null)
        {
            for (int ii = 0; ii < ranks.Count; ii++)
            {
                LeaderboardRank rank = ranks[ii];
                if (rank.IsCurrentPlayer() && _model._lastUpdateScore > rank.s)
                {
                    Debug.Log("Old update came before the latest update! Throwing it away");
                    return;
                }
            }
        }

        _model._data.numPlayers = response.c;
        _model._data.prizePool = response.p;

        for (int ii = 0; ii < ranks.Count; ii++)
        {
            // Server ranks are 0-based and are made 1-based here, so the first entry becomes rank
            // 1.
            ranks[ii].r += 1;
            if (ranks[ii].IsCurrentPlayer())
            {
                if (!string.IsNullOrEmpty(DataPersister.instance._FacebookUserId))
                {
                    ranks[ii].f = DataPersister.instance._FacebookUserId;
                }
                _currentPlayerRank = ranks[ii];
                // The server score is kept for the staleness check, and the shown score is
                // replaced by the local confirmed plus pending score, which can be ahead of the
                // server.
                _model._lastUpdateScore = ranks[ii].s;
                ranks[ii].s = _keyToScore[_model._data.key] + _pendingPoints;
            }

            if (string.IsNullOrEmpty(ranks[ii].f))
            {
                ranks[ii].guestPicture = TournamentDataManagerModel.GetGuestPictureName(ranks[ii].g);
            }
            if (string.IsNullOrEmpty(ranks[ii].n))
            {
                ranks[ii].n = TournamentDataManagerModel.GetGuestName(ranks[ii].g);
            }
        }
        // Second half of ending mode: the first SetTournamentEndingMode call only sets the flag,
        // and the next accepted reply evaluates the player's rank.
        if (_tournamentEndingMode)
        {
            SetTournamentEndingMode();
        }
        _response = response;

        _newResponse = true;

        // e is the number of seconds remaining. The stored end time is moved earlier only when the
        // server's time is at least 10 seconds earlier. With a stored 12:00:00, a server time of
        // 11:59:30 replaces it, but 11:59:55 does not.
        if (response.e > 0)
        {
            DateTime endTime = (DateTime.UtcNow.AddSeconds(response.e)).ToLocalTime();
            if (_keyToEndTime.ContainsKey(_model._data.key) && endTime.AddSeconds(10) < _keyToEndTime[_model._data.key])
            {
                _keyToEndTime[_model._data.key] = endTime;
                TournamentGameUiFCE.instance.UpdateTime(endTime);
            }
        }
    }

    /// <summary>
    /// resetFirstLoad sets the phase back to first load, so the next reply takes server values
    /// again.
    /// </summary>
    public void LoadTournaments(bool resetFirstLoad = false)
    {
        if (resetFirstLoad)
        {
            _firstTournamentLoad = 1;
        }
        _model._timeLastTournamentRefresh = DateTime.Now;

        RemoteSaves.instance.GetTournaments(GotTournaments, _firstTournamentLoad != -1);
        if (_firstTournamentLoad == 1)
        {
            _firstTournamentLoadTime = Time.time;
            _firstTournamentLoad = 0;
        }
    }

    /// <summary>
    /// Keeps only tournaments valid for this game. If none remain, listeners get the empty array,
    /// _needTournamentsRefresh is set and _tournaments keeps its previous value.
    /// </summary>
    public void GotTournaments(Tournament[] allTournaments)
    {
        _needTournamentsRefresh = false;

        List<Tournament> tourneyList = new List<Tournament>();

        foreach (Tournament t in allTournaments)
        {
            if (t.IsTournamentValidForGame())
                tourneyList.Add(t);
        }

        Tournament[] tournaments = tourneyList.ToArray();
        if (tournaments == null || tournaments.Length == 0)
        {
            _needTournamentsRefresh = true;
            if (TournamentsUpdated != null)
            {
                TournamentsUpdated(tournaments);
            }
            return;
        }
        
        if (_firstTournamentLoadTime > 0)
        {
            float diff = Time.time - _firstTournamentLoadTime;
            TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.tournament)
            {
                sub1 = TrackingEventSub1.dialog,
                sub2 = TrackingEventSub2.lobby,
                sub5 = TrackingEventSub5.tournament_load_time.ToString(),
                cnt = 1,
                val = diff
            });
            _firstTournamentLoadTime = -1;
        }

        for (int i = 0; i < tournaments.Length; i++)
        {
            Tournament t = tournaments[i];
            // On the first load the server's score, bet and rank are taken as authoritative.
            // Scored tournaments get their end time registered, so final scores still post after a
            // restart.
            if (_firstTournamentLoad == 0)
            {
                if (!_keyToScore.ContainsKey(t.key))
                {
                    _keyToScore.Add(t.key, (ObscuredDouble)t.yourScore);
                    if (t.yourScore > 0)
                    {
                        if (!_keyToEndTime.ContainsKey(t.key))
                        {
                            _keyToEndTime.Add(t.key, t.endTime);
                        }
                    }
                }
                else
                {
                    _keyToScore[t.key] = t.yourScore;
                }

                if (!_keyToBetAmount.ContainsKey(t.key))
                {
                    _keyToBetAmount.Add(t.key, (ObscuredDouble)t.yourBet);
                }
                else
                {
                    _keyToBetAmount[t.key] = t.yourBet;
                }

                if (!_keyToRank.ContainsKey(t.key))
                {
                    _keyToRank.Add(t.key, t.yourRank);
                }
                else
                {
                    _keyToRank[t.key] = t.yourRank;
                }
            }
            else
            {
                // On later loads the local values override the server's, because unposted local
                // progress can be ahead of it. New keys start at score 0 and bet 0, and their rank
                // is set to numPlayers.
                if (_keyToScore.ContainsKey(t.key))
                {
                    t.yourScore = _keyToScore[t.key];
                }
                else
                {
                    _keyToScore.Add(t.key, 0);
                }


                if (_keyToBetAmount.ContainsKey(t.key))
                {
                    t.yourBet = _keyToBetAmount[t.key];
                }
                else
                {
                    _keyToBetAmount.Add(t.key, 0);
                }

                if (_keyToRank.ContainsKey(t.key))
                {
                    t.yourRank = _keyToRank[t.key];
                }
                else
                {
                    _keyToRank.Add(t.key, (long)t.numPlayers);
                }
            }
        }

        _firstTournamentLoad = -1;
        _tournaments = tournaments;
        
        if (TournamentsUpdated != null)
        {
            TournamentsUpdated(tournaments);
        }
    }

    /// <summary>
    /// The loop does not stop at the first match, so each live tournament valid for the current
    /// theme is started in turn, and the last one stays current.
    /// </summary>
    public void PotentiallyStartTournament()
    {        
        if (_tournamentActive == false &&
            UiManager.instance != null && UiManager.instance._themeConfig != null &&
            UiManager.instance.InSlotMachine && 
            UiManager.instance._enterTournament &&
            _tournaments != null && _tournaments.Length > 0)
        {
            for (int ii = 0; ii < _tournaments.Length; ii++)
            {
                if (_tournaments[ii].endTime > DateTime.Now && _tournaments[ii].IsTournamentValidForTheme(UiManager.instance._themeConfig._id))
                {
                    StartTournament(_tournaments[ii]);
                }
            }
        }
    }

    /// <summary>
    /// Clears all per-key state. A reload is requested only if a load has already completed; on
    /// first start the usual load path handles it.
    /// </summary>
    private void DataLoaded(PersistedData data)
    {
        _keyToEndTime.Clear();
        _keyToBetAmount.Clear();
        _keyToRank.Clear();
        _keyToScore.Clear();
        _keyToTournamentStatistic.Clear();

        _unclaimedTournamentResults.Clear();
        RemoteSaves.instance.ResetData();

        if (_firstTournamentLoad == -1)
        {
            LoadTournaments(true);
        }
    }

    private void GotTuningData(TuningData data)
    {
    }

    /// <summary>
    /// Works as a two-step toggle. The first call only sets the flag. The next call, made from
    /// TournamentScoreResponse, compares rank to player count and clears the flag. With 80 players
    /// the threshold is 0.15; rank 10 gives 0.125, which is below it, so forced score posts drop to
    /// every 5 seconds.
    /// </summary>
    public void SetTournamentEndingMode()
    {
        if (_tournamentEndingMode && _currentPlayerRank != null)
        {
            float rank = (float)(_currentPlayerRank.r);
            float percent = .25f;
            if (_model._data.numPlayers > 100)
            {
                percent = .1f;
            }
            else if (_model._data.numPlayers > 50)
            {
                percent = .15f;
            }
            else if (_model._data.numPlayers > 20)
            {
                percent = .2f;
            }

            float currentPercent = 0;
            if (_model._data.numPlayers > 0)
            {
                currentPercent = (rank / _model._data.numPlayers);
            }
            if (currentPercent < percent)
            {
                _forceUpdateTime = 5;
            }

            _tournamentEndingMode = false;
        }
        else
        {
            Debug.Log("TV2: Setting tournament ending mode!");
            _tournamentEndingMode = true;    
        }
    }

    /// <summary>
    /// Rank divided by one less than the player count; rank 1 of 11 players gives 0.1. Returns -1
    /// when there is no data, no players or no rank.
    /// </summary>
    public float YourRankPercent()
    {
        float percent = -1;
        if (_model._data != null && _model._data.numPlayers > 0 && _currentPlayerRank != null)
        {
            percent = (float)(_currentPlayerRank.r / (_model._data.numPlayers - 1.0f));
        }
        return percent;
    }

    public int NumPlayersInTournament()
    {
        if (_model._data != null && _model._data.numPlayers > 0)
        {
            return (int)_model._data.numPlayers;
        }
        return 0;
    }
    
    /// <summary>
    /// _data must be set before AddPointsToModel, which refuses to run without model data. Joining
    /// also resets the bet index to 0 and ends with PostFirstScore, which needs the key
    /// GotTournaments put in _keyToScore.
    /// </summary>
    public void StartTournament( Tournament data)
    {
        _data = data;

        AddPointsToModel(0, true);
        
        _response = null;
        Debug.Log("TV2: Joining tournament: " + _data.key + " Info: " + _data.ToString());

        _tournamentEndingMode = false;
        _tournamentActive = true;
        _forceUpdateTime = TournamentDataManagerModel.SEND_SCORE_TIME;
        _waitTimeAfterFirstScore = 2.5f;

        if (TournamentGameUiFCE.instance != null)
        {
            TournamentGameUiFCE.instance.UpdateUi(null);
        }

        SlotMachine.instance.ChangeBetIndex(0, false);

        PostFirstScore();
    }

	/// <summary>
	/// Shows the identity screen only when the player can play at the minimum bet, has no Facebook
	/// user id, and the last showing was more than 20 hours ago.
	/// </summary>
	public void PotentiallyShowFacebookIdentityScreen() 
	{
		if (CanPlayInTournament(true) &&
			string.IsNullOrEmpty(DataPersister.instance._FacebookUserId) &&
			_lastTimeShownFacebookConnectDialog.AddHours(20) < DateTime.Now)
		{
            UiManager.instance.ShowTournamentFacebookIdentityScreen();
		}
	}

    public bool IsTournamentLiveOnTheme(string id)
    {
        if (_tournaments != null && _tournaments.Length > 0)
        {
            for (int ii = 0; ii < _tournaments.Length; ii++)
            {
                if (_tournaments[ii].endTime > DateTime.Now && _tournaments[ii].IsTournamentValidForTheme(id))
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// When includeProgressive is true, the result is just the active flag; otherwise a progressive
    /// current tournament counts as not active.
    /// </summary>
    public bool TournamentActive(bool includeProgressive = true)
    { 
        return _tournamentActive && (includeProgressive || !_data.IsProgressiveTournament());
    }

    public bool ProgressiveTournamentActive()
    {
        return TournamentActive(true) && _data.IsProgressiveTournament();
    }

    /// <summary>
    /// Passing checkBetAmount also requires the tournament minimum bet to map to a bet index.
    /// </summary>
    public bool CanPlayInTournament(bool checkBetAmount = false)
    {
        if (_data == null || _brain._slotMachine == null)
            return false;

        if (checkBetAmount && GetMinBetIndex() == -1)
            return false;

        return !IsTournamentLocked() && _tournamentActive;
    }

    public bool IsTournamentLocked()
    {
        return Brain.instance._xp._expLevel < _model._data.GetLockLevel();
    }
    
    public bool HasBetInTournament()
    {
        return _data != null && _keyToBetAmount != null && _keyToBetAmount.ContainsKey(_data.key) &&
               _keyToBetAmount[_data.key] > 0;
    }

    public bool IsBettingInTournament(bool includeProgressive = false)
    {
        return TournamentActive(includeProgressive) && !IsTournamentLocked() &&
               _brain._slotMachine._model.GetBetAmount(false) >= _data.minBetAmount;
    }

    public bool IsTournamentKeyStillValid(string key)
    {
        return _data != null && !String.IsNullOrEmpty(key) && _data.key.Equals(key);
    }

    /// <summary>
    /// Points per coin at the tournament minimum bet; a minimum of 50 gives 2.
    /// </summary>
    public double GetTournamentPointRatio()
    {
        return 100.0 / GetMinBetAmount();
    }

    public double GetTournamentPointsRatioGuam()
    {
        return 100.0 / GetMinBetAmount();       
    }

    /// <summary>
    /// During free spins with Guam-style points, a point payout is turned back into coins. With a
    /// minimum bet of 50, a payout of 200 becomes 100.
    /// </summary>
    public double CheckPointsToCoinsGuam(double payout)
	{
        if (GuamStyleTournamentPoints() && SlotMachine.instance._model._isFreeSpinning)
		{
		    return payout / GetTournamentPointsRatioGuam();
		}
		return payout;
	}

	/// <summary>
	/// Returns a bet index below the tournament minimum: the current index if it is already below,
	/// otherwise the index just under the minimum. With a minimum at 4 and a current index of 6,
	/// the result is 3. A minimum at or below 0, including -1 for none, is raised to 1, so the
	/// result is 0.
	/// </summary>
	public int GetNonValidTournamentBet()
	{
		int betIndex = _brain._slotMachine._model._currentBetAmountIndex;
		int minBetIndex = GetMinBetIndex();
		// Quick out
		if (betIndex < minBetIndex)
		{
			return betIndex;
		}
        if (minBetIndex <= 0)
        {
            Debug.LogError("MIN BET INDEX IS 0!");
            minBetIndex = 1;
        }

		return minBetIndex - 1;
	}

    /// <summary>
    /// Exact match only; returns -1 when no bet equals the value.
    /// </summary>
    public int GetBetIndexForValue(double value)
    {
		double[] bets = _brain._slotMachine._model._betAmounts;

		for (int ii = 0; ii < bets.Length; ii++)
		{
			if (bets[ii] == value)
			{
                return ii;
			}
        }
        return -1;
    }

    /// <summary>
    /// Returns the first bet, in array order, that is at least betAmount, or the last bet when none
    /// is.
    /// </summary>
    public double GetValidBet(double betAmount)
    {
		double[] bets = _brain._slotMachine._model._betAmounts;

		for (int ii = 0, length = bets.Length; ii < length; ii++)
		{
			if (bets[ii] >= betAmount)
            {
				return bets[ii];
            }
        }
		return bets[bets.Length - 1];
    }

    /// <summary>
    /// Midpoint between the minimum index and the last index. With a minimum of 3 and 10 bets, (9 +
    /// 3) / 2 gives 6. The minimum itself is returned when it is 0 or too close to the top.
    /// </summary>
    public int GetMidBetIndex()
    {
        double[] bets = _brain._slotMachine._model._betAmounts;
        int mi = GetMinBetIndex();
        int ma = bets.Length - 1;

        if (mi + 1 >= ma || mi == 0)
        {
            Debug.LogError("Bad bet index data in get mid index function. Min: " + mi + " Max: " + ma);
            return mi;
        }
        return Mathf.CeilToInt((ma + mi) / 2);
    }

    /// <summary>
    /// Scans from the highest bet down and returns either the exact minimum, or the bet that
    /// straddles it from above. With bets 10, 20, 50 and 100 and a minimum of 30, index 2 (50) is
    /// returned. A minimum below every bet or above every bet gives -1.
    /// </summary>
    public int GetMinBetIndex()
    {
		if (_brain != null && _brain._slotMachine != null && _brain._slotMachine._model != null && _brain._slotMachine._model._betAmounts != null)
		{
			double[] bets = _brain._slotMachine._model._betAmounts;

			if (_data != null && _data.minBetAmount > 0)
			{
				for (int ii = bets.Length - 1; ii >= 0; ii--)
				{
					if (bets[ii] == _data.minBetAmount)
					{
						Debug.Log("TBI: Returning min bet index ! " + ii + " Tourney: " + _data.theme + " " + _data.ToString());
						return ii;
					}
					if (ii != 0 && bets[ii] > _data.minBetAmount && bets[ii - 1] < _data.minBetAmount)
					{
		                Debug.Log("TBI: No exact bet amount found"); 
						return ii;
					}
				}
			}
		}
        return -1;
    }

	/// <summary>
	/// Without a valid minimum, this logs an error and falls back to the largest bet.
	/// </summary>
	public double GetMinBetAmount()
	{
	    if (_data != null && _data.minBetAmount > 0)
	    {
	        return GetValidBet(_data.minBetAmount);
	    }
	    Debug.LogError("Nooooo! No data to get min bet amount or min bet amount is not valid!");
	    double[] bets = _brain._slotMachine._model._betAmounts;
	    return bets[bets.Length - 1];
    }

    public String GetTournamentShardNumber()
    {        
        if (_model._data != null)
        {
            return Tournament.GetShardFromKey(_model._data.key);
        }
        return string.Empty;
    }

    /// <summary>
    /// Guam-style points need big-win points on the tournament, a spin result tagged with a
    /// tournament key, and a bet that qualifies for the tournament.
    /// </summary>
    public bool GuamStyleTournamentPoints() 
	{
        return _data != null && _data.bigWinPoints > 0 && SlotMachine.instance._model._currentSpinResultSummary != null
               && !String.IsNullOrEmpty(SlotMachine.instance._model._currentSpinResultSummary._tournamentKey) 
               && IsBettingInTournament();
	}

    /// <summary>
    /// With checkBet true, this is 0 unless the player is betting in a tournament, progressive ones
    /// included. A bet of 100 with betAnte 0.1 gives 10.
    /// </summary>
    public double GetBetAnteAmount(double betAmount, bool checkBet = true)
    {
        if (_data != null)
        {
            if (!checkBet || IsBettingInTournament(true))
            {
                return betAmount * _data.betAnte;
            }
        }
        return 0;
    }

    public bool ShouldGiveTournamentGemsOnReels()
    {
        return _data != null && _data.gemsOnReels > 0 && IsBettingInTournament();
    }

    /// <summary>
    /// Reel points come from the last bet times gemsOnReels, rounded up before the model converts
    /// them; a tournament without reel gems gives 0.
    /// </summary>
    public double GetReelTournamentPointAmount()
    {
        return _data == null || _data.gemsOnReels <= 0 ? 0.0 : TournamentDataManagerModel.GetBonusReelPointsForBet(Mathf.Ceil((float)SlotMachine.instance._model._lastBetAmount * _data.gemsOnReels));
    }

    public double GetBigWinTournamentPointAmount()
    {
        return 1000;
    }

	/// <summary>
	/// A score goes out only when the player is in an active tournament and has bet in it: a final
	/// post with the results screen at the true end, or a normal post otherwise. Then all
	/// per-tournament session state is reset. The final reply is keyed by response.key, so clearing
	/// _data here does not lose it.
	/// </summary>
	public void EndTournament(bool endOfTournament)
	{
        Debug.Log("TBI: ENDING TOURNAMENT!");
        if (_tournamentActive && GetBetScore() > 0)
        {
            if (endOfTournament)
            {
                PostFinalScore();
                UiManager.instance.ShowTournamentResultsScreen(null, TrackingEventSub5.end_tournament);
            }
            else
            {
                PostTournamentScore();
            }
        }
        TournamentGameUiFCE.EndTournament();

        _tournamentActive = false;
	    _tournamentEndingMode = false;
        _data = null;
        _model._data = null;
        _model._payouts = null;
        _response = null;
        _newResponse = false;
        _currentPlayerRank = null;
	    _model._lastSentScore = -1;
        _model._lastSentBet = -1;
        _model._lastUpdateScore = 0;
    }

    /// <summary>
    /// The flag is set before posting so leaderboard replies still in flight are dropped. Pushing
    /// the gift-check time forward stops Update from posting another final score straight away.
    /// </summary>
    public void PostFinalScore()
    {
		_awaitingFinalResponse = true;
        PostTournamentScore(true);
        _checkTournamentEndForGiftsTime = Time.time + TournamentDataManagerModel.TIME_BETWEEN_CHECK_ENDED_TOURNAMENTS;
    }

    /// <summary>
    /// A theme matches either a tournament's main theme exactly or, in lower case, one of its
    /// supported theme ids.
    /// </summary>
    public bool TournamentForThemeExists(string theme)
    {
        if (_tournaments == null || _tournaments.Length == 0)
        {
            return false;
        }

        for (int ii = 0; ii < _tournaments.Length; ii++)
        {
            if (theme.Equals(_tournaments[ii].theme))
            {
                return true;
            }
            if (_tournaments[ii].supportedThemeIds.ContainsKey(theme.ToLower()))
            {
                return true;
            }
        }
        return false;
    }

    public Tournament TryGetProgressiveTournament(string theme)
    {
        if (_tournaments == null || _tournaments.Length == 0)
        {
            return null;
        }

        for (int ii = 0; ii < _tournaments.Length; ii++)
        {
            if (_tournaments[ii].supportedThemeIds != null && _tournaments[ii].supportedThemeIds.ContainsKey(theme.ToLower())
                && _tournaments[ii].IsProgressiveTournament())
            {
                return _tournaments[ii];
            }
        }
        return null;
    }

    /// <summary>
    /// Seconds until the earliest registered end time; negative once that time has passed, and -1
    /// when none are registered.
    /// </summary>
    public int SecondsUntilNotif()
    {
        if (_keyToEndTime == null || _keyToEndTime.Count == 0)
        {
            return -1;
        }

        DateTime minDateTime = DateTime.MinValue;
        foreach (var kvp in _keyToEndTime)
        {
            if (minDateTime == DateTime.MinValue || kvp.Value < minDateTime)
            {
                minDateTime = kvp.Value;
            }
        }

        int seconds = (int) minDateTime.Subtract(DateTime.Now).TotalSeconds;
        return seconds;
    }

	/// <summary>
	/// A key containing "-pj-" is classed as progressive, any other non-empty key as a normal
	/// tournament, and an empty key gives null.
	/// </summary>
	internal static string GetTournamentTypeForKey(string tourneyKey)
	{
		if (tourneyKey.IsEmpty())
			return null;
		else if (tourneyKey.Contains("-pj-"))
			return "progressive";
		return "tournament";
	}
}
