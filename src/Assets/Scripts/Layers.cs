// The game's layers: names (for LayerMask.NameToLayer) and numbers (for GameObject.layer).
public static class Layers
{
	public const string symbols = "Symbols";
	public const string reelsOverlay = "ReelsOverlay";

	public const int uiLayerMask = 5;
	public const int reelsLayerMask = 8;
	public const int symbolsLayerMask = 9;
	public const int reelsOverlayLayerMask = 10;
}
