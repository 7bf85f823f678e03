/*
 * Drives one scrolling digit strip by moving its RectTransform vertically, where one full travel
 * of _yMax covers the ten digits and positions wrap modulo _yMax. ScrollToDigit gets a forward
 * distance from GetDistanceToDigit and hands it to Scroll, which jumps or tweens with DOTween. The
 * strip can also become a dollar sign or be hidden, and ResetText restores the digit state before
 * the next scroll.
 */
using UnityEngine;
using DG.Tweening;
using ZENLANIX;

public class JackpotCounterDigit : MonoBehaviour
{
    public TextBoxProxy _digitText;
    public GameObject _comma;
    public float _yStart, _yMax;
    public bool _snapToGrid = false;

    RectTransform _rt;
    float _yStep, _ySnap;
    bool _isScrolling;
    Tweener _tweener;
    bool _reverse = false;
    float _yFree = 0f;
    string _startText;
    bool _dollarSign;
    bool _visible;

    /// <summary>
    /// Keeps the unrounded position; with _snapToGrid set, the on-screen y is rounded to a multiple
    /// of _ySnap while the tween still moves freely.
    /// </summary>
    float _y
    {
        get
        {
            return _yFree;
        }

        set
        {
            _yFree = value;
            if (_rt != null)
            {
                _rt.anchoredPosition = new Vector2(_rt.anchoredPosition.x, _snapToGrid ? Mathf.Round(value / _ySnap) * _ySnap : value);
            }
        }
    }

    void Awake()
    {
        _visible = true;
        _rt = GetComponent<RectTransform>();
        // Example: _yMax 500 gives 50 per digit and a snap grid of 5.
        _yStep = _yMax / 10f;
        _ySnap = _yStep / 10f;
        _startText = _digitText._tmProUGUI.text;
    }

    /// <summary>
    /// Negates every position value so the strip scrolls the other way; a second call restores the
    /// signs.
    /// </summary>
    public void ToggleScrollDirection()
    {
        _reverse = !_reverse;
        _y *= -1f;
        _yStep *= -1f;
        _ySnap *= -1f;
        _yStart *= -1f;
        _yMax *= -1f;
    }

    public void SetDollarSign()
    {
        ResetText();
        if (_comma != null)
        {
            _comma.SetActive(false);
        }

        _y = (GameSettings.instance._isClassic && !GameSettings.instance._isLights) ? -_ySnap / 2f : 0f;
        _digitText.text = "$";
        _dollarSign = true;
    }

    public void SetVisisble(bool visible)
    {
        _visible = visible;
        _digitText.gameObject.SetActive(visible);
        if (_comma != null)
        {
            _comma.SetActive(visible);
        }
    }

    public void ResetText()
    {
        if (_tweener != null)
        {
            _tweener.Kill();
        }

        _y = 0f;
        SetVisisble(true);
        _digitText.text = _startText;
        _dollarSign = false;
    }

    public void ScrollToDigit(long digit, float animTime, bool forceCycle = false)
    {
        if (_dollarSign || !_digitText.enabled || !_visible)
        {
            ResetText();
        }

        Scroll(GetDistanceToDigit(digit, forceCycle), animTime, !forceCycle);
    }

    public void Scroll(float distance, float animTime, bool linear = true)
    {
        if (_tweener != null)
        {
            _tweener.Kill();
        }
        if (animTime <= 0f)
        {
            _y += distance;
            // C# % keeps the sign of the left operand, so reversed (negative) positions still wrap
            // between -_yMax and _yMax.
            _y %= _yMax;
            return;
        }

        _tweener = DOTween.To(() => _y, (float value) => _y = value % _yMax, _y + distance, animTime).SetEase(linear ? Ease.Linear : Ease.OutSine)
        .OnComplete(() =>
            {
                _tweener = null;
            });
    }

    float GetDistanceToDigit(long digit, bool forceCycle)
    {
        float locationOfDigit = digit * _yStep;

        // A digit behind the current position (beyond a 0.1 tolerance), or any forced cycle, is
        // reached one full turn further on; with _yMax 500 at 350 (digit 7), digit 2 gives 600, a
        // distance of 250, and the wrap lands on 100.
        if (forceCycle || ((!_reverse && _y < locationOfDigit - 0.1f) || (_reverse && _y > locationOfDigit + 0.1f)))
        {
            locationOfDigit += _yMax;
        }

        return locationOfDigit - _y;
    }
}
