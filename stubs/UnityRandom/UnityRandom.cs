// Stand-in for the UnityRandom asset (UnityRandom, namespaces URandom and NPack): NPack.MersenneTwister is a real MT19937 generator
// (a System.Random, so Next / NextDouble / NextSingle draw from it too); UnityRandom wraps one in its public
// _rand, with Range(min, max) drawing an int from min inclusive to max exclusive (the callers index arrays with it) and
// Value() a float in [0, 1]; ShuffleBagCollection<T> hands its items out in random order, refilling when emptied.
using System;
using System.Collections.Generic;

namespace NPack
{
	public class MersenneTwister : Random
	{
		const int N = 624, M = 397;
		readonly uint[] _mt = new uint[N];
		int _mti;

		public MersenneTwister() : this(Environment.TickCount) { }

		public MersenneTwister(int seed)
		{
			_mt[0] = (uint)seed;
			for (_mti = 1; _mti < N; _mti++) _mt[_mti] = 1812433253u * (_mt[_mti - 1] ^ (_mt[_mti - 1] >> 30)) + (uint)_mti;
		}

		public uint NextUInt32()
		{
			if (_mti >= N)
			{
				for (int k = 0; k < N; k++)
				{
					uint y = (_mt[k] & 0x80000000u) | (_mt[(k + 1) % N] & 0x7fffffffu);
					_mt[k] = _mt[(k + M) % N] ^ (y >> 1) ^ ((y & 1u) != 0 ? 0x9908b0dfu : 0u);
				}
				_mti = 0;
			}
			uint r = _mt[_mti++];
			r ^= r >> 11;
			r ^= (r << 7) & 0x9d2c5680u;
			r ^= (r << 15) & 0xefc60000u;
			return r ^ (r >> 18);
		}

		// From minValue inclusive to maxValue exclusive.
		public uint NextUInt32(uint minValue, uint maxValue)
		{
			if (maxValue <= minValue) return minValue;
			return minValue + (uint)(NextDouble() * (maxValue - minValue));
		}

		public override int Next() { return (int)(NextUInt32() >> 1); }
		public override int Next(int maxValue) { return maxValue <= 1 ? 0 : (int)(NextDouble() * maxValue); }
		public override int Next(int minValue, int maxValue) { return maxValue <= minValue ? minValue : minValue + (int)(NextDouble() * ((long)maxValue - minValue)); }
		public override double NextDouble() { return NextUInt32() * (1.0 / 4294967296.0); }
		public override float NextSingle() { return (float)(NextUInt32() >> 8) * (1f / 16777216f); }
		protected override double Sample() { return NextDouble(); }
	}
}

public class UnityRandom
{
	public NPack.MersenneTwister _rand;

	public UnityRandom() { _rand = new NPack.MersenneTwister(); }
	public UnityRandom(int seed) { _rand = new NPack.MersenneTwister(seed); }

	public int Range(int minValue, int maxValue) { return _rand.Next(minValue, maxValue); }
	public float Value() { return (float)(_rand.NextUInt32() * (1.0 / 4294967295.0)); }
}

namespace URandom
{
	public class ShuffleBagCollection<T>
	{
		readonly List<T> _data;
		readonly NPack.MersenneTwister _rand;
		int _cursor = -1;

		public ShuffleBagCollection(NPack.MersenneTwister rand) : this(0, rand) { }
		public ShuffleBagCollection(int initialCapacity, NPack.MersenneTwister rand)
		{
			_data = new List<T>(Math.Max(initialCapacity, 0));
			_rand = rand;
		}

		public int Size { get { return _data.Count; } }

		public void Add(T item) { Add(item, 1); }
		public void Add(T item, int amount)
		{
			for (int i = 0; i < amount; i++) _data.Add(item);
			_cursor = _data.Count - 1;
		}

		// A random item not handed out since the bag was last refilled.
		public T Next()
		{
			if (_data.Count == 0) return default(T);
			if (_cursor < 0) _cursor = _data.Count - 1;
			int grab = _rand.Next(0, _cursor + 1);
			T item = _data[grab];
			_data[grab] = _data[_cursor];
			_data[_cursor] = item;
			_cursor--;
			return item;
		}
	}
}
