/*
 * Animates a TextMeshPro number counting up from 0 to a target. StartCounting sets the target and
 * delay, and Update waits out the delay, then lerps across 1.5 s of accumulated time, either
 * smoothly or in jumps the length of a classic coin sound. A counting sound starts when counting
 * begins and fades out when the target is reached or the object is destroyed.
 */
using UnityEngine;

public class BonusAmountCounter : MonoBehaviour
{

    private bool _startCounting = false;
    private float _maxAmt = 0;
    private float _currentAmt = 0;
    private float _delay = 0;
    private float _delayTimer = 0;
    /// <summary>
    /// Total count duration: at _countTimer 0.75 the text shows half the target.
    /// </summary>
    private float _finishCountTimer = 1.5f;
    private float _countTimer = 0;
    bool _stepped = false;
    /// <summary>
    /// Time gathered since the last stepped advance; _countTimer moves only after this passes the
    /// coin-sound length, so the text changes in jumps.
    /// </summary>
    float _steppedDelta = 0f;
    AudioSource _counterSound;

	void Update()
	{
		if (this._startCounting)
		{
            if (this._delayTimer >= this._delay)
            {
                if (this._currentAmt < this._maxAmt)
                {
                    if (this._counterSound == null) {
                        AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._dailyBonusCounter, sourceCb: (AudioSource aSrc) => {
                            this._counterSound = aSrc;
                        });
                    }
                    // This uses the timer before this frame's increment, so the first counting
                    // frame shows 0.
                    this._currentAmt = Mathf.Lerp(0, this._maxAmt, this._countTimer / this._finishCountTimer);
                    if (_stepped) {
                        this._steppedDelta += Time.deltaTime;
                        if (this._steppedDelta > AudioPlayer.CLASSIC_COIN_SOUND_LENGTH) {
                            this._countTimer += this._steppedDelta;
                            this._steppedDelta = 0f;
                        }
                    }
                    else {
                        this._countTimer += Time.deltaTime;
                    }
                    if (this._currentAmt >= this._maxAmt)
                    {
                        this._currentAmt = this._maxAmt;
                        if(this._counterSound != null) {
                            AudioPlayer.instance.FadeAudioSource(this._counterSound, 0f, looping: true);
                            this._counterSound = null;
                        }
                        this._startCounting = false;
                    }

                    this.GetComponent<TMPro.TextMeshProUGUI>().text = this._currentAmt.ToString("N0");
                }
            }
            else
            {
                this._delayTimer += Time.deltaTime;
            }
		}
	}

    public void StartCounting(float maxAmt, float delay, bool stepped = false)
    {
        if (maxAmt > 0) {
            this._maxAmt = maxAmt;
            // Every requested delay gets an extra 0.2 s.
            this._delay = delay + 0.2f;
            this._startCounting = true;
            this._stepped = stepped;
            this._steppedDelta = 0f;
        }
        else {
            // A zero or negative target blanks the text and does not start counting.
            this.GetComponent<TMPro.TextMeshProUGUI>().text = string.Empty;
        }
    }

    /// <summary>
    /// Fades the looping sound if the object is destroyed before the count finishes.
    /// </summary>
    void OnDestroy() {
        if (this._counterSound != null) {
            AudioPlayer.instance.FadeAudioSource(this._counterSound, 0f, looping: true);
            this._counterSound = null;
        }
    }
}
