/*
 * Shows a spinning effect while the reels move. A single instance of the prefab is placed over the
 * reels at startup and hidden after a short delay. It is shown at each spin start and hidden again
 * after the same delay once the reels stop. Every hide runs through one tracked coroutine, which
 * both handlers stop first, so a pending hide cannot switch the effect off in the middle of a
 * spin.
 */
using UnityEngine;
using System.Collections;
using FC.Architecture;
using System.Collections.Generic;

public class CustomSpinAnimation : MonoBehaviour
{
    /// <summary>
    /// Seconds between startup or a reels-stopped event and the effect being hidden.
    /// </summary>
    private const float DISABLE_DELAY = 0.7f;

    public Transform _animationPrefab;
    private Transform _animation;
    private SlotMachine _slotMachine;
    private IEnumerator _disableCor;

    private void Awake()
    {
        _slotMachine = SlotMachine.instance;
        if (_animationPrefab != null)
        {
            // Uses the reels' world x and y but forces z to 0.
            Vector3 position = new Vector3(_slotMachine._uiManagerSlotMachine._reels.position.x, _slotMachine._uiManagerSlotMachine._reels.position.y, 0.0f);
            _animation = Instantiate(_animationPrefab, position, Quaternion.identity) as Transform;
            _animation.parent = transform;
        }

        // This also assigns _disableCor, so the StopCoroutine calls in the spin handlers always
        // have a coroutine reference to stop.
        DisableAnimation();
        _slotMachine.OnSpinStart += OnSpinStart;
        _slotMachine.OnReelsStopped += OnReelsStopped;
    }

    private void OnDestroy()
    {
        DestroyAnimation();
        _slotMachine.OnSpinStart -= OnSpinStart;
        _slotMachine.OnReelsStopped -= OnReelsStopped;
    }

    private void OnSpinStart()
    {
        StopCoroutine(_disableCor);
        EnableAnimation();
    }

    private void OnReelsStopped()
    {
        StopCoroutine(_disableCor);
        DisableAnimation();
    }

    private void EnableAnimation()
    {
        if (_animation != null)
        {
            _animation.gameObject.SetActive(true);
        }
    }

    private void DisableAnimation()
    {
        _disableCor = DisableAnimationCor();
        StartCoroutine(_disableCor);
    }

    private IEnumerator DisableAnimationCor()
    {
        yield return new WaitForSeconds(DISABLE_DELAY);
        if (_animation != null)
        {
            _animation.gameObject.SetActive(false);
        }
    }

    private void DestroyAnimation()
    {
        if (_animation != null)
        {
            Destroy(_animation.gameObject);
            _animation = null;
        }
    }
}
