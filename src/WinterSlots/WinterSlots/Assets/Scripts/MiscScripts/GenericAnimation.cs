/*
 * Takes animation event names from an AnimationEventsListener hooked up in Awake. It raises
 * OnComplete for the completion name and destroys the object on "Destroy" when
 * _destroyOnCompletion allows it. Every name is then passed on to OnEvent.
 */
using System;
using UnityEngine;

public class GenericAnimation : MonoBehaviour
{
	public Action<string> OnComplete;

	public Action<string> OnEvent;

	public AnimationEventsListener _eventListener;

	public Animator _animator;

	public string _completedEventName = "Completed";

	public bool _destroyOnCompletion = true;

	private void Awake()
	{
		if (_eventListener != null)
		{
			_eventListener.OnEventReceived += HandleEvent;
		}
	}

	public void Stop()
	{
		if (_animator != null)
		{
			_animator.enabled = false;
		}
	}

	public void HandleEvent(string s)
	{
		// The completion name is checked first, so if it were set to "Destroy" it would raise
		// OnComplete instead of destroying the object.
		if (s == _completedEventName)
		{
			if (OnComplete != null)
			{
				OnComplete(s);
			}
		}
		else if (s == "Destroy" && _destroyOnCompletion)
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
		if (OnEvent != null)
		{
			OnEvent(s);
		}
	}
}
