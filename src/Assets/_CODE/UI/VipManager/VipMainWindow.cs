/*
 * Full-screen VIP window. Awake registers the static instance, gives the canvas the UI camera and
 * records the progress bar's full width. BeforeShow builds one info row per level, from the
 * highest down to 0, under the layout group, then starts a coroutine that scrolls toward the
 * current level after a frame. It also fills the progress bar, point texts, level name, badge and
 * banner for the current level.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;
using System.Collections.Generic;

public class VipMainWindow : FullScreenWindow 
{
	/// <summary>
	/// Full width of the bar, captured in Awake. Partial progress is drawn as a width derived from
	/// it.
	/// </summary>
	private float _progressBarFilledLength;
	public Image _progressBarFill;
	public TextBoxProxy _vipPointsAmount;
	public TextBoxProxy _vipPointsPercent;
	public TextBoxProxy _vipCurrentPoints;
	public TextBoxProxy _vipLevelName;
	public Image _vipBadge;
	public Image _banner;

	[Serializable]
	public struct MaxVipEnabledState
	{
		public GameObject _gameObject;
		public bool _enabled;
	}

	[SerializeField]
	public MaxVipEnabledState[] _maxLevelEnabledState;

	public LayoutGroup _vipLevelInfoLayoutGroup;
    public ScrollRect _vipLevelInfoScrollRect;

    public Canvas _canvas;
    public FCSoundClip _openSound;
    public static VipMainWindow instance;

	public override void Awake()
	{
        // The static instance is set before base.Awake runs.
        instance = this;

		base.Awake();

        if(_canvas != null)
        {
            _canvas.worldCamera = CameraLocator.instance._ui;
        }

		if (_progressBarFill != null)
		{
			_progressBarFilledLength = _progressBarFill.rectTransform.sizeDelta.x;
		}
	}

    public override void PlayShowSound()
    {
        if (_openSound._audioClip != null)
        {
            AudioPlayer.instance.PlaySoundEffect(_openSound);
        }
    }

    public override void Start()
    {
        base.Start();
        DoneLoading();
    }
    protected override void AfterShow() 
    {
    }

	/// <summary>
	/// The flip transition is set before Hide, so this window leaves with the same flip the store
	/// screen uses to enter.
	/// </summary>
	public void FlipToCoinsStore()
	{
		_transitionOut = TransitionType.flip;
		Hide();
		UiManager.instance.ShowIAPScreenInternal(TransitionType.flip, false);
	}

	protected override void BeforeShow()
	{
		base.BeforeShow();
		VipManagerModel vipManagerModel = Brain.instance._vipManagerModel;
		VipManagerView vipManagerView = VipManagerView.instance;
		
		int maxLevel = vipManagerModel.GetMaxLevel();
		int currentLevel = vipManagerModel.GetCurrentLevel();

        // Loaded once from Resources and instantiated for every level.
        UnityEngine.Object prefab = Resources.Load(GameSettings.instance._footprint.vipLevelInfoPrefab);

		// Rows are added from the highest level down, so the highest level is the first child of
		// the layout group.
		for (int i = maxLevel; i >= 0; i--)
		{
			VipLevelInfoPrefab vipLevel = ((GameObject)Instantiate(prefab)).GetComponent<VipLevelInfoPrefab>();

			Sprite sprite;

			if(GameSettings.instance._isLights)
			{
				sprite = vipManagerView.GetSmallSpriteForVipLevel(i);
			}
			else
			{
				sprite = vipManagerView.GetBigSpriteForVipLevel(i);
			}

			vipLevel.SetVipLevelInfoPrefab(vipManagerModel, sprite, i);

			if (_vipLevelInfoLayoutGroup != null)
			{
				vipLevel.transform.SetParent(_vipLevelInfoLayoutGroup.transform, false);
				vipLevel.transform.localScale = Vector3.one;
			}
			else
			{
				FC.Debug.LogError("Layout group not set.");
			}
		}
   
		StartCoroutine(ScrollToRightPosition(currentLevel, maxLevel));

		float currentPoints = vipManagerModel.GetCurrentPointsForLevel();
		
		float pointsRequiredToTheNextLevel = vipManagerModel.GetPointsForNextLevel();
		
		// For example, 300 points of the 1,200 needed gives 0.25, which the view turns into the
		// percent text and bar width.
		float filledTo = currentPoints/pointsRequiredToTheNextLevel;
		
		if (_vipPointsPercent != null)
		{
			 _vipPointsPercent.text = VipManagerView.instance.GetVIPProgressPercentage(filledTo);
		}
		
		if (_progressBarFill != null)
		{
			// At the highest level the bar is drawn full and the texts read MAX instead of a
			// remaining count.
			if (currentLevel == vipManagerModel.GetMaxLevel())
			{
				_progressBarFill.rectTransform.sizeDelta = new Vector2(_progressBarFilledLength, _progressBarFill.rectTransform.sizeDelta.y);
				_vipPointsAmount.text = string.Format("MAX VIP level"); 
				
				if (_vipPointsPercent != null)
				{
					_vipPointsPercent.text = string.Format("MAX"); 
				}
			}
			else
			{
				float width = VipManagerView.instance.GetVIPProgressBarWidth(_progressBarFilledLength, filledTo);
				
				_progressBarFill.rectTransform.sizeDelta = new Vector2(width, _progressBarFill.rectTransform.sizeDelta.y);
				// "N0" formats without decimals and with group separators, so 12345.6 shows as
				// 12,346 in a culture that uses commas.
				_vipPointsAmount.text = string.Format("{0} to next VIP level", (pointsRequiredToTheNextLevel-currentPoints).ToString("N0")); 
			}
		}
		else
		{
			// Without a progress bar, only the number of remaining points is shown.
			_vipPointsAmount.text = (pointsRequiredToTheNextLevel-currentPoints).ToString("N0");
		}

		if (_vipCurrentPoints != null)
		{
			_vipCurrentPoints.text = vipManagerModel.GetTotalPoints().ToString("N0") + " VIP POINTS";
		}

		if (_vipLevelName != null)
		{
			_vipLevelName.text = vipManagerModel.GetNameForVipLevel(currentLevel).ToUpper();
		}
		
		if (_vipBadge != null)
		{
			_vipBadge.sprite = vipManagerView.GetBigSpriteForVipLevel(currentLevel);
		}

		if(_banner != null)
		{
			if(GameSettings.instance._isLights)
			{
				_banner.color = vipManagerView.GetColorForLevel(currentLevel);
			}
			else
			{
				// This branch wraps _vipLevelName, so it needs that field assigned whenever
				// _banner is.
				_vipLevelName.text = string.Format("<#{0}DC>{1}</color>", VipManagerView.instance.GetTextColorHexForLevel(currentLevel), _vipLevelName.text);
				_banner.sprite = vipManagerView.GetBorderSprite(currentLevel);
			}
		}
	}

    /// <summary>
    /// The float parameters avoid integer division. Below level 5 the position is
    /// currentLevel/maxLevel, so level 2 of 10 gives 0.2, near the bottom where low levels sit.
    /// From level 5 up, 1 scrolls to the top, where the highest levels are.
    /// </summary>
    private IEnumerator ScrollToRightPosition(float currentLevel, float maxLevel)
    {
        if(_vipLevelInfoScrollRect == null)
        {
            yield break;
        }
        
        yield return null; // Let scroll rect catch up with new Layout
        
        if(currentLevel < 5)
        {
            _vipLevelInfoScrollRect.verticalNormalizedPosition = (currentLevel/maxLevel);
        }
        else
        {
            _vipLevelInfoScrollRect.verticalNormalizedPosition = 1;
        }
    }

	protected override void BeforeClose()
	{
		base.BeforeClose();
	}
}
