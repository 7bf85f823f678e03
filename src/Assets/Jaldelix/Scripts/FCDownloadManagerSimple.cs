using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

/// <summary>
/// Downloads files by name or url, merging repeated requests for the same key into one
/// DownloadRequest, with optional memory and disk caches and a limit on simultaneous downloads.
/// </summary>
public class FCDownloadManagerSimple : MonoBehaviour
{
	public static FCDownloadManagerSimple instance;

	// counts how many simultaneous downloads there are across all instances
	private const int _maxDownloads = 10;
	/// <summary>
	/// Static, so the limit is shared by every instance; it is raised only around the Post call in
	/// DownloadCor.
	/// </summary>
	private static int _currentDownloadCount = 0;

	// contains a dictionary of all current downloads
	private Dictionary<string, DownloadRequest> _currentDownloads = new Dictionary<string, DownloadRequest>();

	// memory cache of completed downloads
	public FCCacheMemory<DownloadRequest> _cache = new FCCacheMemory<DownloadRequest>(60, 10, CacheObjectRemoved);

	// contains a dictionary of incomplete or complete downloads, used to cache disk downloads
	private Dictionary<string, DownloadRequest> _diskCache = new Dictionary<string, DownloadRequest>();

	#region Interface

	private void Awake()
	{
		instance = this;
	}

	/// <summary>
	/// Called by the memory cache on eviction. Unloaded callbacks run before the texture is
	/// destroyed, so listeners can drop their reference while it is still valid.
	/// </summary>
	private static void CacheObjectRemoved(DownloadRequest obj)
	{
		obj.RunCbUnloaded();
		if (obj._texture != null)
		{
			Destroy(obj._texture);
		}
	}

	public void FileIsBad(string url)
	{
		_cache.Delete(url);
	}

	public bool CacheAccess(string url)
	{
		return _cache.Access(url);
	}

	public DownloadRequest Download(string url, DownloadFlags flags, Func<DownloadRequest, bool> cbLoaded, Action<DownloadRequest> cbUnloaded = null, string debug = null)
	{
		DownloadRequest dl = null;

		// only used from FCQuadSpriteDownload - CacheToMemory
		if ((flags & DownloadFlags.CacheToMemory) == DownloadFlags.CacheToMemory)
		{
			dl = _cache.Get(url);
			if (dl != null)
			{
				// Removing before adding keeps the same delegate from being registered twice when
				// one caller asks again.
				dl._cbUnloaded -= cbUnloaded;
				dl._cbUnloaded += cbUnloaded;
				cbLoaded(dl);
				return dl;
			}
		}

		// make sure the url isn't a duplicate of something in progress already
		if (_currentDownloads.TryGetValue(url, out dl))
		{
			dl._cbUnloaded -= cbUnloaded;
			dl._cbUnloaded += cbUnloaded;
			dl._cbLoaded -= cbLoaded;
			dl._cbLoaded += cbLoaded;
			return dl;
		}

		// only used from FCQuadSpriteDownload - CacheToDisk
		// make sure the url is not in the disk cache either
		if ((flags & DownloadFlags.CacheToDisk) == DownloadFlags.CacheToDisk)
		{
			if (_diskCache.TryGetValue(url, out dl))
			{
				// if complete and texture exists, return same request
				if (dl._complete && dl._texture != null)
				{
					cbLoaded(dl);
					return dl;
				}
				// A disk entry that is unfinished or has no texture is not reused; a fresh request
				// is started below.
				dl = null;
			}
		}

		dl = new DownloadRequest(url, flags, cbLoaded, cbUnloaded);
		dl._debug = debug;
		// Dictionary.Add throws on a duplicate key; the lookup above ensures there is no entry for
		// this url.
		_currentDownloads.Add(url, dl);
		StartCoroutine(DownloadCor(dl));
		return dl;
	}

	#endregion

	private IEnumerator DownloadCor(DownloadRequest dl, int retry = 0)
	{
		string url = null;
		bool cached = false;

		dl._retryCount = retry;
		dl._isDownloading = true;
		dl._complete = false;

		// Polls every five frames until a slot is free.
		while (_currentDownloadCount >= _maxDownloads)
		{
			yield return 1;
			yield return 1;
			yield return 1;
			yield return 1;
			yield return 1;
		}

		// A request marked old by its owner while waiting is dropped without any callback.
		if (dl._old)
		{
			_currentDownloads.Remove(dl._filename);
			yield break;
		}

		// only used from FCQuadSpriteDownload - CacheToDisk
		if ((dl._flags & DownloadFlags.CacheToDisk) == DownloadFlags.CacheToDisk)
		{
			// check disk cache
			string existingPath = FCDiskUtility.instanceCache.GetFullPathIfExists(dl._filename);
			if (existingPath != null)
			{
				// A disk hit is read back through the file prefix instead of the network.
				url = string.Format("{0}{1}", DownloadManager.GetFilePrefix(), existingPath);
				cached = true;
			}
		}
		if (url == null)
		{
			// add url path if not external (which means a full url is provided)
			if ((dl._flags & DownloadFlags.External) != DownloadFlags.External)
			{
				url = string.Format("{0}/{1}", RemoteSaves.VERSION_HOST, dl._filename);
			}
			else
			{
				url = dl._filename;
			}
		}

		FCWWW www = new FCWWW();
		FCWWW.FCWWWResult post = new FCWWW.FCWWWResult();

		float startTime = Time.time;
		++_currentDownloadCount;
		yield return StartCoroutine(www.Post(post, url, null, null, 10f, 60f));
		--_currentDownloadCount;
		float downloadTime = Time.time-startTime;

		dl._isDownloading = false;

		bool success = true;
		Texture2D tex = null;
		string errMsg = null;
		if (!string.IsNullOrEmpty(post.error))
		{
			errMsg = post.error;
			success = false;
		}
		else if ((dl._flags & DownloadFlags.Texture) == DownloadFlags.Texture)
		{
			tex = new Texture2D(0, 0, TextureFormat.ARGB32, false);
			tex.hideFlags = HideFlags.HideInEditor|HideFlags.HideInHierarchy|HideFlags.DontSave;
			post.www.LoadImageIntoTexture(tex);

			// An image no larger than 8x8 in both dimensions counts as a failed download and goes
			// through the retry path.
			if (tex.width <= 8 && tex.height <= 8)
			{
				errMsg = "bad texture";
				success = false;
				Destroy(tex); tex = null; // we don't need it anymore
			}
		}

		if (!success)
		{
			// error
			dl._error = errMsg;

			// Up to five retries, six attempts in all. Integer Random.Range excludes the maximum,
			// so the wait is 3, 4 or 5 seconds. The request stays in _currentDownloads across
			// retries.
			if (retry < 5)
			{
				FC.Debug.LogWarning("FCDownloadManagerSimple: retrying. error("+errMsg+") retries("+retry+") url("+dl._filename+")");

				// retry
				yield return new WaitForSeconds(UnityEngine.Random.Range(3, 6));
				StartCoroutine(DownloadCor(dl, retry+1));
				yield break;
			}
			else
			{
				FC.Debug.LogError("FCDownloadManagerSimple: failed (no more retries). error("+errMsg+") retries("+retry+") url("+dl._filename+")");

				// out of retries, give up
				_currentDownloads.Remove(dl._filename);

				// delete disk cached file
				if (cached)
				{
					// Removes the disk copy so a later request fetches it again instead of reusing
					// a file that failed to load.
					FCDiskUtility.instanceCache.Delete(dl._filename);
				}
				yield break;
			}
		}
		else
		{
			// Only about 2% of successful downloads report their timing.
			if (UnityEngine.Random.value <= 0.02f)
			{
				TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.debug)
				{
					sub1 = TrackingEventSub1.download_time,
					sub4 = "external",
					sub5 = Application.internetReachability.ToString(),
					sub6 = dl._filename,
					val = downloadTime,
					cnt = 1,
				}, true);
			}
		}

		// success
		dl._complete = true;
		dl._error = null;

		// only used from FCQuadSpriteDownload - CacheToMemory
		if ((dl._flags & DownloadFlags.CacheToMemory) == DownloadFlags.CacheToMemory)
		{
			_cache.Add(dl._filename, dl, dl._debug);
		}

		// only used from FCQuadSpriteDownload - CacheToDisk
		if ((dl._flags & DownloadFlags.CacheToDisk) == DownloadFlags.CacheToDisk)
		{
			if (!cached)
			{
				// Bytes are written only when they came from the network.
				FCDiskUtility.instanceCache.Add(dl._filename, post.www.bytes);
			}

			// if in diskCache and something is already there, replace
			if (_diskCache.ContainsKey(dl._filename))
			{
				DownloadRequest oldReq = _diskCache[dl._filename];
				// An existing entry is replaced only if it never completed and has no texture.
				if (!oldReq._complete && oldReq._texture == null)
				{
					_diskCache.Remove(dl._filename);
					_diskCache.Add(dl._filename, dl);
				}
			}
			else
			{
				_diskCache.Add(dl._filename, dl);
			}
		}

		// Removed before the callbacks run, so a Download call made from a callback does not
		// attach to this finished request.
		_currentDownloads.Remove(dl._filename);

		if ((dl._flags & DownloadFlags.AssetBundle) == DownloadFlags.AssetBundle)
		{
			dl._assetBundle = post.www.assetBundle;
		}
		else if ((dl._flags & DownloadFlags.Texture) == DownloadFlags.Texture)
		{
			dl._texture = tex;
		}

		dl.RunCbLoaded();
	}
}
