// Stand-in for HockeyApp's Android crash reporter: no instance exists, so no crash manager starts; the log-dump
// provider the game hands over is kept.
using System;
using UnityEngine;

public class HockeyAppAndroid : MonoBehaviour
{
	public static HockeyAppAndroid _instance;
	public static Func<string> _getLogDump;

	public void StartCrashManager(string appID) { }
}
