using System;
using System.Collections.Generic;
using System.Text;
using Xunit;

// The game framework's rules that the jobs rest on.
public class FrameworkTests
{
	// Coin amounts on tiles, prizes and the tournament side bar: cut (not rounded) to one decimal, or to three digits.
	[Fact]
	public void ShortNumberNotationCutsToItsDigits()
	{
		Assert.Equal("999", HelperMethods.ConvertToShortNumberNotation(999));
		// 999999 gives 999.9K, not 1000.0K or 1M, because digits are cut.
		Assert.Equal("999.9K", HelperMethods.ConvertToShortNumberNotation(999999));
		Assert.Equal("1.2M", HelperMethods.ConvertToShortNumberNotation(1234567));
		Assert.Equal("2.3B", HelperMethods.ConvertToShortNumberNotation(2300000000.0));
		// The sign is kept ahead of the cut number.
		Assert.Equal("-1.5K", HelperMethods.ConvertToShortNumberNotation(-1500));
		Assert.Equal("12.3K", HelperMethods.ConvertToShortNumberNotation3(12345));
		// ConvertToShortNumberNotation3 keeps three digits, so 123456 shows no decimal.
		Assert.Equal("123K", HelperMethods.ConvertToShortNumberNotation3(123456));
	}

	// Promo actions name their enum members in the server's text.
	[Fact]
	public void EnumsParseByMemberNameOnly()
	{
		GameState state;
		Assert.True(HelperMethods.TryParseEnum("slotmachine", out state, true));
		Assert.Equal(GameState.SlotMachine, state);
		Assert.False(HelperMethods.TryParseEnum("slotmachine", out state, false));
		// Numeric text is refused, unlike Enum.TryParse, which accepts it.
		Assert.False(HelperMethods.TryParseEnum("1", out state, false));
		Assert.Throws<ArgumentException>(() => HelperMethods.ParseEnum<GameState>("Casino", false));
	}

	// A server message's hash text (AppendSpecial) is the same after the JSON round trip it makes to the server and back.
	[Fact]
	public void MessageHashTextSurvivesAJsonRoundTrip()
	{
		GuidResponse sent = new GuidResponse { guid = "g-1", deviceId = "dev-1", date = new DateTime(2024, 5, 6, 7, 8, 9, 123, DateTimeKind.Utc) };
		GuidResponse received = HelperMethods.ParseJson<GuidResponse>(JsonFx.Json.JsonWriter.Serialize(sent));
		// The date is written only to the second, so the milliseconds never reach the hash text.
		Assert.Equal("g-1,False,dev-1,2024-05-06T07:08:09", sent.GetHashMessage());
		Assert.Equal(sent.GetHashMessage(), received.GetHashMessage());
	}

	// The hash text of collections: each item and a separator, or only their count.
	[Fact]
	public void AppendSpecialWritesCollectionsForTheHash()
	{
		StringBuilder sb = new StringBuilder();
		sb.AppendSpecial(new List<string> { "a", "b" }).Append('|');
		sb.AppendSpecial(new Dictionary<string, double> { { "x", 1 }, { "y", 2.5 } }).Append('|');
		sb.AppendSpecial(new HashSet<int> { 4, 5, 6 }, true).Append('|');
		// A null collection adds nothing to the text.
		sb.AppendSpecial((string[])null);
		Assert.Equal("a;b;|x=1;y=2.5;|3|", sb.ToString());
	}
}
