/*
 * Slides a panel from an offset position to its rest position, holds it there, then slides it
 * back. Awake records the rest position and parks the panel at the offset. Show and Hide only
 * reset the timer and direction, and Update moves the panel every frame. Every slider joins a
 * shared static list so HideAllSliders can reach all of them, and OnDestroy removes it.
 */
using System.Collections.Generic;
using UnityEngine;

// A message panel that slides in over the slot machine for a while: free spins won, the first-match tutorial,
// or "the bet cannot change now". Each kind registers itself as its static instance.
public class SliderOutOfBoosts : MonoBehaviour
{
	public enum SliderType
	{
		FreeSpin,
		MatchTutorial,
		NoBetChange,
	}

	public static SliderOutOfBoosts instanceFreeSpin;
	public static SliderOutOfBoosts instanceMatchTutorial;
	public static SliderOutOfBoosts instanceNoBetChange;

	private static List<SliderOutOfBoosts> _sliders = new List<SliderOutOfBoosts>();

	public SliderType _type;
	public Transform _panel;
	public Vector3 _hiddenOffset = new Vector3(0f, -300f, 0f);
	public float _slideTime = 0.3f;
	public float _showTime = 3f;

	private Vector3 _shownPos;
	private float _time;
	private bool _showing;

	private void Awake()
	{
		switch (_type)
		{
			case SliderType.FreeSpin:
				instanceFreeSpin = this;
				break;
			case SliderType.MatchTutorial:
				instanceMatchTutorial = this;
				break;
			case SliderType.NoBetChange:
				instanceNoBetChange = this;
				break;
		}
		_sliders.Add(this);
		if (_panel == null)
		{
			_panel = transform;
		}
		// The panel's position at Awake counts as its shown position, and every later move is
		// relative to it.
		_shownPos = _panel.localPosition;
		_panel.localPosition = _shownPos + _hiddenOffset;
	}

	private void OnDestroy()
	{
		_sliders.Remove(this);
	}

	public static void HideAllSliders(bool immediately)
	{
		foreach (SliderOutOfBoosts slider in _sliders)
		{
			slider.Hide(immediately);
		}
	}

	public void Show()
	{
		gameObject.SetActive(true);
		_showing = true;
		_time = 0f;
	}

	public void Hide(bool immediately = false)
	{
		if (!_showing && !immediately)
		{
			return;
		}
		_showing = false;
		// Setting the timer to the full slide time gives t = 1 in Update, so the panel stays
		// hidden. Otherwise the timer restarts and the panel slides out from the shown position,
		// even if it was still sliding in.
		_time = immediately ? _slideTime : 0f;
		if (immediately && _panel != null)
		{
			_panel.localPosition = _shownPos + _hiddenOffset;
		}
	}

	private void Update()
	{
		_time += Time.deltaTime;
		// With the defaults (0.3 s slide, 3 s show), t = 0.5 at 0.15 s puts the panel halfway. At
		// 3.3 s the panel starts sliding out.
		float t = _slideTime > 0f ? Mathf.Clamp01(_time / _slideTime) : 1f;
		_panel.localPosition = _showing ? Vector3.Lerp(_shownPos + _hiddenOffset, _shownPos, t) : Vector3.Lerp(_shownPos, _shownPos + _hiddenOffset, t);
		if (_showing && _time >= _slideTime + _showTime)
		{
			Hide();
		}
	}
}
