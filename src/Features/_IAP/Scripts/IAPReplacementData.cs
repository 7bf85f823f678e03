/*
 * Describes replacing one SKU, either with a new SKU and price strings or with coin and VIP point
 * increase factors. Each constructor fills only its own group of fields and leaves the others null
 * or zero. The VIP point factor defaults to 1.
 */
using UnityEngine;

public class IAPReplacementData
{
	public string	    skuToReplace;
    public string       originalPrice;
	public string	    newSku;
    public string       newPrice;
    public string       percentDiscount;
    public float        percentCoinIncrease;
	public float	    percentVipPointIncrease;


	public IAPReplacementData(string SkuToReplace,
                                string OriginalPrice,
						         string NewSku,
                                string NewPrice,
                                string PercentDiscount,
                                float PercentVipPointIncrease = 1
                        )
	{
		this.skuToReplace = SkuToReplace;
        this.originalPrice = OriginalPrice;
		this.newSku = NewSku;
        this.newPrice = NewPrice;
        this.percentDiscount = PercentDiscount;
		this.percentVipPointIncrease = PercentVipPointIncrease;
    }

    public IAPReplacementData(string SkuToReplace,
                                float PercentCoinIncrease,
                                float PercentVipPointIncrease = 1
                        )
    {
        // With this constructor, originalPrice, newSku, newPrice and percentDiscount stay null.
        this.skuToReplace = SkuToReplace;
        this.percentCoinIncrease = PercentCoinIncrease;
        this.percentVipPointIncrease = PercentVipPointIncrease;
    }
}
