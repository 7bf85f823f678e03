// Object.Instantiate's cloning: a GameObject hierarchy with its components; serialized fields are deep-copied
// (nested [Serializable] classes, arrays, lists); references into the original hierarchy point into the clone.
// Game scripts follow Unity's rules (public or [SerializeField], not [NonSerialized]); the engine and library
// stand-ins (assemblies UnityEngine and Plugins) have all their fields copied, delegates excepted.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Cloner
	{
		static readonly object Skip = new object();
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static Object Clone(Object original, Transform parent, bool worldStays, bool setPosRot, Vector3 pos, Quaternion rot)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			var srcGo = original as GameObject ?? (original is Component ? ((Component)original).gameObject : null);
			if (srcGo != null)
			{
				GameObject clone;
				EngineLoop.AssetMode++;
				try
				{
					clone = Shell(srcGo, map);
					foreach (var kv in new List<KeyValuePair<object, object>>(map))
						if (kv.Key is Component && !(kv.Key is Transform)) { CopyFields(kv.Key, kv.Value, map, 0); FillSerialized(kv.Value); }
				}
				finally { EngineLoop.AssetMode--; }
				clone.name = srcGo.name + "(Clone)";
				var t = clone._transform;
				var st = srcGo._transform;
				if (parent != null) { t._parent = parent; parent._children.Add(t); }
				if (setPosRot) { t.position = pos; t.rotation = rot; }
				else if (parent != null && worldStays) { t.position = st.position; t.rotation = st.rotation; }
				else if (parent != null && t is RectTransform) ((RectTransform)t).anchoredPosition = ((RectTransform)st).anchoredPosition;
				if (parent == null || !parent._gameObject._isAsset) EngineLoop.MakeLive(clone);
				return (Object)map[original];
			}
			if (original is ScriptableObject)
			{
				var so = (ScriptableObject)New(original.GetType());
				map[original] = so;
				CopyFields(original, so, map, 0);
				FillSerialized(so);
				so.name = original.name + "(Clone)";
				so.Wake();
				return so;
			}
			var c = original.ShallowClone();
			c.name = original.name + "(Clone)";
			return c;
		}

		static GameObject Shell(GameObject src, Dictionary<object, object> map)
		{
			var g = new GameObject(src.name);
			g._activeSelf = src._activeSelf;
			g.layer = src.layer; g.tag = src.tag; g.isStatic = src.isStatic; g.hideFlags = src.hideFlags;
			map[src] = g;
			var st = src._transform;
			if (st is RectTransform) g.MakeRectTransform().CopyRectFrom((RectTransform)st);
			var t = g._transform;
			t._localPosition = st._localPosition; t._localRotation = st._localRotation; t._localScale = st._localScale;
			map[st] = t;
			foreach (var sc in src._components)
			{
				if (sc is Transform || sc._destroyed) continue;
				var c = (Component)New(sc.GetType());
				c._gameObject = g;
				g._components.Add(c);
				if (sc is Behaviour) ((Behaviour)c)._enabled = ((Behaviour)sc)._enabled;
				map[sc] = c;
			}
			foreach (var ch in st._children)
			{
				var cg = Shell(ch._gameObject, map);
				cg._transform._parent = t;
				t._children.Add(cg._transform);
			}
			return g;
		}

		internal static object New(Type t)
		{
			if (t.IsValueType) return Activator.CreateInstance(t);
			if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
				return Activator.CreateInstance(t, true);
			return RuntimeHelpers.GetUninitializedObject(t);
		}

		static bool IsGameType(Type t)
		{
			var n = t.Assembly.GetName().Name;
			return n != "UnityEngine" && n != "Plugins";
		}

		static bool IsEngineBase(Type t)
		{
			return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
				|| t == typeof(ScriptableObject) || typeof(Transform).IsAssignableFrom(t) || t == typeof(object) || t == typeof(ValueType);
		}

		// Unity's rule for a field of a game type: public or [SerializeField], not [NonSerialized], not readonly / const.
		internal static bool IsSerialized(FieldInfo f)
		{
			if (f.IsLiteral || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsStatic) return false;
			if (f.IsPublic) return true;
			foreach (var a in f.GetCustomAttributes(true)) if (a.GetType().Name == "SerializeField") return true;
			return false;
		}

		// As Unity's serializer: serialized fields of game types that are null get "" / empty arrays and lists /
		// new instances of [Serializable] classes (nested ones too, set or new, to a depth of 7).
		internal static void FillSerialized(object o, int depth = 0)
		{
			if (o == null || depth > 7) return;
			List<FieldInfo> fs;
			lock (s_fill)
				if (!s_fill.TryGetValue(o.GetType(), out fs))
				{
					s_fill[o.GetType()] = fs = new List<FieldInfo>();
					for (var t = o.GetType(); t != null && !IsEngineBase(t); t = t.BaseType)
						if (IsGameType(t))
							foreach (var f in t.GetFields(Fields))
								if (IsSerialized(f) && !f.FieldType.IsValueType) fs.Add(f);
				}
			foreach (var f in fs)
			{
				var have = f.GetValue(o);
				if (have != null && IsSerializableClass(have.GetType())) FillSerialized(have, depth + 1);
				if (have != null) continue;
				var v = Empty(f.FieldType);
				if (v == null) continue;
				if (!(v is string) && !(v is IEnumerable)) FillSerialized(v, depth + 1);
				f.SetValue(o, v);
			}
		}
		static readonly Dictionary<Type, List<FieldInfo>> s_fill = new Dictionary<Type, List<FieldInfo>>();

		static object Empty(Type t)
		{
			if (t == typeof(string)) return "";
			if (t.IsArray) return t.GetArrayRank() == 1 && Leaf(t.GetElementType()) ? Array.CreateInstance(t.GetElementType(), 0) : null;
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Leaf(t.GetGenericArguments()[0]) ? Activator.CreateInstance(t) : null;
			return IsSerializableClass(t) ? New(t) : null;
		}

		// A type Unity serializes as an array / list element.
		static bool Leaf(Type t)
		{
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
				|| (t.IsValueType && (t.Namespace == "UnityEngine" || t.IsDefined(typeof(SerializableAttribute), false))) || IsSerializableClass(t);
		}

		static bool IsSerializableClass(Type t)
		{
			return t.IsClass && !t.IsAbstract && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
				&& t.Assembly != typeof(object).Assembly && !t.IsGenericTypeDefinition && t.IsDefined(typeof(SerializableAttribute), false);
		}

		static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
		{
			for (var t = src.GetType(); t != null && !IsEngineBase(t); t = t.BaseType)
			{
				bool game = IsGameType(t);
				foreach (var f in t.GetFields(Fields))
				{
					if (f.IsLiteral || f.IsStatic) continue;
					if (game ? !IsSerialized(f) : typeof(Delegate).IsAssignableFrom(f.FieldType) || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
					var v = CopyValue(f.GetValue(src), game, map, depth + 1);
					if (v != Skip) f.SetValue(dst, v);
				}
			}
		}

		static readonly Dictionary<Type, bool> s_plain = new Dictionary<Type, bool>();
		// A value type with no reference inside: copied as is.
		static bool IsPlainStruct(Type t)
		{
			bool r;
			if (s_plain.TryGetValue(t, out r)) return r;
			s_plain[t] = true;
			r = true;
			foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				if (!(f.FieldType.IsPrimitive || f.FieldType.IsEnum || (f.FieldType.IsValueType && IsPlainStruct(f.FieldType)))) { r = false; break; }
			s_plain[t] = r;
			return r;
		}

		static object CopyValue(object v, bool game, Dictionary<object, object> map, int depth)
		{
			if (v == null) return null;
			var vt = v.GetType();
			var uo = v as Object;
			if (uo != null) { object m; return map.TryGetValue(uo, out m) ? m : uo; }
			if (vt.IsPrimitive || vt.IsEnum || v is string || v is decimal) return v;
			if (v is Delegate || vt.IsPointer) return Skip;
			if (vt.IsValueType)
			{
				// Such a struct is copied even on a game script's field when its type lacks
				// [Serializable]. Unity's serializer skips custom structs without that attribute,
				// so there the clone keeps the field's initial value.
				if (IsPlainStruct(vt)) return v;
				if (game && !vt.IsDefined(typeof(SerializableAttribute), false)) return Skip;
				CopyFields(v, v, map, depth);
				return v;
			}
			object done;
			// A class instance reached twice, or through a cycle, maps to a single copy here, so
			// shared references and cycles survive into the clone. Unity serializes plain
			// [Serializable] class fields inline, so each referring field gets its own separate
			// copy.
			if (map.TryGetValue(v, out done)) return done;
			if (depth > 12) return v;
			if (vt.IsArray)
			{
				var a = (Array)v;
				// Multidimensional arrays get a shallow Array.Clone here, and nested arrays or
				// lists are copied element by element. Unity serializes neither kind, so such
				// fields of a game script would not carry over to its clone.
				if (a.Rank != 1) return a.Clone();
				var et = vt.GetElementType();
				var na = Array.CreateInstance(et, a.Length);
				map[v] = na;
				for (int i = 0; i < a.Length; i++)
				{
					var e = CopyValue(a.GetValue(i), game, map, depth + 1);
					if (e != Skip) na.SetValue(e, i);
				}
				return na;
			}
			if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
			{
				var nl = (IList)Activator.CreateInstance(vt);
				map[v] = nl;
				foreach (var e in (IList)v)
				{
					var ce = CopyValue(e, game, map, depth + 1);
					if (ce != Skip) nl.Add(ce);
				}
				return nl;
			}
			if (vt.Assembly == typeof(object).Assembly) return Skip;
			if (game && !vt.IsDefined(typeof(SerializableAttribute), false)) return Skip;
			var n = New(vt);
			map[v] = n;
			CopyFields(v, n, map, depth);
			return n;
		}
	}
}
