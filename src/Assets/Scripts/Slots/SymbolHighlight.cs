using UnityEngine;

// The highlight drawn over a winning symbol: a frame effect and the symbol's sprite animation.
public class SymbolHighlight : MonoBehaviour
{
	// set when a highlight controller has been set up for the current payline
	public static bool _gotHighlightController;

	public GameObject _animGo;
	public tk2dSpriteAnimator _animSprite;
	public Renderer _effectRenderer;

	[HideInInspector]
	public int _reelId;
	[HideInInspector]
	public int _row;
	[HideInInspector]
	public SymbolValue _symbolValue;

	public void Setup(Vector3 position, int reelId, int row)
	{
		transform.position = position;
		_reelId = reelId;
		_row = row;
		gameObject.SetActive(true);
	}

	public void SetupEffectMaterial(SymbolValue symbolValue, SymbolSpriteData spriteData, Shader shaderOverride, Texture maskOverride)
	{
		_symbolValue = symbolValue;
		if (_effectRenderer == null)
		{
			return;
		}
		Material material = _effectRenderer.material;
		if (shaderOverride != null)
		{
			material.shader = shaderOverride;
		}
		if (maskOverride != null)
		{
			material.SetTexture("_MaskTex", maskOverride);
		}
		if (spriteData != null && spriteData._sprite != null)
		{
			material.mainTexture = spriteData._sprite.texture;
		}
	}

	public void Hide()
	{
		if (_animSprite != null)
		{
			_animSprite.Stop();
		}
		if (_animGo != null)
		{
			_animGo.SetActive(false);
		}
		gameObject.SetActive(false);
	}
}
