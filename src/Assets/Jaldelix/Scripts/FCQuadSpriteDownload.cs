/*
 * Downloads a texture by filename and shows it through the base sprite, keeping one current
 * request. When a replace call asks for a different file, the old request is marked _old, which
 * lets FCDownloadManagerSimple drop it while it still waits for a download slot. For disk-cached
 * textures, TextureUseStart and TextureUseEnd are paired on the request per source; use ends when
 * the file changes or the component is destroyed.
 */
using UnityEngine;

public class FCQuadSpriteDownload : FCQuadSprite
{

	private string _filename = null;
	private DownloadFlags _flags = 0;
	private DownloadRequest _req = null;

	private DownloadRequestSource _source;
	public string _debug;

	#region interface

	/** returns 'false' if texture is invalid due to texture cache expiration */
	public bool MarkAsStillUsedForCache()
	{
		// Returns false when nothing has been requested yet; otherwise returns the memory cache's
		// access result for the filename.
		if (!string.IsNullOrEmpty(_filename))
		{
			return FCDownloadManagerSimple.instance.CacheAccess(_filename);
		}
		return false;
	}

	public void DownloadAndReplaceExternalTextureCacheToMemory(string filename, System.Action onUnload = null, string debug = null)
	{
		_debug = debug;
		DownloadAndReplace(filename, DownloadRequestSource.Dummy, DownloadFlags.Texture | DownloadFlags.External | DownloadFlags.CacheToMemory, onUnload);
	}

	public void DownloadAndReplaceInternalTextureCacheToDisk(string filename, DownloadRequestSource source, System.Action onUnload = null)
	{
		DownloadAndReplace(filename, source, DownloadFlags.Texture | DownloadFlags.CacheToDisk, onUnload);
	}

	#endregion

	private void DownloadAndReplace(string filename, DownloadRequestSource source, DownloadFlags flags, System.Action onUnload = null)
	{
		bool existing = false;
		// These checks read the previous call's flags and filename, since both are overwritten
		// below. Asking again for the same disk-cached file sets existing, so TextureUseStart is
		// not counted twice.
		if ((_flags & DownloadFlags.CacheToDisk) == DownloadFlags.CacheToDisk && _req != null)
		{
			if (filename == _filename)
			{
				existing = true;
			}
			else
			{
				_req.TextureUseEnd(_source);
			}
		}

		if (_req != null && filename != _filename)
		{
			_req._old = true;
		}

		DownloadRequestCallbackGroup cbs = new DownloadRequestCallbackGroup();
		cbs._successCb = IconDoneDownloading;
		cbs._errorCb = IconDownloadingError;

		_filename = filename;
		_flags = flags;
		_source = source;
		if ((_flags & DownloadFlags.External) != DownloadFlags.External)
		{
			// reroutes through DownloadManager, mandatory for non external download
			if ((_flags & DownloadFlags.DownloadOneAtATime) == DownloadFlags.DownloadOneAtATime)
			{
				_req = DownloadManager.instance.DownloadFile(filename, source, cbs, flags);
			}
			else
			{
				// Only IconDoneDownloading is passed on this path, so onUnload is not forwarded.
				_req = FCDownloadManagerSimple.instance.Download(filename, flags, IconDoneDownloading);
			}
		}
		else
		{
			// external/direct download
			System.Action<DownloadRequest> cbUnloaded = (DownloadRequest r) =>
			{
				if (onUnload != null)
				{
					onUnload();
				}
			};
			_req = FCDownloadManagerSimple.instance.Download(filename, flags, IconDoneDownloading, cbUnloaded, _debug);
		}
		// Cleared after every request, because the manager can hand back an in-progress request
		// that an earlier call marked old.
		_req._old = false;

		if ((_flags & DownloadFlags.CacheToDisk) == DownloadFlags.CacheToDisk && !existing)
		{
			_req.TextureUseStart(source);
		}
	}

	private bool IconDoneDownloading(DownloadRequest req)
	{
		// this == null uses Unity's check for a destroyed object. A false return, for example for
		// a request whose filename has since been replaced, leaves the sprite unchanged.
		if (this == null || _go == null || _image == null || _image.gameObject == null)
		{
			FC.Debug.LogWarning("IconDoneDownloading: ERROR! something is null: "+_filename);
			return false;
		}
		else if (req._filename != _filename)
		{
			FC.Debug.LogWarning(string.Format("IconDoneDownloading: ERROR! filename doesn't match. got({0}) expected({1})", req._filename, _filename));
			return false;
		}
		else if (req._texture == null)
		{
			FC.Debug.LogWarning(string.Format("IconDoneDownloading: ERROR! texture is null. filename({0})", _filename));
			return false;
		}
		else
		{
			LoadTexture(req._texture);

			_image.gameObject.SetActive(true);
			gameObject.SetActive(true);
			return true;
		}
	}

	private void IconDownloadingError(DownloadRequest obj)
	{
		FC.Debug.LogError("Error downloading FCQuadSpriteDownload icon: "+obj._error + ": "+obj._filename);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		if ((_flags & DownloadFlags.CacheToDisk) == DownloadFlags.CacheToDisk && _req != null)
		{
			_req.TextureUseEnd(_source);
		}
	}
}
