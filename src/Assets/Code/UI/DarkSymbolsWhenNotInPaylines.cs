/*
 * Dims reel symbols before payline results are shown, but only when the spin has at least one
 * payline win. It walks every reel's symbols from top to bottom and calls Apply on each icon's
 * SymbolAnimationDarkWhileSpinning, skipping icons that have none; OnDestroy removes the
 * subscription.
 */
using UnityEngine;

public class DarkSymbolsWhenNotInPaylines : MonoBehaviour
{
    SlotMachine _slotMachine;
    
    void Awake()
    {
        _slotMachine = SlotMachine.instance;
        _slotMachine.OnBeforeShowPaylineResults += OnBeforeShowPaylineResults;
    }

    void OnDestroy()
    {
        _slotMachine.OnBeforeShowPaylineResults -= OnBeforeShowPaylineResults;
    }

    void OnBeforeShowPaylineResults()
    {
        bool foundWin = _slotMachine._model._currentPaylineResults.Count > 0;

        if (!foundWin)
        {
            return;
        }

        var symbols = _slotMachine._reels;

        foreach (var symbol in symbols)
        {
            foreach (var line in symbol._symbolsFromTopToBottom)
            {
                if (line._symbolIcon != null)
                {
                    var dim = line._symbolIcon.GetComponent<SymbolAnimationDarkWhileSpinning>();

                    if (dim != null)
                    {
                        dim.Apply();
                    }
                }
            }
        }
    }
}
