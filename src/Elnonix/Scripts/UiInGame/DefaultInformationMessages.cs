/*
 * Asset whose constructor fills _defaultMessages with a starter set of information messages. Each
 * entry pairs text holding placeholder tokens, such as %SCATTER% or [%BONUS_GAME%], with the event
 * that shows it. It may add a condition and up to two arguments, and it picks a storage mode of
 * shuffle bag or ordered list. Because the list is built in the constructor, a new asset starts
 * with these entries; fields stored in an existing asset overwrite them when Unity loads it.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu]
public class DefaultInformationMessages : ScriptableObject {
    public List<InformationMessage> _defaultMessages;

    public DefaultInformationMessages() {
        var messages = new List<InformationMessage>();
        
        // The only entry tied to the load event.
        messages.Add(new InformationMessage() {
            _text = @"Playing [%MAX_LINES%] [%LINE_TYPE%] - Good Luck!",
            _showEvent = InformationMessage.ShowEvent.OnLoad,
            _storage = InformationMessage.Storage.ShuffleBag
        });

        messages.Add(new InformationMessage() {
            _text = @"Bet %TOURNEY_MIN_BET% or above to win Jackpot",
            _showEvent = InformationMessage.ShowEvent.OnNoWin,
            _condition = InformationMessage.Condition.ShowProgressiveDetails,
            _storage = InformationMessage.Storage.OrderedList
        });

        // The condition pairs a count of 2 in _arg1 with the scatter symbol in _arg2, one fewer
        // than the 3 the text names.
        messages.Add(new InformationMessage() {
            _text = @"3+ %SCATTER% awards FREE SPINS!",
            _showEvent = InformationMessage.ShowEvent.OnNoWin,
            _condition = InformationMessage.Condition.NumberOfSymbolsEqualTo,
            _arg1 = 2,
            _arg2 = SymbolValue.Hi_Scatter,
            _storage = InformationMessage.Storage.OrderedList
        });

        messages.Add(new InformationMessage() {
            _text = @"3+ %BONUS% awards the [%BONUS_GAME%] BONUS!",
            _showEvent = InformationMessage.ShowEvent.OnNoWin,
            _condition = InformationMessage.Condition.NumberOfSymbolsEqualTo,
            _arg1 = 2,
            _arg2 = SymbolValue.Hi_Bonus,
            _storage = InformationMessage.Storage.OrderedList
        });

        // Same condition family as above, with a count of 0 and the wild symbol.
        messages.Add(new InformationMessage() {
            _text = @"%WILD% substitutes for other symbols!",
            _showEvent = InformationMessage.ShowEvent.OnNoWin,
            _condition = InformationMessage.Condition.NumberOfSymbolsGreaterThan,
            _arg1 = 0,
            _arg2 = SymbolValue.Hi_Wild,
            _storage = InformationMessage.Storage.OrderedList  
        });

        messages.Add(new InformationMessage() {
            _text = @"Spin to Win!",
            _showEvent = InformationMessage.ShowEvent.OnNoWin,
            _condition = InformationMessage.Condition.BettingMax,
            _storage = InformationMessage.Storage.OrderedList
        });

        // _arg1 here holds a fraction, 0.75, rather than a symbol count.
        messages.Add(new InformationMessage() {
            _text = @"Bigger Bets Level Up Faster!",
            _showEvent = InformationMessage.ShowEvent.OnNoWin,
            _condition = InformationMessage.Condition.LevelUpPercentGreaterThan,
            _arg1 = 0.75f,
            _storage = InformationMessage.Storage.OrderedList
        });

        messages.Add(new InformationMessage() {
            _text = @"Bet Big to Win Big!",
            _showEvent = InformationMessage.ShowEvent.OnNoWin,
            _condition = InformationMessage.Condition.NotBettingMax,
            _storage = InformationMessage.Storage.OrderedList
        });

        // Spin messages use a shuffle bag and carry no condition.
        messages.Add(new InformationMessage() {
            _text = @"Bet Big! Win Big!",
            _showEvent = InformationMessage.ShowEvent.OnSpin,
            _storage = InformationMessage.Storage.ShuffleBag
        });

        messages.Add(new InformationMessage() {
            _text = @"Good Luck!",
            _showEvent = InformationMessage.ShowEvent.OnSpin,
            _storage = InformationMessage.Storage.ShuffleBag
        });

        // The two show events are combined with a bitwise OR, so this entry applies on a normal
        // win and on a free-spins win alike.
        messages.Add(new InformationMessage() {
            _text = @"3+ %BONUS% awards the [%BONUS_GAME%] BONUS!",
            _showEvent = InformationMessage.ShowEvent.OnWin | InformationMessage.ShowEvent.OnWinFS,
            _condition = InformationMessage.Condition.BonusGamePlaysGreaterThan,
            _arg1 = 0,
            _storage = InformationMessage.Storage.OrderedList
        });

        messages.Add(new InformationMessage() {
            _text = @"3+ %SCATTER% awards FREE SPINS!",
            _showEvent = InformationMessage.ShowEvent.OnWin | InformationMessage.ShowEvent.OnWinFS,
            _condition = InformationMessage.Condition.FreeSpinsWonGreaterThan,
            _arg1 = 0,
            _storage = InformationMessage.Storage.OrderedList
        });

        // The longest template uses several bracketed tokens for the win amount, symbol count,
        // symbol name and ways suffix. A threshold of 0 pairs it with any positive payout.
        messages.Add(new InformationMessage() {
            _text = @"Win [%TOTAL_WIN_AMOUNT%]: [%MULTIPLIER_PREFIX%][%SYMBOL_COUNT%] of a Kind [%SYMBOL_NAME%] pays [%WIN_AMOUNT%][%RESULT_NUM_WAYS_SUFFIX%]",
            _showEvent = InformationMessage.ShowEvent.OnWin | InformationMessage.ShowEvent.OnWinFS,
            _condition = InformationMessage.Condition.PayoutGreaterThan,
            _arg1 = 0,
            _storage = InformationMessage.Storage.OrderedList
        });

           
        // The list is assigned only after all twelve entries are added.
        _defaultMessages = messages;
    }
}
