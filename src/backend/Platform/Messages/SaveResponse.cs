/*
 * Carries a save version, a device id, a GuidResponse and tuning and promo arrays; GetHashMessage
 * returns null.
 */
using TorsavoLib;
using TorsavoLib.Messages;

// Helper class to simplify response messages.
public class SaveResponse : EncryptedMessage
{
    public int saveVersion;
    public string deviceId;
    
    public GuidResponse gr;
    public DynamicTuning[] dt;
    public TuningData t;
    public PromoInfo[] p;

    public override string GetHashMessage() {return null;}
}
