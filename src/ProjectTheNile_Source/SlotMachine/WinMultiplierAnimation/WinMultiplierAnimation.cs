/*
 * Shows a multiplier number over the reels when the wilds-multiplier mechanic has triggered, and
 * keeps a static container visible during free spins. Awake subscribes to spin-start and
 * reels-stopped events on the machine singleton, and Start spawns the static container under the
 * reels holder, hidden, before subscribing to the free-spin events. When the reels stop with the
 * mechanic triggered, a container and a multiplier animation are spawned, and the static container
 * is hidden. At the next spin start both are destroyed, and the static container is shown again if
 * free spins are running.
 */
using UnityEngine;

public class WinMultiplierAnimation : MonoBehaviour
{
    public GameObject _animationContainerPrefab;
    public GameObject _animationContainerStaticPrefab;

    public WildsMultiplierAnimation _animationPrefab;

    public Transform _anchor;

    private GameObject _animationContainer;
    private GameObject _animationContainerStatic;

    private WildsMultiplier _wildsMultiplier;
    private SlotMachine _slotMachine;

    private WildsMultiplierAnimation _multiplierAnimation;

    private bool _freeSpinning;

    void Awake()
    {
        _slotMachine = SlotMachine.instance;
        _wildsMultiplier = _slotMachine._model.GetCustomMechanics<WildsMultiplier>();
        _slotMachine.OnReelsStopped += OnReelsStopped;
        _slotMachine.OnSpinStart += OnSpinStart;
    }

    void Start()
    {
        _animationContainerStatic = (GameObject)GameObject.Instantiate(_animationContainerStaticPrefab);
        _animationContainerStatic.transform.parent = SlotMachine.instance._reelsHolder;
        _animationContainerStatic.transform.localPosition = _anchor.transform.localPosition;
        _animationContainerStatic.SetActive(false);
        _slotMachine.OnStartFreeSpins += OnStartFreeSpins;
        _slotMachine.OnEndFreeSpins += OnEndFreeSpins;
    }

    /// <summary>
    /// The spawned objects are parented under the reels holder or the machine transform rather than
    /// under this object, so they are destroyed here explicitly or they would outlive it.
    /// </summary>
    void OnDestroy()
    {
        _slotMachine.OnReelsStopped -= OnReelsStopped;
        _slotMachine.OnSpinStart -= OnSpinStart;
        _slotMachine.OnStartFreeSpins -= OnStartFreeSpins;
        _slotMachine.OnEndFreeSpins -= OnEndFreeSpins;

        if(_animationContainer != null)
        {
            Destroy(_animationContainer);
        }
        
        if(_animationContainerStatic != null)
        {
            Destroy(_animationContainerStatic);
        }
        
        if(_multiplierAnimation != null)
        {
            Destroy(_multiplierAnimation.gameObject);
        }
    }

    private void OnReelsStopped()
    {
        if(_wildsMultiplier != null && _wildsMultiplier._triggered)
        {
            // Ends up holding the multiplier of the last wild enumerated, so wilds with 2 then 3
            // give 3. It stays 0 for an empty list, which skips the animation below.
            int multi = 0;
            foreach(var wild in _wildsMultiplier._wilds)
            {
                multi = wild._multiplier;
            }

            if(_animationContainerPrefab != null && multi > 0)
            {
                _animationContainer = (GameObject)GameObject.Instantiate(_animationContainerPrefab);
                _animationContainer.transform.parent = SlotMachine.instance._reelsHolder;
                _animationContainerStatic.transform.localPosition = _anchor.transform.localPosition;
                _animationContainer.transform.localPosition = _anchor.transform.localPosition;

                PlayMultiplierAnimation(multi, _animationContainer.transform);
            }
        }
    }

    private void OnStartFreeSpins(int numSpins)
    {
        if(_animationContainerStatic != null)
        {
            _animationContainerStatic.SetActive(true);
            _freeSpinning = true;
        }
    }

    private void OnEndFreeSpins(double freeSpinPayout)
    {
        if(_animationContainerStatic != null)
        {
            _animationContainerStatic.SetActive(false);
            _freeSpinning = false;
        }
    }

    /// <summary>
    /// Clears the previous spin's result visuals. The static container comes back only while free
    /// spins run, which undoes the deactivation done in PlayMultiplierAnimation.
    /// </summary>
    private void OnSpinStart()
    {
        if(_animationContainer != null)
        {
            Destroy(_animationContainer);
        }
        if(_freeSpinning)
        {
            _animationContainerStatic.gameObject.SetActive(true);
        }
        if(_multiplierAnimation != null)
        {
            Destroy(_multiplierAnimation.gameObject);
        }
    }

    /// <summary>
    /// The symbol argument is the freshly spawned container's transform. The animation is parented
    /// to the machine transform and offset by -300 on z from that position. It is stored so that
    /// OnSpinStart and OnDestroy can destroy it.
    /// </summary>
    private void PlayMultiplierAnimation(int multiplier, Transform symbol)
    {
        if(_animationPrefab == null)
        {
            return;
        }
        _animationContainerStatic.gameObject.SetActive(false);
        WildsMultiplierAnimation anim = GameObject.Instantiate(_animationPrefab) as WildsMultiplierAnimation;
        if(anim != null)
        {
            Vector3 pos = symbol.position + new Vector3(0, 0, -300);
            anim._t.parent = _slotMachine._t;
            anim._t.position = pos;
            anim.AnimateX(multiplier, false);
            _multiplierAnimation = anim;
        }
    }
}
