/*
 * Shows a tournament bet picker over the slot machine. Awake destroys the window when there are
 * fewer than four bet labels, fewer than four machine bets, or tournament play is refused, and
 * otherwise registers the static instance. Start builds four bet indices and writes their amounts
 * into the labels. A button click either opens the coin store when credits fall short, or applies
 * that bet and hides the window.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TournamentBetInterstitial : FullScreenWindow
{
	public override void Awake()
	{
		if (this._betAmountsText.Length < 4)
		{
			UnityEngine.Object.Destroy(base.gameObject);
			FC.Debug.LogError("TournamentBetDialog.Start: needs 4 buttons");
			return;
		}
		if (SlotMachine.instance._model._betAmounts.Length < 4)
		{
			UnityEngine.Object.Destroy(base.gameObject);
			FC.Debug.LogError("TournamentBetDialog.Start: shouldn't have opened, not enough bets possible");
			return;
		}
		if (!TournamentDataManager.instance.CanPlayInTournament(true))
		{
			UnityEngine.Object.Destroy(base.gameObject);
			FC.Debug.LogError("TBI: ABORTING TOURNAMENT BET DIALOG BECAUSE YOU CANNOT PLAY IN THE DAMN TOURNEY");
		}
		base.Awake();
		TournamentBetInterstitial.instance = this;
	}

	public override void Start()
	{
		base.Start();
		this._prizePool.text = "<sprite=0>" + TournamentDataManager._data.prizePool.ToString("N0");
		double[] betAmounts = SlotMachine.instance._model._betAmounts;
		TuningData tuningData = TuningDataManager._data;
		// The four slots are, in order: the highest bet (last index), the mid bet, the min bet,
		// and a bet that is not valid for the tournament.
		this._betAmountIndex.Add(betAmounts.Length - 1);
		this._betAmountIndex.Add(TournamentDataManager.instance.GetMidBetIndex());
		this._betAmountIndex.Add(TournamentDataManager.instance.GetMinBetIndex());
		this._betAmountIndex.Add(TournamentDataManager.instance.GetNonValidTournamentBet());
		// A per-theme tuning string such as "1000-5000-10000" overrides the slots in that order; a
		// value whose lookup gives -1 keeps that slot's default index.
		if (tuningData != null && tuningData.tourneyBetInterstitialValues != null && tuningData.tourneyBetInterstitialValues.ContainsKey(SlotMachine.instance._themeConfig._id) && !string.IsNullOrEmpty(tuningData.tourneyBetInterstitialValues[SlotMachine.instance._themeConfig._id]))
		{
			string[] array = tuningData.tourneyBetInterstitialValues[SlotMachine.instance._themeConfig._id].Split(new char[]
			{
				'-'
			});
			if (array != null && array.Length >= 3)
			{
				for (int i = 0; i < array.Length; i++)
				{
					int betIndexForValue = TournamentDataManager.instance.GetBetIndexForValue(double.Parse(array[i]));
					if (betIndexForValue != -1)
					{
						this._betAmountIndex[i] = betIndexForValue;
					}
				}
			}
		}
		// Buttons that would repeat a higher slot's bet are hidden; button 3 is never hidden.
		if (this._betAmountIndex[1] == this._betAmountIndex[0])
		{
			this._betButtons[1].SetActive(false);
		}
		if (this._betAmountIndex[2] == this._betAmountIndex[1] || this._betAmountIndex[2] == this._betAmountIndex[0])
		{
			this._betButtons[2].SetActive(false);
		}
		for (int j = 0; j < this._betAmountIndex.Count; j++)
		{
			this._betAmountsText[j].text = SlotMachine.instance._model._betAmounts[this._betAmountIndex[j]].ToString("N0");
		}
		this.DoneLoading();
	}

	public void BetButtonClicked(int index)
	{
		TournamentBetInterstitial.selectedBetAmount = false;
		double num = SlotMachine.instance._model._betAmounts[this._betAmountIndex[index]];
		if ((double)CreditBalance.instanceTotalCredits._actualCredits < num)
		{
			this.HideAndShowCoinStore();
		}
		else
		{
			// ChangeBetIndex takes an offset, so target 5 with current 2 passes +3.
			SlotMachine.instance.ChangeBetIndex(this._betAmountIndex[index] - SlotMachine.instance._model._currentBetAmountIndex, false);
			// Slot 3 holds the non-tournament bet, so choosing it leaves selectedBetAmount false.
			if (index < 3)
			{
				TournamentBetInterstitial.selectedBetAmount = true;
			}
			this.Hide();
		}
	}

	private void HideAndShowCoinStore()
	{
		this.HideImmediately();
		UiManager.instance.AddCreditsButton();
	}

	public static TournamentBetInterstitial instance;

	public static bool selectedBetAmount;

	public TextBoxProxy _prizePool;

	public TextBoxProxy[] _betAmountsText;

	public GameObject[] _betButtons;

	private List<int> _betAmountIndex = new List<int>();
}
