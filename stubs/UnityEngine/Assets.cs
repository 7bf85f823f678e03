// Part of the plain stand-in of the Unity engine: asset types (blank placeholders that keep what the code sets), AnimationCurve, AssetBundle.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, BGRA32 = 14, ETC_RGB4 = 34, ETC2_RGBA8 = 47 }
	public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }

	public class Texture : Object
	{
		internal int _width = 2, _height = 2;
		public virtual int width { get { return _width; } set { _width = value; } }
		public virtual int height { get { return _height; } set { _height = value; } }
		public TextureWrapMode wrapMode { get; set; }
	}

	public class Texture2D : Texture
	{
		public TextureFormat format { get; private set; }
		internal Texture2D() : this(2, 2) { }
		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { _width = width; _height = height; format = textureFormat; }

		// Reads the size from a PNG or JPEG header; the pixels stay blank.
		public bool LoadImage(byte[] data)
		{
			if (data == null || data.Length < 24) return false;
			if (data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
			{
				_width = BE(data, 16); _height = BE(data, 20);
			}
			else if (data[0] == 0xFF && data[1] == 0xD8)
			{
				int i = 2;
				while (i + 9 < data.Length && data[i] == 0xFF)
				{
					byte m = data[i + 1];
					if (m >= 0xC0 && m <= 0xC3) { _height = data[i + 5] << 8 | data[i + 6]; _width = data[i + 7] << 8 | data[i + 8]; break; }
					i += 2 + (data[i + 2] << 8 | data[i + 3]);
				}
			}
			else return false;
			return true;
		}
		static int BE(byte[] d, int i) { return d[i] << 24 | d[i + 1] << 16 | d[i + 2] << 8 | d[i + 3]; }
	}

	public sealed class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Vector2 pivot { get; private set; }
		public float pixelsPerUnit { get; private set; } = 100f;
		public Vector4 border { get; private set; }
		public Bounds bounds { get { return new Bounds(new Vector3((rect.width / 2 - pivot.x) / pixelsPerUnit, (rect.height / 2 - pivot.y) / pixelsPerUnit, 0), new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0)); } }

		internal Sprite() { texture = new Texture2D(100, 100); rect = new Rect(0, 0, 100, 100); pivot = new Vector2(50, 50); }
	}

	public sealed class AudioClip : Object
	{
		internal float _length = 1f;
		internal AudioClip() { }
		public float length { get { return _length; } }
		/// <summary>
		/// Fixed at 44100 here, whereas Unity reports the clip's own sample rate.
		/// </summary>
		public int frequency { get { return 44100; } }
	}

	public sealed class Shader : Object
	{
		static readonly Dictionary<string, int> _ids = new Dictionary<string, int>();
		static readonly List<string> _names = new List<string>();
		internal Shader() { }
		/// <summary>
		/// Any name gives a new Shader, even an unknown one, whereas Unity's Shader.Find returns
		/// null when no shader has that name.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
		public static int PropertyToID(string name)
		{
			lock (_ids)
			{
				int id;
				if (!_ids.TryGetValue(name, out id)) { id = _names.Count; _ids[name] = id; _names.Add(name); }
				return id;
			}
		}
		internal static string NameOf(int id) { lock (_ids) return _names[id]; }
	}

	public class Material : Object
	{
		readonly Dictionary<string, object> _props = new Dictionary<string, object>();
		public Shader shader { get; set; }
		public int renderQueue { get; set; } = -1;
		public string[] shaderKeywords { get; set; } = new string[0];

		public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
		public Material(Material source)
		{
			shader = source.shader; renderQueue = source.renderQueue; name = source.name; shaderKeywords = (string[])source.shaderKeywords.Clone();
			foreach (var kv in source._props) _props[kv.Key] = kv.Value;
		}
		internal Material() { }

		T Get<T>(string name, T dflt) { object v; return _props.TryGetValue(name, out v) && v is T ? (T)v : dflt; }

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureScale { get { return Get("_MainTex_ST_scale", Vector2.one); } set { _props["_MainTex_ST_scale"] = value; } }
		public Vector2 mainTextureOffset { get { return Get("_MainTex_ST_offset", Vector2.zero); } set { _props["_MainTex_ST_offset"] = value; } }

		// The game's shaders are not here: every property is taken to exist.
		public bool HasProperty(string name) { return true; }
		public bool HasProperty(int nameID) { return true; }
		public void SetColor(string name, Color value) { _props[name] = value; }
		public void SetColor(int nameID, Color value) { SetColor(Shader.NameOf(nameID), value); }
		public Color GetColor(string name) { return Get(name, Color.white); }
		public Color GetColor(int nameID) { return GetColor(Shader.NameOf(nameID)); }
		public void SetFloat(string name, float value) { _props[name] = value; }
		public void SetFloat(int nameID, float value) { SetFloat(Shader.NameOf(nameID), value); }
		public float GetFloat(string name) { return Get(name, 0f); }
		public float GetFloat(int nameID) { return GetFloat(Shader.NameOf(nameID)); }
		public void SetInt(string name, int value) { _props[name] = (float)value; }
		public void SetTexture(string name, Texture value) { _props[name] = value; }
		public void SetTexture(int nameID, Texture value) { SetTexture(Shader.NameOf(nameID), value); }
		public Texture GetTexture(string name) { return Get<Texture>(name, null); }
		public void SetTextureOffset(string name, Vector2 value) { _props[name + "_ST_offset"] = value; }
		public void SetTextureScale(string name, Vector2 value) { _props[name + "_ST_scale"] = value; }
	}

	public sealed class Mesh : Object
	{
		/// <summary>
		/// The getters return the stored arrays themselves, so writing into one changes the mesh.
		/// Unity's mesh getters return copies, and its setters check the data, for example triangle
		/// indices against the vertex count.
		/// </summary>
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public Vector2[] uv2 { get; set; } = new Vector2[0];
		public Color[] colors { get; set; } = new Color[0];
		public Color32[] colors32 { get; set; } = new Color32[0];
		public int[] triangles { get; set; } = new int[0];
		public Vector3[] normals { get; set; } = new Vector3[0];
		public Bounds bounds { get; set; }
		public void Clear() { vertices = new Vector3[0]; uv = new Vector2[0]; uv2 = new Vector2[0]; colors = new Color[0]; colors32 = new Color32[0]; triangles = new int[0]; normals = new Vector3[0]; }
		public void RecalculateBounds()
		{
			if (vertices.Length == 0) { bounds = new Bounds(); return; }
			var b = new Bounds(vertices[0], Vector3.zero);
			foreach (var v in vertices) b.Encapsulate(v);
			bounds = b;
		}

		// The placeholder named "Cube" is Unity's built-in cube: 24 vertices (4 per face) in Unity's order.
		internal void Builtin()
		{
			if (name != "Cube") return;
			const float h = 0.5f;
			vertices = new[] {
				new Vector3(h, -h, h), new Vector3(-h, -h, h), new Vector3(h, h, h), new Vector3(-h, h, h),
				new Vector3(h, h, -h), new Vector3(-h, h, -h), new Vector3(h, -h, -h), new Vector3(-h, -h, -h),
				new Vector3(h, h, h), new Vector3(-h, h, h), new Vector3(h, h, -h), new Vector3(-h, h, -h),
				new Vector3(h, -h, -h), new Vector3(h, -h, h), new Vector3(-h, -h, h), new Vector3(-h, -h, -h),
				new Vector3(-h, -h, h), new Vector3(-h, h, h), new Vector3(-h, h, -h), new Vector3(-h, -h, -h),
				new Vector3(h, -h, -h), new Vector3(h, h, -h), new Vector3(h, h, h), new Vector3(h, -h, h) };
			triangles = new[] { 0, 2, 3, 0, 3, 1, 8, 4, 5, 8, 5, 9, 10, 6, 7, 10, 7, 11, 12, 13, 14, 12, 14, 15, 16, 17, 18, 16, 18, 19, 20, 21, 22, 20, 22, 23 };
			RecalculateBounds();
		}
	}

	public sealed class Font : Object
	{
		public Font() { }
		public Font(string name) { this.name = name; }
		public Material material { get; set; }
	}

	public struct Keyframe
	{
		public float time { get; set; }
		public float value { get; set; }
		public float inTangent { get; set; }
		public float outTangent { get; set; }
		public Keyframe(float time, float value) : this(time, value, 0, 0) { }
		public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
	}

	// Evaluate interpolates linearly between keys (clamped at both ends).
	[Serializable]
	public class AnimationCurve
	{
		public Keyframe[] keys = new Keyframe[0];

		public AnimationCurve() { }
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; Sort(); }

		public int length { get { return keys.Length; } }

		/// <summary>
		/// The inTangent and outTangent of the keys are never read here, whereas Unity uses them to
		/// shape each segment.
		/// </summary>
		public float Evaluate(float time)
		{
			if (keys.Length == 0) return 0f;
			if (time <= keys[0].time) return keys[0].value;
			for (int i = 1; i < keys.Length; i++)
			{
				if (time <= keys[i].time)
				{
					Keyframe a = keys[i - 1], b = keys[i];
					float span = b.time - a.time;
					return span <= 0 ? b.value : a.value + (b.value - a.value) * (time - a.time) / span;
				}
			}
			return keys[keys.Length - 1].value;
		}

		public int AddKey(float time, float value) { return AddKey(new Keyframe(time, value)); }
		public int AddKey(Keyframe key)
		{
			var l = keys.ToList(); l.Add(key); keys = l.ToArray(); Sort();
			// A key at a time the curve already has is added as another key, whereas Unity's
			// AddKey refuses it and returns -1. IndexOf finds the first equal key, so an identical
			// duplicate gives the older key's index.
			return Array.IndexOf(keys, key);
		}
		void Sort() { keys = keys.OrderBy(k => k.time).ToArray(); }

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) { return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd)); }
	}

	// Here an asset bundle is a text file: one Resources path per line; its assets are loaded through Resources.
	public sealed class AssetBundle : Object
	{
		readonly string[] _paths;
		AssetBundle(string name, string[] paths) { this.name = name; _paths = paths; }
		AssetBundle() : this("", new string[0]) { }

		static AssetBundle FromText(string name, string text)
		{
			return new AssetBundle(name, text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")).ToArray());
		}
		/// <summary>
		/// Any bytes are accepted and read as UTF-8 lines, whereas Unity returns null for data that
		/// is not a bundle.
		/// </summary>
		public static AssetBundle LoadFromMemory(byte[] binary) { return binary == null ? null : FromText("bundle", System.Text.Encoding.UTF8.GetString(binary)); }
		public static AssetBundle LoadFromFile(string path) { return File.Exists(path) ? FromText(Path.GetFileNameWithoutExtension(path), File.ReadAllText(path)) : null; }
		public static AssetBundle CreateFromFile(string path) { return LoadFromFile(path); }

		string Find(string name)
		{
			return _paths.FirstOrDefault(p => string.Equals(p, name, StringComparison.OrdinalIgnoreCase))
				?? _paths.FirstOrDefault(p => string.Equals(Path.GetFileNameWithoutExtension(p), Path.GetFileNameWithoutExtension(name), StringComparison.OrdinalIgnoreCase));
		}

		public Object mainAsset { get { return _paths.Length == 0 ? null : Resources.Load(_paths[0]); } }
		public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }
		public Object LoadAsset(string name, Type type) { var p = Find(name); return p == null ? null : Resources.Load(p, type); }
		public T LoadAsset<T>(string name) where T : Object { return LoadAsset(name, typeof(T)) as T; }
		public Object[] LoadAllAssets() { return _paths.Select(p => Resources.Load(p)).Where(o => o != null).ToArray(); }
		public Object[] LoadAllAssets(Type type) { return _paths.Select(p => Resources.Load(p, type)).Where(o => o != null).ToArray(); }
		public AssetBundleRequest LoadAssetAsync(string name) { return LoadAssetAsync(name, typeof(Object)); }
		/// <summary>
		/// The asset is already loaded when the request is created, so nothing is left to load
		/// later.
		/// </summary>
		public AssetBundleRequest LoadAssetAsync(string name, Type type) { return new AssetBundleRequest(LoadAsset(name, type)); }
		public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object { return LoadAssetAsync(name, typeof(T)); }
		/// <summary>
		/// Does nothing here. Unity frees the bundle and, when the argument is true, also destroys
		/// the objects loaded from it.
		/// </summary>
		public void Unload(bool unloadAllLoadedObjects) { }
	}

	public class AssetBundleRequest : AsyncOperation
	{
		readonly Object _asset;
		internal AssetBundleRequest(Object asset) { _asset = asset; }
		public Object asset { get { return _asset; } }
	}
}
