/*
 * Plays a one-off animation over the reels when free spins start and reports this through
 * _triggered. The instance is placed at the reels' x and y with z set to 0, parented here and
 * destroyed after three seconds. _triggered is cleared again on the next reel stop.
 */
using UnityEngine;

public class CustomFreeSpinsTriggerAnimation : MonoBehaviour
{
    public Transform _animationPrefab;

    public bool _triggered { get; private set; }

    private Transform _animation;
    private SlotMachine _slotMachine;

    void Awake()
	{
        _slotMachine = SlotMachine.instance;
	    _slotMachine.OnReelsStopped += OnReelsStopped;
	    _slotMachine.AddStartFreeSpinsCallback(OnStartFreeSpins);
	}

	void OnDestroy()
	{
        _slotMachine.OnStartFreeSpins -= OnStartFreeSpins;
        _slotMachine.OnReelsStopped -= OnReelsStopped;
	}

    void OnReelsStopped()
    {
        _triggered = false;
    }

    void OnStartFreeSpins(int numSpins)
    {
        if (_animationPrefab != null)
        {
            var pos = new Vector3(_slotMachine._uiManagerSlotMachine._reels.position.x, _slotMachine._uiManagerSlotMachine._reels.position.y, 0);
            _animation = GameObject.Instantiate(_animationPrefab, pos, Quaternion.identity) as Transform;
            _animation.parent = transform;
            Destroy(_animation.gameObject, 3f);
            _triggered = true;
        }
        else
        {
            // With no prefab, _triggered is left unchanged.
            FC.Debug.LogError("Animation not set.");
        }
    }
}
