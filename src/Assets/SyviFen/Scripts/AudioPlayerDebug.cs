/*
 * Logs AudioPlayer play and stop events while the component is enabled. Only events that pass two
 * optional case-insensitive substring filters are logged, and the messages go to the error log
 * channel. It subscribes half a second after Start, so sounds played before then are not logged.
 */
using System.Collections;
using UnityEngine;

public class AudioPlayerDebug : MonoBehaviour
{
    public string _soundFilter = string.Empty;
    public string _clipNameFilter = string.Empty;

    void Start()
    {
        StartCoroutine(DelayedInit());
    }

    IEnumerator DelayedInit()
    {
        yield return new WaitForSeconds(.5f);
        // Nothing unsubscribes these handlers, so the enabled checks are what silence a disabled
        // component.
        AudioPlayer.instance.OnSoundPlay += OnSoundPlay;
        AudioPlayer.instance.OnSoundStop += OnSoundStop;
    }

    void OnSoundPlay(AudioPlayer.PlayParams p)
    {
        if (!enabled)
            return;
        if (CheckFilters(p))
            LogParams(p, "<Play>");
    }

    void OnSoundStop(AudioPlayer.PlayParams p)
    {
        if (!enabled)
            return;
        if (CheckFilters(p))
            LogParams(p, "<Stop>");
    }
    /// <summary>
    /// Both filters must pass. An empty filter, a null params object, or a null name counts as a
    /// pass. For example, a sound filter of "coin" matches a clipName of "Big_Coin_Hit".
    /// </summary>
    bool CheckFilters(AudioPlayer.PlayParams p)
    {
        bool passedFilter = true;
        // _soundFilter is checked against the params' clipName string, not the clip asset.
        if (!string.IsNullOrEmpty(_soundFilter) && p != null && p.clipName != null && !p.clipName.ToLower().Contains(_soundFilter.ToLower()))
        {
            passedFilter = false;
        }

        // _clipNameFilter is checked against the name of the AudioClip asset itself.
        if (!string.IsNullOrEmpty(_clipNameFilter) && p != null && p.clip != null && !p.clip.name.ToLower().Contains(_clipNameFilter.ToLower()))
        {
            passedFilter = false;
        }

        return passedFilter;
    }

    void LogParams(AudioPlayer.PlayParams p, string suffix="")
    {
        FC.Debug.LogErrorFormat("{0} Time: {1} sound={2} delay={3} clip={4}", suffix, Time.time, p.clipName, p.delay, p.clip.name);
    }
}
