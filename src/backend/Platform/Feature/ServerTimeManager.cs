using System;

public class ServerTimeManager {

	public static ServerTimeManager instance;

	/// <summary>
	/// TimeSpan.MinValue means SetServerTime has never run, and GetServerTimeUtcNow checks for it.
	/// A failed fetch sets the offset to Zero instead, so later reads return device time without
	/// throwing.
	/// </summary>
	private TimeSpan _serverUtcTimeOffset = TimeSpan.MinValue;
	public bool _hasServerTime = false;

	public ServerTimeManager() {
		instance = this;
        
		// The offset is measured against the device clock, so it is fetched again each time the
		// app comes back from pause.
		BrainForPausing.instance.AddBackFromPauseCallback(()=>{
			RefreshServerTime();
		});
    }

	public void AddOnSetServerTimeCb(Action cb){
		// If server time is already known, cb runs at once and is not stored. Otherwise removing
		// and then adding keeps at most one registration of the same delegate.
		if(_hasServerTime) cb();
		else {
			_onSetServerTime -= cb;
			_onSetServerTime += cb;
		}
	}

	private event Action _onSetServerTime;

	/// <summary>
	/// We should not display this time to users!
	/// </summary>
	/// <returns>The server time utc.</returns>
	public DateTime GetServerTimeUtcNow( bool safe = false){
		if(_serverUtcTimeOffset == TimeSpan.MinValue) {
			// With safe set, a missing offset falls back to device UTC instead of throwing.
			if(safe){
				return DateTime.UtcNow;
			}
			String xText = "ServerTimeManager: trying to GetServerTimeUtcNow but we don't have it. "
					+ "tuning data downloaded = "
					+ TuningDataManager.instance._tuningDataDownloaded;
			throw(new Exception(xText));
		}

        return(DateTime.UtcNow.Add(_serverUtcTimeOffset));
    }

    /// <summary>
    /// Convert UTC server time to local time. NEVER SHOW THIS TO PLAYERS.
    /// </summary>
    public DateTime GetServerTimeLocal(bool safe = false)
    {
        DateTime utc = GetServerTimeUtcNow(safe);
        TimeSpan localDifferenceFromUtc = DateTime.Now.Subtract(DateTime.UtcNow);
        return utc.Add(localDifferenceFromUtc);
    }

	private void RefreshServerTime() {
		RemoteSaves.instance.GetServerTime(SetServerTime);
	}

	public void SetServerTime(DateTime dt ) {
		if(HelperMethods.IsSet(dt)){
			// For example, if the server reports 12:00:05 UTC and the device reads 12:00:00, the
			// offset is +5s. ToUniversalTime treats an Unspecified kind as local.
			_serverUtcTimeOffset = dt.ToUniversalTime().Subtract(DateTime.UtcNow);
            _hasServerTime = true;

            if (_onSetServerTime != null)
            {
                _onSetServerTime();
                // Pending callbacks run once and are then dropped.
                _onSetServerTime = null;
            }
		}
		else {
			// just to not get errors afterwards because we couldn't fetch server time now
			_serverUtcTimeOffset = TimeSpan.Zero;
			_hasServerTime = false;
		}
	}
}
