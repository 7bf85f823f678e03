using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class StartTests
{
	// The start as the example does it: the first scene's roots, the server stand-in, frames; a product ("Lights")
	// starts with its own resources. The tests' boards come from one fixed seed unless a test asks for the server's own.
	internal static string StartGame(float seconds, string product = null, string device = "test-device-0001", int? seed = 1234567)
	{
		// A fresh directory per start keeps saves from leaking between tests.
		string dir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		// This undoes static state that earlier tests changed.
		GameStatics.Restore();
		EngineHost.Init(dir, device, 1280, 720, product == null ? null : Path.Combine(AppContext.BaseDirectory, product, "Resources"));
		// RemoteSaves talks to the local server through this pref.
		PlayerPrefs.SetString(RemoteSaves.LOCAL_SERVER_PREF, GameServer.Start(0));
		// Profile pictures are fetched from the local server as well.
		TournamentGameUiFCE.FACEBOOK_URL = GameServer.Url + "/{0}/picture?type=square";
		TournamentGameUiFCE.FACEBOOK_URL_LARGE = GameServer.Url + "/{0}/picture?type=large";
		// A null seed leaves boards to the server's own choice.
		GameServer.Seed = seed;
		EngineHost.LoadRoots(Path.Combine(AppContext.BaseDirectory, "first-scene.json"));
		EngineHost.Run(seconds);
		return dir;
	}

	internal static void Tap(string path, float seconds = 1f)
	{
		Assert.True(EngineHost.Tap(path), "no button at " + path);
		EngineHost.Run(seconds);
	}

	// frames, until the condition holds (a frame waits for the server's answers in flight)
	internal static void RunUntil(Func<bool> done, int frames = 3600)
	{
		// Stops as soon as the condition holds. It is checked once more after the last frame.
		for (int i = 0; i < frames && !done(); i++)
		{
			EngineHost.Step();
		}
		Assert.True(done(), "timed out");
	}

	[Fact]
	public void StartShowsTheLobbyWithANewSaveThatTheServerAnswered()
	{
		StartGame(10f);
		Assert.True(Brain._fullyLoaded);
		Assert.Equal(GameState.Lobby, UiManager.instance.GetCurrentGameState());
		Assert.Equal(GameSettings.instance.startCoins, (double)DataPersister.instance._data.numCoins);
		Assert.False(string.IsNullOrEmpty(DataPersister.instance._data.guid));
		Assert.NotNull(GameServer.GetSave(DataPersister.instance._data.guid));
	}
}
