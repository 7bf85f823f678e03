/*
 * During free spins, hands each spin's raw payline results to the WildsMultiplier mechanic before
 * the best result per payline is chosen, passing the model's current _numFreeSpins. Outside free
 * spins, or when no WildsMultiplier is configured, the results are left unchanged.
 */
using UnityEngine;

public class FreeSpinsMultipliers : CustomMechanics 
{
    private WildsMultiplier _wildsMulitiplier;

    protected override void Init()
    {
    	_wildsMulitiplier = _model.GetCustomMechanics<WildsMultiplier>();
    	if (_wildsMulitiplier == null)
    	{
    		FC.Debug.LogError("No WildsMultiplier found.");
    	}


        _model.OnBeforeDetermineBestResultOnPayline += OnBeforeDetermineBestResultOnPayline;
    }

    public override void Unload()
    {
        _model.OnBeforeDetermineBestResultOnPayline -= OnBeforeDetermineBestResultOnPayline;
    }

    private void OnBeforeDetermineBestResultOnPayline(SlotMachineSpinResolverModel.RawSpinResults rawSpinResults)
    {
    	if (_model._isFreeSpinning)
		{
			if (_wildsMulitiplier != null)
			{
				_wildsMulitiplier.ApplyMultiplier(rawSpinResults, _model._numFreeSpins);
			}
		}
    }

}
