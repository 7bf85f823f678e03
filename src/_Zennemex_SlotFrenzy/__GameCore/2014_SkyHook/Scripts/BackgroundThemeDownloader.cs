using UnityEngine;

public static class BackgroundThemeDownloader
{
    private static bool _started = false;
    /// <summary>
    /// Subscribes only once, because _started is never reset.
    /// </summary>
    public static void Start()
    {
        if (_started)
        {
            return;
        }

        _started = true;
        // Either event reruns the check: one fires when the download queue drains, the other after
        // promos are checked. A theme is queued only when nothing else is downloading and all
        // promos are in.
        DownloadManager.instance._onEmptyQueue += OnEmptyQueue;
        PromoManager.instance._onCheckedForActivePromos += OnEmptyQueue;

        OnEmptyQueue();
    }

    private static void OnEmptyQueue()
    {
        // Check the list of unlocked machines, and decide, for the background
        // download, which of those not currently downloaded to download next.
        // We'll check AFTER promo stuff gets downloaded.

        // If we already have a few unlocked, we don't need to unlock anything else
        if (DataPersister.instance._data.unlockedMachines.Count > 3)
        {
            DownloadManager.instance._onEmptyQueue -= OnEmptyQueue;
            PromoManager.instance._onCheckedForActivePromos -= OnEmptyQueue;

            return;
        }
        
        if (DownloadManager.instance._currentDownload != null || DownloadManager.instance._queue.Count > 0)
        {
            return;
        }

        if (PromoManager.instance._checkedPromos == false || PromoManager.instance._allPromosDownloaded == false)
        {
            return;
        }

        foreach (string themeId in DataPersister.instance._data.unlockedMachines)
        {
            SlotMachineLobbyConfig config = UiManager.instance.GetThemeConfig(themeId);
            if (config != null && config._Download && DownloadManager.instance.IsThemeDownloaded(themeId) == false)
            {
                DownloadManager.instance.DownloadThemeInBackground(themeId);
                // Only one theme is started per call. The next one is picked when the queue
                // empties again.
                return;
            }
        }
        
        // Every unlocked theme that needs downloading is already present, so stop listening.
        DownloadManager.instance._onEmptyQueue -= OnEmptyQueue;
        PromoManager.instance._onCheckedForActivePromos -= OnEmptyQueue;
    }
}
