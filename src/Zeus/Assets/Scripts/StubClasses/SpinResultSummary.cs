/*
 * Holds the totals and side results of one spin, and _containsAnyWin reports whether anything was
 * won.
 */
using System.Collections.Generic;

public class SpinResultSummary
{
	public List<PaylineResult> _freeSpinsPaylines = new List<PaylineResult> ();
	public List<PaylineResult> _minigamePaylines = new List<PaylineResult> ();
	public string _tournamentKey = string.Empty;
	public List<PaylineResult> _jackpotPaylines = new List<PaylineResult> ();
	public double _totalPayout;
	public double _totalXp;
	public int _freeSpins;
	public int _minigamePlays;
	public PaylineResult _bonusXp;
	public double _tournamentPoints;
	public double _bigWinIgnoredPayout;
	public bool _jackpot;
	public string _forcedResult;

	public SpinResultSummary() {}

	public SpinResultSummary(double payout)
	{
		this._totalPayout = payout;
	}

	public bool _containsAnyWin
	{
		get 
		{
			// A positive payout, free spin, minigame play or tournament point, or a set jackpot
			// flag, counts as a win. XP and bonus XP alone do not, so a summary with only _totalXp
			// set reports no win.
			return _totalPayout > 0 || _freeSpins > 0 || _minigamePlays > 0 || _tournamentPoints > 0 || _jackpot;
		}
	}
}
