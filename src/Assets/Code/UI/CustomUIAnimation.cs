/*
 * Swaps between a static and an animated child object: Play shows the animated one, optionally
 * rewinding its particle systems and skeleton animations, and Stop shows the static one. With
 * _autoStop on, Update calls Stop once more than _duration seconds have passed since Play.
 */
using UnityEngine;

public class CustomUIAnimation : MonoBehaviour
{
    public GameObject _static;
    public GameObject _animated;

    public bool _autoStop;
    public float _duration = 1f;
    public bool _rewindOnPlay;

    float _timePlaying;
    bool _animating;

    void Awake()
    {
        _static.SetActive(true);
        _animated.SetActive(false);
    }

    void Update()
    {
        if (_autoStop && _animating)
        {
            _timePlaying += Time.deltaTime;

            if (_timePlaying > _duration)
            {
                Stop();
            }
        }
    }

    public void Play()
    {
        _animating = true;
        
        _static.SetActive(false);
        _animated.SetActive(true);
        
        _timePlaying = 0;

        if (_rewindOnPlay)
        {
            Utils.RewindParticleSystems(_animated);
            Utils.RewindSkeletonAnimations(_animated);
        }
    }

    public void Stop()
    {
        _animating = true;
        
        _static.SetActive(true);
        _animated.SetActive(false);
    }
}
