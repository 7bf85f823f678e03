/*
 * Asynchronous purchase change plus the static rules for granting goods. GiveGoodsForSku strips
 * the sku prefix and classifies the sku by substring. For a coin sku it grants a package's coins
 * and VIP points. For a wheel rebuy it prices VIP points through GetVipPointsForPromo and sets the
 * bonus wheel flag. UpdateCoinPackages rebuilds a package table from a flat float list.
 */
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

public class PersistedDataChangeInfoPurchase : PersistedDataChangeInfoBase
{
  private enum SkuType
  {
    Coin,
    Promo,
    BonusWheelRebuy,
    Unknown,
  }

  public const string PURCHASE_SANDBOX_KEY = "PDCV_PURCHASE_SANDBOX";
  private const TrackingEventSub2 PURCHASE_EVENT_SUB2 = TrackingEventSub2.purchase;

  public IAPReceiptVerificationRequest _rvr;
  public string _promoId;
  public IAPPackageData[] _promoPackages;
  public double _price;
  public DateTime _purchaseTime;
  public string _skuPrefix;
  public bool _forceVerificationFailure; // This is used in sandbox mode to trigger the failure flow.
  public Dictionary<string, float> _skuPricesUSD;

  public PersistedDataChangeInfoPurchase() : base()
  {
    _isAsync = true;
  }

  /// <summary>
  /// Fixed seven-entry table, built with the same constructor that UpdateCoinPackages fills from
  /// five floats per package.
  /// </summary>
  public static IAPPackageData[] _defaultPackages = new IAPPackageData[]
  {
    new IAPPackageData( 1, 15000000, 5.0f, 99.99f, 1500f, false ),
    new IAPPackageData( 2, 7500000, 4.0f, 49.99f, 750f, false ),
    new IAPPackageData( 3, 3000000, 3.0f, 19.99f, 160f, false ),
    new IAPPackageData( 4, 1500000, 2.0f, 9.99f, 70f, false ),
    new IAPPackageData( 5, 750000, 1.5f, 4.99f, 30f, false ),
    new IAPPackageData( 6, 300000, 1.2f, 1.99f, 10f, false ),
    new IAPPackageData( 7, 30000000, 6.0f, 199.99f, 3000f, false )
  };

  /// <summary>
  /// Linear scan that returns the first package whose sku, baseSku or oldSku exactly equals the
  /// given sku. It returns null when nothing matches or the array is empty.
  /// </summary>
  private static IAPPackageData FindPackageForSku( string sku, string skuPrefix, IAPPackageData[] packageData )
  {
    for( int i = 0, count = packageData.Length; i < count; i++ )
    {
      var package = packageData[i];
      if( sku == package.sku || sku == package.baseSku || sku == package.oldSku )
        return packageData[i];
    }

    return null;
  }

  public static void GiveGoodsForSku( string sku, string skuPrefix, Brain brain, DateTime purchaseTime, IAPPackageData[] packageData )
  {
    // The prefix is stripped first, so the lookups below compare unprefixed skus.
    sku = FixSku( sku, skuPrefix );
    FC.Debug.LogFormat( "GiveGoodsForSku: {0}", sku );

    var skuType = GetSkuType( sku );

    float totalCredits = 0;
    float vip = 0;
    switch( skuType )
    {
      case SkuType.Coin:
      {
        // If no package is found, the method logs and returns before it grants anything.
        var package = FindPackageForSku( sku, skuPrefix, packageData );
        if( package == null )
        {
          FC.Debug.LogError( "couldn't find package for " + sku );
          return;
        }

        totalCredits = package.FinalCoinAmount( brain._vipManagerModel );
        vip = package.vipPoints;
        break;
      }
      // A wheel rebuy grants no coins, only VIP points and the bonus wheel flag.
      case SkuType.BonusWheelRebuy:
      {
        var skuPricesUSD = new Dictionary<string, float>();
        vip = GetVipPointsForPromo( brain, sku, packageData, skuPricesUSD );
        PersistedDataChangeInfoBonusWheel.AdvanceOneDay( brain );
        break;
      }
      // Promo and Unknown skus end up here and are granted nothing.
      default:
      {
        FC.Debug.LogError( "GiveGoodsForSku: Unsupported sku " + sku );
        return;
      }
    }

    FC.Debug.LogFormat( "GiveGoodsForSku: totalCredits({0}), vipPoints({1})", totalCredits, vip );

    // VIP points are added only when VIP is supported. Credits are added for any nonzero amount.
    if( brain._vipManagerModel.IsVipSupported() )
    {
      brain._vipManagerModel.AddPointsAndApplyMult( vip, TrackingEventSub2.purchase, purchaseTime );
    }

    if( Math.Abs( totalCredits ) > 0 )
    {
      brain._credits.AddCredits( totalCredits, true );
    }
  }

  /// <summary>
  /// The order of checks matters: a sku containing both words, such as coin_promo_2, is classed as
  /// Promo.
  /// </summary>
  private static SkuType GetSkuType( string sku )
  {
    if( sku.Contains( "promo" ) )
      return SkuType.Promo;
    else if( sku.Contains( "coin" ) )
      return SkuType.Coin;
    else if( sku.Contains( "wheel_rebuy" ) )
      return SkuType.BonusWheelRebuy;

    return SkuType.Unknown;
  }

  /// <summary>
  /// Values a sku in VIP points using a reference package's points-per-dollar rate. Take package
  /// prices 100, 50, 20, 10 and a price of 30. Entries 2 and 3 are cheaper than 30, and the last of
  /// them (index 3) selects index 2, priced 20. The result is that package's points / 20 * 30. The
  /// method returns 0 when VIP is unsupported or the sku has no USD price.
  /// </summary>
  public static float GetVipPointsForPromo( Brain brain, string sku, IAPPackageData[] packageData, Dictionary<string, float> skuPricesUSD )
  {
    if( !brain._vipManagerModel.IsVipSupported() )
    {
      return 0;
    }

    float dollarPrice;
    if( !skuPricesUSD.TryGetValue( sku, out dollarPrice ) )
    {
      return 0;
    }

    IAPPackageData pack = null;
    for( int i = 0; i < packageData.Length; i++ )
    {
      // Every cheaper entry overwrites pack, so the result depends on the order of the table, not
      // only on its prices.
      if( packageData[i].dollarPrice < dollarPrice )
      {
        if( i == 0 )
        {
          pack = packageData[0]; // Use smallest package is the lowest package is still bigger than promo price.
        }
        else
        {
          pack = packageData[i - 1];
        }
      }
    }

    if( pack == null )
    {
      // Reached when no entry is cheaper than the promo price. Index 5 requires at least six
      // packages.
      pack = packageData[5]; // default to smallest bundle always.
    }

    float rate = pack.vipPoints / pack.dollarPrice;
    return rate * dollarPrice;
  }

  /// <summary>
  /// Splits a flat list into packages of five floats each. It accepts only 35 values (seven
  /// packages) or 30 values (six packages). For example, 30 values give six packages, and package 4
  /// reads values 20 to 24. Each sku becomes the prefix plus baseSku. The method returns an error
  /// message, or null on success.
  /// </summary>
  public static string UpdateCoinPackages( string skuPrefix, List<float> coinPurchaseData, out IAPPackageData[] data )
  {
    if( coinPurchaseData == null )
    {
      data = null;
      return "coin purchase data is null";
    }

    const int COIN_PURCHASE_DATA_LENGTH = 5;
    const int COUNT_PURCHASE = 7;
    const int FB_PURCHASE_ADJUST = 1;
    const int expectedLengthForNormalCanvas = ( COUNT_PURCHASE * COIN_PURCHASE_DATA_LENGTH );
    const int expectedLengthForFbCanvas = ( COUNT_PURCHASE - FB_PURCHASE_ADJUST ) * COIN_PURCHASE_DATA_LENGTH;

    var count = coinPurchaseData.Count;

    if( null == coinPurchaseData || ( count != expectedLengthForNormalCanvas && count != expectedLengthForFbCanvas ) )
    {
      data = null;
      return string.Format( "wrong length of coinPurchaseData; expecting it to have {0} (for non-facebook canvas) or {1} (for facebook-canvas)", expectedLengthForNormalCanvas, expectedLengthForFbCanvas );
    }

    count /= COIN_PURCHASE_DATA_LENGTH;

    data = new IAPPackageData[count];
    for( int i = 0; i < count; ++i )
    {
      int j = ( i * COIN_PURCHASE_DATA_LENGTH );
      data[i] = new IAPPackageData( (int)coinPurchaseData[0 + j],
        coinPurchaseData[1 + j],
        coinPurchaseData[2 + j],
        coinPurchaseData[3 + j],
        coinPurchaseData[4 + j],
        false );

      data[i].sku = skuPrefix + data[i].baseSku;
    }

    return null;
  }

  public static void FixIAPPackageData( IAPPackageData data, string prefix )
  {
    data.baseSku = FixSku( data.baseSku, prefix );
    data.oldSku = FixSku( data.oldSku, prefix );
    data.sku = FixSku( data.sku, prefix );
  }

  /// <summary>
  /// Replace removes the prefix wherever it occurs, not only at the start. With prefix x_, x_coin_1
  /// becomes coin_1 and coin_x_1 becomes coin1.
  /// </summary>
  public static string FixSku( string sku, string prefix )
  {
    // Remove any prefix
    if( sku == null )
      return null;
    return prefix.IsNotEmpty() ? sku.Replace( prefix, string.Empty ) : sku;
  }
}
