/*
 * Holds one coin package's store data: coins, bonus factors, prices, SKUs, VIP points and display
 * tags. The field-wise constructor derives the SKU from the whole-dollar part of the price. The
 * promo constructor looks the price and VIP points up in IAPManager and marks the package
 * noMultiplier. With noMultiplier, FinalCoinAmount and GetFinalVIPPointsAmount return the stored
 * values unchanged; other packages scale by the current VIP level's multipliers. Equality and
 * hashing use the price, bonus, SKU and VIP fields, and ignore finalCreditAmount, the tag flags
 * and noMultiplier.
 */
using System;
using UnityEngine;

[System.Serializable]
public class IAPPackageData : IEquatable<IAPPackageData>
{
	public int			packageType;
    public float        finalCreditAmount;
    public float        baseCreditAmount;
	public float	    percentBonus;
	public float	    percentSaleBonus;
    public float        percentDiscount;
    public float        dollarPrice;
    public float        oldDollarPrice;
	public string	    sku;
    public string       oldSku;
    public string       baseSku;
    public float        vipPoints;
    public bool         hotTag;
    public bool         bestValueTag;
    public bool         noMultiplier;


    public IAPPackageData()
    {

    }

    public IAPPackageData(int PackageType,
						float BaseCreditAmount,
						float PercentBonus,
						float DollarPrice,
                        float VipPoints,
                        bool noMultiplier = false,
						float PercentSaleBonus = 0f)
	{
		this.packageType = PackageType;
		this.baseCreditAmount = BaseCreditAmount;
		this.percentBonus = PercentBonus;
		this.dollarPrice = DollarPrice;
		this.percentSaleBonus = PercentSaleBonus;

		// Example: a price of 4.99 floors to 4, so both baseSku and sku become "coin4_99".
		int dec = Mathf.FloorToInt(DollarPrice);

        this.baseSku = string.Format("coin{0}_99", dec);
		
		this.sku = "" + this.baseSku;

        this.vipPoints = VipPoints;
    }

    public IAPPackageData(float coinAmount,
                        string promoSku,
                        float vipPointsLocal)
    {
        this.packageType = 0;
        this.baseCreditAmount = coinAmount;
        this.noMultiplier = true;
        this.percentBonus = 0f;
        this.percentSaleBonus = 0f;
        this.percentDiscount = 0;
        this.finalCreditAmount = coinAmount;
        // IAPManager.instance must exist here. finalCreditAmount equals the raw coin amount
        // because noMultiplier makes FinalCoinAmount return it as is.
        this.dollarPrice = IAPManager.instance.GetUsdPriceForSku(promoSku);
        this.oldDollarPrice = this.dollarPrice;
        this.sku = "" + promoSku;
        this.oldSku = this.sku;

        this.percentSaleBonus = 0f;
        this.baseSku = promoSku;
        // A positive local value wins; zero or less falls back to the manager's per-SKU lookup.
        this.vipPoints = vipPointsLocal > 0 ? vipPointsLocal : IAPManager.instance.GetVipPointsForSku(Brain.instance, promoSku);
    }

    public override string ToString()
    {
        return string.Format("{0:N0} {1:N0} {2} {3}", baseCreditAmount, finalCreditAmount, sku, vipPoints);
    }

    public float FinalCoinAmount(VipManagerModel model)
    {
        if(this.noMultiplier)
        {
            return this.finalCreditAmount;
        }

        // Example: bonus 1.5, sale bonus 0 and multiplier 0.2 give 1.8, which becomes 1800 after
        // scaling. Base 10000 then gives 10000 * 1800 / 1000 = 18000 coins.
        float finalPercent = percentBonus * (1 + model.GetCurrentCoinPackageMultiplier()) + percentSaleBonus * (1 + model.GetCurrentCoinPackageMultiplier());
        finalPercent *= 1000f;

        // Both casts drop fractions, so scaled factors keep only three decimal places, and
        // fractional base amounts are cut to whole numbers.
        ulong result = (ulong)baseCreditAmount * (ulong)finalPercent;

        return (float)result / 1000f;
    }

    public float GetFinalVIPPointsAmount()
    {
        if(this.noMultiplier)
        {
            return this.vipPoints;
        }

        // Example: 500 points with a multiplier of 1.5 give 750.
        return this.vipPoints * Brain.instance._vipManagerModel.GetCurrentVipPointMultiplier();
    }

    public float GetRawFinalCoinAmount()
    {
        // percentBonus acts as a factor, so 1000 coins with 2.0 give 2000.
        return baseCreditAmount * percentBonus;
    }

    public float GetValueAddCoinAmount()
    {
        float rawFinal = GetRawFinalCoinAmount();
        float valueAddFinal = rawFinal * percentSaleBonus;
        // Example: a raw 2000 with sale bonus 1.5 gives 3000 - 2000 = 1000 extra coins.
        return valueAddFinal - rawFinal;
    }

    public float GetVipAddCoinAmount(VipManagerModel model)
    {
        float rawFinal = GetRawFinalCoinAmount();
        float finalPossible = (1 + model.GetCurrentCoinPackageMultiplier()) * rawFinal;
        // Example: a raw 2000 with multiplier 0.2 gives 2400 - 2000 = 400 extra coins.
        return finalPossible - rawFinal;
    }

    // default equals and gethashcode functions. unity not smart. :/
    public override int GetHashCode()
    {
        // Uses the same fields as Equals, so equal packages hash alike. Floats are compared and
        // hashed by exact value.
        return (int)this.packageType ^
            baseCreditAmount.GetHashCode() ^
            percentBonus.GetHashCode() ^
            percentSaleBonus.GetHashCode() ^
            percentDiscount.GetHashCode() ^
            dollarPrice.GetHashCode() ^
            oldDollarPrice.GetHashCode() ^
            (sku == null ? 0 : sku.GetHashCode()) ^
            (oldSku == null ? 0 : oldSku.GetHashCode()) ^
            (baseSku == null ? 0 : baseSku.GetHashCode()) ^
            vipPoints.GetHashCode();
    }
    public override bool Equals(object obj)
    {
        if (obj == null || GetType() != obj.GetType())
        {
            return false;
        }

        IAPPackageData p = (IAPPackageData)obj;
        return Equals(p);
    }
    public bool Equals(IAPPackageData data)
    {
        
        if (data == null)
        {
            return false;
        }

        return data.packageType == this.packageType &&
            data.baseCreditAmount == this.baseCreditAmount &&
            data.percentBonus == this.percentBonus &&
            data.percentSaleBonus == this.percentSaleBonus &&
            data.percentDiscount == this.percentDiscount &&
            data.dollarPrice == this.dollarPrice &&
            data.oldDollarPrice == this.oldDollarPrice &&
            string.Equals(data.sku, this.sku) &&
            string.Equals(data.oldSku, this.oldSku) &&
            string.Equals(data.baseSku, this.baseSku) &&
            data.vipPoints == this.vipPoints;

    }
}
