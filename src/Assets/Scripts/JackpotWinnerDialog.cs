/*
 * Full-screen jackpot win dialog that plays the win audio and an optional coin effect and holds
 * itself open for _forceOpenSeconds before showing its close button. On close it releases the
 * counter hold set by SetWin and tears down its sound and effect.
 */
using UnityEngine;
using ZENLANIX;
using System.Collections;

public class JackpotWinnerDialog : FullScreenWindow
{
	public GameObject _coinRainPrefab;
	public GameObject _closeButton;
	public float _forceOpenSeconds;

	[HideInInspector]
	public string _tournamentKey;

	bool _forceOpen;
	GameObject _coinRain;
	AudioSource _winTune;

	public override void Start()
	{
		base.Start();
		_closeButton.SetActive(false);
		_forceOpen = true;

		if(!GameSettings.instance._isClassic){
			// Outside classic mode the coin effect prefab is loaded from Resources, replacing any
			// inspector value.
			_coinRainPrefab = Resources.Load(GameSettings.instance._footprint.coinFountain) as GameObject;
		}
		
		DoneLoading();
	}

	protected override void BeforeShow()
	{
		base.BeforeShow();

		if (AudioPlayer.instance._globalAudio._jackpotWinner != null)
		{
			AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._jackpotWinner);

            GenericBigWinSounds.RangedSound[] bigWinSounds = AudioPlayer.instance._globalAudio._rangedBigWinSounds;
            if(bigWinSounds != null && bigWinSounds.Length > 0)
            {
                // Plays the last ranged big-win sound; the callback keeps its AudioSource so
                // BeforeClose can stop it.
                GenericBigWinSounds.RangedSound bigWinSound = bigWinSounds[bigWinSounds.Length - 1];
                if (bigWinSound != null && bigWinSound._clip != null)
                {
                    AudioPlayer.instance.PlaySoundEffect(bigWinSound._clip, 2, 1, delegate(AudioSource source){_winTune = source;});
                }
            }
		    
		}

		if (_coinRainPrefab != null)
		{
			_coinRain = Instantiate(_coinRainPrefab);
			_coinRain.transform.position = new Vector3(transform.position.x, 0f, 0f);
		}
	}

	protected override void AfterShow()
	{
		base.AfterShow();
		StartCoroutine(ForceShow());
	}

	protected override void BeforeClose()
	{
		base.BeforeClose();
		// Passing 0 clears the manager's win flag so prize-pool updates resume.
		JackpotCounterManager.instance.SetWin(_tournamentKey, 0);
		CreditBalance.instanceTotalCredits.StopCreditsAnimation();
		if (_winTune != null)
		{
			_winTune.Stop();
		}

		if (_coinRain != null)
		{
			Destroy(_coinRain);
		}
	}

	protected override bool Advance()
	{
		// While the hold lasts, reports true without asking the base window.
		return _forceOpen || base.Advance();
	}

	IEnumerator ForceShow()
	{
		yield return new WaitForSeconds(_forceOpenSeconds);

		_forceOpen = false;
		_closeButton.SetActive(true);
	}
}
