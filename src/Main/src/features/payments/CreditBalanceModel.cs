/*
 * Keeps the player's coin balance in the persisted data record and reports spending through an
 * event. Unless built for the simulator, the constructor registers with the data persister, and
 * only after the load callback has stored the record can AddCredits work on it. In simulator mode
 * no callback is registered, so this class never sets the record itself.
 */
using System;
using UnityEngine;

public class CreditBalanceModel
{

    public enum Giver
    {
        Normal,
        IAP
    };
    private PersistedData _pd;
    public double _startCredits;
    public CreditBalance _view;

    public CreditBalanceModel(bool fromSimulator = false)
    {
        if (!fromSimulator)
        {
            DataPersister.instance.AddOnDataLoadedCallback(this.OnDataLoaded);
        }
    }

    public event Action<double,double> _onCreditsSubtracted;

    private void OnDataLoaded(PersistedData pd)
    {
        this._pd = pd;
        // The balance at load time is kept apart from the live count, which AddCredits keeps
        // changing afterwards.
        this._startCredits = (double) pd.numCoins;
    }

    /// <summary>
    /// Positive amounts also raise the lifetime total numCoinsEver. Zero or negative amounts fire
    /// the subtraction event with the positive amount and the new balance: amt -50 on 200 coins
    /// reports (50, 150).
    /// </summary>
    public virtual void AddCredits(double amt, bool addToView = false, CreditBalanceModel.Giver giver = CreditBalanceModel.Giver.Normal, double betOverride = 0)
    {
        PersistedData data = this._pd;
        data.numCoins += amt;
        bool isWin = false;
        if (amt > 0.0)
        {
            this._pd.numCoinsEver += amt;
        }
        else
        {
            this.OnCreditsSubtracted(-amt, this._pd.numCoins);
            isWin = true;
        }
        if (addToView && (this._view != null))
        {
            this._view.AddCredits(amt, isWin, false, giver, string.Empty, betOverride, 0, false);
        }
    }

    public void OnCreditsSubtracted(double subtractedAmount, double newTotal)
    {
        if (this._onCreditsSubtracted != null)
        {
            this._onCreditsSubtracted(subtractedAmount, newTotal);
        }
    }
}
