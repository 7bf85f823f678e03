/*
 * The prize kinds used within ProgressivePick, with None as the default, zero value.
 */
namespace ProgressivePick
{
	public enum PrizeType
	{
		None,
		Coins,
		Skull,
		Grail,
		FreeSpins,
		RevealAll,
		Multiplier,
		Diamonds,
		Reveal
	}
}
