/*
 * Keeps a static instance and forwards each URL to a native Android web view.
 */
using UnityEngine;

public class FCWebView : ScriptableObject 
{
	public static FCWebView instance;

	private void Awake()
	{
		instance = this;
	}

	public void ShowWebView(string url)
	{
		EtceteraAndroid.showWebView(url);
	}
}
