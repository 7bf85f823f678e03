/*
 * Hides a list of objects when this component wakes, then shows them again after either one frame
 * or _delay seconds, skipping null or destroyed entries. AutoFillArrayWithMasksAndParticles can
 * rebuild the list from an object's active particle systems and sprite masks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DelayedActivation : MonoBehaviour
{
	public List<GameObject> _objects;

	public float _delay;

	public bool _waitForOneFrame = true;

	private void Awake()
	{
		DeactivateObjects();
	}

	private void Start()
	{
		StartCoroutine(Activate());
	}

	private IEnumerator Activate()
	{
		if (_waitForOneFrame)
		{
			// This waits one frame and ignores _delay; the delay only applies when
			// _waitForOneFrame is false.
			yield return null;
		}
		else
		{
			yield return new WaitForSeconds(_delay);
		}
		int i = 0;
		int n = _objects.Count;
		while (i < n)
		{
			GameObject obj = _objects[i];
			if (obj != null)
			{
				obj.SetActive(true);
			}
			i++;
		}
	}

	public void AutoFillArrayWithMasksAndParticles(GameObject obj)
	{
		_objects = new List<GameObject>();

		// Passing false leaves out inactive children, so only objects that are already active are
		// collected. Particle objects are listed before mask objects.
		ParticleSystem[] componentsInChildren = obj.GetComponentsInChildren<ParticleSystem>(false);
		foreach (ParticleSystem particleSystem in componentsInChildren)
		{
			_objects.Add(particleSystem.gameObject);
		}

		SpriteMask[] componentsInChildren2 = obj.GetComponentsInChildren<SpriteMask>(false);
		foreach (SpriteMask spriteMask in componentsInChildren2)
		{
			_objects.Add(spriteMask.gameObject);
		}
	}

	public void DeactivateObjects()
	{
		foreach (GameObject obj in _objects)
		{
			if (obj != null)
			{
				obj.SetActive(false);
			}
		}
	}
}
