/*
 * Wraps the Facebook Unity SDK in static state. FacebookInit starts the SDK, and OnInit then runs
 * any queued login, restores an existing session or logs in again for a saved user id, and fetches
 * the app link once. A login goes through OnLoginDone to OnLoginSuccess, which raises
 * _onFbConnected and requests the profile and granted permissions; the profile reply fills
 * UserTrackingData and calls the stored connect callback. Failures log out and go to the stored
 * error callback. The class also switches screen autorotation between landscape-only and
 * portrait-allowed.
 */
using System;
using System.Collections.Generic;
using Facebook.MiniJSON;
using Facebook.Unity;
using UnityEngine;

public static class SocialNetworkFacebook
{
    /// <summary>
    /// Raised from OnLoginSuccess before the profile and permission requests are sent.
    /// </summary>
    public static event Action _onFbConnected;

    /// <summary>
    /// Raised after each successful profile reply. The first raise also sends a friends-count
    /// tracking event.
    /// </summary>
    public static event Action _onFriendsListUpdated;

    public static event Action _onRequestsListUpdated;

    public class SocialUserData
    {
        public int x;
    }

    /// <summary>
    /// Read permissions that every login requests. By default, AreAllPermissionsGranted checks
    /// _privs against this list.
    /// </summary>
    public static string[] PERMISSIONS_READ =
    {
        "public_profile",
        "email",
        "user_friends"
    };

    /// <summary>
    /// Used by AreAllPermissionsGranted only when publishPermissions is true.
    /// </summary>
    public static string[] PERMISSIONS_PUBLISH =
    {
        "publish_actions"
    };

    /// <summary>
    /// Joined by _userInfoFields into the comma-separated fields parameter of the /me request, e.g.
    /// "id,age_range,gender,...".
    /// </summary>
    public static string[] USER_INFO_FIELDS =
    {
       "id", "age_range", "gender", "first_name", "locale", "picture{url}", "email"
    };

    public static string _permisionsRead
    {
        get { return String.Join(",", PERMISSIONS_READ); }
    }

    public static string _permisionsPublish
    {
        get { return String.Join(",", PERMISSIONS_PUBLISH); }
    }

    public static string _userInfoFields
    {
        get { return String.Join(",", USER_INFO_FIELDS); }
    }

    /// <summary>
    /// Set the first time OnInit runs after init, so the app link is fetched there only once;
    /// OnResumeFromPause refetches only after this is true.
    /// </summary>
    private static bool _setupDeepLink = false;

    /// <summary>
    /// FacebookLogin replaces these only when given non-null arguments, so a later login started
    /// without callbacks, such as the one from OnInit, still reports to the earlier ones.
    /// </summary>
    private static Action<string> _onConnected;
    private static Action<string> _onError;
    /// <summary>
    /// Time.time value before which OnLoginSuccess ignores calls; each accepted call moves it one
    /// second ahead.
    /// </summary>
    public static float _nextLoginAllowed = 0f;

    /// <summary>
    /// Permission names rebuilt by GetPermissionsCallback from each /me/permissions reply; empty
    /// until the first reply arrives.
    /// </summary>
    public static HashSet<string> _privs = new HashSet<string>();

    public static bool _loggedIn
    {
        get { return FB.IsLoggedIn; }
    }

    public static bool _init
    {
        get { return FB.IsInitialized; }
    }

    /// <summary>
    /// Set by FacebookLogin when it is called before init; OnInit runs it once and then clears it.
    /// </summary>
    private static Action _onInitCallback;

    /// <summary>
    /// Runs as the FB.Init callback, or directly from FacebookInit when the SDK is already
    /// initialized, so it can run more than once. It does nothing while the SDK is not initialized.
    /// </summary>
    private static void OnInit()
    {
        FC.Debug.Log(string.Format("Facebook OnInit: LoggedIn({0}) Init({1})", _loggedIn, _init));

        if (_init)
        {
            if (_onInitCallback != null)
            {
                // A login deferred by FacebookLogin starts before the session checks below.
                _onInitCallback();
                _onInitCallback = null;
            }
            ActivateApp();

            // An existing SDK session goes straight to OnLoginSuccess. Otherwise, a stored
            // Facebook user id triggers a new login that keeps the previously stored callbacks.
            if (_loggedIn && AccessToken != null)
            {
                OnLoginSuccess();
            }
            else if (Brain.instance._pd.fbUserId.IsNotEmpty())
            {
                FacebookLogin(null, null, false);
            }

            FC.Debug.Log("SocialNetworkFacebook.OnInit: _setupDeepLink = "+_setupDeepLink);
            if (!_setupDeepLink)
            {
                _setupDeepLink = true;
                FB.GetAppLink(GotDeepLink);
            }
        }
    }

    public static List<FacebookUser> _friends = new List<FacebookUser>();
    public static List<FacebookUser> _invitableFriends = new List<FacebookUser>();
    public static List<FacebookRequest> _requests = new List<FacebookRequest>();

    /// <summary>
    /// Drops empty links and the literal placeholders "null" and "&lt;platform dependent&gt;", then
    /// handles the link in a coroutine hosted on GameLoadingManager.
    /// </summary>
    private static void GotDeepLink(string text)
    {
        if (text.IsNotEmpty() && text != "null" && text != "<platform dependent>")
        {
            GameLoadingManager.instance.StartCoroutine(GotDeepLinkCor(text));
        }
    }

    /// <summary>
    /// After the game and the tuning data have loaded, a link that marks a feed story or a
    /// user-to-user request, in plain or URL-encoded form (%3D is '='), shows a notice that gifts
    /// are unsupported. Any other link does nothing.
    /// </summary>
    private static System.Collections.IEnumerator GotDeepLinkCor(string text)
    {
        yield return 1; // wait 5 frames
        yield return 1;
        yield return 1;
        yield return 1;
        yield return 1;

        while (!Brain.FullyLoaded) yield return 1; // wait til game load
        while (!TuningDataManager.instance._tuningDataDownloaded) yield return 1; // wait for tuning download complete

        if (text.Contains("action=feed") || text.Contains("action%3Dfeed") ||
            text.Contains("app_request_type=user_to_user") || text.Contains("app_request_type%3Duser_to_user"))
        {
            UiManager.instance.ShowGenericDialog("New Daily Bonus!",
                          "Sorry, Facebook gifts are no longer supported. Instead, log in each day to increase your daily bonus!",
                          null, "OK", null);
        }
    }

    /// <summary>
    /// Makes the friends-count tracking event in GetMyInfoCallback fire only once per run.
    /// </summary>
    private static Boolean _isFirstUpdate = true;

    private static String _lastDeepLink;
    /// <summary>
    /// SDK callback for FB.GetAppLink. A result whose raw text equals the last one seen is ignored,
    /// so a refetch on resume does not replay the same link.
    /// </summary>
    private static void GotDeepLink(IAppLinkResult result)
    {
        if (result == null || result.RawResult.IsEmpty())
        {
            return;
        }
        if (result.RawResult == _lastDeepLink)
        {
            return;
        }
        // Stored before the error check, so a repeated failing result is also skipped silently.
        _lastDeepLink = result.RawResult;

        FC.Debug.Log("SocialNetworkFacebook.GotDeepLink: result.RawResult = " + (result.RawResult ?? "null") + " and result.Error = " + (result.Error ?? "null"));
        if (!String.IsNullOrEmpty(result.Error))
        {
            FC.Debug.LogWarning("Facebook.GotDeepLink: error: " + result.Error);
            return;
        }

        GotDeepLink(result.RawResult);
    }

    private static void OnHideUnity(bool isGameShown)
    {
        FC.Debug.Log("Facebook: Is game showing? " + isGameShown);
    }

    public static ScreenOrientation _orientation = ScreenOrientation.AutoRotation;
    public static Boolean _inPortraitMode = false;

    private static void HandleEtceteraManagerMailComposerFinishedEvent(string msg)
    {
        SetPortraitDisabled();
        OptionsScreen._sendingFeedback = false;
    }

    /// <summary>
    /// Sets the cloud sync state to 1, which OnLoginSuccess promotes to 2. Before init, the login
    /// is queued for OnInit through the parameterless overload, which passes false for
    /// requirePublish, and no tracking event is sent.
    /// </summary>
    public static void FacebookLogin(Action<string> onConnected = null, Action<string> onError = null, bool requirePublish = false)
    {
        UiManager._facebookConnectedCloudSync = 1;

        if (onConnected != null) _onConnected = onConnected;
        if (onError != null) _onError = onError;

        if (!_init)
        {
            FC.Debug.Log("Facebook: tried to login but we're not init'd yet.");
            _onInitCallback = FacebookLoginInternal;
            return;
        }
        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.debug) { sub1 = TrackingEventSub1.fb_connect, sub2 = TrackingEventSub2.login, cnt = 1 }, true);
        FacebookLoginInternal(requirePublish);
    }

    private static void FacebookLoginInternal()
    {
        FacebookLoginInternal(false);
    }

    /// <summary>
    /// Every login asks only for the read permissions; the outcome arrives in OnLoginDone.
    /// </summary>
    private static void FacebookLoginInternal(bool requirePublish)
    {
        FC.Debug.Log("Facebook: logging in");
        FB.LogInWithReadPermissions(PERMISSIONS_READ, OnLoginDone);
    }

    /// <summary>
    /// Resets orientation to landscape first. Outside play mode nothing else happens; an exception
    /// from FB.Init is logged and not rethrown.
    /// </summary>
    public static void FacebookInit()
    {
        SetPortraitDisabled();

        if (HelperMethods.IsApplicationPlaying())
        {
            if (_init)
            {
                FC.Debug.Log("FacebookInit: already init");
                OnInit();
            }
            else
            {
                FC.Debug.Log("FacebookInit: starting init");
                try
                {
                    FB.Init(OnInit, OnHideUnity);
                }
                catch (Exception e)
                {
                    FC.Debug.LogException(e);
                }
            }
        }
    }

    /// <summary>
    /// Does nothing when logged out, and cb is then never called.
    /// </summary>
    private static void GetPermissions(Action cb = null)
    {
        FC.Debug.Log("Facebook: GetPermissions");
        if (_loggedIn)
        {
            FB.API("/me/permissions",
                HttpMethod.GET,
                response => GetPermissionsCallback(response, cb));
        }
    }

    /// <summary>
    /// An error reply returns early, leaving _privs as it was and skipping cb.
    /// </summary>
    private static void GetPermissionsCallback(IGraphResult response, System.Action cb)
    {
        FC.Debug.Log("Facebook: GetPermissions: " + response.RawResult);
        if (!String.IsNullOrEmpty(response.Error))
        {
            FC.Debug.LogError("Facebook: GetPermissions. Error: " + response.Error);
            return;
        }

        try
        {
            // A reply that does not parse to a dictionary throws on the next line and goes to the
            // fallback below.
            var dict = Json.Deserialize(response.RawResult) as Dictionary<string, object>;
            if (dict.ContainsKey("data"))
            {
                var data = dict["data"] as List<object>;
                _privs.Clear();
                data.Map(obj =>
                {
                    var permissionDict = obj as Dictionary<string, object>;
                    // A granted entry in the permission/status form adds its permission name; any
                    // other entry adds every one of its own keys.
                    if (permissionDict.ContainsKey("status") && permissionDict.ContainsKey("permission") &&
                        permissionDict["status"].ToString().Equals("granted"))
                    {
                        _privs.Add(permissionDict["permission"].ToString());
                    }
                    else
                    {
                        foreach (var onePermission in permissionDict)
                        {
                            _privs.Add(onePermission.Key);
                        }
                    }
                });
                FC.Debug.Log("Facebook: GetPermissions: got all privs success! count=" + _privs.Count);
            }
        }
        catch (Exception e)
        {
            FC.Debug.LogWarning("Facebook: GetPermissions: failed parsing. falling back to naive mode");
            FC.Debug.LogWarning(e.ToString());

            // The fallback is a plain text search. _privs is replaced only when "publish_actions"
            // appears quoted in the raw reply; otherwise it keeps whatever was added before the
            // exception.
            if (response.RawResult.Contains("\"publish_actions\""))
            {
                FC.Debug.Log("Facebook: GetPermissions: got priv!");
                _privs.Clear();
                _privs.Add("publish_actions");
            }
        }
        // Reached after both successful parsing and the fallback.
        if (cb != null)
        {
            cb();
        }
    }

    /// <summary>
    /// Copies _privs and asks ContainsAll whether it covers the read list, or the publish list when
    /// publishPermissions is true. The answer reflects only the last permissions reply.
    /// </summary>
    public static bool AreAllPermissionsGranted(bool publishPermissions = false)
    {
        var listOfPermissions = new List<string>(_privs);
        if (publishPermissions)
        {
            return listOfPermissions.ContainsAll(new List<string>(PERMISSIONS_PUBLISH));
        }
        return listOfPermissions.ContainsAll(new List<string>(PERMISSIONS_READ));
    }

    /// <summary>
    /// With an empty or missing token, Disconnect clears the saved id and delays the next connect
    /// by 48 hours. Otherwise it requests the USER_INFO_FIELDS profile and reports app activation.
    /// </summary>
    private static void GetMyInfo()
    {
        if (string.IsNullOrEmpty(AccessToken))
        {
            FC.Debug.LogError("Facebook: GetMyInfo: disconnecting because access token is null");
            Disconnect();
        }
        else
        {
            FC.Debug.Log("Facebook: GetMyInfo: start");
            FB.API("/me", HttpMethod.GET, GetMyInfoCallback, new Dictionary<string, string>()
            {
                {"fields", _userInfoFields}
            });
            ActivateApp();
        }
    }

    public static void ActivateApp()
    {
        if (_init)
        {
            FB.ActivateApp();
        }
    }

    /// <summary>
    /// Handles the /me reply. Errors go to the stored error callback; a null or empty reply, or one
    /// that is not a JSON object, ends with only a log and no callback.
    /// </summary>
    private static void GetMyInfoCallback(IResult response)
    {
        if (response == null)
        {
            FC.Debug.LogWarning("Facebook get info failed. response is null.");
        }
        else
        {
            if (!string.IsNullOrEmpty(response.Error))
            {
                FC.Debug.LogErrorFormat("Facebook get info failed with error: {0}\nRawResult: {1}", response.Error, response.RawResult);
                if (_onError != null)
                {
                    _onError(response.Error);
                }
                return;
            }
            if (String.IsNullOrEmpty(response.RawResult))
            {
                FC.Debug.LogWarning("Facebook get info failed. response.text is empty.");
                return;
            }

            FC.Debug.Log("Facebook: api response: " + HelperMethods.MaxLength(response.RawResult, 200));

            var dict = Json.Deserialize(response.RawResult) as Dictionary<string, object>;
            if (dict == null)
            {
              return;
            }

            if (dict.ContainsKey("id"))
            {
                DataPersister.instance._FacebookUserId = dict["id"].ToString();
                FC.Debug.Log("Facebook: got Facebook user id: " + DataPersister.instance._FacebookUserId);
            }

            UserTrackingData data = UserTrackingData._instance;
            if (dict.ContainsKey("email"))
            {
                data.email = (string)dict["email"];
            }

            if (dict.ContainsKey("birthday"))
            {
                // The birthday is split as month/day/year, so "12/31/1990" gives parts 12, 31 and
                // 1990 and becomes DateTime(1990, 12, 31). Any other part count is ignored.
                string[] bdayParts = ((string)dict["birthday"]).Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                if (bdayParts.Length == 3)
                {
                    data.birthday = new DateTime(int.Parse(bdayParts[2]), int.Parse(bdayParts[0]), int.Parse(bdayParts[1]));
                }
            }

            if (dict.ContainsKey("gender"))
            {
                var g = dict["gender"] as string;
                data.gender = g;
            }

            if (dict.ContainsKey("picture"))
            {
                Dictionary<string, object> picture = dict["picture"] as Dictionary<string, object>;
                data.avatarUrl = GetPictureURL(picture);
            }

            if (dict.ContainsKey("first_name"))
            {
                data.first_name = (string)dict["first_name"];
                DataPersister.instance._log.firstName = data.first_name;
            }

            if (dict.ContainsKey("locale"))
            {
                data.locale = (string)dict["locale"];
            }

            if (dict.ContainsKey("location"))
            {
                Dictionary<string, object> location = (Dictionary<string, object>)dict["location"];
                if (location.ContainsKey("name"))
                {
                    data.location = (string)location["name"];
                }
            }
            // Uploaded after every parsed reply, even if none of the fields above were present.
            RemoteSaves.instance.UploadUserTrackingData();

            // The connect callback fires only when first_name is in the reply, and it receives
            // that name.
            if (_onConnected != null && dict.ContainsKey("first_name"))
            {
                string firstName = dict["first_name"].ToString();
                _onConnected(firstName);
            }
            if (_onFriendsListUpdated != null)
            {
                _onFriendsListUpdated();
                // The flag is cleared only inside this branch, so the tracking event waits for the
                // first call that has a subscriber. It records the current _friends.Count.
                if (_isFirstUpdate)
                {
                    _isFirstUpdate = false;
                    TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.channel) { sub2 = TrackingEventSub2.friends, val = _friends.Count, cnt = 1 }, true);
                }
            }
        }
    }

    /// <summary>
    /// Expects a dictionary with a data entry that holds a url. Returns null when dic or its data
    /// entry is null.
    /// </summary>
    private static string GetPictureURL(Dictionary<string, object> dic)
    {
        if (dic != null)
        {
            Dictionary<string, object> data = dic.SafeGet<Dictionary<string, object>>("data");
            if (data != null)
            {
                return data.SafeGet<string>("url");
            }
        }
        return null;
    }

    /// <summary>
    /// Success depends only on FB.IsLoggedIn. A logged-in result counts even if it carries error
    /// text; a failed one reports the SDK error or the fixed text "fb.loggedIn = false".
    /// </summary>
    private static void OnLoginDone(ILoginResult result)
    {
        FC.Debug.Log(string.Format("Facebook: OnLoginDone. Text({0}) Error({1}) LoggedIn({2}) Init({3})", result.RawResult, result.Error, _loggedIn, _init));

        bool success = true;
        string error = null;
        if (!_loggedIn)
        {
            success = false;
            if (!String.IsNullOrEmpty(result.Error))
            {
                error = result.Error;
            }
            else
            {
                error = "fb.loggedIn = false";
            }
        }
        else
        {
            success = true;
            error = result.Error;
        }

        if (success)
        {
            FC.Debug.Log("----> SNFB: isLoggedIn = true");
            OnLoginSuccess();
        }
        else
        {
            OnLoginFailed(error);
        }
    }

    /// <summary>
    /// Reached from OnLoginDone and from OnInit with an existing session. With the one-second
    /// throttle, calls at Time.time 10.0 and 10.4 run only the first: it sets the limit to 11.0, so
    /// the second bails out.
    /// </summary>
    private static void OnLoginSuccess()
    {
        FC.Debug.Log("----> SNFB: Entering OnLoginSuccess method!");

        if (Time.time < _nextLoginAllowed)
        {
            FC.Debug.Log("----> SNFB: OnLoginSuccess - bailing out because " + Time.time + " < " + _nextLoginAllowed);
            return;
        }
        _nextLoginAllowed = Time.time + 1f;

        SetPortraitDisabled();
        // Only FacebookLogin sets state 1, so a session restored without that call leaves the
        // value unchanged.
        if (UiManager._facebookConnectedCloudSync == 1)
        {
            UiManager._facebookConnectedCloudSync = 2;
        }

        if (_onFbConnected != null)
        {
            _onFbConnected();
        }

        GetMyInfo();

        GetPermissions();

        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.debug) { sub1 = TrackingEventSub1.fb_connect, sub2 = TrackingEventSub2.connected, cnt = 1 }, true);
    }

    /// <summary>
    /// Restores landscape, ends the SDK session, records the error text in a tracking event, and
    /// passes it to the stored error callback.
    /// </summary>
    private static void OnLoginFailed(string error)
    {
        SetPortraitDisabled();
        FC.Debug.LogWarning("Facebook: OnLoginFailed: " + error);
        FB.LogOut();
        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.debug) { sub1 = TrackingEventSub1.fb_connect, sub2 = TrackingEventSub2.error, cnt = 1, txt_val = error }, true);
        if (_onError != null)
        {
            _onError(error);
        }
    }

    /// <summary>
    /// Arranges for SetPortraitDisabled to run when the current full-screen window closes,
    /// remembers which landscape side is in use, and allows portrait autorotation.
    /// </summary>
    public static void SetPortraitEnabled()
    {
        if (UiManager.instance != null && UiManager.instance._currentFullScreenWindow != null)
        {
            UiManager.instance._currentFullScreenWindow.AddOnCloseCallback(SetPortraitDisabled);
        }

        if (Screen.orientation == ScreenOrientation.LandscapeLeft ||
            Screen.orientation == ScreenOrientation.LandscapeRight ||
            Screen.orientation == ScreenOrientation.Landscape)
        {
            _orientation = Screen.orientation;
            FC.Debug.Log("SetPortraitEnabled: saving orientiation: " + _orientation);
        }
        Screen.autorotateToPortrait = true;
        Screen.autorotateToPortraitUpsideDown = true;
        _inPortraitMode = true;
    }

    /// <summary>
    /// If portrait mode was on, forces the saved landscape side, or plain Landscape when none was
    /// saved (the default AutoRotation), and then sets AutoRotation so rotation resumes from
    /// landscape. The autorotate flags return to landscape-only on every call.
    /// </summary>
    public static void SetPortraitDisabled()
    {
        if (_inPortraitMode)
        {
            _inPortraitMode = false;
            if (_orientation == ScreenOrientation.LandscapeLeft ||
                _orientation == ScreenOrientation.LandscapeRight)
            {
                FC.Debug.Log("SetPortraitDisabled: returning to previous orientiation: " + _orientation);
                Screen.orientation = _orientation;
            }
            else
            {
                FC.Debug.Log("SetPortraitDisabled: returning to default orientiation: " + ScreenOrientation.Landscape);
                Screen.orientation = ScreenOrientation.Landscape;
            }
            Screen.orientation = ScreenOrientation.AutoRotation;
        }
        Screen.autorotateToPortrait = false;
        Screen.autorotateToPortraitUpsideDown = false;
        Screen.autorotateToLandscapeLeft = true;
        Screen.autorotateToLandscapeRight = true;
    }

    /// <summary>
    /// Both this and AccessToken are null when the SDK holds no current access token.
    /// </summary>
    public static string UserId
    {
        get { return (Facebook.Unity.AccessToken.CurrentAccessToken == null) ? null : Facebook.Unity.AccessToken.CurrentAccessToken.UserId; }
    }

    public static string AccessToken
    {
        get { return (Facebook.Unity.AccessToken.CurrentAccessToken == null) ? null : Facebook.Unity.AccessToken.CurrentAccessToken.TokenString; }
    }

    /// <summary>
    /// Clears the saved Facebook id, resets the try count and sets the next allowed connect to 48
    /// hours from now in UTC, then logs out of the SDK.
    /// </summary>
    public static void Disconnect()
    {
        DataPersister.instance._FacebookUserId = null;
        DataPersister.instance._log.fbTries = 0;
        DataPersister.instance._log.fbConxNextTime = System.DateTime.UtcNow.AddHours(48);
        FB.LogOut();
    }

    public static void LogPurchase(TrackingEvent e)
    {
    }

    /// <summary>
    /// Runs only when logged in; otherwise neither callback fires. onFail fires only on an error
    /// reply. A reply without a picture key is only logged, and onSuccess can receive null when the
    /// picture has no data entry.
    /// </summary>
    public static void GetAvatarURL(string fbid, System.Action<string> onSuccess, System.Action onFail = null)
    {
        if (_loggedIn)
        {
            FB.API(string.Format("/{0}?fields=picture", fbid), HttpMethod.GET, response =>
            {
                if (string.IsNullOrEmpty(response.Error))
                {
                    var jsonDict = Json.Deserialize(response.RawResult) as Dictionary<string, object>;
                    if (jsonDict.ContainsKey("picture"))
                    {
                        Dictionary<string, object> picture = jsonDict["picture"] as Dictionary<string, object>;
                        string pictureURL = GetPictureURL(picture);
                        if (onSuccess != null)
                        {
                            onSuccess(pictureURL);
                        }
                    }
                    else
                    {
                        FC.Debug.LogError("Facebook.GetAvatarURL: response.text doesn't contain picture key");
                    }
                }
                else
                {
                    if (onFail != null)
                    {
                        onFail();
                    }
                }
            });
        }
    }

    /// <summary>
    /// Refetches the app link only once OnInit has set up deep links; GotDeepLink ignores a link
    /// identical to the last one.
    /// </summary>
    internal static void OnResumeFromPause()
    {
        ActivateApp();
        if (_setupDeepLink)
        {
            FB.GetAppLink(GotDeepLink);
        }
    }
}
