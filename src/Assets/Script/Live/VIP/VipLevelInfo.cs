using UnityEngine;
using Client;

/// <summary>
/// Tuning values for one VIP level. As a struct it is copied on assignment.
/// </summary>
public struct VipLevelInfo
{
    public string _name;

    // How many points should the player have to reach the next level
    public int _pointsToNextLevel;

    // Defines how many percentage bonus the player gets from each coin package
    public float _coinPackageMultiplier;

    // Defines how many percentage points the player gets when he receives VIP points
    public float _vipPointMultiplier;

    // How much XP does the player get from the level display, not currently used
    public float _xpMultiplier;

    // Only when these values are true, should we unlock them
    public bool _vipService;

    // Points and Keys
    public int _bonusKeys;

    public float _dailyGiftMultiplier;

    /// <summary>
    /// The last two parameters default to 0, so callers may omit them.
    /// </summary>
    public VipLevelInfo(string name, int pointsToNextLevel, float coinPackageMult, float vipPointMult, float xpMult, bool vipService,
        int bonusKeys = 0, float dailyGiftMultiplier = 0)
    {
        _name = name;
        _pointsToNextLevel = pointsToNextLevel;
        _coinPackageMultiplier = coinPackageMult;
        _vipPointMultiplier = vipPointMult;
        _xpMultiplier = xpMult;
        _vipService = vipService;
        _bonusKeys = bonusKeys;
        _dailyGiftMultiplier = dailyGiftMultiplier;
    }
}
