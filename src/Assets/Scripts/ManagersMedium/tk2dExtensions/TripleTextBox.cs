/*
 * Drives a label drawn as three stacked CCText layers (main text, outline and shadow) plus an
 * optional icon, and keeps the layers in step. Text, fly-in and style calls are passed on to each
 * layer that is assigned. Fading works on per-instance copies of the layers' materials.
 * CreateMaterials makes these copies, FadeOutCor animates their "_Alpha" float frame by frame, and
 * OnDestroy frees them in play mode.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[ExecuteInEditMode]
public class TripleTextBox : MonoBehaviour
{
	public CCText _text;
	public CCText _outline;
	public CCText _shadow;
	public tk2dSprite _icon;
	public float _iconOffset; // for playertags
	public bool _applyToChildren = false;
	
	public Material _textMat;
	public Material _outlineMat;
	public Material _shadowMat;
	
	/// <summary>
	/// The main text is always copied. The outline and shadow are copied only when both boxes have
	/// that layer.
	/// </summary>
	public static void CopyStyle(TripleTextBox source, TripleTextBox target)
	{
		Utils.CopyStyleCCText(source._text, target._text, true);
		if (source._outline != null && target._outline != null) Utils.CopyStyleCCText(source._outline, target._outline, true);
		if (source._shadow != null && target._shadow != null) Utils.CopyStyleCCText(source._shadow, target._shadow, true);
	}
	
	public void FlyTextIn(AnimationCurve flyInCurve, float flyInTime, float showTime)
	{
		// Every assigned layer gets the same curve and fly-in time, and each receives only half of
		// showTime.
		if (_text != null) new CCTextFlyIn(_text, flyInCurve, flyInTime, showTime * 0.5f);
		if (_outline != null) new CCTextFlyIn(_outline, flyInCurve, flyInTime, showTime * 0.5f);
		if (_shadow != null) new CCTextFlyIn(_shadow, flyInCurve, flyInTime, showTime * 0.5f);
	}
	
	void Start()
	{
		// Gives the outline local z 1 and the shadow the next value: 2 when an outline exists, 1
		// without one. This way the two layers never share a depth.
		float i = 1;
		if (_outline != null)
		{
			Vector3 newPos = _outline.transform.localPosition;
			newPos.z = i;
			i++;
			_outline.transform.localPosition = newPos;
		}
		if (_shadow != null)
		{
			Vector3 newPos = _shadow.transform.localPosition;
			newPos.z = i;
			_shadow.transform.localPosition = newPos;
		}
	}
	
	public void FitInWidth(float fitLineWidth, Vector3 maxSize)
	{
		if (_text != null)
		{
			Utils.FitInWidth(_text, fitLineWidth, maxSize);
		}
	}
	
	public void CopyFontStyle(CCText source, CCText target)
	{
		// Skips inactive or disabled targets. The target is held with DontUpdate set while all
		// eleven properties are copied, then released.
		if (!target.gameObject.activeInHierarchy || !target.enabled) return;
		
		target.DontUpdate = true;
		target.Text = source.Text;
		target.KerningMod = source.KerningMod;
		target.Alignment = source.Alignment;
		target.HorizontalAnchor = source.HorizontalAnchor;
		target.VerticalAnchor = source.VerticalAnchor;
		target.Bounding = source.Bounding;
		target.Width = source.Width;
		target.ChunkSize = source.ChunkSize;
		target.LineHeight = source.LineHeight;
		target.TabSize = source.TabSize;
		target.Offset = source.Offset;
		target.DontUpdate = false;
	}
	
	void OnDestroy()
	{
		// The class also runs in edit mode, so the cloned materials are destroyed only while
		// playing.
		if (Application.isPlaying)
		{
			if (_textMat != null)
			{
				Destroy(_textMat);
				_textMat = null;
			}
			if (_outlineMat != null)
			{
				Destroy(_outlineMat);
				_outlineMat = null;
			}
			if (_shadowMat != null)
			{
				Destroy(_shadowMat);
				_shadowMat = null;
			}
		}
	}
	
	public void FadeIn(float time = 0, bool overrideAlpha = false)
	{
		// With zero time, alpha snaps to 1 on the icon and on materials that were already cloned;
		// no copies are created here. Any other time fades in by calling FadeOut with status true.
		if (time == 0)
		{
			if (_icon != null)
			{
				_icon.color = new Color(1, 1, 1, 1);
			}

			if (_textMat != null)
			{
				_textMat.SetFloat("_Alpha", 1);
			}
			
			if (_outlineMat != null)
			{
				_outlineMat.SetFloat("_Alpha", 1);
			}
			
			if (_shadowMat != null)
			{
				_shadowMat.SetFloat("_Alpha", 1);
			}
		}
		else
		{
			FadeOut(time, true, overrideAlpha);
		}
	}
	
	public void ChangeOutlineColor(Color c)
	{
		// Clones the materials first, so the outline color is set on this box's own copy rather
		// than on the renderer's shared original.
		CreateMaterials();
		
		if (_textMat != null)
		{
			_textMat.SetColor("_OutlineColor", c);
		}
	}
	
	/// <summary>
	/// Gives each assigned layer its own copy of its renderer's material, once. Each copy gets a "
	/// clone" suffix and the DontSave flag, and is assigned back to the renderer. Later calls reuse
	/// the copies. _text must be set.
	/// </summary>
	void CreateMaterials()
	{
		if (_textMat == null)
		{
			_textMat = new Material(_text.GetComponent<Renderer>().material);
			_textMat.name = _textMat.name + " clone";
			_textMat.hideFlags = HideFlags.DontSave;
			_text.GetComponent<Renderer>().material = _textMat;
		}
		
		if (_outlineMat == null && _outline != null)
		{
			_outlineMat = new Material(_outline.GetComponent<Renderer>().material);
			_outlineMat.name = _outlineMat.name + " clone";
			_outlineMat.hideFlags = HideFlags.DontSave;
			_outline.GetComponent<Renderer>().material = _outlineMat;
		}
		
		if (_shadowMat == null && _shadow != null)
		{
			_shadowMat = new Material(_shadow.GetComponent<Renderer>().material);
			_shadowMat.name = _shadowMat.name + " clone";
			_shadowMat.hideFlags = HideFlags.DontSave;
			_shadow.GetComponent<Renderer>().material = _shadowMat;			
		}
	}
	
	public void FadeOut(float totalTime, bool status = false, bool overrideAlpha = false)
	{
		// A coroutine cannot start on an inactive object, so destroyed or inactive boxes return
		// without fading.
		if (this == null || gameObject == null || !gameObject.activeInHierarchy)
		{
			return;
		}
		StartCoroutine(FadeOutCor(totalTime, status, overrideAlpha));
	}
	
	private IEnumerator FadeOutCor(float totalTime, bool status = false, bool overrideAlpha = false)
	{
		CreateMaterials();
		
		// The start alpha is read from the text material, or forced to 0 by overrideAlpha so the
		// fade begins fully transparent.
		float c1 = _textMat.GetFloat("_Alpha");
		if (overrideAlpha) c1 = 0;
		float c1a;
		// The target alpha is 1 when status is true (fade in) and 0 when it is false (fade out).
		if (!status)
		{
			c1a = 0;
		}
		else
		{
			c1a = 1;
		}
		
		if (totalTime == 0)
		{
			if (_icon != null)
			{
				_icon.color = new Color(1, 1, 1, c1a);
			}
			_textMat.SetFloat("_Alpha", c1a);
			if (_outlineMat != null)
			{	            
				_outlineMat.SetFloat("_Alpha", c1a);
			}
			if (_shadowMat != null)
			{
				_shadowMat.SetFloat("_Alpha", c1a);
			}
			yield break;
		}
		
		float time = 0;
		float t = 0;
		
		// t grows by deltaTime/totalTime each frame. For example, totalTime 0.5 with 0.1-second
		// frames takes five steps from 1 to 0: 0.8, 0.6, 0.4, 0.2, 0. On the last frame t can
		// exceed 1, and Mathf.Lerp clamps that to the target.
		while (t < 1)
		{
			time += Time.deltaTime;
			t = time / totalTime;
			float a = Mathf.Lerp(c1, c1a, t);
			if (_icon != null)
			{
				_icon.color = new Color(1, 1, 1, a);
			}
			_textMat.SetFloat("_Alpha", a);
			if (_outlineMat != null)
			{
				_outlineMat.SetFloat("_Alpha", a);
			}
			if (_shadowMat != null)
			{
				_shadowMat.SetFloat("_Alpha", a);
			}
			yield return 1;
		}
	}
	
	public string Text
	{
		get
		{
			return _text.Text;
		}
		set
		{
			SetText(value);
		}
	}
	
	public void SetText(string txt)
	{
		_text.Text = txt;
		// Outline and shadow take the new text only once they have a mesh. The icon is then
		// realigned to the updated text.
		if (_outline != null && _outline.mesh != null) _outline.Text = txt;
		if (_shadow != null && _shadow.mesh != null) _shadow.Text = txt;
		if (_icon != null) PositionIcon();
	}
	
	public void PositionIcon()
	{
		Vector3 v = _icon.transform.localPosition;
		// The icon's x is the text's x, plus its first vertex x times the text's x scale, plus
		// _iconOffset. For example, text at 100, vertex -40, scale 0.5 and offset -10 give 100 -
		// 20 - 10 = 70.
		v.x = _text.transform.localPosition.x + (_text.vertices[0].x * _text.transform.localScale.x) + _iconOffset;
		_icon.transform.localPosition = v;
	}
}
