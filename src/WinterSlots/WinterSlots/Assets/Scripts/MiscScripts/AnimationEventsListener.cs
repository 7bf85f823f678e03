/*
 * Relays each event name passed to RegisterEvent to the OnEventReceived subscribers, if there are
 * any.
 */
using System;
using UnityEngine;

public class AnimationEventsListener : MonoBehaviour
{
	public Action<string> OnEventReceived;

	public void RegisterEvent(string name)
	{
		if (OnEventReceived != null)
		{
			OnEventReceived(name);
		}
	}
}
