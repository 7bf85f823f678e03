/*
 * Batches spin results into aggregate spin events. AddSpinResult sums bet, win, XP and tournament
 * points for a run of spins at one bet level. SendAndReset uploads those sums and clears the batch
 * on a bet change, a tournament change, a forced result, a feature win or the 20th spin.
 * AddWinFrequency keeps per-band counts of spins since the last win at 5x steps and reports each
 * time a win reaches a band. SendAndReset, AddWinFrequency and AddFeatureWin skip their uploads
 * while the slot simulator runs, but the change_bet upload in AddSpinResult does not check it.
 */
using UnityEngine;
using FC;

public class SpinTracking
{
	/// <summary>
	/// Eight bands in steps of 5x: index 0 is 5x and index 7 is 40x, the cap used in
	/// AddWinFrequency.
	/// </summary>
	const int WIN_FREQ_MULTIPLIERS = 8;
	int[] _winFreqSpins = new int[WIN_FREQ_MULTIPLIERS];
	
	/// <summary>
	/// A value of 0 marks that no spin has been added since construction or the last Reset.
	/// </summary>
	public float _betPerSpin;
	
	int _betCnt;
	double _betAmt;
	
	int _winCnt;
	double _winAmt;
	
	double _tournamentPoints;
	
	double _xpAmt;
	
	string _tourneyKey;
	int _tourneyLength;
	
	string _forcedResult;
	
	float _timeOfLastBetChange;

	public SpinTracking()
	{
		Reset();
	}
	
	public void Reset()
	{
		// Leaves the tournament key, length and points, the bet-change time and the win-frequency
		// counts untouched, so they carry across batches; points are zeroed only when a new
		// tournament starts.
		_betPerSpin = 0;
		
		_betCnt = 0;
		_betAmt = 0;
		
		_winCnt = 0;
		_winAmt = 0;
		
		_xpAmt = 0;
		
		_forcedResult = null;
	}
	
	public void AddSpinResult(float betAmount, SpinResultSummary summary)
	{
		if(summary == null)
		{
			return;
		}
		
		double win = summary._totalPayout;
		double xp = summary._totalXp;
		
		bool isNewTourney = false;
		bool isNewBet = false;
		
		// Counts as a new tournament when the key goes from null to a value or from one value to
		// any other, including back to null.
		if((_tourneyKey == null && summary._tournamentKey != null) || (_tourneyKey != null && !_tourneyKey.Equals(summary._tournamentKey)))
		{
			isNewTourney = true;
		}

		// At most one flush happens here, because each branch empties the batch before this spin
		// is added, so a batch never mixes bets or tournaments.
		if(_betPerSpin == 0)
		{
			isNewBet = true;
			_timeOfLastBetChange = Time.time;
		}
		else if(betAmount != _betPerSpin)
		{
			isNewBet = true;
			SendAndReset("changed bet: " + _betPerSpin.ToString("N0") + " -> " + betAmount.ToString("N0"));
		}
		else if(isNewTourney)
		{
			SendAndReset("new tourney");
		}
		else if(!string.IsNullOrEmpty(summary._forcedResult) && summary._forcedResult.Length > 0)
		{
			SendAndReset(summary._forcedResult);
		}
		
		if(isNewBet)
		{
			// bet is the new bet and val the previous one; secs is the time spent on the previous
			// bet, capped at 60.
			TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.play, TrackingEventType.change_bet){ bet = (ulong)betAmount, val = _betPerSpin, secs = Mathf.Min(60.0f, Time.time - _timeOfLastBetChange) }, true);
			_timeOfLastBetChange = Time.time;
		}
		
		if(isNewTourney)
		{
			_tourneyLength = TournamentDataManager._data == null ? 0 : (int)TournamentDataManager._data.durationMinutes;
			_tourneyKey = summary._tournamentKey;
			
			// required to reset to 0 at new tournament becuase this is passed RIGHT after the "SendAndReset", so this spin is lost forever
			_tournamentPoints = 0;
		}
		
		// Added after the possible zeroing above, so the spin that starts a tournament still
		// counts toward it.
		_tournamentPoints += summary._tournamentPoints;
		
		_betPerSpin = betAmount;
		
		_betCnt++;
		_betAmt += betAmount;
		
		if(win > 0)
		{
			_winCnt++;
			_winAmt += win;
		}

		_xpAmt += xp;
		
		if(_betCnt >= 20)
		{
			SendAndReset("20 spins");
		}
		
		AddWinFrequency(betAmount, win);
		
		if(!string.IsNullOrEmpty(summary._forcedResult) && summary._forcedResult.Length > 0)
		{
			_forcedResult = summary._forcedResult;
			SendAndReset(summary._forcedResult);
		}
	}
	
	public void AddWinFrequency(float betAmount, double winAmt)
	{
		for(int i = 0; i < WIN_FREQ_MULTIPLIERS; i++)
		{
			// Every band counts this spin first, so the reported spin count includes the winning
			// spin.
			_winFreqSpins[i]++;
		}
		
		// Worked example: bet 100 and win 1234 give a multiple of 12.34, band floor(12.34/5) = 2,
		// so iMult is 10 and the index is 1. Any win of 40x or more lands in index 7.
		float winMultiple = Mathf.Min(40.0f, (float)(winAmt / betAmount));
		
		if(winMultiple >= 5.0f)
		{
			int i = Mathf.FloorToInt(winMultiple / 5);
			int iMult = i * 5;
			
			i--; // array index needs zero based

			int wins = _winFreqSpins[i];
			
			if(!Brain.instance._slotMachineModel.SimulatorRunning())
			{
				FC.Debug.LogFormat("SpinTracking.AddWinFrequency: winMultiple({0:N1} => {1}) bet({2:N0}) win({3:N0}) spinsSinceLastWin({4})", winMultiple, iMult, betAmount, winAmt, wins);
				TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.play, TrackingEventType.win_freq){ win_multiple = (ulong)iMult, win = (ulong)winAmt, bet = (ulong)betAmount, spins = (ulong)wins, txt_val = BetAmountManager.GetBetDescription(_betPerSpin)}, true);
			}
			
			// Bands at or below the hit are cleared; higher bands keep counting because this win
			// did not reach them.
			for(int j = 0; j <= i; j++)
			{
				_winFreqSpins[j] = 0;
			}
		}
	}
	
	public void AddFeatureWin(TrackingEvent tEvent)
	{
		SendAndReset("got feature win");
		
		if(!Brain.instance._slotMachineModel.SimulatorRunning())
		{
			// The order matters: txt_val is built from the bet the caller placed in tEvent.bet
			// before that value is overwritten with the model's last bet amount.
			tEvent.txt_val = BetAmountManager.GetBetDescription(tEvent.bet);
			tEvent.bet = (ulong)SlotMachine.instance._model._lastBetAmount;
			
			FC.Debug.LogFormat("SpinTracking.AddFeatureWin: {0}: bet({1:N0}) winAmt({2:N0}) val1({3:N0}) val2({4:N0})", tEvent.feature, tEvent.bet, tEvent.coin_source, tEvent.val, tEvent.val2);
			TrackingEngine.UploadEvent(tEvent, true);
		}
	}
	
	public void SendAndReset(string why)
	{
		// An empty batch sends nothing and also skips Reset.
		if(_betCnt <= 0) return; // don't send if no spins to send

		if(!Brain.instance._slotMachineModel.SimulatorRunning())
		{
			FC.Debug.LogFormat("SpinTracking.SendAndReset: {0}: betPerSpin({1:N0}) betCnt({2}) betAmt({3:N0}) winCnt({4}) winAmt({5:N0}) xpAmt({6:N0}) tourney({7}) gems({8:N0}) forced({9})", why, _betPerSpin, _betCnt, _betAmt, _winCnt, _winAmt, _xpAmt, _tourneyKey, _tournamentPoints, _forcedResult);
			TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.play, TrackingEventType.spin) { 
				bet = (ulong)_betPerSpin, 
				spins = (ulong)_betCnt, 
				wins = (ulong)_winCnt, 
				coin_source = (ulong)_winAmt, 
				coin_sink = (ulong)_betAmt, 
				exp_source = (ulong)_xpAmt, 
				tournament_gems_source = (ulong)_tournamentPoints, 
				tournament = TournamentDataManager.GetTournamentTypeForKey(_tourneyKey), 
				tournament_length = TextUtil.IsStringEmptyOrNull(_tourneyKey) ? 0 : _tourneyLength, 
				tournament_key = _tourneyKey, 
				is_forced = _forcedResult,
			    txt_val = BetAmountManager.GetBetDescription(_betPerSpin)
			} , true);
		}
		
		Reset();
	}
}
