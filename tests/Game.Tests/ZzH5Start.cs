using System;
using System.IO;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
[Collection("Engine")]
public class ZzH5Start
{
	ITestOutputHelper _o;
	public ZzH5Start(ITestOutputHelper o) { _o = o; }
	void Dump(Transform t, int d) { if (d > 3) return; _o.WriteLine(new string(' ', d * 2) + t.name + (t.gameObject.activeInHierarchy ? "" : " (off)")); foreach (Transform c in t) Dump(c, d + 1); }
	[Fact]
	public void Start()
	{
		string dir = Path.Combine(Path.GetTempPath(), "h5start-" + Guid.NewGuid());
		EngineHost.Init(dir, "h5-device", 1280, 720);
		PlayerPrefs.SetString(RemoteSaves.LOCAL_SERVER_PREF, GameServer.Start(0));
		EngineHost.LoadRoots(Path.Combine("/work/main/example/first-scene.json"));
		EngineHost.Run(8f);
		_o.WriteLine("=== entering");
		UiManager.instance.HideLobbyAndLoadSlotMachine(GameSettings.instance._themes[0]);
		EngineHost.Run(3f);
		var sm = SlotMachine.instance;
		_o.WriteLine("sm " + (sm != null) + " active " + (sm != null && sm.gameObject.activeInHierarchy) + " name " + (sm != null ? sm.name : ""));
		_o.WriteLine("coins " + (double)DataPersister.instance._data.numCoins);
		_o.WriteLine("tap " + EngineHost.Tap(sm.name + "/ui/spin"));
		EngineHost.Run(6f);
		_o.WriteLine("coins " + (double)DataPersister.instance._data.numCoins);
		_o.WriteLine("bet+ " + EngineHost.Tap(sm.name + "/ui/bet plus")); EngineHost.Run(1f);
		_o.WriteLine("bet " + sm._model.GetBetAmount() + " shown " + CreditBalance.instanceBetAmount.GetCredits());
		_o.WriteLine("tap " + EngineHost.Tap(sm.name + "/ui/spin")); EngineHost.Run(8f);
		_o.WriteLine("=== scatter");
		sm._model._nextSpinForcedWinOverride = new ForcedWinOverride(ForcedWinType.Scatter);
		_o.WriteLine("tap " + EngineHost.Tap(sm.name + "/ui/spin")); EngineHost.Run(120f);
		_o.WriteLine("free " + sm._model._numFreeSpins + " cnt " + sm._model._freeSpinCnt + " fs " + sm._model._isFreeSpinning + " payout " + sm._model._freeSpinPayout);
		_o.WriteLine("state " + sm._state + " handling " + sm._isHandlingEndOfSpin + " cur " + (BigWinText.instance._currentBigWin != null) + " loop " + SpewManager.instance._coinsLoopRunning + " waitInput " + BigWinText.instance._isWaitingForInput + " blocking " + BigWinText.instance._isBlockingFlow + " lvl " + ExpManager.instance.IsLevelingUp() + " fsw " + UiManager.instance._state);
		_o.WriteLine("tap banner " + EngineHost.Tap("Cameras/Big Text/bigWinText(Clone)/banner")); EngineHost.Run(3f);
		_o.WriteLine("tap banner " + EngineHost.Tap("Cameras/Big Text/bigWinText(Clone)/banner")); EngineHost.Run(3f);
		_o.WriteLine("state " + sm._state + " handling " + sm._isHandlingEndOfSpin + " cur " + (BigWinText.instance._currentBigWin != null) + " waitInput " + BigWinText.instance._isWaitingForInput + " blocking " + BigWinText.instance._isBlockingFlow + " txt " + BigWinText.instance._currentTextAmount);
		_o.WriteLine("=== bigwin");
		sm._model._nextSpinForcedWinOverride = new ForcedWinOverride(ForcedWinType.BigWin);
		_o.WriteLine("tap " + EngineHost.Tap(sm.name + "/ui/spin")); EngineHost.Run(10f);
		_o.WriteLine("blocking " + BigWinText.instance._isBlockingFlow + " waiting " + BigWinText.instance._isWaitingForInput);
		_o.WriteLine("tap banner " + EngineHost.Tap("Cameras/Big Text/bigWinText(Clone)/banner")); EngineHost.Run(3f);
		_o.WriteLine("tap banner " + EngineHost.Tap("Cameras/Big Text/bigWinText(Clone)/banner")); EngineHost.Run(3f);
		_o.WriteLine("blocking " + BigWinText.instance._isBlockingFlow);
		_o.WriteLine("=== autospin");
		int spins0 = DataPersister.instance._data.numSpins;
		_o.WriteLine("hold " + EngineHost.Hold(sm.name + "/ui/spin", 2f)); EngineHost.Run(20f);
		_o.WriteLine("auto " + sm._isAutoSpinning + " spins " + (DataPersister.instance._data.numSpins - spins0));
		_o.WriteLine("tap " + EngineHost.Tap(sm.name + "/ui/spin")); EngineHost.Run(8f);
		_o.WriteLine("auto " + sm._isAutoSpinning + " spins " + (DataPersister.instance._data.numSpins - spins0));
		_o.WriteLine("=== out of coins");
		DataPersister.instance._data.numCoins = 150;
		_o.WriteLine("tap " + EngineHost.Tap(sm.name + "/ui/spin")); EngineHost.Run(8f);
		_o.WriteLine("coins " + (double)DataPersister.instance._data.numCoins + " ooc " + sm._model.CheckForOutOfCoins(false));
		DataPersister.instance._data.numCoins = 100000;
		_o.WriteLine("=== paytable");
		_o.WriteLine("tap " + EngineHost.Tap(sm.name + "/ui/paytable")); EngineHost.Run(3f);
		_o.WriteLine("paytable " + (Paytable.instance != null));
		_o.WriteLine("coins " + (double)DataPersister.instance._data.numCoins);
		GameServer.Stop();
	}
}
