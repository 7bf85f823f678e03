// Stand-in for TextMesh Pro (namespace TMPro): TextMeshPro and TextMeshProUGUI keep their text, colour, font
// size and font material; textInfo counts the text's spaces; bounds is estimated from the text (half the font size
// per character, one font size per line).
using UnityEngine;

namespace TMPro
{
	public abstract class TMP_Text : MonoBehaviour
	{
		[SerializeField] protected string m_text = "";
		[SerializeField] protected Color m_fontColor = Color.white;
		[SerializeField] protected float m_fontSize = 36f;
		[SerializeField] protected Material m_fontMaterial;

		public string text { get { return m_text; } set { m_text = value ?? ""; } }
		public Color color { get { return m_fontColor; } set { m_fontColor = value; } }
		public float fontSize { get { return m_fontSize; } set { m_fontSize = value; } }
		public Material fontMaterial { get { return m_fontMaterial; } set { m_fontMaterial = value; } }
		public TMP_TextInfo textInfo { get { return new TMP_TextInfo(m_text); } }

		public Bounds bounds
		{
			get
			{
				string[] lines = m_text.Split('\n');
				int longest = 0;
				foreach (var l in lines) longest = Mathf.Max(longest, l.Length);
				return new Bounds(Vector3.zero, new Vector3(longest * m_fontSize * 0.5f, m_text.Length == 0 ? 0f : lines.Length * m_fontSize, 0f));
			}
		}
	}

	public class TMP_TextInfo
	{
		public int spaceCount;

		internal TMP_TextInfo(string text) { foreach (char c in text) if (c == ' ') spaceCount++; }
	}

	public class TextMeshPro : TMP_Text { }

	public class TextMeshProUGUI : TMP_Text { }

	// Places the inline sprites of a text (<sprite=...> tags); nothing is drawn here.
	public class InlineGraphicManager : MonoBehaviour { }

	public static class ShaderUtilities
	{
		public static int ID_FaceColor = Shader.PropertyToID("_FaceColor");
	}
}
