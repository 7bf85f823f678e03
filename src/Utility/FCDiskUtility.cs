/*
 * Reads and writes byte files under Application.persistentDataPath, either at its root (instance)
 * or in a cache subfolder (instanceCache). Each constructor call replaces the matching static. The
 * cache variant keeps _onDisk, a set of names known to be on disk, so Add skips rewriting them and
 * GetFullPathIfExists skips the disk check. Write failures are reported to the user and uploaded
 * through HandleDiskFullException instead of thrown. The cache constructor reports a crash if last
 * run's marker file remains, then recreates it; ShutdownNormallyFile_Delete removing it keeps the
 * next start from reporting one.
 */
using System.Collections.Generic;
using System.IO;

public class FCDiskUtility
{
	public static FCDiskUtility instanceCache;
	public static FCDiskUtility instance;
	private string _rootFolder;
	private bool _isCache;
	/// <summary>
	/// Holds filenames relative to the root folder, as passed to Add.
	/// </summary>
	public HashSet<string> _onDisk; //Cache only. 
	private const string SHUTDOWN_NORMALLY_FILE = "wrekt.txt";

	public FCDiskUtility(bool isCache)
	{
		_isCache = isCache;
		if (isCache)
		{
			instanceCache = this;
			_onDisk = new HashSet<string>();
			_rootFolder = string.Format("{0}/cache/", UnityEngine.Application.persistentDataPath);
			CreateRootFolder();
			// The check must run before the marker is created, or this run's own marker would
			// always be found.
			ShutdownNormally_Check();
			ShutdownNormallyFile_Create();
		}
		else
		{
			instance = this;
			_rootFolder = string.Format("{0}/", UnityEngine.Application.persistentDataPath);
		}
	}

	public bool Add(string filename, byte[] bytes)
	{
		string fullPath = GetFullPath(filename);
		// A known name returns true without writing, even if the new bytes differ from those on
		// disk.
		if (_isCache && _onDisk.Contains(filename))
		{
			return true;
		}
		bool success = true;
		try
		{
			// Creates any subfolders named in the filename, e.g. "a/b/c.bin" creates "cache/a/b".
			string directory = Path.GetDirectoryName(fullPath);

			if (!Directory.Exists(directory))
			{
				Directory.CreateDirectory(directory);
			}
		}
		catch (System.Exception e)
		{
			success = false;
			HandleDiskFullException(e, fullPath);
		}

		if (success)
		{
			FileInfo newFile = new FileInfo(fullPath);
			if (newFile == null)
			{
				FC.Debug.LogError("FCCacheDisk: Add: get file info for writing failed: " + fullPath);
				// this probably isn't an error we should throw.
			}
			else
			{
				try
				{
					// An existing file is removed before File.Create writes it anew.
					if (newFile.Exists)
					{
						// This will fix "UnauthorizedAccessException: Access to the path...is denied" when downloading cache files multiple times
						// I believe this exception is thrown because we are now checking if the cache file exists in HttpManager.Get()
						newFile.Delete();
					}
				}
				catch (System.Exception e)
				{
					success = false;
					HandleDiskFullException(e, fullPath);
				}
			}
		}

		if (success)
		{
			try
			{
				// A failure here leaves success false, so the name is not added to _onDisk.
				FileStream fs = File.Create(fullPath);
				fs.Write(bytes, 0, bytes.Length);
				fs.Close();
			}
			catch (System.Exception e)
			{
				success = false;
				HandleDiskFullException(e, fullPath);
			}
		}
		if (success &&
			_isCache)
		{
			_onDisk.Add(filename);
		}
		return success;
	}

	public byte[] Get(string filename)
	{
		string fullPath = GetFullPath(filename);
		if (DoesFileExist(fullPath))
		{
			// Returns null for a missing file; read errors from File.ReadAllBytes are not routed
			// through HandleDiskFullException.
			return File.ReadAllBytes(fullPath);
		}
		return null;
	}

	public string GetFullPathIfExists(string filename)
	{
		string fullPath = GetFullPath(filename);
		// A name in the set returns its path without touching the disk; a file found on disk is
		// added to the set.
		if (_onDisk.Contains(filename))
		{
			return fullPath;
		}
		else if (DoesFileExist(fullPath))
		{
			_onDisk.Add(filename);
			return fullPath;
		}
		return null;
	}

	public void Delete(string filename)
	{
		DeleteFile(filename);
	}

	private void CreateRootFolder()
	{
		if (!Directory.Exists(GetFullPath(string.Empty)))
		{
			Directory.CreateDirectory(GetFullPath(string.Empty));
		}
	}

	public string GetFullPath(string filename)
	{
		// Plain concatenation onto a root ending in "/", so filenames are relative, e.g. root +
		// "x.png".
		return string.Format("{0}{1}", _rootFolder, filename);
	}

	private bool DoesFileExist(string fullPath)
	{
		return File.Exists(fullPath);
	}

	private void HandleDiskFullException(System.Exception ex, string extraInfo = null)
	{
		// Detected by the text "Disk full" in the exception; any other error shows its message
		// with Retry and uploads at most 200 characters.
		if (ex.ToString().Contains("Disk full"))
		{
			Brain.instance.ShowGenericErrorMessage("Error: Your device is out of storage space. Free up space on your device to enable Jackpot Bonus Casino to load faster.", null, "OK");
			RemoteSaves.instance.UploadUserError("download_error", "device out of storage space", false);
		}
		else
		{
			Brain.instance.ShowGenericErrorMessage("Error: " + ex.Message, null, "Retry");
			FC.Debug.Log(ex.ToString());
			if (extraInfo != null)
			{
				FC.Debug.Log("ExtraInfo: " + extraInfo);
			}
			string exText = ex.ToString();
			// Min keeps Substring in range for texts shorter than 200 characters.
			RemoteSaves.instance.UploadUserError("disk_error", exText.Substring(0, System.Math.Min(200, exText.Length)), false);
		}
	}

	private void DeleteFile(string filename)
	{
		if (_isCache)
		{
			_onDisk.Remove(filename);
		}
		string fullPath = GetFullPath(filename);
		if (File.Exists(fullPath))
		{
			File.Delete(fullPath);
		}
	}

	public void DeleteDirectory(string filename)
	{
		// A dummy file name lets GetDirectoryName return the folder itself, e.g. "themes/x" gives
		// root + "themes/x"; an empty name targets the root folder.
		string fullpath = GetFullPath(filename + "/blah.txt");
		string directory = Path.GetDirectoryName(fullpath);
		if (directory.IsNotEmpty() &&
			Directory.Exists(directory))
		{
			try
			{
				Directory.Delete(directory, true);
			}
			catch (System.Exception e)
			{
				FC.Debug.LogErrorFormat("DeleteDirectory: failed deleting '{0}': {1}", directory, e.ToString());
			}
			if (_isCache)
			{
				// Clears the whole set, not only names under the deleted folder.
				_onDisk.Clear();
			}
			// Recreates the root in case the deleted folder was the root itself.
			CreateRootFolder();
		}
	}

	public void ShutdownNormallyFile_Create()
	{
		// Any error creating the marker is silently ignored.
		try {
			string fullPath = GetFullPath(SHUTDOWN_NORMALLY_FILE);
			FileStream fs = File.Create(fullPath);
			fs.Close();
		} catch {}
	}

	public void ShutdownNormallyFile_Delete()
	{
		DeleteFile(SHUTDOWN_NORMALLY_FILE);
	}

	public void ShutdownNormally_Check()
	{
		if (File.Exists(GetFullPath(SHUTDOWN_NORMALLY_FILE)))
		{
			// The marker was not deleted during the previous session, so an app_crash debug event
			// is sent.
			TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.debug)
			{
				sub1 = TrackingEventSub1.app_crash,
			}, true);
		}
	}
}
