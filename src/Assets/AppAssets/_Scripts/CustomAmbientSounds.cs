/*
 * Schedules ambient sound effects at random intervals and keeps the sources they play in step with
 * the music setting. Awake builds one timer per configured entry and subscribes to music fades.
 * Update fires any entry whose timer has run out, and when the music setting flips it fades every
 * live source. PlaySound adds each source as it starts and removes it when it finishes, so
 * _audioSources holds exactly the set that fades act on. While the slot machine is free spinning,
 * the next delay is drawn from the free-spin range.
 */
using System.Collections.Generic;
using UnityEngine;

public class CustomAmbientSounds : MonoBehaviour {
    public SoundEntry[] _sounds;

    private List<PlayingSound> _playingSounds = new List<PlayingSound>();
    private List<AudioSource> _audioSources = new List<AudioSource>();

    /// <summary>
    /// Last volume passed in by the music controller's fade event; it stays 0 until the first fade
    /// arrives.
    /// </summary>
    private float _musicVolume;
    private bool _prevMusicState;
    private SlotMachine _slotMachine;

    private bool _musicEnabled {
        get {
            return DataPersister.instance._data.music;
        }
    }

    [System.Serializable]
    public class SoundEntry {
        public FCSoundClip[] _sound;
        public Vector2 _timeRange;
        public Vector2 _timeRangeFreeSpins;
        public bool _playOnAwake;
    }

    private void Awake() {
        _slotMachine = SlotMachine.instance;
        MusicController.instance.OnFadeMusic += OnFadeMusic;
        for (int i = 0; i < _sounds.Length; i++) {
            var sound = _sounds[i];
            // An entry with _playOnAwake gets a zero delay, so it fires on the first Update after
            // Awake. Other entries wait half a normal interval; for example, a range of (10, 20)
            // gives a first delay between 5 and 10 seconds.
            _playingSounds.Add( new PlayingSound{
                _sound = sound,
                _startTime = Time.time,
                _timePlaying = sound._playOnAwake ? 0 : Random.Range(sound._timeRange.x / 2f, sound._timeRange.y / 2f)
            });
        }
        _prevMusicState = _musicEnabled;
    }

    void Update() {
        // mute or unmute music
        if (_musicEnabled != _prevMusicState) {
            _prevMusicState = _musicEnabled;
            foreach (var src in _audioSources) {
                if (src != null) {
                    // A flip in the music setting is applied with a zero duration here, unlike
                    // OnFadeMusic. Muted sources go to 0.001 rather than 0.
                    AudioPlayer.instance.FadeAudioSource(src, 0f, _musicEnabled ? _musicVolume : 0.001f);
                }
            }
        }

        // play each sound
        foreach (var pSnd in _playingSounds) {
            if (pSnd._startTime + pSnd._timePlaying < Time.time) {
                PlaySound(pSnd);
            }
        }
    }

    void OnFadeMusic(float time, float volume, float delay) {
        _musicVolume = volume;
        foreach (var src in _audioSources) {
            if (src != null) {
                AudioPlayer.instance.FadeAudioSource(src, time, _musicEnabled ? _musicVolume : 0.001f, delay);
            }
        }
        // Removes sources destroyed since they were added; Update only skips null entries and does
        // not drop them.
        _audioSources.RemoveAll(source => source == null);
    }

    void PlaySound(PlayingSound snd) {
        AudioPlayer.instance.PlayRandomSoundEffect(
            snd._sound._sound,
            sourceCb: (src) => _audioSources.Add(src),
            finishCb: (src) => _audioSources.RemoveAll(source => source == src)
        );
        // The timer restarts when the effect starts, not when it ends, so the play time counts
        // toward the next interval.
        snd._startTime = Time.time;
        var tr = _slotMachine._model._isFreeSpinning ? snd._sound._timeRangeFreeSpins : snd._sound._timeRange;
        snd._timePlaying = Random.Range(tr.x, tr.y);
    }

    class PlayingSound {
        public SoundEntry _sound;
        public float _startTime;
        public float _timePlaying;
    }
}
