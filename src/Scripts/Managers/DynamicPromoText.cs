/*
 * Fills a promo window's text fields from one combo of the attached promo when the object starts.
 * Start looks up the combo by _comboId and passes each amount to UpdateText, which skips
 * unassigned fields and hides any field whose value is zero.
 */
using UnityEngine;

public class DynamicPromoText : MonoBehaviour
{
    public Promo _promo;
    public int _comboId;

    public CustomFont _coinAmount, _expAmount, _keysAmount, _vipAmount, _price, _strikeThrough, _bonusPercent;
    
    // Use this for initialization
    void Start()
    {
        PromoInfo.ComboInfo combo = _promo._info.GetCombo(_comboId);

        UpdateText(_coinAmount, combo._coinAmount);
        UpdateText(_expAmount, combo._expAmount);
        UpdateText(_keysAmount, combo._keyAmount);
        UpdateText(_vipAmount, combo._vipPoints);
        UpdateText(_price, IAPManager.instance.GetUsdPriceForSku(combo._sku));
        double strikeThroughValue = 0;
        // The strike-through entry may be a number or a SKU; if it does not parse, it is treated
        // as a SKU and replaced by that SKU's USD price.
        if (!double.TryParse(combo._strikeThrough, out strikeThroughValue))
        {
            strikeThroughValue = IAPManager.instance.GetUsdPriceForSku(combo._strikeThrough);
        }
        UpdateText(_strikeThrough, strikeThroughValue);
        UpdateText(_bonusPercent, combo._bonusPercent);
    }

    private void UpdateText( CustomFont textbox, double value )
    {
        if(textbox != null)
        {
            // A zero value hides the field, so a combo with _keyAmount 0 shows no keys text; the
            // text is still set either way.
            textbox.gameObject.SetActive(value != 0);
            textbox.SetTextSpecial(value);
        }
    }
}
