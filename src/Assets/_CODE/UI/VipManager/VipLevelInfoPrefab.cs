/*
 * Fills one row of the VIP level table for a given level. The revamped layout shows three
 * multipliers, coloured by whether the row is the current or a later level, and tints the level
 * name. The older layout shows every perk as plain text and marks the current and next level with
 * a label and a background. In both layouts, an optional layout element's minimum width grows with
 * the level.
 */
using UnityEngine;
using UnityEngine.UI;

public class VipLevelInfoPrefab : MonoBehaviour 
{
    public Image _crownImage;
    
    public TextBoxProxy _levelNameText;
    public TextBoxProxy _coinPackageMultiplierText;
    public TextBoxProxy _dailyGiftMultiplierText;
    public TextBoxProxy _vipPointMultiplierText;
    public TextBoxProxy _xpPointMultiplierText;
    public TextBoxProxy _bonusKeysUnlockedText;
    public TextBoxProxy _vipSupportText;
    public TextBoxProxy _currentOrNextVipLevelText;
    
    public GameObject _currentVipLevelBackground;
    public GameObject _nextVipLevelBackground;

    public bool _revampLayout;
    public Image _bgColor;
    public string _hexValueForCurrentLevelText;
    public string _hexValueForNextLevelsText;

    public LayoutElement _layoutElement;
    public float _widthDiff;

    public void SetVipLevelInfoPrefab(VipManagerModel model, Sprite crownSprite, int level)
    {
        _crownImage.sprite = crownSprite;

        if(_revampLayout)
        {
            // The coin package multiplier is shown as a percent; for example, 0.25 becomes "+25%".
            _coinPackageMultiplierText.text = "+" + model.GetCoinPackageMultiplierForVipLevel(level) * 100f + "%";
            _vipPointMultiplierText.text = model.GetVipPointMultiplierForVipLevel(level) + "X";
            _dailyGiftMultiplierText.text = model.GetDailyGiftMultiplierForVipLevel(level) + "X";

            Color colorForLayout = VipManagerView.instance.GetColorForLevel(level);
            string textColor = VipManagerView.instance.GetTextColorHexForLevel(level);

            // Current-level texts default to the configured current-level colour. The non-lights
            // branch below replaces it with the level's text colour plus the "DC" suffix.
            string colorToUse = _hexValueForCurrentLevelText;
            if(level == model.GetCurrentLevel())
            {
                if(GameSettings.instance._isLights)
                {
                    _currentVipLevelBackground.gameObject.SetActive(true);
                }
                else
                {
                    // textColor itself is changed here, so the level name set below carries the
                    // same suffixed colour.
                    textColor += "DC";
                    
                    colorToUse = textColor;

                    _bgColor.color = colorForLayout;
                    _bgColor.enabled = true;
                }
                
                // Wraps the existing text in a TextMeshPro colour tag; for example, colour FFFFFF
                // and "+25%" give "<#FFFFFF>+25%</color>".
                _coinPackageMultiplierText.text = string.Format("<#{0}>{1}</color>", colorToUse, _coinPackageMultiplierText.text);
                _vipPointMultiplierText.text = string.Format("<#{0}>{1}</color>", colorToUse, _vipPointMultiplierText.text);
                _dailyGiftMultiplierText.text = string.Format("<#{0}>{1}</color>", colorToUse, _dailyGiftMultiplierText.text);
            }
            else if(level > model.GetCurrentLevel() && _hexValueForNextLevelsText.IsNotEmpty())
            {
                // Later levels are coloured only when a next-level colour is configured. Earlier
                // levels keep plain text.
                _coinPackageMultiplierText.text = string.Format("<#{0}>{1}</color>", _hexValueForNextLevelsText, _coinPackageMultiplierText.text);
                _vipPointMultiplierText.text = string.Format("<#{0}>{1}</color>", _hexValueForNextLevelsText, _vipPointMultiplierText.text);
                _dailyGiftMultiplierText.text = string.Format("<#{0}>{1}</color>", _hexValueForNextLevelsText, _dailyGiftMultiplierText.text);
            }
               
            // The name is always tinted with the level's text colour, suffixed only for the
            // current level outside lights mode.
            _levelNameText.text = string.Format("<#{0}>{1}</color>", textColor, model.GetNameForVipLevel(level).ToUpper());
        }
        else
        {
            // "<sprite=0>" places the text component's first sprite after the name.
            _levelNameText.text = string.Format("{0}  <sprite=0>", model.GetNameForVipLevel(level));

            if(GameSettings.instance._isSlotsVacation)
            {
                // Slots vacation shows a total factor, so 0.25 gives "1.25x". Other games show the
                // bonus as a percent, "+25%".
                _coinPackageMultiplierText.text = string.Format((1 + model.GetCoinPackageMultiplierForVipLevel(level)).ToString() + "x");
            }
            else
            {
                _coinPackageMultiplierText.text = string.Format("+" + (model.GetCoinPackageMultiplierForVipLevel(level) * 100).ToString() + "%");
            }

            _vipPointMultiplierText.text = string.Format(model.GetVipPointMultiplierForVipLevel(level).ToString() + "x"); 
            _xpPointMultiplierText.text = string.Format(model.GetXpMultiplierForVipLevel(level).ToString() + "x"); 
            _vipSupportText.text = model.GetVipServiceForVipLevel(level) ? "Yes" : "No"; 
            _bonusKeysUnlockedText.text = (model.GetBonusKeysForVipLevel(level)).ToString();
            _dailyGiftMultiplierText.text = string.Format(model.GetDailyGiftMultiplierForVipLevel(level).ToString() + "x");

            // Only the current level and the one right after it get a label and background. Other
            // rows leave those objects as the prefab has them.
            if(level == model.GetCurrentLevel())
            {
                _currentOrNextVipLevelText.gameObject.SetActive(true);
                _currentOrNextVipLevelText.text = "Current VIP Level";
                _currentVipLevelBackground.gameObject.SetActive(true);
            }
            else if(level == model.GetCurrentLevel() + 1)
            {
                _currentOrNextVipLevelText.gameObject.SetActive(true);
                _currentOrNextVipLevelText.text = "Next VIP Level";
                _nextVipLevelBackground.gameObject.SetActive(true);
            }
        }

        if(_layoutElement != null)
        {
            // Adds _widthDiff for each level; for example, a diff of 10 at level 3 adds 30.
            // VipMainWindow calls this once per fresh instance.
            _layoutElement.minWidth += _widthDiff * level;
        }
    }
}
