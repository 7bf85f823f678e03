/*
 * Sets a jackpot counter's description text to white whenever JackpotCounterManager reports a
 * counter set while the running machine's theme id is one of two listed ids. It subscribes in
 * Awake and unsubscribes in OnDestroy.
 */
using UnityEngine;

public class CustomJackpotCounterView : MonoBehaviour
{
    void Awake()
    {
        JackpotCounterManager.instance.OnSet += OnCounterSet;
    }

    void OnDestroy()
    {
        JackpotCounterManager.instance.OnSet -= OnCounterSet;
    }
        
    // fixes font color for "Wild Triple Cherry" and "Lucky Bell" themes
    private void OnCounterSet(JackpotCounter cnt)
    {
        if (SlotMachine.instance != null && SlotMachine.instance._themeConfig != null)
        {
            System.Collections.Generic.List<string> wantedThemeIds = new System.Collections.Generic.List<string>()
            {
                "WildTripleCherry",
                "LuckyBell",
            };

            if (wantedThemeIds.Contains(SlotMachine.instance._themeConfig._id) && cnt._description != null)
            {
                cnt._description.color = Color.white;
            }
        }
    }
}
