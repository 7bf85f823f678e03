/*
 * Sends each log call by level to Unity's logger while it is enabled, and otherwise to any
 * _handleLogCallback subscribers as text, stack trace and LogType. Every public method goes
 * through Write except LogException, which builds its own text from the exception. With Unity's
 * logger disabled and no subscriber, the message goes nowhere.
 */
using System;
using UnityEngine;

namespace FC
{
	// The game's log facade: hands every message on to Unity's log. While Unity's log is switched off,
	// the messages still reach the game's console through _handleLogCallback.
	public static class Debug
	{
		/// <summary>
		/// Gets the message text, a stack trace (empty for plain messages) and the level, and is
		/// raised only while Unity's logger is disabled.
		/// </summary>
		public static event Action<string, string, LogType> _handleLogCallback;

		public static void Log(object message)
		{
			Write(LogType.Log, message, null);
		}

		public static void Log(object message, UnityEngine.Object context)
		{
			Write(LogType.Log, message, context);
		}

		public static void LogWarning(object message)
		{
			Write(LogType.Warning, message, null);
		}

		public static void LogWarning(object message, UnityEngine.Object context)
		{
			Write(LogType.Warning, message, context);
		}

		public static void LogError(object message)
		{
			Write(LogType.Error, message, null);
		}

		public static void LogError(object message, UnityEngine.Object context)
		{
			Write(LogType.Error, message, context);
		}

		public static void LogException(Exception exception)
		{
			if (UnityEngine.Debug.unityLogger.logEnabled)
			{
				UnityEngine.Debug.LogException(exception);
			}
			else if (_handleLogCallback != null)
			{
				// The text is the exception's type name, a colon and its message; a StackTrace
				// that is null, as for an exception that was never thrown, becomes an empty
				// string.
				_handleLogCallback(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? string.Empty, LogType.Exception);
			}
		}

		/// <summary>
		/// The string is formatted here, before the enabled check, so a bad format string throws
		/// even when the message would go nowhere.
		/// </summary>
		public static void LogFormat(string format, params object[] args)
		{
			Write(LogType.Log, string.Format(format, args), null);
		}

		public static void LogWarningFormat(string format, params object[] args)
		{
			Write(LogType.Warning, string.Format(format, args), null);
		}

		public static void LogErrorFormat(string format, params object[] args)
		{
			Write(LogType.Error, string.Format(format, args), null);
		}

		private static void Write(LogType type, object message, UnityEngine.Object context)
		{
			if (!UnityEngine.Debug.unityLogger.logEnabled)
			{
				if (_handleLogCallback != null)
				{
					// A null message reaches listeners as "Null", and the context object is not
					// passed on to them.
					_handleLogCallback(message == null ? "Null" : message.ToString(), string.Empty, type);
				}
				return;
			}
			switch (type)
			{
				case LogType.Warning:
					UnityEngine.Debug.LogWarning(message, context);
					break;
				case LogType.Error:
					UnityEngine.Debug.LogError(message, context);
					break;
				// Log and every other LogType, such as Assert or Exception, end up in Debug.Log
				// here.
				default:
					UnityEngine.Debug.Log(message, context);
					break;
			}
		}
	}
}
