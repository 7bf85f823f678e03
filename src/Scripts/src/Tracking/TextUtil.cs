// Text checks used by tracking.
public static class TextUtil
{
	public static bool IsStringEmptyOrNull(string text)
	{
		return string.IsNullOrEmpty(text);
	}
}
