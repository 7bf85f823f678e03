/*
 * Keeps one process-wide list of loaded asset bundles, reached through static methods on the
 * instance that the constructor registers. An instance must therefore be constructed before any
 * static call. Destroyed bundles read as null and are pruned during scans, and lookups search
 * bundles in the order they were added.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;

public sealed class AssetBundleManager
{
    public static AssetBundleManager Instance=null;

    private List<AssetBundle> _assetBundles;

	public AssetBundleManager()
	{
		_assetBundles = new List<AssetBundle>();
		Instance = this;
	}

    public static void addBundle(AssetBundle bundle)
    {
		if(!Instance._assetBundles.Contains(bundle)) {
       		Instance._assetBundles.Add(bundle);			
		}
		
		FC.Debug.Log(string.Format("AssetBundleManager: now have {0} loaded bundles.", Instance._assetBundles.Count));
    }

    public static void removeBundle(AssetBundle bundle)
    {
        Instance._assetBundles.Remove(bundle);
    }
	
	/// <summary>
	/// Unloads every live bundle together with the objects loaded from it, empties the list, and
	/// then asks UiManager to unload assets.
	/// </summary>
	public static void removeAllBundles()
	{
		for(int i = 0; i < Instance._assetBundles.Count; i++) {
			if(Instance._assetBundles[i] != null) {
           	 	Instance._assetBundles[i].Unload(true);
			}
        }

        Instance._assetBundles.Clear();

		UiManager.instance.UnloadAssets(0f, true);
	}

	// for debugging
	public string GetBundleNames()
	{
		// Restarts the whole pass after removing a null entry, because the removal shifts indices
		// while n stays fixed for that pass.
		while(true) {
			bool listModified = false;
			StringBuilder sb = new StringBuilder();
			for(int i = 0, n = _assetBundles.Count; i < n; i++) {
				AssetBundle bundle = _assetBundles[i];
				if(bundle == null) {
					_assetBundles.RemoveAt(i);
					listModified = true;
					break;
				}
				sb.Append((bundle.mainAsset != null) ? (bundle.mainAsset.name) : (bundle.name));
				if(i < n - 1) {
					sb.Append(", ");
				}
        	} 
			if(!listModified) {
				return sb.ToString();
			}
		}
	}
	
    /// <summary>
    /// Returns the object referenced by the first tk2dResource found at path, cast to T. A resource
    /// with a null reference is logged and the search moves on, and if nothing matches the result
    /// is null.
    /// </summary>
    public T getTk2dResourceForGuid<T>(string path) where T : Object
    {
        System.Type type = typeof(tk2dResource);

		while(true) {
			bool listModified = false;
			for(int i = 0; i < _assetBundles.Count; i++) {
				AssetBundle bundle = _assetBundles[i];
				if(bundle == null) {
					_assetBundles.RemoveAt(i);
					listModified = true;
					break;
				}
				tk2dResource resource = bundle.LoadAsset(path, type) as tk2dResource;
				if(resource != null) {
					if(resource.objectReference == null) {
						FC.Debug.LogError("resource has a null object reference: "+path);
					} else {
	               		return resource.objectReference as T;					
					}
				}
        	}
			if(!listModified) {
	        	return null;
			}
		} 	
        
    }
}
