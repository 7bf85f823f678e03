/*
 * Tints a board-game square's sprite by its move type. Start applies the tint once; because of
 * ExecuteInEditMode, Update re-applies it in the editor or at runtime whenever _colorSet is false
 * and a type has been chosen.
 */
#pragma warning disable 429

using UnityEngine;

[ExecuteInEditMode]
public class BoardGameMoveLocation : MonoBehaviour
{
	/// <summary>
	/// Each color is written as 0-255 channel values divided by 255, with full alpha.
	/// </summary>
	public static Color TREASURE_BONUS_COLOR = new Color( 255.0f / 255.0f, 174.0f / 255.0f, 0.0f / 255.0f, 255.0f / 255.0f );
	public static Color EXTRA_MOVE_COLOR = new Color( 246.0f / 255.0f, 43.0f / 255.0f, 43.0f / 255.0f, 255.0f / 255.0f );
	public static Color COLLECT_CANNON_BALLS_COLOR = new Color( 0.0f / 255.0f, 206.0f / 255.0f, 27.0f / 255.0f, 255.0f / 255.0f );
	public static Color FREE_SPINS_COLOR = new Color( 51.0f / 255.0f, 86.0f / 255.0f, 255.0f / 255.0f, 255.0f / 255.0f );
	
	public tk2dSprite _sprite;
	
	public enum BOARD_GAME_MOVE_TYPES
	{
		NOT_SET = 0,
		TREASURE_BONUS,
		EXTRA_MOVE,
		COLLECT_CANNON_BALLS,
		FREE_SPINS,
	}
	public BoardGameMoveLocation.BOARD_GAME_MOVE_TYPES _type;
	public bool _colorSet = false;
	
	void Start()
	{
		SetColor();
	}
	
	void Update()
	{
		if ( _colorSet == false && ( _type != BOARD_GAME_MOVE_TYPES.NOT_SET ) )
		{
			SetColor();
		}
	}
	
	void SetColor()
	{
		// The flag is set before the tint, so even NOT_SET counts as done; any type other than the
		// first three, NOT_SET included, falls through to the free-spins color.
		_colorSet = true;
		if ( _type == BOARD_GAME_MOVE_TYPES.TREASURE_BONUS )
		{
			_sprite.color = TREASURE_BONUS_COLOR;
		}
		else if ( _type == BOARD_GAME_MOVE_TYPES.EXTRA_MOVE )
		{
			_sprite.color = EXTRA_MOVE_COLOR;
		}
		else if ( _type == BOARD_GAME_MOVE_TYPES.COLLECT_CANNON_BALLS )
		{
			_sprite.color = COLLECT_CANNON_BALLS_COLOR;
		}
		else
		{
			_sprite.color = FREE_SPINS_COLOR;
		}
	}
}
