/*
 * During the tutorial's reveal, pulses each help symbol's static sprite toward a dim translucent
 * gray in an endless yoyo, each symbol starting 0.1 seconds after the previous one. When
 * _darkenReels is set, it also dims every sprite tagged reels_background. OnCancel kills the
 * pulses, resets the sprites to white and restores the dimmed reel sprites.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;

public class MachineSymbolTutorialBlinkAnimator : MonoBehaviour
{
    private MachineSymbolTutorial _tutorial;

    public bool _darkenReels = false;
    /// <summary>
    /// Holds the color of the last tagged renderer dimmed; OnCancel restores every dimmed renderer
    /// to this one value.
    /// </summary>
    private Color _initialReelsColor;

    private List<Tweener> _tweens = new List<Tweener>();
    private List<SpriteRenderer> _reels = new List<SpriteRenderer>();

    void Start()
    {
        _tutorial = GetComponent<MachineSymbolTutorial>();
        if (_tutorial != null)
        {
            _tutorial.OnStartShow += OnStartShow;
            _tutorial.OnCancel += OnCancel;
        }

    }

    void OnDestroy()
    {
        if (_tutorial != null)
        {
            _tutorial.OnStartShow -= OnStartShow;
            _tutorial.OnCancel -= OnCancel;
        }
    }

    void OnStartShow()
    {
        Animate();

        if (_darkenReels)
        {
            var customTags = FindObjectsOfType<CustomTag>();

            foreach (var customTag in customTags)
            {
                if (customTag._tag == "reels_background")
                {
                    var sr = customTag.GetComponent<SpriteRenderer>();
                    if (sr != null)
                    {
                        _initialReelsColor = sr.color;
                        // Multiplying a Color by 0.3 scales all four channels, alpha included.
                        var newColor = _initialReelsColor * 0.3f;
                        sr.color = newColor;
                        _reels.Add(sr);
                    }
                }
            }
        }
    }
    
    private void OnCancel()
    {
        foreach (Tweener tw in _tweens)
        {
            tw.Kill();
        }

        for (int i = 0; i < _tutorial._symbols.Count; i++)
        {
            var symbol = _tutorial._symbols[i];
            if (symbol._symbol != null && symbol._symbol._symbolIcon != null)
            {
                SpriteRenderer sr = symbol._symbol._symbolIcon._staticAnimationSR;
                if (sr != null)
                {
                    // Killing the tweens leaves sprites wherever the pulse stopped, so each is
                    // reset to white.
                    sr.color = Color.white;
                }
            }
            
        }

        if (_darkenReels)
        {
            foreach (var reel in _reels)
            {
                reel.color = _initialReelsColor;
            }
        }
    }

    void Animate()
    {
        if (_tutorial == null || _tutorial._symbols == null)
            return;

        for (int i = 0; i < _tutorial._symbols.Count; i++)
        {
            var symbol = _tutorial._symbols[i];

            if (symbol != null && symbol._symbol != null && symbol._symbol._symbolIcon != null)
            {
                SpriteRenderer sr = symbol._symbol._symbolIcon._staticAnimationSR;
                if (sr != null)
                {
                    // Loops forever, yoyoing to gray at 0.2 alpha every 0.4 seconds; symbol i
                    // starts after i times 0.1 seconds.
                    Tweener tw = DOTween.To(() => sr.color, (x) => sr.color = x, new Color(0.4f, 0.4f, 0.4f, 0.2f), 0.4f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutCirc).SetDelay(i * 0.1f);
                    _tweens.Add(tw);
                }
            }

        }
    }
}
