/*
 * Drives the tournament sidebar shown during slot play, showing or hiding the tournament panel
 * when the slot machine loads or is about to be disabled. Every 20 frames it rebuilds the overlay,
 * which dims the reels and shows a bet or level prompt whenever the player is not betting in an
 * active tournament. Leaderboard responses arrive through UpdateUi, which passes ranks to the
 * ranking section and fills in the prize pool, player count and countdown. When the countdown
 * finishes, its callback ends the tournament through the data manager. While both the points-mode
 * check and the betting check hold, Update swaps the tournament info area and the per-bet gem
 * points area every five seconds. The static instance is set in Awake, so the static EndTournament
 * only acts once a component has woken.
 */
using UnityEngine;
using Holoville.HOTween;

public class TournamentGameUiFCE : MonoBehaviour 
{
	/// <summary>
	/// GetFacebookPicFilename fills {0} with a Facebook user id; the large variant differs only in
	/// the picture type query.
	/// </summary>
	public static string FACEBOOK_URL = "http://graph.facebook.com/{0}/picture?type=square";
	public static string FACEBOOK_URL_LARGE = "http://graph.facebook.com/{0}/picture?type=large";
	/// <summary>
	/// Both bet prompts format the minimum bet with N0, so 25000 shows as 25,000 in an English
	/// culture; UpdateSidebarOverlay picks one depending on whether the player has bet before.
	/// </summary>
	public const string BET_TO_GAIN_RANK_TEXT = "Bet {0:N0} or higher to chase TOURNAMENT PRIZES!";
	public const string BET_TO_JOIN_TEXT = "Bet {0:N0} or higher to chase TOURNAMENT PRIZES!";
	public const string LEVEL_TO_JOIN_TEXT = "Reach level {0} to chase TOURNAMENT PRIZES!";
	public const string WAITING_FOR_TOURNAMENT = "No TOURNAMENT currently active on this machine.";

	public static string GetFacebookPicFilename(string facebookId, bool large = false)
	{
		return string.Format(large ? FACEBOOK_URL_LARGE : FACEBOOK_URL, facebookId);
	}

	/// <summary>
	/// Set in Awake to the last component woken; the static EndTournament does nothing while it is
	/// null.
	/// </summary>
	public static TournamentGameUiFCE instance;

	public TournamentGameUiRankingSection _rankingSection;

	public RectTransform 		_tournamentParent;
	public GameObject 			_tournamentPanel;
	public TextBoxProxy 		_tournamentPlayers;		
	public TextBoxProxy 		_tournamentPrizePool;
	public CountdownTimer      	_tournamentTime;

	public Vector3 _normalReelPos;
	public Vector3 _tournamentReelsPos;

	public GameObject _progressivePanel;
	public JackpotCounter _progressiveCounter;

	public GameObject _tournamentInfoArea;
	public GameObject _gemInfoArea;
	public TextBoxProxy _spinText;
	public TextBoxProxy _bonusText;
	public TextBoxProxy _bigWinText;
	/// <summary>
	/// Time.time of the last swap between the gem area and the tournament area; Update compares
	/// against it so the areas swap at most once every five seconds.
	/// </summary>
	float _lastInfoToggle = 0;

	public static void EndTournament()
	{
		if (instance != null)
		{
			instance.ResetUI();
		}
	}
	
	/// <summary>
	/// Zeroes the visible counters, resets the countdown, destroys the ranking slots and hides the
	/// panel, leaving the UI ready for the next tournament's UpdateUi.
	/// </summary>
	void ResetUI()
	{
		_tournamentPrizePool.text = "0";
		_tournamentPlayers.text = "0";
		_tournamentTime.Reset();
		_rankingSection.ResetUi();
		HideTournamentInformationSection();
	}

	/// <summary>
	/// Awake this instance.
	/// </summary>
	void Awake()
	{
		instance = this;
	}

	/// <summary>
	/// Unity runs Start before the first Update, so this cache is set before UpdateSidebarOverlay
	/// reads it.
	/// </summary>
	TournamentDataManager _tdm;

	public PrizePoolSlideout _prizePoolSlideout;
	public CanvasGroup _slotsGroup;
	public Transform _overlay;
	public TextBoxProxy _overlayText;

	/// <summary>
	/// Start this instance.
	/// </summary>
	void Start()
	{
		_tdm = TournamentDataManager.instance;

		// These subscriptions are removed in OnDestroy so the slot machine stops calling into a
		// destroyed component.
		SlotMachine.instance.OnLoad += OnSlotMachineLoad;
		SlotMachine.instance.OnBeforeDisable += OnSlotMachineBeforeDisable;
	}

	/// <summary>
	/// Raises the slot machine before disable event.
	/// </summary>
	void OnSlotMachineBeforeDisable()
	{
		if (_progressivePanel != null)
		{
			_progressivePanel.SetActive(false);
		}
		HideTournamentInformationSection();
	}

	/// <summary>
	/// Raises the destroy event.
	/// </summary>
	void OnDestroy()
	{
		SlotMachine.instance.OnLoad -= OnSlotMachineLoad;
		SlotMachine.instance.OnBeforeDisable -= OnSlotMachineBeforeDisable;
	}

	/// <summary>
	/// Raises the slot machine load event.
	/// </summary>
	void OnSlotMachineLoad()
	{
		// Closes any open prize pool slideout without animation, so a freshly loaded machine
		// starts with it collapsed.
		_prizePoolSlideout.HideImmediate();

		// try to start the tournament if it's time
		TournamentDataManager.instance.PotentiallyStartTournament();

		// For non-progressive tournaments, the panel (and, when tuning data asks for it, the bet
		// dialog) appears only if the player can play. Progressive tournaments hide the panel and
		// attach the jackpot counter to the tournament key instead.
		if (!TournamentDataManager.instance.ProgressiveTournamentActive())
		{
			if (TuningDataManager._data != null && TournamentDataManager.instance.CanPlayInTournament())
			{
				if (TuningDataManager._data.showTourneyBetInterstitial)
				{
					UiManager.instance.ShowTournamentBetDialog();
				}

				ShowTournamentInformationSection();
			}
			else
			{
				HideTournamentInformationSection();
			}

			TournamentDataManager.instance.PotentiallyShowFacebookIdentityScreen();
		}
		else
		{
			HideTournamentInformationSection();

			if (_progressiveCounter != null)
			{
				JackpotCounterManager.instance.SetCounter(TournamentDataManager._data.key, _progressiveCounter, -1d);
			}
		}
	}

	/// <summary>
	/// Update this instance.
	/// </summary>
	void Update()
	{
		// Throttled to one overlay refresh every 20 frames (frames 20, 40, 60 and so on), and only
		// while the UI manager reports that the slot machine is open.
		if (Time.frameCount % 20 == 0 && UiManager.instance != null && UiManager.instance.InSlotMachine)
		{
			UpdateSidebarOverlay();
		}

		// Once five seconds have passed since the last SetGemAreaEnabled call, flips the gem
		// area's active state; the flip itself restarts the timer.
		if (ValidGuamBet())
		{
			if ((Time.time - _lastInfoToggle) >= 5)
			{
				SetGemAreaEnabled(!_gemInfoArea.gameObject.activeSelf);
			}
		}
	}

	/// <summary>
	/// Re-evaluates after a bet change: a qualifying bet shows the gem area with refreshed points,
	/// otherwise the tournament area comes back.
	/// </summary>
	public void OnBetButtonPressed()
	{
		SetGemAreaEnabled(ValidGuamBet());
	}

	/// <summary>
	/// True only when the tournament uses Guam-style points and the current bet counts as betting
	/// in the tournament; gates both the gem area and its periodic toggle.
	/// </summary>
	bool ValidGuamBet()
	{
		return (TournamentDataManager.instance.GuamStyleTournamentPoints() && TournamentDataManager.instance.IsBettingInTournament());
	}

	/// <summary>
	/// Shows the tournament information section.
	/// </summary>
	public void ShowTournamentInformationSection()
	{
		// Showing and hiding both close the prize pool slideout, so it never stays open across a
		// panel change; nothing happens if no panel is assigned.
		if (_tournamentPanel != null)
		{
			_tournamentPanel.SetActive(true);
			_prizePoolSlideout.Hide();
		}
	}

	/// <summary>
	/// Hides the tournament information section.
	/// </summary>
	public void HideTournamentInformationSection()
	{
		if (_tournamentPanel != null)
		{
			_tournamentPanel.SetActive(false);
			_prizePoolSlideout.Hide();
		}
	}

	/// <summary>
	/// Picks the overlay state. With no active tournament, the tournament parent is hidden and the
	/// overlay stays visible with empty text. In an active tournament, a player betting in it gets
	/// no overlay, an eligible player who is not betting gets a minimum bet prompt, and an
	/// ineligible player gets the level prompt.
	/// </summary>
	public void UpdateSidebarOverlay()
	{
		bool visible = true;
		string text = string.Empty;

		if (_tdm.TournamentActive())
		{
			_tournamentParent.gameObject.SetActive(true);
			if (_tdm.CanPlayInTournament())
			{
				if (_tdm.IsBettingInTournament())
				{
					visible = false;
				}
				else if (_tdm.HasBetInTournament())
				{
					text = string.Format(BET_TO_GAIN_RANK_TEXT, _tdm.GetMinBetAmount());
				}
				else
				{
					text = string.Format(BET_TO_JOIN_TEXT, _tdm.GetMinBetAmount());
				}
			}
			else
			{
				_rankingSection._loadingSlot.gameObject.SetActive(false); // hide the loading message
				text = string.Format(LEVEL_TO_JOIN_TEXT, TournamentDataManager._data.GetLockLevel());
			}
		}
		else
		{
			_tournamentParent.gameObject.SetActive(false);
		}

		UpdateSidebarOverlay(visible, text);
	}

	/// <summary>
	/// Shows exactly one of the two areas. Point texts are refreshed only when the gem area becomes
	/// visible, and every call restarts the five-second toggle timer.
	/// </summary>
	public void SetGemAreaEnabled(bool enabled)
	{
		if (enabled)
		{
			SetBonusGemData();
		}
		
		_tournamentInfoArea.SetActive(!enabled);
		_gemInfoArea.SetActive(enabled);

		_lastInfoToggle = Time.time;
	}

	public void SetBonusGemData()
	{
		// Reads the bet fresh from the slot model on each call; each point category is derived
		// from that bet and shown with thousands separators.
		double bet = SlotMachine.instance._model.GetBetAmount(false);
		double normalPoints = TournamentDataManagerModel.GetNormalPointsForBet(bet);
		double bonusPoints = TournamentDataManagerModel.GetBonusReelPointsForBet(bet);
		double bigWinPoints = TournamentDataManagerModel.GetBigWinPointsForBet(bet);

		_spinText.text = normalPoints.ToString("N0");
		_bonusText.text = bonusPoints.ToString("N0");
		_bigWinText.text = bigWinPoints.ToString("N0");
	}

	/// <summary>
	/// A null response still refreshes the non-ranking fields, while a null response or null rank
	/// list leaves the ranking slots untouched. Progressive tournaments skip everything after the
	/// ranking update.
	/// </summary>
	public void UpdateUi(LeaderboardResponse response)
	{
		if (response != null && response.r != null)
		{
			_rankingSection.UpdateUi(response.r);
		}

		var data = TournamentDataManager._data;
		if (data != null)
		{
			if (!data.IsProgressiveTournament())
			{
				// When there is no leaderboard yet but the player is eligible, the loading slot
				// stands in for the player's row.
				if (response == null && TournamentDataManager.instance.CanPlayInTournament())
				{
					_rankingSection._loadingSlot.gameObject.SetActive(true);
				}

				_tournamentPrizePool.text = data.prizePool.ToString("N0");

				// Uses the response's count c when it is positive; with no response or a count of
				// zero or less, falls back to numPlayers stored on the tournament data.
				if (response != null && response.c > 0)
				{
					_tournamentPlayers.text = response.c.ToString("N0");
				}
				else
				{
					_tournamentPlayers.text = data.numPlayers.ToString("N0");
				}

				// Each call restarts the countdown from the tournament's start and end times; when
				// it runs out, OnTimerFinished ends the tournament and hides the panel.
				_tournamentTime.StartTimer(data.startTime, data.endTime, OnTimerFinished);
				ShowTournamentInformationSection();
			}
		}
	}

	void OnTimerFinished()
	{
		TournamentDataManager.instance.EndTournament(true);
		HideTournamentInformationSection();
	}

	public Transform GetPointsHitTransform()
	{
		return _rankingSection.GetPointsHitTransform();
	}

	public void ConnectedToFacebook(string fbId)
	{
	}

	public void ShowPaytablePage()
	{
		// Uses the progressive layout while a progressive tournament is active, otherwise the
		// standard tournament layout.
		var layout = TournamentDataManager.instance.ProgressiveTournamentActive() ? PaytablePage.Layout.ProgressiveTournament : PaytablePage.Layout.Tournament;
		UiManager.instance.ShowPaytable(layout, 0, false);
	}

	public void TryShowPaytablePage()
	{
		// Opens the paytable only when CanPlayInTournament(true) holds; otherwise the press does
		// nothing.
		if (TournamentDataManager.instance.CanPlayInTournament(true))
			ShowPaytablePage();
	}

	public void UpdateSidebarOverlay(bool visible, string text)
	{
		// A visible overlay dims the slots group to 30% opacity, and a hidden one restores full
		// opacity. The text is set in both cases, so an empty string clears a stale prompt.
		_slotsGroup.alpha = visible ? 0.3f : 1f;
		_overlay.gameObject.SetActive(visible);
		_overlayText.text = text;
	}

	public void SetData(LeaderboardResponse response, Tournament data)
	{
		if (data == null)
		{
			FC.Debug.LogError("Null data in TournamentGameUiTopBar.SetData!");
			return;
		}
	}

	void CalculateTournamentEndingPercent()
	{
	}

	/// <summary>
	/// Updates the time.
	/// </summary>
	/// <param name="newTime">New time.</param>
	public void UpdateTime(System.DateTime newTime)
	{
		_tournamentTime.UpdateTime(newTime);
		CalculateTournamentEndingPercent();
	}

	public void UpdatePlayerScore(double score)
	{
		_rankingSection.UpdatePlayerScore(score);
	}

	public void SetMessageBarData(int numPlayers, double prizePool, string timeLeft)
	{
		_tournamentPlayers.text = numPlayers.ToString("N0");
		_tournamentPrizePool.text = prizePool.ToString("N0");
	}

	public void InfoButtonPressed()
	{
		// Opens or closes the prize pool slideout; showing or hiding the tournament panel also
		// closes it.
		_prizePoolSlideout.Toggle();
	}
}
