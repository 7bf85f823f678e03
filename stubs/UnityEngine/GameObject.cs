// Stand-in of UnityEngine.GameObject: components, activation (OnEnable / OnDisable cascade), Find, messages.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> _components = new List<Component>();
		internal Transform _transform;
		internal bool _activeSelf = true;
		internal bool _isAsset;
		internal bool _dontDestroy;
		string _tag = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, null) { }
		public GameObject(string name, params Type[] components)
		{
			base.name = name;
			_isAsset = EngineLoop.AssetMode > 0;
			_transform = new Transform();
			_transform._gameObject = this;
			_components.Add(_transform);
			if (!_isAsset) EngineLoop.Register(this);
			if (components != null) foreach (var t in components) AddComponent(t);
		}

		public Transform transform { get { return _transform; } }
		public GameObject gameObject { get { return this; } }
		/// <summary>
		/// Any int is stored. Unity only accepts layers 0 to 31 and reports an error for other
		/// values.
		/// </summary>
		public int layer { get; set; }
		public bool isStatic { get; set; }
		/// <summary>
		/// Any string is accepted as a tag here. Unity throws when the tag is not defined in the
		/// project's tag list.
		/// </summary>
		public string tag { get { return _tag; } set { _tag = value ?? "Untagged"; } }
		/// <summary>
		/// Plain string comparison. Unity reports an error for an undefined tag, while here a
		/// misspelt tag silently gives false.
		/// </summary>
		public bool CompareTag(string tag) { return _tag == tag; }
		public Scene scene { get { return _isAsset ? default(Scene) : SceneManager.SceneOf(this); } }
		public bool activeSelf { get { return _activeSelf; } }
		public bool activeInHierarchy { get { return _activeSelf && (_transform._parent == null || _transform._parent._gameObject.activeInHierarchy); } }
		[Obsolete] public bool active { get { return activeInHierarchy; } set { SetActive(value); } }

		public void SetActive(bool value)
		{
			if (_activeSelf == value) return;
			bool was = activeInHierarchy;
			_activeSelf = value;
			if (was != activeInHierarchy && !_isAsset) EngineLoop.ActivationChanged(this, !was);
		}
		[Obsolete] public void SetActiveRecursively(bool state) { foreach (Transform t in _transform) t.gameObject.SetActiveRecursively(state); SetActive(state); }

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type componentType)
		{
			// Asking for a Transform returns the existing one. Unity refuses to add a second
			// Transform and returns null.
			if (componentType == typeof(Transform)) return _transform;
			if (componentType == typeof(RectTransform)) return MakeRectTransform();
			EngineLoop.AddRequired(this, componentType);
			var c = (Component)Activator.CreateInstance(componentType, true);
			c._gameObject = this;
			_components.Add(c);
			Cloner.FillSerialized(c);
			if (!_isAsset && activeInHierarchy) EngineLoop.Awaken(c);
			return c;
		}

		internal RectTransform MakeRectTransform()
		{
			var rt = _transform as RectTransform;
			if (rt != null) return rt;
			rt = new RectTransform();
			rt._gameObject = this;
			_transform.MoveTo(rt);
			_components[0] = rt;
			_transform = rt;
			return rt;
		}

		static bool Match(Component c, Type t) { return c != null && !c._destroyed && t.IsInstanceOfType(c); }

		public Component GetComponent(Type type) { foreach (var c in _components) if (Match(c, type)) return c; return null; }
		public T GetComponent<T>() { foreach (var c in _components) if (c is T && !c._destroyed) return (T)(object)c; return default(T); }
		public Component GetComponent(string type)
		{
			foreach (var c in _components) if (!c._destroyed && (c.GetType().Name == type || c.GetType().FullName == type)) return c;
			return null;
		}
		public Component[] GetComponents(Type type) { var l = new List<Component>(); foreach (var c in _components) if (Match(c, type)) l.Add(c); return l.ToArray(); }
		public T[] GetComponents<T>() { var l = new List<T>(); GetComponents(l); return l.ToArray(); }
		public void GetComponents<T>(List<T> results) { results.Clear(); foreach (var c in _components) if (c is T && !c._destroyed) results.Add((T)(object)c); }

		void Collect<T>(List<T> into, bool includeInactive, bool children, bool first)
		{
			if (!includeInactive && !activeInHierarchy) { if (children) return; }
			if (includeInactive || activeInHierarchy)
				foreach (var c in _components)
					if (c is T && !c._destroyed) { into.Add((T)(object)c); if (first) return; }
			if (children)
			{
				foreach (var ch in _transform._children.ToArray()) { ch._gameObject.Collect(into, includeInactive, true, first); if (first && into.Count > 0) return; }
			}
			else if (_transform._parent != null) _transform._parent._gameObject.Collect(into, includeInactive, false, first);
		}
		List<T> Search<T>(bool includeInactive, bool children, bool first) { var l = new List<T>(); Collect(l, includeInactive, children, first); return l; }
		List<Component> SearchT(Type t, bool includeInactive, bool children, bool first)
		{
			var l = new List<Component>();
			foreach (var c in Search<Component>(includeInactive, children, false)) { if (t.IsInstanceOfType(c)) { l.Add(c); if (first) break; } }
			return l;
		}

		public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }
		public Component GetComponentInChildren(Type type, bool includeInactive) { var l = SearchT(type, includeInactive, true, true); return l.Count > 0 ? l[0] : null; }
		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { var l = Search<T>(includeInactive, true, true); return l.Count > 0 ? l[0] : default(T); }
		public Component[] GetComponentsInChildren(Type type) { return SearchT(type, false, true, false).ToArray(); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive) { return SearchT(type, includeInactive, true, false).ToArray(); }
		public T[] GetComponentsInChildren<T>() { return Search<T>(false, true, false).ToArray(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return Search<T>(includeInactive, true, false).ToArray(); }
		public void GetComponentsInChildren<T>(List<T> results) { GetComponentsInChildren(false, results); }
		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); Collect(results, includeInactive, true, false); }
		public Component GetComponentInParent(Type type) { var l = SearchT(type, false, false, true); return l.Count > 0 ? l[0] : null; }
		public T GetComponentInParent<T>() { return GetComponentInParent<T>(false); }
		public T GetComponentInParent<T>(bool includeInactive) { var l = Search<T>(includeInactive, false, true); return l.Count > 0 ? l[0] : default(T); }

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			if (!EngineLoop.SendMessageTo(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
				EngineLoop.LogError("SendMessage " + methodName + " has no receiver!");
		}
		public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, object parameter) { BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			if (!Broadcast(methodName, parameter) && options == SendMessageOptions.RequireReceiver)
				EngineLoop.LogError("BroadcastMessage " + methodName + " has no receiver!");
		}
		bool Broadcast(string methodName, object parameter)
		{
			if (!activeInHierarchy) return false;
			bool any = EngineLoop.SendMessageTo(this, methodName, parameter);
			foreach (var ch in _transform._children.ToArray()) any |= ch._gameObject.Broadcast(methodName, parameter);
			return any;
		}

		public static GameObject Find(string name) { return EngineLoop.FindGameObject(name); }
		public static GameObject FindGameObjectWithTag(string tag) { var a = FindGameObjectsWithTag(tag); return a.Length > 0 ? a[0] : null; }
		/// <summary>
		/// Any tag gives a list, possibly empty, while Unity throws for a tag that is not defined.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			var l = new List<GameObject>();
			foreach (var g in EngineLoop.All.ToArray()) if (!g._destroyed && g._tag == tag && g.activeInHierarchy) l.Add(g);
			return l.ToArray();
		}
	}
}
