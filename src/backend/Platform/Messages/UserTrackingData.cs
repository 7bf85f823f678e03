using System.Collections.Generic;
using TorsavoLib;
using UnityEngine;

[System.Serializable]
public class UserTrackingData
{
    /// <summary>
    /// Keeps the shared instance out of serialized output.
    /// </summary>
    [JsonFx.Json.JsonIgnore]
    public static UserTrackingData _instance = new UserTrackingData();

    public string gameId;        // Game id associated with the data. jbc

    public string snid;

    public string guid;         // User guid, if known.

    public string gender;       // Gender.

    //optional
    public string first_name;   // First name. In the US, common given name of the user. In China, family name.

    public string locale;       // Locale formatted as language_country. The language is defined by ISO 639-1 and country code defined by ISO 3166-1 alpha-2.

    public string location;     // Profile's location

    public List<string> pushTokens { get; set; }
    
    public System.DateTime birthday;  // Birthday.

    public string email;        // Email

    public string avatarUrl;    // User's avatar URL

    public System.DateTime created;  // When we first encountered the user. For analytics purposes.

    public string device;        // Model of device user is using, if known. "iPhone", "Kindle", etc.

    public string os;           // Type of OS (iOS, Windows, or Android) that the device is using.

    public string osVersion;    // Version string of the operating system.

    public string screenRes;    // Screen resolution. Format:  <Horizontal Pixels>x<Vertical Pixels>

    /// <summary>
    /// Overwrites fields from the persister and requires DataPersister.instance and its _data to
    /// exist.
    /// </summary>
    public void UpdateData()
    {
        gameId = "jbc";
        guid = DataPersister.instance._data.guid;
        snid = DataPersister.instance._FacebookUserId;
        first_name = DataPersister.instance._FirstName;
        device = UnityEngine.SystemInfo.deviceModel;
        osVersion = UnityEngine.SystemInfo.operatingSystem;
        os = HelperMethods.OperatingSystem;
        // Format is width x height, for example "1920x1080".
        screenRes = Screen.width + "x" + Screen.height;
        created = DataPersister.instance._data.startedDate;

        // With no token, pushTokens keeps whatever it held before.
        if (DeviceNotifs._pushToken.IsNotEmpty())
        {
            pushTokens = new List<string> { DeviceNotifs._pushToken };
        }
    }
}
