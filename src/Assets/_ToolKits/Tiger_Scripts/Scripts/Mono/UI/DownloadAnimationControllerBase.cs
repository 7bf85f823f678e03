using UnityEngine;
using UnityEngine.UI;

// The download status shown over a lobby tile: progress 0..100 as a fill and a text, an error text, the unlock state.
public class DownloadAnimationControllerBase : MonoBehaviour
{
	public Image _fill;
	public TextBoxProxy _text;

	[HideInInspector]
	public UITileNew _parentTile;

	private float _progress;
	public virtual float progress
	{
		get { return _progress; }
		set
		{
			_progress = Mathf.Clamp(value, 0f, 100f);
			if (_fill != null)
			{
				_fill.fillAmount = _progress / 100f;
			}
			if (_text != null)
			{
				_text.text = Mathf.FloorToInt(_progress) + "%";
			}
		}
	}

	public virtual void ShowError(string message)
	{
		if (_text != null)
		{
			_text.text = message;
		}
	}

	public virtual void AnimateOnUnlock()
	{
		progress = 100f;
	}

	public virtual void OnHide()
	{
		_parentTile = null;
	}
}
