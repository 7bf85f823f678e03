/*
 * Shows a VIP level sprite, and optionally the level's uppercase name, on a badge. When _autoSet
 * is on, it waits until the VIP view instance exists, fills the badge with the model's current
 * level, and then refreshes it on every level-up event until the object is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class VipLevelBadge : MonoBehaviour
{
    public Image _vipLevelImage;
    public TextBoxProxy _vipLevelText;
    public bool _autoSet;
    
    void Start ()
    {
        StartCoroutine(WaitForLoaded());
    }  

    IEnumerator WaitForLoaded()
    {
        // Polling once per frame is needed because SetVipLevelBadge takes its sprite from
        // VipManagerView.instance.
        while(VipManagerView.instance == null)
        {
            yield return 1;
        }

        if(_autoSet)
        {
            SetVipLevelBadge(Brain.instance._vipManagerModel.GetCurrentLevel());

            Brain.instance._vipManagerModel._onVipLevelUp += OnVipLevelUp;
        }
    } 

    void OnVipLevelUp(int diff)
    {
        SetVipLevelBadge(Brain.instance._vipManagerModel.GetCurrentLevel());
    }

    void OnDestroy()
    {
        Brain.instance._vipManagerModel._onVipLevelUp -= OnVipLevelUp;
    }
    
    public void SetVipLevelBadge(int level)
    {
        _vipLevelImage.sprite = VipManagerView.instance.GetBigSpriteForVipLevel(level);
        // The text field is optional, so a badge without one shows only the image.
        if(_vipLevelText != null)
        {
            _vipLevelText.text = Brain.instance._vipManagerModel.GetNameForVipLevel(level).ToUpper();
        }
    }
}
