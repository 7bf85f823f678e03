/*
 * Downloads files and asset bundles into a disk cache and runs them one at a time: a single
 * current request, a FIFO queue of waiting ones, and a filename-keyed dictionary of every cached
 * or in-flight request. DownloadFile is the entry point. It serves a file already on disk at once
 * (textures via a coroutine), merges a new caller's callbacks into a queued or running request for
 * the same filename, or else starts or queues a new request. DownloadFileCor fetches the file,
 * reports progress, writes the bytes through the disk utility and calls the success callbacks. On
 * failure it re-enqueues the request until a retry limit. DownloadFileEnd then frees the slot and
 * ProcessQueue feeds the next queued request back through DownloadFile. Awake must run first,
 * since it creates the disk utility and sets the static instance.
 */
using System;
using System.Collections;
using System.IO;
using System.Collections.Generic;

using UnityEngine;

using FCDebug = FC.Debug;

using DateTime = System.DateTime;
using TimeSpan = System.TimeSpan;

using System.Diagnostics;

/*******************************************************************************
 * DownloadManager: download files and asset bundles from our servers.
 * 
 * Centralizes caching of theme packages, hi-res files, and feature packages.
 * 
 ********************************************************************************/
public class DownloadManager : MonoBehaviour
{
  
  public bool _dummy;
  
	/// <summary>
	/// Raised by ProcessQueue when it finds no current download and an empty queue.
	/// </summary>
	public event Action _onEmptyQueue;
	/// <summary>
	/// Receives each in-flight request with its progress percent once per frame from
	/// DownloadFileCor; outside code subscribes through the two methods below because the event is
	/// private.
	/// </summary>
	event Action<DownloadRequest, int> _globalDownloadStatus;
	
  /// <summary>
  /// Created in Awake; every cache lookup, write and delete goes through it, using filenames
  /// relative to the cache.
  /// </summary>
  private FCDiskUtility _disk;

  //one-time delete packages that should be gone by now
  public static readonly int[] DELETE_PACKAGES = new int[]{1, 2, 3, 4, 5};

	
	/// <summary>
	/// Set in Awake to the component that awoke most recently.
	/// </summary>
	public static DownloadManager instance;
  /// <summary>
  /// The one request whose coroutine is running; null means idle, and ProcessQueue only dequeues
  /// while it is null.
  /// </summary>
  public DownloadRequest _currentDownload;
  /// <summary>
  /// Requests waiting for the slot, in order; failed downloads are re-enqueued at the back.
  /// </summary>
  public Queue<DownloadRequest> _queue = new Queue<DownloadRequest>();
  /// <summary>
  /// Filename to request for cached and in-flight files; DownloadFileCor refuses to start a
  /// filename already here, and DeleteFile removes entries.
  /// </summary>
  public Dictionary<string, DownloadRequest> _downloads = new Dictionary<string, DownloadRequest>();
  
  
  public void AddGlobalDownloadStatusCb(Action<DownloadRequest, int> cb) {
    _globalDownloadStatus += cb;
  }
  
  public void RemoveGlobalDownloadStatusCb(Action<DownloadRequest, int> cb) {
    _globalDownloadStatus -= cb;
  }
  
  private void Awake()
  {
    // The disk utility has to exist before DeleteOldCacheFolders, which deletes through it.
    _disk = new FCDiskUtility(true);
    new AssetBundleManager();
    
    instance = this;
    
    DeleteOldCacheFolders();
  }
  
  private void DeleteOldCacheFolders() {
    //trash the old "packages/" folder
    foreach (int f in DELETE_PACKAGES) {
      // For example id 1 becomes the folder "packages/1"; this runs on every Awake.
      DeleteDirectory("packages/" + f);
    }
  }
  
  public void DeletePromoFolder() {
    DeleteDirectory("promos-2");
  }
  
  #region Theme Package
  
  /*
   * all the theme package filenames.
   */
  public static string GetThemePackageFilename(string theme) {
    // Lowercases and strips spaces, so "Wild Fruits" becomes "wildfruits"; a null theme logs an
    // error and returns an empty string, which IsThemeDownloaded treats as not downloaded.
    if (theme != null) {
      return AssetBundleUtility.GetAssetBundleFileName(theme.ToLower().Replace(" ", string.Empty));
    }
    
    FC.Debug.LogError("Theme is null");
    
    return string.Empty;
  }
  
  public static string GetPromoPackageFilename(string promo) {
    // Unlike themes, the promo name is used as given, without lowercasing or removing spaces.
    String bundleFileName = AssetBundleUtility.GetAssetBundleFileName(promo, null, HelperMethods.Platform, true, "2x");
    return bundleFileName;
  }
  
  public static string GetThemePackageDirectory(string theme) {
    // Uses the same normalization as the theme filename so both agree; theme must not be null
    // here, as ToLower on null throws.
    return AssetBundleUtility.GetAssetBundleFolder(theme.ToLower().Replace(" ", string.Empty), false);
  }
  
  public static string GetPromoPackageDirectory(string promo) {
    // Promo folders are looked up with true where themes pass false.
    return AssetBundleUtility.GetAssetBundleFolder(promo, true);
  }
  
  public bool IsThemeDownloaded(string theme) {
    // Null or empty names return false without reaching the filename logging.
    if (string.IsNullOrEmpty(theme)) {
      return false;
    }
    
    string filename = GetThemePackageFilename(theme);
    
    if (string.IsNullOrEmpty(filename)) {
      return false;
    }
    
    return IsFileDownloaded(filename);
  }
  
  #endregion

  #region File DownloadManagement

  
  public bool IsFileDownloaded(string path) {
    // A file counts as downloaded when the disk utility resolves a full path for it.
    if (_disk.GetFullPathIfExists(path) != null) {
      return true;
    }
    
    return false;
  }
  
  /// <summary>
  /// Deletes the cached copy and its _downloads entry, waits three seconds, then re-issues the
  /// request once per registered callback source. The deletion means the re-issue downloads again
  /// instead of hitting the cache.
  /// </summary>
  public IEnumerator RetryDownloadCor(string filename, string theme, DownloadRequestSource source, Dictionary<DownloadRequestSource, DownloadRequestCallbackGroup> callbacks, DownloadFlags downloadType, int retryCount) {
    FC.Debug.Log("RetryDownloadCor: " + theme + ", " + filename);
    
    //just in case
    DeleteFile(filename);
    
    //wait a few secs b4 trying again
    yield return new WaitForSeconds(3);
    
    // The first call creates the new request; later sources find it queued or current and only add
    // their callbacks.
    foreach (KeyValuePair<DownloadRequestSource, DownloadRequestCallbackGroup> kvp in callbacks) {
      if ((downloadType & DownloadFlags.Theme) == DownloadFlags.Theme) {
        // DownloadTheme rebuilds the filename from the theme and passes only AssetBundle and
        // Theme, so other flags such as Background are not carried into the retry.
        DownloadTheme(theme, kvp.Key, kvp.Value, retryCount);
      } else {
        DownloadFile(filename, kvp.Key, kvp.Value, downloadType, theme, false, retryCount);
      }
    }
  }
  
  public bool IsAnythingDownloading() {
    // Busy when a download is running or anything is waiting.
    if (_currentDownload == null && _queue.Count == 0) {
      return false;
    }
    
    return true;
  }

  public DownloadRequest IsThemeDownloading(string theme) {
    //look thru queue
    foreach (DownloadRequest req in _queue) {
      // Compares with ordinal string equality, so the name must match the stored theme exactly;
      // queued requests are checked before the current one.
      if (req._theme == theme) {
        return req;
      }
    }
    
    if (_currentDownload != null && _currentDownload._theme == theme) {
      return _currentDownload;
    }
    
    return null;
  }
  
  public DownloadRequest DownloadThemeInBackground(string theme, int retryCount = 0) {
    string filename = GetThemePackageFilename(theme);
    
    // The Background flag lets a later foreground request cancel this download, and the Dummy
    // source carries an empty callback group.
    DownloadRequest req = DownloadFile(filename, 
      DownloadRequestSource.Dummy, 
      new DownloadRequestCallbackGroup(), 
      DownloadFlags.AssetBundle | DownloadFlags.Theme | DownloadFlags.Background, 
      theme, 
      false, 
      retryCount);

    return req;
  }

  
  public DownloadRequest DownloadTheme(string theme, DownloadRequestSource source, DownloadRequestCallbackGroup callbacks, int retryCount = 0) {
    string filename = GetThemePackageFilename(theme);
    
    DownloadRequest req = DownloadFile(filename, 
      source, 
      callbacks, 
      DownloadFlags.AssetBundle | DownloadFlags.Theme, 
      theme, 
      false, 
      retryCount);

    return req;
  }
  
  public DownloadRequest DownloadPromo(string promo, DownloadRequestSource source, DownloadRequestCallbackGroup callbacks, int retryCount = 0) {
    string filename = GetPromoPackageFilename(promo);

    // Passes an empty theme, so DownloadFile leaves the request's theme as it was.
    DownloadRequest req = DownloadFile(filename, 
      source, 
      callbacks, 
      DownloadFlags.AssetBundle | DownloadFlags.Promo, 
      string.Empty, 
      false, 
      retryCount);

    return req;
  }
  
  IEnumerator LoadTextureFromCache(DownloadRequest req, DownloadRequestSource source) {
    // Reads the cached file back through a file URL, because disk-cached textures are loaded
    // asynchronously.
    WWW dl = new WWW(GetFilePrefix() + req._path);
    yield return dl;
    bool success = true;
    
    if (!string.IsNullOrEmpty(dl.error)) {
      success = false;
      FCDebug.LogError("LoadTextureFromCache: error: " + dl.error);
    }
    
    
    if (success) {
      // SpritePacking takes the WWW texture as is; other textures are decoded into a fresh ARGB32
      // texture without mipmaps.
      if ((req._flags & DownloadFlags.SpritePacking) == DownloadFlags.SpritePacking) {
  		  req._texture = dl.texture;
  		} else {
        req._texture = new Texture2D(0, 0, TextureFormat.ARGB32, false);
  		  dl.LoadImageIntoTexture(req._texture);
	    }
	    
	    // A texture counts as invalid only when both sides are at most 8: 8x8 fails, 9x8 passes.
	    if (req._texture.width <= 8 && req._texture.height <= 8) {
	      success = false;
        Destroy(req._texture);
        req._texture = null;
      }
    }
    
    if (!success) {
      // The retry count goes up by one, so cache reads that keep failing also reach the limit in
      // DownloadFileCor.
      StartCoroutine(RetryDownloadCor(req._filename, req._theme, DownloadRequestSource.Retry, req._callbacks, req._flags, req._retryCount+1));
      yield break;
    }
    
    DownloadRequestCallbackGroup callbacks = null;
    
    // Only the callbacks of the calling source fire; if that source is not registered, nothing is
    // called and success stays true.
    if (req._callbacks.TryGetValue(source, out callbacks)) {
      callbacks._startedDownloadCb(req);
		  callbacks._statusCb(100);
		  
	    // A false result means the consumer rejected the texture, which triggers a retry below.
	    success = callbacks._successCb(req);
    } 
    
    if (!success) {
      FCDebug.Log("LoadTextureFromCache: success cb failed. " + req._filename);
       
      StartCoroutine(RetryDownloadCor(req._filename, req._theme, DownloadRequestSource.Retry, req._callbacks, req._flags, req._retryCount+1));
      yield break;
    }
    
    yield break;
  }
  
  /*******************************************************************************
   * DownloadRequest is the local low level download request, with callbacks that
   * will be issued as part of the IEnumerator for the request.
   *
   * filename is the targeted local resource.
   * 
   ********************************************************************************/

  public DownloadRequest DownloadFile(string filename, DownloadRequestSource source, DownloadRequestCallbackGroup callbacks, DownloadFlags downloadType, string theme = null, bool isLocal = false, int retryCount = 0) {
    // Returns a cached request, an existing queued or running request with this caller's callbacks
    // merged in, or a new request that is started or queued. The new request may also be returned
    // without being either started or queued.
    FCDebug.Log("DownloadFile: new download request. source(" + source.ToString() + ") file(" + filename + ")");
    
    DownloadRequest req;
    // Computed up front because both the cached branch and the new-request branch store it.
    string fullPath = _disk.GetFullPath(filename);
    
    // Local files skip the disk check; they are read from Resources under "download/".
    if (isLocal || IsFileDownloaded(filename)) {
      bool success = true;
      
      FCDebug.Log(string.Format("DownloadFile: already downloaded. source({0}) file({1})", source, filename));
      
      // An existing entry is reused so an already loaded texture and other sources' callbacks are
      // kept; a new entry is marked complete and not downloading.
      if (_downloads.ContainsKey(filename)) {
        req = _downloads[filename];
      } else {
        req = new DownloadRequest();
        req._texture = null;
        req._isLocal = isLocal;
        req._filename = filename;
        req._path = fullPath;
        req._flags = downloadType;
        req._complete = true;
        req._isDownloading = false;
        
        FCDebug.Log(string.Format("DownloadFile: _downloads.add source({0}) file({1})", source, filename));
        _downloads.Add(req._filename, req);
      }
      
      if (!string.IsNullOrEmpty(theme)) {
        req._theme = theme;
      }
      
      // Callbacks are held one per source: a repeat call from the same source replaces its group
      // rather than adding a second one.
      if (req._callbacks.ContainsKey(source)) {
        req._callbacks[source] = callbacks;
      } else {
        req._callbacks.Add(source, callbacks);
      }
      
      req._retryCount = retryCount;
      
      // Only a texture request without a loaded texture needs decoding; asset bundles and loaded
      // textures go straight to the callbacks.
      if ((req._flags & DownloadFlags.Texture) == DownloadFlags.Texture && req._texture == null) {
        if (isLocal) {
          // Decodes the TextAsset's bytes with LoadImage, hides the texture from scene saving and
          // unloading, then unloads the TextAsset.
          TextAsset ta = Resources.Load("download/" + req._filename, typeof(TextAsset)) as TextAsset;
  		    req._texture = new Texture2D(0, 0, TextureFormat.ARGB32, false); //might need a special case for alpha
  		    success = req._texture.LoadImage(ta.bytes);
  		    req._texture.hideFlags = HideFlags.HideAndDontSave;
  		    
  		    Resources.UnloadAsset(ta);
        } else {
          //disk cached textures need to be loaded in a coroutine
          //when the actual image was processed, the success cb should be called
          //async to this block of code.
          
          StartCoroutine(LoadTextureFromCache(req, source));
          // Returns before the callbacks; the coroutine fires them for this source once the image
          // is decoded.
          return req;
        }
      }
      
      //don't call these callbacks til after the image load by coroutine above!!
      if (success) {
        // Fired synchronously in order: started, status 100, then success.
        callbacks._startedDownloadCb(req);
        callbacks._statusCb(100);
        success = callbacks._successCb(req);
      }
      
      if (!success) {
        FCDebug.Log(string.Format("DownloadFile: found in cache but success cb failed. source({0}) file({1})", source, filename));
        
        // A rejected cached file is deleted from disk and from _downloads, and execution falls
        // through to download it anew.
        DeleteFile(req._filename);
        req = null;
      } else {
        return req;
      }
    }
    
    //should this filename be queued already for another caller? add to callbacks..
    foreach (DownloadRequest r in _queue) {
      if (r._filename == filename) {
        FCDebug.Log(string.Format("DownloadFile: already in queue. source({0}) file({1})", source, filename));
  
        if (r._callbacks.ContainsKey(source)) {
          r._callbacks[source] = callbacks;
        } else {
          r._callbacks.Add(source, callbacks);
        }
        
        if (!string.IsNullOrEmpty(theme)) {
          r._theme = theme;
        }
        
        r._retryCount = retryCount;
        
        // A foreground caller promotes a background request so it can no longer be cancelled.
        ClearBackgroundFlag(downloadType, r);
        
        return r;
      }
    }
    
    //are we downloading this file already? add callbacks...
    if (_currentDownload != null && _currentDownload._filename == filename) {
      FCDebug.Log(string.Format("DownloadFile: currently downloading this file. source({0}) file({1})", source, filename));
  
      if (_currentDownload._callbacks.ContainsKey(source)) {
        _currentDownload._callbacks[source] = callbacks;
      } else {
        _currentDownload._callbacks.Add(source, callbacks);
      }
      
      if (!string.IsNullOrEmpty(theme)) {
        _currentDownload._theme = theme;
      }
      
      _currentDownload._retryCount = retryCount;
      
      ClearBackgroundFlag(downloadType, _currentDownload);
      
      return _currentDownload;
    }
    
    // Reached only when the file is not usable from cache, not queued and not running.
    req = new DownloadRequest();
    req._filename = filename;
    req._path = fullPath;
    req._flags = downloadType;
    req._isLocal = isLocal;
    if (req._callbacks.ContainsKey(source)) {
      req._callbacks[source] = callbacks;
    } else {
      req._callbacks.Add(source, callbacks);
    }
    req._retryCount = retryCount;
    
    if (!string.IsNullOrEmpty(theme)) {
      req._theme = theme;
    }
    
    //cancel a running background download
    if (_currentDownload != null && _currentDownload._www != null && (_currentDownload._flags & DownloadFlags.Background) == DownloadFlags.Background) {
      // Nulling _www makes the running DownloadFileCor leave its loop through the cancel branch,
      // which drops the request without re-enqueuing. _currentDownload is still set in this frame,
      // so the new request takes the queueing branch below, and the cancel branch's ProcessQueue
      // starts it later.
      _currentDownload._www.Dispose();
      _currentDownload._www = null;
    }
    
    // StartCoroutine runs DownloadFileCor up to its first yield, so _currentDownload is set before
    // this call returns.
    if (_currentDownload == null) {
      FCDebug.Log(string.Format("DownloadFile: starting new DL immediately. source({0}) file({1}) retries({2})", source, filename, req._retryCount));
      StartCoroutine(DownloadFileCor(req));
    } else {
      bool shouldQueue = true;
      
      // Nothing is queued while a foreground theme is running, or when any queued request is a
      // background theme; the request is then only returned.
      if ((_currentDownload._flags & DownloadFlags.Theme) == DownloadFlags.Theme && (_currentDownload._flags & DownloadFlags.Background) != DownloadFlags.Background) {
        shouldQueue = false;
      } else {
        foreach (DownloadRequest r in _queue) {
          if ((r._flags & DownloadFlags.Theme) == DownloadFlags.Theme && (r._flags & DownloadFlags.Background) == DownloadFlags.Background) {
            shouldQueue = false;
            break;
          }
        }
      }
      
      if (shouldQueue) {
        FCDebug.Log(string.Format("DownloadFile: queued DL. source({0}) file({1}) retries({2})", source, filename, req._retryCount));
        
        if (callbacks._statusCb != null) {
          // Status 0 tells the caller the request is waiting in the queue.
          callbacks._statusCb(0);
        }
        
        _queue.Enqueue(req);
      } else {
        FCDebug.Log(string.Format("DownloadFile: NOT QUEING! source({0}) file({1}) retries({2})", source, filename, req._retryCount));
      }
      
		}
		
		return req;
  }
  
  private void ClearBackgroundFlag(DownloadFlags newDownload, DownloadRequest oldDownload) {
    // Clears Background only when the new call lacks it: AssetBundle|Theme|Background merged with
    // AssetBundle|Theme becomes AssetBundle|Theme.
    if ((newDownload & DownloadFlags.Background) != DownloadFlags.Background && (oldDownload._flags & DownloadFlags.Background) == DownloadFlags.Background) {
      oldDownload._flags &= ~DownloadFlags.Background;
    }
  }
  
  private void ProcessQueue() {
    // Does nothing while a download is running; DownloadFileEnd clears the slot before calling
    // this.
    if (_currentDownload != null) {
      return;
    }

    if (_queue.Count > 0) {
      // The dequeued object is not started itself; each of its sources is re-issued through
      // DownloadFile, so a file that reached the cache meanwhile is served from disk.
      DownloadRequest req = _queue.Dequeue();
      
      FCDebug.Log(string.Format("DownloadFile: got next item off queue. file({0}) retries({1})", req._filename, req._retryCount));
      
      foreach (KeyValuePair<DownloadRequestSource, DownloadRequestCallbackGroup> kvp in req._callbacks) {
        if ((req._flags & DownloadFlags.Theme) == DownloadFlags.Theme) {
          // The first re-issue starts a fresh request at once, and the remaining sources merge
          // into it as the current download.
          DownloadTheme(req._theme, kvp.Key, kvp.Value, req._retryCount);
        } else {
          DownloadFile(req._filename, kvp.Key, kvp.Value, req._flags, req._theme, req._isLocal, req._retryCount);
        }
      }
    } else {
      FCDebug.Log("DownloadFile: queue is empty.");
      
      if (_onEmptyQueue != null)
        _onEmptyQueue();
    }
  }
  
  IEnumerator DownloadFileCor(DownloadRequest req) {
    // A duplicate filename ends the coroutine without touching _currentDownload or calling
    // DownloadFileEnd.
    if (_downloads.ContainsKey(req._filename)) {
      FCDebug.LogError("BIG PROBLEM! Download manager already has this file in the queue: " + req._filename);
      yield break;
    }
    
    // Claimed before the first yield so DownloadFile calls made in the same frame merge into this
    // request.
    _currentDownload = req;
    req._isDownloading = true;
    _downloads.Add(req._filename, req);
    
    foreach (DownloadRequestCallbackGroup dl in req._callbacks.Values) {
      dl._startedDownloadCb(req);
    }
    
    if (req._theme == "Global")
    {
      FCDebug.Log("clearing cache because downloading global file");
      // Downloading the theme named "Global" first clears the engine's asset bundle cache.
      Caching.CleanCache();  
    }

    float start_time = UnityEngine.Time.time;
    string downloadUrl = req.GetDownloadUrl();
    req._www = new WWW(downloadUrl);
    FCDebug.Log("DownloadFile: started download. " + downloadUrl);
    
    // The WWW transfer is already running; only progress reporting waits for the static unload
    // count to reach zero.
    yield return StartCoroutine(WaitForAssetBundleUnloaded());
    
    // The loop ends when the transfer finishes, reports an error, or is cancelled by nulling _www.
    while (req._www != null && !req._www.isDone) {
      if (!string.IsNullOrEmpty(req._www.error)) {
        break;
      }
      
      // Progress 0 to 1 becomes a percent, for example 0.456 rounds to 46.
      int p = Mathf.RoundToInt(req._www.progress * 100);
      
      foreach (DownloadRequestCallbackGroup dl in req._callbacks.Values) {
        if (dl != null && dl._statusCb != null) {
          // A throwing status callback is logged so the other callbacks and the coroutine
          // continue.
          try {
            dl._statusCb(p);
          }
          catch (Exception e) {
            FCDebug.LogError("DownloadManager: exception in status cb: " + e.GetType() + ": " + e.Message);
          }
        } else {
          FCDebug.LogError("req status cb was null");
        }
      }
      
      if (_globalDownloadStatus != null)
        _globalDownloadStatus(req, p);
        
      yield return 1;
    }
    
    //cancel DL
    if (req._www == null) {
      FCDebug.Log("DownloadManager: DL cancelled! " + req._theme);
      _downloads.Remove(req._filename);
      
      req._isDownloading = false;
      
      DownloadFileEnd();
      yield break;
    }
    
    // Status 100 is sent even when the download failed.
    foreach (DownloadRequestCallbackGroup dl in req._callbacks.Values) {
      if (dl != null && dl._statusCb != null) {
        try {
          dl._statusCb(100);
        }
        catch (Exception e) {
          FCDebug.LogError("DownloadManager: exception in status cb: " + e.GetType() + ": " + e.Message);
        }
      } else {
        FCDebug.LogError("req status cb was null");
      }
    }
    
    req._isDownloading = false;
    string error = null;
    bool success = true;
    bool retry = false;
    
    // Local requests ignore WWW errors.
    if (!req._isLocal && !string.IsNullOrEmpty(req._www.error)) {
      error = req._www.error;
    }
    
    if (!string.IsNullOrEmpty(error)) {
      success = false;
      
      if (RemoteSaves.instance != null) {
        // A network error asks the remote save system to recheck the connection.
        RemoteSaves.instance.CheckConnection();
      }
      
      req._error = error;
    } else {
      // An empty response counts as a failure.
      if (req._www.bytes == null || req._www.bytes.Length <= 0) {
        success = false;
        
        req._error = "download bytes is null or 0 length";
      }
    }
    
    if (!success) {
      FCDebug.Log("DownloadFile: error! file(" + downloadUrl + ") error(" + req._error + ")");
      
      // Marks network and empty-response failures, so the rejected-file message and error pop-up
      // below skip them.
      retry = true;
    } else {
      // Track file downloading performance (total time).
      PersistedDataLog log = PersistedDataLog.GetLog();
      // Timing is sent for about 2% of successful remote downloads, or every time once the log's
      // last feedback send is three or more days old. The time is measured in game time from
      // before the request began and includes the unload wait.
      if (!req._isLocal && RemoteSaves.instance != null && (UnityEngine.Random.value <= 0.02f ||
          (log != null && DateTime.UtcNow.Subtract(log.lastSendFeedback.ToUniversalTime()).TotalDays >= 3))) {
        float total_time = UnityEngine.Time.time - start_time;
      
        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.debug) {
          sub1 = TrackingEventSub1.download_time,
      	  sub4 = RemoteSaves._s3Server.ToString(),
      	  sub5 = UnityEngine.Application.internetReachability.ToString(),
      	  sub6 = req._filename,
          val = total_time,
          cnt = 1
        }, true);
      }
    }
    
    if (success) {
      if ((req._flags & DownloadFlags.Texture) == DownloadFlags.Texture || (req._flags & DownloadFlags.SpritePacking) == DownloadFlags.SpritePacking) {
        if ((req._flags & DownloadFlags.SpritePacking) == DownloadFlags.SpritePacking) {
          req._texture = req._www.texture;
        } else {
          req._texture = new Texture2D(0, 0, TextureFormat.ARGB32, false); //might need a special case for alpha
          req._www.LoadImageIntoTexture(req._texture);
        }
        
		    if (req._texture == null) {
          success = false;
          FCDebug.LogError("DownloadFile: texture is null. " + req._filename + ", " + req._flags);
        } else if (req._texture.width <= 8 && req._texture.height <= 8) {
          success = false;
          Destroy(req._texture);
          req._texture = null;
          FCDebug.LogError("DownloadFile: texture is invalid. " + req._filename + ", " + req._flags);
        }
      } else if ((req._flags & DownloadFlags.AssetBundle) == DownloadFlags.AssetBundle) {
        // Bundles are taken directly from the WWW result.
        req._assetBundle = req._www.assetBundle;
      } else {
        // With neither flag the error is logged but success stays true, so the bytes are still
        // saved.
        FCDebug.LogError("Download request: no flag for texture or asset bundle! " + req._flags);
      }
    }
    
    if (success) {
      req._complete = true;
      
      if (req._theme.IsNotEmpty()) {
        // The theme's package folder is deleted before the new bytes are written.
        _disk.DeleteDirectory(GetThemePackageDirectory(req._theme));
      }
      
      _disk.Add(req._filename, req._www.bytes);
    } else {
      FCDebug.Log("DownloadFile: fail! file(" + req._filename + ")");
      
      success = false;
    }
    
    // Waits one frame between saving and running the success callbacks.
    yield return 1;
    
    if (success) {
      //copy the callbacks, a success cb may change the request's callbacks
      Dictionary<DownloadRequestSource, DownloadRequestCallbackGroup> callbacks = new Dictionary<DownloadRequestSource, DownloadRequestCallbackGroup>();
      
      foreach (KeyValuePair<DownloadRequestSource, DownloadRequestCallbackGroup> kvp in req._callbacks) {
        callbacks.Add(kvp.Key, kvp.Value);
      }
      
      foreach (KeyValuePair<DownloadRequestSource, DownloadRequestCallbackGroup> kvp in callbacks) {
        try {
          // The first callback that fails or throws stops the loop; the remaining callbacks are
          // not called.
          success = kvp.Value._successCb(req);
        } catch (Exception e) {
          success = false;
          FCDebug.LogError("DownloadManager: exception in success cb: " + e.GetType() + ": " + e.Message);
        }
        
        if (!success) {
          req._error = "couldn't load downloaded image. " + kvp.Key;
          break;
        }
      }
    }
    
    //dl is invalid
    if (!success) {
      // Counts start at 0, so a request that keeps failing is retried with counts 1 to 5 and gives
      // up on the sixth failure, when its count is 5.
      int retryMax = 5;
      
      if (req._retryCount >= retryMax) {
        FCDebug.LogError("DownloadManager: failed dl and no more retries. " + req._filename);
        
        DeleteFile(req._filename);
        
        foreach (DownloadRequestCallbackGroup dl in req._callbacks.Values) {
          try {
            // Each error callback runs in its own try so one exception doesn't skip the rest.
            dl._errorCb(req);
          } catch (Exception e) {
            FCDebug.LogError("DownloadManager: exception in error cb: " + e.GetType() + ": " + e.Message);
          }
        }
      } else {
        if (!retry) {
          FCDebug.LogError("DownloadManager: success cb failed or file was zero bytes. retrying. " + req._filename);
          
          if (req._retryCount >= 1) {
            // The pop-up appears from the second rejected download onward.
            Brain.instance.ShowGenericErrorMessage("Error: Could not load a downloaded file. Please ensure you have a working internet connection and have free space on your device.", null, "Retry");
          }
        }
        
        // The slot stays occupied during this 5 to 15 second wait, so new requests queue or merge
        // behind it.
        yield return new WaitForSeconds(UnityEngine.Random.Range(5f, 15f));
        
        req._retryCount++;
        
        // Removing the _downloads entry lets the re-issued request pass the duplicate guard at the
        // top of this coroutine.
        DeleteFile(req._filename);
        _queue.Enqueue(req);
      }
    }
    
    req._www = null;
    
    // Frees the slot and starts the next queued request.
    DownloadFileEnd();
  }
  
  private void DownloadFileEnd() {
    _currentDownload = null;
    ProcessQueue();
  }
  
public static IEnumerator WaitForAssetBundleUnloaded() {
    // Returns at once when the count is zero; otherwise polls it once per frame.
    if (DownloadRequest._unloadRefCount > 0) {
      FC.Debug.Log("WaitForAssetBundleUnloaded: waiting for our unload ref count to go to 0: " + DownloadRequest._unloadRefCount.ToString("N0"));
      while (DownloadRequest._unloadRefCount > 0) {
          yield return 1;
      }
    }
    
    yield break;
  }
  
  #endregion
  
  #region Delete
  public void DeleteFile(string filename) {
    // Dropping the entry makes later DownloadFile calls treat the file as new.
    _downloads.Remove(filename);
    _disk.Delete(filename);
  }

  public void DeleteDirectory(string filename) {
    _disk.DeleteDirectory(filename);
  }
  #endregion
  
  public static string GetFilePrefix() {
    // Prefix that LoadTextureFromCache puts before a cached path so WWW can read it.
    return "file://";
  }
  
  void OnApplicationQuit() {
    // Stops in-flight downloads and pending retry waits so none of them continue while the
    // application quits.
    StopAllCoroutines();
  }
}
