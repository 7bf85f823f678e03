/*
 * Carries the per-value data a reel needs to draw a symbol. Building it from a Symbol copies the
 * value, the tk2d sprite id and collection when a tk2d sprite is set, and the art sprite, and
 * leaves the other fields at their defaults.
 */
using UnityEngine;

public class SymbolSpriteData
{
	public SymbolValue _symbolValue;
	public int _spriteId;
	public tk2dSpriteCollectionData _collection;
	public Sprite _sprite;
	public int[] _tallSymbolSpriteIds;
	public tk2dSpriteCollectionData[] _tallSymbolCollections;
	/// <summary>
	/// Both default to -1 rather than 0, and neither constructor changes them.
	/// </summary>
	public int _tallSymbolPosition = -1;
	public int _tallSymbolHeight = -1;
	public int _reelStripPosition;
	public bool _stackableShortSymbol;
	public SymbolAnimation[] _dynamicHeightTallSymbols;
	public SymbolAnimation _symbolAnimationPrefab;
	public SymbolAnimation _symbolStaticPrefab;
	public bool _useCustomAnimationForSprite;
	public SymbolAnimation _expandingSymbolAnimation;
	public float _zOffset;
	public float _offscreenCameraDepthOffset;
	public SymbolValue _overlaySymbol;

	public SymbolSpriteData(SymbolValue value)
	{
		this._symbolValue = value;
	}

	/// <summary>
	/// Without a tk2d sprite, _spriteId stays 0 and _collection stays null, while _sprite is still
	/// copied.
	/// </summary>
	public SymbolSpriteData(Symbol symbol)
	{
		this._symbolValue = symbol._value;
		if (symbol._sprite != null)
		{
			this._spriteId = symbol._sprite.spriteId;
			this._collection = symbol._sprite.Collection;
		}
		this._sprite = symbol._art;
	}
}
