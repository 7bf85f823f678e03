/*
 * Builds a per-level table of bet amounts from tuning-data text and narrows it per theme. Awake
 * registers LoadTuningData with TuningDataManager and seeds the static override map from the
 * GameSettings range strings. LoadTuningData later rebuilds the static level table through
 * ParseConfigs and adds or replaces overrides with those from the tuning data.
 * GetBetAmountsForLevelAndTheme reads both static collections, so it returns null until tuning
 * data with at least one band has been parsed. The remaining static helpers read the current
 * machine's bet array and credit balance to suggest, default or describe a bet.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// Loads bet amounts as entered in "Tuning Data" remote file.
/// </summary>
public class BetAmountManager : MonoBehaviour
{
    public void Awake()
    {
        TuningDataManager.instance.AddOnGotTuningDataCallback(LoadTuningData);
        _betSettingOverrides = new Dictionary<string, BetSetting>();
        if (GameSettings.instance._betRangeOverrides.Length != 0)
        {
            foreach (var rangeOverride in GameSettings.instance._betRangeOverrides)
            {
                // Only the first GameSettings override per theme is kept, and entries with an
                // empty range string are skipped; a malformed range string makes int.Parse throw
                // here.
                if (!_betSettingOverrides.ContainsKey(rangeOverride._theme) && rangeOverride._betRange.IsNotEmpty())
                {
                    _betSettingOverrides.Add(rangeOverride._theme, new BetSetting(ParseBetRangeOverride(rangeOverride._betRange), rangeOverride.defaultBetIndex));
                }
            }
        }
    }

    private static List<BetAmount> _betAmounts;
    private static Dictionary<string, BetSetting> _betSettingOverrides;

    /// <summary>
    /// Picks the amounts of the last level band that contains level, or the last band in the table
    /// when none does. With bands 1-10 and 11-20, level 25 gets the 11-20 amounts. Unless
    /// forLevelUp is set, a theme override then keeps only its listed indices, in listed order.
    /// </summary>
    public static double[] GetBetAmountsForLevelAndTheme(int level, string themeId = null, bool forLevelUp = false)
    {
        if (_betAmounts == null)
            return null;

        int count = _betAmounts.Count;
        if (count == 0)
            return null;

        double[] ret = null;

        for (int i = 0; i < count; i++)
        {
            BetAmount ba = _betAmounts[i];
            // The loop does not break, so when bands overlap the later one wins.
            if (level >= ba._minLevel && level <= ba._maxLevel)
            {
                ret = ba._betAmounts;
            }
        }
        if (ret == null)
        {
            ret = _betAmounts[count - 1]._betAmounts;
        }
        
        BetSetting betSetting;

        if (!forLevelUp && themeId.IsNotEmpty() && (_betSettingOverrides != null && _betSettingOverrides.Count != 0) && _betSettingOverrides.TryGetValue(themeId, out betSetting) && betSetting._usedIndices != null)
        {
            List<double> newAmts = new List<double>();
            int defaultCount = ret.Length;

            for (int i = 0, l = betSetting._usedIndices.Count; i < l; i++)
            {
                // Out-of-range indices are dropped silently: amounts {1,2,5,10} with indices
                // {0,2,7} give {1,5}.
                if (betSetting._usedIndices[i] >= 0 && betSetting._usedIndices[i] < defaultCount)
                {
                    newAmts.Add(ret[betSetting._usedIndices[i]]);
                }
            }
            
            return newAmts.ToArray();
        }
        return ret;
    }

    /// <summary>
    /// Tuning-data overrides replace GameSettings ones for the same theme and use the dictionary
    /// created in Awake.
    /// </summary>
    void LoadTuningData(TuningData data)
    {
        ParseConfigs(data.betAmounts);
        var dict = data._betRangeOverrides;
        if (dict != null && dict.Count != 0)
        {
            foreach (var kv in dict)
            {
                if (_betSettingOverrides.ContainsKey(kv.Key))
                {
                    _betSettingOverrides[kv.Key] = kv.Value;
                }
                else
                {
                    _betSettingOverrides.Add(kv.Key, kv.Value);
                }
            }
        }
    }
    
    /// <summary>
    /// Reads lines like "1-10:100,200,500\n11:1000". A number followed by exactly ":" is a level
    /// header, either single or a range. A number followed by exactly "," adds an amount. Any other
    /// separator, including a newline, ",\n" or the end of the text, adds the amount and closes the
    /// band. The example gives band 1-10 {100,200,500} and band 11-11 {1000}.
    /// </summary>
    private void ParseConfigs(string betData)
    {
        int startLevel = 0;
        int currBetRangeMaxLevel = 0;
        List<double> currBetRange = new List<double>(10);

        int amtsCount = 0;
        int betRangesCount = 0;

        // Each call replaces the whole table, so bands from an earlier load do not survive.
        _betAmounts = new List<BetAmount>();

        MatchCollection matches = Regex.Matches(betData, @"([\d]+)-?(\d*)([,:\n\r]*)");

        foreach (Match potentialMatch in matches)
        {
            string numberStr = potentialMatch.Groups[1].Value;
            string numberStrOptional = potentialMatch.Groups[2].Value;
            string matchingGroup = potentialMatch.Groups[3].Value;

            if (matchingGroup == ":")
            {
                startLevel = int.Parse(numberStr);
                
                if (numberStrOptional.IsNotEmpty())
                {
                    currBetRangeMaxLevel = int.Parse(numberStrOptional);
                }
                else
                {
                    // A single-level header such as "11:" makes a one-level band.
                    currBetRangeMaxLevel = startLevel;
                }
            }
            else if (matchingGroup == ",")
            {
                currBetRange.Add(double.Parse(numberStr));
                amtsCount++;
            }
            else
            {
                currBetRange.Add(double.Parse(numberStr));
                amtsCount++;
                betRangesCount++;

                // Levels carry over from the last header. Amounts that appear before any header
                // fall in band 0-0, and a later band without a new header reuses the previous
                // band's levels.
                _betAmounts.Add(new BetAmount(startLevel, currBetRangeMaxLevel, currBetRange.ToArray()));
                currBetRange.Clear();
            }
        }

        FC.Debug.LogFormat("BetAmountManager: processed {0} bet ranges with {1} total bets.", betRangesCount, amtsCount);
    }

    /// <summary>
    /// Expands a comma list of indices and inclusive ranges, ignoring spaces: "0-2, 5" gives
    /// {0,1,2,5}. A range whose min exceeds its max, such as "4-2", adds nothing. A part that is
    /// not a number makes int.Parse throw.
    /// </summary>
    private List<int> ParseBetRangeOverride(string betRangeString)
    {
        betRangeString = betRangeString.Replace(" ", string.Empty);
        string[] intervalList = betRangeString.Split(',');
        List<int> finalList = new List<int>();

        for(int i = 0, length = intervalList.Length; i < length; i++)
        {
            if (intervalList[i].Contains("-"))
            {
                string[] range = intervalList[i].Split('-');
                int index = 0;
                int min = int.Parse(range[index]);
                index++;
                int max = int.Parse(range[index]);
                for (; min <= max; min++)
                    finalList.Add(min);
            }
            else
                finalList.Add(int.Parse(intervalList[i]));
        }
        return finalList;
    }
    
    public static int GetSuggestedBetIndex()
    {
        var betAmounts = SlotMachine.instance._model._betAmounts;
        double credits = CreditBalance.instanceTotalCredits._actualCredits * 0.1d;

        bool roundUp = false;

        // The target is 5% of the balance, raised to a floor of 15 credits; for example, 1000
        // credits give 50.
        credits = CreditBalance.instanceTotalCredits._actualCredits * 0.05d;

        if (credits <= 15)
        {
            credits = 15;
            roundUp = true;
        }

        if (betAmounts == null || betAmounts.Length == 0)
        {
            return 0;
        }

        // Scans from the top and returns the highest index whose amount fits the target. When the
        // 15 floor was applied, it also rounds up to the first amount above the target. With
        // amounts {10,20,50} and a balance of 100, the target is 15: index 2 fails, and index 1 is
        // returned because 15 > 10, so the bet is 20 rather than 10.
        for (int i = betAmounts.Length - 1; i >= 0; i--)
        {
            double b = betAmounts[i];

            if (credits >= b)
            {
                return i;
            }
            else if (roundUp && i > 0) //for better behavior of the betamounts between 0 and 15 credits
            {
                if (credits > betAmounts[i - 1])
                {
                    return i;
                }
            }
        }

        return 0;
    }
    
    /// <summary>
    /// Returns an index, not an amount, and 0 when the theme has no override. When overrides exist,
    /// themeId must not be null, because Dictionary.TryGetValue throws on a null key.
    /// </summary>
    public static int GetDefaultBetAmount(string themeId)
    {
        BetSetting betSetting;
        
        if (_betSettingOverrides != null && _betSettingOverrides.Count != 0 && _betSettingOverrides.TryGetValue(themeId, out betSetting))
        {
            return betSetting._defaultBetIndex;
        }
        return 0;
    }
    
    /// <summary>
    /// Uses exact double equality, so betAmt must come from the same bet array. With a single
    /// amount, "min" is returned before "max" is checked.
    /// </summary>
    public static string GetBetDescription(double betAmt)
    {
        if (SlotMachine.instance == null || SlotMachine.instance._model == null || SlotMachine.instance._model._betAmounts == null)
        {
            FC.Debug.LogError("BetAmounts.GetBetDescription: something is null!");
            return null;
        }
        
        double[] betAmounts = SlotMachine.instance._model._betAmounts;
        int count = betAmounts.Length;

        if (count == 0)
        {
            FC.Debug.LogError("BetAmounts.GetBetDescription: 0 bet amounts. This should not happen!");
            return null;
        }

        if (betAmt == betAmounts[0])
        {
            return "min";
        }
        else if (betAmt == betAmounts[count - 1])
        {
            return "max";
        }
        return null;
    }
}
