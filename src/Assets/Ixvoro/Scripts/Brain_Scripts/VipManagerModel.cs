using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the VIP level table and the player's VIP points, which live in _brain._pd. The built-in
/// table is replaced by tuning data when valid tuning data arrives.
/// </summary>
public class VipManagerModel
{
  public event System.Action _onVipPointsAmountChanged;                         // Subscribe to this to be notified of Vip points amount changes
  public event System.Action<int> _onVipLevelUp;                                // Subscribe to this to be notified of Vip level ups

  /// <summary>
  /// The stored value is a float and is rounded on read. Writes always store a whole number.
  /// </summary>
  private int _totalVipPoints { get { return Mathf.RoundToInt(_brain._pd.vipPoints); } set { _brain._pd.vipPoints = value; } }

  private VipLevelInfo[] _vipLevels;                                            // Stores vip level data
  private bool _dataLoaded;                                                     // Have we loaded our data yet?
  private bool _tuningDataLoaded;                                               // Have we loaded our tuning data yet?
  private DateTime _tuningDataLoadedTime;                                       // When we got our tuning data
  public bool _allThemesUnlocked;                                              // Are all themes unlocked?
  private Brain _brain;                                                         // Reference to Brain
  /// <summary>
  /// Cache key for GetCurrentLevel. Setting it to -1 forces a recompute, because the point total is
  /// never negative here.
  /// </summary>
  private int _pointsLastTimeLevelChecked;
  private int _cachedVipLevel;

  public DateTime _now { get { return ServerTimeManager.instance.GetServerTimeLocal(false); } }

  /// <summary>
  /// Constructor for VipManagerModel
  /// </summary>
  /// <param name="brain"></param>
  public VipManagerModel(Brain brain)
  {
    //Store reference to Brain and assign to the main property
    _brain = brain;
    // Registers itself on the brain here, so the brain has the model as soon as it is constructed.
    _brain._vipManagerModel = this;

    _dataLoaded = false;
    _tuningDataLoaded = false;

    //Store default vip level data
    _vipLevels = new VipLevelInfo[] {
      new VipLevelInfo("Bronze",            150,        0,       1,       1,          false, 0,  1),
      new VipLevelInfo("Silver",            500,        0.1f,    2,       1.1f,       false, 2,  2),
      new VipLevelInfo("Gold",              4350,       0.2f,    3,       1.2f,       false, 3,  3),
      new VipLevelInfo("Emerald",           30000,      1,       4,       1.35f,      false, 5,  4),
      new VipLevelInfo("Ruby",              265000,     1.3f,    5,       1.5f,       false, 5,  5),
      new VipLevelInfo("Sapphire",          700000,     1.6f,    6,       1.75f,      true,  5,  6),
      new VipLevelInfo("Platinum",          1500000,    2,       7,       2,          true,  5,  7),
      new VipLevelInfo("Diamond",           2000000,    2.5f,    10,      3,          true,  5,  8)
      };
    // Player data and tuning data can arrive in either order. OnDataPieceLoaded acts only once
    // both flags are set.
    DataPersister.instance.AddOnDataLoadedCallback(OnDataLoaded);

    //Subscribe to the tuning data callback, so that we can replace VIP data as soon as we have tuning
    TuningDataManager.instance.AddOnGotTuningDataCallback(GotTuningData);

    //Restore the all themes unlocked flag from the log
    if (DataPersister.instance._log != null)
      _allThemesUnlocked = DataPersister.instance._log.allThemesUnlocked;

    //Subscribe to the on level up callback so we can perform actions accordingly when this user levels up 
    _onVipLevelUp += GrantKeysOnLevelUp;
  }

  /// <summary>
  /// Is this platform supported by the VIP system?
  /// </summary>
  public bool IsVipSupported()
  {
    return true;
  }


  /// <summary>
  /// OnDataLoaded: Called when our internal data system has finished loading. Check in we have no yet loaded tuning data, if we have then we're done. Otherwise just set our dataLoaded flag to true
  /// </summary>
  /// <param name="data">Persisted Data: We don't actually need this</param>
  private void OnDataLoaded(PersistedData data)
  {
    _dataLoaded = true;

    if (VipManagerView.instance != null)
      VipManagerView.instance.UpdateVipStatusBadge();

    OnDataPieceLoaded();
  }

  /// <summary>
  /// GotTuningData: Called after we have gotten our tuning data. Parse this data and use it to create new level classes for our use
  /// </summary>
  /// <param name="data">Tuning Data</param>
  private void GotTuningData(TuningData data)
  {
    if (!IsVipSupported())
      return;

    ReplaceVipLevelData(data);

    _tuningDataLoaded = true;
    _tuningDataLoadedTime = _now;
    OnDataPieceLoaded();
  }

  /// <summary>
  /// Replaces the current VIP level data with information from the tuning data. This allows us to modify the level requirements with time, without requiring an app update
  /// </summary>
  /// <param name="data">The tuning data</param>
  private void ReplaceVipLevelData(TuningData data)
  {

    if (data.vipNames == null)
      return;

    //Else, we have VIP data remotely set, so lets add a better check here (this may happen if a game update adds more levels than we have set in the client but we use tuning data, very unlikely).
    int vipLevelCount = _vipLevels.Count();

    // All eight lists must match the table length, otherwise nothing is replaced and the built-in
    // values stay. Only the first mismatch is logged.
    if (data.vipNames.Count != vipLevelCount)
      FC.Debug.LogError("data.vipNames is not the correct size! Length: " + data.vipNames.Count + " Required: " + vipLevelCount);

    else if (data.vipPointsToNextLevel.Count != vipLevelCount)
      FC.Debug.LogError("data.vipPointsToNextLevel is not the correct size! Length: " + data.vipPointsToNextLevel.Count + " Required: " + vipLevelCount);

    else if (data.vipCoinPackageMult.Count != vipLevelCount)
      FC.Debug.LogError("data.vipCoinPackageMult is not the correct size! Length: " + data.vipCoinPackageMult.Count + " Required: " + vipLevelCount);

    else if (data.vipPointMultiplier.Count != vipLevelCount)
      FC.Debug.LogError("data.vipNames is not the correct size! Length: " + data.vipPointMultiplier.Count + " Required: " + vipLevelCount);

    else if (data.vipXpMultiplier.Count != vipLevelCount)
      FC.Debug.LogError("data.vipXpMultiplier is not the correct size! Length: " + data.vipXpMultiplier.Count + " Required: " + vipLevelCount);

    else if (data.vipService.Count != vipLevelCount)
      FC.Debug.LogError("data.vipService is not the correct size! Length: " + data.vipService.Count + " Required: " + vipLevelCount);

    else if (data.vipBonusKeysUnlocked.Count != vipLevelCount)
      FC.Debug.LogError("data.vipBonusKeysUnlocked is not the correct size! Length: " + data.vipBonusKeysUnlocked.Count + " Required: " + vipLevelCount);

    else if (data.vipDailyGiftMultiplier.Count != vipLevelCount)
      FC.Debug.LogError("data.vipDailyGiftMultiplier is not the correct size! Length: " + data.vipDailyGiftMultiplier.Count + " Required: " + vipLevelCount);

    else
    {
      //Looks good, lets replace it!
      for (int i = 0; i < vipLevelCount; i++)
      {
        _vipLevels[i]._name = data.vipNames[i];
        _vipLevels[i]._pointsToNextLevel = data.vipPointsToNextLevel[i];
        _vipLevels[i]._coinPackageMultiplier = data.vipCoinPackageMult[i];
        _vipLevels[i]._vipPointMultiplier = data.vipPointMultiplier[i];
        _vipLevels[i]._xpMultiplier = data.vipXpMultiplier[i];
        // Only a value of exactly 1 enables VIP service; anything else disables it.
        _vipLevels[i]._vipService = (data.vipService[i] == 1) ? true : false;
        _vipLevels[i]._bonusKeys = data.vipBonusKeysUnlocked[i];
        _vipLevels[i]._dailyGiftMultiplier = data.vipDailyGiftMultiplier[i];
      }
      // The thresholds may have changed, so the cached level must be recomputed.
      _pointsLastTimeLevelChecked = -1;
    }
  }

  /// <summary>
  /// OnDataPieceLoaded: Called when we receive either (or both) PD and Tuning data. Do we have both? If so, then yay! Let's swap out the lobby
  /// </summary>
  private void OnDataPieceLoaded()
  {
    if (_dataLoaded && _tuningDataLoaded)
    {
        // Uses the time the tuning data arrived rather than a fresh server time.
        CheckUnlockAllThemesStatusStartUp(_tuningDataLoadedTime);
        CheckForAndApplyDecay(_tuningDataLoadedTime);
    }
  }


  /// <summary>
  /// Handles setting and timeout of AllThemesUnlocked status. If there's still time left on the unlock, allow for it, otherwise shut off the flag
  /// and reset this player's info.
  /// </summary>
  private void CheckUnlockAllThemesStatusStartUp(DateTime now)
  {
    // Both a start time and a positive hour count are needed for an unlock to be active.
    if (_brain._pd.vipAllThemesUnlockStart.IsSet() && _brain._pd.vipAllThemesUnlockHours > 0)
    {
      //Check the time elapsed, and if the amount of time they have elapsed is outside of the time set for this bonus, then shut it off!
      if ((now - _brain._pd.vipAllThemesUnlockStart.ToLocalTime()).TotalHours >= _brain._pd.vipAllThemesUnlockHours)
      {
        ShutDownAllThemesUnlocked();
        DataPersister.instance._log.allThemesUnlocked = false;
      }

      else
      {
        //Else, the bonus is still active, so flag it and watch for it to run out
        _allThemesUnlocked = true;
        DataPersister.instance._log.allThemesUnlocked = true;

        if (UILobby.instance != null)
          UILobby.instance.ResetLockedStatus();

        _brain.StartCoroutine(CheckAllUnlockThemesCor());
      }
    }
  }


  /// <summary>
  /// Polls every frame until the unlock window runs out. The hour count is re-read on every pass,
  /// so level-ups during the wait extend it.
  /// </summary>
  private IEnumerator CheckAllUnlockThemesCor()
  {
    TimeSpan timePassed = _now - _brain._pd.vipAllThemesUnlockStart.ToLocalTime();
    while (timePassed.TotalHours < _brain._pd.vipAllThemesUnlockHours)
    {
      // Yielding a plain value waits one frame.
      yield return 1;

      timePassed = _now - _brain._pd.vipAllThemesUnlockStart.ToLocalTime();
    }

    ShutDownAllThemesUnlocked();
    DataPersister.instance._log.allThemesUnlocked = false;

    if (UILobby.instance != null)
      UILobby.instance.ResetLockedStatus();
  }

  /// <summary>
  /// Shutsdown all themes unlocked
  /// </summary>
  public void ShutDownAllThemesUnlocked()
  {
    // With zero hours the startup check no longer sees an active unlock.
    _brain._pd.vipAllThemesUnlockStart = DateTime.MinValue;
    _brain._pd.vipAllThemesUnlockHours = 0;
    _allThemesUnlocked = false;
  }


  // LEVEL / POINTS

  /// <summary>
  /// Gets our current level, given the point requirements for each level
  /// </summary>
  /// <returns></returns>
  public int GetCurrentLevel()
  {
    if (_pointsLastTimeLevelChecked == _totalVipPoints)
      return _cachedVipLevel;

    int totalPts = 0;
    // Thresholds add up. With the built-in table: 0–149 is level 0, 150–649 is level 1, 650–4,999
    // is level 2, and level 7 starts at 2,500,000 points.
    for (int i = 0, lenMinus1 = _vipLevels.Length; i < lenMinus1; i++)
    {
      totalPts += _vipLevels[i]._pointsToNextLevel;

      //If we're not at level this high yet
      if (_totalVipPoints < totalPts)
      {
        _cachedVipLevel = i;
        _pointsLastTimeLevelChecked = _totalVipPoints;
        return _cachedVipLevel;
      }
    }

    //Else, we're at max, so return it!
    _cachedVipLevel = GetMaxLevel();
    _pointsLastTimeLevelChecked = _totalVipPoints;
    return _cachedVipLevel;
  }

  /// <summary>
  /// Gets our total points
  /// </summary>
  /// <returns>The points</returns>
  public int GetTotalPoints()
  {
    return _totalVipPoints;
  }

  /// <summary>
  /// Gets our current points for this level
  /// </summary>
  /// <returns>The points</returns>
  public int GetCurrentPointsForLevel()
  {
    int currentLevel = GetCurrentLevel();

    // Points earned inside the current level. Example: 700 points is level 2, which gives 700 -
    // 150 - 500 = 50.
    int currentPts = _totalVipPoints;
    for (int i = 0; i < currentLevel; i++)
    {
      currentPts -= _vipLevels[i]._pointsToNextLevel;
    }

    return currentPts;
  }

  /// <summary>
  /// Adds [points] after applying any multipliers they have (use this for normal game points, not oddlots)
  /// </summary>
  /// <param name="points">Points</param>
  public void AddPointsAndApplyMult(float points, TrackingEventSub2 source, DateTime actionTime, bool setPurchaseDate = false)
  {
    //Get our multiplier
    points *= GetCurrentVipPointMultiplier();

    AddPointsNoMult(points, source, actionTime, setPurchaseDate);
  }

  /// <summary>
  /// Adds [points] WITHOUT multipliers applied
  /// </summary>
  /// <param name="points">Points</param>
  public void AddPointsNoMult(float points, TrackingEventSub2 source, DateTime actionTime, bool setPurchaseDate = false)
  {
    //Fetch our current level now...
    int previousLevel = GetCurrentLevel();

    //Add the coins!
    _totalVipPoints += (int)points;

    //And again...
    int currentLevel = GetCurrentLevel();
    // Tracked after the add, so val2 carries the new total.
    VipPointTracking((int)points, source);

    OnPointsAmountChanged();

    CheckForLevelUp(previousLevel, currentLevel, actionTime);
  }

  /// <summary>
  /// Removes [points] WITHOUT multipliers applied
  /// </summary>
  /// <param name="points">Points</param>
  private void RemovePoints(float points, DateTime actionTime)
  {
    //Fetch our current level now...
    int previousLevel = GetCurrentLevel();

    //Remove the points!
    _totalVipPoints -= (int)points;

    //And again...
    int currentLevel = GetCurrentLevel();

    // A negative total still maps to level 0, so clamping after the level is read does not change
    // that level.
    if (_totalVipPoints < 0)
      _totalVipPoints = 0;

    // The amount is reported as a positive number under the decay source.
    VipPointTracking((int)points, TrackingEventSub2.decay);

    // Removing points cannot raise the level, so this never grants anything here. It is kept so
    // both paths share the same rule.
    CheckForLevelUp(previousLevel, currentLevel, actionTime);
    OnPointsAmountChanged();
  }

  /// <summary>
  /// Call when our point amount has been changed (do not call internally from OnPurchaseSuccess, it's not needed as these only take effect once we've verified the purchase, the shop view subscribes to this)
  /// </summary>
  void OnPointsAmountChanged()
  {
    if (_onVipPointsAmountChanged != null)
      _onVipPointsAmountChanged();
  }

  /// <summary>
  /// Check for a level up!
  /// </summary>
  private void CheckForLevelUp(int previousLevel, int currentLevel, DateTime actionTime)
  {
    // Only gains are handled; dropping a level revokes nothing.
    if (currentLevel > previousLevel)
    {
      int levelDiff = currentLevel - previousLevel;

      //Unlock the all themes bonus again, grant 24 hours per level and then save!
      _allThemesUnlocked = true;

      // The start time is set only when no unlock is running, so extra levels lengthen the current
      // window. Example: two levels add 48 hours.
      if (!_brain._pd.vipAllThemesUnlockStart.IsSet())
      {
        _brain._pd.vipAllThemesUnlockStart = actionTime;
      }
        
      _brain._pd.vipAllThemesUnlockHours += (24 * levelDiff);

      PromoManager.ResetCheckTime();

      // The new unlock hours are saved right away, before listeners run.
      DataPersister.instance.SaveToServer(true, false, false);

      //Let callbacks know we've leveled up
      if (_onVipLevelUp != null)
        _onVipLevelUp(levelDiff);
    }
  }


  // TUNING DATA
  /// <summary>
  /// Grants keys on level up if the server says the client is tuned to provide
  /// </summary>
  /// <param name="diff"></param>
  void GrantKeysOnLevelUp(int diff)
  {
    int bonusKeys = GetTotalKeysForLevelUp(diff);
    // Tracking is sent even when no keys are granted.
    if (diff > 0)
    {
      _brain._keyManager.AddKeys(bonusKeys, false);
    }

    TrackingEngine.UploadEvent(
      new TrackingEvent(TrackingEventCategory.vip, TrackingEventType.vip_level_up)
      {
        key_source = (ulong)bonusKeys,
        keys = (ulong)_brain._keyManager._keys,
        cnt = diff
      }, true
    );
  }

  /// <summary>
  /// Gets the total keys this user should receive for a vip level up
  /// </summary>
  /// <param name="levelDiff">The level diff</param>
  /// <returns>The bonus</returns>
  public int GetTotalKeysForLevelUp(int levelDiff)
  {
    if (levelDiff < 0)
      return 0;

    int currentLevel = GetCurrentLevel();
    int bonusKeys = 0;

    // Sums the keys of each level gained, from the current level down to previous+1. Example:
    // going from 1 to 3 adds the keys for levels 3 and 2. This relies on the points already being
    // updated when the event fires.
    for (int i = currentLevel; i > (currentLevel - levelDiff); i--)
    {
      bonusKeys += GetBonusKeysForVipLevel(i);
    }

    return bonusKeys;
  }


  //GETTING LEVEL INFO
  /// <summary>
  /// Gets the maximum VIP level in the game
  /// </summary>
  /// <returns>The max level</returns>
  public int GetMaxLevel()
  {
    return _vipLevels.Length - 1;
  }

  /// <summary>
  /// Safely get the name of [level]
  /// </summary>
  /// <param name="level">The level to get name of</param>
  /// <returns>The VIP level's name</returns>
  public string GetNameForVipLevel(int level)
  {
    // An out-of-range level logs an error and falls back to level 0's value. The same rule applies
    // in every per-level getter below.
    if (level < 0 || level >= _vipLevels.Length)
    {
      FC.Debug.LogError(level + " is not a valid VIP level!");
      return _vipLevels[0]._name;
    }

    return _vipLevels[level]._name;
  }

  /// <summary>
  /// Get the name of OUR current VIP level
  /// </summary>
  /// <returns>The VIP level's name</returns>
  public string GetCurrentVipLevelName()
  {
    return GetNameForVipLevel(GetCurrentLevel());
  }

  /// <summary>
  /// Gets the amount of points required to get to the next level
  /// </summary>
  /// <returns>The points</returns>
  public int GetPointsForNextLevel()
  {
    // At the max level this returns the last entry's requirement.
    return _vipLevels[GetCurrentLevel()]._pointsToNextLevel;
  }


  //Functions below here are all for VIP level perks

  /// <summary>
  /// Gets the coin multiplier due to vip -- multiply this with other multipliers
  /// </summary>
  /// <param name="level"></param>
  /// <returns></returns>
  public float GetCoinPackageMultiplierForVipLevel(int level)
  {
    if (level < 0 || level >= _vipLevels.Length)
    {
      FC.Debug.LogError(level + " is not a valid VIP level!");
      return _vipLevels[0]._coinPackageMultiplier;
    }

    return _vipLevels[level]._coinPackageMultiplier;
  }

  /// <summary>
  /// Get the coin multiplier for OUR current VIP level
  /// </summary>
  /// <returns>The multiplier</returns>
  public float GetCurrentCoinPackageMultiplier()
  {
    return GetCoinPackageMultiplierForVipLevel(GetCurrentLevel());
  }

  /// <summary>
  /// Gets the vip point multiplier due to vip -- multiply this with other multipliers
  /// </summary>
  /// <param name="level"></param>
  /// <returns></returns>
  public float GetVipPointMultiplierForVipLevel(int level)
  {
    if (level < 0 || level >= _vipLevels.Length)
    {
      FC.Debug.LogError(level + " is not a valid VIP level!");
      return _vipLevels[0]._vipPointMultiplier;
    }

    return _vipLevels[level]._vipPointMultiplier;
  }

  /// <summary>
  /// Get the vip point multiplier for OUR current VIP level
  /// </summary>
  /// <returns>The multiplier</returns>
  public float GetCurrentVipPointMultiplier()
  {
    return GetVipPointMultiplierForVipLevel(GetCurrentLevel());
  }

  /// <summary>
  /// Gets the XP multiplier due to vip -- multiply this with other multipliers
  /// </summary>
  /// <param name="level"></param>
  /// <returns></returns>
  public float GetXpMultiplierForVipLevel(int level)
  {
    if (level < 0 || level >= _vipLevels.Length)
    {
      FC.Debug.LogError(level + " is not a valid VIP level!");
      return _vipLevels[0]._xpMultiplier;
    }

    return _vipLevels[level]._xpMultiplier;
  }

  /// <summary>
  /// Gets the xp multiplier for OUR current VIP level
  /// </summary>
  /// <returns>The multiplier</returns>
  public float GetCurrentXpMultiplier()
  {
    return GetXpMultiplierForVipLevel(GetCurrentLevel());
  }

  /// <summary>
  /// Gets if VIP service is enabled for [level], in which case this user will have "special treatment"
  /// </summary>
  /// <param name="level"></param>
  /// <returns></returns>
  public bool GetVipServiceForVipLevel(int level)
  {
    if (level < 0 || level >= _vipLevels.Length)
    {
      FC.Debug.LogError(level + " is not a valid VIP level!");
      return _vipLevels[0]._vipService;
    }

    return _vipLevels[level]._vipService;
  }

  /// <summary>
  /// Returns if VIP service is active for the current player
  /// </summary>
  /// <returns>The VIP service status</returns>
  public bool GetCurrentVipService()
  {
    return GetVipServiceForVipLevel(GetCurrentLevel());
  }

  /// <summary>
  /// Returns the number of keys user gets on reaching [level]
  /// </summary>
  /// <returns>The VIP keys for level up</returns>
  public int GetBonusKeysForVipLevel(int level)
  {
    if (level < 0 || level >= _vipLevels.Length)
    {
      FC.Debug.LogError(level + " is not a valid VIP level!");
      return _vipLevels[0]._bonusKeys;
    }

    return _vipLevels[level]._bonusKeys;
  }


  /// <summary>
  /// Returns the amount of keys the current user gets on level up
  /// </summary>
  /// <returns>The key bonus</returns>
  public int GetCurrentBonusKeys()
  {
    return GetBonusKeysForVipLevel(GetCurrentLevel());
  }

  public float GetDailyGiftMultiplierForVipLevel(int level)
  {
    if (level < 0 || level >= _vipLevels.Length)
    {
      FC.Debug.LogError(level + " is not a valid VIP level!");
      return _vipLevels[0]._dailyGiftMultiplier;
    }

    return _vipLevels[level]._dailyGiftMultiplier;
  }
  public float GetCurrentDailyGiftMultiplier()
  {
    return GetDailyGiftMultiplierForVipLevel(GetCurrentLevel());
  }

  /// <summary>
  /// Resets the user's VIP data
  /// </summary>
  public void ResetData()
  {
    _totalVipPoints = 0;

    // Requires VipManagerView.instance to exist.
    VipManagerView.instance.UpdateVipStatusBadge();
  }

  /// <summary>
  /// Checks if we should show the VIP point sync pop up
  /// </summary>
  /// <returns>TRUE If we showed the pop up</returns>
  public bool ConditionallyShowVipSyncPopUp()
  {
    //If we have no points, or are already logged into FB
    if (_totalVipPoints == 0 || SocialNetworkFacebook._loggedIn)
      return false;

    PersistedDataLog log = DataPersister.instance._log;
    // Limited to once per local calendar day (device clock, not server time) and 3 times in total.
    // A log entry that was never set also counts as eligible.
    var useDate = log.lastVipSyncShown.ToLocalTime().Date.AddDays(1.0) <= System.DateTime.Now.Date;
    if (!useDate)
      useDate = !log.lastVipSyncShown.IsSet();
    if (useDate && log.numVipSyncShown < 3)
    {
      //Show the pop up, and update our flag for how many times we told you
      VipManagerView.instance.ShowFacebookSyncPopUp();
      log.lastVipSyncShown = System.DateTime.Now;
      log.numVipSyncShown++;

      return true;
    }

    return false;
  }

  /// <summary>
  /// Attempts to unconditionally shows the VIP sync popup
  /// </summary>
  /// <returns>TRUE If we showed the pop up</returns>
  public bool TryShowVipSyncPopUp()
  {
    //If we have no points, or are already logged into FB
    if (_totalVipPoints == 0 || SocialNetworkFacebook._loggedIn)
      return false;

    PersistedDataLog log = DataPersister.instance._log;

    //Show the pop up, and update our flag for how many times we told you
    VipManagerView.instance.ShowFacebookSyncPopUp();
    // Skips the day and count limits but still counts toward the total.
    log.numVipSyncShown++;
    return true;
  }

  /// <summary>
  /// Checks if we should show the VIP decay pop up
  /// </summary>
  /// <returns>TRUE If we showed the pop up</returns>
  public bool ConditionallyShowDecayWarning()
  {
    DateTime now = _now;
    DateTime lastPurchaseDate = _brain._pd.lastPurchaseDate.ToLocalTime();

    //If we're at level 0, or they've purchased this month, don't bother!
    if (GetCurrentLevel() == 0 || (lastPurchaseDate.Month == now.Month && lastPurchaseDate.Year == now.Year))
      return false;

    PersistedDataLog log = DataPersister.instance._log;

    //If there's less than a week left in the month
    if (GetTimeLeftInCurrentMonth().Days <= 7)
    {
      //And we havent shown it today
      if (log.lastVipDecayShown.ToLocalTime().Date.AddDays(1.0) <= System.DateTime.Now.Date || !log.lastVipDecayShown.IsSet())
      {
        //Show the pop up, and update our flag for when we last shown
        VipManagerView.instance.ShowDecayWarningPopup();
        return true;
      }
    }

    return false;
  }

  /// <summary>
  /// Gets the timespan until midnight for the last day of this month
  /// </summary>
  /// <returns></returns>
  public TimeSpan GetTimeLeftInCurrentMonth()
  {
    DateTime now = _now;
    // Example: on 15 December the next month is January of the following year.
    int nextMonth = now.Month + 1 > 12 ? 1 : now.Month + 1;
    DateTime nextMonthDate = new DateTime((nextMonth == 1 ? now.Year + 1 : now.Year), nextMonth, 1);
    TimeSpan timeTillNextMonth = nextMonthDate - now;

    return timeTillNextMonth;
  }

  /// <summary>
  /// Checks if we have to apply vip decay, and if so, apply it. This should be done at round start
  /// </summary>
  public bool CheckForAndApplyDecay(DateTime now)
  {
    // Level 0 never decays.
    if (GetCurrentLevel() == 0)
      return false;
    
    DateTime lastPurchaseDate = _brain._pd.lastPurchaseDate.ToLocalTime();
    DateTime lastDecayDate = _brain._pd.lastVipDecayAppliedDate.ToLocalTime();

    //If we already applied decay this month, don't bother!
    if (_brain._pd.lastVipDecayAppliedDate.IsSet() && lastDecayDate.Month == now.Month && lastDecayDate.Year == now.Year)
      return false;

    //If he didn't pay last month, and haven't paid this month
    if (lastPurchaseDate.Month != now.Date.AddMonths(-1).Month && lastPurchaseDate.Month != now.Date.Month)
    {
      //Take away 10% of the points needed for this level
      float toRemove = GetPointsForNextLevel() * .10f;
      RemovePoints(toRemove, now);

      //And update the last decay date log
      _brain._pd.lastVipDecayAppliedDate = now;

      TrackingEngine.UploadEvent(
        new TrackingEvent(TrackingEventCategory.vip, TrackingEventType.vip_decay)
        {
          vip_exp_sink = (ulong)toRemove
        }, true
      );
      return true;
    }

    return false;
  }

  /// <summary>
  /// VIP Specific tracking
  /// </summary>
  private void VipPointTracking(int points, TrackingEventSub2 source)
  {
    TrackingEngine.UploadEvent(
      new TrackingEvent(TrackingEventCategory.vip)
      {
        sub1 = TrackingEventSub1.vip_points,
        sub2 = source,
        val = points,
        val2 = _totalVipPoints
      }, true
    );
  }
}
