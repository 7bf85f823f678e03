/*
 * Lets the player pick one of five free-spin options, each tied to a fixed number of free spins,
 * and applies that choice during free spins. The chosen option sets the free-spin count when it is
 * picked. It is passed to WildsMultiplier before paylines are resolved, and replaces the award
 * count whenever free spins are retriggered.
 */
using UnityEngine;
using System.Collections.Generic;

public class FreeSpinsWithMultipliers : CustomMechanics 
{
	/// <summary>
	/// Options run from most spins to fewest: 25, 20, 15, 13 and 10; END, or any other value, maps
	/// to 0.
	/// </summary>
	public enum Multipliers
	{
		x2x3x5 =0,
		x3x5x8,
		x5x8x10,
		x8x10x15,
		x10x15x30,
		END
	}

	public Multipliers _startingOption { get; private set; }
    private WildsMultiplier _wildsMulitiplier;

    protected override void Init()
    {
    	_wildsMulitiplier = _model.GetCustomMechanics<WildsMultiplier>();
    	if (_wildsMulitiplier == null)
    	{
    		FC.Debug.LogError("No WildsMultiplier found.");
    	}

        _model.OnPostProcessSpinResults += OnPostProcessSpinResults;
        _model.OnBeforeDetermineBestResultOnPayline += OnBeforeDetermineBestResultOnPayline;
    }

    public override void Unload()
    {
        _model.OnPostProcessSpinResults -= OnPostProcessSpinResults;
        _model.OnBeforeDetermineBestResultOnPayline -= OnBeforeDetermineBestResultOnPayline;
    }

    public void SetStartingOption(Multipliers m)
    {
    	_startingOption = m;
    	int freeSpins = FreeSpinsFromMulitplier(m);
    	_model.SetFreeSpins(freeSpins);
        SlotMachine.instance._uiManagerSlotMachine.SetSpinButtonText(freeSpins);
        // Only a starting choice resets persisted multipliers; SetContinuousOption just records
        // the option.
        PersistedDataChangeInfoCustomFreeSpinsMultiplier.ResetMultipliers(_brain);
    }

    public void SetContinuousOption(Multipliers m)
    {
    	_startingOption = m;
    }

	private int FreeSpinsFromMulitplier(Multipliers m)
	{
		int freeSpins = 0;
    	switch (m)
    	{
    		case Multipliers.x2x3x5:
    			freeSpins = 25;
    			break;
    		case Multipliers.x3x5x8:
    			freeSpins = 20;
    			break;
    		case Multipliers.x5x8x10:
    			freeSpins = 15;
    			break;
    		case Multipliers.x8x10x15:
    			freeSpins = 13;
    			break;
    		case Multipliers.x10x15x30:
    			freeSpins = 10;
    			break;
			default:
			    freeSpins = 0;
			    break;
    	}

    	return freeSpins;
	}

    private void OnBeforeDetermineBestResultOnPayline(SlotMachineSpinResolverModel.RawSpinResults rawSpinResults)
    {
		if (_wildsMulitiplier == null)
		{
			return;
		}

    	if (_model._isFreeSpinning)
		{
			// Passes the option's free-spin count, for example 15 for x5x8x10, as the second
			// argument rather than the multiplier values.
			_wildsMulitiplier.ApplyMultiplier(rawSpinResults, FreeSpinsFromMulitplier(_startingOption));
		}
    }

    private void OnPostProcessSpinResults(List<PaylineResult> results, SpinResultSummary summary)
    {
    	if (summary._freeSpins != 0 && _model._isFreeSpinning)
    	{
    		// Example: a retrigger while playing x3x5x8 awards 20 spins, whatever count the spin
    		// resolver computed.
    		summary._freeSpins = FreeSpinsFromMulitplier(_startingOption);
    		if (!_model.SimulatorRunning()) FC.Debug.LogFormat("FreeSpnsWithMultipliers: retrigger : {0:N0} with {1}", summary._freeSpins, _startingOption);
    	}
    }
}
