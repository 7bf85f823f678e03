/*
 * Keeps a queue of pooled payline particles and runs them one after another, each on a randomly
 * built payline in the next of six colors. Start clears old children, fills the pool and launches
 * the first particle. Each particle's totally-done callback returns it to the pool and launches
 * the next, so one is always in flight.
 */
using System.Collections.Generic;
using UnityEngine;

public class PaylineParticleManager : MonoBehaviour
{
	public PaylineParticle _prefab;

	public Transform _t;

	private Queue<PaylineParticle> _pool = new Queue<PaylineParticle>();

	private Color[] _colors = new Color[6];

	private int _lastColor = -1;

	private void Start()
	{
		PaylineParticle[] componentsInChildren = GetComponentsInChildren<PaylineParticle>(includeInactive: true);
		foreach (PaylineParticle paylineParticle in componentsInChildren)
		{
			Object.DestroyImmediate(paylineParticle.gameObject);
		}
		// Ten clones of _prefab are parented under _t, stopped so they start idle, and queued.
		for (int j = 0; j < 10; j++)
		{
			PaylineParticle paylineParticle2 = Object.Instantiate(_prefab);
			paylineParticle2._t.parent = _t;
			paylineParticle2._t.position = Vector3.zero;
			paylineParticle2._t.localRotation = Quaternion.identity;
			paylineParticle2.name = "Payline Particle " + j;
			StartCoroutine(paylineParticle2.StopParticle());
			_pool.Enqueue(paylineParticle2);
		}
		componentsInChildren = GetComponentsInChildren<PaylineParticle>(includeInactive: true);
		foreach (PaylineParticle paylineParticle3 in componentsInChildren)
		{
			StartCoroutine(paylineParticle3.StopParticle());
			_pool.Enqueue(paylineParticle3);
		}
		_colors[0] = Color.blue;
		_colors[1] = Color.red;
		_colors[2] = Color.green;
		_colors[3] = Color.cyan;
		_colors[4] = Color.yellow;
		_colors[5] = Color.magenta;
		Test();
	}

	private PaylineParticle GetParticle()
	{
		// Queue.Dequeue throws when the pool is empty.
		return _pool.Dequeue();
	}

	private void StoreParticle(PaylineParticle ps)
	{
		_pool.Enqueue(ps);
	}

	private void ParticleSystemDone(PaylineParticle p)
	{
	}

	private void ParticleSystemTotallyDone(PaylineParticle p)
	{
		StoreParticle(p);
		Test();
	}

	private void Test()
	{
		PaylineParticle particle = GetParticle();
		_lastColor++;
		// Five random rows from 0 to 2 (the int overload of Random.Range excludes its max), one
		// run, and colors cycling from blue.
		particle.PlayParticle(new PaylineSymbolPositions(new int[5]
		{
			Random.Range(0, 3),
			Random.Range(0, 3),
			Random.Range(0, 3),
			Random.Range(0, 3),
			Random.Range(0, 3)
		}), ParticleSystemDone, ParticleSystemTotallyDone, 1, _colors[_lastColor % _colors.Length]);
	}
}
