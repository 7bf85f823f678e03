/*
 * Full-screen leaderboard listing that registers itself as the shared instance and first shows a
 * loading section. Once shown, it uses ranks set through SetData or waits for the tournament data
 * manager to supply them. Initialize then fills the content panel with a TOP PRIZES title and its
 * rows, followed by an ALL PRIZES title and the next rows. Closing clears the manager's ranks, so
 * later openings wait for fresh data.
 */
using ZENLANIX;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

public class TournamentRankingScreen : FullScreenWindow 
{
	public static TournamentRankingScreen instance;

	// Score data for the current player
	public TextBoxProxy _myWinnings;
	public TextBoxProxy _myPoints;
	public TextBoxProxy _numSpins;
	public TextBoxProxy _avgBet;
	public TextBoxProxy _bonusGamesWon;
	public TextBoxProxy _nextPayout;
	
	// Slot machine data
	public RectTransform _contentPanel;

	public TextBoxProxy _titleSlot;
	public TournamentRankSlot _rankSlot;
	
	[HideInInspector]
	public List<TournamentRankSlot> _topSlots;
	
	[HideInInspector]
	public List<TournamentRankSlot> _allSlots;
	
	public LeaderboardRank[] _playerData;
	
	public int _numTopSlots;
	public int _numAllSlots;

	public GameObject _loadingSection;
	public TextBoxProxy _loadingText;
	public GameObject _loadedSection;
	
	public override void Start()
	{
		instance = this;

		_topSlots = new List<TournamentRankSlot>();
		_allSlots = new List<TournamentRankSlot>();

		_loadingSection.gameObject.SetActive(true);
		_loadedSection.gameObject.SetActive(false);
		base.Start();
		DoneLoading();
	}
	
	protected override void AfterShow()
	{
		if (_playerData == null)
		{
			StartCoroutine(SetDataCor());
		}
		else
		{
			Initialize();
		}
	}

	void Initialize()
	{
		_loadingSection.gameObject.SetActive(false);
		_loadedSection.gameObject.SetActive(true);

		if (_playerData == null || _playerData.Length == 0)
		{
			FC.Debug.LogError("NO LEADERBOARD RANKING DATA IN TOURNAMENT RANKING SCREEN!");
			return;
		}
		
		// Example: with _numTopSlots 3, _numAllSlots 10 and 8 ranks, entries 0-2 go under the
		// first title and 3-7 under the second; indices past the data are skipped.
		CreateTitleSlot("TOP PRIZES");
		// Create the DATA
		for (int i = 0; i < _numTopSlots; i++)
		{
			if (i < _playerData.Length)
				_topSlots.Add(CreateSlot(_playerData[i]));
		}

		CreateTitleSlot("ALL PRIZES");
		for (int i = _numTopSlots; i < _numAllSlots + _numTopSlots; i++)
		{
			if (i < _playerData.Length)
				_allSlots.Add(CreateSlot(_playerData[i]));
		}
	}	

	public void SetData(LeaderboardRank[] ranks)
	{
		_playerData = ranks;
	}

	IEnumerator SetDataCor()
	{
		DateTime startTime = DateTime.Now;
		bool changedText = false;
		// Waits one frame at a time with no limit. Once the wait limit passes, the loading text
		// switches to a timeout message a single time, but polling continues.
		while (TournamentDataManager.instance._leaderboardRanks == null) 
		{ 
			yield return 1;
			if (!changedText && startTime.AddSeconds(TournamentDataManager.NUM_SECONDS_WAIT_FOR_DATA) < DateTime.Now )
			{
				_loadingText.text = TournamentDataManager.REQUEST_TIMEOUT_TEXT;
				changedText = true;
			}
		}
		
		SetData(TournamentDataManager.instance._leaderboardRanks);
		Initialize();
	}

	private TournamentRankSlot CreateSlot(LeaderboardRank data)
	{
		var newSlot = Instantiate(_rankSlot);
		newSlot.SetData(data);	
		// Passing false keeps the prefab's local layout values relative to the content panel
		// instead of preserving its world position.
		newSlot.transform.SetParent(_contentPanel.transform, false);
		return newSlot;
	}

	private void CreateTitleSlot(string title)
	{
		var newTitleSlot = Instantiate(_titleSlot);
		newTitleSlot.text = title;
		newTitleSlot.transform.SetParent(_contentPanel.transform, false);
	}
	
	protected override void BeforeClose()
	{
		// Reset the data used in here
		TournamentDataManager.instance._leaderboardRanks = null;
		base.BeforeClose();
	}
}
