/*
 * Fills one coin-store tile from an IAPPackageData and sends its buy button to the IAPScreen
 * singleton. SetPackageData writes each assigned text box, working out the bonus percent from the
 * VIP coin multiplier. It takes the price from IAPManager's per-SKU price map, or falls back to
 * the stored dollar price. ToggleHotTag and ToggleBestBuyTag show their tag and swap sprites on a
 * shared list of HighlightImage entries.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DarkTonic.MasterAudio;

public class IAPPackage : MonoBehaviour
{
	/// <summary>
	/// Set by SetPackageData; the screen reads it back when this tile's buy button selects the
	/// package.
	/// </summary>
	public IAPPackageData _data;

	public TextBoxProxy _baseCreditAmount;
    public TextBoxProxy _symbol;
    public TextBoxProxy _percentBonus;
	public LayoutElement _baseCoinAndPercentageBox;
	public float _valueAddSaleBoxWidth;
    public TextBoxProxy _totalCredits;
    public TextBoxProxy _beforeDollarPrice;
    public TextBoxProxy _dollarPrice;
    public TextBoxProxy _vipPoints;
    public Transform _t;
    public LayoutElement _layoutElement;
    /// <summary>
    /// Extra minimum width per display index, so a tile at index 3 grows by three times this value.
    /// </summary>
    public float _widthDiff;

    public RectTransform _hotTag;
    public RectTransform _bestBuyTag;

    public HighlightImage[] _highlightImages;

    public string _bonusPercentPreText;

	public RectTransform _spinnerPosition;

    void Awake()
    {
        // IAPScreen parents the tile through _t straight after instantiating it, which relies on
        // this having run.
        _t = this.transform;
    }

    public void BuyButtonClicked()
    {
        // The screen records this tile's data and spinner anchor before it starts the purchase.
        IAPScreen.instance.SelectPackageAndPurchase(this);
    }

    public void SetPackageData(IAPPackageData data, int index)
    {
		VipManagerModel vipModel = Brain.instance._vipManagerModel;
		_data = data;

        if (_baseCreditAmount != null)
        {
            _baseCreditAmount.text = data.baseCreditAmount.ToString("##,#");
        }

        if (_symbol != null)
        {
            if (GameSettings.instance._isSlotsVacation)
            {
                _symbol.text = "X";
            }
            else
            {
                _symbol.text = "+";
            }
        }

        if (_percentBonus != null)
        {
            // Example: bonus 1.5 with a VIP multiplier of 0.2 gives 1.5 * 1.2 - 1 = 0.8, shown as
            // "+80%". In vacation mode it gives 1.8, shown as "X180%". With noMultiplier it gives
            // 1.5 unchanged.
            float tempPercent = 0;
            if (data.noMultiplier)
            {
                tempPercent = data.percentBonus;
            }
            else if (GameSettings.instance._isSlotsVacation)
            {
                tempPercent = data.percentBonus * (1 + vipModel.GetCurrentCoinPackageMultiplier());
            }
            else
            {
                tempPercent = data.percentBonus * (1 + vipModel.GetCurrentCoinPackageMultiplier()) - 1f;
            }

            var hexColor = VipManagerView.instance.GetTextColorHexForLevel(vipModel.GetCurrentLevel());
            // The "#0%" format multiplies by 100. The text is wrapped in a rich-text colour tag
            // for the player's VIP level.
            _percentBonus.text = string.Format("<#{0}>{1}</color>", hexColor, _bonusPercentPreText + tempPercent.ToString("#0%"));
        }

        if (_vipPoints != null)
        {
			if(GameSettings.instance._isLights)
			{
				_vipPoints.text = "+" + data.GetFinalVIPPointsAmount().ToString("N0") + " VIP POINTS";
			}
			else
			{
				_vipPoints.text = data.GetFinalVIPPointsAmount().ToString("N0");
			}
        }
        if (_totalCredits != null)
        {
            _totalCredits.text = data.FinalCoinAmount(Brain.instance._vipManagerModel).ToString("##,#");
        }

        // Price order: no SKU gives "??", a store-supplied price string wins next, and otherwise
        // dollarPrice is formatted as currency in the current culture.
        if(data == null || string.IsNullOrEmpty(data.sku))
        {
            _dollarPrice.text = "??";
        }
        else if(IAPManager.instance != null && IAPManager.instance._skuPrices != null && IAPManager.instance._skuPrices.ContainsKey(data.sku))
        {
            _dollarPrice.text = IAPManager.instance._skuPrices[data.sku];
        }
        else
        {
            _dollarPrice.text = string.Format("{0:C}", data.dollarPrice);
        }

        if (_layoutElement != null)
        {
            // This adds to the width rather than setting it, so calling SetPackageData twice on
            // one tile widens it twice.
            _layoutElement.minWidth += _widthDiff * index;
        }
    }

    public void ToggleHotTag(bool highlight)
    {
        if(_hotTag != null)
        {
            _hotTag.gameObject.SetActive(highlight);
        }

        // Both toggles drive the same images, so turning one tag off un-highlights them even while
        // the other tag still shows.
        foreach(var highlightImage in _highlightImages)
        {
            if(highlight)
            {
                highlightImage.Highlight();
            }
            else
            {
                highlightImage.UnHighlight();
            }
        }
    }

    public void ToggleBestBuyTag(bool highlight)
    {
        if (_bestBuyTag != null)
        {
            _bestBuyTag.gameObject.SetActive(highlight);
        }

        foreach (var highlightImage in _highlightImages)
        {
            if (highlight)
            {
                highlightImage.Highlight();
            }
            else
            {
                highlightImage.UnHighlight();
            }
        }
    }

    /// <summary>
    /// Pairs one image with its normal and highlighted sprites; it is serializable so the array can
    /// be filled in the inspector.
    /// </summary>
    [System.Serializable]
    public struct HighlightImage
    {
        public Image _elementImage;
        public Sprite _normal;
        public Sprite _highlight;

        public void Highlight()
        {
            this._elementImage.sprite = _highlight;
        }

        public void UnHighlight()
        {
            this._elementImage.sprite = _normal;
        }
    }
}
