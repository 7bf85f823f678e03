/*
 * Singleton that plays and stops the frenzy-mode particle effect. The first play instantiates
 * _animationPrefab under this object, positions it and caches its ParticleSystem; later plays
 * reuse the cached system. Each play also starts an attached FrenzyModeGlowController if there is
 * one. Stopping stops the glow and the particles and disables the child light controllers.
 */
using UnityEngine;

public class FreeSpinsAnimation : MonoBehaviour
{
	public static FreeSpinsAnimation instance;

	public GameObject _animationPrefab;

	private ParticleSystem _frenzyModeFx;

	public Vector3 _targetPosition;

	private void Awake()
	{
		instance = this;
	}

	private void OnDestroy()
	{
	}

	private void Start()
	{
	}

	public void PlayFreeSpinsAnimation()
	{
		// Reuse path: once a system is cached, the prefab is not instantiated again.
		if (_frenzyModeFx != null)
		{
			_frenzyModeFx.Play();
			FrenzyModeGlowController component = _frenzyModeFx.GetComponent<FrenzyModeGlowController>();
			if (component != null)
			{
				component.StartGlowing();
			}
		}
		else if (_animationPrefab != null)
		{
			GameObject gameObject = Object.Instantiate(_animationPrefab);
			if (gameObject != null)
			{
				gameObject.transform.parent = base.transform;
				Vector3 position = gameObject.transform.position;
				position.x = _targetPosition.x;
				position.y = _targetPosition.y;
				// The position first takes _targetPosition's x and y and moves z 180 past the
				// spawn depth. When a slot machine exists, the reels' x and y at z 0 replace it.
				position.z += 180f;
				gameObject.transform.position = position;
				if (SlotMachine.instance != null)
				{
					Vector3 position2 = SlotMachine.instance._uiManagerSlotMachine._reels.position;
					position.x = position2.x;
					position.y = position2.y;
					position.z = 0f;
					gameObject.transform.position = position;
				}
				// If the prefab root has no ParticleSystem, nothing is cached, so each later play
				// instantiates another copy.
				_frenzyModeFx = gameObject.GetComponent<ParticleSystem>();
				if (_frenzyModeFx != null)
				{
					_frenzyModeFx.Play();
					FrenzyModeGlowController component2 = _frenzyModeFx.GetComponent<FrenzyModeGlowController>();
					if (component2 != null)
					{
						component2.StartGlowing();
					}
				}
			}
		}
		else
		{
			FC.Debug.LogError("Frenzy fx not set.");
		}
	}

	public void StopFreeSpinsAnimation()
	{
		if (_frenzyModeFx == null)
		{
			return;
		}
		FrenzyModeGlowController component = _frenzyModeFx.GetComponent<FrenzyModeGlowController>();
		if (component != null)
		{
			component.StopGlowing();
		}
		// Stopping does not destroy the object, so the cached system stays ready for the next
		// play.
		_frenzyModeFx.Stop();
		FrenzyModeLightController[] componentsInChildren = _frenzyModeFx.GetComponentsInChildren<FrenzyModeLightController>();
		foreach (FrenzyModeLightController frenzyModeLightController in componentsInChildren)
		{
			frenzyModeLightController.enabled = false;
		}
	}
}
