/*
 * Shows a custom animation over the reels for the length of free spins and answers false to the
 * machine's default free-spins effect query. A new instance is created from the prefab when free
 * spins start, placed at the reels and parented here. It is destroyed before the free-spins
 * summary.
 */
using UnityEngine;

public class CustomFreeSpinsAnimation : MonoBehaviour
{
    public Transform _animationPrefab;

    private Transform _animation;
    private SlotMachine _slotMachine;

    void Awake()
	{
        _slotMachine = SlotMachine.instance;
        _slotMachine.OnStartFreeSpins += OnStartFreeSpins;
        _slotMachine.OnBeforeFreeSpinsSummary += OnBeforeFreeSpinsSummary;
        _slotMachine.ShouldUseDefaultFreeSpinsEffect += ShouldUseDefaultFreeSpinsEffect;
	}

    void OnDestroy()
    {
        _slotMachine.OnStartFreeSpins -= OnStartFreeSpins;
        _slotMachine.OnBeforeFreeSpinsSummary -= OnBeforeFreeSpinsSummary;
        _slotMachine.ShouldUseDefaultFreeSpinsEffect -= ShouldUseDefaultFreeSpinsEffect;
    }

    void OnStartFreeSpins(int numSpins)
    {
        // Removes any instance left from an earlier round, so at most one exists.
        DestroyAnimation();

        if (_animationPrefab != null)
        {
            _animation = (Transform)GameObject.Instantiate(_animationPrefab);
            _animation.parent = transform;
            _animation.position = _slotMachine._uiManagerSlotMachine._reels.position;
        }
    }

    void OnBeforeFreeSpinsSummary(double freeSpinPayout)
    {
        DestroyAnimation();
    }

    bool ShouldUseDefaultFreeSpinsEffect()
    {
        // Answering false asks the machine to skip its default effect.
        return false;
    }

    void DestroyAnimation()
    {
        if (_animation != null)
        {
            Destroy(_animation.gameObject);
            _animation = null;
        }
    }
}
