/*
 * Collects log lines from Unity, FC.Debug and unhandled AppDomain exceptions into a queue, and
 * builds text dumps from it. HandleLog passes every message to the static _logCallback event. The
 * first playing instance subscribes Console_logCallback to that event. Console_logCallback queues
 * each message; for exceptions it also queues the type and stack trace and uploads a full dump
 * through RemoteSaves. GetLogDump wraps the queued lines with size notes and client debug info,
 * trimmed to a size budget.
 */
using System;
using System.Text;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Detailed Standalone Console
/// </summary>

public class ConsoleLog : MonoBehaviour 
{
	public static event Action<string, string, LogType> _logCallback;
	public static event Action<object, UnhandledExceptionEventArgs> _onUnhandledException;
	
	/// <summary>
	/// CCText object used to display logs.
	/// </summary>
	public CCText _text;
	
	public static ConsoleLog instance;
	
	public Queue<string> _logs = new Queue<string>();
	private StringBuilder _sb = new StringBuilder();
	
	void Awake()
	{
		if (Application.isPlaying)
		{
			// In play mode a second instance deactivates itself, so the handlers below are
			// registered only once.
			if (instance != null)
			{
				gameObject.SetActive(false);
				return;
			}
		
			AppDomain.CurrentDomain.UnhandledException += OnUnresolvedException;
			Application.logMessageReceived += HandleLog;
			FC.Debug._handleLogCallback += HandleLog;

			_logCallback += Console_logCallback;
		}
		
		// An edit-mode Awake skips the subscriptions but still claims instance and sets the dump
		// hook.
		instance = this;
		DontDestroyOnLoad(this);
		HockeyAppAndroid._getLogDump = GetLogDump;
	}
	
	public static void HandleLog(string logMessage, string stackTrace, LogType type)
	{
		if (_logCallback != null) _logCallback(logMessage, stackTrace, type);
	}
	
	public void OnUnresolvedException(object sender, UnhandledExceptionEventArgs args)
	{
		// Reports the event first, then raises _onUnhandledException, then tries to log details.
		// Any failure while reading the exception becomes a single log line instead of
		// propagating.
		HandleLog("OnUnresolvedException", string.Empty, LogType.Assert);
		if (_onUnhandledException != null) _onUnhandledException(sender, args);
		if (args == null) return;
		if (args.ExceptionObject == null) return;
		try
		{
			Type exType = args.ExceptionObject.GetType();
			// Only Exception and its subclasses get message, stack trace and IsTerminating. Other
			// thrown objects are logged by their ToString.
			if (exType.IsSubclassOf(typeof(Exception)) || exType == typeof(Exception))
			{
				Exception e = (Exception)args.ExceptionObject;
				string title = e.ToString();
				string shortDesc = e.Message;
				string isTerminating = args.IsTerminating.ToString();
				string logMsg = string.Format("\n{0}: {1}\nisTerminating({2})" , title, shortDesc, isTerminating);
				HandleLog(logMsg, e.StackTrace, LogType.Exception);
			}
			else
			{
				string objTitle = "unknown";
				if (args.ExceptionObject != null) objTitle = args.ExceptionObject.ToString();
				HandleLog("Unknown Exception Type: " + objTitle, string.Empty, LogType.Exception);
			}
		}
		catch { HandleLog("Failed to resolve exception", string.Empty, LogType.Exception); }
	}
	
	private void Console_logCallback (string logMessage, string stackTrace, LogType type)
	{
		if (type == LogType.Exception)
		{
			AddMessage(logMessage);
			AddMessage(type.ToString());
			AddMessage(stackTrace);
			string logDump = GetLogDump();
			RemoteSaves.LogDumpType dumpType = RemoteSaves.LogDumpType.GenericError;
			// A message containing "OOSException" is uploaded as an OOS dump; everything else is
			// uploaded as GenericError.
			if (logMessage.Contains("OOSException"))
			{
                dumpType = RemoteSaves.LogDumpType.OOS;
			}
			RemoteSaves.instance.UploadLogDump(logDump, dumpType);
		}
		else
		{
			AddMessage(logMessage);
		}
    }
	
	void Start()
	{
		if (HockeyAppAndroid._instance != null)
		{
			HockeyAppAndroid._instance.StartCrashManager("YOUR_HOCKEYAPP_APP_ID");
		}
		// The component disables itself, and hides the text and renderer when text is set, so the
		// on-screen console starts hidden.
		enabled = false;
		
		if (_text != null)
		{
			_text.enabled = false;
			GetComponent<Renderer>().enabled = false;
		}
	}

	public void AddMessage(string msg)
	{
		AddMessage(msg, false);
	}
	
	public void AddMessage(string msg, bool alsoLog)
	{
		_logs.Enqueue(msg);
		// Keeps at most 200 entries, dropping the oldest first.
		while (_logs.Count > 200)
		{
			_logs.Dequeue();
		}
	}
	
	public void Clear()
	{
		_logs.Clear();
	}
	
	public string GetLogDumpRaw(int numMessages)
	{
		_sb.Length = 0;
		int i = _logs.Count;
		int j = 0;
		foreach (string log in _logs)
		{
			// index runs from Count for the oldest entry down to 1 for the newest, so only the
			// last numMessages entries are appended, in queue order. For example, 5 logs with
			// numMessages 2 keep the 4th and 5th.
			int index =  i - j;
			if (index <= numMessages)
			{
				_sb.AppendLine(log);
			}
			j++;
		}
		return _sb.ToString();
	}
	
	public string GetLogDump()
	{
		_sb.Length = 0;
		
		StringBuilder sb = new StringBuilder();
		foreach (string log in _logs)
		{
			_sb.AppendLine(log);
		}

		// Size is estimated as twice the character count, and anything over 30000 is cut from the
		// front, oldest first. For example, 20000 characters give 40000, so (40000-30000)/2 = 5000
		// characters are removed, leaving an estimate of 30000.
		int ratio = 2;
		int maxSize = 30000;
		int actualSize = _sb.Length * ratio;
		sb.AppendLine("\n\nlog dump size: " + actualSize);
		if (actualSize >= maxSize)
		{
			sb.AppendLine("log dump was greater than maxSize: " + actualSize);
			_sb.Remove(0, (actualSize - maxSize) / ratio);
			actualSize = _sb.Length * ratio;
			sb.AppendLine("new size: " + actualSize);
		}
		
		// Each insert goes at index 0, so the final text reads: size notes, separator, client
		// debug info, separator, then the logs.
		_sb.Insert(0, "\n===================================================\n");
		_sb.Insert(0, HelperMethods.GetClientDebugInfo());
		_sb.Insert(0, "\n===================================================\n");
		_sb.Insert(0, sb.ToString());
		 
		return _sb.ToString();
	}
	
	private void Display()
	{
		_sb.Length = 0;
		// Trims the shared queue to 20 entries, which also shortens what later dumps contain.
		while (_logs.Count > 20)
		{
			_logs.Dequeue();
		}
		foreach (string log in _logs)
		{
			_sb.AppendLine(log);
		}
		_text.Text = _sb.ToString();
	}
	
	System.Collections.IEnumerator UnloadNextMessage()
	{
		// Every five seconds drops the oldest line and redraws, rescheduling itself until the
		// queue is empty.
		yield return new WaitForSeconds(5);
		if (_logs.Count > 0)
		{
			_logs.Dequeue();
			Display();
		}
		if (_logs.Count > 0) StartCoroutine(UnloadNextMessage());
	}
	
	/// <summary>
	/// Used only for web builds
	/// </summary>
	/// <param name="str">String to be escaped</param>
	/// <returns>Returns the escaped string.</returns>
	private string EscapeQuotes(string str)
	{
		return str.Replace("\"", "\\\"").Replace("'", "'");
	}
	
	private void WebLog(string message)
	{
		// The message is URL-escaped before it is embedded in a JavaScript console.log call.
		Application.ExternalEval(string.Format("console.log('{0}');", WWW.EscapeURL(message)));
	}
	private void WebLogWarning(string message)
	{
		Application.ExternalEval(string.Format("console.log('WARNING! {0}');", WWW.EscapeURL(message)));
	}
	private void WebLogError(string message)
	{
		Application.ExternalEval(string.Format("console.log('ERROR! {0}');", WWW.EscapeURL(message)));
	}
}
