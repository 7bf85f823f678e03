/*
 * Holds a step's real position and, through PlayShow, switches on its optional custom show effect.
 */
using UnityEngine;

public class ProgressivePickStep: MonoBehaviour
{
    public Transform _realPosition;
    public Transform _customShowFx;

    public void PlayShow()
    {
        if (_customShowFx != null)
        {
            _customShowFx.gameObject.SetActive(true);
        }
    }
}
