/*
 * Plays its assigned sound once through the shared AudioPlayer on Start, using the delay and
 * volume set on it.
 */
using UnityEngine;

public class AudioAutoPlay : MonoBehaviour
{
	public FCSoundClip _sound;
    public float _delay;
    public float _volume = 1f;

    private void Start()
    {
        AudioPlayer.instance.PlaySoundEffect(_sound, _delay, _volume);
    }
}
