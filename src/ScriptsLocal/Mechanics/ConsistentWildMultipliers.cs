/*
 * Hooks the spin model just before the best payline results are chosen. It first applies the
 * WildsMultiplier mechanic with the current free-spin count. During free spins, and only if
 * _extraFreeSpinsMultiplier is positive, it then scales the scatter results and each non-null
 * payline list.
 */
using UnityEngine;
using System.Collections.Generic;


public class ConsistentWildMultipliers : CustomMechanics
{
	public float _extraFreeSpinsMultiplier;

	WildsMultiplier _wildsMulitiplier;

	/// <summary>
	/// A missing WildsMultiplier is only logged; the extra free-spin scaling still runs without it.
	/// </summary>
	protected override void Init()
	{
		_wildsMulitiplier = _model.GetCustomMechanics<WildsMultiplier>();

		if (null == _wildsMulitiplier)
		{
			FC.Debug.LogError("No WildsMultiplier found.");
		}

		_model.OnBeforeDetermineBestResultOnPayline += OnBeforeDetermineBestResultOnPayline;
	}

	/// <summary>
	/// Unsubscribes the handler added in Init.
	/// </summary>
	public override void Unload()
	{
		_model.OnBeforeDetermineBestResultOnPayline -= OnBeforeDetermineBestResultOnPayline;
	}

	void OnBeforeDetermineBestResultOnPayline (SlotMachineSpinResolverModel.RawSpinResults rawSpinResults)
	{
		if (null != _wildsMulitiplier)
		{
			_wildsMulitiplier.ApplyMultiplier(rawSpinResults, _model._numFreeSpins);	
		}

		// The extra multiplier applies to scatter results as well as paylines.
		if (_model._isFreeSpinning && _extraFreeSpinsMultiplier > 0.0f)
		{
			ApplyExtra(rawSpinResults._scatter);

			for (int i = 0, isize = rawSpinResults._paylines.Count; i < isize; ++i)
			{
				List<PaylineResult> l = rawSpinResults._paylines[i];

				if (null != l)
				{
					List<PaylineResult> payline = l;

					ApplyExtra(payline);
				}
			}
		}
	}

	/// <summary>
	/// Scales each result's payout by the float multiplier, and its integer multiplier field by the
	/// value cast to int.
	/// </summary>
	void ApplyExtra(List<PaylineResult> res)
	{
		for(int i = 0; i < res.Count; ++i)
		{
			PaylineResult paylineResult = res[i];
			paylineResult._payOut *= _extraFreeSpinsMultiplier;
			paylineResult._multiplier *= (int)_extraFreeSpinsMultiplier;
		}
	}
}
