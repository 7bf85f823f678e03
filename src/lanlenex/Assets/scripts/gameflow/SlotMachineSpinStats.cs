/*
 * Tallies slot-machine statistics in batches of 1000 spins: how often each symbol appears on each
 * reel, each spin's payout with its free-spin and bonus triggers, and how often each symbol
 * matches at each count. Callers pass each board to AddStatsForBoard and each spin's payline
 * results to AddSpinResult. AddSpinResult advances the spin counter, and on the 1000th spin it
 * turns the three tables into comma-separated text, passes each to WriteToFile, logs the totals
 * and clears state for the next batch. The constructor stores itself in the static instance field.
 */
using UnityEngine;
using System;
using System.Text;

public class SlotMachineSpinStats {

	const int NUM_SPINS_PER_FILE = 1000;
	const int NUM_VISIBLE_SYMBOLS = 3;
	const int NUM_REELS = 5;
	const int PAYOUT_IDX = 0;
	const int FREE_SPIN_IDX = 1;
	const int BONUS_GAME_IDX = 2;
	const int NUM_SYMBOL_SLOTS = 20;

	int _currentFileNumber;
	int _currentSpinNumber;

	int[,] _sawSymbolPerReel;
	/// <summary>
	/// One row per spin of the current batch, indexed by _currentSpinNumber; the columns hold total
	/// payout, free-spin triggers and bonus-game triggers.
	/// </summary>
	double[,] _payoutsFreeSpinsAndBonusGames;

	int _totalFreeSpins;
	int _totalBonusGames;

	/// <summary>
	/// Rows are symbol value minus one and columns are match count minus one, so each cell counts
	/// payline results with that symbol and count.
	/// </summary>
	int[,] _perSymbolPayoutHits;

	public static SlotMachineSpinStats instance;

	public SlotMachineSpinStats(){
		instance = this;
		Reset();
	}

	/// <summary>
	/// Clears the tables and totals but not _currentSpinNumber or _currentFileNumber.
	/// </summary>
	public void Reset(){
		_totalFreeSpins = 0;
		_totalBonusGames = 0;
		_sawSymbolPerReel = new int[NUM_SYMBOL_SLOTS, NUM_REELS];
		_perSymbolPayoutHits = new int[NUM_SYMBOL_SLOTS, NUM_SYMBOL_SLOTS];
		_payoutsFreeSpinsAndBonusGames = new double[NUM_SPINS_PER_FILE, 3];
	}

	public void AddStatsForBoard(SymbolSpriteData[,] board){
		for(int i = 0; i < board.GetLength(0); ++i){
			for(int j = 0; j < board.GetLength(1); ++j){
				var symbol = board[i,j]._symbolValue;
				// The first board index is the reel, and symbol values are shifted down by one, so
				// each must be 1 to 20; for example, value 3 on reel 2 increments cell [2,2].
				++_sawSymbolPerReel[(int)symbol - 1, i];
			}
		}
	}

	public void AddSpinResult(System.Collections.Generic.List<PaylineResult> results){
		foreach(var result in results){
			if(result._match == PaylineResultMatchType.Scatter){
				if(result._symbol == SymbolValue.Hi_Scatter){
					++_payoutsFreeSpinsAndBonusGames[_currentSpinNumber, FREE_SPIN_IDX];
					++_totalFreeSpins;
				}else if(result._symbol == SymbolValue.Hi_Bonus){
					++_payoutsFreeSpinsAndBonusGames[_currentSpinNumber, BONUS_GAME_IDX];
					++_totalBonusGames;
				}
			}
			
			// Every result adds its payout, scatters included, so the row holds the spin's summed
			// payout.
			_payoutsFreeSpinsAndBonusGames[_currentSpinNumber, PAYOUT_IDX] += result._payOut;

			//add perSymbolStats
			if(result._count > 0){
				++_perSymbolPayoutHits[(int)result._symbol-1, result._count-1];
			}
		}

		++_currentSpinNumber;

		if(_currentSpinNumber == NUM_SPINS_PER_FILE){
			var sb = new StringBuilder();
			for(int i = 0; i < _sawSymbolPerReel.GetLength(0); ++i){
				var newLine = new String[_sawSymbolPerReel.GetLength(1) + 1];
				// Each row starts with the one-based symbol value.
				newLine[0] = (i+1).ToString();
				for(int j = 0; j < _sawSymbolPerReel.GetLength(1); ++j){
					newLine[j+1] = _sawSymbolPerReel[i,j].ToString();
				}

				sb.AppendLine(string.Join(",", newLine));
			}

			WriteToFile("symbolsPerReel", sb.ToString());

			sb = new StringBuilder();
			for(int i = 0; i < _payoutsFreeSpinsAndBonusGames.GetLength(0); ++i){
				var newLine = new String[_payoutsFreeSpinsAndBonusGames.GetLength(1)];
				for(int j = 0; j < _payoutsFreeSpinsAndBonusGames.GetLength(1); ++j){
					newLine[j] = _payoutsFreeSpinsAndBonusGames[i,j].ToString();
				}
				
				sb.AppendLine(string.Join(",", newLine));
			}

			WriteToFile("payoutsFreeSpinsAndBonusGames", sb.ToString());

			sb = new StringBuilder();
			for(int i = 0; i < _perSymbolPayoutHits.GetLength(0); ++i){
				var newLine = new String[_perSymbolPayoutHits.GetLength(1) + 1];
				newLine[0] = (i+1).ToString();
				for(int j = 0; j < _perSymbolPayoutHits.GetLength(1); ++j){
					newLine[j+1] = _perSymbolPayoutHits[i,j].ToString();
				}
				
				sb.AppendLine(string.Join(",", newLine));
			}

			WriteToFile("perSymbolMatches", sb.ToString());

			FC.Debug.Log("free spins: " + _totalFreeSpins);
			FC.Debug.Log("bonus games: " + _totalBonusGames);

			Reset();
			// Reset leaves the spin counter alone, so it is zeroed here. The file number advances
			// so that GetFileName gives the next batch a new suffix.
			_currentSpinNumber = 0;
			++_currentFileNumber;
		}
	}

	void WriteToFile(string name, string data){
	}

	string GetFileName(string name){
		// For file number 2 and the name "perSymbolMatches", this yields
		// persistentDataPath/perSymbolMatches_2.csv.
		return Application.persistentDataPath + "/" + name + "_" + _currentFileNumber.ToString() + ".csv";
	}
}
