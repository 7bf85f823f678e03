using System;

public class PersistedDataChangeInfoAdminTool : PersistedDataChangeInfoBase
{
  /// <summary>
  /// Actions for the admin tool
  /// </summary>
  public enum Action
  {
    /// <summary>
    /// Goes through a themes list from a static txt file and update the to next theme 
    /// </summary>
    NextTheme,
    /// <summary>
    /// Updates the total loyalty points to the starting vip point of the next level
    /// </summary>
    IncreaseVipLevel,
    /// <summary>
    /// Updates the number of keys obtained for treasure hunt
    /// </summary>
    AddKeys,
    /// <summary>
    /// Resets the key count for treasure hunt. This will only reset 
    /// keys obtained in specified collection id
    /// </summary>
    ResetKeys
  }

  public Action _action;
  public DateTime _actionTime;
  public int _keysAmount;

  public int _maxCollectionWindowId;

  public PersistedDataChangeInfoAdminTool() : base()
  {
    // Admin changes run synchronously. Among these change types, only gift, purchase and mini-game
    // changes are asynchronous.
    _isAsync = false;
  }
}
