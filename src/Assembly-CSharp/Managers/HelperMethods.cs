/*
 * Static helpers shared across the game: device and platform lookups, a delayed call run on
 * Brain's coroutines, recursive layer changes, shuffling, enum and JSON parsing, short number
 * text, rect unions and UTF-8 conversion. The AppendSpecial overloads and HashText give dates and
 * formattable values a culture-independent text, so the same data makes the same hash input on
 * every device; GetValidatingMessageHash hashes a json's UTF-8 bytes and keeps only a prefix of
 * the result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using JsonFx.Json;
using UnityEngine;

// Small shared helpers of the game: device info, parsing, number text, layers, and the text that message hashes are made of.
public static class HelperMethods
{
	/// <summary>
	/// Shared separator arrays for string.Split; readonly fixes only the reference, so changing an
	/// element would change every caller's split.
	/// </summary>
	public static readonly char[] SPLIT_COMMA = { ',' };
	public static readonly char[] SPLIT_STAR = { '*' };
	public static readonly char[] SPLIT_COMMA_OR_SPACE = { ',', ' ' };
	/// <summary>
	/// "\r\n" comes first so that, where separators overlap, Split takes it as one break rather
	/// than two.
	/// </summary>
	public static readonly string[] SPLIT_NEWLINES = { "\r\n", "\n", "\r" };

	/// <summary>
	/// The index is how many factors of 1000 were divided out; past trillions the suffix stays "T"
	/// and the whole part grows.
	/// </summary>
	private static readonly string[] SHORT_NUMBER_SUFFIXES = { "", "K", "M", "B", "T" };
	private const string HASH_DATE_FORMAT = "yyyy-MM-dd'T'HH:mm:ss";

	public static string DeviceId
	{
		get { return SystemInfo.deviceUniqueIdentifier; }
	}

	// The platform name the asset bundles and their manifests are built for.
	public static string Platform
	{
		get
		{
			switch (Application.platform)
			{
				case RuntimePlatform.Android: return "Android";
				case RuntimePlatform.IPhonePlayer: return "iOS";
				default: return "Standalone";
			}
		}
	}

	public static string OperatingSystem
	{
		get { return SystemInfo.operatingSystem; }
	}

	// The id of the slot machine being played, "lobby" when none is.
	public static string CurrentSlotMachineName
	{
		get
		{
			SlotMachine machine = SlotMachine.instance;
			// Also "lobby" when the machine exists but is disabled or has no model.
			return machine != null && machine.enabled && machine._model != null ? machine._id : "lobby";
		}
	}

	public static void CallAfterDelay(Action action, float delay)
	{
		// The coroutine runs on Brain.instance, so if that object is destroyed or deactivated
		// first, the action is never called.
		Brain.instance.StartCoroutine(CallAfterDelayCor(action, delay));
	}

	private static IEnumerator CallAfterDelayCor(Action action, float delay)
	{
		yield return new WaitForSeconds(delay);
		if (action != null)
		{
			action();
		}
	}

	public static void ChangeLayer(GameObject go, string layerName, bool recursive = true)
	{
		// NameToLayer gives -1 for an unknown name, which the range check in the other overload
		// logs and rejects.
		ChangeLayer(go, LayerMask.NameToLayer(layerName), recursive);
	}

	public static void ChangeLayer(GameObject go, int layer, bool recursive = true)
	{
		if (go == null)
		{
			return;
		}
		if (layer < 0 || layer > 31)
		{
			FC.Debug.LogError("ChangeLayer: no such layer " + layer + " for " + go.name);
			return;
		}
		go.layer = layer;
		if (recursive)
		{
			Transform t = go.transform;
			for (int i = 0; i < t.childCount; i++)
			{
				ChangeLayer(t.GetChild(i).gameObject, layer, true);
			}
		}
	}

	public static void ChangeLayersRecursively(Transform t, string layerName)
	{
		if (t != null)
		{
			ChangeLayer(t.gameObject, layerName, true);
		}
	}

	public static void Shuffle<T>(IList<T> list)
	{
		// Fisher-Yates: walks down from the last index and swaps each one with a random index from
		// 0 to i (Range's int max is exclusive, hence i + 1), using Unity's global random state;
		// lists of zero or one element stay as they are.
		for (int i = list.Count - 1; i > 0; i--)
		{
			int j = UnityEngine.Random.Range(0, i + 1);
			T tmp = list[i];
			list[i] = list[j];
			list[j] = tmp;
		}
	}

	// Modulo that is never negative (reel positions wrap around).
	public static int Mod(int value, int length)
	{
		// C# % keeps the dividend's sign, so Mod(-1, 5) gives -1 % 5 = -1, then -1 + 5 = 4; a
		// length of 0 throws.
		int r = value % length;
		return r < 0 ? r + length : r;
	}

	public static T ParseJson<T>(this string json)
	{
		return JsonReader.Deserialize<T>(json);
	}

	// Only the enum's named members parse.
	public static bool TryParseEnum<T>(string value, out T result, bool ignoreCase) where T : struct
	{
		// Enum.TryParse also accepts numeric text, which is why text starting with a digit or '-'
		// is turned away first; result is reset to default on failure.
		if (!string.IsNullOrEmpty(value) && !char.IsDigit(value[0]) && value[0] != '-' && Enum.TryParse<T>(value.Trim(), ignoreCase, out result))
		{
			return true;
		}
		result = default(T);
		return false;
	}

	public static T ParseEnum<T>(string value, bool ignoreCase) where T : struct
	{
		T result;
		if (!TryParseEnum(value, out result, ignoreCase))
		{
			throw new ArgumentException("'" + value + "' is not a " + typeof(T).Name);
		}
		return result;
	}

	public static double ConvertToUnixTimestamp(DateTime date)
	{
		// ToUniversalTime treats an Unspecified Kind as local time; 1970-01-01 00:01:00 UTC gives
		// 60, and fractions of a second stay in the double.
		return (date.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
	}

	// 999 -> "999", 1500 -> "1.5K", 2000000 -> "2M", 1234567 -> "1.2M" (one decimal at most, cut, not rounded).
	public static string ConvertToShortNumberNotation(double value)
	{
		return ToShortNumberNotation(value, false);
	}

	// Three significant digits: 1234 -> "1.23K", 12345 -> "12.3K", 123456 -> "123K" (cut, not rounded).
	public static string ConvertToShortNumberNotation3(double value)
	{
		return ToShortNumberNotation(value, true);
	}

	private static string ToShortNumberNotation(double value, bool threeDigits)
	{
		// The sign is set aside here and added back at the end; the cast drops any fraction, so
		// 999.9 counts as 999.
		long n = (long)Math.Min(Math.Abs(value), long.MaxValue);
		int suffix = 0;
		long unit = 1;
		while (suffix < SHORT_NUMBER_SUFFIXES.Length - 1 && n / unit >= 1000)
		{
			unit *= 1000;
			suffix++;
		}
		long whole = n / unit;
		// The three-digit form picks 2, 1 or 0 decimals so the whole part and decimals make three
		// digits; unscaled numbers get none.
		int decimals = suffix == 0 ? 0 : !threeDigits ? 1 : whole >= 100 ? 0 : whole >= 10 ? 1 : 2;
		long scale = decimals == 0 ? 1 : decimals == 1 ? 10 : 100;
		// Divides by unit / scale to keep the decimals as whole digits: 1234567 short has unit
		// 1000000, scale 10, so scaled = 1234567 / 100000 = 12, giving "1" and fraction "2".
		long scaled = n / (unit / scale);
		string text = (scaled / scale).ToString(CultureInfo.InvariantCulture);
		// PadLeft restores leading zeros and TrimEnd drops trailing ones: 1050 three-digit scales
		// to 105, fraction 5 becomes "05", giving "1.05K"; 2000000 short gives fraction "0",
		// trimmed to "2M".
		string fraction = (scaled % scale).ToString(CultureInfo.InvariantCulture).PadLeft(decimals, '0').TrimEnd('0');
		if (fraction.Length > 0)
		{
			text += "." + fraction;
		}
		// Only values of -1 or below get a sign, so -0.5 shows "0".
		return (value <= -1 ? "-" : "") + text + SHORT_NUMBER_SUFFIXES[suffix];
	}

	// A date that was never set is DateTime.MinValue (or that value shifted by a time zone).
	public static bool IsSet(this DateTime date)
	{
		return date.Year > 1;
	}

	public static bool IsApplicationPlaying()
	{
		return Application.isPlaying;
	}

	public static T GetOrAddComponent<T>(GameObject go) where T : Component
	{
		T component = go.GetComponent<T>();
		return component != null ? component : go.AddComponent<T>();
	}

	// The smallest rect holding both; an empty (zero size) rect adds nothing.
	public static Rect Union(Rect a, Rect b)
	{
		// A rect counts as empty only when both width and height are zero; a zero-width line still
		// widens the union.
		if (b.width == 0f && b.height == 0f)
		{
			return a;
		}
		if (a.width == 0f && a.height == 0f)
		{
			return b;
		}
		return Rect.MinMaxRect(Mathf.Min(a.xMin, b.xMin), Mathf.Min(a.yMin, b.yMin), Mathf.Max(a.xMax, b.xMax), Mathf.Max(a.yMax, b.yMax));
	}

	public static Rect Union(IEnumerable<Rect> rects)
	{
		Rect result = new Rect();
		foreach (Rect r in rects)
		{
			result = Union(result, r);
		}
		return result;
	}

	public static string MaxLength(string text, int maxLength)
	{
		return text == null || text.Length <= maxLength ? text : text.Substring(0, maxLength);
	}

	public static byte[] GetBytes(string text)
	{
		return Encoding.UTF8.GetBytes(text ?? string.Empty);
	}

	public static string GetStringUtf8(byte[] bytes, int index, int count)
	{
		return Encoding.UTF8.GetString(bytes, index, count);
	}

	public static string Base64Encode(string text)
	{
		return Convert.ToBase64String(GetBytes(text));
	}

	public static void LaunchedGameAndGuidHasBeenSet(string guid)
	{
		FC.Debug.Log("Launched game with guid " + guid + " on device " + DeviceId);
	}

	public static string GetClientDebugInfo()
	{
		StringBuilder sb = new StringBuilder();
		sb.AppendLine("device id: " + DeviceId);
		sb.AppendLine("device model: " + SystemInfo.deviceModel);
		sb.AppendLine("os: " + OperatingSystem);
		sb.AppendLine("platform: " + Platform);
		sb.AppendLine("app version: " + Application.version);
		sb.AppendLine("machine: " + CurrentSlotMachineName);
		sb.AppendLine("utc: " + DateTime.UtcNow.ToString("u", CultureInfo.InvariantCulture));
		sb.AppendLine("time since start: " + Time.realtimeSinceStartup.ToString(CultureInfo.InvariantCulture));
		return sb.ToString();
	}

	// The text message hashes are computed over. A date: "yyyy-MM-ddTHH:mm:ss" (invariant, whole seconds, its Kind ignored).
	public static StringBuilder AppendSpecial(this StringBuilder sb, DateTime date)
	{
		return sb.Append(HashText(date));
	}

	// A collection: each element's invariant text followed by ';' (a dictionary: key '=' value ';'),
	// or only the number of elements when countOnly; nothing for null.
	public static StringBuilder AppendSpecial(this StringBuilder sb, IEnumerable values, bool countOnly = false)
	{
		// Null appends nothing in both modes, while an empty collection with countOnly appends
		// "0".
		if (values == null)
		{
			return sb;
		}
		if (countOnly)
		{
			int count = 0;
			foreach (object v in values)
			{
				count++;
			}
			return sb.Append(count.ToString(CultureInfo.InvariantCulture));
		}
		// The text follows the dictionary's enumeration order, so both sides must enumerate in the
		// same order to get the same hash.
		IDictionary dictionary = values as IDictionary;
		if (dictionary != null)
		{
			foreach (DictionaryEntry entry in dictionary)
			{
				sb.Append(HashText(entry.Key)).Append('=').Append(HashText(entry.Value)).Append(';');
			}
			return sb;
		}
		foreach (object v in values)
		{
			sb.Append(HashText(v)).Append(';');
		}
		return sb;
	}

	private static string HashText(object value)
	{
		if (value == null)
		{
			return string.Empty;
		}
		// Tested before IFormattable because DateTime is one and would otherwise get the invariant
		// general date text.
		if (value is DateTime)
		{
			return ((DateTime)value).ToString(HASH_DATE_FORMAT, CultureInfo.InvariantCulture);
		}
		IFormattable formattable = value as IFormattable;
		// For example, 1.5 is written "1.5" even where the culture uses a decimal comma; a bool is
		// not IFormattable and writes "True".
		return formattable != null ? formattable.ToString(null, CultureInfo.InvariantCulture) : value.ToString();
	}

	// The 12-character checksum of a save or message json (ValidatingMessage.CONST_CHECKSUM_LENGTH).
	public static string GetValidatingMessageHash(string json)
	{
		// A null json hashes like empty text; Substring throws if the hash text is shorter than
		// the checksum length.
		return SimpleHash.Hash(GetBytes(json)).Substring(0, ValidatingMessage.CONST_CHECKSUM_LENGTH);
	}
}
