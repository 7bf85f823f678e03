/*
 * On start, sets the assigned credit balance to refresh every 0.1 seconds and resets it, and logs
 * an error when none is assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class MiniGameTopBar : MonoBehaviour
{
    public CreditBalance _creditBalance;
    public TextBoxProxy _hintText;
    public Image _hintIcon;
    public Image _coinIcon;

    void Start()
    {
                if (_creditBalance != null)
        {
            _creditBalance._uiUpdateTime = 0.1f;
            _creditBalance.Reset();
        }
        else
        {
            FC.Debug.LogError("Credit balance not set for MiniGameTopBar.");
        }
    }
}
