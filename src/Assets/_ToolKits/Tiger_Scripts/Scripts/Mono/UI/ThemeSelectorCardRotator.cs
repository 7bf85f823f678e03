using UnityEngine;
using System.Collections.Generic;

// Turns a lobby card's art around its vertical axis every few seconds; cards take turns by _index out of _total.
// While the lobby scrolls fast the card stays still.
public class ThemeSelectorCardRotator : MonoBehaviour
{
	public int _index;
	public int _total = 1;
	public UITileNew tile;
	public float _period = 8f;
	public float _turnTime = 0.6f;

	private List<Transform> _parts = new List<Transform>();
	private float _time;

	public void FillArrays(GameObject card)
	{
		_parts.Clear();
		for (int i = 0; i < card.transform.childCount; i++)
		{
			_parts.Add(card.transform.GetChild(i));
		}
	}

	public void ResetState()
	{
		_time = -_period * _index / Mathf.Max(1, _total);
		SetAngle(0f);
	}

	void Update()
	{
		UILobby lobby = UILobby.instance;
		if (lobby != null && lobby._speed > lobby._movementSettings._thresholdForHighSpeedClicks)
		{
			return;
		}
		_time += Time.deltaTime;
		if (_time >= _period)
		{
			_time -= _period;
		}
		SetAngle(_time > 0f && _time < _turnTime ? 360f * _time / _turnTime : 0f);
	}

	private void SetAngle(float angle)
	{
		foreach (Transform part in _parts)
		{
			if (part != null)
			{
				part.localRotation = Quaternion.Euler(0f, angle, 0f);
			}
		}
	}
}
