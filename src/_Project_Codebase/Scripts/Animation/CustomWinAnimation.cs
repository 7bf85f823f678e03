using UnityEngine;

public class CustomWinAnimation : MonoBehaviour
{
    /*
     * JIRA 800 NNNNNNNNNNNN
     * Activates when slot machine reels stop and there is a payout from the spin.
     * Allows user to set the .prefab animation that plays.
     * Not to be activated on a FS trigger (only winning spin).
     */
	public Transform _animationPrefab;
    
    /// <summary>
    /// Holds only the latest instance; each instance destroys itself after 3 s.
    /// </summary>
    private Transform _animation;
    private CustomFreeSpinsTriggerAnimation _fsAnim;
    private SlotMachine _slotMachine;
    
    void Awake()
    {
        _fsAnim = this.GetComponent<CustomFreeSpinsTriggerAnimation>();
        _slotMachine = SlotMachine.instance;
        _slotMachine.OnPayout += OnPayout;
    }
    
    void OnDestroy()
    {
        _slotMachine.OnPayout -= OnPayout;
    }
    
    void OnPayout()
    {
        bool showAnimation = true;
        // A free-spins trigger suppresses the animation even when the spin also paid.
        if (_fsAnim != null && _fsAnim._triggered)
        {
            showAnimation = false;
        }
        
        if (_slotMachine._model._currentSpinResultSummary._totalPayout <= 0) // no win
        {
            showAnimation = false;
        }
        
        if (!showAnimation)
        {
            return;
        }

        if (_animationPrefab != null)
        {
            // Start position of the animation instantiation is center of reels, z 0
            Vector3 pos = new Vector3(_slotMachine._uiManagerSlotMachine._reels.position.x, _slotMachine._uiManagerSlotMachine._reels.position.y, 0);
            _animation = Instantiate(_animationPrefab, pos, Quaternion.identity) as Transform;
            // As a child of this object, it is also destroyed if this object goes first.
            _animation.parent = transform;
            Destroy(_animation.gameObject, 3f);
        }
        else
        {
            FC.Debug.LogError("Animation not set.");
        }
    }
}
