/*
 * Full-screen unlock notice that registers itself as the shared instance and closes when play is
 * pressed.
 */
using UnityEngine;


public class TournamentUnlockScreen : FullScreenWindow 
{
	public static TournamentUnlockScreen instance;

	public override void Awake()
	{
		base.Awake();
		instance = this;

	}
	
	public override void Start()
	{
		base.Start();
		DoneLoading();
	}
	
	public void PlayOnButtonPressed()
	{
		Hide();
	}
}
