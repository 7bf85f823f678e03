using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using Xunit;

// The game framework's rules that the jobs rest on (issue 4).
public class FrameworkTests
{
	[Theory]
	[InlineData(0, "0")]
	[InlineData(999, "999")]
	[InlineData(1500, "1.5K")]
	[InlineData(999999, "999.9K")]
	[InlineData(2000000, "2M")]
	[InlineData(1234567, "1.2M")]
	[InlineData(2300000000.0, "2.3B")]
	[InlineData(-1500, "-1.5K")]
	public void ShortNumberNotationKeepsOneDecimalCutNotRounded(double value, string expected)
	{
		Assert.Equal(expected, HelperMethods.ConvertToShortNumberNotation(value));
	}

	[Theory]
	[InlineData(999, "999")]
	[InlineData(1234, "1.23K")]
	[InlineData(12345, "12.3K")]
	[InlineData(123456, "123K")]
	[InlineData(1005000, "1M")]
	[InlineData(45670000, "45.6M")]
	public void ShortNumberNotation3KeepsThreeSignificantDigits(double value, string expected)
	{
		Assert.Equal(expected, HelperMethods.ConvertToShortNumberNotation3(value));
	}

	[Fact]
	public void EnumsParseByMemberNameOnly()
	{
		GameState state;
		Assert.True(HelperMethods.TryParseEnum("SlotMachine", out state, false));
		Assert.Equal(GameState.SlotMachine, state);
		Assert.False(HelperMethods.TryParseEnum("slotmachine", out state, false));
		Assert.True(HelperMethods.TryParseEnum("slotmachine", out state, true));
		Assert.False(HelperMethods.TryParseEnum("1", out state, false));
		Assert.False(HelperMethods.TryParseEnum("Casino", out state, true));
		Assert.Equal(GameState.Lobby, HelperMethods.ParseEnum<GameState>("Lobby", false));
		Assert.Throws<ArgumentException>(() => HelperMethods.ParseEnum<GameState>("", false));
	}

	[Fact]
	public void JsonParsesIntoGameMessages()
	{
		GuidResponse response = HelperMethods.ParseJson<GuidResponse>(
			"{\"guid\":\"g-1\",\"hasData\":true,\"deviceId\":\"dev-1\",\"pdJson\":\"{}\",\"date\":\"2024-05-06T07:08:09Z\"}");
		Assert.Equal("g-1", response.guid);
		Assert.True(response.hasData);
		Assert.Equal("dev-1", response.deviceId);
		Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9), new DateTime(response.date.Ticks));

		Dictionary<string, int> counts = "{\"a\":1,\"b\":2}".ParseJson<Dictionary<string, int>>();
		Assert.Equal(2, counts["b"]);
	}

	[Fact]
	public void AppendSpecialWritesTheHashText()
	{
		StringBuilder sb = new StringBuilder();
		sb.AppendSpecial(new DateTime(2024, 5, 6, 7, 8, 9, 250, DateTimeKind.Local)).Append('|');
		sb.AppendSpecial(new List<string> { "a", "b" }).Append('|');
		sb.AppendSpecial(new Dictionary<string, double> { { "x", 1 }, { "y", 2.5 } }).Append('|');
		sb.AppendSpecial(new List<DateTime> { new DateTime(2020, 1, 2) }).Append('|');
		sb.AppendSpecial(new HashSet<int> { 4, 5, 6 }, true).Append('|');
		sb.AppendSpecial((string[])null);
		Assert.Equal("2024-05-06T07:08:09|a;b;|x=1;y=2.5;|2020-01-02T00:00:00;|3|", sb.ToString());
	}

	[Fact]
	public void MessageHashTextSurvivesAJsonRoundTrip()
	{
		GuidResponse sent = new GuidResponse { guid = "g-1", deviceId = "dev-1", date = new DateTime(2024, 5, 6, 7, 8, 9, 123, DateTimeKind.Utc) };
		GuidResponse received = HelperMethods.ParseJson<GuidResponse>(JsonFx.Json.JsonWriter.Serialize(sent));
		Assert.Equal("g-1,False,dev-1,2024-05-06T07:08:09", sent.GetHashMessage());
		Assert.Equal(sent.GetHashMessage(), received.GetHashMessage());
	}
}

// Theme unlock rules: the game-settings view's themes and GameSettings.GetThemeSettings / RequiresLevel / RequiresKeys.
[Collection("Engine")]
public class GameSettingsTests
{
	public GameSettingsTests()
	{
		EngineHost.Init(Path.Combine(Path.GetTempPath(), "framework-tests"), "framework-test-device", 1280, 720);
	}

	[Fact]
	public void GameSettingsViewHasAPlayableThemeUnlockedFromTheStart()
	{
		GameSettings settings = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("game-settings")).GetComponent<GameSettings>();
		Assert.Same(settings, GameSettings.instance);
		Assert.False(settings._isClassic || settings._isLights || settings._isSlotsVacation);
		string themeId = settings._themes[0]._id;
		Assert.Contains(themeId, new GameConsts().INITIAL_THEMES);
		Assert.Null(settings.GetThemeSettings(themeId));
		Assert.Equal("views/phone", settings._footprint.phone);
		Assert.NotNull(settings.GetGlobalAudio());
	}

	[Fact]
	public void ThemeSettingsTellWhetherAThemeNeedsALevelOrKeys()
	{
		SlotMachineLobbyConfig byLevel = ScriptableObject.CreateInstance<SlotMachineLobbyConfig>();
		byLevel._id = "levelTheme";
		SlotMachineLobbyConfig byKeys = ScriptableObject.CreateInstance<SlotMachineLobbyConfig>();
		byKeys._id = "keyTheme";
		GameSettings settings = new GameObject("settings").AddComponent<GameSettings>();
		settings._themeSpecificSettings = new[]
		{
			new GameSettings.ThemeSpecificSettings { _theme = byLevel, _unlockLevel = 10 },
			new GameSettings.ThemeSpecificSettings { _theme = byKeys, _unlockKeys = 3 },
		};

		GameSettings.ThemeSpecificSettings level = settings.GetThemeSettings("LevelTheme");
		Assert.Same(byLevel, level._theme);
		Assert.True(level.RequiresLevel());
		Assert.False(level.RequiresKeys());

		GameSettings.ThemeSpecificSettings keys = settings.GetThemeSettings("keyTheme");
		Assert.False(keys.RequiresLevel());
		Assert.True(keys.RequiresKeys());
		Assert.Equal(3, keys._unlockKeys);

		Assert.Null(settings.GetThemeSettings("otherTheme"));
	}
}
