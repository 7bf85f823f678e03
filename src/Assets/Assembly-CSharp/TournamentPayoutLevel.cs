/*
 * One tournament payout row: a two-entry range p with coin (c) and xp (x) rewards.
 */
using System;

[Serializable]
public class TournamentPayoutLevel
{
	public TournamentPayoutLevel()
	{
	}

	public override string ToString()
	{
		return string.Format("[{0}-{1}] coins({2}) xp({3})", new object[]
		{
			this.p[0],
			this.p[1],
			this.c,
			this.x
		});
	}

	public ulong[] p;

	public ulong c;

	public ulong x;
}
