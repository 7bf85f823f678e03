using System.IO;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
[Collection("Engine")]
public class ZzH5Scratch
{
	ITestOutputHelper _o;
	public ZzH5Scratch(ITestOutputHelper o) { _o = o; }
	[Theory]
	[InlineData("views/phone")]
	[InlineData("slot machine - wildfruits")]
	[InlineData("views/start/paylines")]
	[InlineData("views/start/spewManager")]
	[InlineData("views/start/bigWinText")]
	[InlineData("views/genericBigWin")]
	[InlineData("views/paytable")]
	[InlineData("views/slot/paytablePage")]
	[InlineData("views/slot/paytablePayline")]
	[InlineData("views/slot/paytableSymbol")]
	[InlineData("views/slot/reel")]
	[InlineData("views/slot/symbol")]
	[InlineData("views/slot/symbolCollectionManager")]
	[InlineData("views/slot/regularWinMessages")]
	[InlineData("views/slot/machineSymbolTutorial")]
	[InlineData("views/slot/coinHit")]
	[InlineData("views/slot/winAmount")]
	public void Loads(string path)
	{
		EngineHost.Init(Path.Combine(Path.GetTempPath(), "h5scratch"));
		GameObject go = Resources.Load(path) as GameObject;
		Assert.NotNull(go);
		foreach (var c in go.GetComponentsInChildren<Component>(true)) _o.WriteLine(c.GetType().Name + " on " + c.name);
	}
	[Fact]
	public void Assets()
	{
		EngineHost.Init(Path.Combine(Path.GetTempPath(), "h5scratch"));
		var a = Resources.Load("themes/wildfruits") as SlotMachineLobbyConfig;
		Assert.Equal("wildfruits", a._id);
		var s = Resources.Load("slots/defaultSpinConfig") as SlotMachineSpinConfigAsset;
		Assert.Equal(1.0f, s._config._firstReelSpinTime);
		Assert.Equal(0, s._config._bounceBack._symbolsCount);
		Assert.NotNull(s._config._bounceBack._curve);
		var sd = (Resources.Load("views/phone") as GameObject).GetComponent<SlotMachine>();
		Assert.NotNull(sd._reelPrefab);
		Assert.NotNull(sd._defaultSpinConfig);
		var rd = sd._reelPrefab;
		Assert.Equal(2, rd._symbolsPositions.Count);
		Assert.Equal(5, rd._symbolsPositions[0]._positions.Length);
		var theme = (Resources.Load("slot machine - wildfruits") as GameObject).GetComponent<SlotMachineThemeConfig>();
		Assert.NotNull(theme._reelStart);
		Assert.NotNull(theme._tuningConfig);
		Assert.Equal(9, theme._symbols.Length);
		Assert.Equal("", theme._symbols[0]._paytableHints._caption);
		var page = (Resources.Load("views/slot/paytablePage") as GameObject).GetComponent<PaytablePage>();
		Assert.NotNull(page._layoutTallSymbols);
		Assert.Equal(PaytablePage.Layout.Paylines, page._layoutPaylines._layout);
	}
}
