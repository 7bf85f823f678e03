/*
 * Tracks the player's unlock keys, stored in the Brain's persisted data, and spends them to unlock
 * slot machine themes. Every change goes through OnKeyAmountChange, which raises OnDataChange with
 * a flag saying whether views should refresh. PayAndUnlockTheme deducts NextMachineUnlockKeyCost,
 * calls UnlockTheme, and refunds the keys if the theme was already unlocked. Unlocking adds the
 * theme to the persisted list, saves, and refreshes the lobby.
 */
using System;
using UnityEngine;
using ZENLANIX;

public class KeyManager : FCMonoBehaviour
{
    public Action OnStart;
    public static Action<int> OnMachineUnlock;

    public Action<bool> OnDataChange;

    Brain _brain;

    public int _keys {
        get
        {
            // Reads the persisted count rounded to the nearest whole number.
            return Mathf.RoundToInt(_brain._pd.keyCount);
        }
        private set
        {
            _brain._pd.keyCount = value;
        }
    }

    void Awake() {
        _brain = Brain.instance;
        _brain._keyManager = this;
    }

    void Start() {
        DataPersister.instance.AddOnDataLoadedCallback (delegate(PersistedData data) {
            // The loaded count is truncated toward zero before it is stored.
            _keys = (int)(float)data.keyCount;
            OnKeyAmountChange(true);
        });
    }

    public void DelayedStart()
    {
        if (OnStart != null)
        {
            OnStart();
        }
    }

    public void ResetKeys()
    {
        _keys = _brain._gameConsts.START_KEYS;
    }

    public void AddKeys(int amount, bool updateView = true) {
        // Negative amounts count as zero, so this never removes keys.
        amount = Mathf.Max(0, amount);
        FC.Debug.LogFormat("KeyManager.AddKeys: {0} + {1}", _keys, amount);
        _keys += amount;
        OnKeyAmountChange(updateView);
    }

    public bool SubtractKeys(int amount, bool updateView = true)
    {
        // Fails without changing the count when the balance is short.
        if (_keys < amount)
        {
            return false;
        }
        _keys -= amount;
        OnKeyAmountChange(updateView);
        return true;
    }

    public void SetKeys(int amount, bool updateView = true) {
        _keys = amount;
        OnKeyAmountChange(updateView);
    }

    void OnKeyAmountChange(bool updateView) {
        if(OnDataChange != null)
        {
            OnDataChange(updateView);
        }
    }

    public bool PayAndUnlockTheme(string themeId, Action onThemeUnlock = null)
    {
        int keyCost = NextMachineUnlockKeyCost(themeId);
        if(!SubtractKeys(keyCost))
        {
            return false;
        }
        bool unlockWorked = UnlockTheme(themeId, onThemeUnlock);
        if(!unlockWorked)
        {
            // Refund when the theme was already unlocked; this raises a second change
            // notification.
            AddKeys(keyCost);
        }
        return unlockWorked;
    }

    public bool UnlockTheme(string themeId, Action onThemeUnlock = null)
    {
        PersistedData data = _brain._pd;
        string theme = themeId;
        

		if (data.unlockedMachines.Contains(theme)){
            return false;
        }
        
        if(OnMachineUnlock != null)
        {
            // Listeners receive the unlocked count from before this theme is added.
            OnMachineUnlock(data.unlockedMachines.Count);	
        }

        data.unlockedMachines.Add (theme);
        if (onThemeUnlock != null)
        {
            onThemeUnlock();
        }

        OnThemeUnlocked ();
        return true;
    }

    public bool UnlockThemesOnLevelUp(){
        bool hasUnlocked = false;
        foreach(SlotMachineLobbyConfig config in GameSettings.instance._themes){
            GameSettings.ThemeSpecificSettings themeSetting = GameSettings.instance.GetThemeSettings(config._id);
            if(themeSetting != null && themeSetting.RequiresLevel() && !themeSetting.RequiresKeys() && _brain._xp._expLevel >= themeSetting._unlockLevel){
                // Only themes that need a level and no keys qualify; |= makes the result true if
                // any one was newly unlocked.
                hasUnlocked |= UnlockTheme(config._id);
            }
        }
        return hasUnlocked;
    }

    void OnThemeUnlocked() {
        DataPersister.instance.SaveData (true, false);
		if (UILobby.instance != null) {
			UILobby.instance.ResetLockedStatus();
		}
    }

    public int NextMachineUnlockKeyCost(string themeId) {
        int costFromPromo = PromoAction.GetPassiveUnlockCost(themeId);
        // -1 means no promo price, so int.MaxValue keeps it out of the Min below.
        if(costFromPromo == -1)
        {
            costFromPromo = int.MaxValue;
        }
        GameSettings.ThemeSpecificSettings themeSetting = GameSettings.instance.GetThemeSettings(themeId);
        if(themeSetting != null)
        {
            if (themeSetting.RequiresKeys())
            {
                return Mathf.Min(costFromPromo, themeSetting._unlockKeys);
            }    
            // Themes with settings that don't require keys cost nothing.
            return 0;
        }

        int newKeyCount = 0;
        PersistedData data = _brain._pd;
        int initialUnlockedMachineCount = _brain._gameConsts.INITIAL_THEMES.Count;
        // Without settings, the price rises with unlocks beyond the initial set: with three
        // initial themes and four unlocked the difference is 1, so 3 keys, and a promo price of 1
        // would lower it to 1.
        switch(data.unlockedMachines.Count - initialUnlockedMachineCount) {
            case 0:
                newKeyCount = 2;
                break;
            case 1:
                newKeyCount = 3;
                break;
            default:
                newKeyCount = 5;
                break;
        }

        return Mathf.Min(newKeyCount, costFromPromo);
    }
}
