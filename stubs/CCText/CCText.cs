// Stand-in for Catlike Coding's CCText text box: keeps its text, colour, alpha and layout settings; the character quads
// (vertices, UsedSpriteCount) and widths are laid out from a fixed advance of half the line height per character.
// CCTextFlyIn fades a text in along a curve, shows it, and fades it out again, over the engine's game time.
using System.Collections;
using UnityEngine;

public class CCFont : ScriptableObject { }

public class CCStringModifier : ScriptableObject { }

public class CCText : MonoBehaviour
{
	public enum AlignmentMode { Left, Center, Right, Justify }
	public enum HorizontalAnchorMode { Left, Center, Right }
	public enum VerticalAnchorMode { Top, Middle, Bottom, Baseline }
	public enum BoundingMode { Caret, Margin }

	[SerializeField] string text = "";
	[SerializeField] Color color = Color.white;
	public CCFont Font;
	public CCStringModifier Modifier;
	public AlignmentMode Alignment;
	public HorizontalAnchorMode HorizontalAnchor;
	public VerticalAnchorMode VerticalAnchor;
	public BoundingMode Bounding;
	public float Width = 10f;
	public int ChunkSize = 10;
	public float LineHeight = 1f;
	public float KerningMod;
	public float TabSize = 4f;
	public Vector2 Offset;
	public bool DontUpdate;

	Vector3[] _vertices;
	Mesh _mesh;

	public string Text { get { return text; } set { text = value ?? ""; Layout(); } }
	public Color Color { get { return color; } set { color = value; } }
	public float Alpha { get { return color.a; } set { color.a = value; } }
	public int UsedSpriteCount { get; private set; }
	public Vector3[] vertices { get { if (_vertices == null) Layout(); return _vertices; } }
	public Mesh mesh { get { if (_mesh == null) _mesh = new Mesh(); return _mesh; } }

	float Advance { get { return LineHeight * 0.5f + KerningMod; } }

	// The width of the longest line.
	public float GetWidth()
	{
		int longest = 0;
		foreach (var line in text.Split('\n')) longest = Mathf.Max(longest, line.Length);
		return longest * Advance;
	}

	// Gives this text its own copy of its renderer's material.
	public void CloneMaterial()
	{
		var r = GetComponent<Renderer>();
		if (r != null && r.sharedMaterial != null) r.sharedMaterial = new Material(r.sharedMaterial);
	}

	/// <summary>
	/// Layout ignores Font, Modifier, Alignment, the anchors, Width and Offset, unlike CCText,
	/// which places each character by its font's metrics and these settings.
	/// </summary>
	void Layout()
	{
		int count = 0;
		foreach (char c in text) if (!char.IsWhiteSpace(c)) count++;
		_vertices = new Vector3[count * 4];
		float x = 0f, y = 0f, a = Advance;
		int q = 0;
		foreach (char c in text)
		{
			if (c == '\n') { x = 0f; y -= LineHeight; continue; }
			if (!char.IsWhiteSpace(c))
			{
				_vertices[q * 4] = new Vector3(x, y, 0f);
				_vertices[q * 4 + 1] = new Vector3(x + a, y, 0f);
				_vertices[q * 4 + 2] = new Vector3(x, y + LineHeight, 0f);
				_vertices[q * 4 + 3] = new Vector3(x + a, y + LineHeight, 0f);
				q++;
			}
			x += c == '\t' ? a * TabSize : a;
		}
		UsedSpriteCount = count;
	}
}

public class CCTextFlyIn
{
	public CCTextFlyIn(CCText text, AnimationCurve flyInCurve, float flyInTime, float showTime)
	{
		if (text != null && text.isActiveAndEnabled) text.StartCoroutine(Run(text, flyInCurve, flyInTime, showTime));
	}

	static IEnumerator Run(CCText text, AnimationCurve curve, float flyInTime, float showTime)
	{
		float alpha = text.Alpha;
		for (float t = 0f; t < flyInTime; t += Time.deltaTime)
		{
			text.Alpha = alpha * curve.Evaluate(t / flyInTime);
			yield return null;
		}
		text.Alpha = alpha;
		yield return new WaitForSeconds(showTime);
		for (float t = flyInTime; t > 0f; t -= Time.deltaTime)
		{
			text.Alpha = alpha * curve.Evaluate(t / flyInTime);
			yield return null;
		}
		text.Alpha = 0f;
	}
}
