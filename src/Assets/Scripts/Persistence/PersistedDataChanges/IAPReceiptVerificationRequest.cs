/// <summary>
/// Plain data carried with a purchase change: receipt, transaction id, sku, quantity, JSON, user id
/// and signature.
/// </summary>
public class IAPReceiptVerificationRequest
{
  public string receipt;
  public string txId;
  public string sku;
  public int quantity;
  public string json;
  public string userId;
  public string signature;
}
