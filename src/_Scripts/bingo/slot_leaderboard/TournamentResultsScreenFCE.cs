/*
 * Shows a player's tournament result. Unless a score was set beforehand, it waits for the final
 * score from the tournament data manager, then fills in the theme, prize amounts, points, rank and
 * the player's photo or guest image. A final result must be claimed: the claim coroutine collects
 * the coin and XP gifts, grants them through the credit and experience systems, confirms each gift
 * and hides the window. Closing sends a tracking event, can open the ranking screen, and removes
 * the tournament from the manager's checking list.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DarkTonic.MasterAudio;
using System;

public class TournamentResultsScreenFCE : FullScreenWindow 
{
	public static TournamentResultsScreenFCE instance = null;
	
	// Player data section
	public RawImage _fbImage;
	public TextBoxProxy _playerName;

	// Tournament data
	public TextBoxProxy _coinWinnings;
	public TextBoxProxy _coinWinningsDescription;
	public TextBoxProxy _expWinnings;
	public TextBoxProxy _expWinningsDescription;
	public TextBoxProxy _pointsText;
	public TextBoxProxy _rankText;
	public TextBoxProxy _debugText;

	public TreasurePrizeAnimator _coinAnimator;
	public TreasurePrizeAnimator _expAnimator;

	public GameObject _calculatingResultsText;
	public GameObject _highRankText;
	public GameObject _checkLaterText;

	public Transform _coinTransform;
	public Transform _xpTransform;

	// Loading section
	public GameObject _dataLoadedSection;
	public GameObject _dataLoadingSection;

	// Buttons
	public TextBoxProxy _continueButtonText;
	public TextBoxProxy _rankingButtonText;
	public GameObject _closeButton;
	
	// Theme data
	public RawImage _themeImage;
	public TextBoxProxy _themeName;

	public RectTransform _guestContainer;
	public Image _guestImage;

	/// <summary>
	/// Static, so a score set through SetData persists across instances of this screen.
	/// </summary>
	private static TournamentUserScore _data;
	public bool _coinsSpewing;
	private bool _showResults;
	public bool _xpSpewing;
	/// <summary>
	/// When true the screen may be dismissed by tap or close button; it is false while a final
	/// result waits for its reward claim.
	/// </summary>
	private bool _canClose;
	/// <summary>
	/// Guards the claim buttons so only one claim coroutine runs; it is restored only when claiming
	/// finds no data.
	/// </summary>
	private bool _buttonsActive;
	private FreeGifts _coinGift;
	private FreeGifts _xpGift;

	public override void Start()
	{
		instance = this;
		_debugText.gameObject.SetActive(false);
		
		_dataLoadedSection.gameObject.SetActive(false);
		_dataLoadingSection.gameObject.SetActive(true);
		_closeButton.gameObject.SetActive(false);

		_buttonsActive = true;

		base.Start();
		DoneLoading();
	}

	protected override void AfterShow()
	{
		if (_data == null)
		{
			StartCoroutine(SetDataCor());
		}
		else
		{
			Initialize();
		}
	}

	public void SetData(TournamentUserScore data)
	{
		_data = data;
	}
	
	public void Initialize()
	{
		if (_data == null)
		{
			FC.Debug.LogError("BIG PROBLEM! DATA IS NULL!");
			return;
		}
		// A non-final score keeps the loading section up with the check-later text and allows
		// closing. A final score shows the results and blocks closing until rewards are claimed.
		if (!_data.final)
		{
			// Round isn't over yet, show some flavor text and a close button
			_canClose = true;
			_closeButton.gameObject.SetActive(true);
			_checkLaterText.gameObject.SetActive(true);
			_calculatingResultsText.gameObject.SetActive(false);
		}
		else
		{
			_canClose = false;
			_closeButton.gameObject.SetActive(false);

			// Round is over, send results and finish
			_dataLoadedSection.gameObject.SetActive(true);
			_dataLoadingSection.gameObject.SetActive(false);
			
			FCQuadSpriteDownload quadDl = _themeImage.GetComponent<FCQuadSpriteDownload>();
			if (quadDl == null)
			{
				quadDl = _themeImage.gameObject.AddComponent<FCQuadSpriteDownload>();
				quadDl._image = _themeImage;
			}

            // The theme icon is loaded only when a machine id is present, and the display name is
            // preferred over the lookup by id.
            if (!string.IsNullOrEmpty(_data.machine)) {
			quadDl.DownloadAndReplaceInternalTextureCacheToDisk(
				TournamentDataManagerModel.IconFilenameForTheme(_data.machine), DownloadRequestSource.TournamentsResults, null
				);

				_themeName.text = string.IsNullOrEmpty(_data.displayName) ? SlotMachineThemeConfig.GetThemeNameFromId(_data.machine) : _data.displayName;
			} else {
				FC.Debug.LogError("TournamentResultsScreenFCE Error: _data.machine is null");
			}

			// Classic builds show the bare number; the others put a sprite tag before the amount.
			if (GameSettings.instance._isClassic)
			{
				_coinWinnings.text = _data.coinPrize.ToString("N0");
			}
			else
			{
				_coinWinnings.text = "<sprite=0>" + _data.coinPrize.ToString("N0");
			}

			if (_coinWinningsDescription != null)
			{
				_coinWinningsDescription.text = (_data.coinPrize > 0) ? "COINS WON!" : "NO COINS WON";
			}
			
			if (GameSettings.instance._isClassic)
			{
				_expWinnings.text = _data.xpPrize.ToString("N0");
			}
			else
			{
				_expWinnings.text = "<sprite=0>" + _data.xpPrize.ToString("N0");
			}

			if (_expWinningsDescription != null)
			{
				_expWinningsDescription.text = (_data.xpPrize > 0) ? "XP WON!" : "NO XP WON";
			}

			// When nothing was won, both buttons are relabelled as plain close and results
			// actions.
			if (_data.coinPrize == 0 && _data.xpPrize == 0)
			{
				// If the user won nothing change the close button
				_continueButtonText.text = "Close Dialog";
				_rankingButtonText.text = "See Results";
			}

			// Set the data in the display			
			_playerName.text = TournamentDataManagerModel.GetGuestName(DataPersister.instance._data.guid);
			_pointsText.text = _data.score.ToString("N0");
			// The stored rank is passed plus one to the formatter, so a stored 0 is formatted as
			// 1.
			_rankText.text = string.Format("RANK {0}", TournamentDataManagerModel.GetEndedRank(_data.rank + 1, true));

			// One we used to get the profile icon - now using fb photo upload
			string facebookId = DataPersister.instance._FacebookUserId;
			if (!string.IsNullOrEmpty(facebookId))
			{
				// Set the data - same as slot, but bigger
				_guestContainer.gameObject.SetActive(false);
				
				_fbImage.gameObject.SetActive(true);
				FCQuadSpriteDownload quadDl2 = _fbImage.GetComponent<FCQuadSpriteDownload>();
				if (quadDl2 == null)
				{
					quadDl2 = _fbImage.gameObject.AddComponent<FCQuadSpriteDownload>();
					quadDl2._image = _fbImage;
				}
				quadDl2.DownloadAndReplaceExternalTextureCacheToMemory(TournamentGameUiFCE.GetFacebookPicFilename(facebookId, true));
				_playerName.text = DataPersister.instance._FirstName;
			}
			else
			{
				// Guest image
				_guestImage.sprite = TournamentDataManagerModel.GetGuestSprite(_data.guid);
			}
		}
	}
	
	IEnumerator SetDataCor()
	{
		DateTime startTime = DateTime.Now;
		bool changedText = false;
		// Waits until the manager exists, is no longer awaiting a final response and holds a final
		// score. After the wait limit it switches to the check-later message and enables closing
		// once, but keeps polling.
		while (TournamentDataManager.instance == null || TournamentDataManager.instance._awaitingFinalResponse || TournamentDataManager.instance._finalUserScore == null) 
		{ 
			yield return 1;
			if (!changedText && startTime.AddSeconds(TournamentDataManager.NUM_SECONDS_WAIT_FOR_DATA) < DateTime.Now )
			{
				_checkLaterText.gameObject.SetActive(false);
				_calculatingResultsText.gameObject.SetActive(false);
				_checkLaterText.SetActive(true);
				changedText = true;
				_canClose = true;
				_closeButton.gameObject.SetActive(true);
				
			}
		}
	
		SetData(TournamentDataManager.instance._finalUserScore);
		Initialize();
	}
	
	// Override this to end the screen - tapping will close, but tap-to-continue won't advance the view
	protected override bool Advance()
	{
		// Returns true to swallow the tap during a state transition or after starting the claim,
		// and false when closing is allowed.
		if (_inStateTransition)
		{
			return true;
		}

		if (_canClose)
		{
			return false;
		}
		else
		{
			ClaimRewards();
			return true;
		}		
	}

	void Close()
	{
		if (_canClose)
		{
			Hide();
		}
	}
	
	/// <summary>
	/// Both claim entry points clear _buttonsActive, so repeated taps start only one claim; the
	/// see-results variant also marks that the ranking screen should open on close.
	/// </summary>
	public void ClaimRewards()
	{	
		if (_buttonsActive)
		{
			_buttonsActive = false;
			StartCoroutine(ClaimRewardsCor());
		}
	}

	public void ClaimRewardsSeeResults()
	{
		if (_buttonsActive)
		{
			_buttonsActive = false;
			_showResults = true;
			StartCoroutine(ClaimRewardsCor());
		}
	}
		
	IEnumerator ClaimRewardsCor()
	{
		// Take the gifts, then show the ranking screen and close
		FC.Debug.Log("TournamentResultsScreen.ClaimRewardsCor: start");
		
		// With no score data the buttons are re-enabled so the player can try again.
		if (_data == null)
		{
			FC.Debug.LogWarning("TournamentResultsScreen.ClaimRewardsCor: error, _data is null");
			_buttonsActive = true;
			yield break;
		}
		
		// Remove from the checking list, or we will try to download the data and then this seena again
		TournamentDataManager.instance.RemoveTournamentFromCheckingList(_data.key, _data.final);

		// Gifts come from one of two sources. From the serialized gifts string, the first parsed
		// gift is treated as coins and the second as XP. From the gift list, prizeId 1001 becomes
		// the coin gift and 1002 the XP gift, with later matches replacing earlier ones.
		if (string.IsNullOrEmpty(_data.gifts))
		{
			if (_data.giftList != null && _data.giftList.Count > 0)
			{
				for (int i = 0; i < _data.giftList.Count; i++)
				{
					if (_data.giftList[i].prizeId == 1001)
					{
						_coinGift = _data.giftList[i];
					} 
					else if (_data.giftList[i].prizeId == 1002)
					{
						_xpGift = _data.giftList[i];
					}
				}
			}
			else
			{
				FC.Debug.Log("TournamentResultsScreen: No gifts in list!");
			}
		}
		else
		{
			FreeGiftResponse giftObj = _data.ParseGifts();
			_coinGift = giftObj.freeGifts[0];
			_xpGift = giftObj.freeGifts[1];
		}
		
		// Spew everything out
		if (_coinGift != null || _xpGift != null)
		{
			// Nothing is granted unless every gift that is present is claimable; a missing gift
			// does not block the other.
			if ( (_coinGift == null || FreeGiftManager.instance.IsGiftClaimable(_coinGift, true)) &&
				(_xpGift == null || FreeGiftManager.instance.IsGiftClaimable(_xpGift, true)) )
			{
				// Each reward is granted only when its prize field is positive and its gift
				// exists; the amount added is the gift quantity, not the prize field.
				if (_data.xpPrize > 0 && _xpGift != null)
				{
					_xpSpewing = true;
					FlowControl starFlowControl = new FlowControl();
					starFlowControl._enabled = true;
					Brain.instance._xp.AddExperienceRaw((ulong)_xpGift.quantity, true);

					// This doesn't get set in the post machine bonus game camera, so quickly set it here
					if (_data.coinPrize < 0 || _coinGift == null)
					{
                        AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio.GetSoundForPrize(TreasurePrizeType.ExperienceVariableAmount));
					}
				
					// The done handlers are called straight after each grant; they clear the
					// spewing flag and confirm the gift claim.
					OnStarSpewDone();			
				}
				
				if (_data.coinPrize > 0 && _coinGift != null)
				{
					_coinsSpewing = true;
					Brain.instance._credits.AddCredits((ulong)_coinGift.quantity, true);
					OnCoinSpewDone();
                    AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio.GetSoundForPrize(TreasurePrizeType.CoinVariableAmount));

					if (RegularWinMessages.instance != null)
					{
						RegularWinMessages.instance.ShowWinAmount((ulong)_coinGift.quantity, 1.6f, 1);
					}
				}
			}
			else
			{	
				FC.Debug.LogError("GIFTS ARE NOT CLAIMABLE!");
			}
		}

		// Holds the window open until both spewing flags are clear, then hides it.
		while (_coinsSpewing || _xpSpewing)
		{
			yield return 1;
		}
		
		Hide(true);
	}
	
	/// <summary>
	/// Rank and score are cast to unsigned values for the tracking event.
	/// </summary>
	void SendTracking()
	{
		if (_data == null)
		{
			return;
		}

		TrackingEngine.UploadEvent(
			new TrackingEvent(TrackingEventCategory.play, TrackingEventType.tournament)
			{
				tournament = TournamentDataManager.GetTournamentTypeForKey(_data.key),
				tournament_key = _data.key,
				coin_source = _data.coinPrize,
				exp_source = _data.xpPrize,
				tournament_rank = (ulong)_data.rank,
				machine = _data.machine,
				tournament_score = (ulong)_data.score
			}, true);
	}
	
	/// <summary>
	/// Runs on every close. It opens the ranking screen for this tournament and rank only when See
	/// Results was used, then sends tracking and removes the tournament from the checking list
	/// again, which also covers closing without claiming.
	/// </summary>
	protected override void BeforeClose()
	{
		if (_data != null)
		{
			if (_showResults)
			{
				TournamentDataManager.instance.ShowRankingScreen(_data.key, true, (int)_data.rank);
			}

			SendTracking();

			// Make sure that this doesn't try to reopen because a level completed
			TournamentDataManager.instance.RemoveTournamentFromCheckingList(_data.key, _data.final);
		}
		base.BeforeClose();
	}
	
	// Callback from bingo coin spewing
	private void OnCoinSpewDone()
	{
		_coinsSpewing = false;
		// Confirm rewards, one was sent using the ClaimGift() FCE method
		if (_coinGift != null)
		{
			_coinGift.ClaimGiftComplete(true, true);
		}
	}

	// Callback from star spewing
	private void OnStarSpewDone()
	{
		_xpSpewing = false;
		// Confirm rewards, one was sent using the ClaimGift() FCE method
		if (_xpGift != null)
		{
			_xpGift.ClaimGiftComplete(true, false);
		}
	}
}
