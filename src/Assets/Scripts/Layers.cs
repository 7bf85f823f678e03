// The game's layers: names (for LayerMask.NameToLayer) and numbers (for GameObject.layer).
public static class Layers
{
	public const string symbols = "Symbols";
	public const string reelsOverlay = "ReelsOverlay";

	/// <summary>
	/// Unity's built-in UI layer is 5; the other numbers are user layers, which start at 8.
	/// </summary>
	public const int uiLayer = 5;
	public const int reelsLayer = 8;
	public const int symbolsLayer = 9;
	public const int reelsOverlayLayer = 10;
}
