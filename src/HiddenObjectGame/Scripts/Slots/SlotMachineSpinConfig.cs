using JsonFx.Json;
using System;
using UnityEngine;

/// <summary>
/// Plain serializable class, so Unity stores it inline inside the asset that holds it rather than
/// as its own asset. The initialisers are the defaults a new asset starts with.
/// </summary>
[Serializable]
public class SlotMachineSpinConfig
{
    public float _spinSpeed = 10.0f;
    public float _spinSpeed4x5 = 18.0f;
    public float _spinSpeed3x3 = 20.0f;

    public float _firstReelSpinTime = 1.5f;

    //-- Gameplay flow config

    /// Delay before reel 0 starts to spin.
    public float _delayBeforeFirstReelStartSpin;

    /// Delay between a reel stopping and the next reel starting to spin,
    /// if AddDelayBetweenReels is true.
    public float _delayBetweenReelsToStartSpin;

    /// Time late added to each spinning reel if AddDelayBetweenReels returns false.
    public float _spinTimeDelta = 0.5f;

    /// Time added to spinning reels when AddDelayBetweenReels returns true.
    public float _suspenseTimeDelta = 5.0f;

    /// Multipliers, per reel, for _suspenseTimeDelta
    public float[] _suspenseReelMultiplier = { 1, 1, 1.5f, 2, 3 };

    //-- Speeds
    // Tunes the slowest reel speeds, in between the ultra-fast fling stop and the first reel.
    public int _reelSpeedSuddenStopTuner = 0;
    // Duration of the fling stop spin before resuming normal spin.
    public float _timeForSuddenStop = 0.25f;

    //-- Toggles for clicking the Stop button during spins

    /// Allow auto spin functionality.
    public bool _allowAutoSpin = true;

    /// If there are more than 3 reels, toggle whether or not the user can force stops before the flow is done.
    public bool _allowForceStop = true;

    /// <summary>
    /// These sub-configs are created here so a new instance starts with no null phase settings
    /// before the inspector or loading fills them.
    /// </summary>
    public SlotMachine.BreathUpConfig _breathUp = new SlotMachine.BreathUpConfig();
    public SlotMachine.AccelerationConfig _acceleration = new SlotMachine.AccelerationConfig();
    public SlotMachine.MidSpinConfig _midSpin = new SlotMachine.MidSpinConfig();
    public SlotMachine.DecelerationConfig _deceleration = new SlotMachine.DecelerationConfig();
    public SlotMachine.BounceBackConfig _bounceBack = new SlotMachine.BounceBackConfig();
}

/// <summary>
/// There is one flag per field of SlotMachineSpinConfig, under the same name. Keep both lists in
/// step when a field is added or renamed.
/// </summary>
[Serializable]
public class SlotMachineSpinConfigOverrides
{
    public bool _spinSpeed;
    public bool _spinSpeed4x5;
    public bool _spinSpeed3x3;

    public bool _firstReelSpinTime;

    public bool _delayBeforeFirstReelStartSpin;
    public bool _delayBetweenReelsToStartSpin;
    public bool _spinTimeDelta;
    public bool _suspenseTimeDelta;
    public bool _suspenseReelMultiplier;
    public bool _reelSpeedSuddenStopTuner;
    public bool _timeForSuddenStop;


    /// <summary>
    /// Each of these flags covers a whole sub-config, not its separate fields.
    /// </summary>
    public bool _breathUp;
    public bool _acceleration;
    public bool _midSpin;
    public bool _deceleration;
    public bool _bounceBack;

    public bool _allowAutoSpin;
    public bool _allowForceStop;
}
