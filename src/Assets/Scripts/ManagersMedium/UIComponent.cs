using UnityEngine;


/// <summary>
/// Base class for all UI elements.
/// </summary>
public class UIComponent : MonoBehaviour
{
    /// <summary>
    /// Used to size a colider for input, etc.
    /// Could also be used for UITweener to determine where to start from.
    /// </summary>
    public tk2dSprite _spriteForSize;

    public tk2dSlicedSprite _slicedSpriteForSize;

    [HideInInspector]
    public float _height;

    [HideInInspector]
    public float _width;

    [HideInInspector]
    public Vector3 _startPosition;

    [HideInInspector]
	public Transform _t;

    [HideInInspector]
	public GameObject _go;

	/// <summary>
	/// Transform and GameObject are cached here, so subclasses that override Awake must call this
	/// base method.
	/// </summary>
	public virtual void Awake()
	{
		_t = transform;
		_go = gameObject;

        // _spriteForSize wins over the sliced sprite. With neither set, width and height stay 0.
        if (_spriteForSize != null)
        {
            var bounds = _spriteForSize.GetBounds();
            _width = bounds.size.x;
            _height = bounds.size.y;
        }
        else if (_slicedSpriteForSize != null)
        {
            _width = _slicedSpriteForSize.dimensions.x;
            _height = _slicedSpriteForSize.dimensions.y;
        }

		// Recorded once, before anything has moved the object, so it can serve as a rest position.
		_startPosition = _t.localPosition;
	}
}
