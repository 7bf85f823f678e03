/*
 * Holds the free-spins start for _delay seconds and sets the machine's _freeSpinsDelay to
 * _extraDelay, which is cleared to zero whenever the reels stop. _showPaylinesBeforeBlocking picks
 * the blocking hook: either after payline results are shown or at free-spins start. OnDestroy
 * reads the same flag to unsubscribe.
 */
using UnityEngine;
using System.Collections;

public class CustomFreeSpinsStartDelay : MonoBehaviour
{
    public float _delay = 1f;
    public float _extraDelay;
    public bool _showPaylinesBeforeBlocking = false;

    private SlotMachine _slotMachine;
    private SlotMachineModel _model;

	void Awake()
	{
        _slotMachine = SlotMachine.instance;
        _model = _slotMachine._model;

        if (_showPaylinesBeforeBlocking)
            _slotMachine.OnAfterShowPaylineResultsBlocking += OnAfterShowPaylineResultsBlocking;
        else
            _slotMachine.OnStartFreeSpinsBlocking += OnStartFreeSpinsBlocking;
        _slotMachine.OnReelsStopped += OnReelsStopped;
	}

	void OnDestroy()
	{
        if (_showPaylinesBeforeBlocking)
            _slotMachine.OnAfterShowPaylineResultsBlocking -= OnAfterShowPaylineResultsBlocking;
        else
            _slotMachine.OnStartFreeSpinsBlocking -= OnStartFreeSpinsBlocking;
        _slotMachine.OnReelsStopped -= OnReelsStopped;
	}

    IEnumerator OnAfterShowPaylineResultsBlocking()
    {
        // Passes only on the first spin of a fresh round: free spinning, no spins remained before,
        // and some remain now.
        if (_model._isFreeSpinning &&
            _slotMachine._prevNumFreeSpins == 0 &&
            _model._numFreeSpins > 0)
        {
            _slotMachine._freeSpinsDelay = _extraDelay;
            yield return new WaitForSeconds(_delay);
        }
    }

    IEnumerator OnStartFreeSpinsBlocking(int numFreeSpins)
    {
        _slotMachine._freeSpinsDelay = _extraDelay;
        yield return new WaitForSeconds(_delay);
    }

    void OnReelsStopped()
    {
        // Resets the extra delay each time the reels stop.
        _slotMachine._freeSpinsDelay = 0f;
    }
}
