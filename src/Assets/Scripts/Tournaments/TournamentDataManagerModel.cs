using System;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

public class TournamentDataManagerModel
{
  public const int TOURNAMENT_REFRESH_TIME_SECONDS = 15; // Default reflesh interval.

  public const int TOURNAMENT_REFRESH_LONG_TIME_SECONDS = 15;
  public const int NUM_TOURNAMENT_SLOTS = 4;
  public const int NUM_GUEST_PICTURES = 8;
  public const int PAYOUT_REQUEST_SECONDS = 15;

  public const float TIME_BETWEEN_CHECK_ENDED_TOURNAMENTS = 10f;
  public const float SEND_SCORE_TIME = 37f;
  public const float GET_PROGRESSIVE_DATA_TIME = 5f;   // after progressive reset, wait to get new progressive data.
  public const float END_OF_TOURNAMENT_UPDATE_TIME = 5f;
  public const float POST_PROGRESSIVE_SCORE_UPDATE_TIME = 5f;  // after progressive win(post-score-update), wait to get new progressive data.
  public const float TOURNAMENT_POST_SCORE_UPDATE_TIME = 2.5f;
  public const float TOURNAMENT_RESULTS_SCREEN_TIMER = 5f; // the amount of time that the tourney results take up in the event tracking

  public string name;

  public Tournament _data = null;
  public LeaderboardRank[] _leaderboardRanks = null;
  public TournamentUserScore[] _tournamentHistory = null;
  public TournamentPayoutLevel[] _payouts = null;
  public double _lastSentScore = 0;
  public double _lastSentBet = 0;
  public double _lastUpdateScore = 0;

  public TournamentUserScore _finalUserScore = null;

  public DateTime _timeLastPayoutsSent;
  public DateTime _timeLastTournamentRefresh;

  float _progressiveGiftExpirationTime = 0f;

  /// <summary>
  /// Fills in guest names and pictures in place before storing the array. ranks must not be null.
  /// </summary>
  public void GotTournamentRanks( LeaderboardRank[] ranks )
  {
    for( int i = 0; i < ranks.Length; i++ )
    {
      // Format name for guests if name is empty
      if(string.IsNullOrEmpty( ranks[i].n ))
      {
        // The name comes from a hash, so the same input gives the same guest name and picture.
        ranks[i].n = GetGuestName( ranks[i].g );
      }

      ranks[i].guestPicture = GetGuestPictureName( ranks[i].g );
    }

    _leaderboardRanks = ranks;
  }

  /// <summary>
  /// Calculated based on per-minute estimates given Bet 50k. 
  /// </summary>
  public static double GetBigWinPointsForBet( double bet )
  {
    // Example: a bet of 50,000 gives 5,000 points.
    return Math.Round( bet / 10f );
  }

  /// <summary>
  /// Calculated based on per-minute estimates given Bet 50k. 
  /// </summary>
  public static double GetNormalPointsForBet( double bet )
  {
    // Example: a 50,000 bet gives round(58.6 / 3) = 20. A bet of 1 gives 0, and below 1 the base
    // goes negative and Math.Pow returns NaN.
    return Math.Round( Math.Pow( bet * Math.Log( bet, 2 ), 0.3 ) / 3 );
  }

  /// <summary>
  /// Bonus reels are worth about double normal scoring points 
  /// </summary>
  public static double GetBonusReelPointsForBet( double bet )
  {
    // Example: a 50,000 bet gives 40.
    return GetNormalPointsForBet( bet ) * 2;
  }

  /// <summary>
  /// Not rounded, unlike the other scoring helpers.
  /// </summary>
  public static double GetBonusGameBasePointsForBet( double bet )
  {
    // Currently a flat, 1/10th of the bet
    return bet / 10;
  }

  /// <summary>
  /// Math.Abs throws OverflowException if the hash is int.MinValue. string.GetHashCode is not
  /// guaranteed to be stable across processes or runtimes.
  /// </summary>
  public static string GetGuestName( string guid )
  {
    // Pick 4 digits from hashcode; obviously potential for collisions.
    string hashStr = Math.Abs( guid.GetHashCode() ).ToString();
    // Example: hash 123 pads to "12300", which gives "Guest 1230".
    while(hashStr.Length < 5)
    {
      hashStr += "0"; // Guards against index out of bounds errors in rare case hash is small.
    }

    return string.Format( "Guest {0}", hashStr.Substring(0, 4) );
  }

  public static string GetGuestPictureName( string guid )
  {
    int guestSpriteId = Math.Abs( guid.GetHashCode() );

    // Modulo 8 gives names from guest-0 to guest-7.
    return string.Format( "guest-{0}", guestSpriteId % NUM_GUEST_PICTURES );
  }

  /// <summary>
  /// An empty sprite array makes the modulo throw DivideByZeroException.
  /// </summary>
  public static Sprite GetGuestSprite( string guid )
  {
    int numSprites = GameLoadingManager.instance._tournamentGuestSprites.Length;
    int guestSpriteId = Math.Abs( guid.GetHashCode() ) % numSprites;

    return GameLoadingManager.instance._tournamentGuestSprites[guestSpriteId];
  }

  public static Sprite GetRandomGuestSprite()
  {
    // The int overload of Range excludes its maximum, so every index is valid. An empty array
    // still throws.
    return GameLoadingManager.instance._tournamentGuestSprites[
      UnityEngine.Random.Range( 0, GameLoadingManager.instance._tournamentGuestSprites.Length )];
  }

  public static string GetEndingForRank( long rank )
  {
    // Brings rank into 1–100 so the 11–13 check applies. Examples: 112 → 12 gives "th", 101 → 1
    // gives "st", 211 → 11 gives "th". Ranks of 0 or below get "th".
    for( ; rank > 100; rank -= 100 )
    {
    }

    if( rank >= 11 && rank <= 13 )
    {
      return "th";
    }
    else if( rank % 10 == 1 )
    {
      return "st";
    }
    else if( rank % 10 == 2 )
    {
      return "nd";
    }
    else if( rank % 10 == 3 )
    {
      return "rd";
    }
    else
    {
      return "th";
    }
  }

  public static string GetEndedRank( long rank, bool addEndingEvenForHugeRanks = false )
  {
    // Example: 1234 shows as "1,234" with no suffix unless the suffix is forced.
    if( rank < 1000 || addEndingEvenForHugeRanks )
    {
      return string.Format( "{0}{1}", rank, GetEndingForRank( rank ) );
    }
    else
    {
      // Localized thousands separator for huge ranks
      return rank.ToString( "N0" );
    }
  }

  public static string IconFilenameForTheme( string theme )
  {
    return string.Format( "images/Tournaments/icon_{0}.png", theme );
  }

  /// <summary>
  /// A tuning value of 0 or less keeps tournaments locked. Otherwise they unlock once xpLevel
  /// reaches that value.
  /// </summary>
  public static bool TournamentsUnlocked()
  {
    if( TuningDataManager._data != null && TuningDataManager._data.tournaments > 0 && TuningDataManager._data.tournaments <= DataPersister.instance._data.xpLevel )
    {
      return true;
    }
    else
    {
      return false;
    }

  }
}
