// Stand-in for JsonFx.Json 1.x (the modified copy with JsonSerialize / JsonSerializationMode): JsonWriter.Serialize and
// JsonReader.Deserialize hand on to Newtonsoft.Json with JsonFx's rules: public fields and public read-write properties,
// [JsonIgnore] left out, [JsonName] renames, enums by name, a [JsonSerializationMode] class writes only its
// [JsonSerialize] members (which may be non-public). Untyped reads give Dictionary<string, object>, object[], int, long,
// double, bool and string, as JsonFx does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace JsonFx.Json
{
	[AttributeUsage(AttributeTargets.All)]
	public class JsonIgnoreAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.All)]
	public class JsonNameAttribute : Attribute
	{
		public readonly string Name;
		public JsonNameAttribute(string jsonName) { Name = jsonName; }
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class JsonSerializeAttribute : Attribute { }

	public enum JsonSerializationModes { SimpleStruct, ChildDerived }

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = true)]
	public class JsonSerializationModeAttribute : Attribute
	{
		public readonly JsonSerializationModes Mode;
		public JsonSerializationModeAttribute(JsonSerializationModes mode) { Mode = mode; }
	}

	public static class JsonWriter
	{
		public static string Serialize(object value) { return JsonConvert.SerializeObject(value, JsonFxRules.Settings); }
	}

	public static class JsonReader
	{
		public static object Deserialize(string value)
		{
			if (string.IsNullOrWhiteSpace(value)) return null;
			return JsonPlain.From(JsonPlain.Parse(value), false);
		}

		public static T Deserialize<T>(string value)
		{
			if (string.IsNullOrWhiteSpace(value)) return default(T);
			if (typeof(T) == typeof(object)) return (T)Deserialize(value);
			return JsonConvert.DeserializeObject<T>(value, JsonFxRules.Settings);
		}
	}

	internal sealed class JsonFxRules : DefaultContractResolver
	{
		internal static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
		{
			ContractResolver = new JsonFxRules(),
			Converters = { new StringEnumConverter(), new PlainObjectConverter() },
			ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
			ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
			DateParseHandling = DateParseHandling.None,
		};

		protected override List<MemberInfo> GetSerializableMembers(Type type)
		{
			bool optIn = type.IsDefined(typeof(JsonSerializationModeAttribute), true);
			var byName = new Dictionary<string, MemberInfo>();
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			foreach (var m in type.GetMembers(flags))
			{
				if (m.IsDefined(typeof(JsonIgnoreAttribute), true)) continue;
				bool marked = m.IsDefined(typeof(JsonSerializeAttribute), true);
				bool take;
				if (m is FieldInfo f) take = optIn ? marked : f.IsPublic || marked;
				else if (m is PropertyInfo p && p.GetIndexParameters().Length == 0 && p.CanRead)
					take = optIn ? marked : (p.GetGetMethod() != null && p.GetSetMethod() != null) || marked;
				else continue;
				if (!take) continue;
				MemberInfo old;
				if (!byName.TryGetValue(m.Name, out old) || old.DeclaringType.IsAssignableFrom(m.DeclaringType)) byName[m.Name] = m;
			}
			return byName.Values.ToList();
		}

		protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
		{
			var p = base.CreateProperty(member, memberSerialization);
			var name = member.GetCustomAttribute<JsonNameAttribute>(true);
			if (name != null) p.PropertyName = name.Name;
			p.Ignored = false;
			p.Readable = true;
			p.Writable = !(member is PropertyInfo pi) || pi.CanWrite;
			return p;
		}
	}

	// Values read into members typed object become plain .NET values rather than JObject / JArray.
	internal sealed class PlainObjectConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType) { return objectType == typeof(object); }
		public override bool CanWrite { get { return false; } }
		public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			return JsonPlain.From(JToken.Load(reader), false);
		}
		public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, JsonSerializer serializer) { throw new NotSupportedException(); }
	}

	// JSON tokens as plain values: JsonFx style (object[], int when it fits) or MiniJSON style (List<object>, long).
	internal static class JsonPlain
	{
		internal static JToken Parse(string json)
		{
			using (var r = new JsonTextReader(new System.IO.StringReader(json)) { DateParseHandling = DateParseHandling.None })
				return JToken.ReadFrom(r);
		}

		internal static object From(JToken t, bool miniJson)
		{
			switch (t.Type)
			{
				case JTokenType.Object:
					var d = new Dictionary<string, object>();
					foreach (var p in (JObject)t) d[p.Key] = From(p.Value, miniJson);
					return d;
				case JTokenType.Array:
					var list = t.Select(x => From(x, miniJson)).ToList();
					return miniJson ? (object)list : list.ToArray();
				case JTokenType.Integer:
					var big = t.ToObject<decimal>();
					if (miniJson || big < int.MinValue || big > int.MaxValue) return big >= long.MinValue && big <= long.MaxValue ? (object)(long)big : (double)big;
					return (int)big;
				case JTokenType.Float: return t.ToObject<double>();
				case JTokenType.Boolean: return t.ToObject<bool>();
				case JTokenType.Null:
				case JTokenType.Undefined: return null;
				default: return t.ToString();
			}
		}
	}
}
