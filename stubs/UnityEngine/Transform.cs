// Stand-in of UnityEngine.Transform: local position / rotation / scale, world values through the parent chain,
// the hierarchy (parent, children, sibling order, Find by name or path).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Keeps each transform's local values and works out world values by walking the _parent chain
	/// each time. SetParent is the one place that keeps _parent, the parent's _children list and
	/// the engine's root list in step. It also reports changes in activeInHierarchy to the engine,
	/// except for assets.
	/// </summary>
	public enum Space { World = 0, Self = 1 }

	public class Transform : Component, IEnumerable
	{
		internal Transform _parent;
		internal readonly List<Transform> _children = new List<Transform>();
		internal Vector3 _localPosition;
		internal Quaternion _localRotation = Quaternion.identity;
		internal Vector3 _localScale = Vector3.one;

		protected internal Transform() { }

		public Vector3 localPosition { get { return _localPosition; } set { _localPosition = value; } }
		public Quaternion localRotation { get { return _localRotation; } set { _localRotation = value; } }
		public Vector3 localScale { get { return _localScale; } set { _localScale = value; } }
		public Vector3 localEulerAngles { get { return _localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
		public Vector3 position
		{
			get { return _parent == null ? _localPosition : _parent.TransformPoint(_localPosition); }
			set { localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
		}
		public Quaternion rotation
		{
			get { return _parent == null ? _localRotation : _parent.rotation * _localRotation; }
			set { localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		/// <summary>
		/// Scales are multiplied component by component and rotations are ignored, so under a
		/// rotated parent with non-uniform scale this can differ from Unity's lossyScale.
		/// </summary>
		public Vector3 lossyScale { get { return _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale); } }
		public Vector3 right { get { return rotation * Vector3.right; } set { rotation = Quaternion.FromToRotation(Vector3.right, value); } }
		public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }
		public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
		public Matrix4x4 localToWorldMatrix { get { var m = Matrix4x4.TRS(_localPosition, _localRotation, _localScale); return _parent == null ? m : _parent.localToWorldMatrix * m; } }

		public Vector3 TransformPoint(Vector3 p)
		{
			for (var t = this; t != null; t = t._parent) p = t._localRotation * Vector3.Scale(p, t._localScale) + t._localPosition;
			return p;
		}
		public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			if (_parent != null) p = _parent.InverseTransformPoint(p);
			p = Quaternion.Inverse(_localRotation) * (p - _localPosition);
			return new Vector3(Div(p.x, _localScale.x), Div(p.y, _localScale.y), Div(p.z, _localScale.z));
		}
		public Vector3 InverseTransformPoint(float x, float y, float z) { return InverseTransformPoint(new Vector3(x, y, z)); }
		static float Div(float a, float b) { return b == 0f ? 0f : a / b; }
		public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
		public Vector3 TransformDirection(float x, float y, float z) { return TransformDirection(new Vector3(x, y, z)); }

		public void Translate(Vector3 translation) { Translate(translation, Space.Self); }
		public void Translate(Vector3 translation, Space relativeTo) { position += relativeTo == Space.World ? translation : TransformDirection(translation); }
		public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z), Space.Self); }
		public void Translate(float x, float y, float z, Space relativeTo) { Translate(new Vector3(x, y, z), relativeTo); }
		public void Translate(Vector3 translation, Transform relativeTo) { position += relativeTo != null ? relativeTo.TransformDirection(translation) : translation; }
		public void Rotate(Vector3 eulers) { Rotate(eulers, Space.Self); }
		public void Rotate(Vector3 eulers, Space relativeTo)
		{
			var q = Quaternion.Euler(eulers);
			if (relativeTo == Space.Self) localRotation = _localRotation * q;
			else rotation = q * rotation;
		}
		public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z), Space.Self); }
		public void Rotate(float x, float y, float z, Space relativeTo) { Rotate(new Vector3(x, y, z), relativeTo); }
		public void Rotate(Vector3 axis, float angle) { Rotate(axis, angle, Space.Self); }
		public void Rotate(Vector3 axis, float angle, Space relativeTo)
		{
			if (relativeTo == Space.Self) localRotation = _localRotation * Quaternion.AngleAxis(angle, axis);
			else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
		}
		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			var q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}
		public void LookAt(Transform target) { if (target != null) LookAt(target.position, Vector3.up); }
		public void LookAt(Transform target, Vector3 worldUp) { if (target != null) LookAt(target.position, worldUp); }
		public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
		public void LookAt(Vector3 worldPosition, Vector3 worldUp) { var d = worldPosition - position; if (d != Vector3.zero) rotation = Quaternion.LookRotation(d, worldUp); }

		public Transform parent { get { return _parent; } set { SetParent(value, true); } }
		public void SetParent(Transform p) { SetParent(p, true); }
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == _parent) return;
			for (var t = p; t != null; t = t._parent) if (t == this) return;
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			var rt = this as RectTransform;
			Vector2 ap = rt != null ? rt.anchoredPosition : Vector2.zero;
			bool wasActive = _gameObject.activeInHierarchy;
			if (_parent != null) _parent._children.Remove(this);
			else EngineLoop.RootChanged(_gameObject, false);
			_parent = p;
			if (p != null) p._children.Add(this);
			else EngineLoop.RootChanged(_gameObject, true);
			if (worldPositionStays)
			{
				position = pos; rotation = rot;
				var ps = _parent != null ? _parent.lossyScale : Vector3.one;
				localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			else if (rt != null) rt.anchoredPosition = ap;
			bool nowActive = _gameObject.activeInHierarchy;
			if (wasActive != nowActive && !_gameObject._isAsset) EngineLoop.ActivationChanged(_gameObject, nowActive);
		}

		public Transform root { get { var t = this; while (t._parent != null) t = t._parent; return t; } }
		public int childCount { get { return _children.Count; } }
		public Transform GetChild(int index)
		{
			if (index < 0 || index >= _children.Count) throw new UnityException("Transform child out of bounds");
			return _children[index];
		}
		public int GetSiblingIndex() { return _parent != null ? _parent._children.IndexOf(this) : EngineLoop.RootIndex(_gameObject); }

		public Transform Find(string n)
		{
			if (n == null) return null;
			var t = this;
			foreach (var part in n.Split('/'))
			{
				if (part == "") continue;
				Transform next = null;
				foreach (var c in t._children) if (c._gameObject.name == part) { next = c; break; }
				if (next == null) return null;
				t = next;
			}
			return t;
		}
		[Obsolete] public Transform FindChild(string n) { return Find(n); }

		/// <summary>
		/// The enumerator walks a copy of the children taken at the start, so children added or
		/// removed during a foreach are not seen; Unity's enumerator reads the live child list.
		/// </summary>
		public IEnumerator GetEnumerator() { return _children.ToArray().GetEnumerator(); }

		// Moves this transform's place in the hierarchy and its local values to a replacement (RectTransform).
		internal void MoveTo(Transform other)
		{
			other._localPosition = _localPosition; other._localRotation = _localRotation; other._localScale = _localScale;
			other._parent = _parent;
			if (_parent != null) _parent._children[_parent._children.IndexOf(this)] = other;
			foreach (var c in _children) { c._parent = other; other._children.Add(c); }
			_children.Clear();
			_parent = null;
		}
	}

	public class UnityException : Exception
	{
		public UnityException() { }
		public UnityException(string message) : base(message) { }
		public UnityException(string message, Exception inner) : base(message, inner) { }
	}
}
