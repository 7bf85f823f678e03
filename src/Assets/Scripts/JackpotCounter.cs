using UnityEngine;
using DG.Tweening;
using ZENLANIX;

public class JackpotCounter : MonoBehaviour
{
    public JackpotCounterDigit[] _digits;
    public TextBoxProxy _description;

    bool[] _cycleDigits;
    double _currentAmount = 0;
    Coroutine _updateCor;

    private void Awake()
    {
        // Each digit's scroll direction is flipped once here, so all digits start out scrolling in
        // the reversed direction.
        _cycleDigits = new bool[_digits.Length];
        for (int j = 0; j < _cycleDigits.Length; j++)
        {
            _digits[j].ToggleScrollDirection();
        }
    }

    /// <summary>
    /// Adds to the shown amount and marks which digits must spin a full turn. Digit i is marked
    /// when amount is at least 10^(i+1); adding 250 marks digits 0 and 1 but not digit 2.
    /// </summary>
    public void AddToCounter(double amount, float animTime = 0)
    {
        _currentAmount += amount;
        long amountLong = (long) amount;

        for (int i = 0; i < _cycleDigits.Length; i++)
        {
            amountLong /= 10; //Remove last digit of ones place (we change the tens place, so we don't care for the ones)
            _cycleDigits[i] = amountLong > 0;
        }

        SetAmount(_currentAmount, animTime);
    }

    public void SetAmount(double amount, float animTime = 0)
    {
        _currentAmount = amount;
        long amountLong = (long) amount;
        bool showDollarSign = false;

        for (int i = 0; i < _digits.Length; i++)
        {
            long digit = amountLong % 10; //Determine the end digits

            // Position 0 always shows a digit, so zero reads "0". The first empty place above the
            // top digit shows "$" and the rest are hidden; 42 on five digits gives 2, 4, $,
            // hidden, hidden.
            if (amountLong == 0 && i != 0)
            {
                if (!showDollarSign)
                {
                    _digits[i].SetDollarSign();
                    showDollarSign = true;
                }
                else
                {
                    _digits[i].SetVisisble(false);
                }
            }
            else
            {
                _digits[i].ScrollToDigit(digit, animTime, _cycleDigits[i]);
            }

            amountLong /= 10; //Remove last digit of ones place (we change the tens place, so we don't care for the ones)
            // Cycle flags last for one update only, so a plain SetAmount scrolls the shortest way.
            _cycleDigits[i] = false;
        }
    }

    public void SetText(string text)
    {
        if (_description != null)
        {
            _description.text = text;
        }
    }
}
