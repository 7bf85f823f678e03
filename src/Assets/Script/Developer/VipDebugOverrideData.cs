using UnityEngine;
using System.Linq;
using FC;

// Because the tuning data are fetched on runtime we can't set all the values in
// inspector, so this class is here to store the values we want to override
// Add this class to the scene, set the values to replace and everything else will be default

// If you want to change what should be overidden you can always change the values in the inspector
// for the specific instance of a class, the class definition will remain the same afterwards
public class VipDebugOverrideData : MonoBehaviour
{
    /// <summary>
    /// Header only labels the fields below it in the inspector.
    /// </summary>
    [Header("TuningData")]

    public string[] _vipNames;

    public int[] _pointsToNextLevel;

    public float[] _coinPackageMultiplier;
    public float[] _vipPointMultiplier;
    public float[] _xpMultiplier;

    public int[] _vipService;
    public int[] _bonusKeys;

    // New values, probably won't be provided by the server until they approve
    public float[] _dailyGiftMultiplier;

    /// <summary>
    /// Each list is replaced whole, and only when the inspector array is non-null and non-empty, so
    /// an empty array keeps the fetched value. A shorter array shortens that list instead of
    /// patching single entries.
    /// </summary>
    public void ReplaceData(TuningData data)
    {
        if (_vipNames != null && _vipNames.Length > 0)
        {
            data.vipNames = _vipNames.ToList();
        }

        if (_pointsToNextLevel != null && _pointsToNextLevel.Length > 0)
        {
            data.vipPointsToNextLevel = _pointsToNextLevel.ToList();
        }

        if (_coinPackageMultiplier != null && _coinPackageMultiplier.Length > 0)
        {
            data.vipCoinPackageMult = _coinPackageMultiplier.ToList();
        }

        if (_vipPointMultiplier != null && _vipPointMultiplier.Length > 0)
        {
            data.vipPointMultiplier = _vipPointMultiplier.ToList();
        }

        if (_xpMultiplier != null && _xpMultiplier.Length > 0)
        {
            data.vipXpMultiplier = _xpMultiplier.ToList();
        }

        if (_vipService != null && _vipService.Length > 0)
        {
            data.vipService = _vipService.ToList();
        }

        if (_bonusKeys != null && _bonusKeys.Length > 0)
        {
            data.vipBonusKeysUnlocked = _bonusKeys.ToList();
        }

        if (_dailyGiftMultiplier != null && _dailyGiftMultiplier.Length > 0)
        {
            data.vipDailyGiftMultiplier = _dailyGiftMultiplier.ToList();
        }
    }
}
