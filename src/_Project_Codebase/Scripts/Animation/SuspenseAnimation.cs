/*
 * Shows a suspense effect on the next reel while the reels stop one by one. When a reel stops, its
 * own effect is destroyed, and if the following reel has _isSuspense set, a new effect is spawned
 * over it. Effects sit in a list with one slot per reel, and any that remain are destroyed once
 * every reel has stopped.
 */
using UnityEngine;
using System.Collections.Generic;

public class SuspenseAnimation : MonoBehaviour
{
	public Transform _fxSuspensePrefab;
	private List<Transform> _animations;

	private SlotMachine _slotMachine;

	void Start()
	{
		_slotMachine = SlotMachine.instance;
		// One null slot per reel lets _animations be indexed by reel id; each reel's _reelId must
		// match its position in _reels.
		_animations = new List<Transform>();
		for (int i = 0; i < _slotMachine._reels.Count; i++) 
		{
			_animations.Add(null);
		}
		_slotMachine.OnReelStop += OnReelStop;
        _slotMachine.OnReelsStopped += OnReelsStopped;
	}

	private void OnDestroy()
	{
		_slotMachine.OnReelStop -= OnReelStop;
        _slotMachine.OnReelsStopped -= OnReelsStopped;

        foreach (var anim in _animations)
        {
        	if (anim != null)
        	{
        		Destroy(anim.gameObject);
        	}
        }
	}

	private void OnReelStop(int reelId)
	{

		// Destroy fx of this reel
		if(_animations[reelId] != null)
		{
			Destroy(_animations[reelId].gameObject);
			_animations[reelId] = null;
		}

		if(reelId != _slotMachine._reels.Count -1)
		{
			SlotReelDistance reel = _slotMachine._reels[reelId + 1];
			if (reel._isSuspense)
			{
				// Instantiate suspense anim for next reel
				CreateReelsSuspense(reel);
			}
		}
	}

	private void OnReelsStopped()
    {
        for (int i = 0; i < _animations.Count; i++)
        {
			Transform anim = _animations[i];
			if(anim != null)
			{
				Destroy(anim.gameObject);
			}
			_animations[i] = null;
        }
    }

	private void OnReelSuspense(int reelId)
	{

	}

	private void CreateReelsSuspense(SlotReelDistance reel)
	{
		if(_fxSuspensePrefab != null)
		{
			Transform anim = (Transform)Instantiate(_fxSuspensePrefab);
			anim.name += " " + reel._reelId;
			anim.parent = transform;
			anim.position = reel._t.position;
			_animations[reel._reelId] = anim;
		}
	}


}
