using UnityEngine;

/// <summary>
/// Component that exposes color parameter for every type of renderer attached to one GO (sprite, tk2d sprite, text mesh, etc.)
/// Usage: make required components children of one GO, add 'ColorableObject' component to the parent, add 'ColorableProxies' as children of parent and connect them.
/// </summary>
[ExecuteInEditMode]
public class ColorableProxy : MonoBehaviour
{
    public Color _color = Color.white;

    private SpriteRenderer _spriteRenderer;
    private Color _prevColor = Color.white;
    private tk2dSprite _tk2dSprite;

    /// <summary>
    /// Prefers SpriteRenderer over tk2dSprite. With neither attached, the getter returns white
    /// whatever _color holds.
    /// </summary>
    public Color color
    {
        get
        {
            if (_spriteRenderer != null)
                return _spriteRenderer.color;
            else if (_tk2dSprite != null)
                return _tk2dSprite.color;
            return Color.white;
        }
        set
        {
            _color = value;

            if (_spriteRenderer != null)
                _spriteRenderer.color = value;

            if (_tk2dSprite != null)
                _tk2dSprite.color = value;

        }
    }

    /// <summary>
    /// If both components are present, the tk2d color becomes the starting value. _prevColor is set
    /// to match so Update does not reapply it.
    /// </summary>
    void Awake()
    {
        _spriteRenderer = this.GetComponent<SpriteRenderer>();
        if (_spriteRenderer != null)
            _color = _prevColor = _spriteRenderer.color;

        _tk2dSprite = GetComponent<tk2dSprite>();
        if (_tk2dSprite != null)
            _color = _prevColor = _tk2dSprite.color;
    }

    /// <summary>
    /// Compares against the color captured in Awake, so an inspector edit to _color reaches the
    /// renderers.
    /// </summary>
    void Update()
    {
        if (_color != _prevColor) // for editor preview
            color = _color;
    }

    /// <summary>
    /// Clears the cached renderers; Awake looks them up again.
    /// </summary>
    void Reset()
    {
        _spriteRenderer = null;
        _tk2dSprite = null;
    }
}
