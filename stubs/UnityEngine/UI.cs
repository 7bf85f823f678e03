// Part of the plain stand-in of the Unity engine: UnityEngine.UI widgets (nothing is drawn; values and events are kept; a tap reaches Button.onClick).
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	/// <summary>
	/// Keeps widget values and events without layout or drawing. Button.onClick fires when the
	/// Button is active and IsInteractable allows it, which needs enabled CanvasGroups up the
	/// parents. Setters on Slider, ScrollRect and InputField notify only when the stored value
	/// changes.
	/// </summary>
	[Serializable]
	public class RectOffset
	{
		public int left, right, top, bottom;
		public RectOffset() { }
		public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
	}
}

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		public Color color = Color.white;
		public bool raycastTarget = true;
		[SerializeField] protected Material m_Material;
		public static Material defaultGraphicMaterial { get { return _default ?? (_default = new Material { name = "Default UI Material" }); } }
		static Material _default;

		public virtual Material material { get { return m_Material != null ? m_Material : defaultMaterial; } set { m_Material = value; } }
		public virtual Material defaultMaterial { get { return defaultGraphicMaterial; } }
		public virtual Material materialForRendering { get { return material; } }
		public virtual Texture mainTexture { get { return null; } }
		public RectTransform rectTransform { get { return transform as RectTransform; } }
		public virtual void SetAllDirty() { }
		public virtual void SetVerticesDirty() { }
		public virtual void SetMaterialDirty() { }
		public virtual void SetNativeSize() { }
		/// <summary>
		/// Both cross-fade methods do nothing: color and alpha stay as they are, whereas Unity
		/// tweens them over the duration.
		/// </summary>
		public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) { }
		public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { }
	}

	public abstract class MaskableGraphic : Graphic
	{
		public bool maskable = true;
	}

	public class Image : MaskableGraphic
	{
		public enum Type { Simple, Sliced, Tiled, Filled }
		public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }

		public Sprite sprite;
		public Sprite overrideSprite;
		public Type type;
		public bool fillCenter = true;
		public FillMethod fillMethod = FillMethod.Radial360;
		public bool fillClockwise = true;
		[SerializeField] float m_FillAmount = 1f;

		public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
		public override Texture mainTexture { get { var s = overrideSprite ?? sprite; return s != null ? s.texture : null; } }
		public override void SetNativeSize()
		{
			var s = overrideSprite ?? sprite;
			if (s != null && rectTransform != null) rectTransform.sizeDelta = new Vector2(s.rect.width, s.rect.height);
		}
	}

	public class RawImage : MaskableGraphic
	{
		public Texture texture;
		public Rect uvRect = new Rect(0f, 0f, 1f, 1f);
		public override Texture mainTexture { get { return texture; } }
		public override void SetNativeSize() { if (texture != null && rectTransform != null) rectTransform.sizeDelta = new Vector2(texture.width, texture.height); }
	}

	public class Text : MaskableGraphic
	{
		[SerializeField] protected string m_Text = "";
		public Font font;
		public int fontSize = 14;
		public float lineSpacing = 1f;
		public bool supportRichText = true;
		public int resizeTextMinSize = 10;
		public int resizeTextMaxSize = 40;

		public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
		// Rough metrics: half the font size per character, one font size per line.
		public override Texture mainTexture { get { return font != null && font.material != null ? font.material.mainTexture : null; } }
	}

	[Serializable]
	public struct ColorBlock
	{
		public Color normalColor, highlightedColor, pressedColor, selectedColor, disabledColor;
		public float colorMultiplier, fadeDuration;
		public static ColorBlock defaultColorBlock
		{
			get { return new ColorBlock { normalColor = Color.white, highlightedColor = new Color(0.96f, 0.96f, 0.96f), pressedColor = new Color(0.78f, 0.78f, 0.78f), selectedColor = new Color(0.96f, 0.96f, 0.96f), disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f), colorMultiplier = 1f, fadeDuration = 0.1f }; }
		}
	}

	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
	{
		public enum Transition { None, ColorTint, SpriteSwap, Animation }

		public bool interactable = true;
		public Graphic targetGraphic;
		public Transition transition = Transition.ColorTint;
		public ColorBlock colors = ColorBlock.defaultColorBlock;
		public Image image { get { return targetGraphic as Image; } set { targetGraphic = value; } }

		// Interactable when enabled, and every CanvasGroup above allows it (up to one that ignores parent groups).
		public virtual bool IsInteractable()
		{
			if (!interactable) return false;
			for (var t = transform; t != null; t = t.parent)
			{
				foreach (var g in t.GetComponents<CanvasGroup>())
				{
					if (!g.enabled) continue;
					if (!g.interactable) return false;
					if (g.ignoreParentGroups) return true;
				}
			}
			return true;
		}
		public override bool IsActive() { return base.IsActive(); }
		public virtual void Select() { if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject); }
		/// <summary>
		/// The pointer and selection handlers are empty, so pressing neither selects the object nor
		/// applies colors or transitions, which Unity's Selectable does.
		/// </summary>
		public virtual void OnPointerDown(PointerEventData eventData) { }
		public virtual void OnPointerUp(PointerEventData eventData) { }
		public virtual void OnPointerEnter(PointerEventData eventData) { }
		public virtual void OnPointerExit(PointerEventData eventData) { }
		public virtual void OnSelect(BaseEventData eventData) { }
		public virtual void OnDeselect(BaseEventData eventData) { }
	}

	public class Button : Selectable, IPointerClickHandler, ISubmitHandler
	{
		[Serializable] public class ButtonClickedEvent : UnityEvent { }
		[SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
		public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

		void Press() { if (IsActive() && IsInteractable()) m_OnClick.Invoke(); }
		public virtual void OnPointerClick(PointerEventData eventData) { Press(); }
		public virtual void OnSubmit(BaseEventData eventData) { Press(); }
	}

	public class Slider : Selectable
	{
		[Serializable] public class SliderEvent : UnityEvent<float> { }
		public SliderEvent onValueChanged = new SliderEvent();
		[SerializeField] float m_MinValue;
		[SerializeField] float m_MaxValue = 1f;
		[SerializeField] bool m_WholeNumbers;
		[SerializeField] float m_Value;

		public float minValue { get { return m_MinValue; } set { m_MinValue = value; Set(m_Value, true); } }
		public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; Set(m_Value, true); } }
		public virtual float value { get { return m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; } set { Set(value, true); } }
		void Set(float input, bool notify)
		{
			float v = Mathf.Clamp(input, Mathf.Min(m_MinValue, m_MaxValue), Mathf.Max(m_MinValue, m_MaxValue));
			if (m_WholeNumbers) v = Mathf.Round(v);
			if (v == m_Value) return;
			m_Value = v;
			if (notify) onValueChanged.Invoke(v);
		}
	}

	public class ScrollRect : UIBehaviour
	{
		public enum MovementType { Unrestricted, Elastic, Clamped }
		[Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

		public RectTransform content;
		public bool horizontal = true;
		public bool vertical = true;
		public MovementType movementType = MovementType.Elastic;
		public float elasticity = 0.1f;
		public bool inertia = true;
		public float decelerationRate = 0.135f;
		public float scrollSensitivity = 1f;
		public ScrollRectEvent onValueChanged = new ScrollRectEvent();
		[SerializeField] Vector2 m_NormalizedPosition = new Vector2(0f, 1f);

		public Vector2 normalizedPosition
		{
			get { return m_NormalizedPosition; }
			// Only the stored value changes and the event fires; content is never moved, whereas
			// Unity's normalized position is read from and written to the content's place.
			set { if (m_NormalizedPosition == value) return; m_NormalizedPosition = value; onValueChanged.Invoke(value); }
		}
		public float horizontalNormalizedPosition { get { return m_NormalizedPosition.x; } set { normalizedPosition = new Vector2(value, m_NormalizedPosition.y); } }
		public float verticalNormalizedPosition { get { return m_NormalizedPosition.y; } set { normalizedPosition = new Vector2(m_NormalizedPosition.x, value); } }
	}

	public class InputField : Selectable
	{
		[Serializable] public class SubmitEvent : UnityEvent<string> { }
		[Serializable] public class OnChangeEvent : UnityEvent<string> { }

		public Text textComponent;
		public int characterLimit;
		public SubmitEvent onEndEdit = new SubmitEvent();
		public OnChangeEvent onValueChanged = new OnChangeEvent();
		[SerializeField] string m_Text = "";

		public string text
		{
			get { return m_Text; }
			set
			{
				var v = value ?? "";
				if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
				if (v == m_Text) return;
				m_Text = v;
				if (textComponent != null) textComponent.text = v;
				onValueChanged.Invoke(v);
			}
		}
	}

	public class LayoutElement : UIBehaviour
	{
		public float minWidth = -1f, minHeight = -1f, preferredWidth = -1f, preferredHeight = -1f, flexibleWidth = -1f, flexibleHeight = -1f;
		public int layoutPriority = 1;
	}

	public abstract class LayoutGroup : UIBehaviour
	{
		public RectOffset padding = new RectOffset();
		/// <summary>
		/// The layout passes are empty, so child RectTransforms are never sized or placed, whereas
		/// Unity's layout groups arrange them.
		/// </summary>
		public virtual void CalculateLayoutInputHorizontal() { }
		public virtual void CalculateLayoutInputVertical() { }
		public virtual void SetLayoutHorizontal() { }
		public virtual void SetLayoutVertical() { }
	}
	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		public bool childForceExpandWidth = true;
		public bool childForceExpandHeight = true;
		public bool childControlWidth = true;
		public bool childControlHeight = true;
	}
	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
	public class GridLayoutGroup : LayoutGroup
	{
		public Vector2 cellSize = new Vector2(100f, 100f);
		public int constraintCount = 2;
	}

	public class GraphicRaycaster : UIBehaviour
	{
		public bool ignoreReversedGraphics = true;
	}
}
