/*
 * A promo action parsed from a dash-separated string: a timed buff, a cheaper theme unlock,
 * entering a machine, or opening an app page. TriggerAction either acts at once or, for Buff and
 * NewUnlockCost, stamps an end time and stores the action in persisted data as a passive.
 * CheckPassives prunes expired passives and feeds the rest to a callback. GetPassiveBuffMod and
 * GetPassiveUnlockCost use it to sum buff modifiers and to find the lowest unlock cost.
 */
using System.Collections.Generic;
using System.Linq;
using System;

public class PromoAction
{

    public enum GiftType
    {
        None = 0,
        Coins,
        Exp,
        Keys,
        Gems
    }

    public enum ActionType
    {
        None = 0,
        Buff,
        TryEnterMachine,
        NewUnlockCost,
        WheelSpin,
		OpenAppPage
    }

    public int _type;
    public int _gift;
    public double _amount;
    public double _minutes;
    public double _buffModifier;
    public List<string> _themeIds;
    public DateTime _endTime;

    public PromoAction()
    {

    }

    public PromoAction(string action)
    {
        // A null or empty string leaves every field at its default.
        if (string.IsNullOrEmpty(action))
        {
            return;
        }
        _gift = (int)GiftType.None;

        int dataIndex = 0;
        // Tokens by action: "Buff-<gift>-50-60-all" gives modifier 50, 60 minutes and themes
        // ["all"], and "NewUnlockCost-20-30-x" gives amount 20, 30 minutes and theme x. Missing
        // tokens throw IndexOutOfRangeException and bad numbers throw from double.Parse.
        string[] tokenizedAction = action.Split(new char[] { '-' });

        ActionType actionType = ActionType.None;
        // A first token that does not parse returns before _type is set, leaving it 0, which is
        // None.
        if (!HelperMethods.TryParseEnum(tokenizedAction[dataIndex++], out actionType, false))
        {
            return;
        }

        _type = (int)actionType;
        switch (actionType)
        {
            case ActionType.None:
                break;

            case ActionType.Buff:
                _gift = (int)HelperMethods.ParseEnum<GiftType>(tokenizedAction[dataIndex++], false);
                _buffModifier = double.Parse(tokenizedAction[dataIndex++]);
                _minutes = double.Parse(tokenizedAction[dataIndex++]);
                ParseThemes(dataIndex, tokenizedAction);
                break;

            case ActionType.TryEnterMachine:
                ParseThemes(dataIndex, tokenizedAction);
                break;

            case ActionType.NewUnlockCost:
                _amount = double.Parse(tokenizedAction[dataIndex++]);
                _minutes = double.Parse(tokenizedAction[dataIndex++]);
                ParseThemes(dataIndex, tokenizedAction);
                break;

            case ActionType.WheelSpin:
                break;
        }
    }

    public string ToStringSpecial()
    {
        return string.Format("ActionType({0}), GiftType({1}), Amount({2}), Duration({3}), BuffMod({4}%), ThemeIds({5}), EndTime({6})",
                (ActionType)_type, (GiftType)_gift, _amount, _minutes, _buffModifier, _themeIds != null ? string.Join(",", _themeIds.ToArray()) : string.Empty, _endTime);
    }

    private void ParseThemes(int startIndex, string[] data)
    {
        // Every token from startIndex on is a theme id, so an action with no trailing tokens gets
        // an empty list.
        List<string> themeIds = new List<string>();
        for (int i = startIndex; i < data.Length; ++i)
        {
            themeIds.Add(data[i]);
        }
        _themeIds = themeIds;
    }

    public bool ContainsTheme(string themeId)
    {
        if (_themeIds == null || _themeIds.Count == 0)
        {
            return false;
        }
        // "all" and "All" match any theme; an empty or null list matches nothing.
        return (_themeIds.Contains("all") || _themeIds.Contains("All") || _themeIds.Contains(themeId));
    }

    public void TriggerAction()
    {
        switch ((ActionType)_type)
        {
            case ActionType.Buff:
            case ActionType.NewUnlockCost:
                // Uses server time, the same clock CheckPassives compares the end time against.
                _endTime = ServerTimeManager.instance.GetServerTimeUtcNow(false).AddMinutes(_minutes);
                DataPersister.instance._data.AddPassivePromoAction(this);
                DataPersister.instance.SaveData();
                break;

            case ActionType.TryEnterMachine:
                // Uses the first listed theme, so the action needs at least one.
                UILobby.instance.SelectTheme(_themeIds[0], true, 1.0f, true);
                break;

            case ActionType.WheelSpin:
                UnityEngine.Debug.LogError("PromoAction: WheelSpin not supported yet");
                break;

			case ActionType.OpenAppPage:
				UnityEngine.Application.OpenURL("market://details?id=" + "com.example.slots");
                break;
        }
    }

    public double GetBuffMod(GiftType buffType)
    {
        if (_type == (int)ActionType.Buff && _gift == (int)buffType && ContainsTheme(SlotMachine.instance._themeConfig._id))
        {
            // The modifier is a percentage, so 50 gives 0.5, and it applies only to the current
            // slot machine's theme.
            return _buffModifier / 100.0;
        }

        return 0.0;
    }

    public static void CheckPassives(Action<PromoAction> cb)
    {
        PersistedData data = DataPersister.instance._data;
        if (data.passivePromoActions == null)
        {
            return;
        }

        DateTime now = ServerTimeManager.instance.GetServerTimeUtcNow(false);
        // Works on a copy, and i-- after RemoveAt keeps the index on the element that shifted
        // down.
        List<PromoAction> newPromos = data.passivePromoActions.ToList();
        for (int i = 0; i < newPromos.Count; ++i)
        {
            if (now > newPromos[i]._endTime)
            {
                newPromos.RemoveAt(i--);
                continue;
            }
            else if (cb != null)
            {
                cb(newPromos[i]);
            }
        }
        data.passivePromoActions = newPromos.ToArray();
    }

    public static double GetPassiveBuffMod(GiftType buffType)
    {
        // Buffs add onto 1.0, so two coin buffs of 50 and 25 give 1.75.
        double mod = 1.0;

        CheckPassives((PromoAction action) =>
        {
            mod += action.GetBuffMod(buffType);
        });

        return mod;
    }

    public static int GetPassiveUnlockCost(string themeId)
    {
        // -1 means no override; it is returned before tuning data downloads or when no matching
        // passive exists.
        int keyCost = -1;

        if (!TuningDataManager.instance._tuningDataDownloaded)
        {
            return keyCost;
        }

        CheckPassives((PromoAction action) =>
        {
            if (action._type == (int)ActionType.NewUnlockCost && action.ContainsTheme(themeId))
            {
                // Keeps the lowest amount, truncated to int, so costs of 30 and 20 give 20.
                if (keyCost == -1 || action._amount < keyCost)
                {
                    keyCost = (int)action._amount;
                }
            }
        });

        return keyCost;
    }

}
