/*
 * Plays the view side of the expanding-symbol mechanic after the model has already rewritten the
 * board. As each reel stops, it flags that reel's symbols so the expanded column is marked as
 * modified. Once all reels have stopped, a coroutine walks the reels and starts the expand
 * animation and sound for each reel whose roll succeeded. It plays a separate sound for a found
 * symbol that did not expand, and waits one second if anything expanded.
 */
using UnityEngine;
using System.Collections;

public class ExpandingSymbolsView : MonoBehaviour {

    // View props
	public FCSoundClip _sound; // JIRA 800 WWWWWWWWW
	public FCSoundClip _noExpandSound; // JIRA 800 WWWWWWWWW

    /// <summary>
    /// Duration in seconds passed to each symbol's expand animation.
    /// </summary>
    private const float EXPAND_TIME = 0.25f;

	private SlotMachine _slotMachine;
	private SymbolCollectionManagerModel _symbolCollMgr;
	private ExpandingSymbols _expandingSymbols;

    private bool expanded; // track if at least one symbol was expanded, for rollup delay

    void Awake () {
		_slotMachine = SlotMachine.instance;
		_symbolCollMgr = _slotMachine._symbolCollectionManager._model;
		_expandingSymbols = _slotMachine._model.GetCustomMechanics<ExpandingSymbols>();

		if (_expandingSymbols == null)
		{
			FC.Debug.LogError("Expanding symbols mechanics not found.");
		}

		_slotMachine.OnReelStop += OnReelStop;
		_slotMachine.OnReelsStopBlocking += OnReelsStopBlocking;
	}

	private void OnDestroy()
	{
		_slotMachine.OnReelStop -= OnReelStop;
		_slotMachine.OnReelsStopBlocking -= OnReelsStopBlocking;
	}

	private void OnReelStop(int reelId)
	{
		SetSymbolsFlags(reelId);
	}

	/// <summary>
	/// Expands every reel in order, then waits one second only if at least one expansion played,
	/// and resets the flag for the next spin.
	/// </summary>
	private IEnumerator OnReelsStopBlocking()
	{
		int numReels = _slotMachine._model._numReels;
		for (int reelId = 0; reelId < numReels; reelId++)
		{
			Expand(reelId);
		}

		if (expanded)
		{
			yield return new WaitForSeconds(1f);
			expanded = false;
		}
	}

	private void Expand(int reelId)
	{
        // The visible row count and middle-row index are taken from reel 0 and applied to every
        // reel.
        var reelModel = _slotMachine._model._reels[0];
        var symbolsVisible = reelModel._numSymbolsVisible;

        // Loop symbols
        for (int index = 0; index < symbolsVisible; index++)
        {
            var symbol = _expandingSymbols._symbolsToExpand[reelId, index];
            if (symbol != null && symbol._symbolValue != SymbolValue.None)
            {
                if (symbol._willExpand)
                {
                    // The count covers the whole symbol strip, including the extra rows above the
                    // visible ones.
                    var symbolCount = _slotMachine._model._reels[reelId]._view._symbolsFromTopToBottom.Length;

                    var slotSymbol = _slotMachine._model._reels[reelId]._view._symbolsFromTopToBottom[index + SlotReelModel.EXTRA_SYMBOLS_TOP];

                    var symbolModel = _symbolCollMgr.GetSymbolForSymbolId(symbol._symbolValue);

                    if (symbolModel._expandingSymbolAnimation != null)
                    {
                        // Every symbol in the strip is marked as modified first, then the one
                        // playing the expansion has its flag cleared again.
                        for (int j = 0; j < symbolCount; j++)
                        {
                            _slotMachine._model._reels[reelId]._view._symbolsFromTopToBottom[j]._wasModifiedDuringExpanding = true;
                        }

                        slotSymbol.PlayExpandableSymbolAnim(symbolModel, slotSymbol.transform.position, index, EXPAND_TIME);
                        slotSymbol._wasModifiedDuringExpanding = false; // JIRA 800 KKKKKKK - fix for rollup visible after expansion

                    }
                    else
                    {
                        // Without an expanding animation on the symbol model, the animation plays
                        // on the symbol at reel 0's middle-row index. That index is used directly,
                        // without the EXTRA_SYMBOLS_TOP offset.
                        var slotSymbol2 = _slotMachine._model._reels[reelId]._view._symbolsFromTopToBottom[reelModel._middleSymbol];
                        slotSymbol2.PlayExpandableSymbolAnim(symbolModel, slotSymbol2.transform.position, index, EXPAND_TIME);
                    }

                    // JIRA 800 WWWWWWWWWWWWWWWW
                    FCSoundClip audioFile = _sound._audioClip != null ? _sound : AudioPlayer.instance._globalAudio._defaultExpandingWildSound;
                    // Uses _sound when it has a clip, otherwise the global default expanding-wild
                    // sound.
                    AudioPlayer.instance.PlaySoundEffect(audioFile);

                    expanded = true;
                    
                }
                else if (_noExpandSound._audioClip != null)
                {
                    // JIRA 800 WWWWWWWWWWWWWWWW
                    AudioPlayer.instance.PlaySoundEffect(_noExpandSound);
                }

                // Only the first recorded cell per reel is handled, and the mechanic records at
                // most one per reel.
                break;
            }
        }
    }

    /// <summary>
    /// Applies the same flag pattern as Expand as soon as a reel stops, so the flags are set before
    /// the expansion step runs. Reels without a successful roll are left untouched.
    /// </summary>
    void SetSymbolsFlags(int reelId)
    {
        for (int i = 0; i < _slotMachine._model._reels[0]._numSymbolsVisible; i++)
        {
            var symbol = _expandingSymbols._symbolsToExpand[reelId, i];
            if (symbol != null && symbol._symbolValue != SymbolValue.None)
            {
                if (symbol._willExpand)
                {
                    var symbolCount = _slotMachine._model._reels[reelId]._view._symbolsFromTopToBottom.Length;

                    var slotSymbol = _slotMachine._model._reels[reelId]._view._symbolsFromTopToBottom[i + SlotReelModel.EXTRA_SYMBOLS_TOP];

                    var symbolModel = _symbolCollMgr.GetSymbolForSymbolId(symbol._symbolValue);

                    if (symbolModel._expandingSymbolAnimation != null)
                    {
                        for (int j = 0; j < symbolCount; j++)
                        {
                            _slotMachine._model._reels[reelId]._view._symbolsFromTopToBottom[j]._wasModifiedDuringExpanding = true;
                        }

                        slotSymbol._wasModifiedDuringExpanding = false;  // JIRA 800 KKKKKKK - fix for rollup visible after expansion
                    }

                    break;
                }
            }
        }
    }
}
