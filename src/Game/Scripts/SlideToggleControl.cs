using UnityEngine;
using UnityEngine.EventSystems;
using System;

// An on/off switch: a tap flips it and tells _onToggle; the knob slides between _offPos and _onPos.
public class SlideToggleControl : MonoBehaviour, IPointerClickHandler
{
	public Transform _knob;
	public Vector3 _onPos;
	public Vector3 _offPos;
	public GameObject _onArt;
	public GameObject _offArt;

	public bool _state;
	public event Action<bool> _onToggle;

	public void OnPointerClick(PointerEventData eventData)
	{
		SetState(!_state, false, false);
	}

	public void SetState(bool state, bool immediate, bool silent)
	{
		_state = state;
		if (_knob != null)
		{
			_knob.localPosition = state ? _onPos : _offPos;
		}
		if (_onArt != null)
		{
			_onArt.SetActive(state);
		}
		if (_offArt != null)
		{
			_offArt.SetActive(!state);
		}
		if (!silent && _onToggle != null)
		{
			_onToggle(state);
		}
	}
}
