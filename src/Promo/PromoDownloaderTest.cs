/*
 * Downloads a promo asset bundle from PromoURL on start or on a key press and hands the loaded
 * bundle to PromoManager. The success callback asks the request to load its bundle, and the
 * bundle-loaded callback then adds the promo.
 */
using UnityEngine;
using System;

public class PromoDownloaderTest : MonoBehaviour
{
    //Downloading assets
    public string PromoURL = string.Empty;
    public int Version;

    public bool LoadOnStart;
    public KeyCode LoadOnKey = KeyCode.P;

    void Start()
    {
        if (LoadOnStart)
        {
            DownloadPromo();
        }
    }

    private void Update()
    {
        if (Input.GetKeyDown(LoadOnKey))
        {
            DownloadPromo();
        }
    }

    private void DownloadPromo()
    {
        DownloadRequestCallbackGroup callbackGroup = new DownloadRequestCallbackGroup();
        callbackGroup._successCb = OnPromoDownloaded;
        callbackGroup._assetBundleLoadedCb = OnBundleLoaded;
        DownloadManager.instance.DownloadPromo(PromoURL, DownloadRequestSource.Promo, callbackGroup, 0);
    }

    public bool OnPromoDownloaded(DownloadRequest request)
    {
        FC.Debug.Log("Attempted to downloaded promo " + request + " with path " + request._path);
        request.LoadAssetBundle(DownloadRequestSource.Promo);
        return true;
    }

    public void OnBundleLoaded(DownloadRequest request)
    {
        PromoManager.instance.AddPromo(request._assetBundle, null, null, null);
        // Unload(false) frees the bundle's own data but keeps assets already loaded from it.
        request._assetBundle.Unload(false);
    }
}
