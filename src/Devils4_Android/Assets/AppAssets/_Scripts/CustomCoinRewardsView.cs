/*
 * Animates a coin-reward win after the reels stop. Each coin symbol found by CustomCoinRewards is
 * moved onto the overlay layer, tweened toward the reels' position and enlarged. After a 1.5 s
 * pause each coin is tweened back to its start and returned to the symbols layer. Only the last
 * coin's arrival spews coins toward a credit balance and shows the win amount. Animate runs a
 * position tween, with an optional completion callback, alongside a scale tween on the symbol's
 * icon.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class CustomCoinRewardsView : MonoBehaviour {
    private SlotMachine _slotMachine;
    private CustomCoinRewards _customCoinRewards;

    private void Awake() {
        _slotMachine = SlotMachine.instance;
        _customCoinRewards = _slotMachine._model.GetCustomMechanics<CustomCoinRewards>();
        _slotMachine.OnReelsStopBlocking += OnReelsStopBlocking;
    }

    private void OnDestroy() {
        _slotMachine.OnReelsStopBlocking -= OnReelsStopBlocking;
    }

    private IEnumerator OnReelsStopBlocking() {
        if (_customCoinRewards != null && _customCoinRewards._triggered) {
            var initialPositions = new List<Vector3>();
            for (int i = 0; i < _customCoinRewards._symbolPositions.Count; i++) {
                var p = _customCoinRewards._symbolPositions[i];

                // Board rows exclude the hidden symbols at the top of the reel, so
                // EXTRA_SYMBOLS_TOP is added to reach the reel's own symbol index.
                var reelSymbol = _slotMachine.GetSymbolForPosition(p._col, p._row + SlotReelModel.EXTRA_SYMBOLS_TOP);
                // The target is the reels' world position moved 1000 units toward negative z.
                var finalPos = _slotMachine._uiManagerSlotMachine._reels.position + new Vector3(0, 0, -1000);
                bool isLastCoin = i == _customCoinRewards._symbolPositions.Count - 1;

                // Start positions are stored by index so the second loop can send each coin back
                // to where it began.
                initialPositions.Add(reelSymbol._t.position);
                HelperMethods.ChangeLayer(reelSymbol.gameObject, Layers.reelsOverlayLayer, false);
                Animate(reelSymbol, finalPos, 0.5f, new Vector3(1.4f, 1.4f, 1), () => {
                    if (isLastCoin) {
                        // During free spins the spewed coins carry zero payout, while the shown
                        // win message still uses _winAmount. The spew targets the free-spin
                        // balance when the machine is free spinning and that balance exists.
                        var payout = 0d;
                        if (!SlotMachine.instance._model._isFreeSpinning) {
                            payout = _customCoinRewards._winAmount;
                        }

                        var cb = CreditBalance.instanceTotalCredits;
                        if (_slotMachine.IsFreeSpinning() && CreditBalance.instanceFreeSpin != null) {
                            cb = CreditBalance.instanceFreeSpin;
                        }
                        SpewManager.instance.SpewFakeCoins(
                            payout,
                            0.1f,
                            reelSymbol._t,
                            Vector3.zero,
                            cb
                        );
                        _slotMachine._regularWinMessages.ShowWinAmount(_customCoinRewards._winAmount, reelSymbol._t.position + new Vector3(0, 0, -20), new Vector3(0, -50, 0), 1.6f);
                    }
                });
            }
            // The 1.5 s covers the 0.5 s flight plus time for the spew and message before the
            // coins return.
            yield return new WaitForSeconds(1.5f);

            for (int i = 0; i < _customCoinRewards._symbolPositions.Count; i++) {
                var p = _customCoinRewards._symbolPositions[i];

                // Symbols are looked up again by position, and each is sent back to the start
                // position stored at the same index.
                var reelSymbol = _slotMachine.GetSymbolForPosition(p._col, p._row + SlotReelModel.EXTRA_SYMBOLS_TOP);
                Animate(reelSymbol, initialPositions[i], 0.5f, Vector3.one, () => {
                    HelperMethods.ChangeLayer(reelSymbol.gameObject, Layers.symbolsLayer, false);
                });
            }
            yield return new WaitForSeconds(0.5f);
        }
    }

    /// <summary>
    /// The duration applies to both tweens. The callback runs when the position tween completes,
    /// and a symbol without an icon only moves.
    /// </summary>
    public void Animate(SlotReelSymbol symbol, Vector3 finalPos, float duration, Vector3 scale, System.Action callback) {
        HOTween.To(symbol._t, duration, new TweenParms()
            .Prop("position", finalPos)
            .Ease(EaseType.EaseOutQuad)
            .OnComplete(() => {
                if (callback != null) {
                    callback();
                }
            })
        );
        if (symbol._symbolIcon != null) {
            HOTween.To(symbol._symbolIcon._t, duration, new TweenParms()
                .Prop("localScale", scale)
            );
        }
    }
}
