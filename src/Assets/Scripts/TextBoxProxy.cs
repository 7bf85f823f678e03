using DG.Tweening;
using TMPro;
using UnityEngine;

// The game's text box: one text and colour shown through whichever text components its object has
// (TextMesh Pro, TextMesh Pro UGUI, 2D Toolkit text meshes). Empty references are found on its own object.
public class TextBoxProxy : MonoBehaviour
{
	public TextMeshPro _tmpro;
	public TextMeshProUGUI _tmProUGUI;
	public tk2dTextMesh[] _texts;

	[SerializeField] private string _text = "";
	[SerializeField] private Color _color = Color.white;
	[SerializeField] private Color _color2 = Color.white;
	private bool _textsFound;

	void Awake()
	{
		FindTexts();
	}

	private void FindTexts()
	{
		if (_textsFound)
		{
			return;
		}
		_textsFound = true;
		if (_tmpro == null)
		{
			_tmpro = GetComponent<TextMeshPro>();
		}
		if (_tmProUGUI == null)
		{
			_tmProUGUI = GetComponent<TextMeshProUGUI>();
		}
		if (_texts == null || _texts.Length == 0)
		{
			_texts = GetComponents<tk2dTextMesh>();
		}
	}

	public string text
	{
		get
		{
			FindTexts();
			if (_tmProUGUI != null)
			{
				return _tmProUGUI.text;
			}
			if (_tmpro != null)
			{
				return _tmpro.text;
			}
			if (_texts.Length > 0 && _texts[0] != null)
			{
				return _texts[0].text;
			}
			return _text;
		}
		set
		{
			FindTexts();
			_text = value ?? "";
			if (_tmProUGUI != null)
			{
				_tmProUGUI.text = _text;
			}
			if (_tmpro != null)
			{
				_tmpro.text = _text;
			}
			foreach (tk2dTextMesh t in _texts)
			{
				if (t != null)
				{
					t.text = _text;
					t.Commit();
				}
			}
		}
	}

	public Color color
	{
		get
		{
			FindTexts();
			if (_tmProUGUI != null)
			{
				return _tmProUGUI.color;
			}
			if (_tmpro != null)
			{
				return _tmpro.color;
			}
			if (_texts.Length > 0 && _texts[0] != null)
			{
				return _texts[0].color;
			}
			return _color;
		}
		set
		{
			FindTexts();
			_color = value;
			if (_tmProUGUI != null)
			{
				_tmProUGUI.color = value;
			}
			if (_tmpro != null)
			{
				_tmpro.color = value;
			}
			foreach (tk2dTextMesh t in _texts)
			{
				if (t != null)
				{
					t.color = value;
				}
			}
		}
	}

	// The second (gradient) colour of the 2D Toolkit texts.
	public Color color2
	{
		get
		{
			FindTexts();
			return _texts.Length > 0 && _texts[0] != null ? _texts[0].color2 : _color2;
		}
		set
		{
			FindTexts();
			_color2 = value;
			foreach (tk2dTextMesh t in _texts)
			{
				if (t != null)
				{
					t.color2 = value;
				}
			}
		}
	}

	public void Commit()
	{
		FindTexts();
		foreach (tk2dTextMesh t in _texts)
		{
			if (t != null)
			{
				t.Commit();
			}
		}
	}

	// Tweens the alpha to `alpha` over `duration`; with `from`, from `alpha` back to the current alpha.
	public void FadeColor(float alpha, float duration, bool from)
	{
		Tweener tween = DOTween.ToAlpha(() => color, x => color = x, alpha, duration);
		if (from)
		{
			tween.From();
		}
	}
}
