/*
 * Loads the player's saved game data and a small companion log from JSON files in
 * Application.persistentDataPath, writes them back, and pushes saves to the remote server. Data
 * rotates across five numbered slot files. Start reads the log first, then loads the slot the log
 * names; if that fails it scans every slot and keeps the one with the most numActions, or creates
 * fresh data. ReplaceDataWithDownloadedSave swaps in a server save and falls back to the previous
 * JSON if that save is rejected. Both paths end in OnDataLoaded, which normalizes fields, sets
 * admin status, enables saving and fires the data-loaded callbacks. SaveData, WriteData and
 * SaveToServer then share the _json field, write a 12-character hash ahead of the JSON on disk,
 * and limit unforced uploads to one every 30 seconds.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using JsonFx.Json;

public class DataPersister
{
  /// <summary>
  /// Latest JSON text of the data, without the hash prefix. CreateJsonData and TryLoadingDataFile
  /// set it; SaveToServer uploads it, and ReplaceDataWithDownloadedSave keeps a copy of it as a
  /// fallback.
  /// </summary>
  private string _json;

  //remoteSaves:
  private const float SAVE_FREQUENCY = 30.0f; // i.e. 30s
  /// <summary>
  /// Number of rotating save slots. WriteData writes to slot numActions % 5, so a corrupt newest
  /// file still leaves up to four older slots that Start can scan.
  /// </summary>
  private const int NUM_DATA_FILES = 5;
  private static bool _isAdmin = false;
  /// <summary>
  /// The getter is true only when OptionsScreen._allowAdmin is also set; the setter changes only
  /// the local flag, which OnDataLoaded recomputes on every load.
  /// </summary>
  public static bool IsAdmin { get { return OptionsScreen._allowAdmin && _isAdmin; } set { _isAdmin = value; } }
  /// <summary>
  /// OnDataLoaded resets this to 0 each time data is loaded.
  /// </summary>
  public static int _clientGameVersionOverride = 0;

  /// <summary>
  /// OnDataLoaded grants admin when the saved Facebook user id is in this set.
  /// </summary>
  public static HashSet<string> _adminFbIds = new HashSet<string>()
  {
    "100000000000001",
    "100000000000002",
    "100000000000003",
    "100000000000004",
    "100000000000005",
    "100000000000006",
    "100000000000007",
    "100000000000008",
    "100000000000009",
    "100000000000010",
    "100000000000011",
    "100000000000012",
    "100000000000013",
    "100000000000014",
    "100000000000015",
    "100000000000016",
    "100000000000017",
    "100000000000018",
    "100000000000019",
    "100000000000020",
    "100000000000021",
    "100000000000022",
    "100000000000023"
  };
  /// <summary>
  /// OnDataLoaded also grants admin when HelperMethods.DeviceId is in this set, even with no
  /// Facebook id.
  /// </summary>
  public static HashSet<string> _adminDeviceIds = new HashSet<string>()
  {
    "a-1382fa5ee4cf303cec88093ae38163ea",
    "i-13575D5C-3F82-49C1-ACB2-AA7D4451EC82",
    "i-86BFE06B-C205-4A16-B6C2-27B4E13654D8",
    "a-6bbb79a7be490e4da83ae637dfac7dc1",
    "i-2BB48EBC-FE8D-403F-80AE-5F7624BAAD40",
    "a-8e8527f090f344fc2eecad7ef220cb64",
    "a-a7e9a202e7282add187c7c4e21be8450",
    "i-FA1563D9-0C6C-4A15-88D7-467CC2EDBBF6",
    "i-EF25DC7D-E906-4F37-B53C-7750ABD7558C",
    "a-2480bd1b53e0c3dba56bb033c556a83b",
    "a-614b9131c780960d27fc6e488d6c32b4",
    "i-20CB5750-6269-4B4F-9F27-3955986E01BC",
    "i-D43FA0C8-41DC-471C-9312-F718118324F2",
    "a-5ccefd43400e82fb38913eceb1ca4a0f",
    "i-0039D501-9B04-47C1-8F9D-233CEF37307B",
    "a-41487bc2a38c9c2fcb4f08c1bae133e9",
    "i-4116DA10-BB45-4A33-ABE1-CE4DE1DA08EA",
    "i-67E09F89-04AB-480A-9959-1159D21D9AD4",
    "i-9E2A8403-A08C-431E-AE1B-11977BBE0326",
    "a-5d63a5c76ee74b97f10917c4a51812bf",
    "i-2DD22A06-B31C-4441-BCF7-9A692D0C6DB3",
    "i-A2E0FF43-A6D8-436F-B43A-C3B94BDE5F9C",
    "a-7254bf90faa1f625f7d62035db51e09a",
    "i-AC1DF3CB-0DF5-46FE-9C65-A8121E268397",
    "a-a14d153b41a04381f757f9982b4b3133"
  };

  public PersistedData _data; //<---------------------------------------------------- main data
  public PersistedDataLog _log; //<-------------- this is little log data that gets saved sometimes
  /// <summary>
  /// This becomes true only at the very end of OnDataLoaded; until then WriteData returns without
  /// saving.
  /// </summary>
  public bool _loadedData;

  private event Action<PersistedData> _onDataLoaded; // loaded! // init data in game

  /// <summary>
  /// Late subscribers are called at once with the current data, so they never miss the load. Every
  /// later OnDataLoaded call, including the one made after a downloaded save replaces the data,
  /// fires all subscribers again.
  /// </summary>
  public void AddOnDataLoadedCallback( Action<PersistedData> cb ) { _onDataLoaded += cb; if (_loadedData) { cb(_data); } }
  public void RemoveOnDataLoadedCallback( Action<PersistedData> cb ) { _onDataLoaded -= cb; }

  public static DataPersister instance;

  /// <summary>
  /// The constructor stores this object in the static instance, which the rest of the game reaches
  /// through DataPersister.instance; the last one constructed wins.
  /// </summary>
  public DataPersister() { instance = this; }

  public void Start()
  {
    bool loaded = false;
    string errMsg;

    //log file
    loaded = TryLoadingLogFile(out errMsg);
    // LoadFromFile leaves errMsg null when the log file does not exist, so a first install uploads
    // nothing and only real read or parse failures are reported.
    if (!loaded && errMsg != null) RemoteSaves.instance.UploadUserError("LoadSave",errMsg);

    //data files: validate log file first because if it's an older version, we can't validate data file
    bool complete = true;

    //data file
    if (loaded)
    {
      // first errors of the day: probably out of memory
      if (_log.memoryWarnings > 0)
      {
        FC.Debug.Log("Startup: detected memory warnings in last run: "+_log.memoryWarnings);
        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.debug) { sub1 = TrackingEventSub1.memory_warning_startup, cnt = _log.memoryWarnings, txt_val = Brain.instance.GetMemoryDebugMessage() }, true);
        // The count is cleared once it has been reported, and the next log write saves the cleared
        // value, so the same warnings are not reported again.
        _log.memoryWarnings = 0;
      }

      if (!complete) RemoteSaves.instance.UploadUserError("LoadChecksum","Load checksum was disabled. oldVersion("+_log.version+") newVersion("+65+")");
      // The log's fileId names the slot written last; a failure here still leaves the full scan
      // below to recover from.
      loaded = TryLoadingDataFile(_log.fileId, out _data, out errMsg, null, complete);
      if (!loaded && errMsg != null) RemoteSaves.instance.UploadUserError("LoadSave",errMsg);

      //ok data file failed to load even though log loaded...
    }
    // A brand-new log is created here, so its version is whatever PersistedDataLog starts with,
    // and TryLoadingDataFile treats version 0 as the format not yet being known.
    if (!loaded)
    {
      //new log
      _log = new PersistedDataLog();
      _log.numActions = 0;
      _log.fileId = 0;

      //look through other data files to see if
      FC.Debug.Log( "loading all possible data files to check for best one." );
      int bestNumActions = 0;
      PersistedData bestData = null;
      // Each attempt overwrites _data, so the best result is held in bestData. Because
      // bestNumActions starts at 0, a slot whose numActions is 0 is never chosen. Example: slot 1
      // holds 12 actions, slot 3 holds 15, and the rest fail, so slot 3 is used and _log.fileId
      // becomes 3.
      for( int i = 0; i < NUM_DATA_FILES; ++i )
      {
        loaded = TryLoadingDataFile( i, out _data, out errMsg, null, complete );
        if( loaded && _data.numActions > bestNumActions )
        {
          bestData = _data;
          bestNumActions = _data.numActions;
          _log.fileId = i;
        }
      }
      if( bestData != null )
      {
        _data = bestData;
        FC.Debug.Log( string.Format( "found a working data file: level({0}) xp({1}) numActions({2})", _data.xpLevel, _data.xpAmount, _data.numActions ) );
        loaded = true;
      }
    }

    if( loaded )
    {
      FC.Debug.Log( "complete success. loaded: " + GetFilename( _log.fileId ) );

      // Migration runs only for saves tagged with client versions 1 through 40; a version of 0
      // skips it.
      if( _data.clientGameVersion > 0 && _data.clientGameVersion < 41 )
      {
        // 40 and under we need to update the unlocked themes to have name as key instead of enum
        // 40 and under we need to update last played dates for all themes
        string msg = string.Format( "{0} < {1}", _data.clientGameVersion, 41 );
        FC.Debug.LogWarning( "DOING MIGRATION! "+msg );
        Migrations.UpdateLastPlayedAndUnlockedThemes( _data );
        Migrations.UpdateLastDayPlayed( _data );
        TrackingEngine.UploadEvent( new TrackingEvent( TrackingEventCategory.debug )
          {
            sub1       = TrackingEventSub1.migration,
            val        = _log.version,
            txt_val    = msg,
          }, true );
      }

      // The log is stamped with the current format version, so once it is written again later
      // loads read the hash-prefixed format (63 or higher).
      _log.version = 65;
    }
    else
    {
      SetupNewData();
    }

    // OnDataLoaded runs in every case, whether data was loaded or created new.
    OnDataLoaded();
  }

  /// <summary>
  /// The incoming JSON must start with its 12-character hash, because TryLoadingDataFile removes
  /// the first 12 characters before parsing. expectedRandomId is checked against the save's rid
  /// when no hash prefix is present.
  /// </summary>
  public bool ReplaceDataWithDownloadedSave( string json, string newGuid, int expectedRandomId, Action cb = null )
  {
    _cloudSyncCount++;
    _cloudSyncLastTime = Time.time;

    //store old json before overwriting
    string oldData = null;
    if( string.IsNullOrEmpty( _json ) )
    {
      // WriteData can return early (data not loaded, no guid, saves not allowed, newest save
      // pending), so _json may still be empty afterwards.
      WriteData( false, true ); // This will set _json
    }
    if( string.IsNullOrEmpty( _json ) )
      FC.Debug.LogError( "ReplaceDataWithDownloadedSave _json IS STILL NULL!" );
    else
      oldData = string.Copy( _json );

    string errMsg = null;
    // set data with new json
    bool success = false;
    // The literal text "null" is treated the same as no save at all.
    if (!string.IsNullOrEmpty(json) && (json != "null"))
      success = TryLoadingDataFile<PersistedData>( -1, out _data, out errMsg, json, true, expectedRandomId );
    if( !success )
    {
      if( errMsg != null )
      {
        UnityEngine.Debug.LogError( errMsg );
        RemoteSaves.instance.UploadUserError( "LoadSave", errMsg );
      }

      //fall back to oldData.
      FC.Debug.Log( "error loading downloaded save:" );
      FC.Debug.Log( errMsg );
      // The saved old JSON has no prefix, so its hash is added again before the text is passed
      // through the same loader, which strips it off.
      if( string.IsNullOrEmpty( oldData ) || !TryLoadingDataFile<PersistedData>( -1, out _data, out errMsg, HelperMethods.GetValidatingMessageHash( oldData ) + oldData, true ) ) // eewww hardcoded -1
      {
        if( errMsg != null )
          RemoteSaves.instance.UploadUserError( "LoadSave", errMsg );

        FC.Debug.Log( "error loading 'working' json too. creating new data. error: "+errMsg );
        SetupNewData();
        // Fresh data counts as a new session, but this player already has a save, so the count is
        // reduced by one.
        _data.numSessions--; // reduce num sessions because this is obviously not a new data
        success = true;
      }
      else
      {
        FC.Debug.Log( "################ reverted to 'working' json #####################" );
        // The restored local data takes the guid the server supplied; a null guid becomes an empty
        // string, which later makes WriteData skip saving.
        _data.guid = newGuid;
        if (_data.guid == null)
        {
          _data.guid = string.Empty;
        }
        success = true;
      }
    }
    else
    {
      FC.Debug.Log( "loaded ##remote## save successfully" );
    }

    // OnDataLoaded runs again here: it normalizes the new data, forces a server upload and fires
    // every subscriber.
    OnDataLoaded();

    // tracking about this process
    TrackingEngine.UploadEvent( new TrackingEvent( TrackingEventCategory.debug )
      {
        sub1       = TrackingEventSub1.cloud_sync,
        sub6       = success ? TrackingEventSub6.success.ToString() : TrackingEventSub6.fail.ToString(),
        val        = 1,
        cnt        = 1,
        txt_val    = UiManager.instance.GetCloudSyncSaveInfoString( "loaded save" ),
      }, true );

    if( cb != null )
      cb();

    // the point of this function is to write the results of loading the remote save:
    instance.SaveData( true, true );

    // Both fallback branches set success, so this returns true on every path; failures show up
    // only in the error uploads and logs.
    return success;
  }

  bool TryLoadingLogFile(out string errMsg)
  {
    _log = LoadFromFile<PersistedDataLog>( GetLogFilename(), out errMsg );
    // _log is null when the file is missing, empty or unparsable.
    return _log != null;
  }

  /// <summary>
  /// Reads a whole file and deserializes it with JsonFx. The result is null when the file is
  /// missing, empty or unparsable. errMsg stays null for a missing file, and also for an empty file
  /// when logError is false, so callers can tell an absent file from a broken one.
  /// </summary>
  public T LoadFromFile<T>( string path, out string errMsg, bool logError = true ) where T : class
  {
    bool success = false;
    errMsg = null;

    T data = null;

    if( File.Exists( path ) )
    {
      StreamReader sr = new StreamReader( path );
      string json = sr.ReadToEnd();
      sr.Close();

      if( json.Length > 0 )
      {
        try
        {
          data = JsonReader.Deserialize<T>( json );
        }
        #pragma warning disable 168
        catch( Exception e )
        #pragma warning restore 168
        {
          success = false;
          FC.Debug.Log( e.ToString() );
          FC.Debug.Log( json );
          errMsg = "failed parsing input file json: JsonFx exception: " + e.Message + ", " + path + " => " + json;
        }

        if( data == null )
        {
          success = false;
          FC.Debug.Log( json );
          errMsg = "failed parsing input file json: input is null: "+path+" => "+json;
        }
        else
        {
          success = true;
        }
      }
      else
      {
        success = false;
        if (logError)
        {
          errMsg = "read data from input file but it was empty: " + path;
        }
      }
    }
    else
    {
      success = false;
      FC.Debug.Log( "no saved input file data: " + path );
    }

    if( !success && errMsg != null )
      FC.Debug.LogError( errMsg );

    return data;
  }

  /// <summary>
  /// Loads either a server string (json argument) or slot fileId. A saved file is a 12-character
  /// hash followed by the JSON. For log version 0 or 63 and above the prefix is read first; version
  /// 0 keeps that reading only if the remaining text begins with {"hash":, and otherwise re-reads
  /// the whole file as plain JSON, as it does for versions 1 to 62. data may be set even when false
  /// is returned, so callers must check the return value.
  /// </summary>
  bool TryLoadingDataFile<T>( int fileId, out T data, out string errMsg, string json = null, bool runChecksum = true, int expectedRandomId = 0 ) where T : PersistedDataSaveFile
  {
    bool success = true;
    errMsg = null;

    data = null;

    //read json from file
    string savedHash = null;
    if (!string.IsNullOrEmpty(json) && (json != "null") )
    {
      _json = json; // for loading data from the server
      // The server string carries the same 12-character hash prefix as a saved file.
      savedHash = json.Substring( 0, 12 );
      _json = json.Substring( 12 );
    }
    else
    {
      string filename = GetFilename( fileId );
      if( File.Exists( filename ) )
      {
        if( typeof( T ) == typeof( PersistedData ) )
        {
          if( _log.version == 0 || _log.version >= 63 )
          {
            try
            {
              StreamReader sr = new StreamReader( filename );
              char[] hash = new char[12];
              sr.ReadBlock( hash, 0, 12 );

              savedHash = new string( hash );
              _json = sr.ReadToEnd();
              sr.Close();
              if( _log.version == 0 && !_json.StartsWith( "{\"hash\":" ) )
              {
                FC.Debug.Log( "I thought the json had the checksum in it, but I was wrong. "+savedHash );
                success = false;
              }
            }
            catch( Exception e )
            {
              if( _log.version == 0 ) // meaning, it is supposed to have failed
              {
                success = false;
              }
              else
              {
                FC.Debug.LogError( string.Format( "Could not read checksum+json from save file. {0} {1}", e.GetType(), e.Message ) );
              }
            }
          }
          else
          {
            success = false;
          }

          //failed to load as new data
          if( !success )
          {
            // The fallback re-reads the file from the start with no prefix, so validation later
            // depends on the hash stored inside the data.
            success = true;
            savedHash = null;

            //attempt to load file as old data
            StreamReader sr = new StreamReader( filename );
            _json = sr.ReadToEnd();
            sr.Close();
          }
        }
      }
      else
      {
        success = false;
        FC.Debug.Log( "no saved data." );
      }
    }

    if( success && _json.Length > 0 )
    {
      try
      {
        data = JsonReader.Deserialize<T>( _json );
      }
      #pragma warning disable 168
      catch( Exception e )
      #pragma warning restore 168
      {
        success = false;
        FC.Debug.Log( e.ToString() );
        errMsg = string.Format( "failed parsing json: JsonFx exception: {0}, {1}", e.Message, _json );
      }

      if( data == null )
      {
        success = false;
        errMsg = "failed parsing json: data is null: " + _json;
      }
      else if ((savedHash ?? "").IsEmpty() && string.IsNullOrEmpty(data.hash))
      {
        success = false;
        errMsg = "failed parsing json: data.hash is null or empty: " + _json;
      }
      else
      {
        success = true;
        FC.Debug.Log( string.Format( "loaded data successfully: ({0})", data.GetSaveInfo() ) );
      }
    }
    else
    {
      success = false;
      errMsg = "read data from data file but it was empty";
    }

    if( success )
    {
      if( runChecksum )
      {
        // A prefixed save is checked by hashing the JSON text; an unprefixed one is checked
        // through the data's own hash and the expected random id.
        if (savedHash.IsNotEmpty())
        {
          if (!ValidatingMessage.ValidateMessage(_json, savedHash))
          {
            errMsg = string.Format("failed validation: json({0}) ### checksum({1})", _json, savedHash);
            success = false;
          }
        }
        else
        {
          if (!data.ValidateMessage(expectedRandomId))
          {
            errMsg = string.Format("failed validation: json({0}) ### hash({1}) ### rid({2})", _json, data.GetHashMessage(), expectedRandomId);
            success = false;
          }
        }
      }

      // Even a valid save is rejected without a guid, since WriteData refuses to save data whose
      // guid is empty.
      if (data.GetGuid() == null || data.GetGuid() == string.Empty)
      {
        errMsg = "loaded save succesfully but the guid was null so not going to use it.";
        success = false;
      }
    }

    return success;
  }

  public void OnDataLoaded() // already loaded _data <-------------------------------------------------
  {
    _clientGameVersionOverride = 0;
    // Each load clears this list of timed activity counts.
    _data.timedActivityCounts = null;

    string fbUserId = DataPersister.instance._data.fbUserId;
    if (!string.IsNullOrEmpty(fbUserId) && _adminFbIds.Contains(fbUserId))
    {
      IsAdmin = true;
    }
    else if (_adminDeviceIds.Contains(HelperMethods.DeviceId))
    {
      IsAdmin = true;
    }
    else
    {
      IsAdmin = false;
    }

    // Brain works on the same PersistedData object, so changes made by the game show up in the
    // next save.
    Brain.instance._pd = _data;

    if (_data.guid == null)
    {
      _data.guid = string.Empty;
    }

    if( _data.unlockedMachines == null )
      _data.unlockedMachines = new HashSet<string>();

    if( GameSettings.instance._allThemesUnlocked )
    {
      _data.unlockedMachines.Clear();
    }

    FixUser.RemovePurchasedSkuPrefixes( _data );
    FixUser.ResetFreeSpins( _data );

    //iap array gets null when users upgrade from 1.6 to 1.7
    if( _data.iapReceipts == null )
      _data.iapReceipts = new List<string>( 100 );

    //fix from 1.7
    if( _data.owedSkus != null && _data.owedSkus.Count > 0 )
    {
      if( !string.IsNullOrEmpty(Constants._sku_idPrefix) )
      {
        HashSet<string> fixedOwedSkus = new HashSet<string>();
        foreach( string sku in _data.owedSkus )
          fixedOwedSkus.Add( sku.Replace(Constants._sku_idPrefix, string.Empty) );
        _data.owedSkus = fixedOwedSkus;
      }
      if( !string.IsNullOrEmpty(Constants._sku_fd2PrefixToken) )
      {
        HashSet<string> columbusSkuFix = new HashSet<string>();
        foreach( string skuMorticia in _data.owedSkus )
        {
          string sku2 = skuMorticia.Replace(Constants._sku_fd2IdPrefix, string.Empty);
          sku2 = string.Format( "{0}{1}", Constants._sku_idPrefix, sku2 );
          columbusSkuFix.Add( sku2 );
        }
        _data.owedSkus = columbusSkuFix;
      }
    }

    if( !_data.startedDate.IsSet() )
      ServerTimeManager.instance.AddOnSetServerTimeCb( ()=>{ _data.FixStartedPlayingDate(); } );

    PersistedDataChangeInfoSetAppVersion.Commit( _data );

    // AYE! this is where the save is done. Not the initial save, but the first chance we have to
    // compare the remote save to the local data.
    RemoteSaves.instance.SetServerType( (RemoteSaves.ServerType)_log.serverTypeOverride );
    _allowSaves = true;
    SaveToServer( true, false, true );

    // notification controller will get the event, and callback to the social network controller to check login stuff...
    if (_onDataLoaded != null)
    {
      _onDataLoaded(_data);
    }
    FC.Debug.Log("_onDataLoaded done");
    SocialNetworkFacebook.FacebookInit();

    // This flag is set last, so WriteData stays blocked while the subscribers and the Facebook
    // setup run.
    _loadedData = true;

  }

  public string _FirstName
  {
    get
    {
      // Returns null, never an empty string, when there is no log or no name.
      return (_log != null && !string.IsNullOrEmpty(_log.firstName)) ? _log.firstName : null;
    }
  }

  public string _FacebookUserId
  {
    get { return _data.fbUserId; }
    // The setter needs both _data and _log to exist. Clearing fbConxNextTime lets the next
    // Facebook connect step run right away, and a non-empty id is also tracked and registered with
    // the server.
    set
    {
      FC.Debug.Log("Facebook: setting fb user id to " + (value ?? "null"));

      if (!string.IsNullOrEmpty(value))
      {
        _log.fbConxNextTime = DateTime.MinValue; // reset the last connect time so that the connectTime isn't too early
      }

      _data.fbUserId = value;

      if (!string.IsNullOrEmpty(value))
      {
        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.channel)
                                   { sub1 = TrackingEventSub1.fb_connect, cnt = 1 }, true);

        // internally we'll register the guid <-> social link on the server (and retrieve the fb friends)
        RemoteSaves.instance.RegisterSocialNetworkId(
            _data.fbUserId, SocialNetworkType.Facebook, RegisterSocialNetworkIdCallback);
      }
    }
  }
  /// <summary>
  /// Each server response is only logged; none of them changes the saved data.
  /// </summary>
  void RegisterSocialNetworkIdCallback(RemoteSaves.RegisterSocialNetworkResponse response)
  {
    if (response == RemoteSaves.RegisterSocialNetworkResponse.Error)
    {
      FC.Debug.LogError("OnFbConnected: error");
    }
    else if (response == RemoteSaves.RegisterSocialNetworkResponse.FoundExistingGuid)
    {
      FC.Debug.Log("OnFbConnected: found existing guid");
    }
    else if (response == RemoteSaves.RegisterSocialNetworkResponse.RegisteredGuid)
    {
      FC.Debug.Log("OnFbConnected: registered our current guid");
    }
  }

  public static int GetPlatform()
  {
    return (int)DeviceVendorType.Intel;
  }

  public void SetupNewData()
  {
    FC.Debug.Log( "SetupNewData" );
    // Fresh data comes with a fresh log at the current format version, so the next load uses the
    // hash-prefixed read.
    _data = PersistedData.SetupNewData();

    //log stuff..
    _log = new PersistedDataLog();
    _log.version = 65;
    _log.fbConxNextTime = DateTime.UtcNow;
    _log.purchasedPromos = new HashSet<string>();
    _log.lastPromoIdL = new List<string>();
    _log.lastPromoSeenTimeL = new List<DateTime>();
    _log.lastPromoSeenTimesL = new List<int>();
    _log.firstPromoSeenTimeL = new List<DateTime>();
    _log.seenAgeGateScreen = false;
  }

  /// <summary>
  /// Example: slot 3 maps to "&lt;persistentDataPath&gt;/Save_3.exe".
  /// </summary>
  string GetFilename(int id) { return string.Format( "{0}/Save_{1}.exe", Application.persistentDataPath, id ); }
  string GetLogFilename() { return string.Format( "{0}/Save_Log.exe", Application.persistentDataPath ); }
  string GetChangeLogFilename() { return string.Format( "{0}/CL.exe", Application.persistentDataPath ); }

  /// <summary>
  /// Saves only after a full load, with a guid set, no newest-save fetch pending, and saving
  /// allowed. The slot comes from numActions before the increment. Example: with numActions at 12
  /// the log records slot 2 and 12 actions, then the data is saved with 13 actions in slot 2. When
  /// writeData is false, only the log is written.
  /// </summary>
  public void WriteData( bool forceUploadSave = false, bool writeData = true, bool forceGetTuningData = false )
  {
    if( UiManager.instance == null )
      return;

    if( !_loadedData )
    {
      return;
    }

    if( _data == null )
    {
      return;
    }

    if( _data.guid == null || _data.guid == string.Empty )
    {
      return;
    }

    if( UiManager.instance._getNewestSave )
    {
      return;
    }

    if( !_allowSaves )
    {
      return;
    }

    int fileId = _data.numActions%NUM_DATA_FILES;

    // we write the log every save, since it's small, and has fileId, which we may have to increment after a failed save.
    _log.fileId = fileId;
    _log.numActions = _data.numActions;
    WriteToDisk( GetLogFilename(), JsonWriter.Serialize( _log ) );

    if( writeData )
    {
      _data.numActions++;

      // Every fifth save unloads unused assets and forces a garbage collection, and every 33rd
      // save checks the server connection.
      if (_data.numActions % 5 == 0)
      {
        Resources.UnloadUnusedAssets();
        GC.Collect();
      }
      if( _data.numActions % 33 == 0 )
      {

        RemoteSaves.instance.CheckConnection( null );
      }

      SaveToServer( forceUploadSave, true, forceGetTuningData );
    }
  }

  /// <summary>
  /// A new random rid is drawn and the stored hash cleared before serializing, so the hash below
  /// covers JSON with no stale hash inside. The disk write goes to the slot _log.fileId names.
  /// _nextServerSaveTime starts at 0, so the first call always uploads.
  /// </summary>
  public void SaveToServer( bool forceUploadSave, bool writeToDisk, bool forceGetTuningData )
  {
    _data.rid = UnityEngine.Random.Range( int.MinValue, int.MaxValue );
    _data.hash = null;
    CreateJsonData(); // <--- _json is populated here
    string hash = HelperMethods.GetValidatingMessageHash( _json );

    if( writeToDisk )
    {
      WriteToDisk( GetFilename( _log.fileId ), _json, hash );
    }

    if (forceUploadSave || Time.realtimeSinceStartup >= _nextServerSaveTime)
    {
      _nextServerSaveTime = Time.realtimeSinceStartup + SAVE_FREQUENCY;

      // The caller's request for tuning data can be changed by TuningDataManager before the
      // upload.
      forceGetTuningData = TuningDataManager.ShouldDownloadTuningData( forceGetTuningData );
      RemoteSaves.instance.Save( _json, _data.rid, hash, forceGetTuningData );
    }
  }

  float _nextServerSaveTime = 0f;

 public float SecondsUntilNextServerSave()
 {
   return Time.realtimeSinceStartup - _nextServerSaveTime;
 }

  /// <summary>
  /// Deletes any existing file, then writes the optional hash followed directly by the contents
  /// with no separator, which is the layout TryLoadingDataFile reads back. A failed delete is only
  /// reported; a failed write shows an error message whose Retry button calls SaveData. Reported
  /// messages are cut to 200 characters, and shown ones to 150.
  /// </summary>
  public void WriteToDisk( string path, string contents, string hash = null )
  {


    FileInfo info = new FileInfo( path );
    if( info == null )
      FC.Debug.LogError( "WriteData() get file info for writing failed: " + path );
    else
    {
      try
      {
        if( info.Exists )
          info.Delete();
      }
      catch( Exception e )
      {
        string eStr = e.ToString();
        FC.Debug.Log( "Delete dir problems in save data " + eStr );
        RemoteSaves.instance.UploadUserError( "deleting_data", eStr.Substring( 0, Mathf.Min( eStr.Length, 200 ) ) );
      }
    }

    try
    {
      StreamWriter writer = File.CreateText(path);
      if (writer == null)
        FC.Debug.LogError("WriteData() opening file for writing failed: " + path);

      if( hash != null )
        writer.Write( hash );
      writer.Write( contents );

      writer.Close();
    }
    #pragma warning disable 168
    catch( Exception e )
    #pragma warning restore 168
    {
      const string retryText = "Retry";
      if( e.Message.Contains( "Disk full" ) )
      {
        Brain.instance.ShowGenericErrorMessage( "Error: Your device is out of storage space. Free up some space to save your progress.", SaveData, retryText );
        RemoteSaves.instance.UploadUserError( "saving_data", "device out of storage space" );
      }
      else if( e is UnauthorizedAccessException )
      {
        Brain.instance.ShowGenericErrorMessage( "Error: Jackpot Bonus Casino couldn't save your progress to " + Application.persistentDataPath + ".  Your progress will not be saved.", SaveData, retryText );
        RemoteSaves.instance.UploadUserError( "saving_data", "write permission denied" );
        FC.Debug.Log( e.ToString() );
      }
      else
      {
        Brain.instance.ShowGenericErrorMessage( "Error: " + e.Message.Substring( 0, Mathf.Min( e.Message.Length, 150 ) ), SaveData, retryText );
        FC.Debug.Log( e.ToString() );
        RemoteSaves.instance.UploadUserError( "saving_data", e.Message.Substring( 0, Mathf.Min( e.Message.Length, 200 ) ) );
      }
    }
  }

  public void SaveData()
  {
    // This overload takes no arguments, so it can be passed as the Retry action to
    // ShowGenericErrorMessage.
    SaveData( false, false );
  }

  public void SaveData( bool forceUploadSave, bool forceGetTuningData = false )
  {
    // Saves are skipped before loading finishes and while tournament results are still paying out
    // XP or coins.
    if (!_allowSaves) return;

    if( !Brain._fullyLoaded )
    {
      FC.Debug.Log("DataPersister.SaveData: not saving, because Brain._fullyLoaded == false");
      return;
    }

    if( TournamentResultsScreenFCE.instance != null &&
       (TournamentResultsScreenFCE.instance._xpSpewing || TournamentResultsScreenFCE.instance._coinsSpewing) )
    {
      return;
    }

    RemoteSaves.instance.ReportDau();
    // Coin totals are rounded to whole numbers before saving, and maxCoinsEver is raised to
    // today's maximum if that is higher.
    _data.maxCoinsToday = Math.Round(_data.maxCoinsToday);
    _data.maxCoinsYesterday = Math.Round(_data.maxCoinsYesterday);
    _data.maxCoinsEver = Math.Max(_data.maxCoinsEver, _data.maxCoinsToday);
    _data.totalCoinsBet = Math.Round(_data.totalCoinsBet);

    WriteData( forceUploadSave, true, forceGetTuningData );
  }

  public void CreateJsonData()
  {
    // The data is serialized with no hash prefix; callers add the hash when writing to disk.
    _json = JsonWriter.Serialize( _data );
  }

  /// <summary>
  /// ReplaceDataWithDownloadedSave updates both of these each time it is called.
  /// </summary>
  public float _cloudSyncLastTime = 0;
  public int _cloudSyncCount = 0;

  /// <summary>
  /// OnDataLoaded switches this on; SaveData and WriteData both check it.
  /// </summary>
  bool _allowSaves = false;
  void FixStartedPlayingDate()
  {
    _data.FixStartedPlayingDate();
  }
}
