/*
 * Logs frame number and real time at the start and end of Awake and Start, on each of the first 20
 * frames in Update, and once at the end of the frame after Start, to measure load timing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FCLoadTimeTestFullScreenWindow : FullScreenWindow
{
	public int _i = 0;

	public override void Awake()
	{
		FC.Debug.Log("prefab AwakeStart: "+Time.frameCount+ ", " +Time.realtimeSinceStartup);
		base.Awake();
		FC.Debug.Log("prefab AwakeEnd: "+Time.frameCount+ ", " +Time.realtimeSinceStartup);
	}

	public override void Start()
	{
		FC.Debug.Log("prefab StartStart: "+Time.frameCount+ ", " +Time.realtimeSinceStartup);
		base.Start();
		DoneLoading();
		StartCoroutine(EndOfFrame());
		FC.Debug.Log("prefab StartEnd: "+Time.frameCount+ ", " +Time.realtimeSinceStartup);
	}

	private void Update()
	{
		if (Time.frameCount <= 20)
		{
			FC.Debug.Log("prefab UpdateFrame#"+Time.frameCount+ ": " +Time.realtimeSinceStartup);
		}
	}

	private IEnumerator EndOfFrame()
	{
		yield return new WaitForEndOfFrame();
		// _i only labels this log line.
		FC.Debug.Log("prefab#"+_i+ " EndOfFrame: "+Time.frameCount+ ", " +Time.realtimeSinceStartup);
	}
}
