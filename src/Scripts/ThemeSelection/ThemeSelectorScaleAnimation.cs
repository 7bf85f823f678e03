/*
 * Zooms a copy of the chosen lobby card toward the screen while fading two black layers in. The
 * screen stays black until the slot machine's theme has loaded and, when the theme shows its
 * paytable at start, until the paytable is shown and ready, for at most five seconds. It then
 * fades out and destroys itself. PlayAnimation starts the coroutine only when none is running.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine.Analytics;

public class ThemeSelectorScaleAnimation : ThemeSelectorAnimation
{
    public Image _backBlackLayer;
    public Image _frontBlackLayer;

    private Coroutine _animation = null;
    private bool _machineLoaded = false;

    public override void PlayAnimation(Transform newCard)
    {
        if (_animation == null)
        {
            _animation = StartCoroutine(PlayAnimationCor(newCard));
        }
    }

    private IEnumerator PlayAnimationCor(Transform lobbyCard)
    {
        _machineLoaded = false;
        _backBlackLayer.color = Vector4.zero;
        _frontBlackLayer.color = Vector4.zero;

        // The copy is parented here and drawn on the Popup sorting layer at order -1 with its
        // skeleton animations enabled, while the original card's animation root is hidden.
        Transform newCard = Instantiate(lobbyCard.gameObject).transform;
        newCard.SetParent(transform, false);
        newCard.position = lobbyCard.transform.position;

        Renderer[] renderers = newCard.GetComponentsInChildren<Renderer>();
        for (int i = 0, n = renderers.Length; i < n; i++)
        {
            renderers[i].sortingLayerName = "Popup";
            renderers[i].sortingOrder = -1;
        }

        SkeletonAnimation[] skeletonAnims = newCard.GetComponentsInChildren<SkeletonAnimation>();
        for (int i = 0, n = skeletonAnims.Length; i < n; i++)
        {
            skeletonAnims[i].enabled = true;
        }

        ThemeSelectorCard theme = lobbyCard.GetComponentInChildren<ThemeSelectorCard>();
        if (theme != null)
        {
            theme._animationRoot.gameObject.SetActive(false);
        }

        // The position and scale tweens both take one second, and the scale grows to six times its
        // start, e.g. 1 to 6. The copy is destroyed when the front layer finishes turning black.
        DOTween.To(() => { return newCard.position; },
                    pos => { newCard.position = pos; },
                    new Vector3(511.42f, 216.2f, 0), 1);

        DOTween.To(() => { return newCard.localScale; },
                    scale => { newCard.localScale = scale; },
                    newCard.localScale * 6, 1);

        DOTween.To(() => _backBlackLayer.color, bColor => { _backBlackLayer.color = bColor; }, Color.black, 0.5f);

        DOTween.To(() => _frontBlackLayer.color, bColor => { _frontBlackLayer.color = bColor; }, Color.black, 1f).
                        OnComplete(() => Destroy(newCard.gameObject));

        // Waiting 1.1 seconds lets the one-second tweens finish before checking whether the
        // machine has loaded.
        yield return new WaitForSeconds(1.1f);

        while (SlotMachine.instance == null || !SlotMachine.instance._themeLoaded)
            yield return 1;

        if (SlotMachine.instance._themeConfig._showPaytableOnStart)
        {
            System.DateTime safety = System.DateTime.UtcNow.AddSeconds(5);

            while (Paytable.instance == null || !(Paytable.instance._shown && Paytable.instance._doneLoading))
            {
                yield return 1;

                // Stops waiting when a full-screen window opens or five seconds pass, so a
                // paytable that never becomes ready cannot keep the screen black.
                if (UiManager.instance._currentFullScreenWindow != null || System.DateTime.UtcNow > safety)
                    break;
            }
        }

        _backBlackLayer.gameObject.SetActive(false);
        DOTween.To(() => _frontBlackLayer.color, bColor => { _frontBlackLayer.color = bColor; }, Color.clear, 0.5f);

        yield return new WaitForSeconds(0.5f);
        _animation = null;
        Destroy(this.gameObject);
    }
}
