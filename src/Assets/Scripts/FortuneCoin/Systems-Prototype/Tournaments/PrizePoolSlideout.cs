/*
 * Shows a slide-out listing the tournament's prize tiers, with one PrizePoolRow per payout level.
 * Show scales the panel up from zero and asks TournamentDataManager for fresh payouts. When the
 * scale-in finishes, it fills rows from the payouts already cached. The OnPayoutsUpdated event is
 * subscribed only while the object is enabled, and it rebuilds the rows when the request answers.
 * Hide shrinks the panel and then deactivates it, which also drops the subscription.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections;

public class PrizePoolSlideout : MonoBehaviour
{
    public int _maxRows = 10;
    public RectTransform _contentPanel;
    public GameObject _rowPrefab;
    public RectTransform _fbButton;
    public ScrollRect _scrollArea;

    RectTransform _rt;
    bool _isShown;

    void OnEnable()
    {
        _rt = GetComponent<RectTransform>();
        TournamentDataManager.instance.OnPayoutsUpdated += OnPayoutsUpdated;

        if (Facebook.Unity.FB.IsLoggedIn)
        {
            _fbButton.gameObject.SetActive(false);
        }
    }

    void OnPayoutsUpdated(TournamentPayoutLevel[] tournamentPayoutLevels)
    {
        StartCoroutine(Populate());
    }

    void OnDisable()
    {
        TournamentDataManager.instance.OnPayoutsUpdated -= OnPayoutsUpdated;
    }

    public void Toggle()
    {
        if (_isShown)
        {
            Hide();
        }
        else
        {
            Show();
        }
    }

    public void Show()
    {
        if (_isShown) return;
        // The scale is zeroed before activation so the panel grows from nothing instead of
        // appearing at full size.
        transform.localScale = Vector3.zero;
        gameObject.SetActive(true);
        _isShown = true;
        SendPullRequest();
        Scale(_rt, Vector3.one, 0.1f, Ease.InCubic, () => { StartCoroutine(Populate()); });
    }

    public void Hide()
    {
        // Hide does not check _isShown; the flag is cleared only when the shrink tween completes
        // and calls HideImmediate.
        Scale(_rt, Vector3.zero, 0.1f, Ease.InCubic, HideImmediate);
    }

    void SendPullRequest()
    {
        TournamentDataManager.instance.GetPayoutForTournament();
    }

    public void OnFbButtonPressed()
    {
        if (!SlotMachine.instance._inBonusGame)
        {
            LobbyBottomBar.instance.ConnectToFB("prize pool slideout");
        }
    }

    IEnumerator Populate()
    {
        TournamentPayoutLevel[] payouts = TournamentDataManager.instance.GetPayouts();
        if (payouts == null)
            yield break;

        Clear();
        // Destroy takes effect only at the end of the frame, so waiting one frame keeps the old
        // rows out of the childCount check below.
        yield return 1;

        LayoutElement layout = _scrollArea.GetComponent<LayoutElement>();
        bool sized = false;
        foreach (var payout in payouts)
        {
            var row = Instantiate(_rowPrefab).GetComponent<PrizePoolRow>();
            row.SetData(payout.p[0], payout.p[1], payout.c, payout.x);
            var rt = row.GetComponent<RectTransform>();
            rt.SetParent(_contentPanel, false);

            // Once _maxRows rows exist, this waits a frame for the layout to grow the content,
            // then pins the scroll area's minimum height to it, so later rows overflow and scroll.
            // With _maxRows 10 and 15 payouts, the height is that of 10 rows.
            if (_contentPanel.childCount >= _maxRows && !sized)
            {
                yield return 1;
                layout.minHeight = _contentPanel.sizeDelta.y; // sizeDelta height increases after adding
                sized = true;
            }
        }

        // With fewer rows than _maxRows, the scroll area fits all of them; for example, 4 payouts
        // give the height of 4 rows.
        if (!sized)
        {
            yield return 1;
            layout.minHeight = _contentPanel.sizeDelta.y; // sizeDelta height increases after adding
        }
    }

    void Clear()
    {
        var nodes = _contentPanel.GetComponentsInChildren<PrizePoolRow>(true);
        foreach (var node in nodes)
        {
            Destroy(node.gameObject);
        }
    }

    public void HideImmediate()
    {
        gameObject.SetActive(false);
        _isShown = false;
    }

    void Scale(RectTransform rt, Vector3 to, float animTime, Ease easeType, System.Action onComplete = null)
    {
        DOTween.To(() => rt.localScale, x => rt.localScale = x, to, animTime)
            .SetEase(easeType)
            .OnComplete(() =>
            {
                if (onComplete != null)
                {
                    onComplete();
                }
            });
    }
}
