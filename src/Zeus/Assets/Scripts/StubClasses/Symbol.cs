/*
 * Describes one reel symbol as set up in the editor: its value, art, animation prefabs, layering
 * offsets and paytable hints. Static helpers classify a SymbolValue as special, mid or low, either
 * by checking named values or by ranges of the enum's underlying numbers.
 */
using System;
using UnityEngine;

public class Symbol : MonoBehaviour
{
	public const SymbolValue BONUS_GAME_SYMBOL = SymbolValue.Hi_Bonus;
	public const SymbolValue FREE_SPIN_SYMBOL = SymbolValue.Hi_Scatter;
	public const SymbolValue EXP_SYMBOL = SymbolValue.Xp_Star;
	public const SymbolValue MAX_LOW_SYMBOL = SymbolValue.Low7;
	public const SymbolValue MAX_MID_SYMBOL = SymbolValue.Mid7;
	public const SymbolValue TOURNAMENT_SYMBOL = SymbolValue.Tournament_Symbol;
	public const SymbolValue JACKPOT_SYMBOL = SymbolValue.Jackpot_Symbol;
	public SymbolValue _value;
	public tk2dSprite _sprite;
	public Sprite _art;
	public string _name;
	[Multiline]
	public string _desc;
	public tk2dSpriteAnimation _anim;
	public Shader _shaderEffectOverride;
	public SymbolWinAnimationType _winEffectOverride;
	public Texture _textureEffectOverride;
	[Multiline]
	public string _hint = "Make everything awesome";
	public float _zOffset;
	public float _offscreenCameraDepthOffset;
	public tk2dSpriteAnimation _expandingAnimation;
	public tk2dSprite _expandingAnimationFrame;
	public tk2dSprite[] _tallSymbolSprites;
	public SymbolAnimation[] _dynamicHeightStaticSymbols;
	public bool _stackableShortSymbol;
	public int _numAnimLoops = 3;
	public SymbolAnimation _symbolAnimation;
	public SymbolAnimation _symbolStatic;
	public SymbolAnimation _expandingSymbolAnimation;
	public bool _useCustomAnimationForSprite;
	public PaytableHints[] _additionalPaytableHints;
	public PaytableHints _paytableHints = new PaytableHints ();

	/// <summary>
	/// Special covers the bonus, scatter, wild, expanding and special-one values and the jackpot
	/// symbol; the tournament and XP star values are not included.
	/// </summary>
	public static bool IsSpecialSymbol(SymbolValue value)
	{
		if (value == SymbolValue.Hi_Bonus
			|| value == SymbolValue.Hi_Expanding_Scatter
			|| value == SymbolValue.Hi_Expanding_Wild
			|| value == SymbolValue.Hi_Scatter
			|| value == SymbolValue.Hi_Special1
			|| value == SymbolValue.Hi_Wild
			|| value == SymbolValue.Jackpot_Symbol)
		{
			return true;
		}
		return false;
	}

	public static bool IsMidSymbol(SymbolValue value)
	{
		// Works on the enum's integer values, so reordering SymbolValue changes the result. Low is
		// 1 to 7 and mid is 8 to 14; any value outside both ranges, 0 included, is neither.
		return ((int)value >= 8 && (int)value <= 14);
	}

	public static bool IsLowSymbol(SymbolValue value)
	{
		return ((int)value >= 1 && (int)value <= 7);
	}

	/// <summary>
	/// Per-symbol layout and text for the paytable screen; _symbolHeight defaults to one row and
	/// _customScale to unit scale.
	/// </summary>
	[Serializable]
	public class PaytableHints
	{
		public int _symbolHeight = 1;
		public bool _wholeScreen;
		public bool _isTallSymbol;
		public bool _isExpandingSymbol;
		public bool _isMidSymbol;
		public bool _hidden;
		public string _caption;
		public string _captionDetails;
		[Multiline]
		public string _bodyText;
		public bool _showPayoutsOnWholePage;
		public bool _duplicateInAllList;
		public float[] _customPayouts;
		public float _customPayoutOffestHeight;
		public float _customPayoutBoxHeight;
		public bool _useCustomScale;
		public Vector3 _customScale = Vector3.one;
	}
}
