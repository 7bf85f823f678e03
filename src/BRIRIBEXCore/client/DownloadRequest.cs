/*
 * Tracks one downloadable file and the lifetime of what was loaded from it. That is either an
 * asset bundle shared by several request sources, or a single texture whose users are counted.
 * LoadAssetBundle records the source as a user and either fires that source's callback at once or
 * starts LoadAssetBundleCor. That coroutine waits out any unload, fetches the bundle, and on
 * failure hands off to DownloadManager.RetryDownloadCor with a higher retry count.
 * DoneWithAssetBundle and TextureUseEnd schedule delayed unloads in coroutines, with _isUnloading
 * keeping a second one from starting. Coroutines run on DownloadManager.instance because this
 * class is not a MonoBehaviour.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class DownloadRequest
{
	public WWW _www = null;
	public bool _externalHosted = false;
	public bool _isLocal = false;
	public string _filename = null;
	public string _debug = null;
	public string _path = null;
	public string _error = null;
	public string _theme = string.Empty;
	public DownloadFlags _flags = 0;
	/// <summary>
	/// Invoked by RunCbLoaded and then cleared, so the request stops referencing the handler after
	/// the first call.
	/// </summary>
	public event Func<DownloadRequest, bool> _cbLoaded;
	public event Action<DownloadRequest> _cbUnloaded;
	/// <summary>
	/// Keyed by source; LoadAssetBundleCor notifies every group here when a load finishes, and the
	/// whole map is handed to a retry.
	/// </summary>
	public Dictionary<DownloadRequestSource, DownloadRequestCallbackGroup> _callbacks = new Dictionary<DownloadRequestSource, DownloadRequestCallbackGroup>();
	public bool _complete = false;
	public bool _isDownloading = false;
	public bool _isUnloading = false;
	/// <summary>
	/// Shared by all requests: incremented when an unload coroutine is started and decremented as
	/// it finishes.
	/// </summary>
	public static int _unloadRefCount = 0;
	/// <summary>
	/// Deadline before a delayed unload proceeds: two seconds ahead for textures, the current time
	/// for bundles.
	/// </summary>
	public float _unloadTime = 0f;
	/// <summary>
	/// Set while LoadAssetBundleCor runs; it blocks a second concurrent load and makes a pending
	/// UnloadAssetBundle abort.
	/// </summary>
	private bool _loadingAssetBundle = false;
	public AssetBundle _assetBundle = null;
	public int _retryCount = 0;
	public bool _old = false;
	/// <summary>
	/// Sources still using the bundle; UnloadAssetBundle unloads only when this set is empty.
	/// </summary>
	public HashSet<DownloadRequestSource> _assetBundleUsage = new HashSet<DownloadRequestSource>();
	// For single texture requests
	public Texture2D _texture = null;
	private int _textureUsageCount = 0;

	public DownloadRequest()
	{
		_texture = null;
	}

	public DownloadRequest(string url, DownloadFlags flags, Func<DownloadRequest, bool> cbLoaded, Action<DownloadRequest> cbUnloaded = null)
	{
		_filename = url;
		_flags = flags;
		_cbLoaded = cbLoaded;
		_cbUnloaded = cbUnloaded;
		_complete = false;
	}

	public void RunCbUnloaded()
	{
		if (_cbUnloaded != null)
		{
			_cbUnloaded(this);
		}
	}

	public void RunCbLoaded()
	{
		// Unlike RunCbUnloaded there is no null check, so _cbLoaded must be set when this runs.
		_cbLoaded(this);
		_cbLoaded = null;
	}

	public void LoadAssetBundle(DownloadRequestSource source)
	{
		if (!_assetBundleUsage.Contains(source))
		{
			_assetBundleUsage.Add(source);
		}
		// During an unload the coroutine path is taken so it can wait for the unload to end before
		// reusing or reloading the bundle.
		if (!_isUnloading &&
			_assetBundle != null)
		{
			// On this fast path a source with no callback group registered gets no notification.
			if (_callbacks.ContainsKey(source))
			{
				_callbacks[source]._assetBundleLoadedCb(this);
			}
		}
		else
		{
			DownloadManager.instance.StartCoroutine(LoadAssetBundleCor(source));
		}
	}

	private IEnumerator LoadAssetBundleCor(DownloadRequestSource source)
	{
		// A second caller returns at once; it is still notified when the running load ends if it
		// has a group in _callbacks, because the final loop calls every group.
		if (_loadingAssetBundle)
		{
			yield break;
		}
		// Setting this before waiting also makes a pending UnloadAssetBundle abort on its next
		// frame.
		_loadingAssetBundle = true;
		while (_isUnloading)
		{
			yield return 1;
		}
		yield return DownloadManager.instance.StartCoroutine(
			DownloadManager.WaitForAssetBundleUnloaded());
		if (_assetBundle == null)
		{
			var prefix = DownloadManager.GetFilePrefix();
			WWW www = null;

			// Bundles of the "Global" theme go through Unity's versioned cache with version 0;
			// other themes load with a plain WWW request.
			if (_theme == "Global")
			{
				FC.Debug.Log("loading asset bundle from cache or download: " + prefix + _path);

				www = WWW.LoadFromCacheOrDownload(prefix + _path,0);
				
				yield return www;
			}
			else
			{
				FC.Debug.Log("loading asset bundle: " + prefix + _path);
				www = new WWW(prefix + _path);
				yield return www;
			}

			// Cleared before the error check so the retry can start a fresh load on a new request.
			_loadingAssetBundle = false;
			if (!string.IsNullOrEmpty(www.error) ||
				www.assetBundle == null)
			{
				if (!string.IsNullOrEmpty(www.error))
				{
					FC.Debug.Log(www.error);
				}
				FC.Debug.Log("could not load asset bundle. we should delete it and redownload.");
				// The error dialog appears only from the second failure on; the first failure
				// retries silently, and the retry starts in both cases.
				if (_retryCount >= 1)
				{
					Brain.instance.ShowGenericErrorMessage(
						"Error: asset bundle download failed. Please ensure you have a working internet connection, or try clearing the app data cache / local storage.",
						null,
						"Retry");
				}

				if(_theme == "Global")
				{
					// Caching.CleanCache empties the whole Unity cache, not only this bundle.
					Caching.CleanCache();
				}

				// The retry gets this request's callbacks, flags and _retryCount + 1; this
				// coroutine then stops without firing any loaded callbacks.
				DownloadManager.instance.StartCoroutine(
					DownloadManager.instance.RetryDownloadCor(_filename, _theme, DownloadRequestSource.Retry, _callbacks, _flags, _retryCount+1));
				yield break;
			}
			_assetBundle = www.assetBundle;
		}
		_loadingAssetBundle = false;
		FC.Debug.Log("loaded asset bundle: " + _path);

		// The set removes duplicate delegates, so two sources registered with the same method on
		// the same target cause only one call.
		var callbacks = new HashSet<Action<DownloadRequest>>();
		foreach (var cb in _callbacks.Values)
		{
			callbacks.Add(cb._assetBundleLoadedCb);
		}
		foreach (var cb in callbacks)
		{
			cb(this);
		}
	}

	public void TextureUseStart(DownloadRequestSource source)
	{
		// The source is ignored; only the count changes.
		_textureUsageCount++;
	}

	public void TextureUseEnd(DownloadRequestSource source)
	{
		_textureUsageCount--;
		if (_textureUsageCount <= 0 &&
			_texture != null)
		{
			// Each further release while the coroutine waits pushes this deadline back, because
			// DestroyTex rereads the field on every poll.
			_unloadTime = Time.time + 2f;
			if (!_isUnloading)
			{
				_isUnloading = true;
				_unloadRefCount++;

				if (this == null || BrainForPausing._appIsQuitting) return;
				DownloadManager.instance.StartCoroutine(DestroyTex());
			}
		}
	}

	IEnumerator DestroyTex()
	{
		if (this == null || BrainForPausing._appIsQuitting) yield break; 

		// Polling every 0.25 s means the texture is destroyed up to a quarter second after the
		// deadline.
		while (Time.time < _unloadTime)
		{
			yield return new WaitForSeconds(0.25f);
			if (this == null || BrainForPausing._appIsQuitting) yield break; 
		}
	
		if (this == null || BrainForPausing._appIsQuitting) yield break; 
		// The count is checked again, so a TextureUseStart during the wait cancels destruction
		// while still ending the unload state below.
		if (_textureUsageCount <= 0 &&
				_texture != null)
		{
			if (this == null || BrainForPausing._appIsQuitting || _texture == null) yield break; 
			FC.Debug.Log("DlMgr: Destroying texture! " + _filename);
			UnityEngine.Object.Destroy(_texture);
			_texture = null;
			// Marks the request as no longer loaded, so the texture must be fetched again before
			// reuse.
			_complete = false;
		}
		if (this == null || BrainForPausing._appIsQuitting) yield break; 
		_isUnloading = false;
		_unloadRefCount--;
	}

	public void DoneWithAssetBundle(DownloadRequestSource source)
	{
		if (_assetBundle == null)
		{
			return;
		}
		FC.Debug.Log("Done with asset bundle: " + _theme + ", " + source);
		// Only this source is released; the bundle stays loaded while other sources remain in
		// _assetBundleUsage.
		if (_assetBundleUsage.Contains(source))
		{
			_assetBundleUsage.Remove(source);
		}
		// No grace period: since the deadline is now, the started coroutine skips its wait loop
		// and goes straight to the checks.
		_unloadTime = Time.time;
		if (!_isUnloading)
		{
			_isUnloading = true;
			_unloadRefCount++;
			DownloadManager.instance.StartCoroutine(
				UnloadAssetBundle());
		}
	}

	private IEnumerator UnloadAssetBundle()
	{
		while (Time.time < _unloadTime)
		{
			if (_loadingAssetBundle)
			{
				// abort unloading if we are loading
				_isUnloading = false;
				_unloadRefCount--;
				yield break;
			}
			yield return 1;
		}
		if (_assetBundle == null ||
			_loadingAssetBundle)
		{
			_isUnloading = false;
			_unloadRefCount--;
			yield break;
		}
		// The loop only tests whether the set is non-empty, logging the first remaining user.
		bool unused = true;
		foreach (var kvp in _assetBundleUsage)
		{
			unused = false;
			FC.Debug.Log(string.Format("UnloadAssetBundle: NO : not unloading asset bundle: {0}, {1}", _theme, kvp));
			break;
		}
		if (unused)
		{
			FC.Debug.Log("UnloadAssetBundle: YES: unloading asset bundle: " + _theme);
			// The field is cleared before the yields so a LoadAssetBundleCor waiting on
			// _isUnloading sees null afterwards and reloads.
			var bundle = _assetBundle;
			_assetBundle = null;
			AssetBundleManager.removeBundle(bundle);
			yield return Resources.UnloadUnusedAssets();
			yield return 1;
			// Unload(true) also destroys objects already loaded from the bundle, so it runs after
			// the bundle is removed from AssetBundleManager.
			bundle.Unload(true);
			yield return 1;
			var unloadCor = UiManager.instance.UnloadAssets(0, true);
			yield return unloadCor;
			yield return 1;

			FC.Debug.Log("UnloadAssetBundle: done!: " + _theme);
		}
		// Also reached when the bundle was still in use, so a later DoneWithAssetBundle can start
		// another unload attempt.
		_isUnloading = false;
		_unloadRefCount--;
	}

	internal string GetDownloadUrl()
	{
		string rv;
		// Externally hosted names are full URLs used as they are; others are joined to
		// VERSION_HOST with "/", e.g. "a/b.bundle" gives VERSION_HOST + "/a/b.bundle".
		if (_externalHosted)
		{
			rv = _filename;
		}
		else
		{
			rv = string.Format("{0}/{1}", RemoteSaves.VERSION_HOST, _filename);
		}
		return rv;
	}
}
