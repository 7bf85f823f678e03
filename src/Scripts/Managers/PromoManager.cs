using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

public class PromoManager : MonoBehaviour 
{
    public const float PromoCheckInterval = 900f; //in seconds
    //full list of promos the server passes down
    private PromoInfo[] _fullPromoList = null; 
    //this is the forced promo list - indicates which promos should be ignore the combed segmented list
    private List<PromoInfo> _forcePromoList = new List<PromoInfo>(); 
    //This converts the full promo list into sections (example: web, lobby, outhouse) and chooses the most valid promo for each section
    private Dictionary<string, List<PromoInfo>> _segmentedPromoList = new Dictionary<string, List<PromoInfo>>();
    //this is a list of the sorted promos that we should try to pull down from the server and display in the client based on the segmented list
    private List<PromoInfo> _promosToDisplay = new List<PromoInfo>();
    //these are the currently active promos
    public List<Promo> _promos = new List<Promo>();
    //all currently valid theme unlock promos
    private List<Promo> _machineUnlockPromos = new List<Promo>();
    //stores the currently active requests
    public Dictionary<string, DownloadRequest> _downloadRequests = new Dictionary<string, DownloadRequest>(); 
    //this is here so we can notify the Promo itself when the download request is complete, so it can execute special functionality
    public Dictionary<string, Promo> _loadedPromos = new Dictionary<string, Promo>(); 
    //whether or not we should be showing promos
    public static bool PromosOn { get { return (GameLoadingManager.instance != null); } }
	//whether or not we've received the promo list from the server
    public bool _checkedPromos = false; 
    //the time when we should be checking for the next batch of promos from the server
    public float _nextCheckTime = 0;
    //this indicates whether or not all promo windows have been downloaded (or failed to download) - if this is true, the loading spinner should stop
    public bool _allPromosDownloaded 
    { 
        get 
        {
            // No requests, or only null entries, counts as fully downloaded.
            if (_downloadRequests != null && _downloadRequests.Count > 0)
            {
                foreach (KeyValuePair<string, DownloadRequest> download in _downloadRequests)
                {
                    if (download.Value != null && !download.Value._complete)
                    { 
                        return false; 
                    }
                }
            }
            return true;
        }
    }
	//tells us if there is a promo that can be shown
	public bool PromosAvailableToShow
	{
		get
		{
			foreach (Promo promo in _promos) 
			{
				if(promo.ReadyToShow)
				{
					return true;
				}
			}
			return false;
		}
	}
    //test mode - this can be used to test promos in dev/staging/qa without hooking it up in the response (not being used at the moment)
    public static bool _testMode;
    //called when the window is closed by the user
    public event System.Action<Promo> _onPromoWindowClosed;
    //called after checking for active promos
    public event System.Action _onCheckedForActivePromos;
    //hacky way to stop the coin store from showing (used for when you show tournament results, which should trump the coin store)
    public static bool _cancelShowingCoinStore;

    public static PromoManager instance; //singleton
	
	void Awake()
	{
        instance = this;
        StartCoroutine(CheckForOldPromos());
	}

    IEnumerator CheckForOldPromos()
    {
        // Waits until the game is fully loaded and DownloadManager exists. The extra 120 seconds
        // keeps disk cleanup out of startup.
        while ( !Brain.FullyLoaded || DownloadManager.instance == null )
        {
            yield return 1;
        }
        yield return new WaitForSeconds(120f);
        // Promos whose seen time is more than 14 days old get their cached folder deleted.
        DateTime oldTime = DateTime.UtcNow.AddDays(-14);
        PersistedDataLog log = DataPersister.instance._log;
        List<string> oldKeys = new List<string>();
        foreach ( KeyValuePair<string, DateTime> promoTimePair in log.seenPromoLog)
        {
            if ( promoTimePair.Value < oldTime )
            {
                oldKeys.Add(promoTimePair.Key);
            }
        }
        foreach ( string key in oldKeys)
        {
            // Only folder index 1 is visited, so the path is always "promos-2/1/<key>".
            for ( int i = 1; i <= 1; ++i )
            {
                string path = string.Format( "{0}/{1:N0}/{2}", "promos-2", i, key );
                string fullPath = FCDiskUtility.instanceCache.GetFullPath(path );
                if ( Directory.Exists(fullPath))
                {
                    FC.Debug.Log("PromoManager: Deleting Old Promo - " + key );
                    Directory.Delete( fullPath, true);
                    // The seen entry is dropped only when the folder existed. Entries without a
                    // folder stay and are checked again on the next launch.
                    if ( log.seenPromoLog.ContainsKey(key))
                    {
                        log.seenPromoLog.Remove(key);
                    }
                }
            }
            // Waits 30 seconds after each old key to spread the deletes out.
            yield return new WaitForSeconds(30f);
        }
    }

    //adds a promo and instantiates the prefab, and returns it, handles non-downloaded promos
    public Promo AddPromo(AssetBundle bundle, string PromoID = "", PromoInfo response = null, GameObject prefab = null)
    {
        // With no prefab, the first asset in the bundle is used, so the bundle must hold at least
        // one asset.
        if ( prefab == null )
        {
            prefab = bundle.LoadAllAssets()[0] as GameObject;
        }
        GameObject obj = (GameObject)Instantiate(prefab);
        obj.transform.localScale = Vector3.one;
        Promo promo = obj.GetComponent<Promo>();
        promo._id = PromoID;
        promo._info = response;
        // response defaults to null but is dereferenced here, so callers must always pass it.
        promo._iapPackageDatas = response._iapPackageData;
        promo._minutesBetweenShows = response._showTime;
        promo.InitializePromo(false);
        AddPromo(_promos, promo);
        // Keeps _promos ordered by _priority, then by server list position.
        _promos.Sort(SortPromos);
        return promo;
    }

    public void ClearAllPromos()
    {
        _promos.Clear();
        _machineUnlockPromos.Clear();
    }

    //tells us if we should make a new call to the server to get new promos - if force is true, it will make a new call regardless of whether or not it's been 15 minutes or more
    public bool ShouldRefreshPromos(bool force = false)
    {
        // force skips both the interval and the PromosOn check. Any true result pushes the next
        // check 900 seconds ahead.
        if ((Time.time >= _nextCheckTime && PromosOn) || force)
        {
            _nextCheckTime = Time.time + PromoCheckInterval;
            return true;
        }
        return false;
    }

    //converts the sorted promo list into a segmented based on segment and chooses the most valid promo for each segment
    private void GenerateSegmentedPromoList()
    {
        // A null or empty server list leaves the previous segmented list in place.
        if (_fullPromoList != null && _fullPromoList.Length > 0)
        {
            _segmentedPromoList = new Dictionary<string, List<PromoInfo>>();
            //loop through the total promo list
            for (int p = _fullPromoList.Length, i = 0; i < p; ++i)
            {
                PromoInfo tempInfo = _fullPromoList[i];
                // _priority2 is the position in the server list and breaks ties between equal
                // _priority values.
                tempInfo._priority2 = i;
                //if this promo's trigger should trigger, then put in it's segment
                if (tempInfo.IsCurrentlyValidPromo())
                {
                    //convert it's segment from a single string into the proper list format, chosing the highest priority promo in it's segment
                    string segment = _fullPromoList[i]._segmentName;
                    // Each segment list stays in ascending _priority order. A new promo goes in
                    // before the first entry with a higher number.
                    if (_segmentedPromoList.ContainsKey(segment))
                    {
                        List<PromoInfo> list = _segmentedPromoList[segment];
                        for (int q = 0; q < list.Count; q++)
                        {
                            if (tempInfo._priority < list[q]._priority)
                            {
                                list.Insert(q, tempInfo);
                                break;
                            }
                            else if (tempInfo._priority == list[q]._priority)
                            {
                                PersistedDataLog log = PersistedDataLog.GetLog();
                                DateTime loopingPromoSeenTime = DateTime.MinValue;
                                // On a miss, TryGetValue leaves DateTime.MinValue, so an unseen
                                // promo counts as seen earliest.
                                log.seenPromoLog.TryGetValue(tempInfo._id, out loopingPromoSeenTime);
                                if (tempInfo.GetPromoInstanceTriggerEndTime(loopingPromoSeenTime) > DateTime.UtcNow)
                                {
                                    list.Insert(q, tempInfo);
                                    break;
                                }
                                else
                                {
                                    DateTime previousPromoSeenTime = DateTime.MinValue;
                                    if (log.seenPromoLog.TryGetValue(list[q]._id, out previousPromoSeenTime))
                                    {
                                        if (loopingPromoSeenTime < previousPromoSeenTime && list[q].GetPromoInstanceTriggerEndTime(previousPromoSeenTime) < DateTime.UtcNow)
                                        {
                                            list.Insert(q, tempInfo);
                                            break;
                                        }
                                    }
                                }
                            }
                            // No earlier slot was found by the last entry, so the promo is
                            // appended.
                            if (q + 1 == list.Count)
                            {
                                list.Insert(q + 1, tempInfo);
                                break;
                            }
                        }
                    }
                    else
                    {
                        _segmentedPromoList.Add(segment, new List<PromoInfo>());
                        _segmentedPromoList[segment].Add(tempInfo);
                    }
                }
            }
        }
    }

    public DateTime GetAndSetEndTimeForPromoId(PromoInfo info)
    {
        string promoId = info != null ? info._id : null;
        if (info != null)
        {
            PersistedDataLog log = PersistedDataLog.GetLog();
            if (log.seenPromoLog.ContainsKey(promoId))
            {
                // Once the retrigger time is reached, the seen time restarts at now, which opens a
                // new display window.
                if (info.TimeForRetrigger(log.seenPromoLog[promoId]))
                {
                    FC.Debug.Log("PromoWindow.GetAndSetEndTimeForPromoId: TIME TO RESET VIEW TIME: " + promoId);
                    log.seenPromoLog[promoId] = DateTime.UtcNow;
                }
            }
            else
            {
                FC.Debug.Log("PromoWindow.GetAndSetEndTimeForPromoId: FIRST TIME SEEING PROMO: " + promoId);
                log.seenPromoLog.Add(promoId, DateTime.UtcNow);
            }
            return info.GetPromoInstanceDisplayEndTime(log.seenPromoLog[promoId]);
        }
        // A null info logs an error and returns DateTime.MinValue.
        FC.Debug.LogError("PromoWindow.GetAndSetEndTimeForPromoId: Error! couldn't find this promo id in our list: " + promoId);
        return DateTime.MinValue;
    }

    //previously was used to make sure two popups didn't show up at once - now it's only used to prevent showing low sales in the daily bonus window, so it may be unecessary
	public bool IsForcedPromo(PromoInfo promoToCheck)
	{
        if (_forcePromoList != null && _forcePromoList.Count > 0 && promoToCheck != null)
        {
            for (int i = 0; i < _forcePromoList.Count; i++)
            {
                // A forced promo matches only when both id and segment are equal.
                if ((_forcePromoList[i]._id == promoToCheck._id && _forcePromoList[i]._segmentName == promoToCheck._segmentName))
                {
                    return true;
                }
            }
        }
		return false;
	}

    private void GenerateListOfPromosToDisplay()
    {
        PersistedDataLog log = PersistedDataLog.GetLog();
        _promosToDisplay = new List<PromoInfo>();
        if (_forcePromoList != null && _forcePromoList.Count > 0)
        {
            // Forced promos replace segment selection entirely and are not sorted. This assigns
            // the same list object, not a copy.
            _promosToDisplay = _forcePromoList;
        }
        else
        {
            foreach (KeyValuePair<string, List<PromoInfo>> segment in _segmentedPromoList)
            {
                List<PromoInfo> sortedSegmentList = segment.Value;
                int p = sortedSegmentList.Count;
                // Each segment yields at most one promo, in sorted order. It is the first unseen
                // promo, or the first one inside its trigger window or due for retrigger. An
                // in-window promo that is not currently active stops the scan without being added.
                for (int i = 0; i < p; ++i)
                {
                    PromoInfo segmentPromoInfo = sortedSegmentList[i];
                    if (log.seenPromoLog.ContainsKey(segmentPromoInfo._id))
                    {
                        DateTime promoTime = log.seenPromoLog[segmentPromoInfo._id];
                        // promoTime < now excludes seen times pushed into the future by
                        // OnBundleLoaded.
                        bool isActive = (promoTime < DateTime.UtcNow && (segmentPromoInfo.GetPromoInstanceTriggerEndTime(promoTime) > DateTime.UtcNow));
                        bool isNewTime = segmentPromoInfo.TimeForRetrigger(promoTime);
                        if (isActive || isNewTime)
                        {
                            if (isNewTime || segmentPromoInfo.IsCurrentlyActivePromo())
                            {
                                _promosToDisplay.Add(segmentPromoInfo);
                            }
                            break;
                        }
                    }
                    else
                    {
                        _promosToDisplay.Add(segmentPromoInfo);
                        break;
                    }
                }
            }
            _promosToDisplay.Sort(SortPromoInfos);
        }
    }
    
    private static int SortPromoInfos(PromoInfo a, PromoInfo b)
    {
        int temp = a._priority.CompareTo(b._priority);
        if (temp == 0)
        {
            temp = a._priority2.CompareTo(b._priority2);
        }
        return temp;
    }

    private static int SortPromos(Promo a, Promo b)
    {
        int temp = a._info._priority.CompareTo(b._info._priority);
        if (temp == 0)
        {
            temp = a._info._priority2.CompareTo(b._info._priority2);
        }
        return temp;
    }

    // If clearAllForced is true, it will clear all of the old forced promos, and only allow for the new promo to show and the segment id does not matter
    // If the promo id is incorrect, no promo will be clear, and either no promo will show or will show the next one in the queue.
	public void ForcePromo(string promoId, bool clearAllOldForcedPromos, string segmentId)
	{
        PromoInfo promoToForce = null;
        // An empty list is logged but processing continues with no match. Only a null list
        // returns.
        if (_fullPromoList == null || _fullPromoList.Length <= 0)
        {
            FC.Debug.LogError("NO PROMOS LOADED IN CLIENT!");
            if (_fullPromoList == null)
            {
                return;
            }
        }
        for (int i = 0; i < _fullPromoList.Length; i++)
        {
            if (_fullPromoList[i]._id == promoId && (segmentId.IsEmpty() || _fullPromoList[i]._segmentName == segmentId))
            {
                promoToForce = _fullPromoList[i];
                FC.Debug.Log("Found promo with id " + promoId + " on the client");
                break;
            }
        }
        // With no match, old promos are still cleared and the check re-runs, so any other eligible
        // promos can show.
        if ( promoToForce == null )
        {
            FC.Debug.LogError("Could not find promo on the client! ID: " + promoId + " Full promo list: ");
			for( int i = 0; i < _fullPromoList.Length; i++ )
			{
				FC.Debug.Log((i+1) + ": " + _fullPromoList[i]._id);
			}
        }
        if (_promos != null)
        {
            // A promo survives only when clearAllOldForcedPromos is false and it matches a forced
            // promo by id and segment.
            for (int i = 0; i < _promos.Count; i++)
            {
                bool shouldDelete = true;
                if (!clearAllOldForcedPromos)
                {
                    for (int ii = 0; ii < _forcePromoList.Count; ii++)
                    {
                        if (_forcePromoList[ii]._id == _promos[i]._id
                            && _forcePromoList[ii]._segmentName == _promos[i]._info._segmentName)
                        {
                            shouldDelete = false;
                            break;
                        }
                    }
                }
                if (shouldDelete)
                {
                    _promos[i].DestroyPromo();
                }
            }
        }
        // The forced list is cleared only after the destroy loop, because that loop reads the old
        // list.
        if ( clearAllOldForcedPromos)
        {
            _forcePromoList = new List<PromoInfo>();
        }
        PersistedDataLog log = PersistedDataLog.GetLog();
        // Forgetting the seen time makes the forced promo count as never seen, so its window
        // starts fresh.
        if ( log.seenPromoLog.ContainsKey(promoId))
        {
            log.seenPromoLog.Remove(promoId);
        }
        if ( promoToForce != null )
        {
            _forcePromoList.Add(promoToForce);
        }
        CheckForActivePromos();
    }

    private void CheckForActivePromos()
    {
        //check to make sure we actually got promos from the server
        if (_fullPromoList != null && _fullPromoList.Length > 0)
        {
            if (_promos != null)
            { 
                // Existing promos get a chance to remove themselves before the lists are rebuilt.
                for (int i = 0; i < _promos.Count; i++)
                {
                    _promos[i].PotentiallyDeletePromo();
                }
            }

            GenerateSegmentedPromoList();
            GenerateListOfPromosToDisplay();

            //now that we have a sorted list of active promos (_promosToDisplay), we want to download all of them in order
            if (_promosToDisplay != null && _promosToDisplay.Count > 0)
            {
                gameObject.SetActive(true);
                for (int i = 0; i < _promosToDisplay.Count; i++)
                {
                    bool allowDownload = true;
                    // Skips promos that already have an instance. While any promo lacks _info,
                    // nothing is downloaded on this pass.
                    for (int ii = 0; ii < _promos.Count; ii++)
                    {
                        if ( _promos[ii]._info == null || _promos[ii]._id == _promosToDisplay[i]._id)
                        {
                            allowDownload = false;
                            break;
                        }
                    }
                    if (allowDownload)
                    {
                        DownloadPromo(_promosToDisplay[i]);
                    }
                }
            }

        }
        // Listeners are told the check finished even when nothing was found. An empty result also
        // raises the close event so popup chains don't stall.
        OnCheckedForActivePromos();
        if ( _promosToDisplay == null || _promosToDisplay.Count == 0 )
        {
            OnPromoWindowClosed(null);
        }
    }

    //called after checking for active promos
    public void OnCheckedForActivePromos()
    {
        if (_checkedPromos && _onCheckedForActivePromos != null)
        {
            _onCheckedForActivePromos();
        }
    }

    //called when our service handler gets the promo list from the server
    public IEnumerator GotNewPromos(PromoInfo[] promos)
    {
        // Receiving a list counts as a check, so the next refresh waits the full interval.
        _nextCheckTime = Time.time + PromoCheckInterval;
        while (!DataPersister.instance._loadedData || string.IsNullOrEmpty(DataPersister.instance._data.guid) || !Brain._fullyLoaded || !TuningDataManager.instance._tuningDataDownloaded)
        {
            yield return 1;
        }
        // Waits until at least one second of game time has passed.
        while (Time.time < 1f)
        {
            yield return 1;
        }
        // Captures whether promos were received before, so lobby popups run only on the first
        // list.
        bool _wasCheckedPromos = _checkedPromos;
        _checkedPromos = true;
        // Promo prices come from SKUs, so processing waits for billing support unless IAP is free.
        if (!IAPManager.instance._billingSupported && !IAPManager.IsFreeIap() )
        {
            FC.Debug.LogWarning("Waiting for the SKUs to download before we process promos!");
            while (!IAPManager.instance._billingSupported && !IAPManager.IsFreeIap() )
            {
                yield return 1;
            }
        }
        _fullPromoList = promos;
        CheckForActivePromos();
        if (!_wasCheckedPromos)
        {
            //only try showing the lobby popups the first time we get promos
            instance.TryShowingLobbyPopUps();
        }
    }

    //gets the current list of promos from the server
    public PromoInfo[] GetFullPromoList()
    {
        return _fullPromoList;
    }

    //starts the loading of the promo bundle - once it's downloaded, we'll add it
    private void DownloadPromo(PromoInfo promoToDownload)
    {
        DownloadRequestCallbackGroup group = new DownloadRequestCallbackGroup();
        group._successCb = OnPromoDownloaded;
        group._assetBundleLoadedCb = OnBundleLoaded;
        group._errorCb = OnPromoDownloadError;
        DownloadRequest request = DownloadManager.instance.DownloadPromo(promoToDownload._url, DownloadRequestSource.Promo, group, 0);
        // Any earlier request for the same file is dropped, so one file maps to one key.
        foreach (KeyValuePair<string, DownloadRequest> acquire in _downloadRequests)
        {
            if ( acquire.Value._filename == request._filename)
            {
                _downloadRequests.Remove( acquire.Key);
                break;
            }
        }
        // Requests are keyed by GetUniqueId, and OnBundleLoaded matches them back by that key.
        if (_downloadRequests.ContainsKey(promoToDownload.GetUniqueId()))
        {
			_downloadRequests[promoToDownload.GetUniqueId()] = request;
        }
        else
        {
			_downloadRequests.Add(promoToDownload.GetUniqueId(), request);
        }
    }

    private void OnPromoDownloadError(DownloadRequest downloadRequest)
    {
		// A failed download still raises the close event so waiting listeners continue.
		OnPromoWindowClosed(null);
    }

    //the following is used to ask the DownloadManager to download the bundle, the returned bundle can be cached or downloaded
    public bool OnPromoDownloaded(DownloadRequest request)
    {
        FC.Debug.Log("Attempted to downloaded promo " + request + " with path " + request._path);
        // Returning true reports the download as handled.
        request.LoadAssetBundle(DownloadRequestSource.Promo); //load the bundle synchronously - this doesn't download the bundle
        return true;
    }

    public void OnBundleLoaded(DownloadRequest request)
    {
        foreach (KeyValuePair<string, DownloadRequest> entry in _downloadRequests)
        {
            if (entry.Value._filename == request._filename)
            {
				// Stores the loaded request in place of the original one.
				_downloadRequests[entry.Key] = request;
                PromoInfo promoInfo = null;
				for( int i = 0; i < _promosToDisplay.Count; i++ )
				{
					// No break, so the last matching entry in the display list wins.
					if( _promosToDisplay[i].GetUniqueId() == entry.Key )
					{
						promoInfo = _promosToDisplay[i];
					}
				}
                if (promoInfo == null)
                {
                    FC.Debug.LogError("Error! Couldn't find promo info for downloaded promo! " + request._filename);
                    return;
                }
                Promo promo = instance.AddPromo(request._assetBundle, promoInfo._id, response: promoInfo);
                // Dictionary.Add throws on a duplicate key, so the id must be gone from
                // _loadedPromos by the next line.
                if ( _loadedPromos.ContainsKey(promoInfo._id))
                {
                    _loadedPromos[promoInfo._id].DestroyPromo();
                }
                _loadedPromos.Add(promoInfo._id, promo);
                // Unloading with false frees the bundle but keeps the instantiated promo.
                request._assetBundle.Unload( false);
                if (promo != null)
                {
                    // A theme unlock for a theme not valid in this game is postponed by five
                    // retrigger periods. For example, _retriggerTime 60 adds 300 minutes.
                    if ( promo.IsThemeUnlockPromo() && !UiManager.instance.IsThemeValidForGame( promo._validTheme))
                    {
                        PersistedDataLog log = PersistedDataLog.GetLog();
                        double minutesToAdd = promo._info._retriggerTime * 5d;
                        if (log.seenPromoLog.ContainsKey(promo._id))
                        {
                            // An existing seen time shifts from its own value, not from now.
                            log.seenPromoLog[promo._id] = log.seenPromoLog[promo._id].AddMinutes(minutesToAdd);
                        }
                        else
                        {
                            log.seenPromoLog.Add( promo._id, DateTime.UtcNow.AddMinutes(minutesToAdd));
                        }
                        promo.DestroyPromo();
                        // Re-checking lets another promo in the same segment take its place.
                        CheckForActivePromos();
                    }
                }
                else
                {
                    FC.Debug.LogError("Promo is null! This should never happen!");
                }
                return;
            }
        }
        FC.Debug.LogError("Could not find download request for downloaded promo! Filename: " + request._filename);
    }

	//called when a new promo is downloaded - filters through the action list to determine what needs to occur as a result
	public void ProcessNewPromo(Promo promo)
	{
		for( int i = 0; i < promo._promoActions.Length; i++ )
		{
			switch( promo._promoActions[i] )
			{
			case PromoActionType.BonusXp:
				FC.Debug.LogError("BONUS XP PROMO CURRENTLY NOT SUPPORTED");
				break;
			case PromoActionType.ThemeUnlock:
				// Machines that are already unlocked are not tracked as unlock promos.
				if( !DataPersister.instance._data.IsMachineUnlocked( promo._validTheme ) )
				{
					AddPromo(_machineUnlockPromos, promo);
					if ( UILobby.instance != null )
					{
						UILobby.instance.SetThemeUnlockPromo();
					}
				}
				break;
			case PromoActionType.ChangeSlotTuning:
				FC.Debug.LogError("CHANGE SLOT TUNING PROMOS NOT SUPPORTED");
				break;
			case PromoActionType.NewCoinStore:
                //nothing to do here anymore - the Promo associated with the coin store knows how to handle it
				break;
			default:
				break;
			}
		}
	}

	//called when a promo gets removed - filters through the actions and called the appropriate functions for removal
	public void ProcessDeletedPromo(Promo promo)
	{
		for( int i = 0; i < promo._promoActions.Length; i++ )
		{
			switch( promo._promoActions[i] )
			{
			case PromoActionType.BonusXp:
				FC.Debug.LogError("BONUS XP PROMO CURRENTLY NOT SUPPORTED");
				break;
			case PromoActionType.ThemeUnlock:
				RemovePromo(_machineUnlockPromos, promo);
				if ( UILobby.instance != null )
				{
					UILobby.instance.SetThemeUnlockPromo();
				}
				break;
			case PromoActionType.ChangeSlotTuning:
				FC.Debug.LogError("CHANGE SLOT TUNING PROMOS NOT SUPPORTED");
				break;
			case PromoActionType.NewCoinStore:
                //nothing to do here anymore - the Promo associated with the coin store knows how to handle it
				break;
			default:
				break;
			}
		}
        // A deleted promo leaves both the id lookup and the active list.
        if ( _loadedPromos.ContainsKey(promo._id))
        {
            _loadedPromos.Remove(promo._id);
        }
        RemovePromo( _promos, promo );
	}

    //reset downloaded promos - used for dev testing
    public static void ResetPromos()
    {
        FC.Debug.Log("Removing all active and inactive promos");
        // Clears seen times, active promos and the server list, then deletes the downloaded promo
        // folder.
        PersistedDataLog.GetLog().seenPromoLog.Clear();
        instance._promos.Clear();
        instance._fullPromoList = new PromoInfo[0];
        DownloadManager.instance.DeletePromoFolder();
    }

    //this makes a new call to the server for a promo list - used for dev testing
    public static void RefreshPromos()
    {
        FC.Debug.Log("Grabbing new promos from the server with our current promo save");
        // A zero check time makes the next ShouldRefreshPromos call return true.
        ResetCheckTime();
        DataPersister.instance.SaveData(true, false);
    }

	//adds the promo to the list, replacing one with the same id and segment
	private void AddPromo(List<Promo> promoList, Promo promo)
	{
        for (int i = 0; i < promoList.Count; i++)
        {
            // A promo with the same id and segment is replaced in place, keeping its position.
            if ( promoList[i]._info._id == promo._info._id && promoList[i]._info._segmentName == promo._info._segmentName )
            {
                promoList[i] = promo;
                return;
            }
        }
        promoList.Add(promo);
	}

    //removes the promo from the promo list
    private void RemovePromo(List<Promo> promoList, Promo promo)
    {
        promoList.Remove(promo);
    }

	//resets the check time, so a new sep of promos that have expired since the player logged into the game, will deactivate
    public static void ResetCheckTime()
    {
        if ( instance != null )
        {
            instance._nextCheckTime = 0f;
        }
    }

    //gets the sale or coin store promo, if any are valid
    public Promo GetSalePromo()
    {
		// Returns the first active sale or coin store promo in _promos order.
		if( _promos != null && _promos.Count > 0 )
		{
        	for (int i = 0; i < _promos.Count; i++)
			{
				if (_promos[i]._info.IsSalePromo() || _promos[i]._info.IsCoinStorePromo() )
				{
					if( _promos[i]._info.IsCurrentlyActivePromo() )
					{
						return _promos[i];
					}
				}
			}
		}
        return null;
    }

    //gets the coin store promo, if any are valid
    public Promo GetCoinStorePromo()
    {
        if (_promos != null && _promos.Count > 0)
        {
            for (int i = 0; i < _promos.Count; i++)
            {
                if (_promos[i]._info.IsCoinStorePromo() && _promos[i]._info.IsCurrentlyActivePromo())
                {
                    return _promos[i];
                }
            }
        }
        return null;
    }

	//tells us if the theme is valid in one of the passed in promos
	public bool ContainsValidPromoWithTheme( List<Promo> list, string themeId )
	{
		if( list == null || list.Count == 0)
		{
			return false;
		}
		for( int i = 0; i < list.Count; i++ )
		{
			if( list[i]._validTheme == themeId )
			{
				// Only the first promo with this theme decides the result; later matches are
				// ignored.
				return list[i]._info.IsCurrentlyActivePromo();
			}
		}
		return false;
	}

	//tells us if the passed in theme is valid in a theme unlock promo
	public bool IsThemeUnlocked( string themeId )
	{
		return ContainsValidPromoWithTheme(_machineUnlockPromos, themeId);
	}

    //sales and coin stores can be clicked from the lobby
    public bool PromoTileClicked(Transform tile)
    {
        for (int i = 0; i < _promos.Count; i++)
        {
            if (_promos[i]._info.IsSalePromo() || _promos[i]._info.IsCoinStorePromo())
            {
                if (_promos[i]._info.IsCurrentlyActivePromo())
                {
                    string eventToFire = "lobby_tile";
                    return UiManager.instance.ShowPromoPopup(_promos[i], null, eventToFire, tile);
                }
            }
        }
        return false;
    }

    //tries to show sale promos - used in deluxe if the player hasn't received a daily bonus recently or the bonus is still valid)
    public bool ShowSalePromo( System.Action noPurchaseCloseCb = null)
    {
        Promo salePromo = GetSalePromo();
        if (salePromo != null)
        {
            // An active coin store promo that is currently valid gets no close callback, so
            // noPurchaseCloseCb does not run.
            if (UiManager.instance.ShowPromoPopup( salePromo, salePromo._info.IsCoinStorePromo() && salePromo._info.IsCurrentlyValidPromo() ? null : noPurchaseCloseCb, "auto") )
            {
                return true;
            }
        }
        return false;
    }

    //tries to show coin store promos - can either be used in the lobby or when the player is low on coins
    public bool ShowCoinStorePromo()
    {
        Promo coinStorePromo = GetCoinStorePromo();
        if ( coinStorePromo != null)
        {
            if (UiManager.instance.ShowPromoPopup( coinStorePromo, null, "auto") )
            {
                return true;
            }
        }
        return false;
    }

    //loops through every valid popup, one by one (ie, deal of the day), in the correct order
    public bool TryShowingLobbyPopUps(bool fromBackToLobby = false)
    {
        // Each guard returns false without showing anything or raising the close event.
        if (!Brain.FullyLoaded)
        {
            return false;
        }
        if (UiManager.instance._getNewestSave)
        {
            return false;
        }
        if (!UiManager.IsInLobby())
        {
            return false;
        }
        if ( !TuningDataManager.instance._tuningDataDownloaded)
        {
            return false;
        }
        if (UiManager.instance._enteringLobbyAnimationsPlaying)
        {
            return false;
        }
        // This order sets precedence: push, tournament results, VIP, daily gift, promos, then gift
        // box. One popup shows per call.
        if (IncentivizedPush.TryShow(false, true))
        {
            return true;
        }
        if (TournamentDataManager.instance.TryShowTournamentResults())
        {
            return true;
        }
        VipManagerModel vipManagerModel = Brain.instance._vipManagerModel;
        if (vipManagerModel.ConditionallyShowVipSyncPopUp())
        {
            return true;
        }
        if (vipManagerModel.ConditionallyShowDecayWarning())
        {
            return true;
        }
        if (DailyGiftController.instance._IsGiftReady)
        {
            UiManager.instance.ShowDailyBonusWindow();
            return true;
        }
		if(ShouldShowPromo())
		{
			// Refreshes the lists before trying full-screen windows in priority order.
			CheckForActivePromos();
			foreach (Promo promo in _promos)
			{
				if (promo.TryShowFullScreenWindow())
				{
					return true;
				}
			}
		}
        if ( GameSettings.instance._isClassic && FreeGiftManager.instance._freeGifts.Any(gift => gift.Value.claimed == false))
        {
            UiManager.instance.ShowGiftBoxWindow();
            return true;
        }
        // When nothing is shown, the close event with null lets callers move on.
        OnPromoWindowClosed(null);
        return false;
    }

    //tells us whether we should show promos or not - we should during the initial load, or when entering the lobby
    public static bool ShouldShowPromo()
    {
        // Needs the daily bonus checked, plus either more than one session or a slot machine id.
        return DailyGiftController.instance._checkedDailyBonus && ( DataPersister.instance._data.numSessions > 1 || SlotMachine.instance._id.IsNotEmpty() );
    }

    //called when we close the window
    public void OnPromoWindowClosed(Promo promo)
    {
        if (_onPromoWindowClosed != null)
        {
            _onPromoWindowClosed(promo);
        }
    }

    //called when there are no active promos from a response of the server
    public static void OnNoPromosRecieved()
    {
        if ( instance != null )
        {
            // With no promos, the next refresh check can run right away.
            ResetCheckTime();
            instance.OnCheckedForActivePromos();
            instance.OnPromoWindowClosed(null);
        }
    }
}
