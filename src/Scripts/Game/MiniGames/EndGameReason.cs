/// <summary>
/// Why a mini game ended: unknown, out of lives, or jackpot won.
/// </summary>
public enum EndGameReason
{
	Unknown,
	OutOfLives,
	JackpotWin
}
