/*
 * Places the object at a screen point given as fractions of the tk2d camera's screen extents,
 * measured from the edge or centre that the anchor names. The extents are captured once in Awake
 * and applied in Start. Anchor can be called again later, but it reuses those stored extents.
 */
using UnityEngine;

[ExecuteInEditMode]
public class tk2dCameraAnchorEx : MonoBehaviour 
{
	public tk2dBaseSprite.Anchor _anchor;
	[Range(-0.6f, 0.6f)] public float _percentX;
	[Range(-0.6f, 0.6f)] public float _percentY;
    public bool _resizeForNonWidescreenDevices;

    public Rect _screenSize;

    void Awake()
    {
        _screenSize = tk2dCamera.Instance.ScreenExtents;
    }

    void Start()
    {
        Anchor();
    }

    /// <summary>
    /// Place objects on screen based on percentage - i.e. 50% of width (0.5f)
    /// </summary>
    public void Anchor()
    {
        // On non-widescreen devices the object is scaled uniformly in x and y by Brain's aspect
        // multiplier before it is positioned.
        if (_resizeForNonWidescreenDevices && !Brain._widescreen)
        {
            transform.localScale = new Vector3(Brain._aspectRatioMultiplierToWidescreen, Brain._aspectRatioMultiplierToWidescreen, 1);
        }
        Vector3 pos = transform.position;

		// Left anchors measure inward from xMin, right anchors inward from xMax, and all others
		// from the centre. For example, with xMin 0, width 1024 and percentX 0.1, a left anchor
		// gives 102.4, rounded to 102, and a right anchor gives 921.6, rounded to 922.
		if (_anchor == tk2dBaseSprite.Anchor.LowerLeft || _anchor == tk2dBaseSprite.Anchor.MiddleLeft || _anchor == tk2dBaseSprite.Anchor.UpperLeft)
		{
			pos.x = _screenSize.xMin + (_percentX * _screenSize.width);
		}
		else if (_anchor == tk2dBaseSprite.Anchor.LowerRight || _anchor == tk2dBaseSprite.Anchor.MiddleRight || _anchor == tk2dBaseSprite.Anchor.UpperRight)
		{
			pos.x = _screenSize.xMax - (_percentX * _screenSize.width);
		}
		else
		{
			pos.x = _screenSize.center.x + (_percentX * _screenSize.width);
        }
        pos.x = Mathf.Round(pos.x);
		
		// Lower anchors measure up from yMin and upper anchors down from yMax, so a positive
		// percent always moves inward from the edge. The result is rounded to whole units.
		if (_anchor == tk2dBaseSprite.Anchor.LowerLeft || _anchor == tk2dBaseSprite.Anchor.LowerCenter || _anchor == tk2dBaseSprite.Anchor.LowerRight)
		{
            pos.y = _screenSize.yMin + (_percentY * _screenSize.height);
		}
		else if (_anchor == tk2dBaseSprite.Anchor.UpperLeft || _anchor == tk2dBaseSprite.Anchor.UpperCenter || _anchor == tk2dBaseSprite.Anchor.UpperRight)
		{
            pos.y = _screenSize.yMax - (_percentY * _screenSize.height);
		}
		else
		{
            pos.y = _screenSize.center.y + (_percentY * _screenSize.height);
        }
        pos.y = Mathf.Round(pos.y);
		transform.position = pos;
	}
}
