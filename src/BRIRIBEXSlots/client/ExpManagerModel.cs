using System;
using System.Collections.Generic;
using UnityEngine;

// XP rules: the level table comes from tuning (TuningData.xpLevels), the player's level and XP from the save.
// _expLevel is 1-based (as PersistedData.xpLevel); _expAmount is the XP inside the current level;
// _expLevels[level] is the XP needed to go from that level to the next ([0] unused).
public class ExpManagerModel
{
	private const string DEFAULT_XP_LEVELS = "1000,2000,3500,5500,8000,11000,15000,20000,26000,33000,41000,50000,60000,72000,85000,100000";

	public ExpManager _view;
	public int _expLevel = 1;
	public double _expAmount;
	public double _nextExpAmount;
	public List<double> _expLevels = new List<double>();
	public event Action<int> _onLevelIncreased;

	private bool _persistedDataLoaded;
	private int _levelCap;

	public ExpManagerModel(ExpManager view)
	{
		_view = view;
		SetLevels(DEFAULT_XP_LEVELS);
	}

	public void LoadTuningData(TuningData tuning)
	{
		if (tuning == null)
		{
			return;
		}
		if (!string.IsNullOrEmpty(tuning.xpLevels))
		{
			SetLevels(tuning.xpLevels);
		}
		_levelCap = tuning.levelCap;
		UpdateNextExpAmount();
	}

	private void SetLevels(string levels)
	{
		List<double> parsed = new List<double>();
		parsed.Add(0);
		foreach (string s in levels.Split(new char[] { ',', ' ', '\n', '\r', '\t', ';' }, StringSplitOptions.RemoveEmptyEntries))
		{
			double amount;
			if (double.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out amount) && amount > 0)
			{
				parsed.Add(amount);
			}
		}
		if (parsed.Count < 2)
		{
			FC.Debug.LogError("ExpManagerModel: no xp levels in tuning: " + levels);
			return;
		}
		_expLevels = parsed;
	}

	public void RestoreFromDataPersister(PersistedData data)
	{
		_expLevel = Mathf.Max(1, (int)data.xpLevel);
		_expAmount = Math.Max(0, (double)data.xpAmount);
		UpdateNextExpAmount();
		_persistedDataLoaded = true;
	}

	public bool PersistedDataLoaded()
	{
		return _persistedDataLoaded;
	}

	private void UpdateNextExpAmount()
	{
		_nextExpAmount = _expLevels[Mathf.Clamp(_expLevel, 1, _expLevels.Count - 1)];
	}

	private int MaxLevel(bool useLevelCap)
	{
		int max = _expLevels.Count - 1;
		if (useLevelCap && _levelCap > 0)
		{
			max = Mathf.Min(max, _levelCap);
		}
		return max;
	}

	// useLevelCap: also count the level cap the tuning may set
	public bool AtMaxLevel(bool useLevelCap)
	{
		return _expLevel >= MaxLevel(useLevelCap);
	}

	public void AddExperienceRaw(double xp, bool updateView = false)
	{
		if (xp <= 0)
		{
			return;
		}
		_expAmount += xp;
		Save();
		if (updateView && _view != null)
		{
			_view.AddExperienceToView(xp);
		}
	}

	public bool WillLevelUp()
	{
		return _expAmount >= _nextExpAmount && !AtMaxLevel(true);
	}

	// Starts the level-up (prizes, then IncrementLevel) once the view is free; true when started or nothing is to do.
	public bool CheckForLevelUp()
	{
		if (!WillLevelUp())
		{
			return true;
		}
		if (_view == null)
		{
			Brain.instance._levelUpModel.GeneratePrizes();
			Brain.instance._levelUpModel.GivePrizes();
			IncrementLevel();
			return true;
		}
		if (_view.IsLevelingUp())
		{
			return false;
		}
		_view.ActivateJackpot();
		return true;
	}

	public void IncrementLevel()
	{
		if (!WillLevelUp())
		{
			return;
		}
		_expAmount -= _nextExpAmount;
		_expLevel++;
		UpdateNextExpAmount();
		Save();
		FC.Debug.Log("ExpManagerModel: level up to " + _expLevel + ", xp " + _expAmount + "/" + _nextExpAmount);
		if (_onLevelIncreased != null)
		{
			_onLevelIncreased(_expLevel);
		}
		if (_view != null)
		{
			_view.IncrementLevel();
		}
	}

	private void Save()
	{
		PersistedData pd = Brain.instance != null ? Brain.instance._pd : null;
		if (pd == null)
		{
			return;
		}
		pd.xpLevel = _expLevel;
		pd.xpAmount = _expAmount;
	}
}
