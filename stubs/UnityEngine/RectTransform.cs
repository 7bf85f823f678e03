// Stand-in of UnityEngine.RectTransform: anchors, pivot and size in the parent's rect; localPosition stays the truth
// (anchoredPosition is derived from it and the anchor point in the parent rect).
using System;

namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
		Vector2 _anchorMin = new Vector2(0.5f, 0.5f), _anchorMax = new Vector2(0.5f, 0.5f), _pivot = new Vector2(0.5f, 0.5f);
		Vector2 _sizeDelta = new Vector2(100f, 100f);

		public RectTransform() { }

		Rect ParentRect { get { var p = _parent as RectTransform; return p != null ? p.rect : new Rect(0, 0, 0, 0); } }
		Vector2 AnchorRef
		{
			get
			{
				var pr = ParentRect;
				var a = _anchorMin + Vector2.Scale(_anchorMax - _anchorMin, _pivot);
				return pr.min + Vector2.Scale(pr.size, a);
			}
		}
		public Vector2 anchorMin { get { return _anchorMin; } set { var ap = anchoredPosition; _anchorMin = value; anchoredPosition = ap; } }
		public Vector2 anchorMax { get { return _anchorMax; } set { var ap = anchoredPosition; _anchorMax = value; anchoredPosition = ap; } }
		public Vector2 pivot { get { return _pivot; } set { var ap = anchoredPosition; _pivot = value; anchoredPosition = ap; } }
		public Vector2 sizeDelta { get { return _sizeDelta; } set { _sizeDelta = value; } }
		public Vector2 anchoredPosition
		{
			get { return (Vector2)_localPosition - AnchorRef; }
			set { var r = AnchorRef; localPosition = new Vector3(value.x + r.x, value.y + r.y, _localPosition.z); }
		}
		public Rect rect
		{
			get
			{
				var size = _sizeDelta + Vector2.Scale(ParentRect.size, _anchorMax - _anchorMin);
				return new Rect(-_pivot.x * size.x, -_pivot.y * size.y, size.x, size.y);
			}
		}
		public Vector2 offsetMin
		{
			get { return anchoredPosition - Vector2.Scale(_sizeDelta, _pivot); }
			set { var d = value - offsetMin; _sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - _pivot); }
		}
		public Vector2 offsetMax
		{
			get { return anchoredPosition + Vector2.Scale(_sizeDelta, Vector2.one - _pivot); }
			set { var d = value - offsetMax; _sizeDelta += d; anchoredPosition += Vector2.Scale(d, _pivot); }
		}

		internal void CopyRectFrom(RectTransform o)
		{
			_anchorMin = o._anchorMin; _anchorMax = o._anchorMax; _pivot = o._pivot; _sizeDelta = o._sizeDelta;
		}
		internal void SetRectRaw(Vector2 anchorMin, Vector2 anchorMax, Vector2 pivot, Vector2 sizeDelta)
		{
			_anchorMin = anchorMin; _anchorMax = anchorMax; _pivot = pivot; _sizeDelta = sizeDelta;
		}
	}
}
