/*
 * Fills one prize table row: rank shows as a single number, or "min-max" when the range covers
 * several ranks, and amounts use grouped digits.
 */
using UnityEngine;

public class PrizePoolRow : MonoBehaviour
{
    public TextBoxProxy _rank;
    public TextBoxProxy _coins;
    public TextBoxProxy _xp;

    public void SetData(ulong rankMin, ulong rankMax, ulong coins, ulong xp)
    {
        _rank.text = rankMin.ToString();
        if (rankMax > rankMin)
        {
            _rank.text += "-" + rankMax.ToString();
        }

        _coins.text = "<sprite=0> " + coins.ToString("N0");
        _xp.text = xp.ToString("N0");
    }
}
