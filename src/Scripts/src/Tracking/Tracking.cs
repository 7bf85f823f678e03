using UnityEngine;
using System.Collections.Generic;

public class Tracking {

    /// <summary>
    /// Set by the constructor; the static helpers return false while it is null.
    /// </summary>
    public static Tracking instance;

    public List<TrackingItem> _objectiveTypes = new List<TrackingItem>();

    /// <summary>
    /// Holds the same set as PersistedData.completedObjectives, so ids added here show up in the
    /// persisted data object.
    /// </summary>
    public HashSet<int> _completedObjectives;
    public Brain _brain;

    /// <summary>
    /// Tracks one-time milestones: spin counts, levels, bonus games, machine unlocks, first coin
    /// and promo purchases, and a first regular win. Once persisted data loads, Setup builds one
    /// TrackingItem per milestone family, queuing only the objectives not already in the completed
    /// set, and subscribes the item's Track to the matching game event. The untrack action handed
    /// to SetReady runs when a family's queue runs out or in Destroy when Setup rebuilds.
    /// Completions go through CompleteObjectiveFunc, which adds the id to the HashSet shared with
    /// the persisted data and uploads an ftue event.
    /// </summary>
    public Tracking(Brain brain) {
        instance         = this;
        _brain           = brain;
        // Setup runs only from this callback, because AddIntObjective reads _completedObjectives,
        // which stays null until data loads.
        DataPersister.instance.AddOnDataLoadedCallback(OnDataLoadedCb);
    }

    void OnDataLoadedCb(PersistedData data) {
        // When no set was loaded, a new one is created and attached to the data so later
        // completions land there.
        if (data.completedObjectives == null) {
            _completedObjectives        = new HashSet<int>();
            data.completedObjectives    = _completedObjectives;
        }
        else {
            _completedObjectives = data.completedObjectives;
        }
        Setup();
    }

    public void Setup() {
        // Untracks and drops the items from any earlier Setup so that a data reload does not leave
        // handlers subscribed twice.
        foreach (var item in _objectiveTypes) { item.Destroy(); } _objectiveTypes.Clear();

        var spins = new TrackingItem();
        // Thresholds must be queued in ascending order, since TrackingItem checks only the head of
        // its queue and then advances to the next.
        AddIntObjective(spins, TrackingObjective.Spin1  , 1, () => { TrackingEngine.UploadEvent( new TrackingEvent(TrackingEventCategory.ftue) { cnt = 1, mmpName = "spin_001" }, false ); } );
        AddIntObjective(spins, TrackingObjective.Spin10 ,10 );
        AddIntObjective(spins, TrackingObjective.Spin20 ,20 );
        AddIntObjective(spins, TrackingObjective.Spin50 ,50 );
        AddIntObjective(spins, TrackingObjective.Spin100,100);
        AddIntObjective(spins, TrackingObjective.Spin200,200);
        AddIntObjective(spins, TrackingObjective.Spin300,300);
        // When every objective in the family is already complete, no item is kept and nothing is
        // subscribed.
        if( spins.ObjectivesLeft > 0 ) {
            spins.SetReady(() => { _brain._slotMachineModel._onSlotMachineSpin -= spins.Track; });
            // Removing before adding leaves Track attached exactly once even if a handler survived
            // from earlier.
            _brain._slotMachineModel._onSlotMachineSpin -= spins.Track;
            _brain._slotMachineModel._onSlotMachineSpin += spins.Track;
            _objectiveTypes.Add(spins);
        }

		var levelUps = new TrackingItem();
        AddIntObjective(levelUps, TrackingObjective.Level2, 2, () => { TrackingEngine.UploadEvent( new TrackingEvent(TrackingEventCategory.ftue) { cnt = 1, mmpName = "level_002" }, false ); } );
        AddIntObjective(levelUps, TrackingObjective.Level6, 6);
        AddIntObjective(levelUps, TrackingObjective.Level9,9);
        if( levelUps.ObjectivesLeft > 0 ) {
	        levelUps.SetReady(() => { _brain._xp._onLevelIncreased -= levelUps.Track; });
	        _brain._xp._onLevelIncreased += levelUps.Track;
	        _objectiveTypes.Add(levelUps);
        }

        var bonusGames = new TrackingItem();
        AddIntObjective(bonusGames, TrackingObjective.BonusGame1 , 1  );
        AddIntObjective(bonusGames, TrackingObjective.BonusGame3 , 3  );
        AddIntObjective(bonusGames, TrackingObjective.BonusGame5 , 5  );
        AddIntObjective(bonusGames, TrackingObjective.BonusGame10, 10 );
        if( bonusGames.ObjectivesLeft > 0 ) {
	        bonusGames.SetReady(() => { _brain._slotMachineModel._onBonusGamePlayed -= bonusGames.Track; });
	        _brain._slotMachineModel._onBonusGamePlayed -= bonusGames.Track;
	        _brain._slotMachineModel._onBonusGamePlayed += bonusGames.Track;
	        _objectiveTypes.Add(bonusGames);
        }

        var slotMachines = new TrackingItem();
        // numbered from 1 to match actual slot machines. 1 = first slot machine
        AddIntObjective(slotMachines, TrackingObjective.SlotMachine1, 0  ); // user starts out with this unlocked
        AddIntObjective(slotMachines, TrackingObjective.SlotMachine2, 1, () => { TrackingEngine.UploadEvent( new TrackingEvent(TrackingEventCategory.ftue) { cnt = 1, mmpName = "machine_unlock_01" }, false ); } );
        AddIntObjective(slotMachines, TrackingObjective.SlotMachine3, 2  );
		AddIntObjective(slotMachines, TrackingObjective.SlotMachine4, 3  );
        if( slotMachines.ObjectivesLeft > 0 ) {
	        slotMachines.SetReady(() => { KeyManager.OnMachineUnlock -= slotMachines.Track; });
	        KeyManager.OnMachineUnlock += slotMachines.Track;
	        _objectiveTypes.Add(slotMachines);
        }

        var coinsBought = new TrackingItem();
        AddIntObjective(coinsBought, TrackingObjective.BoughtCoins, 1  );
        if( coinsBought.ObjectivesLeft > 0 ) {
	        // Plain assignment replaces any other handler on _onCoinSkuBought, and untracking sets
	        // it to null rather than removing one handler.
	        coinsBought.SetReady(() => { IAPManager._onCoinSkuBought = null; });
	        IAPManager._onCoinSkuBought = coinsBought.Track;
	        _objectiveTypes.Add(coinsBought);
        }

        var promoBought = new TrackingItem();
        AddIntObjective(promoBought, TrackingObjective.BoughtPromo, 1  );
        if( promoBought.ObjectivesLeft > 0 ) {
	        promoBought.SetReady(() => { IAPManager._onPromoSkuBought = null; });
	        IAPManager._onPromoSkuBought = promoBought.Track;
	        _objectiveTypes.Add(promoBought);
        }

        var regularWins = new TrackingItem();
        // Unlike the other callbacks, this one shows a tutorial slider, when it exists, instead of
        // uploading an event.
        AddIntObjective(regularWins, TrackingObjective.Win1, 1, () => { if( SliderOutOfBoosts.instanceMatchTutorial != null ) SliderOutOfBoosts.instanceMatchTutorial.Show(); } );
        if( regularWins.ObjectivesLeft > 0 ) {
	        regularWins.SetReady(() => { _brain._slotMachineModel._onSlotMachineWinRegular -= regularWins.Track; });
	        _brain._slotMachineModel._onSlotMachineWinRegular -= regularWins.Track;
	        _brain._slotMachineModel._onSlotMachineWinRegular += regularWins.Track;
	        _objectiveTypes.Add(regularWins);
        }

    }

    #region AddObjectives

    void AddIntObjective(TrackingItem ti, TrackingObjective objective, int amt, System.Action completeObjectiveFunc = null) {
        // Objectives already completed are never queued, so they cannot fire again after a reload.
        if (_completedObjectives.Contains((int) objective) == false) {
	        ti.AddIntItem(objective, amt, completeObjectiveFunc);
        }
    }

    void AddFloatObjective(TrackingItem ti, TrackingObjective objective, float amt, System.Action completeObjectiveFunc = null) {
        if (_completedObjectives.Contains((int) objective) == false) {
	        ti.AddFloatItem(objective, amt, completeObjectiveFunc);
        }
    }

    #endregion

    #region Static methods
    public static bool IsObjectiveComplete(TrackingObjective objective) {
	    return (instance != null) ? instance._completedObjectives.Contains((int) objective) : false;
    }

    public static bool CompleteObjective(TrackingObjective objective) {
	    return (instance != null) ? instance.CompleteObjectiveFunc(objective) : false;
    }
    #endregion

    #region Instance methods
    /// <summary>
    /// A duplicate returns false and uploads nothing; otherwise the id is added and an ftue event
    /// is sent with sub3 set to the current machine and sub6 to the objective's enum name.
    /// </summary>
    public bool CompleteObjectiveFunc(TrackingObjective objective) {
        if (_completedObjectives.Contains((int) objective)) {
            FC.Debug.Log("tried to CompleteObjective, but already complete: " + objective);
            return false;
        }

        FC.Debug.Log("CompleteObjective: " + objective);
        _completedObjectives.Add((int) objective);
        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.ftue) { sub3 = HelperMethods.CurrentSlotMachineName, sub6 = objective.ToString(), cnt = 1 }, true);
        return true;
    }
    #endregion

}
