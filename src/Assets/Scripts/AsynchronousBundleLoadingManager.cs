/*
 * Loads prefabs asynchronously from asset bundle files under the streaming assets folder and
 * passes the result to a callback. A singleton component caches each opened bundle by name, so
 * later requests for the same bundle reuse it. One request type returns the prefab's component of
 * type T and the other returns the GameObject itself, either as the loaded asset or as an
 * instantiated copy.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Tracks one component request: the bundle file path and name, the asset name, the async asset
/// load once it has started, and the callback that receives the component.
/// </summary>
public class ComponentBundleLoadingRequest<T> {
    public string _path = string.Empty;
	public string _bundleName = string.Empty;		
	public string _name = string.Empty;
	public AssetBundleRequest _assetBundleRequest;
	public System.Action<T> _callback;
	public bool _instantiateOnCompletion;
	
	public ComponentBundleLoadingRequest(string path, string name, bool instantiateOnCompletion, System.Action<T> callback = null) {
		_path = path;
		_name = name;
		_assetBundleRequest = null;
		_callback = callback;
		_instantiateOnCompletion = instantiateOnCompletion;		
	}
}

/// <summary>
/// Works like the component request, except that its callback receives the GameObject itself.
/// </summary>
public class GameObjectBundleLoadingRequest {
    public string _path = string.Empty;
	public string _bundleName = string.Empty;		
	public string _name = string.Empty;
	public AssetBundleRequest _assetBundleRequest;
	public System.Action<GameObject> _callback;
	public bool _instantiateOnCompletion;
	
	public GameObjectBundleLoadingRequest(string path, string name, bool instantiateOnCompletion, System.Action<GameObject> callback = null) {
		_path = path;
		_name = name;
		_assetBundleRequest = null;
		_callback = callback;
		_instantiateOnCompletion = instantiateOnCompletion;		
	}
}

public class AsynchronousBundleLoadingManager : MonoBehaviour {
	private static AsynchronousBundleLoadingManager __instance;
	
	private Dictionary<string, AssetBundle> _loadedBundles;
	
	/// <summary>
	/// Base folder for bundle files. Request paths append the bundle name directly to it, while
	/// GetAsynchronousAssetBundleDirectoryPath appends the android subfolder.
	/// </summary>
	private static readonly string ASYNCHRONOUS_ASSET_BUNDLE_DIRECTORY_PATH = 
		Application.streamingAssetsPath + "/-assetBundledPrefabs/";
	
	public static string GetAsynchronousAssetBundleDirectoryPath(){
		return ASYNCHRONOUS_ASSET_BUNDLE_DIRECTORY_PATH + "android/";
	}
	
	public static AsynchronousBundleLoadingManager _instance { 
		get {
			return __instance;
		}
	}
	
	/// <summary>
	/// Creates a holder object and component when no instance exists. Adding the component runs
	/// Awake, which also sets __instance and creates the bundle cache.
	/// </summary>
	public static void ManageSingleton() {
		if(__instance == null) {
			GameObject loadingManagerHolder = new GameObject("_AsynchronousLoadingManager");
			__instance = loadingManagerHolder.AddComponent<AsynchronousBundleLoadingManager>();
		}
	}
	
	/// <summary>
	/// A duplicate destroys its own game object, so only the first instance holds the bundle cache.
	/// </summary>
	void Awake () {
		if(__instance == null) {
			__instance = this;
			_loadedBundles = new Dictionary<string, AssetBundle>();
		} else if(__instance != this) {
			Destroy(gameObject);
		}
	}
	
	// T is the needed component type
	public ComponentBundleLoadingRequest<T> RequestComponentLoad<T>(string assetBundleName, string assetName, bool instantiateOnCompletion = false, System.Action<T> callback = null) {

		// Starts loading at once and returns the request so the caller can watch its
		// _assetBundleRequest. The loaded result reaches the caller only through the callback.
		ComponentBundleLoadingRequest<T> componentLoadingRequest = 
			new ComponentBundleLoadingRequest<T>(
				ASYNCHRONOUS_ASSET_BUNDLE_DIRECTORY_PATH + assetBundleName,
				assetName,
				instantiateOnCompletion,
				callback);
		
		componentLoadingRequest._bundleName = assetBundleName;

		StartCoroutine(LoadingCoroutine(componentLoadingRequest));
		
		return componentLoadingRequest;
	}
	
	// T is the needed component type
	private IEnumerator LoadingCoroutine<T>(ComponentBundleLoadingRequest<T> request) {

		AssetBundle bundle = null;
	
		// Opens a bundle from file only the first time its name is seen, then caches it by name.
		// Bundles are not unloaded here.
		if(! _loadedBundles.TryGetValue(request._bundleName, out bundle)) {
			bundle = AssetBundle.CreateFromFile(request._path);
			_loadedBundles.Add(request._bundleName, bundle);
		}
		
		request._assetBundleRequest = bundle.LoadAssetAsync(request._name);
		
		yield return request._assetBundleRequest;
		
		// If the asset is missing, or the object lacks component T, the callback never runs and
		// the caller gets no signal.
		if(request._assetBundleRequest.asset != null) {
			
			// With instantiation, the component comes from the new copy. Without it, the component
			// is taken from the prefab asset itself.
			if(request._instantiateOnCompletion) {
				
				GameObject instantiatedComponentObj = Instantiate(request._assetBundleRequest.asset) as GameObject;
				T requestedComponent = instantiatedComponentObj.GetComponent<T>();
				if(requestedComponent != null && request._callback != null) {
					request._callback(requestedComponent);
				}
				
			} else {
				
				T requestedComponent = ((GameObject)request._assetBundleRequest.asset).GetComponent<T>();
				if(requestedComponent != null && request._callback != null) {
					request._callback(requestedComponent);
				}
			}
			
		}				
	}
	
	public GameObjectBundleLoadingRequest RequestGameObjectLoad(string assetBundleName, string assetName, bool instantiateOnCompletion = false, System.Action<GameObject> callback = null) {
		GameObjectBundleLoadingRequest gameObjectLoadingRequest = 
			new GameObjectBundleLoadingRequest(
				ASYNCHRONOUS_ASSET_BUNDLE_DIRECTORY_PATH + assetBundleName,
				assetName, 
				instantiateOnCompletion,
				callback);
		
		gameObjectLoadingRequest._bundleName = assetBundleName;

		StartCoroutine(LoadingCoroutine(gameObjectLoadingRequest));
		
		return gameObjectLoadingRequest;
	}
	
	private IEnumerator LoadingCoroutine(GameObjectBundleLoadingRequest request) {
		
		AssetBundle bundle = null;
		
		if(! _loadedBundles.TryGetValue(request._bundleName, out bundle)) {
			bundle = AssetBundle.CreateFromFile(request._path);
			_loadedBundles.Add(request._bundleName, bundle);
		}
		
		request._assetBundleRequest = bundle.LoadAssetAsync(request._name);
		
		yield return request._assetBundleRequest;
		
		// A missing asset means no callback. Otherwise the callback gets the prefab, or a new
		// instance of it when one was requested.
		if(request._assetBundleRequest.asset != null) {
			
			GameObject result = (GameObject)request._assetBundleRequest.asset;
			
			if(request._instantiateOnCompletion) {
				result = Instantiate(request._assetBundleRequest.asset) as GameObject;
			}
			
			if(request._callback != null) {
				request._callback(result);
			}						
		}				
	}
}
