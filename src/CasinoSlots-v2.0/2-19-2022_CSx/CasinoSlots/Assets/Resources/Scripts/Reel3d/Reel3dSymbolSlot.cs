/*
 * Drives one symbol quad on a 3D reel. It gives the symbol and divider renderers their own
 * material copies, maps the normal, highlight and blurred sprites into those materials by atlas
 * rectangle, and places the slot on the reel circle. Init must run before SetSpriteData, SetVfx,
 * TurnOn, TurnOff or SetBlur, because all of them write to the copied materials, which OnDestroy
 * releases. SetSpriteData ends by calling SetVfx, which picks rainbow, a solid color or a looping
 * blink tween and then forces the on or off state. TurnOn and TurnOff share the _isOn and _rainbow
 * flags with that tween.
 */
using UnityEngine;
using DG.Tweening;
using FC;

public class Reel3dSymbolSlot : MonoBehaviour
{
    public MeshRenderer _symbol, _divider;
    public float _glowIntensity = 0.5f;

    private Material _symbolMaterial, _dividerMaterial;

    [HideInInspector]
    public int _id;
    
    public void Init()
    {
        // The copies let this slot change shader properties without affecting other renderers that
        // share the source material.
        _symbolMaterial = new Material(_symbol.sharedMaterial);
        _dividerMaterial = new Material(_divider.sharedMaterial);
        _symbol.sharedMaterial = _symbolMaterial;
        _divider.sharedMaterial = _dividerMaterial;
    }

    private void OnDestroy()
    {
        if (_symbolMaterial != null)
        {
            // Materials created with new Material are not freed along with the GameObject, so they
            // are destroyed here.
            Destroy(_symbolMaterial);
        }

        if (_dividerMaterial != null)
        {
            Destroy(_dividerMaterial);
        }
    }

    public int GetVisibleId()
    {
        // Ids 0 and 1 swap.
        return 1 - _id;
    }

    private Tweener _blinkTweener;
    private bool _blinkLow;
    private Color _originalColor;
    private SymbolSpriteData _spriteData;

    public void SetSpriteData(SymbolSpriteData data, ReelSpinVFXConfiguration vfxConfig)
    {
        _spriteData = data;

        // Null data or a None symbol hides both quads and returns before SetVfx runs.
        if (data == null || data._symbolValue == SymbolValue.None)
        {
            _divider.gameObject.SetActive(false);
            _symbol.gameObject.SetActive(false);
            gameObject.name = "Reel3dSymbolSlot - None";
            return;
        }
        else
        {
            gameObject.name = "Reel3dSymbolSlot - " + _spriteData._symbolValue;
        }

        SymbolAnimation prefab = data._symbolStaticPrefab;
        
        if (prefab == null)
        {
            FC.Debug.LogError("Reel3dSymbolSlot.SetSpriteData: Static Symbol Animation not set");
            return;
        }

        Sprite sprite = prefab._normalSprite;
        Sprite highlightSprite = prefab._highlightSprite;
        Sprite blurredSprite = prefab._blurredSprite;

        // If the normal or highlight sprite is missing but the prefab has a static animation
        // SpriteRenderer, the quads are hidden. If neither is available, the error is logged and
        // the renderers are left as they were.
        if (sprite == null || highlightSprite == null)
        {
            if (prefab._staticAnimationSR == null)
            {
                FC.Debug.LogError("Reel3dSymbolSlot.SetSpriteData: no valid sprite");
                return;
            }
            else
            {
                _divider.gameObject.SetActive(false);
                _symbol.gameObject.SetActive(false);
                return;
            }
        }

        Texture2D texture = sprite.texture;
        Texture2D highlightTex = highlightSprite.texture;
        // The blurred sprite is optional; GetAtlasRect returns an empty Rect for it, giving zero
        // offset and scale.
        Texture2D blurTex = blurredSprite != null ? blurredSprite.texture : null;

        Rect atlasRect = GetAtlasRect(prefab._normalSprite);
        Rect atlasRect2 = GetAtlasRect(prefab._highlightSprite);
        Rect atlasRect3 = GetAtlasRect(prefab._blurredSprite);

        SetTextureToAtlasRect(_symbolMaterial, "_NormalSymbol", texture, atlasRect);
        SetTextureToAtlasRect(_symbolMaterial, "_HighlightSymbol", highlightTex, atlasRect2);
        SetTextureToAtlasRect(_symbolMaterial, "_BlurredSymbol", blurTex, atlasRect3);

        // _spriteData is non-null at this point, so both quads are activated.
        _divider.gameObject.SetActive(_spriteData != null);
        _symbol.gameObject.SetActive(_spriteData != null);

        SetVfx(vfxConfig);
    }

    public void SetVfx(ReelSpinVFXConfiguration vfxConfig)
    {
        if (_spriteData == null || vfxConfig == null)
        {
            return;
        }

        // A per-symbol config replaces the given one when TryGetSymbolOverride returns one.
        vfxConfig = vfxConfig.TryGetSymbolOverride(_spriteData._symbolValue) ?? vfxConfig;

        // Kills the previous tween so that repeated SetVfx calls do not stack loops.
        if (_blinkTweener != null)
        {
            _blinkTweener.Kill();
            _blinkTweener = null;
        }

        ReelSpinVFXConfiguration.ReelSpinVfxType type = vfxConfig._type;

        _originalColor = vfxConfig.UsesColor ? vfxConfig.GetColor() : Color.white;
        
        if (type == ReelSpinVFXConfiguration.ReelSpinVfxType.Rainbow)
        {
            _symbolMaterial.SetFloat("_RainbowMode", 1);
            _dividerMaterial.SetFloat("_RainbowMode", 1);

            _rainbow = true;
            _symbolMaterial.SetFloat("_RainbowSpeed", vfxConfig._rainbowSpeed);
            _dividerMaterial.SetFloat("_RainbowSpeed", vfxConfig._rainbowSpeed);

            if (_symbolMaterial.HasProperty("_UVStart"))
            {
                _symbolMaterial.SetTextureOffset("_UVStart", new Vector2(0, vfxConfig._rainbowStart));
            }

            if (_dividerMaterial.HasProperty("_UVStart"))
            {
                _dividerMaterial.SetTextureOffset("_UVStart", new Vector2(0, vfxConfig._rainbowStart));
            }
        }
        else
        {
            _symbolMaterial.SetFloat("_RainbowMode", 0);
            _dividerMaterial.SetFloat("_RainbowMode", 0);

            _rainbow = false;
            _symbolMaterial.SetColor("_Color", _originalColor);
            _dividerMaterial.SetColor("_Color", _originalColor);

            if (type == ReelSpinVFXConfiguration.ReelSpinVfxType.Blinking)
            {
                // The tween sweeps its value from 0 to the time of the curve's last key over
                // _rainbowSpeed seconds, looping forever after a _rainbowStart delay. A curve
                // ending at 2 with a speed of 0.5 plays the whole curve in half a second.
                float duration = vfxConfig._curve.keys[vfxConfig._curve.length - 1].time;
                _blinkTweener = DOTween.To(() => 0, (float time) =>
                    {
                        // While the slot is off, the tween keeps running but writes nothing, so
                        // the slot stays dark.
                        if (_isOn)
                        {
                            float intensity = vfxConfig._curve.Evaluate(time);
                            _symbolMaterial.SetFloat("_LightFader", intensity);
                            _symbolMaterial.SetFloat("_GlowIntensity", _glowIntensity * intensity);
                            _dividerMaterial.SetColor("_Color", _originalColor * intensity);
                        }
                    }, duration, vfxConfig._rainbowSpeed)
                    .SetLoops(-1, vfxConfig._loopType)
                    .SetDelay(vfxConfig._rainbowStart);
            }
        }

        // The forced call resets the material state to match the config even when _isOn already
        // has the target value.
        if (vfxConfig.UsesOnOff && !vfxConfig.GetSymbolOn(_spriteData._symbolValue))
        {
            TurnOff(true);
        }
        else
        {
            TurnOn(true);
        }
    }

    /// <summary>
    /// No OnEnable restarts the blink, so it resumes only on the next SetVfx call.
    /// </summary>
    void OnDisable()
    {
        if (_blinkTweener != null)
        {
            _blinkTweener.Kill();
            _blinkTweener = null;
        }

        _blinkLow = false;
    }

    public void TurnOn(bool force = false)
    {
        // force bypasses this guard, even for null or None data.
        if (_isOn || _spriteData == null || _spriteData._symbolValue == SymbolValue.None)
        {
            if (!force)
            {
                return;
            }
        }

        _isOn = true;
        _symbolMaterial.SetFloat("_LightFader", 1);
        _symbolMaterial.SetFloat("_GlowIntensity", _glowIntensity);
        _divider.gameObject.SetActive(true);
        _symbolMaterial.SetFloat("_RainbowMode", _rainbow ? 1 : 0);
        _dividerMaterial.SetFloat("_RainbowMode", _rainbow ? 1 : 0);
    }

    public void TurnOff(bool force = false)
    {
        if (!_isOn && !force)
        {
            return;
        }

        _isOn = false;
        _symbolMaterial.SetFloat("_LightFader", 0);
        _symbolMaterial.SetFloat("_GlowIntensity", 0);
        _divider.gameObject.SetActive(false);
        _symbolMaterial.SetFloat("_RainbowMode", 0);
        _dividerMaterial.SetFloat("_RainbowMode", 0);
    }

    private bool _rainbow, _isOn;

    /// <summary>
    /// Converts the sprite's pixel rect into normalized UVs. A 128x128 sprite at (256,0) in a
    /// 512x512 texture gives (0.5,0,0.25,0.25).
    /// </summary>
    private Rect GetAtlasRect(Sprite sprite)
    {
        if (sprite == null)
        {
            return new Rect();
        }

        var rect = sprite.rect;

        float x = rect.x / sprite.texture.width;
        float y = rect.y / sprite.texture.height;
        float xw = rect.width / sprite.texture.width;
        float yh = rect.height / sprite.texture.height;

        return new Rect(x, y, xw, yh);
    }

    private void SetTextureToAtlasRect(Material mat, string name, Texture texture, Rect rect)
    {
        mat.SetTexture(name, texture);
        mat.SetTextureOffset(name, new Vector2(rect.x, rect.y));
        mat.SetTextureScale(name, new Vector2(rect.width, rect.height));
    }

    /// <summary>
    /// pos is in degrees. The slot sits on a circle of the given radius in the XY plane and is
    /// rotated by -pos about Z. pos 0 gives (-radius - zOffset, 0) and pos 90 gives (-zOffset,
    /// radius); zOffset shifts along local x.
    /// </summary>
    public void SetRotation(float pos, float radius, float zOffset = 0.0f)
    {
        const float degRad = Mathf.PI / 180.0f;
        float x = -Mathf.Cos(pos * degRad) * radius;
        float y = Mathf.Sin(pos * degRad) * radius;
        transform.localPosition = new Vector3(x - zOffset, y, 0);
        transform.localRotation = Quaternion.Euler(0, 0, -pos);
    }

    public void SetBlur(float value)
    {
        _symbolMaterial.SetFloat("_BlurredFader", value);
    }
}
