/*
 * Carries one Google Play purchase through receipt verification with RemoteSaves and reports the
 * result. The string overload of Verify stores json and signature; the GooglePurchase overload
 * stores the purchase, callbacks and tracking events. Both end in the private Verify, which hands
 * this object to RemoteSaves only once json, signature and purchase are all present. So the string
 * overload must run before the purchase overload can send anything. Success and Error call the
 * stored callback and then send the tracking events flagged with the result.
 */
using System;
using System.Collections.Generic;
using Prime31;

/// <summary>
/// Contains signature verification data.
/// </summary>
public class IapSignatureCheck
{
    private GooglePurchase _purchase;
    private List<TrackingEvent> _trackingEvents;

    private string _json;
    public string json
    {
        get { return this._json; }
    }
    private string _signature;
    public string signature
    {
        get { return this._signature; }
    }

    public string sku {
        get
        {
            return ( this._purchase == null ? string.Empty : this._purchase.productId );
        }
    }

    public string token
    {
        get
        {
            return (this._purchase == null ? string.Empty : this._purchase.purchaseToken);
        }
    }

    public string orderId
    {
        get
        {
            // A purchase without an order id reports "test-" plus the player's purchase count.
            return (this._purchase == null ? string.Empty :
                (string.IsNullOrEmpty(this._purchase.orderId) ? "test-" + DataPersister.instance._data.numPurchases : this._purchase.orderId));
        }
    }

    private Action<GooglePurchase> _successCb = null;
    private Action<string, int> _failCb = null;

    //called when using legacy verification
    public bool Verify(string json, string signature)
    {
        this._json = json;
        this._signature = signature;

        return this.Verify();
    }

    //called when verifying via validation api
    public bool Verify(GooglePurchase purchase, Action<GooglePurchase> successCb, Action<string, int> failCb, List<TrackingEvent> trackingEvents)
    {
        this._purchase = purchase;
        this._successCb = successCb;
        this._failCb = failCb;
        // A null list keeps the events stored by an earlier call. Each non-null event gets the
        // order id in txt_val.
        if ( trackingEvents != null )
            this._trackingEvents = trackingEvents;

        if ( this._trackingEvents != null )
            foreach ( TrackingEvent ev in this._trackingEvents )
                if ( ev != null )
                    ev.txt_val = purchase.orderId;

        return this.Verify();
    }

    public override string ToString()
    {
        return string.Format("sig({0}) sku({1}) json({2})", this._signature, this.sku, this._json);
    }

    /// <summary>
    /// Perform the verification against RemoteSaves.
    /// </summary>
    private bool Verify()
    {
        // Returns false without contacting RemoteSaves when any of the three is missing.
        if ( !string.IsNullOrEmpty(this._json) && !string.IsNullOrEmpty(this._signature) && this._purchase != null )
        {
            RemoteSaves.instance.VerifyReceipt(this);

            return true;
        }

        return false;
    }

    public void Success()
    {
        if ( this._successCb != null )
            this._successCb(this._purchase);

        this.SendEvents(true);
    }

    public void Error(string msg)
    {
        if ( this._failCb != null )
            this._failCb(msg, 0);

        this.SendEvents(false);
    }

    public void SendEvents(bool success)
    {
        IAPManager.instance.SendEvents(success, this._trackingEvents);
    }
}
