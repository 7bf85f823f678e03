/*
 * Drives the slot machine's information line from the machine's load, spin-start and spin-result
 * events. Each event collects the messages whose event flags match and whose condition holds,
 * skipping payout messages, then shows one of them. Ordered messages take priority and rotate
 * through a shared counter; otherwise one message is drawn at random. Payline wins come in through
 * ShowPayline, which formats the first PayoutGreaterThan message with the win's figures. Every
 * shown text goes to the text box and is logged once per distinct text per spin.
 */
using System.Collections.Generic;
using UnityEngine;

// The slot machine's information line (UiManagerSlotMachine._xPaysY): hints on load, spin and no win, the paying
// line on a win, and the out of coins notice. Messages come from DefaultInformationMessages.
public class InformationMessages : MonoBehaviour
{
	public static InformationMessages instance;

	private SlotMachine _slotMachine;
	private List<InformationMessage> _messages;
	/// <summary>
	/// The counter is shared by every event and never reset, so the rotation carries on across
	/// events. With three matching ordered messages and the counter at 4, the pick is 4 % 3 = 1,
	/// the second message.
	/// </summary>
	private int _orderedIndex;
	/// <summary>
	/// Holds the texts already logged since the last spin started; a repeated text still shows on
	/// screen but is not logged again.
	/// </summary>
	private HashSet<string> _loggedThisSpin = new HashSet<string>();

	private void Awake()
	{
		instance = this;
		// The machine must sit on the same GameObject; without it no events are subscribed and no
		// event messages appear.
		_slotMachine = GetComponent<SlotMachine>();
		_messages = ScriptableObject.CreateInstance<DefaultInformationMessages>()._defaultMessages;
		if (_slotMachine != null)
		{
			_slotMachine.OnLoad += OnSlotMachineLoad;
			_slotMachine.OnSpinStarted += OnSpinStarted;
			_slotMachine.OnAfterSpinResultCalculation += OnSpinResults;
		}
	}

	private void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	private void OnSlotMachineLoad()
	{
		ShowForEvent(InformationMessage.ShowEvent.OnLoad, null);
	}

	private void OnSpinStarted()
	{
		_loggedThisSpin.Clear();
		ShowForEvent(InformationMessage.ShowEvent.OnSpin, null);
	}

	private void OnSpinResults(List<PaylineResult> results, SpinResultSummary summary)
	{
		// A win that awards neither free spins nor bonus plays picks no message here. During free
		// spins, OnWinFS messages are picked instead of OnWin ones.
		if (!summary._containsAnyWin)
		{
			ShowForEvent(InformationMessage.ShowEvent.OnNoWin, summary);
		}
		else if (summary._freeSpins > 0 || summary._minigamePlays > 0)
		{
			ShowForEvent(_slotMachine._model._isFreeSpinning ? InformationMessage.ShowEvent.OnWinFS : InformationMessage.ShowEvent.OnWin, summary);
		}
	}

	public void ShowOutOfCoins()
	{
		Show("Not enough coins for this bet! Lower your bet or get more coins.");
	}

	public void ShowPayline(PaylineResult result)
	{
		// Only the first PayoutGreaterThan message is used, whatever its event flags and
		// threshold. With no such message, or a zero payout, only a scatter that won free spins
		// shows its free-spins text, followed by an exclamation mark.
		InformationMessage message = _messages.Find(m => m._condition == InformationMessage.Condition.PayoutGreaterThan);
		if (message == null || result._payOut <= 0)
		{
			if (result._symbol == SymbolValue.Hi_Scatter && _slotMachine._model._currentSpinResultSummary._freeSpins > 0)
			{
				Show(_slotMachine.GetFreeSpinsText(_slotMachine._model._currentSpinResultSummary._freeSpins) + "!");
			}
			return;
		}
		Show(Format(message._text, result));
	}

	private void ShowForEvent(InformationMessage.ShowEvent showEvent, SpinResultSummary summary)
	{
		List<InformationMessage> ordered = new List<InformationMessage>();
		List<InformationMessage> shuffled = new List<InformationMessage>();
		foreach (InformationMessage m in _messages)
		{
			// A message matches when any of its event flags is set in the event. On load and on
			// spin the summary is null, so summary-based conditions fail there.
			if ((m._showEvent & showEvent) != 0 && m._condition != InformationMessage.Condition.PayoutGreaterThan && IsConditionMet(m, summary))
			{
				(m._storage == InformationMessage.Storage.OrderedList ? ordered : shuffled).Add(m);
			}
		}
		if (ordered.Count > 0)
		{
			Show(Format(ordered[_orderedIndex++ % ordered.Count]._text, null));
		}
		else if (shuffled.Count > 0)
		{
			// Random.Range with int bounds excludes the upper bound, so each matching message is
			// equally likely and the same one may repeat.
			Show(Format(shuffled[Random.Range(0, shuffled.Count)]._text, null));
		}
	}

	private bool IsConditionMet(InformationMessage m, SpinResultSummary summary)
	{
		SlotMachineModel model = _slotMachine._model;
		SymbolCollectionManagerModel scm = model._symbolCollectionManagerModel;
		switch (m._condition)
		{
			case InformationMessage.Condition.BettingMax:
				return model.IsMaxBetIndex();
			case InformationMessage.Condition.NotBettingMax:
				return !model.IsMaxBetIndex();
			case InformationMessage.Condition.BonusGamePlaysGreaterThan:
				return summary != null && summary._minigamePlays > m._arg1;
			case InformationMessage.Condition.FreeSpinsWonGreaterThan:
				return summary != null && summary._freeSpins > m._arg1;
			case InformationMessage.Condition.LevelUpPercentGreaterThan:
				return ExpManager.instance != null && ExpManager.instance._levelUpPercent > m._arg1;
			case InformationMessage.Condition.NumberOfSymbolsEqualTo:
				// The float argument is truncated, so 2.7 asks for exactly 2 symbols. A symbol
				// missing from the machine's collection never matches.
				return HasSymbol(scm, m._arg2) && scm.NumFinalBoardSymbols(m._arg2) == (int)m._arg1;
			case InformationMessage.Condition.NumberOfSymbolsGreaterThan:
				return HasSymbol(scm, m._arg2) && scm.NumFinalBoardSymbols(m._arg2) > (int)m._arg1;
			case InformationMessage.Condition.PayoutGreaterThan:
				return summary != null && summary._totalPayout > m._arg1;
			case InformationMessage.Condition.ShowProgressiveDetails:
				return TournamentDataManager.instance != null && TournamentDataManager.instance.TryGetProgressiveTournament(model._id) != null;
		}
		// None and any unlisted condition always pass.
		return true;
	}

	private static bool HasSymbol(SymbolCollectionManagerModel scm, SymbolValue value)
	{
		return scm != null && scm._symbols != null && System.Array.Exists(scm._symbols, s => s != null && s._value == value);
	}

	private string Format(string text, PaylineResult result)
	{
		SlotMachineModel model = _slotMachine._model;
		SymbolCollectionManagerModel scm = model._symbolCollectionManagerModel;
		bool ways = model._themeConfig != null && model._themeConfig._use1024Paylines;
		// Machine-wide placeholders are replaced first. Symbol names fall back to the given word
		// when the collection has no name for them, and a missing theme config or tournament data
		// leaves an empty string.
		text = text.Replace("%MAX_LINES%", model._themeConfig != null ? model._themeConfig.GetNumPaylines().ToString() : string.Empty)
			.Replace("%LINE_TYPE%", ways ? "Ways" : "Lines")
			.Replace("%SCATTER%", scm.GetNameForSymbolIdSafe(SymbolValue.Hi_Scatter, "Scatter"))
			.Replace("%BONUS%", scm.GetNameForSymbolIdSafe(SymbolValue.Hi_Bonus, "Bonus"))
			.Replace("%WILD%", scm.GetNameForSymbolIdSafe(SymbolValue.Hi_Wild, "Wild"))
			.Replace("%BONUS_GAME%", model._themeConfig != null ? model._themeConfig._bonusGameType.ToString() : string.Empty)
			.Replace("%TOURNEY_MIN_BET%", TournamentDataManager._data != null ? TournamentDataManager._data.minBetAmount.ToString("N0") : string.Empty);
		if (result != null)
		{
			// the win of one way before its multiplier: the text adds the multiplier and the ways count itself
			double win = Mathf.Round((float)(result._payOut * model._lastBetAmount / (result._multiplier * result._accumulate)));
			text = text.Replace("%TOTAL_WIN_AMOUNT%", model._currentSpinResultSummary._totalPayout.ToString("N0"))
				.Replace("%MULTIPLIER_PREFIX%", result._multiplier > 1 ? result._multiplier + "x " : string.Empty)
				.Replace("%SYMBOL_COUNT%", result._count.ToString())
				.Replace("%SYMBOL_NAME%", result._isGroup ? result._groupName : scm.GetNameForSymbolIdSafe(result._symbol, result._symbol.ToString()))
				.Replace("%WIN_AMOUNT%", win.ToString("N0"))
				.Replace("%RESULT_NUM_WAYS_SUFFIX%", result._accumulate > 1 ? " x" + result._accumulate + " ways" : string.Empty);
		}
		// Brackets are stripped after all replacements, so text in square brackets keeps its
		// content but loses the brackets.
		return text.Replace("[", string.Empty).Replace("]", string.Empty);
	}

	private void Show(string text)
	{
		// Without a text box the text is still logged.
		TextBoxProxy box = _slotMachine != null && _slotMachine._uiManagerSlotMachine != null ? _slotMachine._uiManagerSlotMachine._xPaysY : null;
		if (box != null)
		{
			box.text = text;
		}
		if (_loggedThisSpin.Add(text))
		{
			FC.Debug.Log("Info: " + text);
		}
	}
}
