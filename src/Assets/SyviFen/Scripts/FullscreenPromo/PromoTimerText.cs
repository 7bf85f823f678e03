/*
 * Every frame, replaces the _replaceText marker in the label's template with one two-digit part of
 * the time left until the promo timer's end, measured against UTC now. Time already passed shows
 * as zero, and a missing promo shows "00".
 */
using UnityEngine;
using System;
using TMPro;

[RequireComponent(typeof(TextMeshProUGUI))]
public class PromoTimerText : MonoBehaviour
{
    public Promo _promo;
    protected TextMeshProUGUI _text;
    protected IAPPackageData _package;
    string _originalText;

    /// <summary>
    /// Selects which part of the remaining time fills the marker.
    /// </summary>
    public TimeType TypeOfTime;
    [HideInInspector]
    public DateTime _promoExpiresAt;

    /// <summary>
    /// Marker in the template text that is swapped for the time string.
    /// </summary>
    public string _replaceText = string.Empty;
    public enum TimeType
    {
        Seconds, Minutes, Hours
    }

    private void Awake()
    {
        if (_promo == null)
        {
            FC.Debug.LogError("No promo referened in " + gameObject.name);
        }
        _text = GetComponent<TextMeshProUGUI>();
        if (_text != null)
        {
            _originalText = _text.text;
        }
    }

    void Start()
    {
        if (_text != null)
        {
            _originalText = _text.text;
        }
    }

    void Update()
    {
        UpdateLabel();
    }

    void UpdateLabel()
    {
        if (_promo == null)
        {
            SetText(new TimeSpan(0));
            return;
        }
        
        // The end time is compared with DateTime.UtcNow, so it is treated as UTC.
        SetText(_promo._timer._endTIme.Subtract(DateTime.UtcNow));
    }

    void SetText(TimeSpan timeLeft)
    {
        if (timeLeft.TotalMilliseconds < 0)
        {
            timeLeft = TimeSpan.Zero;
        }
        // "99" remains only if TypeOfTime holds a value outside the three enum members.
        string timeString = "99";
        switch (TypeOfTime)
        {
            case TimeType.Seconds:
                // Seconds and Minutes show the component within the larger unit, not the total.
                // For 1h 5m 30s left, Seconds shows "30" and Minutes shows "05".
                timeString = timeLeft.Seconds.ToString("00");
                break;
            case TimeType.Minutes:
                timeString = timeLeft.Minutes.ToString("00");
                break;
            case TimeType.Hours:
                // Hours uses the floored total, so 26h 40m shows "26", and 100 hours or more gives
                // three digits.
                timeString = Math.Floor(timeLeft.TotalHours).ToString("00");
                break;
            default:
                break;
        }
        
        if (_text != null)
        {
            // Each frame starts again from the stored template, so the marker is always present to
            // replace.
            _text.text = _originalText.Replace(_replaceText, timeString);
        }
    }
}
