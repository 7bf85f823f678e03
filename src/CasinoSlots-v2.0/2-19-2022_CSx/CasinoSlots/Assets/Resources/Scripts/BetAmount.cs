/*
 * Plain data holders for bet tuning: BetAmount pairs an inclusive level band with the bet amounts
 * offered in it, and BetSetting lists which indices of such an amount array a theme keeps, plus
 * that theme's default index.
 */
using System.Collections.Generic;
using UnityEngine;

public class BetAmount
{
    public int _minLevel, _maxLevel;
    public double[] _betAmounts;
    public bool _dependsOnPaylinesCount;

    public BetAmount()
    { 
    
    }

    public BetAmount(int minLevel, int maxLevel, double[] betAmounts)
    {
        this._minLevel = minLevel;
        this._maxLevel = maxLevel;
        this._betAmounts = betAmounts;
        this._dependsOnPaylinesCount = false;
    }

}

public class BetSetting
{
    public int _defaultBetIndex;
    public List<int> _usedIndices;

    public BetSetting()
    { 
    
    }

    public BetSetting(List<int> usedIndices, int defaultBetIndex)
    { 
        this._usedIndices = usedIndices;
        this._defaultBetIndex = defaultBetIndex;
    }
}
