/*
 * Plays a set of particle systems for as long as hits keep arriving. Each Play restarts a
 * 0.8-second window, and Update stops the effect once a full window passes with no new Play.
 */
using UnityEngine;

public class CoinHitAnimation : MonoBehaviour {
    const float _CD_TIMER_DELTA = 0.8f;
    public ParticleSystem[] _particles;
    float _cdTimer;
    bool _isPlaying;
    [HideInInspector]
    public Transform _t;
    private void Awake() {
        _t = transform;
    }

    private void Update() {
        if(_isPlaying && Time.time - _cdTimer >= _CD_TIMER_DELTA) {
            Stop();
        }
    }

    public void Play() {
        if(_isPlaying) {
            _cdTimer = Time.time;
            return;
        }

        foreach(var p in _particles) {
            p.Play();
        }

        _cdTimer = Time.time;
        _isPlaying = true;
    }

    public void Stop(bool immidately = false) {
        _isPlaying = false;
        foreach(var p in _particles) {
            p.Stop(true);
            // Stop(true) halts emission on child systems too; Clear is added only for immediate
            // stops, so live particles vanish at once instead of fading out.
            if(immidately) {
                p.Clear();
            }
        }
    }
}
