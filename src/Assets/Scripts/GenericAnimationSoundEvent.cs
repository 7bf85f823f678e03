/*
 * Plays a configured sound when an AnimationEventsListener reports an animation event, and keeps
 * the AudioSource the player hands back so other components can fade or stop that sound.
 */
using UnityEngine;

public class GenericAnimationSoundEvent : MonoBehaviour
{
    public AnimationEventsListener _eventListener;
    public string _eventName = "PlaySound";
    public FCSoundClip _sound;
    public AudioSource _soundSource { get; private set; }

    private void Awake()
    {
        if (_eventListener == null)
        {
            // Falls back to a listener on the same GameObject when none is assigned; if neither
            // exists, no handler is subscribed and no sound ever plays.
            _eventListener = GetComponent<AnimationEventsListener>();
        }

        if (_eventListener != null) {
            _eventListener.OnEventReceived += HandleEvent;
        }
    }

    // Observer signature delegate
    public void HandleEvent(string s) {
        if (s == "PlaySound" && _sound._audioClip != null) {
            // The first callback stores the AudioSource the player provides and the second clears
            // it; GenericAnimationSoundEventStop reads that field to fade the sound.
            AudioPlayer.instance.PlaySoundEffect(_sound, 0f, 1f, (a) => _soundSource = a, (a) => _soundSource = null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important, 0f);
        } 
    }

}
