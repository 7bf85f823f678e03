// Stand-in of UnityEngine.SceneManagement: one active scene of live root objects plus the DontDestroyOnLoad scene.
// A scene is the file <resources>/Scenes/<name>.scene.json (a JSON array of GameObjects in the view format); build
// indexes name scenes through EngineHost.SceneNames (else "Scene<index>"). LoadScene (next frame) destroys the
// non-DontDestroyOnLoad roots and creates the scene's roots; a scene without a file is not in the build: an error, no load.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
	/// <summary>
	/// There is only the active scene and the DontDestroyOnLoad scene, and SceneOf sorts every root
	/// into one of them. Scene loads and unloads are delayed to the next frame through
	/// AsyncOperation.
	/// </summary>
	public enum LoadSceneMode { Single = 0, Additive = 1 }

	public struct Scene : IEquatable<Scene>
	{
		internal int _handle;
		internal string _name;
		internal int _index;
		internal Scene(int handle, string name, int index) { _handle = handle; _name = name; _index = index; }

		public string name { get { return _name; } }
		public string path { get { return _name == null ? null : "Assets/Scenes/" + _name + ".unity"; } }
		public GameObject[] GetRootGameObjects() { var l = new List<GameObject>(); GetRootGameObjects(l); return l.ToArray(); }
		public void GetRootGameObjects(List<GameObject> rootGameObjects)
		{
			rootGameObjects.Clear();
			foreach (var g in EngineLoop.Roots) if (SceneManager.SceneOf(g)._handle == _handle && _handle != 0) rootGameObjects.Add(g);
		}
		public static bool operator ==(Scene a, Scene b) { return a._handle == b._handle; }
		public static bool operator !=(Scene a, Scene b) { return a._handle != b._handle; }
		public bool Equals(Scene o) { return _handle == o._handle; }
		public override bool Equals(object o) { return o is Scene && Equals((Scene)o); }
		public override int GetHashCode() { return _handle; }
	}

	public static class SceneManager
	{
		static Scene s_active = new Scene(1, "Main", 0);
		static readonly Scene s_ddol = new Scene(-1, "DontDestroyOnLoad", -1);
		static int s_nextHandle = 2;

		internal static void Reset(string firstScene)
		{
			s_active = new Scene(1, firstScene ?? "Main", Math.Max(0, EngineHost.SceneNames.IndexOf(firstScene ?? "Main")));
			s_nextHandle = 2;
		}
		internal static Scene SceneOf(GameObject g)
		{
			var r = g.transform.root.gameObject;
			return r._dontDestroy ? s_ddol : s_active;
		}

		public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
		public static void LoadScene(string sceneName, LoadSceneMode mode) { LoadSceneAsync(sceneName, mode); }
		public static void LoadScene(int sceneBuildIndex) { LoadScene(NameOf(sceneBuildIndex), LoadSceneMode.Single); }
		public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { LoadScene(NameOf(sceneBuildIndex), mode); }
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return LoadSceneAsync(NameOf(sceneBuildIndex), LoadSceneMode.Single); }
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) { return LoadSceneAsync(NameOf(sceneBuildIndex), mode); }
		public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			var file = Path.Combine(Resources.Root, "Scenes", sceneName + ".scene.json");
			if (!File.Exists(file))
			{
				EngineLoop.Log("Scene '" + sceneName + "': no scene file, the host's first scene stays loaded");
				return null;
			}
			var op = new AsyncOperation();
			op._onActivate = () => DoLoad(sceneName, file, mode);
			EngineLoop.NextFrame(op.Finish);
			return op;
		}
		/// <summary>
		/// The scene name is ignored and no objects are removed; the operation only finishes on the
		/// next frame, unlike Unity, which destroys that scene's objects.
		/// </summary>
		public static AsyncOperation UnloadSceneAsync(string sceneName) { var op = new AsyncOperation(); EngineLoop.NextFrame(op.Finish); return op; }
		public static AsyncOperation UnloadSceneAsync(Scene scene) { return UnloadSceneAsync(scene.name); }

		static string NameOf(int index) { return index >= 0 && index < EngineHost.SceneNames.Count ? EngineHost.SceneNames[index] : "Scene" + index; }

		static void DoLoad(string name, string file, LoadSceneMode mode)
		{
			if (mode == LoadSceneMode.Single)
			{
				foreach (var g in EngineLoop.Roots.ToArray()) if (!g._dontDestroy) EngineLoop.DestroyNow(g);
				s_active = new Scene(s_nextHandle++, name, EngineHost.SceneNames.IndexOf(name));
				Time.timeSinceLevelLoad = 0f;
			}
			// In Additive mode the new roots join the current active scene, with no new Scene or
			// handle, whereas Unity adds a separate scene.
			ViewLoader.LoadRoots(file);
		}
	}
}
