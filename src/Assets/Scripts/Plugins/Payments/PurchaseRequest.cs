/// <summary>
/// Purchase payload that JsonFx serializes as sku, prizeId and quantity; the prize type enum is
/// stored as its integer, defaulting to coin and zero quantity.
/// </summary>
public class PurchaseRequest {
    [JsonFx.Json.JsonName("sku")]
    public string _sku;
    [JsonFx.Json.JsonName("prizeId")]
    public int _prizeId;
    [JsonFx.Json.JsonName("quantity")]
    public int _quantity;    

    public PurchaseRequest(string sku, TreasurePrizeType type = TreasurePrizeType.coin, int quantity = 0) {
        _sku = sku;
        _prizeId = (int) type;
        _quantity = quantity;
    }
}
