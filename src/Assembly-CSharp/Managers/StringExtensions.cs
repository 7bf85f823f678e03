using System.Text;

// Extension methods of the game on strings.
public static class StringExtensions
{
	public static bool IsEmpty(this string text)
	{
		return string.IsNullOrEmpty(text);
	}

	public static bool IsNotEmpty(this string text)
	{
		return !string.IsNullOrEmpty(text);
	}

	// Keeps the printable ASCII characters (space to '~') only, e.g. for names shown with fonts that lack the others.
	public static string CleanFromNonAscii(string text)
	{
		if (text == null)
		{
			return string.Empty;
		}
		StringBuilder sb = new StringBuilder(text.Length);
		foreach (char c in text)
		{
			if (c >= ' ' && c <= '~')
			{
				sb.Append(c);
			}
		}
		return sb.ToString();
	}
}
