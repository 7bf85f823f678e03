/*
 * Runs a prize-wheel bonus round. BonusWheelGame reads a three-line weights text, draws the
 * winning slice from a weighted shuffle bag and credits that prize times the last bet. It then
 * builds a BonusWheel through iWheel. The wheel slides its camera in and spins a physics body
 * along animation curves. It steers to the chosen slice using _lastHit and _lastPass, which its
 * slices write from trigger callbacks. OnSpinComplete then lets the game end, hide the wheel and
 * pay out.
 */
using Com.Scratch.Project.Model;
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using URandom;

/// <summary>
/// Kept in a static instance so slices can report which slice the pointer touches.
/// </summary>
public class BonusWheel : MonoBehaviour, iWheel
{
    public static BonusWheel instance;

    public BonusWheelSlice _slicePrefab;
    public UnityEngine.Color[] _sliceColors;
    public Rigidbody2D _spinRoot;
    public Transform _cameraTransform;
    public RectTransform _spinButton;
    public float _showTime;
    public float _spinButtonY;
    float _spinButtonStartY;
    public float _offscreenY;
    float _startY;

    public float _spinSpeed;
    public float _spinHoldTime;
    public int _stopOffsetMin;
    public int _stopOffsetMax;
    int _stopOffset;
    public float _slowSpeed;
    public float _dampeningMin;
    public float _dampeningMax;
    float _dampening;
    public AnimationCurve _spinUp;
    public AnimationCurve _spinDown;
    List<BonusWheelSlice> _slices;
    int _numSlices;
    float _sliceDistance;

    [HideInInspector]
    public int _lastHit;
    [HideInInspector]
    public int _lastPass;
    public int _targetSlice;

    bool _isShowing;

    public event Action OnSpinComplete;

    void Awake()
    {
        if (instance != null)
        {
            Debug.LogError("Whoops, more than one Bonus Wheel");
        }

        instance = this;

        // Show returns the camera to this height; until then the camera is parked at _offscreenY.
        _startY = _cameraTransform.position.y;
        _spinButtonStartY = _spinButton.localPosition.y;
        _cameraTransform.position = new Vector3(_cameraTransform.position.x, _offscreenY, _cameraTransform.position.z);

        _isShowing = false;
    }

    void OnDestroy()
    {
        instance = null;
    }

    public void Init(int[] prizes)
    {
        _numSlices = prizes.Length;

        _sliceDistance = 360f / _numSlices;

        _slices = new List<BonusWheelSlice>();

        // The int overload of Random.Range excludes its upper bound, so the +1 lets _stopOffsetMax
        // be chosen.
        _stopOffset = UnityEngine.Random.Range(_stopOffsetMin, _stopOffsetMax + 1);

        _dampening = UnityEngine.Random.Range(_dampeningMin, _dampeningMax);

        int colorIndex = 0;

        // Slices sit _sliceDistance degrees apart, so 8 prizes give 45° steps. Slice 0 is white
        // with the jackpot material. The rest cycle through _sliceColors, so with 3 colors slices
        // 1 to 7 get colors 0,1,2,0,1,2,0.
        for (int i = 0; i < _numSlices; i++)
        {
            BonusWheelSlice slice = GameObject.Instantiate(_slicePrefab.gameObject).GetComponent<BonusWheelSlice>();
            slice.transform.SetParent(_spinRoot.transform, false);
            slice.transform.localPosition = Vector3.zero;
            slice.transform.localRotation = Quaternion.Euler(0, 0, _sliceDistance * i);
            slice.SetData(i, (i == 0 ? Color.white : _sliceColors[colorIndex++]), prizes[i], i == 0);

            if (colorIndex >= _sliceColors.Length)
            {
                colorIndex = 0;
            }

            _slices.Add(slice);
        }

        Show();
    }

    public void SetWinningSlice(int index)
    {
        _targetSlice = index;
    }

    public void Spin(Button button)
    {
        if (!_isShowing)
        {
            return;
        }

        StartCoroutine(SpinCor(button));
    }

    /// <summary>
    /// The camera slides in first and only then does the spin button rise. _isShowing turns true at
    /// the end of that second tween, so Spin drops taps before it.
    /// </summary>
    void Show()
    {
        DOTween.To(() =>
        {
            return _cameraTransform.position;
        }, (pos) =>
        {
            _cameraTransform.position = pos;
        }, new Vector3(_cameraTransform.position.x, _startY, _cameraTransform.position.z), _showTime).OnComplete(() =>
        {
            DOTween.To(() =>
            {
                return _spinButton.localPosition.y;
            }, (y) =>
            {
                _spinButton.localPosition = new Vector2(0f, y);
            }, _spinButtonY, 0.35f).OnComplete(() =>
            {
                _isShowing = true;
            });
        });
    }

    /// <summary>
    /// Spinning is blocked at once. After the camera leaves, the whole wheel is destroyed, which
    /// also clears instance.
    /// </summary>
    public void Hide()
    {
        _isShowing = false;
        DOTween.To(() =>
        {
            return _cameraTransform.position;
        }, (pos) =>
        {
            _cameraTransform.position = pos;
        }, new Vector3(_cameraTransform.position.x, _offscreenY, _cameraTransform.position.z), _showTime).OnComplete(() =>
        {
            GameObject.Destroy(gameObject);
        });
    }

    IEnumerator SpinCor(Button button)
    {
        button.interactable = false;

        DOTween.To(() =>
        {
            return _spinButton.localPosition.y;
        }, (y) =>
        {
            _spinButton.localPosition = new Vector2(0f, y);
        }, _spinButtonStartY, 0.35f);

        // The curve's last key time is its length. Tweening t from 0 to that value over the same
        // number of seconds, with a linear ease, makes t equal the elapsed time. Negative angular
        // velocity turns the wheel clockwise.
        float animTime = _spinUp.keys[_spinUp.length - 1].time;

        DOTween.To(() =>
        {
            return 0f;
        }, (t) =>
        {
            _spinRoot.angularVelocity = _spinUp.Evaluate(t) * -_spinSpeed;
        }, animTime, animTime).SetEase(Ease.Linear);

        yield return new WaitForSeconds(animTime + _spinHoldTime);

        // Spin-down starts once the pointer's last slice is _stopOffset slices before the target.
        // With 8 slices, offset 3 and target 5, it waits for _lastHit 2. yield return 1 waits one
        // frame.
        while ((_lastHit + _stopOffset) % _numSlices != _targetSlice)
        {
            yield return 1;
        }

        animTime = _spinDown.keys[_spinDown.length - 1].time;
        var spinDown = DOTween.To(() =>
        {
            return 0f;
        }, (t) =>
        {
            // Speed follows the curve but never falls under _slowSpeed, so the wheel keeps turning
            // toward the target.
            _spinRoot.angularVelocity = -Mathf.Max(Mathf.Abs(_spinDown.Evaluate(t) * _spinSpeed), _slowSpeed);
        }, animTime, animTime).SetEase(Ease.Linear);

        yield return new WaitForSeconds(animTime);

        // Runs each frame until the slice after the target is the last hit, or until the wheel
        // slows on the target. On the target, speed is multiplied by _dampening. While _lastPass
        // differs from the target, that speed is kept at 4 degrees per second or more. The loop
        // breaks under 1 degree per second.
        while ((_targetSlice + 1) % _numSlices != _lastHit)
        {
            if (_targetSlice == _lastHit)
            {
                if (_lastPass != _targetSlice)
                {
                    _spinRoot.angularVelocity = -Mathf.Max(Mathf.Abs(_spinRoot.angularVelocity * _dampening), 4);
                }
                else
                {
                    _spinRoot.angularVelocity *= _dampening;
                }

                if (_spinRoot.angularVelocity > -1)
                {
                    break;
                }
            }

            yield return 1;
        }

        // A still-running spin-down tween would overwrite the zero velocity set next, so it is
        // killed first.
        if (spinDown.IsPlaying())
        {
            spinDown.Kill(false);
        }

        _spinRoot.angularVelocity = 0;

        if (OnSpinComplete != null)
        {
            OnSpinComplete();
        }
    }
}

public class BonusWheelGame : MiniGameBase
{
    public GameObject _bonusWheelPrefab;
    public TextAsset _configWeights;
    ShuffleBagCollection<int> _prizeWeights;
    List<int> _prizes;
    double _jackpotAmount;
    bool _jackpotOverride;
    iWheel _wheel;

    protected override void Start()
    {
        base.Start();

        if (GameSettings.instance._isClassic)
        {
            _showCongratsDialog = false;
        }

        _prizes = new List<int>();

        _jackpotOverride = SlotMachine.instance && SlotMachine.instance._themeConfig && SlotMachine.instance._themeConfig._canOverrideJackpot;

        ParseWeightsFile(_configWeights.text);

        int winningSlice = _prizeWeights.Next();

        // The prize is a multiple of the bet: a slice prize of 20 with a bet of 5 gives 100.
        _totalWinnings = _prizes[winningSlice] * SlotMachine.instance._model._lastBetAmount;

        // A simulator run creates no wheel and completes at once with the drawn winnings.
        if (!SlotMachine.instance._simulatorRunning)
        {
            _wheel = GameObject.Instantiate(_bonusWheelPrefab).GetComponent<iWheel>();
            _wheel.Init(_prizes.ToArray());

            if (_jackpotOverride)
            {
                // A positive claimed gift replaces the draw. Winnings go to zero and the wheel
                // lands on slice 0, which ParseWeightsFile marks -1 in tournament play.
                _jackpotAmount = TournamentDataManager.instance.TryClaimProgressiveGift();

                if (_jackpotAmount > 0)
                {
                    _totalWinnings = 0d;
                    winningSlice = 0;
                }
            }

            _wheel.SetWinningSlice(winningSlice);
            _wheel.OnSpinComplete += WheelOnOnSpinComplete;
        }
        else
        {
            WheelOnOnSpinComplete();
        }
    }

    void WheelOnOnSpinComplete()
    {
        // The round ends after 2 seconds and hides the wheel. _wheel stays null in simulator runs,
        // hence the check.
        StartCoroutine(EndGame(2f, true, () =>
        {
            if (_wheel != null)
            {
                _wheel.Hide();
            }
        }));

        if (_jackpotOverride && _jackpotAmount > 0)
        {
            UiManager.instance.ShowJackpotWinnerWindow(_jackpotAmount, null);
        }
        else
        {
            HandlePrizes(SyncType.ModelView);
        }
    }

    /// <summary>
    /// Expects three comma lines: prize values, weights, and one entry per slice indexing into the
    /// first two. For "10,20,50", "5,3,1", "0,1,0,2", the slices pay 10,20,10,50 and are drawn with
    /// weights 5,3,5,1. Empty data returns before anything is built.
    /// </summary>
    void ParseWeightsFile(string data)
    {
        if (string.IsNullOrEmpty(data))
        {
            return;
        }

        string[] lines = data.Split(HelperMethods.SPLIT_NEWLINES, StringSplitOptions.RemoveEmptyEntries);
        string[] prizeValues = lines[0].Split(',');
        string[] weights = lines[1].Split(',');
        string[] sliceEntries = lines[2].Split(',');

        int[] sliceIndices = new int[sliceEntries.Length];

        for (int i = 0; i < sliceEntries.Length; i++)
        {
            sliceIndices[i] = int.Parse(sliceEntries[i]);
        }

        // While betting in a tournament, slice 0 becomes the jackpot value -1. It goes into
        // _prizes for display but not into the weighted bag.
        if (TournamentDataManager.instance != null && TournamentDataManager.instance.IsBettingInTournament(true))
        {
            sliceIndices[0] = -1;
        }

        _prizeWeights = new ShuffleBagCollection<int>(0, Brain.instance._rnd._rand);
        _prizes.Clear();

        foreach (int index in sliceIndices)
        {
            if (index == -1)
            {
                _prizes.Add(-1);
            }
            else
            {
                int prize = int.Parse(prizeValues[index]);
                _prizes.Add(prize);
                // The bag holds slice positions, not prizes, so Next yields an index into _prizes.
                _prizeWeights.Add(_prizes.Count - 1, int.Parse(weights[index]));
            }
        }
    }
}
