using UnityEngine;

// fades out a themespecific ambience music track on destroy
public class CustomAmbianceMusic : MonoBehaviour
{
	const float _VOLUME = 0.5f;

	FCSoundClip _music;
	AudioSource _musicSrc;

	void Awake()
	{
	}

	void OnDestroy()
	{
		if (_musicSrc == null)
			return;

		// Fades the tracked source to silence on destroy. Nothing happens when no source was set.
		AudioPlayer.instance.FadeAudioSource(_musicSrc, 0.0f, 0.0f, 0.0f, false);
		_musicSrc = null;
	}
}
