/*
 * Plays the theme loading animation from the object this component sits on. PlayShortAnimation
 * starts one asynchronous load of the footprint's theme loading prefab. If that prefab has a
 * ThemeSelectorAnimation, it runs from this transform; otherwise the prefab is just placed here.
 * OnDisable stops or destroys it.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.Analytics;

public class ThemeSelectorObjectAnimator : MonoBehaviour
{
    private GameObject _animationGO = null;
    private ThemeSelectorAnimation _animation = null;
    private bool _animating = false;

    public float _animationTime = 3;

    /// <summary>
    /// With an animation component, the object is left to StopAnimation and the static running
    /// instance is cleared; without one, the loaded object is destroyed here.
    /// </summary>
    public void OnDisable()
    {
        if (_animationGO != null)
        {
            if (_animation != null)
            {
                _animation.StopAnimation();
                ThemeSelectorAnimation._runningInstance = null;
            }
            else
            {
                Destroy(_animationGO);
            }
            _animating = false;
        }
    }

    public void PlayShortAnimation()
    {
        // Calls are ignored while _animating is set; only OnDisable clears it, and only after an
        // object has loaded.
        if (_animating)
        {
            return;
        }
        _animating = true;
        Animate();
    }

    private void Animate()
    {
        AsynchronousLoadingManager._instance.RequestGameObjectLoad(GameSettings.instance._footprint.themeLoadingAnimation, true,
            delegate (GameObject go)
            {
                if (go != null)
                {
                    _animationGO = go;
                    _animation = _animationGO.GetComponent<ThemeSelectorAnimation>();

                    if (_animation != null)
                    {
                        ThemeSelectorAnimation._runningInstance = _animation;
                        _animation.PlayAnimation(this.transform);
                    }
                    else
                    {
                        _animationGO.transform.position = this.transform.position;
                    }
                }
            }, null, false);
    }
}
