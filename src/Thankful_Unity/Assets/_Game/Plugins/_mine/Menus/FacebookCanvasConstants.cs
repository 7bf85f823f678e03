/*
 * Fixed layout sizes; FlexibleUICamera uses defaultWidth and defaultHeight as the native camera
 * resolution.
 */
using UnityEngine;

public class FacebookCanvasConstants
{
    public static int defaultWidth = 1024;
    public static int defaultHeight = 768;
    public static int canvasHeight = 934;

    // fsw height
    public static float fullScreenWindowY = 520;

    // ft ui height
    public static float topBarY = 934;
    public static float topBarBGHeight = 80;

    /// <summary>
    /// currentHeight returns defaultHeight, so heightDiff is 0.
    /// </summary>
    public static int heightDiff { get { return currentHeight - defaultHeight; } }
    public static int currentHeight { get { return defaultHeight; } }
}
