// Stand-in of UnityEngine.ScriptableObject: a data object; CreateInstance calls Awake and OnEnable as Unity does.
using System;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public ScriptableObject() { }

		public static ScriptableObject CreateInstance(Type type)
		{
			var so = (ScriptableObject)Activator.CreateInstance(type, true);
			Cloner.FillSerialized(so);
			so.Wake();
			return so;
		}
		public static ScriptableObject CreateInstance(string className)
		{
			var t = ViewLoader.FindType(className);
			return t != null ? CreateInstance(t) : null;
		}
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

		internal void Wake()
		{
			EngineLoop.Scriptables.Add(this);
			EngineLoop.Call(this, "Awake");
			EngineLoop.Call(this, "OnEnable");
		}
	}
}
