/*
 * Base component for theme loading animations with empty virtual hooks for subclasses;
 * _runningInstance holds the one that was last started.
 */
using UnityEngine;

public class ThemeSelectorAnimation : MonoBehaviour {

    public static ThemeSelectorAnimation _runningInstance;

    public virtual void PlayAnimation(Transform newCard)
    {
    }

    public virtual void StopAnimation()
    {
    }

    public virtual void OnMachineLoad()
    {
    }
}
