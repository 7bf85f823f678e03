/*
 * Runs a prize-wheel mini game. Start parses weighted prizes from a text asset into a shuffle bag,
 * draws one prize per slice, labels each slice and places an icon on it. After the spin button is
 * pressed, InitializeSpin picks the stop slice and its angle, and FixedUpdate then drives three
 * phases. The wheel accelerates, then keeps turning until it sits exactly _anglesToSpinEnd short
 * of the finish angle, and last is set along an easing curve so it lands on that angle.
 * UpdateFlick moves the flipper and ticks at each peg on the way. A highlight coroutine then calls
 * DoneSpinning, which shows or pays out the prize and reports it through _spinFinishedCb.
 */
using Holoville.HOTween;
using Holoville.HOTween.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WheelSpinScreen : MiniGameBase
{
    /// <summary>
    /// Phase of the spin driven by FixedUpdate; NOT_SPINNING makes FixedUpdate return at once.
    /// </summary>
    public enum SpinSection
    {
        NOT_SPINNING,
        START,
        MIDDLE,
        END
    }

    public class WheelSpinPrize
    {
        public WheelSpinPrizeType _type;

        public double _amount;
    }

    public enum TextOrientation
    {
        Vertical,
        Horizontal
    }

    public enum WheelSpinPrizeType
    {
        CANNON_BALLS,
        COINS
    }

    /// <summary>
    /// Fraction of _minAnglesToSpinMiddle the middle phase turns at the full input speed before it
    /// starts blending toward the end-phase speed.
    /// </summary>
    private const float MIDDLE_SECTION_SPIN_PROJECTION = 0.25f;

    public int _numSlices;

    public TextOrientation _textOrientation;

    public tk2dTextMesh[] _sliceTexts;

    public Transform[] _prizeLocations;

    public WheelSpinPrize[] _prizes;

    public Transform _wheel;

    public Transform _flipper;

    public TextAsset _prizeWeights;

    public tk2dSprite _cannonBallSprite;

    public tk2dSprite _coinSprite;

    public bool _fullCannonBalls;

    public Action<WheelSpinPrize> _spinFinishedCb;

    public tk2dButton _spinButton;

    public tk2dSprite _spinButtonArt;

    public TextBoxProxy _spinButtonText;

    public ParticleSystem _spinButtonFx;

    public Transform _prizePosition;

    public TextBoxProxy _winAmountText;

    public Transform _winDialogRoot;

    public Transform _winDialog;

    public tk2dSprite _winDialogFader;

    public tk2dButton _winDialogCloseButton;

    public AnimationCurve _spinCurveEnd;

    public AnimationCurve _accelerationCurve;

    public float _accelerationTime;

    public float _angularVelocityInputMiddle;

    public int _minAnglesToSpinMiddle;

    public float _timeToSpinEnd;

    public float _anglesToSpinEnd;

    public ParticleSystem _fxSpin;

    public Transform _sliceT;

    public tk2dSprite _sliceSprite;

    public ParticleSystem _sliceExplodeFx;

    public ParticleSystem _sliceGlowFx;

    public bool _useCustomWinDialog = true;

    public int _testSliceToEnd;

    public bool _testMode;

    private List<tk2dSprite> _prizeViews = new List<tk2dSprite>();

    /// <summary>
    /// Whole degrees per slice from integer division of 360 by _numSlices, e.g. 45 for 8 slices.
    /// </summary>
    private int _degreesInSlice;

    private float _angularVelocityMiddle;

    /// <summary>
    /// Forward degrees turned in the current phase, summed from AngleDiff each step.
    /// </summary>
    private float _elapsedAngle;

    private float _elapsedTime;

    /// <summary>
    /// Wheel z angle, 0 to 360, on which the end phase lands.
    /// </summary>
    private float _finishAngle;

    private float _finishAngleVariation;

    private float _lastAngle;

    private float _averageDeltaTimeMiddle;

    private float _deltaTimeCounters;

    private float _projectedEndSectionVelocity;

    /// <summary>
    /// Degrees the middle phase must turn so that the wheel then sits exactly _anglesToSpinEnd
    /// before _finishAngle.
    /// </summary>
    private float _middleSectionAngleCount;

    private float _debugAngleCounter;

    private float _debugLastAngle;

    private SpinSection _spinSection;

    private int _sliceToStop;

    private URandom.ShuffleBagCollection<WheelSpinPrize> _prizeShuffleBag;

    private bool _isGameStarted;

    /// <summary>
    /// Peg angles, one per slice boundary at multiples of _degreesInSlice, which the flipper reacts
    /// to.
    /// </summary>
    private int[] _flickAngles;

    /// <summary>
    /// Peg that last produced a tick, so the same peg does not tick twice in a row.
    /// </summary>
    private float _lastAnglePlayedSound;

    private float _lastWheelAngle;

    private float _targetFlipperAngle;

    protected override void Awake()
    {
        if (!Application.isPlaying)
        {
            return;
        }
        base.Awake();
    }

    protected override void Start()
    {
        if (!Application.isPlaying)
        {
            return;
        }
        base.Start();
        _testMode = false;
        if (_testMode)
        {
            _prizeShuffleBag = new URandom.ShuffleBagCollection<WheelSpinPrize>(new NPack.MersenneTwister(UnityEngine.Random.Range(0, 50000)));
        }
        else
        {
            _prizeShuffleBag = new URandom.ShuffleBagCollection<WheelSpinPrize>(Brain.instance._secureRnd._rand);
        }
        // Each line of the weights asset is read as amount, weight, type. A type starting with "c"
        // is coins and anything else is cannon balls. Every line needs three fields, the first two
        // integers, or parsing throws.
        string[] array = _prizeWeights.text.Split('\n');
        foreach (string text in array)
        {
            string[] array2 = text.Split(',');
            int num = int.Parse(array2[0]);
            int num2 = int.Parse(array2[1]);
            WheelSpinPrizeType type = array2[2].StartsWith("c") ? WheelSpinPrizeType.COINS : WheelSpinPrizeType.CANNON_BALLS;
            // With _fullCannonBalls set, cannon-ball entries are skipped, so the wheel offers
            // coins only.
            if (!(_fullCannonBalls && type == WheelSpinPrizeType.CANNON_BALLS))
            {
                WheelSpinPrize object2 = new WheelSpinPrize
                {
                    _amount = num,
                    _type = type
                };
                // The second field is the entry's weight in the shuffle bag.
                _prizeShuffleBag.Add(object2, num2);
            }
        }
        // The bag is advanced by 25 discarded draws before the slice prizes are drawn.
        for (int j = 0; j < 25; j++)
        {
            _prizeShuffleBag.Next();
        }
        // _prizes is sized by _numSlices but filled once per slice text; _prizeLocations needs at
        // least as many entries as _sliceTexts.
        _prizes = new WheelSpinPrize[_numSlices];
        for (int k = 0; k < _sliceTexts.Length; k++)
        {
            WheelSpinPrize wheelSpinPrize = _prizeShuffleBag.Next();
            _prizes[k] = wheelSpinPrize;
            string text2 = string.Empty;
            // Coin prizes show the amount times the last bet with group separators, e.g. 5 times a
            // bet of 2000 gives 10,000 in an English culture; cannon balls show the raw amount.
            text2 = ((wheelSpinPrize._type != WheelSpinPrizeType.COINS) ? wheelSpinPrize._amount.ToString() : (SlotMachine.instance._model._lastBetAmount * wheelSpinPrize._amount).ToString("N0"));
            // Vertical text puts each character on its own line, e.g. "500" becomes 5, 0 and 0
            // separated by newlines.
            if (_textOrientation == TextOrientation.Vertical)
            {
                string text3 = string.Empty;
                for (int l = 0; l < text2.Length; l++)
                {
                    text3 += text2[l];
                    if (l != text2.Length - 1)
                    {
                        text3 += Environment.NewLine;
                    }
                }
                _sliceTexts[k].text = text3;
                _sliceTexts[k].Commit();
            }
            else
            {
                _sliceTexts[k].text = text2;
                _sliceTexts[k].Commit();
            }
            // A copy of the matching icon template is activated, placed at the slice's prize
            // location under the same parent and rotated like the slice label; DoneSpinning later
            // moves the winning copy to the dialog.
            tk2dSprite tk2dSprite;
            if (wheelSpinPrize._type == WheelSpinPrizeType.CANNON_BALLS)
            {
                tk2dSprite = UnityEngine.Object.Instantiate(_cannonBallSprite);
            }
            else
            {
                tk2dSprite = UnityEngine.Object.Instantiate(_coinSprite);
            }
            tk2dSprite.gameObject.SetActive(true);
            tk2dSprite.transform.parent = _prizeLocations[k].transform.parent;
            tk2dSprite.transform.position = _prizeLocations[k].transform.position;
            tk2dSprite.transform.rotation = _sliceTexts[k].transform.rotation;
            _prizeViews.Add(tk2dSprite);
        }
        // The screen opens by growing from zero width to full scale with an overshooting ease.
        base.transform.localScale = new Vector3(0f, 1f, 1f);
        HOTween.To(base.transform, 0.5f, new TweenParms().Prop("localScale", Vector3.one).Ease(EaseType.EaseOutBack));
        if (_winDialogRoot != null)
        {
            _winDialogRoot.gameObject.SetActive(value: false);
        }
        if (_sliceT != null)
        {
            _sliceT.gameObject.SetActive(value: false);
        }
        // The spin and close buttons do nothing until this is set.
        _isGameStarted = true;
    }

    private IEnumerator DelayedSpinCor()
    {
        // InitializeSpin runs 0.2 s after the press; the wheel starts moving on the next
        // FixedUpdate after the phase becomes START.
        yield return new WaitForSeconds(0.2f);
        InitializeSpin();
    }

    private void InitializeSpin()
    {
        // When the end distance is a whole number of turns its remainder modulo 360 is 0, and
        // FixedUpdate subtracts that remainder when planning the middle phase; adding one degree
        // keeps it nonzero.
        if (_anglesToSpinEnd % 360f == 0f)
        {
            _anglesToSpinEnd += 1f;
        }
        // The stop slice is picked uniformly here, independent of the prize weights used to fill
        // the slices.
        _sliceToStop = UnityEngine.Random.Range(0, _numSlices);
        _spinSection = SpinSection.START;
        _debugAngleCounter = 0f;
        _elapsedAngle = 0f;
        _elapsedTime = 0f;
        _angularVelocityMiddle = _angularVelocityInputMiddle;
        _degreesInSlice = 360 / _numSlices;
        // Finish angle is slice times degrees per slice plus 20, plus a variation of -6 to 5,
        // wrapped into 0 to 360; e.g. slice 3 of 8 with variation -2 gives 135 + 20 - 2 = 153.
        _finishAngle = _sliceToStop * _degreesInSlice + 20;
        _finishAngleVariation = UnityEngine.Random.Range(-6, 6);
        _finishAngle += _finishAngleVariation;
        _finishAngle %= 360f;
        _flickAngles = new int[_numSlices];
        for (int i = 0; i < _numSlices; i++)
        {
            _flickAngles[i] = i * _degreesInSlice;
        }
        // Both trackers start from the wheel's current angle, so the first AngleDiff measures only
        // new rotation.
        _debugLastAngle = _wheel.transform.localEulerAngles.z;
        _lastAngle = _wheel.transform.localEulerAngles.z;
    }

    public void SpinButtonPressed()
    {
        if (_isGameStarted && !_endingGame)
        {
            // The button is disabled and greyed out for the spin; presses before Start finishes or
            // while the game is ending are ignored.
            _spinButton.enabled = false;
            _spinButtonFx.Stop();
            _spinButtonArt.color = new Color(0.5f, 0.5f, 0.5f, 1f);
            _spinButtonText.color = new Color(0.5f, 0.5f, 0.5f, 1f);
            _spinButtonText.color2 = new Color(0.5f, 0.5f, 0.5f, 1f);
            StartCoroutine(DelayedSpinCor());
        }
    }

    public void CloseButtonPressed()
    {
        if (_isGameStarted && !_endingGame)
        {
            _winDialogCloseButton.enabled = false;
            _winDialogCloseButton.gameObject.SetActive(value: false);
            // Hides the close button and ends the game after 0.5 s through the base class's
            // EndGame.
            StartCoroutine(EndGame(0.5f, true, null));
        }
    }

    private void FixedUpdate()
    {
        if (_spinSection == SpinSection.NOT_SPINNING)
        {
            return;
        }
        // _debugAngleCounter sums the forward rotation of the whole spin and seeds _elapsedAngle
        // when the end phase begins.
        float num = AngleDiff(_wheel.transform.localEulerAngles.z, _debugLastAngle);
        _debugAngleCounter += num;
        _debugLastAngle = _wheel.transform.localEulerAngles.z;
        _elapsedTime += Time.fixedDeltaTime;
        switch (_spinSection)
        {
            case SpinSection.START:
                {
                    // Acceleration: the speed rises from 0 to _angularVelocityMiddle along
                    // _accelerationCurve over _accelerationTime seconds.
                    float num2 = _elapsedTime / _accelerationTime;
                    Vector3 vector = new Vector3(0f, 0f, Mathf.Lerp(0f, _angularVelocityMiddle, _accelerationCurve.Evaluate(num2)));
                    _wheel.Rotate(vector * Time.fixedDeltaTime);
                    if (num2 >= 1f)
                    {
                        _spinSection = SpinSection.MIDDLE;
                        _elapsedAngle = 0f;
                        _lastAngle = _wheel.transform.localEulerAngles.z;
                        _averageDeltaTimeMiddle = Time.fixedDeltaTime;
                        _deltaTimeCounters = 1f;
                        // Plans the middle phase. num3 is the forward gap from where the wheel
                        // would be after _minAnglesToSpinMiddle to the finish angle. Subtracting
                        // the end distance's remainder, plus one more turn if the gap is smaller
                        // than that remainder, leaves the wheel _anglesToSpinEnd short of the
                        // finish. E.g. angle 100, minimum 720, finish 153, end 400: the gap is 53
                        // and the remainder 40, so the count is 720 + 53 - 40 = 733, and 100 + 733
                        // = 833, which is 113 = 153 - 40 mod 360.
                        float num3 = FowardAngleDiff((_wheel.transform.localEulerAngles.z + (float)_minAnglesToSpinMiddle) % 360f, _finishAngle);
                        _middleSectionAngleCount = ((!(num3 < _anglesToSpinEnd % 360f)) ? ((float)_minAnglesToSpinMiddle + num3 - _anglesToSpinEnd % 360f) : ((float)_minAnglesToSpinMiddle + num3 + 360f - _anglesToSpinEnd % 360f));
                    }
                    UpdateFlick(_wheel.eulerAngles.z);
                    break;
                }
            case SpinSection.MIDDLE:
                {
                    UpdateFlick(_wheel.eulerAngles.z, mid: true);
                    _deltaTimeCounters += 1f;
                    _averageDeltaTimeMiddle = (_averageDeltaTimeMiddle + Time.fixedDeltaTime) / _deltaTimeCounters;
                    // Forward rotation since the last step goes into _elapsedAngle, which decides
                    // when the middle phase ends.
                    num = AngleDiff(_wheel.transform.localEulerAngles.z, _lastAngle);
                    _elapsedAngle += num;
                    _lastAngle = _wheel.transform.localEulerAngles.z;
                    float num4 = (float)_minAnglesToSpinMiddle * MIDDLE_SECTION_SPIN_PROJECTION;
                    // After the first quarter of the minimum angles, the speed blends linearly
                    // toward the end curve's speed at its first step, by the share of the
                    // remaining middle distance already turned. The end phase therefore starts
                    // without a jump in speed.
                    if (_elapsedAngle > num4 && _elapsedAngle < _middleSectionAngleCount)
                    {
                        _projectedEndSectionVelocity = Mathf.Lerp(0f, _anglesToSpinEnd, _spinCurveEnd.Evaluate(_averageDeltaTimeMiddle / _timeToSpinEnd)) / _averageDeltaTimeMiddle;
                        _angularVelocityMiddle = Mathf.Lerp(_angularVelocityInputMiddle, _projectedEndSectionVelocity, (_elapsedAngle - num4) / (_middleSectionAngleCount - num4));
                    }
                    Vector3 vector = new Vector3(0f, 0f, _angularVelocityMiddle);
                    _wheel.Rotate(vector * Time.fixedDeltaTime);
                    // The middle phase can overshoot by part of a step, so the wheel is snapped to
                    // exactly _anglesToSpinEnd before the finish angle, wrapped to be
                    // non-negative, and the end phase starts from there with its time already two
                    // steps in.
                    if (_elapsedAngle >= _middleSectionAngleCount)
                    {
                        _spinSection = SpinSection.END;
                        _elapsedTime = Time.fixedDeltaTime * 2f;
                        _elapsedAngle = _debugAngleCounter;
                        _lastAngle = _finishAngle - _anglesToSpinEnd;
                        while (_lastAngle < 0f)
                        {
                            _lastAngle += 360f;
                        }
                        _wheel.rotation = Quaternion.Euler(0f, 0f, _lastAngle);
                        _debugLastAngle = _lastAngle;
                    }
                    break;
                }
        }
        // End phase: the angle is set directly as _lastAngle plus _anglesToSpinEnd scaled by
        // _spinCurveEnd, so it reaches the finish angle when the curve evaluates to 1 at the end
        // time.
        if (_spinSection == SpinSection.END)
        {
            float num5 = _elapsedTime / _timeToSpinEnd;
            float num6 = Mathf.Lerp(0f, _anglesToSpinEnd, _spinCurveEnd.Evaluate(num5));
            _wheel.rotation = Quaternion.Euler(0f, 0f, _lastAngle + num6);
            if (num5 >= 1f)
            {
                if (_fxSpin != null)
                {
                    _fxSpin.Stop();
                }
                _spinSection = SpinSection.NOT_SPINNING;
                StartCoroutine(DelayedDoneSpinningCor(1f));
                // Mathf.Lerp clamps its factor to 1, so the flipper is set straight to 0 degrees.
                _flipper.localRotation = Quaternion.Euler(0f, 0f, Mathf.Lerp(_wheel.eulerAngles.z, 0f, 5f));
            }
            else
            {
                UpdateFlick(_wheel.eulerAngles.z);
            }
        }
    }

    /// <summary>
    /// Handles the prize on the slice chosen in InitializeSpin. With the custom dialog, the winning
    /// icon is moved beside _prizePosition, straightened and flown there, and the amount is shown.
    /// Otherwise coin prizes are credited at once and the game ends; cannon-ball prizes are only
    /// passed to the callback here.
    /// </summary>
    private void DoneSpinning()
    {
        WheelSpinPrize wheelSpinPrize = _prizes[_sliceToStop];
        if (_useCustomWinDialog)
        {
            if (_winDialogRoot != null)
            {
                _winDialogRoot.gameObject.SetActive(value: true);
            }
            _prizeViews[_sliceToStop].transform.parent = _prizePosition.parent;
            _prizeViews[_sliceToStop].transform.rotation = Quaternion.Euler(0f, 0f, 0f);
            _prizeViews[_sliceToStop].transform.localScale = Vector3.one;
            if (_winDialogFader != null)
            {
                HOTween.From(_winDialogFader, 0.5f, "color", new Color(0f, 0f, 0f, 0f));
            }
            if (_winDialog != null)
            {
                HOTween.From(_winDialog, 0.5f, "localScale", new Vector3(0f, 1f, 1f));
            }
            HOTween.To(_prizeViews[_sliceToStop].transform, 1f, new TweenParms().Prop("position", _prizePosition.position).Ease(EaseType.EaseOutBack));
            if (_winAmountText != null)
            {
                if (wheelSpinPrize._type == WheelSpinPrizeType.CANNON_BALLS)
                {
                    _winAmountText.text = ((int)wheelSpinPrize._amount).ToString("N0");
                }
                else
                {
                    // Test mode multiplies the amount by a fixed 1000 instead of the last bet.
                    double num = (_testMode ? (wheelSpinPrize._amount * 1000.0) : (SlotMachine.instance._model._lastBetAmount * wheelSpinPrize._amount));
                    _winAmountText.text = num.ToString("N0");
                }
            }
        }
        else
        {
            if (wheelSpinPrize._type == WheelSpinPrizeType.COINS)
            {
                double num2 = (_testMode ? (wheelSpinPrize._amount * 1000.0) : (SlotMachine.instance._model._lastBetAmount * wheelSpinPrize._amount));
                AddCoins(num2);
            }
            StartCoroutine(EndGame(0.5f, true, null));
        }
        // The callback is cleared after one call, so a prize is reported once.
        if (_spinFinishedCb != null)
        {
            _spinFinishedCb(wheelSpinPrize);
            _spinFinishedCb = null;
        }
    }

    private void AddCoins(double coins)
    {
        _totalCoinsCreditBalance.AddCredits(coins, true, false, CreditBalanceModel.Giver.Normal, string.Empty, 0.0, 0f, false);
    }

    /// <summary>
    /// Highlights the landing slice. The marker is turned to the finish variation plus 90 degrees,
    /// pops in, and fades out and in twice (four 0.2 s yoyo loops) before its explosion effect
    /// plays. DoneSpinning follows 2 s after the sound.
    /// </summary>
    private IEnumerator DelayedDoneSpinningCor(float delay)
    {
        _sliceT.gameObject.SetActive(value: true);
        _sliceT.rotation = Quaternion.Euler(0f, 0f, _finishAngleVariation + 90f);
        _sliceGlowFx.Play();
        HOTween.From(_sliceT, 0.2f, "localScale", new Vector3(0f, 0f, 0f));
        Color color = _sliceSprite.color;
        color.a = 0f;
        HOTween.To(_sliceSprite, 0.2f, new TweenParms().Prop("color", color).Ease(EaseType.Linear).Loops(4, LoopType.Yoyo)
            .OnComplete((TweenDelegate.TweenCallback)delegate
        {
            _sliceExplodeFx.Play();
            _sliceGlowFx.Stop();
        }));
        AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._levelUpTrigger, 0f, 1f, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important, 0f);
        yield return new WaitForSeconds(2f);
        DoneSpinning();
    }

    /// <summary>
    /// Forward difference from angle2 to angle1 in degrees, e.g. 5 after 350 gives 15; a result of
    /// 359.999 or more, from a tiny backward move, counts as 0.
    /// </summary>
    private float AngleDiff(float angle1, float angle2)
    {
        float num = angle1 - angle2;
        if (num < 0f)
        {
            num += 360f;
        }
        if (num >= 359.999f)
        {
            return 0f;
        }
        return num;
    }

    /// <summary>
    /// Forward distance to travel from angle1 to angle2: 100 to 153 is 53, 200 to 153 is 313, and
    /// equal angles give 0.
    /// </summary>
    private float FowardAngleDiff(float angle1, float angle2)
    {
        float result;
        if (angle1 < angle2)
        {
            result = angle2 - angle1;
        }
        else if (angle2 < angle1)
        {
            result = angle2 + 360f - angle1;
        }
        else
        {
            result = 0f;
        }
        return result;
    }

    /// <summary>
    /// Drives the flipper and the peg tick. Mathf.Lerp clamps 5 to 1, so the flipper jumps straight
    /// to the target set on the previous call. The wheel angle is compared with the pegs after
    /// adding 12 degrees.
    /// </summary>
    private void UpdateFlick(float wheelAngle, bool mid = false)
    {
        float z = _flipper.localEulerAngles.z;
        _flipper.localRotation = Quaternion.Euler(0f, 0f, Mathf.Lerp(z, _targetFlipperAngle, 5f));
        wheelAngle += 12f;
        if (_flipper == null)
        {
            return;
        }
        bool flag = false;
        int[] flickAngles = _flickAngles;
        // First pass: if a peg lies between the last recorded angle and the current one, the
        // flipper kicks to -25 degrees and ticks, once per peg.
        foreach (int num in flickAngles)
        {
            if (!(_lastWheelAngle < (float)num) || !((float)num <= wheelAngle))
            {
                continue;
            }
            _targetFlipperAngle = -25f;
            if ((float)num != _lastAnglePlayedSound)
            {
                AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._uiButtonClick, 0f, 1f, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important, 0f);
                _lastAnglePlayedSound = num;
            }
            _lastWheelAngle = wheelAngle;
            return;
        }
        int[] flickAngles2 = _flickAngles;
        // Second pass, for the first peg within 8 degrees. A wheel still short of the peg bends
        // the flipper by 25 times the gap over 6 (3 degrees short gives -12.5) and emits 40 spin
        // particles, while a wheel past the peg only ticks. With no bend set, the flipper returns
        // to 0.
        foreach (int num2 in flickAngles2)
        {
            if (!(Mathf.Abs(Mathf.DeltaAngle(num2, wheelAngle)) < 8f))
            {
                continue;
            }
            if (!flag)
            {
                float num3 = Mathf.DeltaAngle(num2, wheelAngle) / 6f;
                if (num3 < 0f)
                {
                    _targetFlipperAngle = 25f * num3;
                    _lastWheelAngle = wheelAngle;
                    flag = true;
                    if (_fxSpin != null)
                    {
                        _fxSpin.Emit(40);
                    }
                }
            }
            if ((float)num2 != _lastAnglePlayedSound)
            {
                AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._uiButtonClick, 0f, 1f, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important, 0f);
                _lastAnglePlayedSound = num2;
            }
            break;
        }
        if (!flag)
        {
            _targetFlipperAngle = 0f;
        }
    }
}
