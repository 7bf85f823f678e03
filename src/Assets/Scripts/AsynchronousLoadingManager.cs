/*
 * Loads GameObjects from Resources asynchronously, one at a time, and passes them or an instance
 * of them to a callback. A shared _loading flag makes queued coroutines wait, so only one
 * Resources load runs at a time. A set of paths refuses a second instantiating request for a path
 * that is still pending. StopGameObjectLoad cancels a request and releases both the flag and the
 * path.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GameObjectLoadingRequest {
	
	public string _path = string.Empty;
	public ResourceRequest _resourceRequest;
	public bool _instantiateOnCompletion;
	public System.Action<GameObject> _callback;
	public Coroutine _coroutine;
	public bool _loading;
	/// <summary>
	/// _instantiateCheck can veto instantiation after the asset loads. _ignoreLock lets an
	/// instantiating request bypass the per-path lock.
	/// </summary>
	public System.Func<Object, bool> _instantiateCheck;
	public bool _ignoreLock;
	
	public GameObjectLoadingRequest(string path, bool instantiateOnCompletion, System.Action<GameObject> callback = null, System.Func<Object, bool> instantiateCheck = null, bool ignoreLock = false) {
		_path = path;
		_resourceRequest = null;
		_callback = callback;
		_instantiateOnCompletion = instantiateOnCompletion;		
		_instantiateCheck = instantiateCheck;
		_ignoreLock = ignoreLock;
	}

}

public class AsynchronousLoadingManager : MonoBehaviour {
	public static AsynchronousLoadingManager _instance;

	// NOTE: Only intantiate methods should be locked
	private HashSet<string> _asyncLock = new HashSet<string>();

	private bool _loading = false;
	
	public static void ManageSingleton() {
		if(_instance == null) {
			GameObject loadingManagerHolder = new GameObject("_AsynchronousLoadingManager");
			loadingManagerHolder.AddComponent<AsynchronousLoadingManager>();
		}
	}
	
	void Awake () {
		if(_instance == null) {
			_instance = this;
		} else if(_instance != this) {
			Destroy(gameObject);
		}
	}
	
	/// <summary>
	/// Returns null, and starts nothing, when an instantiating request for the same path is already
	/// pending. Requests that do not instantiate, or that set ignoreLock, are never refused.
	/// </summary>
	public GameObjectLoadingRequest RequestGameObjectLoad(string resourceName, bool instantiateOnCompletion = true, System.Action<GameObject> callback = null, System.Func<Object, bool> instantiateCheck = null, bool ignoreLock = false) {
		if(instantiateOnCompletion && !ignoreLock) {
			if(_asyncLock.Contains(resourceName)) {
				return null;			
			} else {
				_asyncLock.Add(resourceName);
			}
		}
		
		GameObjectLoadingRequest gameObjectLoadingRequest = 
			new GameObjectLoadingRequest(
				resourceName, 
				instantiateOnCompletion,
				callback,
				instantiateCheck,
				ignoreLock);
		
		gameObjectLoadingRequest._coroutine = StartCoroutine(LoadingCoroutine(gameObjectLoadingRequest));
		
		return gameObjectLoadingRequest;
	}

	/// <summary>
	/// Acts only on a request whose coroutine is still running. It clears the shared flag only if
	/// this request held it, which lets a queued request proceed.
	/// </summary>
	public void StopGameObjectLoad (GameObjectLoadingRequest request) {
		if (request._coroutine != null) {
			StopCoroutine(request._coroutine);
			request._coroutine = null;
			if (request._loading) {
				_loading = false;
			}
			request._loading = false;
			if (request._instantiateOnCompletion && !request._ignoreLock) {
				_asyncLock.Remove(request._path);
			}
		}
	}
	
	private IEnumerator LoadingCoroutine(GameObjectLoadingRequest request) {
		Object asset = null;

		// Coroutines resume one after another on the main thread, so the first one to find the
		// flag clear claims it and the rest keep waiting.
		while (_loading) {
			yield return null;
		}

		_loading = true;
		request._loading = true;

		request._resourceRequest = Resources.LoadAsync(request._path);
		
		yield return request._resourceRequest;

		while(!request._resourceRequest.isDone) {
			yield return null;
		}
		
		asset = request._resourceRequest.asset;

		if(asset != null) {

			if(request._instantiateOnCompletion) {

				GameObject go = null;
				
				// When the check rejects the asset, nothing is instantiated but the callback still
				// runs, receiving null.
				if (request._instantiateCheck != null && !request._instantiateCheck(asset)) {
					
				} else {
					go = Instantiate(asset) as GameObject;
				}

				if(request._callback != null) {
					request._callback(go);
				}

			} else {

				if(request._callback != null) {
					request._callback((GameObject)asset);
				}

			}
						
		}		
		
		if(request._instantiateOnCompletion && !request._ignoreLock) {
			_asyncLock.Remove(request._path);
		}

		_loading = false;
		request._loading = false;
		request._coroutine = null;
	}	
}
