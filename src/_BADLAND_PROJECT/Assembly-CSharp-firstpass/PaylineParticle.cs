/*
 * Moves a set of particle emitters along a payline's positions, emitting one particle per system
 * each frame, repeats the path runs times, then stops. PlayParticle must be called first, because
 * Update reads the payline it sets. StopParticle ends the effect and reports through the
 * totally-done callback.
 */
using System;
using System.Collections;
using UnityEngine;

public class PaylineParticle : MonoBehaviour
{
	private const float MAX_SPEED = 2000f;

	public PaylineSymbolPositions _payline;

	public ParticleSystem[] _p;

	public Transform _t;

	private int _runsLeft;

	private int _currentTarget;

	private bool _enabled = true;

	private event Action<PaylineParticle> _done;

	private event Action<PaylineParticle> _totallyDone;

	public void PlayParticle(PaylineSymbolPositions payline, Action<PaylineParticle> done, Action<PaylineParticle> totallyDone, int runs, Color c)
	{
		_payline = payline;
		_t.position = _payline._positions[0];
		_currentTarget = 1;
		_t.LookAt(_payline._positions[_currentTarget]);
		_done = done;
		_totallyDone = totallyDone;
		_runsLeft = runs;
		ParticleSystem[] p = _p;
		foreach (ParticleSystem particleSystem in p)
		{
			particleSystem.startColor = c;
			particleSystem.Simulate(0.0001f);
			particleSystem.Play();
		}
		_enabled = true;
		base.enabled = true;
	}

	public IEnumerator StopParticle()
	{
		_enabled = false;
		if (_payline != null)
		{
			// Waits one particle lifetime so particles already emitted can finish before the
			// systems stop; without a payline the stop is immediate.
			yield return new WaitForSeconds(_p[0].startLifetime);
		}
		ParticleSystem[] p = _p;
		foreach (ParticleSystem ps in p)
		{
			ps.Stop();
		}
		base.enabled = false;
		if (this._totallyDone != null)
		{
			this._totallyDone(this);
		}
	}

	private void Update()
	{
		if (!_enabled)
		{
			return;
		}
		ParticleSystem[] p = _p;
		foreach (ParticleSystem particleSystem in p)
		{
			particleSystem.Emit(1);
		}
		// Moves at 2000 units per second. MoveTowards lands exactly on the target, so the equality
		// test below is reached.
		_t.localPosition = Vector3.MoveTowards(_t.localPosition, _payline._positions[_currentTarget], 2000f * Time.deltaTime);
		if (_t.localPosition == _payline._positions[_currentTarget])
		{
			_currentTarget++;
			if (_currentTarget >= _payline._positions.Length)
			{
				// With runs 1, the first pass ends the effect. StopParticle runs synchronously up
				// to its wait, so emission has already stopped when _done fires.
				_runsLeft--;
				if (_runsLeft > 0)
				{
					_t.localPosition = _payline._positions[0];
					_currentTarget = 1;
					_t.LookAt(_payline._positions[_currentTarget]);
				}
				else
				{
					StartCoroutine(StopParticle());
					_done(this);
				}
			}
			else
			{
				_t.LookAt(_payline._positions[_currentTarget]);
			}
		}
	}
}
