// Part of the plain stand-in of the Unity engine: UnityEngine.EventSystems (EventSystem, EventTrigger, drag/drop/select handlers).
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
	public class UIBehaviour : MonoBehaviour
	{
		public virtual bool IsActive() { return isActiveAndEnabled; }
	}

	public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
	public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
	public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }
	public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }
	public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
	public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
	public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }

	// The host delivers taps straight to the tapped object's handlers; the EventSystem only keeps the selection.
	public class EventSystem : UIBehaviour
	{
		static EventSystem _current;
		GameObject _selected;
		public bool sendNavigationEvents = true;
		public int pixelDragThreshold = 10;

		public static EventSystem current
		{
			// Unlike Unity, whose current is simply the first enabled EventSystem or null, this
			// stub falls back to FindObjectOfType when none is set and caches the result.
			get { return _current != null ? _current : (_current = FindObjectOfType<EventSystem>()); }
			set { _current = value; }
		}
		public bool alreadySelecting { get; private set; }

		public void SetSelectedGameObject(GameObject selected) { SetSelectedGameObject(selected, null); }
		public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
		{
			// A nested call made from inside a select or deselect handler is dropped silently
			// here, while Unity logs an error. Handlers run on every component without checking
			// enabled or active state, which Unity's event dispatch does check.
			if (alreadySelecting || selected == _selected) return;
			alreadySelecting = true;
			var data = pointer ?? new BaseEventData(this);
			if (_selected != null) foreach (var h in _selected.GetComponents<IDeselectHandler>()) h.OnDeselect(data);
			_selected = selected;
			if (_selected != null) foreach (var h in _selected.GetComponents<ISelectHandler>()) h.OnSelect(data);
			alreadySelecting = false;
		}
		protected virtual void OnEnable() { if (_current == null) _current = this; }
		protected virtual void OnDisable() { if (_current == this) _current = null; }
	}

	public enum EventTriggerType { PointerEnter, PointerExit, PointerDown, PointerUp, PointerClick, Drag, Drop, Scroll, UpdateSelected, Select, Deselect, Move, InitializePotentialDrag, BeginDrag, EndDrag, Submit, Cancel }

	/// <summary>
	/// Unity's EventTrigger also handles UpdateSelected, Move, InitializePotentialDrag and Cancel.
	/// This stub has no such methods, so entries with those IDs never fire.
	/// </summary>
	public class EventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler,
		IBeginDragHandler, IDragHandler, IEndDragHandler, IDropHandler, IScrollHandler, ISelectHandler, IDeselectHandler, ISubmitHandler
	{
		[Serializable] public class TriggerEvent : UnityEvent<BaseEventData> { }
		[Serializable]
		public class Entry
		{
			public EventTriggerType eventID = EventTriggerType.PointerClick;
			public TriggerEvent callback = new TriggerEvent();
		}

		[SerializeField] List<Entry> m_Delegates;
		public List<Entry> triggers { get { return m_Delegates ?? (m_Delegates = new List<Entry>()); } set { m_Delegates = value; } }

		void Execute(EventTriggerType id, BaseEventData eventData)
		{
			foreach (var e in triggers.ToArray())
				if (e.eventID == id && e.callback != null) e.callback.Invoke(eventData);
		}
		public virtual void OnPointerEnter(PointerEventData eventData) { Execute(EventTriggerType.PointerEnter, eventData); }
		public virtual void OnPointerExit(PointerEventData eventData) { Execute(EventTriggerType.PointerExit, eventData); }
		public virtual void OnPointerDown(PointerEventData eventData) { Execute(EventTriggerType.PointerDown, eventData); }
		public virtual void OnPointerUp(PointerEventData eventData) { Execute(EventTriggerType.PointerUp, eventData); }
		public virtual void OnPointerClick(PointerEventData eventData) { Execute(EventTriggerType.PointerClick, eventData); }
		public virtual void OnBeginDrag(PointerEventData eventData) { Execute(EventTriggerType.BeginDrag, eventData); }
		public virtual void OnDrag(PointerEventData eventData) { Execute(EventTriggerType.Drag, eventData); }
		public virtual void OnEndDrag(PointerEventData eventData) { Execute(EventTriggerType.EndDrag, eventData); }
		public virtual void OnDrop(PointerEventData eventData) { Execute(EventTriggerType.Drop, eventData); }
		public virtual void OnScroll(PointerEventData eventData) { Execute(EventTriggerType.Scroll, eventData); }
		public virtual void OnSelect(BaseEventData eventData) { Execute(EventTriggerType.Select, eventData); }
		public virtual void OnDeselect(BaseEventData eventData) { Execute(EventTriggerType.Deselect, eventData); }
		public virtual void OnSubmit(BaseEventData eventData) { Execute(EventTriggerType.Submit, eventData); }
	}
}
