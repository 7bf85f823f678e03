/*
 * Supplies the app's version strings and numbers. The major version comes from compile-time
 * constants. The base version, build date and build number are read lazily from the build_info
 * text resource the first time any of those properties is read, and are cached after that.
 */
using UnityEngine;
using System;

public static class AppVersion {
	public static string companyName {
		get {
			return "MelroNor";
		}
	}

	public const int PD_CHANGE_VERIFICATION_VERSION = 42;
	
	public const int ARKANOID_VERSION = 41;
	public const int BOMBERMAN_VERSION = 51;
	public const int CENTIPEDE_VERSION = 52;
	public const int DONKEYKONG_VERSION = 53;
	public const int EXCITEBIKE_VERSION = 54;
	public const int TOURNAMENT_VERSION = 55;
	public const int GALAGA_VERSION = 56;
	public const int JAMAICA_VERSION = 57;
	public const int PROGRESSIVE_VERSION = 58;
	public const int ICE_CLIMBERS_VERSION = 59;
	public const int JOUST_VERSION = 60;
	public const int KIRBY_VERSION = 61;
	public const int LEMMINGS_VERSION = 62;
	public const int LEMMINGS_V2_VERSION = 63;
	public const int NINTENDOGS_VERSION = 64;
	public const int OUTRUN_VERSION = 65;

	/// <summary>
	/// CURRENT_VERSION is the value returned by majorVersion and _VersionNumber, and it forms the
	/// last field of fullVersion.
	/// </summary>
	public const int CURRENT_VERSION = 65;
	
	public static int majorVersion {
		get {
			return CURRENT_VERSION;
		}
	}
	private static string _baseVersion = null;
	public static string BaseVersion
	{
		get
		{
			if (!updatedFromFile)
				UpdateFromFile();
			return _baseVersion;
		}
	}
	private static int _buildDate;
	private static int _jenkinsBuildNumber;
	
	public static int buildDateInt {
		get
		{
			if (!updatedFromFile)
				UpdateFromFile();
			return _buildDate;
		}
		private set {
			_buildDate = value;
		}
	}
	
	public static int buildDate
	{
		get
		{
			if (!updatedFromFile)
				UpdateFromFile();
			return _buildDate;
		}
	}
	public static int jenkinsBuildNumber
	{
		get
		{
			if (!updatedFromFile)
				UpdateFromFile();
			return _jenkinsBuildNumber;
		}
	}
	public static int _VersionNumber
	{
		get
		{
			return CURRENT_VERSION;
		}
	}
	public static string fullVersion {
		get {
			if (!updatedFromFile) {
				UpdateFromFile();
			}
			// Joins four fields in a fixed order. Example: base version B, build number N and
			// build date D produce "B.N.D.65".
			return string.Format("{0}.{1}.{2}.{3}", BaseVersion, jenkinsBuildNumber, buildDate, CURRENT_VERSION);
		}
	}
	
	/// <summary>
	/// The current UTC time as a yyMMddHH number. At eight digits, its largest value still fits in
	/// an int.
	/// </summary>
	private static int currentDateString {
		get {
			return int.Parse( string.Format("{0:yyMMddHH}", DateTime.UtcNow ) );
		}
	}
	
	private static string buildInfoPath {
		get {
			return string.Empty;
		}
	}
	
	public static void SetBuildNumberFromBuildServer(string baseVersion, int buildVersion)
	{
	}
	
	private static void WriteBuildNumber(string baseVersion, int buildNumber)
	{
	}
	
	/// <summary>
	/// Expects the resource text as "date|baseVersion|buildNumber", split on '|'. If there are
	/// fewer than three fields, or a parse fails, every field not yet assigned keeps its earlier
	/// value (0 or null by default). The file is still marked as read either way, so it is never
	/// read again.
	/// </summary>
	private static void UpdateFromFile() {
		TextAsset asset = Resources.Load("AppVersion/build_info") as TextAsset;
		string buildInfo = asset.text;
		string[] data = buildInfo.Split('|');
		if(data.Length >= 3) {
			try {
				_buildDate = int.Parse(data[0]);
				_baseVersion = data[1];
				_jenkinsBuildNumber = int.Parse(data[2]);
			} catch(Exception e) {
				FC.Debug.LogError("Bad input: " + e.ToString());
			}
		} 
		
		updatedFromFile = true;
	}
	
	private static bool updatedFromFile = false;
	
	private static void WriteToInfoFile(int date, string baseVersion, int buildNumber)
	{
	}              
}
