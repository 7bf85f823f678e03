using JsonFx.Json;
using System;
using UnityEngine;

[Serializable]
public class ForcedWinOverride
{
    public ForcedWinType _fromWin;
    public ForcedWinType _toWin;
    public SymbolValue _argSymbolValue;
    public int _argInt;

    public ForcedWinOverride()
    {
    }

    public ForcedWinOverride(ForcedWinType winType)
    {
        _fromWin = winType;
        _toWin = winType;
    }

    public override string ToString()
    {
        return $"type({_fromWin} => {_toWin}) symbol({_argSymbolValue}) int({_argInt})";
    }
}

public class ForcedWin
{
    public ForcedWinType _type;            // type of win that is forced
    public int _objectiveCount;             // number of wins that must exist in the objective
    public int _maxSpins;                   // max # spins
    public int _spinsSinceWin;              // incremented if no win happens

    public ForcedWin()
    {
    }

    public ForcedWin(int type, int objectiveCount, int maxSpins, int spinsSinceWin)
    {
        // A 1-based index becomes a bit flag: 1 → 1, 2 → 2, 3 → 4, 4 → 8. Zero or negative values
        // pass through unchanged.
        if (type > 0)
        {
            type = Mathf.RoundToInt(Mathf.Pow(2, type - 1));
        }

        _type = (ForcedWinType)type;
        _objectiveCount = objectiveCount;
        _maxSpins = maxSpins;
        _spinsSinceWin = spinsSinceWin;
    }
    
    /// <summary>
    /// A static switch shared by all instances. When it is off, AddSpin neither counts nor
    /// triggers.
    /// </summary>
    public static bool _enabled = true;

    /// <summary>
    /// Call when spun without type of win
    /// </summary>
    /// <returns>Misses maximum number of wins for this type (must spin with forced win)</returns>
    public bool AddSpin()
    {
        if (_enabled == false)
        {
            return false;
        }
        
        _spinsSinceWin++;
        FC.Debug.Log($"ForcedWin: type({_type}) spins({_spinsSinceWin}) MaxSpin: {_maxSpins}");
        
        // Triggers once spins without a win reach _maxSpins. With a max of 20, it returns true on
        // the 20th spin. The count is not reset here.
        return (_spinsSinceWin >= _maxSpins);
    }

    /// <summary>
    /// Objective is valid if it has less than the required number of wins
    /// </summary>
    /// <param name="objectiveCount">WinObjectives in current slot</param>
    /// <returns>Force win if this returns true</returns>
    public bool IsActiveForObjectiveCount(int objectiveCount)
    {
        // True while the slot has fewer than _objectiveCount wins.
        return objectiveCount < _objectiveCount;
    }

    public override string ToString()
    {
        // Writes the public fields as JSON through JsonFx.
        return JsonWriter.Serialize(this);
    }
}
