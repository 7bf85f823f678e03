// Stand-in of the core of UnityEngine.EventSystems: event data and the pointer down / up / click handler
// interfaces that EngineHost.Tap / Hold call (the UI widgets, e.g. Button, implement IPointerClickHandler).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler { }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

	public abstract class AbstractEventData
	{
		protected bool m_Used;
		public virtual bool used { get { return m_Used; } }
		public virtual void Use() { m_Used = true; }
		public virtual void Reset() { m_Used = false; }
	}

	public class BaseEventData : AbstractEventData
	{
		/// <summary>
		/// The event system argument is ignored here. Unity's BaseEventData keeps it and reads
		/// currentInputModule and selectedObject from it.
		/// </summary>
		public BaseEventData(EventSystem eventSystem) { }
	}

	public class PointerEventData : BaseEventData
	{
		public enum InputButton { Left = 0, Right = 1, Middle = 2 }

		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { eligibleForClick = false; }

		public GameObject pointerPress { get; set; }
		public List<GameObject> hovered = new List<GameObject>();
		public bool eligibleForClick { get; set; }
		public Vector2 position { get; set; }
		public Vector2 pressPosition { get; set; }
		public float clickTime { get; set; }
		public InputButton button { get; set; }
		public override string ToString() { return "<b>Position</b>: " + position + "\n<b>pointerPress</b>: " + pointerPress; }
	}
}
