using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using static StartTests;

// Saves and the server through DataPersister, RemoteSaves and the message classes, on the game
// started as the example starts it, with the server stand-in.
[Collection("Engine")]
public class PersistenceTests
{
	// The start, until the server stand-in has answered the first save (a guid, tuning data).
	static void StartAndWaitForFirstSave()
	{
		StartTests.StartGame(1f);
		// The first save's answer brings the guid and the tuning data the tests below read.
		RunUntil(() => Brain.FullyLoaded && TuningDataManager.instance._tuningDataDownloaded && !string.IsNullOrEmpty(DataPersister.instance._data.guid));
	}

	// Frames, until the condition holds (a frame waits for the server's answers in flight).

	static string SaveFile(int id)
	{
		// Every save goes to its own file named by the log's file id, so earlier saves stay on
		// disk.
		return Path.Combine(Application.persistentDataPath, "Save_" + id + ".exe");
	}

	// A local save with these coins; returns its file.
	static string SaveWithCoins(double coins)
	{
		DataPersister.instance._data.numCoins = coins;
		DataPersister.instance.SaveData(false);
		return SaveFile(DataPersister.instance._log.fileId);
	}

	// The game's load from disk, as at the start.
	static PersistedData Load()
	{
		// A new persister reads the save files the way the game does at start.
		DataPersister persister = new DataPersister();
		persister.Start();
		return persister._data;
	}

	[Fact]
	public void SaveAndLoadRoundTrip()
	{
		StartAndWaitForFirstSave();
		string guid = DataPersister.instance._data.guid;
		SaveWithCoins(123456);

		PersistedData loaded = Load();
		Assert.Equal(123456d, (double)loaded.numCoins);
		Assert.Equal(guid, loaded.guid);

		// a downloaded save that does not load falls back to the save in play, its progress kept
		DataPersister.instance.ReplaceDataWithDownloadedSave("000000000000{not a save", guid, 0);
		Assert.Equal(123456d, (double)DataPersister.instance._data.numCoins);
		Assert.Equal(guid, DataPersister.instance._data.guid);
	}

	[Fact]
	public void CorruptSaveFileFallsBackToTheBestOtherOne()
	{
		StartAndWaitForFirstSave();
		SaveWithCoins(111);
		string latest = SaveWithCoins(222);
		// The newest file is broken, so loading falls back to the earlier save with 111 coins.
		File.WriteAllText(latest, "!!not a save!!");

		Assert.Equal(111d, (double)Load().numCoins);
	}

	[Fact]
	public void SaveWhoseChecksumDoesNotMatchIsRefused()
	{
		StartAndWaitForFirstSave();
		SaveWithCoins(111);
		string latest = SaveWithCoins(222);
		// The coins are changed without a new hash, so the file fails its checksum.
		string tampered = Regex.Replace(File.ReadAllText(latest), "\"numCoins\":[0-9.]+", "\"numCoins\":999999");
		File.WriteAllText(latest, tampered);

		// A save file is its 12-character hash followed by the JSON.
		Assert.False(ValidatingMessage.ValidateMessage(tampered.Substring(12), tampered.Substring(0, 12)));
		Assert.Equal(111d, (double)Load().numCoins);
	}

	[Fact]
	public void OldSaveIsMigrated()
	{
		StartAndWaitForFirstSave();
		string file = SaveWithCoins(5000);
		PersistedData old = DataPersister.instance._data;
		old.clientGameVersion = 40;
		old.unlockedMachines = new HashSet<string> { "0", "wildfruits" };
		old.lastDayPlayed = new DateTime(2020, 5, 10);
		// The data's own hash is cleared; the file's hash is then computed over the JSON and put
		// in front, so the old save passes the checksum.
		old.hash = null;
		string json = JsonFx.Json.JsonWriter.Serialize(old);
		File.WriteAllText(file, HelperMethods.GetValidatingMessageHash(json) + json);

		PersistedData migrated = Load();
		Assert.Contains(SlotMachineThemeTypeLegacy.Alladin.ToString(), migrated.unlockedMachines);
		Assert.DoesNotContain("0", migrated.unlockedMachines);
		Assert.Equal(new DateTime(2020, 5, 9), migrated.lastDayPlayed);
		Assert.Equal(65, migrated.clientGameVersion);
	}

	[Fact]
	public void MessageHashValidatesWithItsRidOnly()
	{
		// The hash covers both rid and json; a different rid or changed json must fail.
		PostData pd = new PostData(true);
		pd.guid = "player-guid";
		pd.json = "{\"a\":1}";
		pd.HashMessageAndGetForm();

		Assert.True(pd.ValidateMessage(pd.rid));
		Assert.False(pd.ValidateMessage(pd.rid + 1));
		pd.json = "{\"a\":2}";
		Assert.False(pd.ValidateMessage(pd.rid));
	}

	[Fact]
	public void SaveResponseIsDecryptedAndApplied()
	{
		StartAndWaitForFirstSave();
		PersistedData data = DataPersister.instance._data;

		Assert.NotNull(GameServer.GetSave(data.guid));
		Assert.True(data.versionNumber >= 1);
		Assert.Equal(GameServer.Seed, TuningDataManager._data.rng);
		Assert.Equal(HelperMethods.DeviceId, TuningDataManager._data.deviceId);
		Assert.True(ServerTimeManager.instance._hasServerTime);
		// Text that is not an encrypted save response decrypts to null rather than throwing.
		Assert.Null(EncryptedMessage.DecryptMessageV2<SaveResponse>(SimpleEncryption.Encrypt("not a save response")));
	}
}
