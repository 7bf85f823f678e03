/// <summary>
/// Running tournament totals: bet, score, spin count, big wins and bonus diamonds.
/// </summary>
public class TournamentStatistic
{
  public double totalBet;
  public double score;
  public int numSpins;
  public int numBigWins;
  public double bonusGameDiamonds;
}
