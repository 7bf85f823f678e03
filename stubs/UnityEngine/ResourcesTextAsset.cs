// Stand-in of UnityEngine.TextAsset: the text / bytes of a file under Resources.
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		string _text;
		byte[] _bytes;

		public TextAsset() : this("") { }
		public TextAsset(string text) { _text = text ?? ""; }
		internal TextAsset(byte[] bytes, string name) { _bytes = bytes; this.name = name; }

		public string text { get { return _text ?? (_text = DecodeText(_bytes)); } }
		public byte[] bytes { get { return _bytes ?? (_bytes = Encoding.UTF8.GetBytes(_text)); } }
		public override string ToString() { return text; }

		static string DecodeText(byte[] b)
		{
			if (b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF) return Encoding.UTF8.GetString(b, 3, b.Length - 3);
			return Encoding.UTF8.GetString(b);
		}
	}
}
