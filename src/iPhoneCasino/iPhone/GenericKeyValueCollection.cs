/*
 * A string-to-string dictionary with typed accessors for bool, int and enum values, each in three
 * forms. Get parses this[key] and throws when the key is missing or the text is invalid. TryGet
 * returns false for a missing key, and for bool and int also for text that does not parse.
 * GetOrDefault returns the given default whenever TryGet fails.
 */
using System;
using System.Collections.Generic;

public class GenericKeyValueCollection : Dictionary<string, string>
{
	public bool GetBool(string key)
	{
		return bool.Parse(this[key]);
	}

	public bool GetBoolOrDefault(string key, bool defaultValue)
	{
		bool value = defaultValue;
		// TryGetBool overwrites value with false, so returning defaultValue explicitly is what
		// keeps the default.
		if (TryGetBool(key, out value))
		{
			return value;
		}
		return defaultValue;
	}

	public bool TryGetBool(string key, out bool value)
	{
		value = false;
		string value2;
		return TryGetValue(key, out value2) && bool.TryParse(value2, out value);
	}

	public int GetInt(string key)
	{
		return int.Parse(this[key]);
	}

	public int GetIntOrDefault(string key, int defaultValue)
	{
		int value = defaultValue;
		if (TryGetInt(key, out value))
		{
			return value;
		}
		return defaultValue;
	}

	public bool TryGetInt(string key, out int value)
	{
		value = 0;
		string value2;
		return TryGetValue(key, out value2) && int.TryParse(value2, out value);
	}

	public TEnum GetEnum<TEnum>(string key) where TEnum : struct, IConvertible
	{
		Type typeFromHandle = typeof(TEnum);
		// The generic constraint also admits non-enum structs such as int, so whether TEnum is an
		// enum is checked at run time.
		if (!typeFromHandle.IsEnum)
		{
			throw new ArgumentException("TEnum must be an enumerated type");
		}
		return (TEnum)Enum.Parse(typeFromHandle, this[key]);
	}

	public TEnum GetEnumOrDefault<TEnum>(string key, TEnum defaultValue) where TEnum : struct, IConvertible
	{
		TEnum value = defaultValue;
		if (TryGetEnum(key, out value))
		{
			return value;
		}
		return defaultValue;
	}

	public bool TryGetEnum<TEnum>(string key, out TEnum value) where TEnum : struct, IConvertible
	{
		value = default(TEnum);
		Type typeFromHandle = typeof(TEnum);
		if (!typeFromHandle.IsEnum)
		{
			return false;
		}
		string value2;
		if (!TryGetValue(key, out value2))
		{
			return false;
		}
		// Enum.Parse is case-sensitive and also accepts numeric text, so "2" gives value 2 even if
		// no member has it. Text that is neither a name nor a number throws.
		value = (TEnum)Enum.Parse(typeFromHandle, value2);
		return true;
	}

	public void Add<TValue>(string key, TValue value)
	{
		Add(key, value.ToString());
	}

	public void Set<TValue>(string key, TValue value)
	{
		// Overwrites any existing entry with the value's ToString text.
		this[key] = value.ToString();
	}
}
