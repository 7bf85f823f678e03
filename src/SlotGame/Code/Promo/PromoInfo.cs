/*
 * Data for one promo: flat reward fields, an optional list of combos for multi-sku sales, schedule
 * dates, and trigger, retrigger and display lengths in minutes. The time helpers add minutes to a
 * trigger time and cap the result at the end date. IsCurrentlyActivePromo and
 * IsCurrentlyValidPromo decide whether the promo may show now. When no combos were given,
 * IsCurrentlyValidPromo also builds a single combo from the flat fields.
 */
using System;
using UnityEngine;

public class PromoInfo
{
	public class ComboInfo
	{
		public double _coinAmount;
		public double _expAmount;
		public int _keyAmount;
		public int _vipPoints;
		public string _sku;
		public string _strikeThrough;
		public int _bonusPercent;
		public string _actions;
	}

    public double	_coinAmount;
    public double	_expAmount;
    public int		_keyAmount;
    public int		_vipPoints;
    public string	_sku;
	public string _coinStoreName;

	public string _id;
	public string _segmentName;
    public string _url;
    public double _triggerTime;
    public double _retriggerTime;
    public int _showTime;
    public int _priority;
    public int _priority2;
    public string _vipLevel;
    public DateTime _startDateUTC;
    public DateTime _endDateUTC;
    public IAPPackageData[] _iapPackageData;
	public double _promoTime;

	//used for large sales
	public ComboInfo[] _comboInfo;
	public int _purchasingCombo;

	public string GetSku(int comboId = 0)
	{
		// Concatenating with string.Empty turns a null sku into an empty string.
		return string.Empty + _comboInfo[comboId]._sku;
	}

	public ComboInfo GetCombo(int comboId)
	{	
		// Only the upper bound is checked; a negative id still throws.
		if (comboId >= _comboInfo.Length)
		{
			FC.Debug.LogError("PromoInfo: Invalid Combo Id: " + comboId);
			return null;
		}

		return _comboInfo[comboId];
	}

	public ComboInfo GetPurchasingCombo()
	{	
		return GetCombo(_purchasingCombo);
	}

    public int NumCombos { get { return _comboInfo.Length; } }

	public DateTime GetPromoInstanceDisplayEndTime(DateTime lastTriggerTime)
	{
		return GetTimeCappedByEnd(lastTriggerTime, _promoTime);
	}

	public DateTime GetPromoInstanceTriggerEndTime(DateTime lastTriggerTime)
	{
        return GetTimeCappedByEnd(lastTriggerTime, _triggerTime);
	}

	private DateTime GetTimeCappedByEnd(DateTime lastTriggerTime, double minutes)
	{
        // While the end date is still ahead, don't run past it
        if (_endDateUTC > DateTime.UtcNow && lastTriggerTime.AddMinutes(minutes) > _endDateUTC)
        {
            // Trigger 10:00, 120 minutes and end 11:00 give 11:00 while the end is ahead; once it
            // has passed, the result is the uncapped 12:00.
            return _endDateUTC;
        }

        return lastTriggerTime.AddMinutes(minutes);
	}

	public bool TimeForRetrigger(DateTime lastTriggerTime)
	{
        return lastTriggerTime.AddMinutes(_retriggerTime) < DateTime.UtcNow;
	}

    public bool IsSalePromo()
    {
		// Requires _comboInfo, which IsCurrentlyValidPromo creates when it is null.
		return _comboInfo[0]._sku.IsNotEmpty();
    }    

    public bool IsCoinStorePromo()
    {
        return _iapPackageData != null && _iapPackageData.Length > 0;
    }

    public string GetUniqueId()
    {
        // Segment "A" and id "7" give "A-7".
        return _segmentName + "-" + _id;
    }

    public bool IsCurrentlyActivePromo()
    {
        PersistedDataLog log = PersistedDataLog.GetLog();

        //Checks if we've seen this promo and if the end time for the promo has passed this.
        if(log.seenPromoLog.ContainsKey(_id) && GetPromoInstanceDisplayEndTime(log.seenPromoLog[_id]) < DateTime.UtcNow)
        {
            return false;
        }

        return IsCurrentlyValidPromo();
    }

	public bool IsCurrentlyValidPromo()
    {
        bool result = true;

        // Check debug promo id first
        if (PromoManager.instance.IsForcedPromo(this))
        {
            return true;
        }

		if(_startDateUTC > DateTime.UtcNow)
		{
			result = false;
		}

		// An end date within a month of MinValue counts as unset, so only real dates expire the
		// promo.
		if(_endDateUTC > DateTime.MinValue.AddMonths(1) && _endDateUTC < DateTime.UtcNow)
		{
			result = false;
		}

		// VIP level is compared case-insensitively, and empty or "All" matches every level.
		if(!string.IsNullOrEmpty(_vipLevel) && _vipLevel != "All" && _vipLevel.ToLower() != Brain.instance._vipManagerModel.GetCurrentVipLevelName().ToLower())
		{
			result = false;
		}

		if(_comboInfo == null)
		{
			// Builds one combo from the flat fields so the sku loop and combo lookups also work
			// for single-offer promos.
			_comboInfo = new ComboInfo[1];
			_comboInfo[0] = new ComboInfo{ _sku = _sku, _coinAmount = _coinAmount, _expAmount = _expAmount, _keyAmount = _keyAmount, _vipPoints = _vipPoints };
		}

        for (int i = 0; i < _comboInfo.Length; i++)
        {
            if (_comboInfo[i]._sku.IsNotEmpty() && !IAPManager.instance.IsValidSku(GetSku(i)))
            {
                FC.Debug.LogError("PROMO WITH INVALID SKU THROWN OUT! " + _id + " Sku: " + _comboInfo[i]._sku);
                // Keeps looping after a failure so every invalid sku is logged.
                result = false;
            }
        }

        return result;
    }

    public override string ToString()
    {
        return string.Format("{0} {1}", _id, _coinStoreName);
    }
}
