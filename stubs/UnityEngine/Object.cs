// Stand-in of UnityEngine.Object: identity, name, Unity's null semantics for destroyed objects,
// Instantiate (deep clone of a hierarchy, references inside remapped), Destroy, Find*.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[Flags]
	public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, HideInEditor = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

	public class Object
	{
		static int s_nextId;
		int _instanceId = ++s_nextId;
		string _name = "";
		internal bool _destroyed;

		public virtual string name { get { return _name; } set { _name = value; } }
		public HideFlags hideFlags { get; set; }

		static bool IsNull(Object o) { return (object)o == null || o._destroyed; }
		public static bool operator ==(Object x, Object y)
		{
			bool xn = IsNull(x), yn = IsNull(y);
			if (xn || yn) return xn && yn;
			return ReferenceEquals(x, y);
		}
		public static bool operator !=(Object x, Object y) { return !(x == y); }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public override bool Equals(object other) { var o = other as Object; return other == null || o != null ? this == o : false; }
		public override int GetHashCode() { return _instanceId; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		internal Object ShallowClone()
		{
			var c = (Object)MemberwiseClone();
			c._instanceId = ++s_nextId;
			c._destroyed = false;
			return c;
		}

		public static Object Instantiate(Object original) { return Cloner.Clone(original, null, false, false, Vector3.zero, Quaternion.identity); }
		public static Object Instantiate(Object original, Transform parent) { return Cloner.Clone(original, parent, false, false, Vector3.zero, Quaternion.identity); }
		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return Cloner.Clone(original, parent, instantiateInWorldSpace, false, Vector3.zero, Quaternion.identity); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Cloner.Clone(original, null, true, true, position, rotation); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return Cloner.Clone(original, parent, true, true, position, rotation); }
		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent); }
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Instantiate((Object)original, parent, worldPositionStays); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Instantiate((Object)original, position, rotation); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Instantiate((Object)original, position, rotation, parent); }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t) { if (!IsNull(obj) && !IsAsset(obj)) EngineLoop.ScheduleDestroy(obj, t); }
		public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { if (!IsNull(obj) && (allowDestroyingAssets || !IsAsset(obj))) EngineLoop.DestroyNow(obj); }
		static bool IsAsset(Object obj)
		{
			var g = obj as GameObject ?? (obj is Component ? ((Component)obj)._gameObject : null);
			if (g == null || !g._isAsset) return false;
			EngineLoop.LogError("Destroying assets is not permitted to avoid data loss.");
			return true;
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if (go == null && target is Component) go = ((Component)target).gameObject;
			if (go == null) return;
			// This stub marks the root of the object's hierarchy, so passing a child or a
			// component on a child keeps the whole root across scene loads. Unity accepts only
			// root GameObjects or components on them, and for any other object it logs a warning
			// and does nothing.
			go.transform.root.gameObject._dontDestroy = true;
		}

		public static Object FindObjectOfType(Type type) { return FindObjectOfType(type, false); }
		public static Object FindObjectOfType(Type type, bool includeInactive)
		{
			foreach (var o in EngineLoop.FindObjects(type, includeInactive)) return o;
			return null;
		}
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T), false); }
		public static T FindObjectOfType<T>(bool includeInactive) where T : Object { return (T)FindObjectOfType(typeof(T), includeInactive); }
		public static Object[] FindObjectsOfType(Type type) { return EngineLoop.FindObjects(type, false).ToArray(); }
		public static Object[] FindObjectsOfType(Type type, bool includeInactive) { return EngineLoop.FindObjects(type, includeInactive).ToArray(); }
		public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType<T>(false); }
		public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
		{
			var l = EngineLoop.FindObjects(typeof(T), includeInactive);
			var r = new T[l.Count];
			for (int i = 0; i < r.Length; i++) r[i] = (T)l[i];
			return r;
		}
	}
}
