/*
 * Forwards a UI click to OnClick and passes itself, so the listener can read _gameName.
 */
using UnityEngine;

public class MiniGameSelectorButton : MonoBehaviour
{
    public System.Action<MiniGameSelectorButton> OnClick;

    public string _gameName;

    public void OnClickEvent()
    {
        if (OnClick != null)
        {
            OnClick(this);
        }
    }
}
