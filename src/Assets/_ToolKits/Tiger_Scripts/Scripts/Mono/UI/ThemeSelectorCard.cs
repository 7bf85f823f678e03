using UnityEngine;
using System;

// A theme's lobby card (prefab "lobbycard-<themeId>"): its art root, border, mask and progressive jackpot counter.
public class ThemeSelectorCard : MonoBehaviour
{
	public Transform _animationRoot;
	public Transform _border;
	public FCSymbolMask _mask;
	public JackpotCounter _jackpotCounter;

	// Shows the theme's progressive jackpot (a running tournament, or the last awarded amount by key); hides it when there is none,
	// unless showCounterOverride keeps it while the tournaments are still loading.
	public void SetProgressive(Tournament tournament, bool showCounterOverride, Action<JackpotCounter> onSet, string key = null, double amount = -1)
	{
		if (_jackpotCounter == null)
		{
			return;
		}
		string counterKey = tournament != null ? tournament.key : key;
		if (string.IsNullOrEmpty(counterKey) || JackpotCounterManager.instance == null)
		{
			if (!showCounterOverride)
			{
				_jackpotCounter.gameObject.SetActive(false);
			}
			return;
		}
		_jackpotCounter.gameObject.SetActive(true);
		JackpotCounterManager.instance.SetCounter(counterKey, _jackpotCounter, tournament != null ? -1 : amount);
		if (onSet != null)
		{
			onSet(_jackpotCounter);
		}
	}
}
