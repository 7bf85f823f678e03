/*
 * Holds inspector-assigned sound and music clips for the lights bonus, such as voice lines for
 * prizes, selections and free-game wins; it has no logic of its own.
 */
using UnityEngine;

public class LightsBonusSounds : MonoBehaviour {

	public FCSoundClip _bonusPrizeSelectionVO;
	public FCSoundClip[] _youWonXBonusSelectionAnd7FreeSpinsVO;
	public FCSoundClip _twinkle;
	public FCMusicClip _bonusBgm;
	public FCSoundClip[] _prizeSpinnerTones;
	public FCSoundClip _prizeSelectSound;
	public FCSoundClip _prizeWinSound;
	public FCSoundClip _freeGamesStartVO;
	public FCSoundClip _startVO;
	public FCSoundClip _totalBonusPrizesVO;
	public FCSoundClip[] _selectionsRemainingVO;
	public FCSoundClip _prizeSpinWhoosh;
	public FCSoundClip _startBurst;
	public FCSoundClip _youWon7FreeGames;
	public FCSoundClip _youWon12FreeGames;
	public FCSoundClip _youWon50FreeGames;
}
