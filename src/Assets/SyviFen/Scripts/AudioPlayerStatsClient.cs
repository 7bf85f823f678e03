/*
 * Scene singleton that passes sound names to an optional AudioPlayerStats asset; calls are ignored
 * when no asset is assigned.
 */
using UnityEngine;

public class AudioPlayerStatsClient : MonoBehaviour
{
    public AudioPlayerStats _audios;

    public static AudioPlayerStatsClient instance;

    private void Awake()
    {
        instance = this;
    }

    public void TrackSound(string sound)
    {
        if (_audios != null)
        {
            _audios.TrackSound(sound);
        }
    }
}
