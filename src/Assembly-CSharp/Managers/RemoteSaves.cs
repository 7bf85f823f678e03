/*
 * Talks to the game's HTTP back end as a single MonoBehaviour, reached through the static
 * instance, and runs each request as a coroutine. Endpoint URLs are rebuilt on every read from the
 * selected server type. Many requests wrap their fields in a PostData, send its hashed form, check
 * the reply's hash against the request id and the device id, then call back; many of them retry
 * without limit after a random delay. Many coroutines first wait until DataPersister holds a
 * player guid and Brain is fully loaded. Shared state ties them together: _apiLocked pauses or
 * blocks calls after a device/guid conflict until RegisterGuid or a successful save clears it, and
 * CheckConnection tracks reachability and rotates the version host.
 */
using FC;
using JsonFx.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;
using Debug = FC.Debug;

/// <summary>
/// Awake stores the component in the static instance, so other code (including UploadUserError
/// here) calls through RemoteSaves.instance; with more than one copy in a scene the last to wake
/// wins.
/// </summary>
public class RemoteSaves : MonoBehaviour {
	public const string SERVER_DEV = "http://dev.gameserver.example";
	public const string SERVER_CLOUDFRONT_DEV = "http://dev.gameserver.example";
	public const string SERVER_CLOUDFRONT_PROD = "https://cdn-prod.gameserver.example";
	public const string SERVER_PROD = "http://prod.gameserver.example";
	public const string SERVER_PROD_STAGE = "http://stage.gameserver.example/";
	public const string SERVER_DEV_PDCV = "http://pdcv.gameserver.example";
	public const string S3_CLOUDFRONT = "https://cdn.gamefiles.example";
	public const string S3_NORMAL = "http://storage.gamefiles.example";
	public const string S3_WEBSITE = "http://website.gamefiles.example";
	public const string S3_S3 = "game-files";
	public const string VERIFIED_PD_SUFFIX = "-V";
	/// <summary>
	/// Number of OOS log dumps UploadLogDump lets through in a burst before it imposes the
	/// UPLOAD_TIME_LIMIT cooldown.
	/// </summary>
	private const int OOS_LOGS_LIMIT = 8;
	/// <summary>
	/// In seconds. Used as the log-upload cooldown and as the delay ClaimFreeGiftCor waits before
	/// dropping a claimed gift guid from the local lists.
	/// </summary>
	private const float UPLOAD_TIME_LIMIT = 300f;

	/// <summary>
	/// Only read by SAVE_HOST when the server is Local and no host is stored in PlayerPrefs; its
	/// remainder by 2 picks the local host.
	/// </summary>
	public static int _localServerCounter = 0;
	/// <summary>
	/// Suffix of the version file name, so the default gives "/version-android2-prod.txt" at the
	/// end of VERSION_URL.
	/// </summary>
	public static string _versionVersion = "prod";
	public static S3ServerType _s3Server = S3ServerType.Cloudfront;
	public static ServerType _server = ServerType.Prod;
	public const string LOCAL_SERVER_PREF = "localServerHost";
	/// <summary>
	/// Code the server returns when the guid is registered to another device. Different endpoints
	/// put it in different places (guid, json, plain text, score, e, n), and each check compares
	/// against this value or its string form.
	/// </summary>
	public static int DEVICEID_GUID_MISMATCH_ERROR_INT = -101;
	/// <summary>
	/// String form "-101", used for comparisons with text fields of responses.
	/// </summary>
	public static string DEVICEID_GUID_MISMATCH_ERROR = DEVICEID_GUID_MISMATCH_ERROR_INT.ToString();
	public static float DEVICEID_GUID_REGISTER_GAME_START_TIME = 30f;
	/// <summary>
	/// When set, CheckConnectionCor makes the required version one higher than the running build,
	/// so IsUpdateRequired and CheckVersion treat an update as mandatory.
	/// </summary>
	public static bool _forceUpdate = false;

	/// <summary>
	/// Rotation counter for the version host. It starts at the enum value of _s3Server, and
	/// CheckConnection increments it and takes it modulo S3ServerType.END.
	/// </summary>
	private int _currentS3Server;
	/// <summary>
	/// UTC time of the last successful version check. CheckConnectionCor compares it with a failing
	/// check's start time to decide whether to show the no-internet dialog.
	/// </summary>
	private DateTime _lastSuccessTime;
	/// <summary>
	/// Earliest UTC time CheckConnection may start another check; also used as the "a check has run
	/// before" marker that triggers host rotation.
	/// </summary>
	private DateTime _nextRetry;
	/// <summary>
	/// Set by CheckConnectionCor: true after a successful version download, false after a failure
	/// that no later success has overtaken.
	/// </summary>
	public bool _connected;
	/// <summary>
	/// Minimum app version number read from the version file; builds with a lower _VersionNumber
	/// must update.
	/// </summary>
	public int _versionRequired;
	/// <summary>
	/// Newest version number read from the version file; a higher number only offers an optional
	/// update.
	/// </summary>
	public int _versionOptional;

	/// <summary>
	/// Set by ShowDeviceGuidConflictScreen. While true, Save and PostTournamentScore return at
	/// once, and several coroutines wait in their start loops. RegisterGuidCor on a "0" reply and
	/// SaveCor on a non-negative save version clear it.
	/// </summary>
	private bool _apiLocked;

	public bool _ApiLocked { get { return _apiLocked; } }

	public static RemoteSaves instance;
	/// <summary>
	/// Time.time before which GetFreeGifts skips non-forced checks; each started check pushes it
	/// 600 seconds ahead.
	/// </summary>
	private float _nextGiftCheckTime;
	/// <summary>
	/// True from the start of a GetFreeGiftsCor chain until one attempt succeeds (or ResetData
	/// runs); it blocks every other GetFreeGifts call, forced ones included.
	/// </summary>
	protected bool _gettingFreeGifts;
	/// <summary>
	/// Counts OOS dumps in the current burst and wraps to 0 when it reaches OOS_LOGS_LIMIT.
	/// </summary>
	private int _oosLogIndex;
	/// <summary>
	/// Time.time before which UploadLogDump drops every dump.
	/// </summary>
	private float _nextLogUploadTime;
	protected float _nextFriendInviteTime;
	/// <summary>
	/// Guards SaveCor so only one save upload is in flight. It is cleared only after the response
	/// has arrived and Brain is fully loaded.
	/// </summary>
	private bool _saving;
	public string _newVersionText;
    /// <summary>
    /// Handle of the coroutine started by UploadUserTrackingData, so a new call can stop the
    /// previous one.
    /// </summary>
    Coroutine _uploadUserTrackingData;

	/// <summary>
	/// Local uses the save host itself. Otherwise the S3 server type picks S3_CLOUDFRONT,
	/// S3_NORMAL, or S3_WEBSITE for S3web (and any other value).
	/// </summary>
	public static string VERSION_HOST { get { return _server == ServerType.Local ? SAVE_HOST : _s3Server == S3ServerType.Cloudfront ? S3_CLOUDFRONT : _s3Server == S3ServerType.S3 ? S3_NORMAL : S3_WEBSITE; } }
	/// <summary>
	/// Prod, Dev and Stage map to fixed constants. Any other type (Local, Unset) uses the
	/// PlayerPrefs host if one is stored, else a counter-chosen local address.
	/// </summary>
	public static string SAVE_HOST {
		get {
			if ( _server == ServerType.Prod ) {
				return SERVER_CLOUDFRONT_PROD;
			} else if ( _server == ServerType.Dev ) {
				return SERVER_DEV;
			} else if ( _server == ServerType.Stage ) {
				return SERVER_PROD_STAGE;
			} else if ( PlayerPrefs.HasKey( LOCAL_SERVER_PREF ) ) {
				return PlayerPrefs.GetString( LOCAL_SERVER_PREF );
			} else {
				// Counter 0 gives the first host, 1 the second; because C#'s remainder keeps the
				// sign, a negative odd counter such as -1 gives -1 and falls through to the third.
				return _localServerCounter % 2 == 0 ? "http://localhost:8080/" : _localServerCounter % 2 == 1 ? "http://10.0.0.5:8080" : "http://192.168.1.6:8080";
			}
		}
	}
	/// <summary>
	/// Worked case: Cloudfront and "prod" give S3_CLOUDFRONT + "/version-android2-prod.txt"; this
	/// is the file CheckConnectionCor downloads and parses.
	/// </summary>
	public static string VERSION_URL { get { return VERSION_HOST + "/version-android2-" + _versionVersion + ".txt"; } }

	/// <summary>
	/// Every endpoint below is recomputed on each read, so a change to _server or _s3Server
	/// redirects the next request without restarting anything.
	/// </summary>
	public static string IAP_VERIFICATION_URL         { get { return SAVE_HOST + "/rv/a"; } }
	public static string SAVE_BASE_URL                { get { return SAVE_HOST + "/saves"; } }
	public static string SAVE_GET_URL                 { get { return SAVE_HOST + "/saves/get"; } }
	public static string SAVE_PUT_URL                 { get { return SAVE_HOST + "/saves/put2"; } }
	public static string REGISTER_SN_URL              { get { return SAVE_HOST + "/saves/addSnId"; } }
	public static string NEW_GUID_URL                 { get { return SAVE_HOST + "/saves/new"; } }
	public static string IOS_STORE_URL                { get { return SAVE_HOST + "/store-link/?platform=ios"; } }
	public static string ANDROID_STORE_URL_ALTERNATE  { get { return SAVE_HOST + "/store-link/?platform=android"; } }
	/// <summary>
	/// A store scheme URI for Android devices, not built from any server host.
	/// </summary>
	public static string ANDROID_STORE_URL            { get { return "market://details?id=com.example.slotsgame"; } }
	public static string USER_TRACKING_DATA_URL       { get { return SAVE_HOST + "/utd"; } }
	public static string FRIEND_INVITE_SAVE_URL       { get { return SAVE_HOST + "/friend/saveFriendInvites"; } }
	public static string FRIEND_COUNT_URL             { get { return SAVE_HOST + "/friend/inviteCount"; } }
	public static string FRIEND_INVITE_URL            { get { return SAVE_HOST + "/friendInvite/invite"; } }
	public static string TUNING_DATA_URL              { get { return SAVE_HOST + "/tuning/data"; } }
	public static string TUNING_TIME_URL              { get { return SAVE_HOST + "/tuning/time"; } }
	/// <summary>
	/// Unlike the other endpoints, this one is built on VERSION_HOST, so it follows the host
	/// rotation done by CheckConnection.
	/// </summary>
	public static string DYNAMIC_TUNING_DATA_URL      { get { return VERSION_HOST + "/tuning/"; } }
	public static string LOG_DUMP_URL                 { get { return SAVE_HOST + "/logs/postLog"; } }
	public static string FREE_GIFT_URL                { get { return SAVE_HOST + "/gifts"; } }
	public static string PROMO_URL                    { get { return SAVE_HOST + "/PersonalPromo"; } }
	public static string TIMED_ACTIVITY_URL           { get { return SAVE_HOST + "/timer/incrementTimer"; } }
	public static string FACEBOOK_URL                 { get { return SAVE_HOST + "/fb"; } }
	public static string TOURNAMENTS_URL              { get { return SAVE_HOST + "/leaderboard"; } }
	public static string WIN_NOTIF_URL                { get { return SAVE_HOST + "/winNotification/WinNotifs"; } }
	public static string REGISTER_GUID_URL            { get { return SAVE_HOST + "/tuning/registerGuid"; } }
	public static string PD_VERIFY_URL                { get { return SAVE_HOST + "/verify"; } }

	/// <summary>
	/// Keys of tournaments this client posted scores to. GetTournamentsCor sends them to the server
	/// after pruning keys whose end date is unknown or past.
	/// </summary>
	private List<string> _tournamentsJoined = new List<string>();
	/// <summary>
	/// End date per valid tournament key from the last successful tournament list; rebuilt on every
	/// successful GetTournamentsCor and used to prune _tournamentsJoined.
	/// </summary>
	private Dictionary<string, DateTime> _tournamentKeyToEndDate = new Dictionary<string, DateTime>();

	/// <summary>
	/// A stored local host overrides the static default server type, so SAVE_HOST then returns that
	/// host. DateTime.MinValue for both timestamps lets the first CheckConnection run at once.
	/// </summary>
	private void Awake() {
		instance = this;
		if ( PlayerPrefs.HasKey( LOCAL_SERVER_PREF ) ) {
			_server = ServerType.Local;
		}
        _nextRetry = DateTime.MinValue;
        _lastSuccessTime = DateTime.MinValue;
        _currentS3Server = ( int )_s3Server;
        _apiLocked = false;
	}

	/// <summary>
	/// Unset is ignored. Only admins may switch servers; for anyone else the saved override in the
	/// log is reset to Unset and the server is forced back to Prod.
	/// </summary>
	public void SetServerType( ServerType serverType ) {
		if ( serverType != ServerType.Unset ) {
			if ( DataPersister.IsAdmin ) {
				_server = serverType;
			} else {
				DataPersister.instance._log.serverTypeOverride = ( int )ServerType.Unset;
				_server = ServerType.Prod;
			}
		}
	}

	/// <summary>
	/// Locks the API before showing the conflict screen. Callers that restart their own coroutine
	/// after this rely on the lock to park the new attempt in its wait loop.
	/// </summary>
	public void ShowDeviceGuidConflictScreen() {
		Debug.LogError( "ShowDeviceGuidConflictScreen: now _apiLocked!" );
		_apiLocked = true;
		UiManager.instance.ShowDeviceGuidConflictScreen();
	}

	/// <summary>
	/// Starts the claim and returns at once; the claim then retries until it succeeds, and there is
	/// no callback.
	/// </summary>
	public void ClaimFreeGift( string giftGuid, double quantity = 0d ) {
		StartCoroutine( ClaimFreeGiftCor( giftGuid, quantity ) );
	}

	/// <summary>
	/// Waits each frame until data is loaded, a guid exists and the API is unlocked. Then it posts
	/// the gift guid (and quantity) to the claimGift endpoint and checks the reply.
	/// </summary>
	private IEnumerator ClaimFreeGiftCor( string giftGuid, double quantity = 0d ) {
		while ( !DataPersister.instance._loadedData || String.IsNullOrEmpty( DataPersister.instance._data.guid ) || _apiLocked ) {
			yield return 1;
		}
		PostData pd = new PostData();
		pd.giftGuid = giftGuid;
		// A positive quantity goes in the json field with the "r" round-trip format, e.g. 2.5 is
		// sent as "2.5" with no precision loss; 0 or less sends no quantity.
		if ( quantity > 0 ) {
			pd.json = quantity.ToString( "r" );
		}
		Debug.Log( "ClaimFreeGift: started: " + giftGuid );
		WWW post = new WWW( FREE_GIFT_URL + "/claimGift", pd.HashMessageAndGetForm() );
		yield return post;
		bool success = false;
		string errorMsg = String.Empty;
		if ( post.error == null ) {
			if ( !String.IsNullOrEmpty( post.text ) ) {
				// The bare reply "0" counts as failure here, unlike the save-style endpoints where
				// "0" means success.
				if ( post.text == "0" ) {
					errorMsg = "ClaimFreeGift: got 0 response code.";
				} else {
					GuidResponse guidResponse = HelperMethods.ParseJson<GuidResponse>( post.text );
					if ( guidResponse != null ) {
						// On a device conflict the API is locked and a fresh claim is started; it
						// waits in the loop above until the lock clears, and this run ends without
						// the failure retry.
						if ( guidResponse.guid == DEVICEID_GUID_MISMATCH_ERROR ) {
							this.ShowDeviceGuidConflictScreen();
							StartCoroutine( this.ClaimFreeGiftCor( giftGuid, quantity ) );
							yield break;
						} else if ( guidResponse.ValidateMessage( 0 ) ) {
							if ( guidResponse.deviceId == HelperMethods.DeviceId ) {
								Debug.Log( "ClaimFreeGift: server claimed: " + guidResponse.guid );
								success = true;
								// After a confirmed claim it waits UPLOAD_TIME_LIMIT (300 s) and
								// then drops the returned guid from the persisted claimed list and
								// from FreeGiftManager's server-claimed set, so neither keeps it.
								yield return new WaitForSeconds( UPLOAD_TIME_LIMIT );
								if ( DataPersister.instance._data.claimedGifts.Contains( guidResponse.guid ) ) {
									DataPersister.instance._data.claimedGifts.Remove( guidResponse.guid );
								}
								if ( FreeGiftManager.instance._claimedGiftsOnServer.Contains( guidResponse.guid ) ) {
									FreeGiftManager.instance._claimedGiftsOnServer.Remove( guidResponse.guid );
								}
							} else {
								errorMsg = "ClaimFreeGift: device ids did not match: " + guidResponse.deviceId + " vs " + HelperMethods.DeviceId;
							}
						} else {
							errorMsg = "ClaimFreeGift: hash did not match: " + guidResponse.guid;
						}
					} else {
						errorMsg = "ClaimFreeGift: could not parse response: " + post.text;
					}
				}
			}
		} else {
			errorMsg = post.error + ", " + FREE_GIFT_URL + "/getGifts, " + pd.ToString();
		}
		// Any failure, including a non-"0" empty reply that left errorMsg blank, logs and starts a
		// new claim after 10–20 seconds, so claims repeat until one succeeds.
		if ( !success ) {
			Debug.Log( "GetFreeGifts error from " + FREE_GIFT_URL + "/getGifts : " + errorMsg );
			yield return new WaitForSeconds( UnityEngine.Random.Range( 10f, 20f ) );
			StartCoroutine( ClaimFreeGiftCor( giftGuid, quantity ) );
		}
	}

	/// <summary>
	/// Skips entirely while a fetch chain is running. Otherwise a forced call, or a call after the
	/// 600-second window, starts a fetch; a non-forced call inside the window does nothing.
	/// </summary>
	public void GetFreeGifts( Action<FreeGiftResponse> cb, bool forceCheck = false ) {
		if ( _gettingFreeGifts ) {
			Debug.Log( "RemoteSaves.GetFreeGifts: skipping because already getting free gifts" );
			return;
		}
		if ( forceCheck || Time.time >= _nextGiftCheckTime ) {
			_nextGiftCheckTime = Time.time + 600f;
			_gettingFreeGifts = true;
			StartCoroutine( GetFreeGiftsCor( cb ) );
		}
	}

	/// <summary>
	/// Besides loaded data, a guid and an unlocked API, this also waits for Brain and
	/// FreeGiftManager to be ready before posting.
	/// </summary>
	private IEnumerator GetFreeGiftsCor( Action<FreeGiftResponse> cb ) {
		while ( !DataPersister.instance._loadedData || String.IsNullOrEmpty( DataPersister.instance._data.guid ) || _apiLocked || !Brain.FullyLoaded || !FreeGiftManager.Ready ) {
			yield return 1;
		}
		// PostData(true) is the form used where the reply is later validated against pd.rid.
		PostData pd = new PostData( true );
		Debug.Log( "GetFreeGiftsCor" );
		WWW post = new WWW( FREE_GIFT_URL + "/getGifts", pd.HashMessageAndGetForm() );
		yield return post;
		// The reply is held until the experience model's persisted data is loaded, so the callback
		// never runs before that model is ready.
		while ( ExpManager.instance == null || ExpManager.instance._model == null || !ExpManager.instance._model.PersistedDataLoaded() ) {
			yield return 1;
		}
		bool success = false;
		string errorMsg = String.Empty;
		if ( post.error == null ) {
			if ( !String.IsNullOrEmpty( post.text ) ) {
				if ( post.text == "0" ) {
					errorMsg = "GetFreeGifts: got 0 response code.";
				} else {
					FreeGiftResponse freeGiftResponse = HelperMethods.ParseJson<FreeGiftResponse>( post.text );
					if ( freeGiftResponse != null ) {
						// The conflict code arrives in the json field here. The restarted fetch
						// keeps _gettingFreeGifts set and waits for the lock to clear.
						if ( freeGiftResponse.json == DEVICEID_GUID_MISMATCH_ERROR ) {
							Debug.LogError( "FREE GIFT RESPONSE DEVICE ID LOCK" );
							this.ShowDeviceGuidConflictScreen();
							StartCoroutine( this.GetFreeGiftsCor( cb ) );
							yield break;
						} else if ( freeGiftResponse.ValidateMessage( pd.rid ) ) {
							if ( freeGiftResponse.deviceId == HelperMethods.DeviceId ) {
								Debug.Log( "GetFreeGifts: got data!!!!!!!!!!!!" );
								success = true;
								cb( freeGiftResponse );
							} else {
								errorMsg = "GetFreeGifts: device ids did not match: " + freeGiftResponse.deviceId + " vs " + HelperMethods.DeviceId;
							}
						} else {
							errorMsg = "GetFreeGifts: hash did not match";
						}
					} else {
						errorMsg = "GetFreeGifts: could not parse response: " + post.text;
					}
				}
			}
		} else {
			errorMsg = post.error + ", " + FREE_GIFT_URL + "/getGifts, " + pd.ToString();
		}
		// Failures retry after 10–30 s and keep _gettingFreeGifts true, so other GetFreeGifts
		// calls stay blocked; only success releases the flag.
		if ( !success ) {
			Debug.Log( "GetFreeGifts error from " + FREE_GIFT_URL + "/getGifts : " + errorMsg );
			yield return new WaitForSeconds( UnityEngine.Random.Range( 10f, 30f ) );
			StartCoroutine( GetFreeGiftsCor( cb ) );
		} else {
			_gettingFreeGifts = false;
		}
	}

	public enum LogDumpType {
		None,
		GenericError,
		OOS
	}

	/// <summary>
	/// Dumps arriving during the cooldown are dropped. GenericError: each upload starts a 300 s
	/// cooldown. OOS: uploads 1 to 7 pass freely, the 8th also passes but starts the cooldown and
	/// resets the count to 0. None (or any other value) returns without uploading.
	/// </summary>
	public void UploadLogDump( string msg, LogDumpType logType ) {
		if ( Time.time < _nextLogUploadTime ) {
			Debug.Log( "UploadLogDump: not sending log. need to wait. nextTime(" + _nextLogUploadTime + ") currentTime(" + Time.time + ")" );
			return;
		} else {
			switch ( logType ) {
				case LogDumpType.GenericError: {
					_nextLogUploadTime = Time.time + UPLOAD_TIME_LIMIT;
					break;
				}
				case LogDumpType.OOS: {
					_oosLogIndex++;
					if ( _oosLogIndex == OOS_LOGS_LIMIT ) {
						_nextLogUploadTime = Time.time + UPLOAD_TIME_LIMIT;
						_oosLogIndex = 0;
					}
					break;
				}
				default: {
					return;
				}
			}
		}
		StartCoroutine( UploadLogDumpCor( msg, logType ) );
	}

	/// <summary>
	/// Sends one dump and logs the result; there is no retry.
	/// </summary>
	private IEnumerator UploadLogDumpCor( string msg, LogDumpType logType ) {
		PostData pd = new PostData();
		// Before a guid exists, the guid field is set to a "no-guid-yet-" prefix plus Unity's
		// device identifier, so early dumps can still be tied to a device.
		if ( DataPersister.instance._data == null || string.IsNullOrEmpty( DataPersister.instance._data.guid ) ) {
			pd.guid = "no-guid-yet-" + SystemInfo.deviceUniqueIdentifier;
		}
		pd.log = msg;
		pd.gameVersion = AppVersion.fullVersion;
		pd.isError = logType.ToString();
		// The social network id is only attached when the persister and its data exist and the id
		// is not null.
		if ( DataPersister.instance != null && DataPersister.instance._data != null ) {
			string snId = DataPersister.instance._FacebookUserId;
			Debug.Log( "RemoteSaves.UploadLogDumpCor: snId is " + ( snId ?? "null" ) );
			if ( snId != null ) {
				pd.snId = snId;
			}
		}
		WWW post = new WWW( LOG_DUMP_URL, pd.HashMessageAndGetForm() );
		yield return post;
		if ( post.error == null ) {
			Debug.Log( "log upload successful: " + post.text );
		} else {
			Debug.Log( "log upload failed: " + post.error );
		}
	}

	/// <summary>
	/// Starts registration of this device for the current guid. It retries until the server answers
	/// "0", and then runs the optional callback.
	/// </summary>
	public void RegisterGuid( Action cb = null ) {
		StartCoroutine( RegisterGuidCor( cb ) );
	}

	/// <summary>
	/// Waits each frame until the persister, loaded data, guid and Brain are all ready, then posts
	/// through FCWWW. retries only scales the wait before the next attempt.
	/// </summary>
	private IEnumerator RegisterGuidCor( Action cb = null, int retries = 0 ) {
		while ( DataPersister.instance == null || !DataPersister.instance._loadedData || String.IsNullOrEmpty( DataPersister.instance._data.guid ) || Brain.instance == null || !Brain.FullyLoaded ) {
			yield return 1;
		}
		PostData pd = new PostData();
		Debug.Log( "RegisterGuidCor" );
		string errorMsg = string.Empty;
		bool success = false;
		FCWWW www = new FCWWW();
		var post = new FCWWW.FCWWWResult();
		yield return StartCoroutine( www.Post( post, REGISTER_GUID_URL, pd.HashMessageAndGetForm(), null, 10f, 60f ) );
		if ( !String.IsNullOrEmpty( post.error ) ) {
			errorMsg = post.error;
		} else if ( String.IsNullOrEmpty( post.www.text ) ) {
			errorMsg = "empty result";
		} else if ( post.www.text != "0" ) {
			errorMsg = "non-zero result (" + post.www.text + ")";
		} else {
			// Success is the main way out of a device conflict: it clears _apiLocked, resets the
			// promo check time and saves data before the callback runs.
			Debug.Log( "ShowDeviceGuidConflictScreen: RegisterGuidCor complete. no longer _apiLocked!" );
			success = true;
			_apiLocked = false;
			PromoManager.ResetCheckTime();
			DataPersister.instance.SaveData( true, true );
			if ( cb != null ) {
				cb();
			}
		}
		if ( !success ) {
			errorMsg = errorMsg + ", " + TUNING_DATA_URL + ", " + pd.ToString();
			Debug.Log( "RegisterGuid error from " + TUNING_DATA_URL + " : " + errorMsg );
			// Back-off grows with the retry count: the first retry (retries 0) waits 0 seconds,
			// the second 5–10 s, the third 10–20 s.
			yield return new WaitForSeconds( retries * UnityEngine.Random.Range( 5f, 10f ) );
			StartCoroutine( RegisterGuidCor( cb, retries + 1 ) );
		}
	}

	/// <summary>
	/// Fetches the server's clock and passes it to cb; it retries until a validated reply arrives.
	/// </summary>
	public void GetServerTime( Action<DateTime> cb ) {
		StartCoroutine( GetServerTimeCor( cb ) );
	}

	/// <summary>
	/// retries starts at 1, so the waits before the retries are 5–10 s, then 10–20 s, then 15–30 s.
	/// </summary>
	private IEnumerator GetServerTimeCor( Action<DateTime> cb, int retries = 1 ) {
		PostData pd = new PostData( true );
		pd.deviceId = HelperMethods.DeviceId;
		Debug.Log( "GetServerTimeCor" );
		WWW post = new WWW( TUNING_TIME_URL, pd.HashMessageAndGetForm() );
		yield return post;
		bool success = false;
		string errorMsg = String.Empty;
		if ( post.error.IsEmpty() ) {
			if ( !String.IsNullOrEmpty( post.text ) ) {
				ServerTime time = HelperMethods.ParseJson<ServerTime>( post.text );
				if ( time != null ) {
					// The reply must pass its hash check against this request's rid and echo this
					// device id in d before the time is trusted.
					if ( time.ValidateMessage( pd.rid ) && pd.deviceId == time.d ) {
						success = true;
						Debug.Log( "GetServerTimeCor - success! " + time.dt );
						if ( cb != null ) {
							cb( time.dt );
						}
					} else {
						errorMsg = "validate message failed: " + time.ToString();
					}
				} else {
					errorMsg = "json parse failed: " + post.text;
				}
			} else {
				errorMsg = "empty response";
			}
		} else {
			errorMsg = post.error;
		}
		if ( !success ) {
			// A failed time request also triggers a reachability check. That check is throttled to
			// one start per 4 seconds and may rotate the version host.
			CheckConnection( null );
			Debug.LogFormat( "GetServerTime error from {0}, {1}: {2}", RemoteSaves.TUNING_TIME_URL, pd.ToString(), errorMsg );
			yield return new WaitForSeconds( retries * UnityEngine.Random.Range( 5f, 10f ) );
			StartCoroutine( GetServerTimeCor( cb, retries + 1 ) );
		}
	}

	/// <summary>
	/// Serializes the invite list once with JsonFx, so every retry sends the same JSON.
	/// </summary>
	public void SaveFriendInvites( List<object> toList ) {
		string jsonList = JsonWriter.Serialize( toList );
		StartCoroutine( SaveFriendInvitesCor( jsonList, 0 ) );
	}

	/// <summary>
	/// Waits for Brain and a guid. If the game has run for under a second it waits one more frame,
	/// then posts the list with the social network id.
	/// </summary>
	private IEnumerator SaveFriendInvitesCor( string jsonList, int retries ) {
		while ( !Brain.FullyLoaded || String.IsNullOrEmpty( DataPersister.instance._data.guid ) ) {
			yield return 1;
		}
		if ( Time.time < 1f ) {
			yield return 1;
		}
		PostData pd = new PostData();
		pd.snId = DataPersister.instance._FacebookUserId;
		pd.json = jsonList;
		Debug.Log( "SaveFriendInvitesCor" );
		WWW post = new WWW( FRIEND_INVITE_SAVE_URL, pd.HashMessageAndGetForm() );
		yield return post;
		bool success = false;
		string errorMsg = string.Empty;
		if ( !String.IsNullOrEmpty( post.error ) ) {
			errorMsg = post.error;
		} else if ( String.IsNullOrEmpty( post.text ) ) {
			errorMsg = "post.text is empty";
		} else if ( post.text == "0" ) {
			success = true;
		} else {
			errorMsg = "non-zero return: " + post.text;
		}
		if ( success ) {
			Debug.Log( "SaveFriendInvitesCor: success" );
		} else {
			Debug.Log( string.Format( "SaveFriendInvitesCor: failed. error({0}) retries({1})", errorMsg, retries ) );
			// At most 5 retries 30 s apart, so the list is sent at most 6 times and then dropped.
			if ( retries < 5 ) {
				yield return new WaitForSeconds( 30f );
				StartCoroutine( SaveFriendInvitesCor( jsonList, retries + 1 ) );
			}
		}
	}

	public void GetFriendInviteCount( Action<int> cb ) {
	}

	/// <summary>
	/// Unlike most coroutines here it does not wait: without loaded data and a guid it resets
	/// _nextFriendInviteTime to 0 and ends.
	/// </summary>
	private IEnumerator GetFriendInviteCountCor( Action<int> cb ) {
		if ( !DataPersister.instance._loadedData || String.IsNullOrEmpty( DataPersister.instance._data.guid ) ) {
			_nextFriendInviteTime = 0f;
			yield break;
		}
		if ( Time.time < 1f ) {
			yield return 1;
		}
		PostData pd = new PostData();
		Debug.Log( "GetFriendInviteCount" );
		WWW post = new WWW( FRIEND_COUNT_URL, pd.HashMessageAndGetForm() );
		yield return post;
		bool success = false;
		string errorMsg = String.Empty;
		// An error, an empty body or "-1" skip parsing and count as failure.
		if ( post.error == null && post.text != null && post.text != String.Empty && post.text != "-1" ) {
			FriendCount friendCount = HelperMethods.ParseJson<FriendCount>( post.text );
			if ( friendCount != null ) {
				if ( friendCount.ValidateMessage( 0 ) && friendCount.deviceId == HelperMethods.DeviceId ) {
					Debug.Log( "GetFriendInviteCount: got friend count: " + friendCount.cnt );
					success = true;
					cb( friendCount.cnt );
				} else {
					errorMsg = "GetFriendInviteCount: failed validating message";
				}
			} else {
				errorMsg = "GetFriendInviteCount: json failed parsing";
			}
		} else {
			errorMsg = post.error + ", " + FRIEND_COUNT_URL + ", " + pd.ToString();
		}
		if ( !success ) {
			Debug.Log( "GetFriendInviteCount error from " + FRIEND_COUNT_URL + " : " + errorMsg );
			yield return new WaitForSeconds( UnityEngine.Random.Range( 30f, 60f ) );
			// The retry is started from the CheckConnection callback, so it runs only when
			// CheckConnection is past its 4-second window and actually starts a check.
			CheckConnection( delegate( bool connected ) {
				StartCoroutine( GetFriendInviteCountCor( cb ) );
			} );
		}
	}

	/// <summary>
	/// Builds a GET link: the sender guid in Base64, a hash set by FriendRequest.SetHash, the
	/// request type and a fixed game id.
	/// </summary>
	public string GetFriendInviteUrl( int friendRequestType ) {
		FriendRequest fr = new FriendRequest();
		fr.senderGuid = DataPersister.instance._data.guid;
		fr.friendRequestType = friendRequestType;
		fr.SetHash();
		string str = string.Format( "{0}?senderGuid={1}&hash={2}&type={3}&gameId={4}", FRIEND_INVITE_URL, HelperMethods.Base64Encode( fr.senderGuid ), fr.hash, friendRequestType, "jbc" );
		return str;
	}

	/// <summary>
	/// Drops the save while the API is locked; otherwise uploads the given JSON with its random id
	/// and checksum.
	/// </summary>
	public void Save( string json, int randomId, string checkSum, bool getTuningData ) {
		if ( _apiLocked ) {
			return;
		}
		StartCoroutine( SaveCor( json, randomId, checkSum, getTuningData ) );
	}

	private IEnumerator SaveCor( string json, int randomId, string checkSum, bool getTuningData ) {
		// Skips when a save is already in flight or the UI is fetching the newest save, so
		// overlapping calls are dropped, not queued.
		if ( _saving || ( UiManager.instance != null && UiManager.instance._getNewestSave ) ) {
			Debug.Log( "RemoteSaves.SaveCor: not saving because _saving(" + _saving + ") or _getNewestSave(" + ( UiManager.instance._getNewestSave ) + ")" );
			yield break;
		}
		_saving = true;
		bool getPromos = true;
		// Promos are requested unless PromoManager exists and says no refresh is due.
		if ( PromoManager.instance != null && !PromoManager.instance.ShouldRefreshPromos() ) {
			getPromos = false;
		}
		// Binary body: byte 0 is the app version, bytes 1–12 the first 12 characters of checkSum,
		// byte 13 the tuning flag, byte 14 the promo flag, and the UTF-8 JSON from byte 15. For a
		// 100-byte JSON the array is 115 bytes.
		int byteSize = System.Text.Encoding.UTF8.GetByteCount( json );
		byte[] bytes = new byte[byteSize + 12 + 3];
		bytes[0] = ( byte )AppVersion._VersionNumber;
		// checkSum must have at least 12 characters. The layout assumes they encode to 12 single
		// bytes.
		System.Text.Encoding.UTF8.GetBytes( checkSum, 0, 12, bytes, 1 );
		int byteIdx = 12;
		bytes[++byteIdx] = getTuningData ? ( byte )1 : ( byte )0;
		// Promo flag: 0 when promos are not wanted, 1 when wanted, 2 when wanted in PromoManager's
		// test mode.
		bytes[++byteIdx] = getPromos ? PromoManager._testMode ? ( byte )2 : ( byte )1 : ( byte )0;
		// byteIdx is 14 before this line, so the pre-increment writes the JSON at offset 15, right
		// after the two flags.
		System.Text.Encoding.UTF8.GetBytes( json, 0, json.Length, bytes, ++byteIdx );
		WWW post = new WWW( SAVE_PUT_URL, bytes );
		float startTime = Time.time;
		yield return post;
		float dlTime = Time.time - startTime;
		// The response is held until Brain is fully loaded, and _saving stays set until then.
		while ( !Brain._fullyLoaded ) {
			yield return null;
		}
		_saving = false;
		// If the UI started fetching the newest save meanwhile, this response is discarded without
		// handling any error.
		if ( UiManager.instance._getNewestSave ) {
			yield break;
		}
		string errorMsg = null;
		bool checkConx = false;
		if ( !String.IsNullOrEmpty( post.error ) ) {
			errorMsg = post.error;
			checkConx = true;
		} else if ( post.text.IsNotEmpty() ) {
			// Plain-text codes come first: "-101" locks the API, "-3" (empty save) is logged; both
			// end the save without the retry path below.
			if ( post.text == DEVICEID_GUID_MISMATCH_ERROR ) {
				Debug.Log( "SaveCor: Save fail. GUID is currently registered to another device!" );
				this.ShowDeviceGuidConflictScreen();
				yield break;
			} else if ( post.text == "-3" ) {
				Debug.LogError( "SaveCor: Save fail. empty save." );
				yield break;
			} else {
				// Any other text is an encrypted SaveResponse; if decryption fails it counts as an
				// error and a connection check is requested.
				SaveResponse saveResponse = EncryptedMessage.DecryptMessageV2<SaveResponse>( post.text );
				if ( saveResponse != null ) {
					if ( saveResponse.deviceId == HelperMethods.DeviceId ) {
						// -2 means the server holds a newer save: the local version is left alone,
						// but tuning, promos and the account data below are still processed. Other
						// negatives abort. Zero or more unlocks the API and adopts the server's
						// save version.
						if ( saveResponse.saveVersion == -2 ) {
							Debug.Log( "SaveCor: Save fail. server has newer saved game. (-2)" );
						} else if ( saveResponse.saveVersion < 0 ) {
							Debug.LogError( string.Format( "SaveCor: Save fail. version number is less than 0 ({0}), which should not happen.", saveResponse.saveVersion ) );
							yield break;
						} else {
							_apiLocked = false;
							DataPersister.instance._data.versionNumber = saveResponse.saveVersion;
						}
						bool newAccount = false;
						bool newSaveJson = false;
						// gr carries account data. With pdJson, an existing save for that guid is
						// offered and loaded through the UI. Without it, the guid is new and is
						// adopted locally and reported to HelperMethods.
						if ( saveResponse.gr != null ) {
							if ( !string.IsNullOrEmpty( saveResponse.gr.pdJson ) ) {
								UiManager.instance.GotExistingGuidSoShowDialogAndLoadExistingSave( saveResponse.gr.guid, false, saveResponse.gr.pdJson, randomId );
								newSaveJson = true;
							} else {
								newAccount = true;
								DataPersister.instance._data.guid = saveResponse.gr.guid;
								HelperMethods.LaunchedGameAndGuidHasBeenSet(DataPersister.instance._data.guid);
							}
						}
						bool gotTuningData = false;
						// Tuning data is applied only if the manager exists. A new account's start
						// date is set from server time only in that case.
						if ( TuningDataManager.instance != null && saveResponse.t != null ) {
							TuningDataManager.instance.GotTuningData( saveResponse.t );
							gotTuningData = true;
							if ( newAccount ) {
								DataPersister.instance._data.startedDate = ServerTimeManager.instance.GetServerTimeUtcNow();
							}
						}
						bool gotDt = false;
						if ( saveResponse.dt != null ) {
							gotDt = true;
							// Dynamic tuning goes to the live manager when there is one; otherwise
							// it is stored in the static field for later use.
							if ( DynamicTuningManager.instance != null ) {
								DynamicTuningManager.instance.GotTuningData( saveResponse.dt );
							} else {
								DynamicTuningManager._tuning = saveResponse.dt;
							}
						}
						int numPromos = 0;
						if ( PromoManager.instance != null ) {
							numPromos = saveResponse.p == null ? 0 : saveResponse.p.Length;
							// When promos were requested, receiving none calls OnNoPromosRecieved;
							// a non-empty list is handed to PromoManager in its own coroutine.
							if ( getPromos && numPromos == 0 ) {
								Debug.LogWarning( string.Format( "SaveCor: got {0} promos, but we probably should have gotten some...", numPromos ) );
							}
							if ( numPromos > 0 ) {
								StartCoroutine( PromoManager.instance.GotNewPromos( saveResponse.p ) );
							} else if ( getPromos ) {
								PromoManager.OnNoPromosRecieved();
							}
						}
						// The update date is stamped only for accepted saves, not for the -2 case.
						if ( saveResponse.saveVersion >= 0 ) {
							DataPersister.instance._data.updateDate = ServerTimeManager.instance.GetServerTimeUtcNow();
						}
						Debug.Log( string.Format( "SaveCor: Save success. newSaveVersion({0}) numPromos({1:N0}) gotDynTuning({2}) gotTuningData({3}) newGuid({4}) newPdJson({5})", saveResponse.saveVersion, numPromos, gotDt, gotTuningData, newAccount, newSaveJson ) );
						TrackingEngine.UploadEvent( new TrackingEvent( TrackingEventCategory.debug ) {
							sub1 = TrackingEventSub1.download_time,
							sub6 = "Save",
							val = dlTime,
							cnt = 1,
						}, true );
					} else {
						errorMsg = "SaveCor: device ids did not match: " + saveResponse.deviceId + " vs " + HelperMethods.DeviceId;
					}
				} else {
					errorMsg = "SaveCor: decryption failed";
					checkConx = true;
				}
			}
		} else {
			errorMsg = "unknown error";
			checkConx = true;
		}
		// On any error the local save version is bumped and the promo and tuning checks are reset
		// so they are asked for again. A retry follows only while tuning data has never been
		// downloaded, 3–5 s later (integer Range excludes 6).
		if ( String.IsNullOrEmpty( errorMsg ) == false ) {
			Debug.Log( string.Format( "error saving game to {0} : {1}", SAVE_PUT_URL, errorMsg ) );
			DataPersister.instance._data.versionNumber++;
			if ( getPromos ) {
				PromoManager.OnNoPromosRecieved();
			}
			if ( getTuningData ) {
				TuningDataManager.ResetCheckTime();
			}
			TrackingEngine.UploadEvent( new TrackingEvent( TrackingEventCategory.debug ) {
				sub1 = TrackingEventSub1.download_time,
				sub6 = "Save",
				val = dlTime,
				cnt = 1,
				txt_val = errorMsg
			}, true );
			if ( checkConx ) {
				CheckConnection( null );
			}
			if ( !TuningDataManager.instance._tuningDataDownloaded ) {
				yield return new WaitForSeconds( UnityEngine.Random.Range( 3, 6 ) );
				StartCoroutine( SaveCor( json, randomId, checkSum, getTuningData ) );
			}
		}
	}

	public enum RegisterSocialNetworkResponse {
		Error,
		RegisteredGuid,
		FoundExistingGuid
	}

	/// <summary>
	/// Links a social network id to the current guid. cb gets RegisteredGuid or FoundExistingGuid;
	/// errors retry instead of reaching cb.
	/// </summary>
	public void RegisterSocialNetworkId( string snId, SocialNetworkType snType, Action<RegisterSocialNetworkResponse> cb ) {
		StartCoroutine( RegisterSocialNetworkIdCor( snId, snType, cb ) );
	}

	/// <summary>
	/// Both Brain and a non-empty guid are needed before the social id can be registered.
	/// </summary>
	private bool FullyLoadedForRegisterSocialNetworkIdCor() {
		return Brain.FullyLoaded && DataPersister.instance._data.guid.IsNotEmpty();
	}
	private IEnumerator RegisterSocialNetworkIdCor( string snId, SocialNetworkType snType, Action<RegisterSocialNetworkResponse> cb ) {
		if ( !this.FullyLoadedForRegisterSocialNetworkIdCor() ) {
			Debug.Log( string.Format( "RemoteSaves: tried to register social network id ({0}), but looks like brain is not fully loaded, so delaying", snId ) );
			while ( !this.FullyLoadedForRegisterSocialNetworkIdCor() ) {
				yield return 1;
			}
		}
		Debug.Log( "RemoteSaves: registering social network id: " + snId );
		PostData pd = new PostData();
		pd.snId = snId;
		pd.snType = ( int )snType;
		WWW post = new WWW( REGISTER_SN_URL, pd.HashMessageAndGetForm() );
		float startTime = Time.time;
		yield return post;
		float dlTime = Time.time - startTime;
		// Result starts as Error and is upgraded only by a reply that parses, passes its hash
		// check with rid 0 and carries a device id.
		RegisterSocialNetworkResponse rv = RegisterSocialNetworkResponse.Error;
		string error = String.Empty;
		if ( String.IsNullOrEmpty( post.error ) ) {
			// A timing event is sent for every reply that arrived without a transport error,
			// before its content is checked.
			var tev = new TrackingEvent( TrackingEventCategory.debug );
			tev.sub1 = TrackingEventSub1.download_time;
			tev.sub4 = "appServer";
			tev.sub5 = Application.internetReachability.ToString();
			tev.sub6 = "Register-Social-Network";
			tev.val = dlTime;
			tev.cnt = 1;
			TrackingEngine.UploadEvent( tev, true );
			if ( String.IsNullOrEmpty( post.text ) ) {
				error = "RegisterSocialNetworkIdCor null post text";
				rv = RegisterSocialNetworkResponse.Error;
			} else {
				GuidResponse guidR = HelperMethods.ParseJson<GuidResponse>( post.text );
				if ( guidR == null ) {
					error = "RegisterSocialNetworkIdCor could not parse guid response json";
					rv = RegisterSocialNetworkResponse.Error;
				} else if ( !guidR.ValidateMessage( 0 ) ) {
					error = "RegisterSocialNetworkIdCor guid response failed hash check. " + post.text;
					rv = RegisterSocialNetworkResponse.Error;
				} else if ( String.IsNullOrEmpty( guidR.deviceId ) ) {
					error = "RegisterSocialNetworkIdCor error response";
					rv = RegisterSocialNetworkResponse.Error;
				} else if ( !guidR.hasData ) {
					rv = RegisterSocialNetworkResponse.RegisteredGuid;
					Debug.Log( "RegisterSocialNetworkIdCor new social network registered for this guid" );
				} else if ( DataPersister.instance._data.guid == guidR.guid ) {
					rv = RegisterSocialNetworkResponse.RegisteredGuid;
					Debug.Log( "RegisterSocialNetworkIdCor guid was the same." );
				} else {
					// The server knows this social id under another guid: the local guid is
					// replaced, the old one is reported in a changed_guid event, and the UI loads
					// the existing save for the new guid.
					Debug.Log( "RegisterSocialNetworkIdCor changed guid to " + guidR.guid );
					string oldGuid = DataPersister.instance._data.guid;
					DataPersister.instance._data.guid = guidR.guid;
					rv = RegisterSocialNetworkResponse.FoundExistingGuid;
					tev = new TrackingEvent( TrackingEventCategory.debug );
					tev.sub1 = TrackingEventSub1.changed_guid;
					tev.sub6 = "Register-Social-Network";
					tev.txt_val = oldGuid;
					TrackingEngine.UploadEvent( tev, true );
					UiManager.instance.GotExistingGuidSoShowDialogAndLoadExistingSave( guidR.guid, false, guidR.pdJson, pd.rid );
				}
			}
		} else {
			error = post.error;
			rv = RegisterSocialNetworkResponse.Error;
		}
		// Errors are reported as a tracking event, then the whole registration is retried after
		// 3–6 s and a connection check is requested; cb is not called for an error.
		if ( rv == RegisterSocialNetworkResponse.Error ) {
			Debug.Log( "RegisterSocialNetworkIdCor " + REGISTER_SN_URL + " : " + error );
			Debug.Log( pd.ToString() );
			var t = new TrackingEvent( TrackingEventCategory.debug );
			t.sub1 = TrackingEventSub1.error;
			t.sub6 = "Register-Social-Network";
			t.txt_val = error;
			t.val = dlTime;
			t.cnt = 1;
			TrackingEngine.UploadEvent( t, true );
			yield return new WaitForSeconds( UnityEngine.Random.Range( 3f, 6f ) );
			StartCoroutine( RegisterSocialNetworkIdCor( snId, snType, cb ) );
			CheckConnection( null );
			yield break;
		}
		if ( cb != null ) {
			cb( rv );
		}
	}

	/// <summary>
	/// Waits 5 seconds and then asks for a reachability check.
	/// </summary>
	private IEnumerator RetryConnectionAfterWait() {
		yield return new WaitForSeconds( 5f );
		CheckConnection( null );
	}

	/// <summary>
	/// Throttled to one check start per 4 seconds. If the last check failed and one has run before,
	/// the version host rotates first. From the Cloudfront default the counter 2 becomes 3, and 3 %
	/// 3 = 0 selects S3, then S3web, then Cloudfront again. Inside the window cb is never called.
	/// </summary>
	public void CheckConnection( Action<bool> cb = null ) {
		if ( DateTime.UtcNow >= _nextRetry ) {
			if ( !_connected && _nextRetry.IsSet() ) {
				_currentS3Server++;
				_s3Server = ( S3ServerType )( _currentS3Server % ( int )S3ServerType.END );
				Debug.Log( "CheckConnection: switched s3 server to: " + VERSION_HOST );
			}
			_nextRetry = DateTime.UtcNow.AddSeconds( 4f );
			StartCoroutine( CheckConnectionCor( cb ) );
		}
	}

	/// <summary>
	/// Reports a daily active user at most once per 8 hours, using the next-report time saved in
	/// the persisted log.
	/// </summary>
	public void ReportDau() {
		if ( DataPersister.instance == null ) {
			return;
		}
		if ( DateTime.UtcNow >= DataPersister.instance._log.nextDauDate.ToUniversalTime() ) {
			DataPersister.instance._log.nextDauDate = DateTime.UtcNow.AddHours( 8 );
			StartCoroutine( ReportDauCor() );
		}
	}

	/// <summary>
	/// Waits for a persisted guid so the DAU event can carry it.
	/// </summary>
	private IEnumerator ReportDauCor() {
		while ( DataPersister.instance == null || DataPersister.instance._data == null || string.IsNullOrEmpty( DataPersister.instance._data.guid ) ) {
			yield return 1;
		}
		TrackingEngine.UploadEvent( new TrackingEvent( TrackingEventCategory.play ) { sub6 = Enum.GetName( typeof(TrackingEventSub6), TrackingEventSub6.DAU ), cnt = 1, mmpName = "DAU" }, true );
	}

	/// <summary>
	/// Waits for Brain, then downloads the version file and polls isDone each frame instead of
	/// yielding the request.
	/// </summary>
	private IEnumerator CheckConnectionCor( Action<bool> cb ) {
		Debug.Log( "########################## checking connection: " + VERSION_URL );
		while ( !Brain._fullyLoaded ) {
			yield return 1;
		}
		WWW request = new WWW( VERSION_URL );
		DateTime startTime = DateTime.UtcNow;
		while ( !request.isDone ) {
			yield return 1;
		}
		bool success = false;
		string myError = String.Empty;
		if ( request.error != null ) {
			myError = request.error;
		} else if ( String.IsNullOrEmpty( request.text ) ) {
			myError = "request.text is empty";
		} else if ( request.text.Length > 8 ) {
			myError = "request.text is more than 8 characters: " + request.text;
		} else {
			_newVersionText = request.text;
			string[] versions = _newVersionText.Split( new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries );
			if ( versions.Length != 2 ) {
				myError = "parsed version file has less than 2 entries: " + _newVersionText;
			} else if ( int.TryParse( versions[0], out _versionRequired ) ) {
				if ( int.TryParse( versions[1], out _versionOptional ) ) {
					success = true;
				} else {
					myError = "Could not parse optional version. fullText(" + _newVersionText + ") optionalVersionText(" + versions[1] + ")";
					_versionOptional = AppVersion._VersionNumber;
				}
			} else {
				myError = "Could not parse required version. fullText(" + _newVersionText + ") requiredVersionText(" + versions[0] + ")";
				_versionRequired = AppVersion._VersionNumber;
			}
		}
		if ( success ) {
			// Only about 2% of successful checks send the download-time event, to limit tracking
			// volume.
			if ( UnityEngine.Random.value <= 0.02f ) {
				TrackingEngine.UploadEvent( new TrackingEvent( TrackingEventCategory.debug ) { sub1 = TrackingEventSub1.download_time, sub4 = _s3Server.ToString(), sub5 = Application.internetReachability.ToString(), sub6 = "version.txt", val = DateTime.UtcNow.Subtract( startTime ).TotalSeconds, cnt = 1 }, true );
			}
			if ( _forceUpdate ) {
				_versionRequired = AppVersion._VersionNumber + 1;
			}
			Debug.Log( "got internet connection. versionRequired(" + _versionRequired + ") versionOptional(" + _versionOptional + ")" );
			// Success records the time, marks the connection up, hides the no-internet dialog if
			// it exists and applies the version rules.
			_lastSuccessTime = DateTime.UtcNow;
			_connected = true;
			var dialogInst = DownloadingAndErrorDialog.GetInstance(DownloadingAndErrorDialog.DialogState.NoInternet);
			if ( dialogInst != null ) {
				dialogInst.HideImmediately();
			} else {
				Debug.Log( "not hiding internet connection required dialog beacuse the instance is null" );
			}
			CheckVersion();
		} else {
			RemoteSaves.instance.UploadUserError( "downloading_version", myError, false );
			Debug.Log( VERSION_URL + " => " + myError );
			// A failure marks the connection down only when no other check has succeeded since
			// this one started. In that case _nextRetry is reset so the next CheckConnection runs
			// at once and rotates the host.
			if ( startTime > _lastSuccessTime ) {
				_nextRetry = DateTime.UtcNow;
				_connected = false;
				Brain.instance.ShowDownloadingAndErrorDialog( DownloadingAndErrorDialog.DialogState.NoInternet, myError );
			}
		}
		// cb runs for both outcomes with the success flag.
		if ( cb != null ) {
			cb( success );
		}
	}

	/// <summary>
	/// False until UI and persisted data exist, even when a newer optional version is known.
	/// </summary>
	public bool IsOptionalUpdateAvailable() {
		if ( UiManager.instance != null && DataPersister.instance._loadedData && _versionOptional > AppVersion._VersionNumber ) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Same preconditions as above; true when the running build is below the required version.
	/// </summary>
	public bool IsUpdateRequired() {
		if ( UiManager.instance != null && DataPersister.instance._loadedData && _versionRequired > AppVersion._VersionNumber ) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// A required update wins over an optional one. The optional dialog appears only for a version
	/// above the one saved in the log as already offered. If neither dialog is shown, any open
	/// update dialog is hidden and its instance cleared.
	/// </summary>
	private void CheckVersion() {
		if ( UiManager.instance == null ) {
			return;
		}
		bool handledAlready = false;
		if ( DataPersister.instance._loadedData ) {
			if ( _versionRequired > AppVersion._VersionNumber ) {
				handledAlready = true;

                UiManager.instance.ShowNewVersionAvailableDialog( true );
			} else if ( _versionOptional > AppVersion._VersionNumber && _versionOptional > DataPersister.instance._log.nextOptionalVersionForDialog ) {
				handledAlready = true;

                UiManager.instance.ShowNewVersionAvailableDialog( false );
			}
		}
		if ( !handledAlready && NewVersionAvailableDialog.instance != null ) {
			NewVersionAvailableDialog.instance.HideOrHideImmediately( true );
			NewVersionAvailableDialog.instance = null;
		}
	}

	/// <summary>
	/// Restarts the upload: the previous coroutine started here is stopped first, so a new call
	/// replaces a pending one.
	/// </summary>
	public void UploadUserTrackingData() {
		if ( _uploadUserTrackingData != null ) {
			StopCoroutine( _uploadUserTrackingData );
		}
        _uploadUserTrackingData = StartCoroutine( UploadUserTrackingDataCor() );
	}

	/// <summary>
	/// Waits for Brain, a guid and downloaded tuning data, then 20 more seconds before refreshing
	/// and serializing the tracking data, so the upload reflects the state after that delay.
	/// </summary>
	private IEnumerator UploadUserTrackingDataCor() {
		while ( Brain.instance == null || !Brain._fullyLoaded || string.IsNullOrEmpty( DataPersister.instance._data.guid ) || !TuningDataManager.instance._tuningDataDownloaded ) {
			yield return 1;
		}
		yield return new WaitForSeconds( 20f );
		UserTrackingData._instance.UpdateData();
		PostData pd = new PostData();
		string json = JsonWriter.Serialize( UserTrackingData._instance );
		pd.json = json;
		WWW post = new WWW( USER_TRACKING_DATA_URL + "/user", pd.HashMessageAndGetForm() );
		yield return post;
		bool success = false;
		string error = String.Empty;
		if ( post.error == null ) {
			// Only the reply "0" counts as uploaded; failures retry after 30–60 s with freshly
			// refreshed data.
			if ( post.text == "0" ) {
				success = true;
				Debug.Log( "uData uploaded successfully" );
			} else {
				error = "non-zero response: " + post.text;
			}
		} else {
			error = "error in request: " + post.error;
		}
		if ( !success ) {
			Debug.Log( "uData upload failed. (" + error + "). retrying soon." );
			Debug.Log( pd.ToString() );
			Debug.Log( USER_TRACKING_DATA_URL + "/user" );
			yield return new WaitForSeconds( UnityEngine.Random.Range( 30f, 60f ) );
			StartCoroutine( UploadUserTrackingDataCor() );
		}
	}

	/// <summary>
	/// Logs the error, queues it as a debug tracking event, and optionally sends the console log
	/// dump, which still obeys UploadLogDump's cooldown.
	/// </summary>
	public void UploadUserError( string error_category, string error, bool alsoSendLogDump = false ) {
		Debug.LogError( error_category + ": " + error );
		TrackingEvent tev = new TrackingEvent( TrackingEventCategory.debug ) {
			sub1 = TrackingEventSub1.error,
			sub3 = error_category,
			sub6 = error_category,
			txt_val = error,
			cnt = 1
		};
		UploadUserEvent( tev );
		if ( alsoSendLogDump ) {
			instance.UploadLogDump( ConsoleLog.instance.GetLogDump(), LogDumpType.GenericError );
		}
	}

	public void UploadUserEvent( TrackingEvent uEvent ) {
		// Unity's overloaded == makes this true for a destroyed component, so events queued during
		// teardown are dropped instead of starting a coroutine.
		if ( this == null || gameObject == null ) {
			return;
		}
		StartCoroutine( UploadUserEventAddData( uEvent ) );
	}

	/// <summary>
	/// Waits for Brain, the persister and a guid, then fills player context into the event before
	/// uploading it.
	/// </summary>
	public IEnumerator UploadUserEventAddData( TrackingEvent uEvent ) {
		while ( !Brain.FullyLoaded ) {
			yield return 1;
		}
		while ( DataPersister.instance == null ) {
			yield return 1;
		}
		PersistedData persistedData = DataPersister.instance._data;
		while ( string.IsNullOrEmpty( persistedData.guid ) ) {
			yield return 1;
		}
		uEvent.playerGuid = persistedData.guid;
		uEvent.playerFbId = DataPersister.instance._FacebookUserId;
		uEvent.platform = HelperMethods.OperatingSystem;
		uEvent.version_number = AppVersion.buildDateInt;
		// A player counts as a payer after one or more purchases.
		uEvent.is_payer = false;
		if ( persistedData.numPurchases > 0 ) {
			uEvent.is_payer = true;
		}
		uEvent.vip_lvl = (ulong)Brain.instance._vipManagerModel.GetCurrentLevel();
		uEvent.bank_balance = persistedData.numCoins;
		uEvent.level = (int)persistedData.xpLevel;
		uEvent.experience = persistedData.xpAmount;
		uEvent.themesUnlocked = persistedData.unlockedMachines.Count;
		// The bet is filled from the last slot bet only when the caller left it at 0.
		if (uEvent.bet == 0 && SlotMachine.instance != null && SlotMachine.instance._model != null) {
			uEvent.bet = (ulong)SlotMachine.instance._model._lastBetAmount;
		}
		// Tournament fields are filled only when the player can play a tournament. Values the
		// caller already set (type, length, key) are kept.
		if ( TournamentDataManager.instance.CanPlayInTournament() ) {
			uEvent.tournament_rank = (ulong)TournamentDataManager.instance.GetCurrentPlayerRank();
			uEvent.tournament_score = (ulong)TournamentDataManager.instance.GetTournamentPointsModel();
			Tournament tData = TournamentDataManager._data;
			if ( tData != null ) {
				if ( String.IsNullOrEmpty(uEvent.tournament) ) {
					uEvent.tournament = tData.IsProgressiveTournament() ? "progressive" : "tournament";
				}
				if ( uEvent.tournament_length == 0 ) {
					uEvent.tournament_length = ( int )tData.durationMinutes;
				}
				if ( String.IsNullOrEmpty( uEvent.tournament_key ) ) {
					uEvent.tournament_key = tData.key;
				}
			}
		}
		StartCoroutine( UploadUserEventCor( uEvent ) );
	}

	/// <summary>
	/// Conditional("SV") means calls to this method are compiled away unless the SV symbol is
	/// defined. It maps spin, win, tournament, purchase/spend and invite events to a named
	/// dictionary and adds the player guid.
	/// </summary>
	[System.Diagnostics.Conditional("SV")]
	void UploadUserEventToTitan( TrackingEvent e ) {
		Dictionary<String, System.Object> d = null;
		String event_name = null;
		if ( e.cat == TrackingEventCategory.play ) {
			if ( e.sub2 == TrackingEventSub2.spin ) {
				event_name = "spin";
				d = new Dictionary<String, System.Object>() {
					{ "machine", e.sub3 },
					{"tournament", e.sub4 },
					{"total_bet", e.val },
					{"total_spins", e.cnt }
				};
			} else if ( e.sub2 == TrackingEventSub2.wins ) {
				event_name = "win";
				d = new Dictionary<String, System.Object>() {
					{ "machine", e.sub3 },
					{"tournament", e.sub4 },
					{"win_type", e.sub5 },
					{"win_currency", e.sub6 },
					{"total_win", e.val }
				};
			}
		} else if ( e.cat == TrackingEventCategory.tournament ) {
			event_name = "tournament";
			d = new Dictionary<String, System.Object>() {
				{ "action", e.sub1.ToString() },
				{"machine", e.sub3 },
				{"is_end", e.sub5 },
				{"win_type", e.sub6 },
				{"value", e.val }
			};
		} else if ( e.cat == TrackingEventCategory.purchase || e.cat == TrackingEventCategory.spend ) {
			event_name = "transaction";
			d = new Dictionary<String, System.Object>() {
				{ "category", e.cat.ToString() },
				{"currency", e.sub1.ToString() },
				{"machine", e.sub3 },
				{"shard", e.sub6 },
				{"value", e.val }
			};
			if ( e.sub1 == TrackingEventSub1.coins ) {
				d["package_id"] = e.sub4;
			}
			if ( e.cat == TrackingEventCategory.purchase ) {
				d["sku"] = e.sub5;
				d["count"] = e.cnt;
			} else if ( e.cat == TrackingEventCategory.spend ) {
				d["receipt"] = e.txt_val;
			}
			d["sandbox"] = e.dev;
		} else if ( e.cat == TrackingEventCategory.channel && e.sub2 == TrackingEventSub2.invite ) {
			event_name = "viral_invite";
			d = new Dictionary<String, System.Object>() {
				{ "type", e.sub1.ToString() },
				{"action", e.sub6 },
			};
		}
		if ( d != null ) {
			d["userGuid"] = e.playerGuid;
		}
	}

	/// <summary>
	/// Sends the filled event to the event endpoint, marked dev when the event says so. Only
	/// transport errors retry (after 30–60 s); any reply text counts as delivered.
	/// </summary>
	private IEnumerator UploadUserEventCor( TrackingEvent uEvent ) {
		PostData pd = new PostData();
		if ( uEvent.dev ) {
			pd.env = "dev";
		}
		string json = JsonWriter.Serialize( uEvent );
		pd.json = json;
		WWW post = new WWW( USER_TRACKING_DATA_URL + "/event2", pd.HashMessageAndGetForm() );
		yield return post;
		if ( post.error != null ) {
			Debug.Log( "uEvent upload failed. retrying soon." );
			Debug.Log( pd.ToString() );
			Debug.Log( USER_TRACKING_DATA_URL + "/event2" );
			yield return new WaitForSeconds( UnityEngine.Random.Range( 30f, 60f ) );
			StartCoroutine( UploadUserEventCor( uEvent ) );
		}
	}

	/// <summary>
	/// Verification starts at attempt 1. The IapSignatureCheck receives Success or Error.
	/// </summary>
	public void VerifyReceipt( IapSignatureCheck check ) {
		StartCoroutine( VerifyReceiptCor( check, 1 ) );
	}

	/// <summary>
	/// Waits in one-second steps for a guid. The receipt fields go into general-purpose PostData
	/// fields: signature in log, token in snId, order id in giftGuid.
	/// </summary>
	private IEnumerator VerifyReceiptCor( IapSignatureCheck check, int attemptNumber = 1 ) {
		while ( string.IsNullOrEmpty( DataPersister.instance._data.guid ) ) {
			yield return new WaitForSeconds( 1f );
		}
		PostData pd = new PostData( true );
		string sku = null;
		string orderId = null;
		sku = check.sku;
		orderId = check.orderId;
		pd.json = check.json;
		pd.log = check.signature;
		pd.forcePromo = IAPManager.GetOverrideSku( check.sku );
		pd.snId = check.token;
		pd.giftGuid = check.orderId;
		Debug.Log( "IAP: verifying receipt: " + check + ", attempt #" + attemptNumber );
		pd.snType = 0;
		WWW post = new WWW( IAP_VERIFICATION_URL, pd.HashMessageAndGetForm() );
		yield return post;
		bool success = false;
		string error = String.Empty;
		bool retry = false;
		if ( string.IsNullOrEmpty( post.error ) ) {
			if ( string.IsNullOrEmpty( post.text ) == false ) {
				ReceiptVerificationResponse response = HelperMethods.ParseJson<ReceiptVerificationResponse>( post.text );
				if ( response != null ) {
					if ( response.valid == false ) {
						error = "iap receipt was not valid.";
					} else if ( response.ValidateMessage( pd.rid ) == false ) {
						error = "iap receipt validate message failed.";
					} else if ( response.deviceId == HelperMethods.DeviceId && response.guid == DataPersister.instance._data.guid && response.receiptId == orderId ) {
						if (IAPManager.instance.IsUniqueReceipt(orderId) == false) {
							error = "not a unique receipt.";
						} else {
							success = true;
							Debug.Log( "IAP: receipt validation success: " + sku + ", " + attemptNumber );
							// A verified receipt clears the shady flag and records the order id,
							// so the same receipt fails the uniqueness check next time.
							DataPersister.instance._data.shady = false;
							IAPManager.instance.AddReceipt(orderId);
							check.Success();
						}
					} else {
						error = "iap receipt is not valid or the data doesnt match up with our device id, guid, or receipt";
					}
				} else {
					error = "iap receipt json could not be parsed: " + post.text;
				}
			} else {
				error = "post.text is null or empty";
			}
		} else {
			error = "error in request: " + post.error;
			retry = true;
		}
		// Every failure marks the player shady. Only transport errors retry: attempts 1 to 4 are
		// followed by another after 3–6 s, and a failed 5th reports Error. Content failures report
		// Error at once.
		if ( !success ) {
			DataPersister.instance._data.shady = true;
			Debug.Log( "IAP: receipt verification failed. attemptNumber(" + attemptNumber + ") error(" + error + ")" );
			Debug.Log( IAP_VERIFICATION_URL );
			if ( retry && attemptNumber < 5 ) {
				yield return new WaitForSeconds( UnityEngine.Random.Range( 3f, 6f ) );
				StartCoroutine( VerifyReceiptCor( check, attemptNumber + 1 ) );
			} else {
				check.Error( "IAP receipt verification failure: " + error );
			}
		}
	}

	/// <summary>
	/// Clears the in-flight flags and tournament tracking so new requests can start. Coroutines
	/// already running are not stopped.
	/// </summary>
	public void ResetData() {
		_fetchingTournaments = false;
		_gettingFreeGifts = false;
		_postingScore = false;
		_postingScoreWaiting = false;
		_saving = false;
		_uploadUserTrackingData = null;
		this._tournamentKeyToEndDate.Clear();
		this._tournamentsJoined.Clear();
	}

	/// <summary>
	/// Set while a tournament list fetch chain runs, so GetTournaments does not start a second one.
	/// </summary>
	private bool _fetchingTournaments;

	public void GetTournaments( Action<Tournament[]> cb, bool findMyTournaments = false ) {
		if ( !_fetchingTournaments ) {
			StartCoroutine( GetTournamentsCor( cb, findMyTournaments, 0 ) );
		}
	}

	/// <summary>
	/// Waits in one-second steps for a guid, an unlocked API, Brain and tuning data. The player's
	/// XP level is sent in snType.
	/// </summary>
	private IEnumerator GetTournamentsCor( Action<Tournament[]> cb, bool findMyTournaments, int retries = 0 ) {
		_fetchingTournaments = true;
		while ( string.IsNullOrEmpty( DataPersister.instance._data.guid ) || _apiLocked || !Brain._fullyLoaded || !TuningDataManager.instance._tuningDataDownloaded ) {
			yield return new WaitForSeconds( 1f );
		}
		PostData pd = new PostData( true );
		pd.snType = (int)DataPersister.instance._data.xpLevel;
		// findMyTournaments sends the "1" flag in giftGuid instead of the joined list.
		if ( findMyTournaments ) {
			pd.giftGuid = "1";	
		} else if ( this._tournamentsJoined.Count > 0 ) {
			// Walks backwards so RemoveAt does not shift entries still to be visited. Keys with no
			// known end date, or an end date at or before now (UTC), are dropped.
			for ( int i = this._tournamentsJoined.Count-1; i >= 0; i-- ) {
				string tourneyKey = this._tournamentsJoined[i];
				bool remove = false;
				if ( !this._tournamentKeyToEndDate.ContainsKey( tourneyKey ) ) {
					Debug.LogWarning( string.Format( "GetTournaments: removed joined tournament from request because _tournamentKeyToEndDate is missing. key={0}", tourneyKey ) );
					remove = true;
				} else {
					DateTime endDate = this._tournamentKeyToEndDate[tourneyKey];
					if ( endDate.ToUniversalTime() <= DateTime.UtcNow ) {
						remove = true;
					}
				}
				if ( remove ) {
					this._tournamentsJoined.RemoveAt( i );
				}
			}
			// The joined keys are sent only if any survive pruning.
			if ( this._tournamentsJoined.Count > 0 ) {
				pd.json = JsonWriter.Serialize(this._tournamentsJoined);
			}
		}
		FCWWW www = new FCWWW();
		var post = new FCWWW.FCWWWResult();
		yield return StartCoroutine(www.Post(post, TOURNAMENTS_URL + "/List", pd.HashMessageAndGetForm(), null, 10f, 60f));
		string error = null;
		bool success = false;
		if (String.IsNullOrEmpty(post.error) == false) {
			error = post.error;
		} else if (String.IsNullOrEmpty( post.www.text ) == true) {
			error = "empty result";
		} else {
			Tournament[] tournaments = HelperMethods.ParseJson<Tournament[]>( post.www.text );
			if ( tournaments == null ) {
				error = "could not parse json: " + post.www.text;
			} else {
				success = true;
				// The end-date map is rebuilt from this response, so keys missing from it are
				// pruned on the next fetch.
				this._tournamentKeyToEndDate.Clear();
				int goodTourneyCount = 0;
				for ( int i = 0; i < tournaments.Length; i++ ) {
					var tourney = tournaments[i];
					// Each tournament must pass its hash check for this rid and carry this
					// request's guid. Failing ones are nulled here and compacted out below.
					if ( tourney.ValidateMessage(pd.rid) == false || tourney.guid != pd.guid ) {
						Debug.Log( string.Format( "GetTournaments: failed checksum: {0}", tourney ) );
						tournaments[i] = null;
					} else {
						goodTourneyCount++;
						tourney.SetupData();
						this._tournamentKeyToEndDate.Add(tourney.key, tourney.endTime);
					}
				}
				// Compaction example: 5 returned with 2 failing gives a new 3-element array with
				// the good ones in their original order.
				if ( goodTourneyCount != tournaments.Length ) {
					Debug.Log( string.Format( "GetTournaments: making new array of tournaments: {0} good vs {1} total", goodTourneyCount, tournaments.Length ) );
					Tournament[] goodTournaments = new Tournament[goodTourneyCount];
					int goodTournamentI = 0;
					for ( int i = 0; i < tournaments.Length; i++ ) {
						Tournament tourney = tournaments[i];
						if ( tourney != null ) {
							goodTournaments[goodTournamentI] = tourney;
							goodTournamentI++;
						}
					}
					tournaments = goodTournaments;
				}
				if ( cb != null ) {
					cb( tournaments );
				}
			}
		}
		// Marked loaded after every attempt, success or not.
		TournamentDataManager._dataLoaded = true;
		// Failures retry after 2–5 s only while the player is in the slot machine state; otherwise
		// the fetch flag is cleared and the chain stops.
		if (success == false) {
			Debug.LogError( "GetTournaments: failed: error(" + error + ")");
			Debug.Log( TOURNAMENTS_URL + "/List" );
			yield return new WaitForSeconds( UnityEngine.Random.Range( 2f, 5f ) );
			if (UiManager.instance.GetCurrentGameState() == GameState.SlotMachine) {
				StartCoroutine( GetTournamentsCor( cb, findMyTournaments, ++retries ) );
			} else {
				_fetchingTournaments = false;
			}
		} else {
			_fetchingTournaments = false;
		}
	}

	/// <summary>
	/// Tournament keys with a final-score post in flight; a key is removed only when its post
	/// succeeds.
	/// </summary>
	HashSet<string> _PostTournamentScoreFinal = new HashSet<string>();

	/// <summary>
	/// Four bytes from the cryptographic random generator read as an Int32, so request ids cover
	/// the whole int range, negatives included.
	/// </summary>
	private static int NewRequestId() {
		byte[] buf = new byte[4];
		new RNGCryptoServiceProvider().GetBytes( buf );
		return BitConverter.ToInt32( buf, 0 );
	}

	/// <summary>
	/// Records the tournament as joined. Starts a final-score post unless one is already running
	/// for this key; a second call for that key is only logged and its values are dropped.
	/// </summary>
	public void PostTournamentScoreFinal( Action<TournamentUserScore> cb, string tournamentKey, double score, double totalBetAmount ) {
		if ( !this._tournamentsJoined.Contains( tournamentKey ) ) {
			this._tournamentsJoined.Add( tournamentKey );
		}
		LeaderboardScore leaderboardScore = new LeaderboardScore();
		leaderboardScore.k = tournamentKey;
		leaderboardScore.s = score;
		leaderboardScore.b = totalBetAmount;
		if ( this._PostTournamentScoreFinal.Contains( tournamentKey ) ) {
			Debug.Log( string.Format( "PostTournamentScoreFinal: already in progress. {0}", leaderboardScore ) );
		} else {
			this._PostTournamentScoreFinal.Add( tournamentKey );
			StartCoroutine( PostTournamentScoreFinalCor( cb, leaderboardScore, 0 ) );
		}
	}

	/// <summary>
	/// Waits in one-second steps for a guid and an unlocked API. Each attempt draws a new rid and
	/// recomputes the hash over the filled fields.
	/// </summary>
	private IEnumerator PostTournamentScoreFinalCor( Action<TournamentUserScore> cb, LeaderboardScore score, int retries = 0 ) {
		while ( string.IsNullOrEmpty( DataPersister.instance._data.guid ) || _apiLocked ) {
			yield return new WaitForSeconds( 1f );
		}
		score.g = DataPersister.instance._data.guid;
		score.rid = NewRequestId();
		score.d = HelperMethods.DeviceId;
		score.v = 65;
		score.SetHash();
		WWWForm form = new WWWForm();
		form.AddField( "g", score.g );
		form.AddField( "hash", score.hash );
		form.AddField( "k", score.k );
		// Scores and bets are sent with the "r" round-trip format so the server gets the exact
		// doubles.
		form.AddField( "s", score.s.ToString( "r" ) );
		form.AddField( "b", score.b.ToString( "r" ) );
		form.AddField( "rid", score.rid );
		form.AddField( "d", score.d );
		form.AddField( "v", score.v.ToString() );

		FCWWW www = new FCWWW();
		var post = new FCWWW.FCWWWResult();
		yield return StartCoroutine( www.Post( post, TOURNAMENTS_URL + "/PostScoreFinal", form, null, 10f, 60f ) );
		string error = null;
		bool success = false;
		if ( String.IsNullOrEmpty( post.error ) == false) {
			error = post.error;
		} else if ( String.IsNullOrEmpty( post.www.text ) == true ) {
			error = "empty result";
		} else {
			var scores = HelperMethods.ParseJson<TournamentUserScore>( post.www.text );
			if ( scores == null ) {
				error = "could not parse json: " + post.www.text;
			} else {
				// The conflict code arrives as a score of -101. The post restarts, waits for the
				// lock to clear, and keeps its retry count.
				if ( scores.score == double.Parse( DEVICEID_GUID_MISMATCH_ERROR ) ) {
					this.ShowDeviceGuidConflictScreen();
					StartCoroutine( this.PostTournamentScoreFinalCor( cb, score, retries ) );
					yield break;
				}
				if ( scores.ValidateMessage( score.rid ) ) {
					success = true;
					Debug.Log( "PostTournamentScoreFinalCor: got response! " + scores );
					if ( cb != null ) {
						cb( scores );
					}
				} else {
					error = "could not validate message";
				}
			}
		}

		// Failures retry after 1–3 s until one succeeds; the key leaves the in-flight set only on
		// success.
		if ( success == false ) {
			Debug.Log( "PostTournamentScoreFinal: failed: error(" + error + ")" );
			Debug.Log( TOURNAMENTS_URL + "/PostScoreFinal" );
			yield return new WaitForSeconds( UnityEngine.Random.Range( 1f, 3f ) );
			StartCoroutine( PostTournamentScoreFinalCor( cb, score, ++retries ) );
		} else {
			this._PostTournamentScoreFinal.Remove( score.k );
		}
	}

	/// <summary>
	/// _postingScore is true while a score post, or the chain of posts that follows it, is running.
	/// </summary>
	bool _postingScore;
	/// <summary>
	/// True while PostTournamentScoreCorWhenReady sleeps until _nextPostingScoreTime.
	/// </summary>
	bool _postingScoreWaiting;
	/// <summary>
	/// Time.time before which no new score post starts; set 5 seconds after each response.
	/// </summary>
	float _nextPostingScoreTime;
	/// <summary>
	/// Only the newest waiting score is kept: a later call overwrites it, so intermediate scores
	/// are never sent.
	/// </summary>
	LeaderboardScore _queuedScore;
	Action<LeaderboardResponse> _queuedCallback;

	/// <summary>
	/// Drops scores while the API is locked. The score goes out at once if nothing is in flight and
	/// the 5-second spacing has passed. Otherwise it is queued; a waiter is started only when no
	/// post or waiter is already there to collect the queue.
	/// </summary>
	public void PostTournamentScore( Action<LeaderboardResponse> cb, string tournamentKey, double score, double totalBetAmount, Action<ProgressiveTournamentResponse> progressiveCb = null ) {
		if ( this._apiLocked ) {
			return;
		}
		if (!_tournamentsJoined.Contains(tournamentKey)) {
			_tournamentsJoined.Add(tournamentKey);
		}
		LeaderboardScore leaderboardScore = new LeaderboardScore();
		leaderboardScore.k = tournamentKey;
		leaderboardScore.s = score;
		leaderboardScore.b = totalBetAmount;
		if ( this._postingScore || this._nextPostingScoreTime > Time.time ) {
			this._queuedScore = leaderboardScore;
			this._queuedCallback = cb;
			if ( !this._postingScore && !this._postingScoreWaiting ) {
				StartCoroutine( PostTournamentScoreCorWhenReady( cb, leaderboardScore, progressiveCb ) );
			}
		} else {
			StartCoroutine( PostTournamentScoreCor( cb, leaderboardScore, progressiveCb ) );
		}
	}

	/// <summary>
	/// Sleeps until the spacing allows a post, then sends the newest queued score if there is one,
	/// else the score it was given.
	/// </summary>
	private IEnumerator PostTournamentScoreCorWhenReady( Action<LeaderboardResponse> cb, LeaderboardScore score, Action<ProgressiveTournamentResponse> progressiveCb = null ) {
		if ( this._nextPostingScoreTime > Time.time ) {
			this._postingScoreWaiting = true;
			float wait = this._nextPostingScoreTime - Time.time;
			yield return new WaitForSeconds( wait );
		}
		this._postingScoreWaiting = false;
		if ( this._queuedCallback != null && this._queuedScore != null ) {
			StartCoroutine( PostTournamentScoreCor( this._queuedCallback, this._queuedScore, progressiveCb ) );
		} else {
			StartCoroutine( PostTournamentScoreCor( cb, score, progressiveCb ) );
		}
	}

	/// <summary>
	/// Claims the posting slot and empties the queue before posting, so scores queued from here on
	/// are sent by the follow-up step below.
	/// </summary>
	private IEnumerator PostTournamentScoreCor( Action<LeaderboardResponse> cb, LeaderboardScore score, Action<ProgressiveTournamentResponse> progressiveCb = null ) {
		this._postingScore = true;
		this._queuedScore = null;
		this._queuedCallback = null;
		while ( string.IsNullOrEmpty( DataPersister.instance._data.guid ) ) {
			yield return new WaitForSeconds( 1f );
		}
		score.g = DataPersister.instance._data.guid;
		score.v = 65;
		score.d = HelperMethods.DeviceId;
		Debug.LogWarning( "PostScoreAPI: Post tournament score leaderboard score: " + score.ToString() + " Progressive? " + (progressiveCb != null).ToString() );
		score.SetHash();
		WWWForm form = new WWWForm();
		form.AddField( "g", score.g );
		form.AddField( "hash", score.hash );
		form.AddField( "k", score.k );
		form.AddField( "s", score.s.ToString( "r" ) );
		form.AddField( "b", score.b.ToString( "r" ) );
		form.AddField( "v", score.v.ToString() );
		form.AddField( "d", score.d );
		string key = score.k;
		FCWWW www = new FCWWW();
		var post = new FCWWW.FCWWWResult();
		// A progressive callback switches the endpoint and the reply type.
		string apiName = progressiveCb == null ? "/PostScore" : "/PostProgressiveScore";
		yield return StartCoroutine( www.Post( post, TOURNAMENTS_URL + apiName, form, null, 10f, 60f ) );
		// Starts the 5-second spacing as soon as the response arrives, before it is examined.
		this._nextPostingScoreTime = Time.time + 5f;
		bool success = false;
		string error = String.Empty;
		Debug.LogWarning("PostScoreAPI returned! ");
		// A response for a tournament that is no longer current is treated as success and ignored.
		if ( TournamentDataManager._data == null || key != TournamentDataManager._data.key ) {
			error = "Old response returned";
			success = true;
		} else if ( String.IsNullOrEmpty( post.error ) == false ) {
			error = post.error;
		} else if ( String.IsNullOrEmpty( post.www.text ) == true ) {
			error = "empty result";
		} else if ( progressiveCb == null ) {
			var scores = HelperMethods.ParseJson<LeaderboardResponse>( post.www.text );
			if ( scores == null ) {
				error = "could not parse json: " + post.www.text;
			} else {
				// The conflict code arrives in e (or n for progressive replies). Everything is
				// reset so posting resumes immediately once the lock clears; the score is not
				// retried.
				if ( scores.e == double.Parse( DEVICEID_GUID_MISMATCH_ERROR ) ) {
					this.ShowDeviceGuidConflictScreen();
					this._postingScore = false;
					this._queuedScore = null;
					this._queuedCallback = null;
					this._nextPostingScoreTime = Time.time;
					yield break;
				}
				success = true;
				if ( cb != null ) {
					cb( scores );
				}
			}
		} else {
			var scores = HelperMethods.ParseJson<ProgressiveTournamentResponse>( post.www.text );
			if ( scores == null ) {
				error = "could not parse json: " + post.www.text;
			} else {
				if ( scores.n == DEVICEID_GUID_MISMATCH_ERROR ) {
					this.ShowDeviceGuidConflictScreen();
					this._postingScore = false;
					this._queuedScore = null;
					this._queuedCallback = null;
					this._nextPostingScoreTime = Time.time;
					yield break;
				}
				success = true;
				progressiveCb( scores );
			}
		}

		// After a failure it waits 1–3 s for an emergencyTimeout error, else 10–20 s. Then it
		// posts the newest queued score or, if none, retries this score; after an emergencyTimeout
		// with nothing queued the chain stops and this score is dropped.
		if ( success == false ) {
			Debug.Log( "PostTournamentScore: failed: error(" + error + ")" );
			Debug.Log( TOURNAMENTS_URL + "/PostScore" );
			bool emergencyTimeout = false;
			if ( error.Contains( "emergencyTimeout" ) ) {
				emergencyTimeout = true;
				yield return new WaitForSeconds( UnityEngine.Random.Range( 1f, 3f ) );
			} else {
				yield return new WaitForSeconds( UnityEngine.Random.Range( 10f, 20f ) );
			}
			if ( this._queuedScore != null && this._queuedCallback != null ) {
				StartCoroutine( this.PostTournamentScoreCorWhenReady( this._queuedCallback, this._queuedScore, progressiveCb ) );
			} else if ( !emergencyTimeout ) {
				StartCoroutine( this.PostTournamentScoreCorWhenReady( cb, score, progressiveCb ) );
			} else {
				this._postingScore = false;
			}
		} else {
			// After success the queued score, if any, is sent through the waiter, which first
			// honours the 5-second spacing; otherwise the posting slot is freed.
			if ( this._queuedScore != null && this._queuedCallback != null ) {
				StartCoroutine( this.PostTournamentScoreCorWhenReady( this._queuedCallback, this._queuedScore, progressiveCb ) );
			} else {
				this._postingScore = false;
			}
		}
		// Safe to clear here because the waiter above already got the queued values as arguments.
		// If a newer score is queued while it sleeps, the waiter sends that instead.
		this._queuedCallback = null;
		this._queuedScore = null;
	}

	public void GetMyScores( Action<TournamentUserScore[]> cb ) {
		StartCoroutine( GetMyScoresCor( cb ) );
	}

	/// <summary>
	/// Plain GET with the guid in the query; no hash check. Retries after 2–5 s until a reply
	/// parses.
	/// </summary>
	private IEnumerator GetMyScoresCor( Action<TournamentUserScore[]> cb ) {
		while ( string.IsNullOrEmpty( DataPersister.instance._data.guid ) ) {
			yield return new WaitForSeconds( 1f );
		}
		string url = String.Format( "{0}/MyScores?playerGuid={1}", TOURNAMENTS_URL, DataPersister.instance._data.guid);
		WWW post = new WWW( url );
		yield return post;
		bool success = false;
		string error = String.Empty;
		if ( String.IsNullOrEmpty( post.error ) ) {
			if ( String.IsNullOrEmpty( post.text ) == false ) {
				TournamentUserScore[] tournaments = HelperMethods.ParseJson<TournamentUserScore[]>( post.text );
				if ( tournaments == null ) {
					error = "could not parse json: " + post.text;
				} else {
					success = true;
					if ( cb != null ) {
						cb( tournaments );
					}
				}
			} else {
				error = "post.text is null or empty";
			}
		} else {
			error = "error in request: " + post.error;
		}
		if ( success == false ) {
			Debug.Log( "GetMyScores: failed: error(" + error + ")" );
			Debug.Log( url );
			yield return new WaitForSeconds( UnityEngine.Random.Range( 2f, 5f ) );
			StartCoroutine( GetMyScoresCor( cb ) );
		}
	}

	public void GetScores( Action<LeaderboardRank[]> cb, string tournamentKey, long startRank, int numScores ) {
		StartCoroutine( GetScoresCor( cb, tournamentKey, startRank, numScores ) );
	}

	/// <summary>
	/// Plain GET for a page of ranks starting at startRank. Retries every 2–5 s with the same
	/// arguments until it parses.
	/// </summary>
	private IEnumerator GetScoresCor( Action<LeaderboardRank[]> cb, string tournamentKey, long startRank, int numScores ) {
		while ( string.IsNullOrEmpty( DataPersister.instance._data.guid ) ) {
			yield return new WaitForSeconds( 1f );
		}
		string url = String.Format( "{0}/Scores?tournamentKey={1}&startRank={2}&numScores={3}", TOURNAMENTS_URL, tournamentKey, startRank.ToString( "d" ), numScores );
		WWW post = new WWW( url );
		yield return post;
		bool success = false;
		string error = String.Empty;
		if ( String.IsNullOrEmpty( post.error ) ) {
			if ( String.IsNullOrEmpty( post.text ) == false ) {
				LeaderboardRank[] tournaments = HelperMethods.ParseJson<LeaderboardRank[]>( post.text );
				if ( tournaments == null ) {
					error = "could not parse json: " + post.text;
				} else {
					success = true;
					if ( cb != null ) {
						cb( tournaments );
					}
				}
			} else {
				error = "post.text is null or empty";
			}
		} else {
			error = "error in request: " + post.error;
		}
		if ( success == false ) {
			Debug.Log( "GetScores: failed: error(" + error + ")" );
			Debug.Log( url );
			yield return new WaitForSeconds( UnityEngine.Random.Range( 2f, 5f ) );
			StartCoroutine( GetScoresCor( cb, tournamentKey, startRank, numScores ) );
		}
	}

	public void GetPayoutForTournament( Action<TournamentPayoutLevel[]> cb, ulong numPlayers, ulong prizePool, ulong xpPool ) {
		StartCoroutine( GetPayoutForTournamentCor( cb, numPlayers, prizePool, xpPool ) );
	}

	private IEnumerator GetPayoutForTournamentCor( Action<TournamentPayoutLevel[]> cb, ulong numPlayers, ulong prizePool, ulong xpPool ) {
		while ( string.IsNullOrEmpty( DataPersister.instance._data.guid ) ) {
			yield return new WaitForSeconds( 1f );
		}
		// D0 prints the unsigned counts as plain digits, e.g. 1500 as "1500".
		string url = String.Format( "{0}/Payout?numPlayers={1:D0}&prizePool={2:D0}&xpPool={3:D0}", TOURNAMENTS_URL, numPlayers, prizePool, xpPool );
		WWW post = new WWW( url );
		yield return post;
		bool success = false;
		string error = String.Empty;
		if ( String.IsNullOrEmpty( post.error ) ) {
			if ( String.IsNullOrEmpty( post.text ) == false ) {
				TournamentPayoutLevel[] tournaments = HelperMethods.ParseJson<TournamentPayoutLevel[]>( post.text );
				if ( tournaments == null ) {
					error = "could not parse json: " + post.text;
				} else {
					success = true;
					if ( cb != null ) {
						cb( tournaments );
					}
				}
			} else {
				error = "post.text is null or empty";
			}
		} else {
			error = "error in request: " + post.error;
		}
		if ( success == false ) {
			Debug.Log( "GetScores: failed: error(" + error + ")" );
			Debug.Log( url );
			yield return new WaitForSeconds( UnityEngine.Random.Range( 2f, 5f ) );
			StartCoroutine( GetPayoutForTournamentCor( cb, numPlayers, prizePool, xpPool ) );
		}
	}

	public void GetPayoutWithKeyForTournament( Action<TournamentPayoutLevel[]> cb, string key ) {
		StartCoroutine( GetPayoutWithKeyForTournamentCor( cb, key, 0 ) );
	}

	/// <summary>
	/// FCWWW call with a null form and no hash check. Back-off grows with the retry count: 2–5 s
	/// after the first failure, 4–10 s after the second, 6–15 s after the third.
	/// </summary>
	private IEnumerator GetPayoutWithKeyForTournamentCor( Action<TournamentPayoutLevel[]> cb, string key, int retries = 0 ) {
		while ( string.IsNullOrEmpty( DataPersister.instance._data.guid ) ) {
			yield return new WaitForSeconds( 1f );
		}
		// key is a string, so the D0 format item has no effect and the key is inserted as is.
		string url = String.Format( "{0}/PayoutWithKey?key={1:D0}", TOURNAMENTS_URL, key );
		string errorMsg = string.Empty;
		bool success = false;
		FCWWW www = new FCWWW();
		var post = new FCWWW.FCWWWResult();
		yield return StartCoroutine( www.Post( post, url, null, null, 15f, 60f ) );
		if ( String.IsNullOrEmpty( post.error ) == false ) {
			errorMsg = post.error;
		} else if ( String.IsNullOrEmpty( post.www.text ) == true ) {
			errorMsg = "empty result";
		} else {
			TournamentPayoutLevel[] tournaments = HelperMethods.ParseJson<TournamentPayoutLevel[]>( post.www.text );
			if ( tournaments == null ) {
				errorMsg = "could not parse json: " + post.www.text;
			} else {
				success = true;
				if ( cb != null ) {
					cb( tournaments );
				}
			}
		}
		if ( success == false ) {
			Debug.Log( "GetPayoutWithKey: failed: error(" + errorMsg + ") retries(" + retries + ") " + url );
			yield return new WaitForSeconds( UnityEngine.Random.Range( 2f, 5f ) * ( retries + 1 ) );
			StartCoroutine( GetPayoutWithKeyForTournamentCor( cb, key, ++retries ) );
		}
	}

	public void GetResultsForTournament( Action<LeaderboardRank[]> cb, string tournamentKey, long ranksAbove, long ranksBelow ) {
		StartCoroutine( GetResultsForTournamentCor( cb, tournamentKey, ranksAbove, ranksBelow, 0 ) );
	}

	/// <summary>
	/// Fetches the ranks around the player in a tournament, with the same growing back-off as the
	/// payout-by-key request.
	/// </summary>
	private IEnumerator GetResultsForTournamentCor( Action<LeaderboardRank[]> cb, string tournamentKey, long ranksAbove, long ranksBelow, int retries = 0 ) {
		while ( string.IsNullOrEmpty( DataPersister.instance._data.guid ) ) {
			yield return new WaitForSeconds( 1f );
		}
		string url = String.Format( "{0}/Results?tournamentKey={1}&playerGuid={2}&ranksAbove={3}&ranksBelow={4}", TOURNAMENTS_URL, tournamentKey, DataPersister.instance._data.guid, ranksAbove, ranksBelow );
		string errorMsg = string.Empty;
		bool success = false;
		FCWWW www = new FCWWW();
		var post = new FCWWW.FCWWWResult();
		yield return StartCoroutine( www.Post( post, url, null, null, 15f, 60f ) );
		if ( String.IsNullOrEmpty( post.error ) == false ) {
			errorMsg = post.error;
		} else if ( String.IsNullOrEmpty( post.www.text ) == true ) {
			errorMsg = "empty result";
		} else {
			LeaderboardRank[] tournaments = HelperMethods.ParseJson<LeaderboardRank[]>( post.www.text );
			if ( tournaments == null ) {
				errorMsg = "could not parse json: " + post.www.text;
			} else {
				success = true;
				if ( cb != null ) {
					cb( tournaments );
				}
			}
		}
		if ( success == false ) {
			Debug.Log( "GetScores: failed: error(" + errorMsg + ") retries(" + retries + ") " + url );
			yield return new WaitForSeconds( UnityEngine.Random.Range( 2f, 5f ) * ( retries + 1 ) );
			StartCoroutine( GetResultsForTournamentCor( cb, tournamentKey, ranksAbove, ranksBelow, ++retries ) );
		}
	}

	public void GetDataForUsersSocialNetworkIds( List<String> snIds, Action<Dictionary<String, SocialNetworkFacebook.SocialUserData>> cb ) {
		StartCoroutine( GetDataForUsersSocialNetworkIdsCor( snIds, cb ) );
	}

	/// <summary>
	/// Sends the id list as JSON and expects a map from id to user data. It retries every 30–60 s
	/// until a reply parses; with no callback the reply is only logged.
	/// </summary>
	private IEnumerator GetDataForUsersSocialNetworkIdsCor( List<String> snIds, Action<Dictionary<String, SocialNetworkFacebook.SocialUserData>> cb ) {
		PostData pd = new PostData();
		string json = JsonWriter.Serialize( snIds );
		pd.json = json;
		WWW post = new WWW( SAVE_BASE_URL + "/getDataForUsers", pd.HashMessageAndGetForm() );
		yield return post;
		bool success = false;
		string error = String.Empty;
		if ( string.IsNullOrEmpty( post.error ) ) {
			Dictionary<String, SocialNetworkFacebook.SocialUserData> result = HelperMethods.ParseJson<Dictionary<String, SocialNetworkFacebook.SocialUserData>>( post.text );
			if ( result == null ) {
				error = "json failed parsing: " + post.text;
			} else {
				success = true;
				if ( cb != null ) {
					cb( result );
				} else {
					Debug.Log( "GetDataForUsersSocialNetworkIdsCor: response! " + post.text );
				}
			}
		} else {
			error = "error in request: " + post.error;
		}
		if ( !success ) {
			Debug.Log( "GetDataForUsersSocialNetworkIdsCor failed. (" + error + "). retrying soon." );
			yield return new WaitForSeconds( UnityEngine.Random.Range( 30f, 60f ) );
			StartCoroutine( GetDataForUsersSocialNetworkIdsCor( snIds, cb ) );
		}
	}

	public void GetRequestId( PurchaseRequest pr, System.Action<string> onSuccess, System.Action<string> onFail ) {
		StartCoroutine( GetRequestIdCor( pr, onSuccess, onFail ) );
	}

	/// <summary>
	/// Single attempt with no retry. An "error" entry wins over "requestId", and a reply with
	/// neither is reported as failure through onFail.
	/// </summary>
	private IEnumerator GetRequestIdCor( PurchaseRequest pr, System.Action<string> onSuccess, System.Action<string> onFail ) {
		PostData pd = new PostData();
		pd.snId = SocialNetworkFacebook.UserId;
		pd.json = JsonWriter.Serialize( pr );
		WWW post = new WWW( FACEBOOK_URL + "/getRequestId", pd.HashMessageAndGetForm() );
		yield return post;

		string error = null;

		if ( string.IsNullOrEmpty( post.error ) ) {
			var resDic = JsonReader.Deserialize<Dictionary<string, string>>( post.text );
			if ( resDic.ContainsKey( "error" ) ) {
				error = resDic[ "error" ];
			} else if ( resDic.ContainsKey("requestId") ) {
				if ( onSuccess != null ) {
					onSuccess(  resDic[ "requestId" ] );
				}
			} else {
				error = "Response doesn't contain requestId";
			}
		} else {
			error = post.error;
		}

		if ( !string.IsNullOrEmpty( error ) ) {
			Debug.LogError( "GetRequestIdCor onFailed. (" + error + ")." );
			if ( onFail != null ) {
				onFail( error );
			}
		}
	}

	/// <summary>
	/// Validate the product purchased from Facebook
	/// </summary>
	public void ValidateFacebookPurchase( string signedRequest, bool isAlreadyConsumed, Action<Dictionary<string, string>> cb ) {
		if ( cb == null ) {
			Debug.LogError( "RemoteSaves.ValidateFacebookPurchase: callback can't be null!" );
			return;
		}
		StartCoroutine( ValidateFacebookPurchaseCor( signedRequest, isAlreadyConsumed, cb ) );
	}

	/// <summary>
	/// The signed request and the consumed flag ("True"/"False") travel as a JSON dictionary in the
	/// json field.
	/// </summary>
	private IEnumerator ValidateFacebookPurchaseCor( string signedRequest, bool isAlreadyConsumed, Action<Dictionary<string, string>> cb ) {
		PostData pd = new PostData();
		pd.snId = SocialNetworkFacebook.UserId;
		pd.json = JsonWriter.Serialize(new Dictionary<string, string>(){
			{"signedRequest", signedRequest},
			{"isAlreadyConsumed", isAlreadyConsumed.ToString()}
		});
		WWW post = new WWW( FACEBOOK_URL + "/validatePurchase", pd.HashMessageAndGetForm() );
		yield return post;
		// cb is called exactly once: with the server's dictionary, or on a transport error with a
		// dictionary whose only entry is "error".
		if ( string.IsNullOrEmpty( post.error ) ) {
			cb( JsonReader.Deserialize<Dictionary<string, string>>( post.text ) );
		} else {
			cb(new Dictionary<string, string>(){
				{"error", post.error }
			});
		}
	}
	/// <summary>
	/// Check what is there in the account's pending purchases for Facebook.
	/// </summary>
	public void CheckPendingPurchases( Action<Dictionary<string, string>> cb ) {
		if ( cb == null ) {
			Debug.LogError( "RemoteSaves.ValidateFacebookPurchase: callback can't be null!" );
			return;
		}
		StartCoroutine( CheckPendingPurchasesCor( cb ) );
	}

	/// <summary>
	/// Like the purchase validation: one attempt, and a transport error arrives as an "error"
	/// entry.
	/// </summary>
	private IEnumerator CheckPendingPurchasesCor( Action<Dictionary<string, string>> cb ) {
		PostData pd = new PostData();
		pd.snId = SocialNetworkFacebook.UserId;
		WWW post = new WWW( FACEBOOK_URL + "/checkForPendingPurchases", pd.HashMessageAndGetForm() );
		yield return post;
		if ( string.IsNullOrEmpty( post.error ) ) {
			cb( JsonReader.Deserialize<Dictionary<string, string>>( post.text ) );
		} else {
			cb(new Dictionary<string, string>(){
				{"error", post.error }
			});
		}
	}
	/// <summary>
	/// returns the product URL to open in Facebook's native web view
	/// </summary>
	/// <param name="sku"> the product's sku</param>
	public string GetProductUrl( string sku ) {
		return String.Format( "{0}/canvasProduct?sku={1}", FACEBOOK_URL, sku );
	}

	/// <summary>
	/// Tells the server we want to send a "play on phone" notification
	/// </summary>
	public void SendPlayOnPhoneNotification() {
		if ( SocialNetworkFacebook.UserId == null ) {
			return;
		}
		StartCoroutine( SendPlayOnPhoneNotificationCor() );
	}

	/// <summary>
	/// The POST request for sending the notification
	/// </summary>
	private IEnumerator SendPlayOnPhoneNotificationCor() {
		// Fire-and-forget post; a failure is only logged.
		PostData pd = new PostData();
		pd.snId = SocialNetworkFacebook.UserId;
		WWW post = new WWW( FACEBOOK_URL + "/sendPlayOnPhoneNotification", pd.HashMessageAndGetForm() );
		yield return post;
		if ( post.error.IsNotEmpty() ) {
			Debug.LogError( "RemoteSaves.SendPlayOnPhoneNotification: POST error: " + post.error );
		}
	}

	/// <summary>
	/// Holds the running notification fetch chain; GetWinNotifications ignores calls while it is
	/// set.
	/// </summary>
	Coroutine _notifsCor;
	public void GetWinNotifications( Action<WinNotif[]> cb ) {
		if ( this._notifsCor == null ) {
			this._notifsCor = StartCoroutine( this.GetWinNotificationsCor( cb ) );
		}
	}

	/// <summary>
	/// Waits for Brain and a guid, then sends the newest seen timestamp in snId and the current
	/// tier in snType.
	/// </summary>
	private IEnumerator GetWinNotificationsCor( Action<WinNotif[]> cb ) {
		while ( !Brain.FullyLoaded || string.IsNullOrEmpty( DataPersister.instance._data.guid ) ) {
			yield return new WaitForSeconds( 1f );
		}
		PostData pd = new PostData();
		pd.snId = DataPersister.instance._log.newestWinNotifTimestamp.ToString();
		pd.snType = DataPersister.instance._log.winNotifTier;
		WWWForm form = pd.HashMessageAndGetForm();
		WWW post = new WWW( RemoteSaves.WIN_NOTIF_URL, form );
		yield return post;
		bool success = false;
		string errorMsg = String.Empty;
		if ( post.error == null ) {
			if ( !String.IsNullOrEmpty( post.text ) ) {
				if ( post.text == "0" ) {
					errorMsg = "GetWinNotificationsCor: got 0 response code.";
				} else {
					GuidResponse guidResponse = HelperMethods.ParseJson<GuidResponse>( post.text );
					if ( guidResponse != null ) {
						// A conflict locks the API and ends the fetch without a retry.
						if ( guidResponse.guid == DEVICEID_GUID_MISMATCH_ERROR ) {
							this.ShowDeviceGuidConflictScreen();
							yield break;
						} else if ( guidResponse.ValidateMessage( 0 ) ) {
							if ( guidResponse.deviceId == HelperMethods.DeviceId ) {
								// The notifications themselves arrive as JSON inside pdJson and
								// are parsed separately.
								WinNotif[] notifs = HelperMethods.ParseJson<WinNotif[]>( guidResponse.pdJson );
								if (notifs == null) {
									errorMsg = "GetWinNotificationsCor: could not parse pdJson: " + guidResponse.pdJson;
								} else {
									success = true;
									var log = DataPersister.instance._log;
									// Each successful fetch raises the tier. The tier resets to 0
									// once the UTC date is at least 6 days past the last reset's
									// date, counted in whole days.
									log.winNotifTier++;
									if ( log.lastTierReset.Date.AddDays( 6 ) <= DateTime.UtcNow.Date ) {
										log.lastTierReset = DateTime.UtcNow;
										log.winNotifTier = 0;
									}
									if ( cb != null ) {
										cb( notifs );
									}
								}
							} else {
								errorMsg = "GetWinNotificationsCor: device ids did not match: " + guidResponse.deviceId + " vs " + HelperMethods.DeviceId;
							}
						} else {
							errorMsg = "GetWinNotificationsCor: hash did not match: " + guidResponse.guid;
						}
					} else {
						errorMsg = "GetWinNotificationsCor: could not parse response: " + post.text;
					}
				}
			}
		} else {
			errorMsg = post.error + ", " + RemoteSaves.WIN_NOTIF_URL + ", " + pd.ToString();
		}
		// Failures keep the handle pointing at the retry started after 10–30 s; only success
		// clears it so a new fetch can start.
		if ( !success ) {
			Debug.Log( "GetWinNotifications: failed: error(" + errorMsg + ")" );
			yield return new WaitForSeconds( UnityEngine.Random.Range( 10f, 30f ) );
			this._notifsCor = StartCoroutine( GetWinNotificationsCor( cb ) );
		} else {
			this._notifsCor = null;
		}
	}

	/// <summary>
	/// Version hosts CheckConnection rotates through; END is not a host, it is the count used as
	/// the modulus.
	/// </summary>
	public enum S3ServerType {
		S3,
		S3web,
		Cloudfront,
		END
	}

	/// <summary>
	/// Unset is the "no override" value that SetServerType ignores and writes back for non-admins.
	/// </summary>
	public enum ServerType {
		Prod,
		Dev,
		Local,
		Unset,
		Stage
	}
}
