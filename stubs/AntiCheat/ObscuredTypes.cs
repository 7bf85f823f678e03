// Stand-in for Anti-Cheat Toolkit's ObscuredTypes (Code Stage): values kept XOR-ed with a crypto key (each value keeps
// the key it was made with, so SetNewCryptoKey never changes stored values); they convert implicitly to and from the
// plain type, support ++ / -- (other arithmetic and comparisons go through the plain type), format like the plain
// type, and serialize through Newtonsoft.Json (so JsonFx too) as their plain value.
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	internal interface IObscured { object Plain { get; } }

	internal sealed class ObscuredConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType) { return typeof(IObscured).IsAssignableFrom(objectType); }

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) { serializer.Serialize(writer, ((IObscured)value).Plain); }

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			Type plainType = objectType == typeof(ObscuredString) ? typeof(string)
				: Array.Find(objectType.GetMethods(), m => m.Name == "op_Implicit" && m.ReturnType != objectType).ReturnType;
			if (reader.TokenType == JsonToken.Null && plainType.IsValueType) return Activator.CreateInstance(objectType);
			object plain = serializer.Deserialize(reader, plainType);
			return objectType.GetMethod("op_Implicit", new[] { plainType }).Invoke(null, new[] { plain });
		}
	}

	[Serializable, JsonConverter(typeof(ObscuredConverter))]
	public struct ObscuredInt : IEquatable<ObscuredInt>, IComparable<ObscuredInt>, IComparable, IFormattable, IObscured
	{
		static int _cryptoKey = 444444;
		/// <summary>
		/// Only the key and the XOR-ed value are stored, in this struct and in each other obscured
		/// type below. The toolkit's types also keep a plain fake copy that its cheating detector
		/// compares against, so this stub has no copy and detects no tampering.
		/// </summary>
		[SerializeField] int currentCryptoKey;
		[SerializeField] int hiddenValue;

		ObscuredInt(int value) { currentCryptoKey = _cryptoKey; hiddenValue = value ^ currentCryptoKey; }

		public static void SetNewCryptoKey(int newKey) { _cryptoKey = newKey; }

		int Value { get { return hiddenValue ^ currentCryptoKey; } }
		object IObscured.Plain { get { return Value; } }

		public static implicit operator ObscuredInt(int value) { return new ObscuredInt(value); }
		public static implicit operator int(ObscuredInt value) { return value.Value; }
		public static ObscuredInt operator ++(ObscuredInt v) { return new ObscuredInt(v.Value + 1); }
		public static ObscuredInt operator --(ObscuredInt v) { return new ObscuredInt(v.Value - 1); }

		public bool Equals(ObscuredInt other) { return Value.Equals(other.Value); }
		public override bool Equals(object obj) { return obj is ObscuredInt o ? Equals(o) : obj is int p && Value.Equals(p); }
		public override int GetHashCode() { return Value.GetHashCode(); }
		public int CompareTo(ObscuredInt other) { return Value.CompareTo(other.Value); }
		public int CompareTo(object obj) { return obj is ObscuredInt o ? CompareTo(o) : Value.CompareTo(obj); }
		public override string ToString() { return Value.ToString(); }
		public string ToString(string format) { return Value.ToString(format); }
		public string ToString(IFormatProvider provider) { return Value.ToString(provider); }
		public string ToString(string format, IFormatProvider provider) { return Value.ToString(format, provider); }
	}

	[Serializable, JsonConverter(typeof(ObscuredConverter))]
	public struct ObscuredLong : IEquatable<ObscuredLong>, IComparable<ObscuredLong>, IComparable, IFormattable, IObscured
	{
		static long _cryptoKey = 444444;
		[SerializeField] long currentCryptoKey;
		[SerializeField] long hiddenValue;

		ObscuredLong(long value) { currentCryptoKey = _cryptoKey; hiddenValue = value ^ currentCryptoKey; }

		public static void SetNewCryptoKey(long newKey) { _cryptoKey = newKey; }

		long Value { get { return hiddenValue ^ currentCryptoKey; } }
		object IObscured.Plain { get { return Value; } }

		public static implicit operator ObscuredLong(long value) { return new ObscuredLong(value); }
		public static implicit operator long(ObscuredLong value) { return value.Value; }
		public static ObscuredLong operator ++(ObscuredLong v) { return new ObscuredLong(v.Value + 1); }
		public static ObscuredLong operator --(ObscuredLong v) { return new ObscuredLong(v.Value - 1); }

		public bool Equals(ObscuredLong other) { return Value.Equals(other.Value); }
		public override bool Equals(object obj) { return obj is ObscuredLong o ? Equals(o) : obj is long p && Value.Equals(p); }
		public override int GetHashCode() { return Value.GetHashCode(); }
		public int CompareTo(ObscuredLong other) { return Value.CompareTo(other.Value); }
		public int CompareTo(object obj) { return obj is ObscuredLong o ? CompareTo(o) : Value.CompareTo(obj); }
		public override string ToString() { return Value.ToString(); }
		public string ToString(string format, IFormatProvider provider) { return Value.ToString(format, provider); }
	}

	[Serializable, JsonConverter(typeof(ObscuredConverter))]
	public struct ObscuredULong : IEquatable<ObscuredULong>, IComparable<ObscuredULong>, IComparable, IFormattable, IObscured
	{
		static ulong _cryptoKey = 444444;
		[SerializeField] ulong currentCryptoKey;
		[SerializeField] ulong hiddenValue;

		ObscuredULong(ulong value) { currentCryptoKey = _cryptoKey; hiddenValue = value ^ currentCryptoKey; }

		public static void SetNewCryptoKey(ulong newKey) { _cryptoKey = newKey; }

		ulong Value { get { return hiddenValue ^ currentCryptoKey; } }
		object IObscured.Plain { get { return Value; } }

		public static implicit operator ObscuredULong(ulong value) { return new ObscuredULong(value); }
		public static implicit operator ulong(ObscuredULong value) { return value.Value; }
		public static ObscuredULong operator ++(ObscuredULong v) { return new ObscuredULong(v.Value + 1); }
		public static ObscuredULong operator --(ObscuredULong v) { return new ObscuredULong(v.Value - 1); }

		public bool Equals(ObscuredULong other) { return Value.Equals(other.Value); }
		public override bool Equals(object obj) { return obj is ObscuredULong o ? Equals(o) : obj is ulong p && Value.Equals(p); }
		public override int GetHashCode() { return Value.GetHashCode(); }
		public int CompareTo(ObscuredULong other) { return Value.CompareTo(other.Value); }
		public int CompareTo(object obj) { return obj is ObscuredULong o ? CompareTo(o) : Value.CompareTo(obj); }
		public override string ToString() { return Value.ToString(); }
		public string ToString(string format, IFormatProvider provider) { return Value.ToString(format, provider); }
	}

	[Serializable, JsonConverter(typeof(ObscuredConverter))]
	public struct ObscuredFloat : IEquatable<ObscuredFloat>, IComparable<ObscuredFloat>, IComparable, IFormattable, IObscured
	{
		static int _cryptoKey = 444444;
		[SerializeField] int currentCryptoKey;
		[SerializeField] int hiddenValue;

		ObscuredFloat(float value) { currentCryptoKey = _cryptoKey; hiddenValue = BitConverter.SingleToInt32Bits(value) ^ currentCryptoKey; }

		public static void SetNewCryptoKey(float newKey) { _cryptoKey = (int)newKey; }

		float Value { get { return BitConverter.Int32BitsToSingle(hiddenValue ^ currentCryptoKey); } }
		object IObscured.Plain { get { return Value; } }

		public static implicit operator ObscuredFloat(float value) { return new ObscuredFloat(value); }
		public static implicit operator float(ObscuredFloat value) { return value.Value; }
		public static ObscuredFloat operator ++(ObscuredFloat v) { return new ObscuredFloat(v.Value + 1); }
		public static ObscuredFloat operator --(ObscuredFloat v) { return new ObscuredFloat(v.Value - 1); }

		public bool Equals(ObscuredFloat other) { return Value.Equals(other.Value); }
		public override bool Equals(object obj) { return obj is ObscuredFloat o ? Equals(o) : obj is float p && Value.Equals(p); }
		public override int GetHashCode() { return Value.GetHashCode(); }
		public int CompareTo(ObscuredFloat other) { return Value.CompareTo(other.Value); }
		public int CompareTo(object obj) { return obj is ObscuredFloat o ? CompareTo(o) : Value.CompareTo(obj); }
		public override string ToString() { return Value.ToString(); }
		public string ToString(string format) { return Value.ToString(format); }
		public string ToString(IFormatProvider provider) { return Value.ToString(provider); }
		public string ToString(string format, IFormatProvider provider) { return Value.ToString(format, provider); }
	}

	[Serializable, JsonConverter(typeof(ObscuredConverter))]
	public struct ObscuredDouble : IEquatable<ObscuredDouble>, IComparable<ObscuredDouble>, IComparable, IFormattable, IObscured
	{
		static long _cryptoKey = 444444;
		[SerializeField] long currentCryptoKey;
		[SerializeField] long hiddenValue;

		ObscuredDouble(double value) { currentCryptoKey = _cryptoKey; hiddenValue = BitConverter.DoubleToInt64Bits(value) ^ currentCryptoKey; }

		public static void SetNewCryptoKey(long newKey) { _cryptoKey = newKey; }

		double Value { get { return BitConverter.Int64BitsToDouble(hiddenValue ^ currentCryptoKey); } }
		object IObscured.Plain { get { return Value; } }

		public static implicit operator ObscuredDouble(double value) { return new ObscuredDouble(value); }
		public static implicit operator double(ObscuredDouble value) { return value.Value; }
		public static ObscuredDouble operator ++(ObscuredDouble v) { return new ObscuredDouble(v.Value + 1); }
		public static ObscuredDouble operator --(ObscuredDouble v) { return new ObscuredDouble(v.Value - 1); }

		public bool Equals(ObscuredDouble other) { return Value.Equals(other.Value); }
		public override bool Equals(object obj) { return obj is ObscuredDouble o ? Equals(o) : obj is double p && Value.Equals(p); }
		public override int GetHashCode() { return Value.GetHashCode(); }
		public int CompareTo(ObscuredDouble other) { return Value.CompareTo(other.Value); }
		public int CompareTo(object obj) { return obj is ObscuredDouble o ? CompareTo(o) : Value.CompareTo(obj); }
		public override string ToString() { return Value.ToString(); }
		public string ToString(string format) { return Value.ToString(format); }
		public string ToString(IFormatProvider provider) { return Value.ToString(provider); }
		public string ToString(string format, IFormatProvider provider) { return Value.ToString(format, provider); }
	}

	[Serializable, JsonConverter(typeof(ObscuredConverter))]
	public sealed class ObscuredString : IEquatable<ObscuredString>, IObscured
	{
		static string _cryptoKey = "4441";
		[SerializeField] string currentCryptoKey;
		[SerializeField] char[] hiddenValue;

		ObscuredString(string value) { currentCryptoKey = _cryptoKey; hiddenValue = Xor(value.ToCharArray(), currentCryptoKey); }

		public static void SetNewCryptoKey(string newKey) { _cryptoKey = string.IsNullOrEmpty(newKey) ? "4441" : newKey; }

		static char[] Xor(char[] chars, string key)
		{
			var r = new char[chars.Length];
			for (int i = 0; i < chars.Length; i++) r[i] = (char)(chars[i] ^ key[i % key.Length]);
			return r;
		}

		string Value { get { return new string(Xor(hiddenValue, currentCryptoKey)); } }
		object IObscured.Plain { get { return Value; } }

		public static implicit operator ObscuredString(string value) { return value == null ? null : new ObscuredString(value); }
		public static implicit operator string(ObscuredString value) { return value == null ? null : value.Value; }
		public static bool operator ==(ObscuredString a, ObscuredString b) { return (string)a == (string)b; }
		public static bool operator !=(ObscuredString a, ObscuredString b) { return (string)a != (string)b; }

		public bool Equals(ObscuredString other) { return other != null && Value == other.Value; }
		public override bool Equals(object obj) { return obj is ObscuredString o ? Equals(o) : obj is string s && Value == s; }
		public override int GetHashCode() { return Value.GetHashCode(); }
		public override string ToString() { return Value; }
	}
}
