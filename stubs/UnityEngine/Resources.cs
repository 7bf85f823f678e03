// Stand-in of UnityEngine.Resources: loads from the Resources folder (Resources.Root, by default
// <app folder>/Resources) in the view format: <path>.prefab.json (GameObject asset), <path>.asset.json
// (ScriptableObject), text files as TextAsset; Sprite / Texture / AudioClip / Material / ... are blank placeholders.
// A product's own Resources folder (Resources.Product, set by EngineHost.Init) is looked in first.
// Lookup is exact first, then case-insensitive. Loaded assets are cached (the same path gives the same object).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Serves resource loads from files on disk, with Resolve picking the file, Cached making sure
	/// each file gives one object, and Load picking a loader by the requested type. An untyped load
	/// tries each kind in a fixed order: prefab, then asset, then text, then media. Unlike Unity,
	/// which only returns assets that exist, a typed load of art or sound can return a blank
	/// object.
	/// </summary>
	public static class Resources
	{
		static readonly string[] TextExts = { ".txt", ".json", ".csv", ".bytes", ".xml", ".html", ".htm", ".yaml", ".yml", ".md" };
		static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>();
		static string s_root;
		internal static string Product;

		internal static string Root
		{
			get { return s_root ?? Path.Combine(AppContext.BaseDirectory, "Resources"); }
			set { s_root = value; s_cache.Clear(); }
		}
		internal static void Reset() { s_cache.Clear(); }
		internal static void Forget(Object o)
		{
			foreach (var k in s_cache.Where(kv => ReferenceEquals(kv.Value, o)).Select(kv => kv.Key).ToList()) s_cache.Remove(k);
		}

		// The file for a resource path + suffix, in the product's folder, then in Root: exact, then case-insensitive
		// segment by segment.
		static string Resolve(string path, string suffix)
		{
			return (Product != null ? Resolve(Product, path, suffix) : null) ?? Resolve(Root, path, suffix);
		}
		internal static string Resolve(string root, string path, string suffix)
		{
			var exact = Path.Combine(root, path + suffix);
			if (File.Exists(exact)) return exact;
			var parts = (path + suffix).Split('/');
			var dir = root;
			for (int i = 0; i < parts.Length; i++)
			{
				if (!Directory.Exists(dir)) return null;
				bool last = i == parts.Length - 1;
				var entries = last ? Directory.GetFiles(dir) : Directory.GetDirectories(dir);
				var hit = entries.FirstOrDefault(e => string.Equals(Path.GetFileName(e), parts[i], StringComparison.OrdinalIgnoreCase));
				if (hit == null) return null;
				dir = hit;
			}
			return dir;
		}

		static string LastSegment(string path) { int i = path.LastIndexOf('/'); return i < 0 ? path : path.Substring(i + 1); }

		static T Cached<T>(string key, Func<T> make) where T : Object
		{
			Object o;
			if (s_cache.TryGetValue(key, out o) && o != null) return o as T;
			var v = make();
			if (v != null) s_cache[key] = v;
			return v;
		}

		static GameObject Prefab(string path)
		{
			var f = Resolve(path, ".prefab.json");
			if (f == null) return null;
			return Cached("prefab:" + f, () =>
			{
				var g = ViewLoader.LoadPrefab(f);
				if (g != null) g.name = LastSegment(path);
				return g;
			});
		}
		static ScriptableObject Asset(string path)
		{
			var f = Resolve(path, ".asset.json");
			return f == null ? null : Cached("asset:" + f, () => ViewLoader.LoadAsset(f, LastSegment(path)));
		}
		static TextAsset Text(string path)
		{
			foreach (var ext in TextExts)
			{
				var f = Resolve(path, ext);
				if (f != null) return Cached("text:" + f, () => new TextAsset(File.ReadAllBytes(f), LastSegment(path)));
			}
			return null;
		}
		static Object Placeholder(string path, Type t)
		{
			if (t.IsAbstract)
				t = t.Assembly.GetTypes().FirstOrDefault(x => t.IsAssignableFrom(x) && !x.IsAbstract);
			if (t == null) return null;
			return Cached("ph:" + t.FullName + ":" + path.ToLowerInvariant(), () =>
			{
				var o = (Object)Cloner.New(t);
				o.name = LastSegment(path);
				if (o is Mesh) ((Mesh)o).Builtin();
				return o;
			});
		}

		// An untyped load of art or sound has no type to go by: a file <path>.wav/.mp3/.ogg (AudioClip),
		// .png/.jpg (Texture2D) or .mat (Material), even empty, tells which placeholder to give.
		static Object Media(string path)
		{
			foreach (var kv in MediaExts)
				if (Resolve(path, kv.Key) != null)
				{
					var t = typeof(Resources).Assembly.GetType("UnityEngine." + kv.Value);
					return t != null ? Placeholder(path, t) : null;
				}
			return null;
		}
		static readonly Dictionary<string, string> MediaExts = new Dictionary<string, string>
		{
			{ ".wav", "AudioClip" }, { ".mp3", "AudioClip" }, { ".ogg", "AudioClip" }, { ".png", "Texture2D" }, { ".jpg", "Texture2D" }, { ".mat", "Material" }
		};

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static Object Load(string path, Type systemTypeInstance)
		{
			if (path == null) return null;
			var t = systemTypeInstance ?? typeof(Object);
			path = path.Replace('\\', '/').Trim('/');
			if (t == typeof(Object)) return (Object)Prefab(path) ?? (Object)Asset(path) ?? (Object)Text(path) ?? Media(path);
			if (t == typeof(GameObject)) return Prefab(path);
			if (typeof(Component).IsAssignableFrom(t) || t.IsInterface)
			{
				var g = Prefab(path);
				return g != null ? g.GetComponent(t) : null;
			}
			if (typeof(ScriptableObject).IsAssignableFrom(t)) { var a = Asset(path); return t.IsInstanceOfType(a) ? a : null; }
			if (t == typeof(TextAsset)) return Text(path);
			if (!typeof(Object).IsAssignableFrom(t)) return null;
			// A blank object of the requested type is made and cached even when no file exists at
			// the path, whereas Unity returns null for a path with no asset.
			return Placeholder(path, t);
		}

		public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }
		public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }
		public static ResourceRequest LoadAsync(string path, Type type)
		{
			var r = new ResourceRequest();
			EngineLoop.NextFrame(() => { r._asset = Load(path, type); r.Finish(); });
			return r;
		}

		public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }
		public static T[] LoadAll<T>(string path) where T : Object { return LoadAll(path, typeof(T)).Cast<T>().ToArray(); }
		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			path = (path ?? "").Replace('\\', '/').Trim('/');
			var result = new List<Object>();
			var dir = path == "" ? Root : Resolve(path, "");
			if (dir != null && Directory.Exists(dir))
			{
				var names = new HashSet<string>();
				foreach (var f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(x => x, StringComparer.Ordinal))
				{
					var rel = Path.GetRelativePath(Root, f).Replace('\\', '/');
					var fn = Path.GetFileName(rel);
					int dot = fn.IndexOf('.');
					var res = dot < 0 ? rel : rel.Substring(0, rel.Length - fn.Length + dot);
					if (!names.Add(res)) continue;
					var o = Load(res, systemTypeInstance);
					if (o != null) result.Add(o);
				}
			}
			else
			{
				var o = Load(path, systemTypeInstance);
				if (o != null) result.Add(o);
			}
			return result.ToArray();
		}

		public static void UnloadAsset(Object assetToUnload) { if (assetToUnload != null) Forget(assetToUnload); }
		public static AsyncOperation UnloadUnusedAssets()
		{
			var op = new AsyncOperation();
			// Nothing is unloaded and the cache is left as it is; the operation only finishes on
			// the next frame, unlike Unity, which frees unreferenced assets.
			EngineLoop.NextFrame(op.Finish);
			return op;
		}
	}
}
