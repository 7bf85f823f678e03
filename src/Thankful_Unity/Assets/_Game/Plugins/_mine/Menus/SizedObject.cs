/*
 * Computes a 2D size and anchor for a UI element and applies the size to one visual: the first one
 * present of sliced sprite, tiled sprite, plain sprite and box collider, in that order. The base
 * size grows with the screen's growth beyond the camera's native resolution, times per-axis
 * modifiers. It recomputes when a setter marks it dirty, on FlexibleUICamera's camera-change
 * event, and when RelativePosition calls UpdateValues before reading _dimensions or GetRect.
 */
using UnityEngine;
using TMPro;

[ExecuteInEditMode]
public class SizedObject : MonoBehaviour
{
    /// <summary>
    /// Fraction of the size at which the transform sits; UpdateValues overwrites it for text
    /// meshes, sprites and colliders.
    /// </summary>
    public Vector2 _anchor = new Vector2(0.5f, 0.5f);

    [SerializeField]
    private Transform m_t;
    public Transform _t { get { return m_t != null ? m_t : m_t = transform; } }
    public tk2dCamera _camera { get { return FlexibleUICamera._camera; } }

    [SerializeField]
    private Vector2 m_size;
    public Vector2 _size { get { return m_size; } set { m_size = value; _isDirty = true; } }

    /// <summary>
    /// Per-axis multipliers on the screen-size growth: (1,0) with a screen 200 wider than native
    /// adds 200 to the width only.
    /// </summary>
    [SerializeField]
    private Vector2 m_customModifiers;
    public Vector2 _customModifiers { get { return m_customModifiers; } set { m_customModifiers = value; _isDirty = true; } }

    [SerializeField]
    private tk2dSlicedSprite m_slicedSprite;
    public tk2dSlicedSprite _slicedSprite { get { return m_slicedSprite; } set { m_slicedSprite = value; _isDirty = true; } }

    [SerializeField]
    private tk2dTiledSprite m_tiledSprite;
    public tk2dTiledSprite _tiledSprite { get { return m_tiledSprite; } set { m_tiledSprite = value; _isDirty = true; } }

    [SerializeField]
    private tk2dSprite m_sprite;
    public tk2dSprite _sprite { get { return m_sprite; } set { m_sprite = value; _isDirty = true; } }

    [SerializeField]
    private BoxCollider m_boxCollider;
    public BoxCollider _boxCollider { get { return m_boxCollider; } set { m_boxCollider = value; _isDirty = true; } }

    [SerializeField]
    private TextMeshPro m_textMesh;
    public TextMeshPro _textMesh { get { return m_textMesh; } set { m_textMesh = value; _isDirty = true; } }

    [SerializeField]
    private bool m_squaredSprite;
    public bool _squaredSprite
    {
        get { return m_squaredSprite; }
        set
        {
            m_squaredSprite = value;
            _isDirty = true;
        }
    }

    /// <summary>
    /// Last computed size, read by RelativePosition and GetRect; it changes only when UpdateValues
    /// runs with a camera.
    /// </summary>
    private Vector2 __dimensions;
    public Vector2 _dimensions { get { return __dimensions; } }

    private bool m_isDirty;
    private bool _isDirty { get { return m_isDirty; } set { m_isDirty = value; } }

    private void Awake()
    {
        FlexibleUICamera._onCameraUpdate += UpdateValues;
        UpdateValues();
    }

    private void OnDestroy()
    {
        FlexibleUICamera._onCameraUpdate -= UpdateValues;
    }

    private void Update()
    {
        if (_isDirty) { UpdateValues(); }
    }

    public void UpdateValues()
    {
        if (_camera == null) { return; }

        _isDirty = false;

        // Text takes its size from the rendered bounds, replacing m_size, and still goes through
        // the branches below if another visual is also set.
        if (_textMesh != null)
        {
            _anchor = new Vector2(0.5f, 0.5f);
            m_size = _textMesh.bounds.size;
        }

        // Square mode copies x into y for both the size and the modifier, and the next lines use
        // the width growth for both axes, so stretching keeps the shape square.
        if (_squaredSprite)
        {
            m_customModifiers.y = m_customModifiers.x;
            m_size.y = m_size.x;
        }

        Rect nativeRect = _camera.NativeScreenExtents;
        Rect screenRect = _camera.ScreenExtents;
        Vector2 screenDelta = new Vector2(screenRect.width - nativeRect.width, _squaredSprite ? screenRect.width - nativeRect.width : screenRect.height - nativeRect.height);
        Vector2 custDelta = m_customModifiers.Multiply(screenDelta);
        Vector2 dimensions = _size + custDelta;

        if (_slicedSprite != null)
        {
            _anchor = AnchorToVector(_slicedSprite.anchor);
            // A zero on either axis skips the write and leaves the sprite's own dimensions, though
            // _dimensions still stores the computed value.
            if (!dimensions.HasZero()) { _slicedSprite.dimensions = dimensions; }
        }
        else if (_tiledSprite != null)
        {
            _anchor = AnchorToVector(_tiledSprite.anchor);
            if (!dimensions.HasZero()) { _tiledSprite.dimensions = dimensions; }
        }
        else if (_sprite != null)
        {
            _anchor = new Vector2(0.5f, 0.5f);
            // For plain sprites _size is a factor on the current bounds, not units: bounds 50x40
            // with _size (2,1) and no growth give dimensions 100x40 and a scale of (2,1). In
            // square mode the y growth follows the sprite's aspect ratio, and the stored
            // dimensions are absolute values.
            if (!dimensions.HasZero() || !custDelta.HasZero())
            {
                Vector2 prevSize = _sprite.GetBounds().size.ToVector2();
                dimensions = _size.Multiply(prevSize) + custDelta.Multiply(new Vector2(1f, _squaredSprite ? prevSize.y / prevSize.x : 1f));
                if (!dimensions.HasInf()) { _sprite.scale = new Vector3(dimensions.x / prevSize.x, dimensions.y / prevSize.y, _sprite.scale.z); }
                dimensions = new Vector2(Mathf.Abs(dimensions.x), Mathf.Abs(dimensions.y));
            }
        }
        else if (_boxCollider != null)
        {
            _anchor = new Vector2(0.5f, 0.5f);
            // The collider keeps its depth; only x and y are set.
            if (!dimensions.HasZero()) { _boxCollider.size = dimensions.ToVector3(_boxCollider.size.z); }
        }

        __dimensions = dimensions;
    }

    /// <summary>
    /// Maps a tk2d anchor to the fractional form; any value not listed gives (0,0).
    /// </summary>
    public static Vector2 AnchorToVector(tk2dBaseSprite.Anchor a)
    {
        switch (a)
        {
            case tk2dBaseSprite.Anchor.LowerCenter:  return new Vector2(0.5f, 0);
            case tk2dBaseSprite.Anchor.LowerLeft:    return new Vector2(0, 0);
            case tk2dBaseSprite.Anchor.LowerRight:   return new Vector2(1, 0);
            case tk2dBaseSprite.Anchor.MiddleCenter: return new Vector2(0.5f, 0.5f);
            case tk2dBaseSprite.Anchor.MiddleLeft:   return new Vector2(0, 0.5f);
            case tk2dBaseSprite.Anchor.MiddleRight:  return new Vector2(1, 0.5f);
            case tk2dBaseSprite.Anchor.UpperCenter:  return new Vector2(0.5f, 1);
            case tk2dBaseSprite.Anchor.UpperLeft:    return new Vector2(0, 1);
            case tk2dBaseSprite.Anchor.UpperRight:   return new Vector2(1, 1);
        }
        return Vector2.zero;
    }
    public Rect GetRect()
    {
        // Lower-left corner is world position minus anchor times size: position (100,50), anchor
        // (0.5,0.5) and size 40x20 give a rect at (80,40) of 40x20; z and rotation are ignored.
        Vector2 lowerLeft = _t.position.ToVector2() - _anchor.Multiply(_dimensions);
        return new Rect(lowerLeft.x, lowerLeft.y, _dimensions.x, _dimensions.y);
    }
}
