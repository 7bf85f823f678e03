/// <summary>
/// Holds a theme's primary and secondary tag numbers; ToString joins them with a single space, so 3
/// and 7 print as "3 7".
/// </summary>
public class ThemeTagData
{
    public int _primaryTag;
    public int _secondaryTag;

    public ThemeTagData() { }

    public ThemeTagData(int primaryTag, int secondaryTag)
    {
        _primaryTag = primaryTag;
        _secondaryTag = secondaryTag;
    }
    public override string ToString()
    {
        return _primaryTag + " " + _secondaryTag;
    }
}
