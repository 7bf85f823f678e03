/*
 * Commit writes versions, device id, platform, game id and the UTC offset straight into the
 * persisted record and adds one session. It does not use the instance fields.
 */
using UnityEngine;
using System;

public class PersistedDataChangeInfoSetAppVersion : PersistedDataChangeInfoBase
{
	public PersistedDataChangeInfoSetAppVersion()
	{
		_isAsync = false;
	}

	public int gameVersion;
	public int clientGameVersion;
	public string deviceId;
	public int numSessions;
	public int platform;

	public static void Commit(PersistedData pd)
	{
		pd.gameVersion = AppVersion.buildDateInt;
		pd.clientGameVersion = 65;
		pd.deviceId = HelperMethods.DeviceId;
		pd.platform = DataPersister.GetPlatform();
		pd.gameId = "jbc";
		// Rounds the gap between local time and UTC to the nearest hour: a +5.5h gap gives
		// floor(6.0) = 6.
		pd.utcTimeOffset = (int)Math.Floor(DateTime.Now.Subtract(DateTime.UtcNow).TotalHours + 0.5);
		pd.numSessions += 1;
	}
}
