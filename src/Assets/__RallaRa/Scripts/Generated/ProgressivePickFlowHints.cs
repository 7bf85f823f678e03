/*
 * Shows text hints in the progressive pick game when the game starts, when a chest is picked and
 * when a round starts. Start finds the ProgressivePickGame on the same object, subscribes to its
 * pick and round-start events, and shows every OnStart entry at once. Each pick first raises a
 * tally for its prize type. It then scans the configured entries for ones whose event, prize type,
 * counter and round match, fills the placeholders in their text and passes them to ShowHint.
 * ShowHint sends the text to either the hint area or the middle text area of the game.
 */
using FC;
using FC.MobileBingo;
using System;
using System.Collections.Generic;
using UnityEngine;

public class ProgressivePickFlowHints : MonoBehaviour {
	public enum GameEvent {
		/// <summary>
		/// Raised when puzzle is started
		/// </summary>
		OnStart,
		/// <summary>
		/// Raised after pick
		/// </summary>
		OnPick,
		/// <summary>
		/// Raised when new round started
		/// </summary>
		OnRoundStart,
		/// <summary>
		/// Raised after pick for specific round
		/// </summary>
		OnPickForRound,
	}

	public enum AnimatedTextBox {
		Hint,
		Middle,
	}

	/// <summary>
	/// One configured hint: the event that triggers it, the filters it must pass, and its text with
	/// placeholders. It is serializable so the list can be edited in the inspector.
	/// </summary>
	[System.Serializable]
	public class EventParams {
		public GameEvent gameEvent;
		public ProgressivePick.PrizeType prizeType;
		/// <summary>
		/// When OnPick event - pick count of that prize type to apply, starts from 1, -1 = to all
		/// When OnRoundStart event - round to apply
		/// </summary>
		public int counter;
		/// <summary>
		/// When OnPickForRound event - round to apply
		/// When OnRoundStart event - is not active 
		/// </summary>
		public int arg1;
		public string text;
		public AnimatedTextBox animatedTextBox;

		/// <summary>
		/// Copies every field but puts in the filled text, so the stored template keeps its
		/// placeholders for later picks.
		/// </summary>
		public EventParams CloneWithText(string text) {
			return new EventParams {
				gameEvent = gameEvent,
				prizeType = prizeType,
				counter = counter,
				arg1 = arg1,
				text = text,
				animatedTextBox = animatedTextBox,
			};
		}
	}

	/// <summary>
	/// Set in Start. All display calls go through it, so ShowHint depends on Start having found the
	/// game.
	/// </summary>
	ProgressivePickGame _game;
	/// <summary>
	/// Tallies of picks per prize type since Start. Nothing here resets them between rounds, so a
	/// counter of 3 means the third pick of that type in the whole game.
	/// </summary>
	int _coinsCount;
	int _skullCount;
	int _multiplierCount;

	public List<EventParams> _params = new List<EventParams>();

	/// <summary>
	/// If the game component is missing, this logs an error and returns before subscribing, so no
	/// hints ever appear.
	/// </summary>
	void Start() {
		_game = GetComponent<ProgressivePickGame>();
		if (_game == null) {
			FC.Debug.LogError("Progressive pick not found.");
			return;
		}

		_game.OnChestPick += OnChestPick;
		_game.OnRoundStart += OnRoundStart;

		foreach (var ep in _params) {
			if (ep.gameEvent == GameEvent.OnStart) {
				// Here the stored text itself is overwritten rather than cloned. OnStart entries
				// are shown only at this point.
				var text = ep.text.Replace("%COIN%", coinPrizeName);
				text = text.Replace("%COIN_EMPTY%", coinPrizeNameOrEmpty);
				ep.text = text;
				ShowHint(ep);
			}
		}
	}

	/// <summary>
	/// Tallies are raised before the scan, so a counter of 1 matches the very pick that produced
	/// the first coin. Example: an OnPick Coins entry with counter 2 and text "Won %amount%" shows
	/// "Won 12,500" on the second coin pick with amount 12500 (N0 grouping under an en-US culture).
	/// A counter of -1 fires on every coin pick.
	/// </summary>
	void OnChestPick(ProgressivePickGame game, ProgressivePickChest chest, ProgressivePick.PickChestPrize prize, double prizeAmount) {
		if (prize._type == ProgressivePick.PrizeType.Coins) {
			_coinsCount++;
		} else if (prize._type == ProgressivePick.PrizeType.Skull) {
			_skullCount++;
		} else if (prize._type == ProgressivePick.PrizeType.Multiplier) {
			_multiplierCount++;
		}

		foreach (var ep in _params) {
			if (ep.gameEvent == GameEvent.OnPick) {
				if (prize._type == ep.prizeType) {
					if (prize._type == ProgressivePick.PrizeType.Coins) {
						if (ep.counter == _coinsCount || ep.counter == -1) {
							var text = ep.text.Replace("%amount%", prizeAmount.ToString("N0"));
							text = text.Replace("%COIN%", coinPrizeName);
							text = text.Replace("%COIN_EMPTY%", coinPrizeNameOrEmpty);
							ShowHint(ep.CloneWithText(text));
							// Moves on to the next entry once the hint is shown, so one entry
							// shows at most once per pick.
							continue;
						}
					}

					if (prize._type == ProgressivePick.PrizeType.Skull) {
						if (ep.counter == _skullCount || ep.counter == -1) {
							ShowHint(ep);
							continue;
						}
					}

					if (prize._type == ProgressivePick.PrizeType.Multiplier) {
						if (ep.counter == _multiplierCount || ep.counter == -1) {
							var text = ep.text.Replace("%amount%", prizeAmount.ToString("N0"));
							text = text.Replace("%COIN%", coinPrizeName);
							text = text.Replace("%COIN_EMPTY%", coinPrizeNameOrEmpty);
							// %MULTIPLIER% takes the prize's own multiplier, while %amount% takes
							// the amount passed with the event.
							text = text.Replace("%MULTIPLIER%", prize._multiplier.ToString("N0"));
							ShowHint(ep.CloneWithText(text));
							continue;
						}
					}

					// Reveal and RevealAll prizes have no tally, so only entries with counter -1
					// are shown for them.
					if (prize._type == ProgressivePick.PrizeType.Reveal && ep.counter == -1) {
						var text = ep.text.Replace("%amount%", prizeAmount.ToString("N0"));
						text = text.Replace("%COIN%", coinPrizeName);
						text = text.Replace("%COIN_EMPTY%", coinPrizeNameOrEmpty);
						ShowHint(ep.CloneWithText(text));
					} else if (prize._type == ProgressivePick.PrizeType.RevealAll && ep.counter == -1) {
						var text = ep.text.Replace("%amount%", prizeAmount.ToString("N0"));
						text = text.Replace("%COIN%", coinPrizeName);
						text = text.Replace("%COIN_EMPTY%", coinPrizeNameOrEmpty);
						ShowHint(ep.CloneWithText(text));
					}
				}
			} else if (ep.gameEvent == GameEvent.OnPickForRound) {
				// arg1 holds the round number. The entry must match both the current round and the
				// prize type before any counter test.
				if (ep.arg1 == game.currentRound && prize._type == ep.prizeType) {
					if (prize._type == ProgressivePick.PrizeType.Coins) {
						if (ep.counter == _coinsCount || ep.counter == -1) {
							var text = ep.text.Replace("%amount%", prizeAmount.ToString("N0"));
							text = text.Replace("%COIN%", coinPrizeName);
							text = text.Replace("%COIN_EMPTY%", coinPrizeNameOrEmpty);
							ShowHint(ep.CloneWithText(text));
							continue;
						}
					}

					if (prize._type == ProgressivePick.PrizeType.Skull) {
						if (ep.counter == _skullCount || ep.counter == -1) {
							ShowHint(ep);
							continue;
						}
					}

					if (prize._type == ProgressivePick.PrizeType.Reveal && ep.counter == -1) {
						var text = ep.text.Replace("%amount%", prizeAmount.ToString("N0"));
						text = text.Replace("%COIN%", coinPrizeName);
						text = text.Replace("%COIN_EMPTY%", coinPrizeNameOrEmpty);
						ShowHint(ep.CloneWithText(text));
					} else if (prize._type == ProgressivePick.PrizeType.RevealAll && ep.counter == -1) {
						var text = ep.text.Replace("%amount%", prizeAmount.ToString("N0"));
						text = text.Replace("%COIN%", coinPrizeName);
						text = text.Replace("%COIN_EMPTY%", coinPrizeNameOrEmpty);
						ShowHint(ep.CloneWithText(text));
					}
				}
			}
		}
	}

	/// <summary>
	/// Here counter holds the round number, and %round% is replaced with the current round.
	/// </summary>
	void OnRoundStart(ProgressivePickGame game) {
		foreach (var ep in _params) {
			if (ep.gameEvent != GameEvent.OnRoundStart) {
				continue;
			}

			if (ep.counter == game.currentRound) {
				var text = ep.text.Replace("%round%", game.currentRound.ToString());
				text = text.Replace("%COIN%", coinPrizeName);
				text = text.Replace("%COIN_EMPTY%", coinPrizeNameOrEmpty);
				ShowHint(ep.CloneWithText(text));
			}
		}
	}

	/// <summary>
	/// Any other box value shows nothing.
	/// </summary>
	void ShowHint(EventParams param) {
		var text = param.text;
		if (param.animatedTextBox == AnimatedTextBox.Hint) {
			_game.SetHintText(text);
		} else if (param.animatedTextBox == AnimatedTextBox.Middle) {
			_game.ShowMiddleText(text);
		}
	}

	/// <summary>
	/// Both coin placeholder values are fixed strings.
	/// </summary>
	private string coinPrizeName {
		get {
			return "COIN";
		}
	}

	private string coinPrizeNameOrEmpty {
		get {
			return "COIN";
		}
	}
}
