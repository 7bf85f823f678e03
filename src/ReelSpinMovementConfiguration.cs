#if UNITY_EDITOR
using Holoville.HOTween;
#else
using DG.Tweening;
#endif
using UnityEngine.SceneManagement;
using UnityEngine;

public class ReelSpinMovementConfiguration : MonoBehaviour {
    public ReelSpinMovement _movement;
    public float _symbolsPerSecond;
    public AnimationCurve _movementCurve;
    public float _additionalParameter;
    private float _realSpeed;
    [HideInInspector]
    public float _timePerCycle;

    public void UpdateRumbleValues() {
        _timePerCycle = 1f / (float)this._symbolsPerSecond;
    }

    public void ResetSpeed() {
        this._realSpeed = this._symbolsPerSecond;
    }

    public void ModifySpeed(float modifier) {
        this._realSpeed *= modifier;
    }

    public float GetSpeed() {
        return this._symbolsPerSecond;
    }
}
