/*
 * Keeps a round-progress strip in step with the pick game found on the same GameObject. Start
 * subscribes to the game's round-start event. Each new round changes the level label and pops in
 * that round's revealed marker. It also moves a thumb marker onto the round's position.
 */
using System;
using DG.Tweening;
using FC;
using UnityEngine;
using Ease = DG.Tweening.Ease;
using Debug = FC.Debug;

public class ProgressivePickRoundsProgress: MonoBehaviour
{
    public TextBoxProxy _levelLabel;
    public RoundView[] _views;
    public Transform _thumb;

    private ProgressivePickGame _game;

    [Serializable]
    public class RoundView
    {
        public Transform _t;
        public TextBoxProxy _winAmount;
        public GameObject _revealed;
    }
    
    void Start ()
    {
        _game = GetComponent<ProgressivePickGame>();
        // Without the game component there is no subscription, and the strip never updates.
        if (_game == null)
        {
            Debug.LogError("Progressive pick not found.");
            return;
        }

        _game.OnRoundStart += OnRoundStart;
    }

    private void OnRoundStart(ProgressivePickGame game)
    {
        UpdateLevelLabel(game);
        
        // Round 0 and rounds past the last view change only the label. The value is rounded before
        // it is used as an index.
        if (game.currentRound > 0 && game.currentRound < _views.Length)
        {
            var view = _views[Mathf.RoundToInt(game.currentRound)];
            if (view._revealed != null)
            {
                view._revealed.SetActive(true);
                // The scale is reset to zero first, so the marker pops from nothing up to full
                // size over 0.35 seconds. Once the pop ends, the round's base transform is hidden.
                view._revealed.transform.localScale = Vector3.zero;
                view._revealed.transform.DOScale(new Vector3(1, 1, 1), 0.35f).SetEase(Ease.OutBack).OnComplete(() =>
                {
                    view._t.gameObject.SetActive(false); 
                });
            }
            
            if (view._t != null && _thumb != null)
            {
                // The thumb moves to the round's position over 1 second with an elastic ease.
                _thumb.transform.DOMove(view._t.position, 1f).SetEase(Ease.InOutElastic);
            }
        }
    }

    private void UpdateLevelLabel(ProgressivePickGame game)
    {
        if (game == null || _levelLabel == null)
        {
            return;
        }

        // The scale is captured before the tween so the label returns to its authored size.
        Vector3 startScale = _levelLabel.transform.localScale;
        var outInDuration = 0.5f;

        _levelLabel.transform.DOScale(Vector3.zero, outInDuration * 0.5f).SetEase(Ease.InBack).OnComplete(() =>
        {
            // The text changes while the label is at zero scale, halfway through the 0.5 second
            // out-and-in. Round 0 shows "Level 1".
            _levelLabel.text = "Level " + (Mathf.RoundToInt(game.currentRound) + 1);
            _levelLabel.transform.DOScale(startScale, outInDuration * 0.5f);
        });
    }
}
