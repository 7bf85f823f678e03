/*
 * Shows two kinds of win feedback. The ShowWinAmount overloads all end in the
 * three-argument-position version. That version spawns a prefab labelled "+amount", stretches its
 * particle systems to fit the text, moves it into place, fades the label, and then destroys it.
 * ShowRandom runs a coroutine on the scene label: it picks a random phrase and colour pair, resets
 * the label's transform, plays a random entrance, holds for two seconds, plays a random exit, and
 * hides the label. Awake assigns the static instance, so the last object to wake is the one other
 * code reaches.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class RegularWinMessages : MonoBehaviour
{
    /// <summary>
    /// Estimates each character's width from the font size. For example, font size 40 gives 40 ×
    /// 0.075 / 2 = 1.5 per character.
    /// </summary>
    public const float _magicTextMultiplier = 0.075f;

    /// <summary>
    /// Label that ShowRandom shows and hides; Awake caches its transform and resting position.
    /// </summary>
    public TextBoxProxy _text;
    /// <summary>
    /// Receives the two gradient colours and the alpha tweens in ShowRandom.
    /// </summary>
    public tk2dTextMesh _textMesh;
    
    /// <summary>
    /// One pair is picked at random on each ShowRandom call when the list is set.
    /// </summary>
    public List<GradientColor> _textColors;
    /// <summary>
    /// Prefab cloned by ShowWinAmount; its TextBoxProxy gets the amount text, and any child
    /// particle systems are stretched and later stopped.
    /// </summary>
    public Transform _winAmountPrefab;

    public static RegularWinMessages instance;

    /// <summary>
    /// Random.Range with an int maximum excludes the maximum, so each of the eight phrases can be
    /// picked.
    /// </summary>
    string[] winTexts = new[] 
    {
        "You did it!",
        "Good job!",
        "Well done!",
        "Super",
        "Exellent!",
        "Awesome!",
        "Great",
        "Insane"
    };

    [System.Serializable]
    public struct GradientColor {
        public Color color1;
        public Color color2;
    }
    
    Transform _textTransform;
    /// <summary>
    /// Resting world position; the entrance moves start from here, and the bounce entrance returns
    /// here.
    /// </summary>
    Vector3 _targetPos;

    void Awake()
    {
        instance = this;
        if (_text != null)
        {
            _textTransform = _text.transform;
            _targetPos = _textTransform.position;
            // Stays hidden until ShowRandom turns it on.
            _text.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Spawns the popup at the credit balance text box, shifted by -550 along z.
    /// </summary>
    public void ShowWinAmount(double amount,float particleDestroyTime=1.6f,float destroyTime=1.0f)
    {
        CreditBalance creditBalance = LobbyTopBar.instance._creditBalance;
        ShowWinAmount(amount,creditBalance._textBox.transform.position + new Vector3(0f,0f,-550f),destroyTime,1);
    }

    /// <summary>
    /// Uses a default offset of 200 units straight down.
    /// </summary>
    public void ShowWinAmount(double amount, Vector3 spawnPosition, float particleDestroyTime = 1.6f, float destroyTime = 1.0f)
    {
        ShowWinAmount(amount, spawnPosition, new Vector3(0f, -200f, 0f), particleDestroyTime, destroyTime);
    }

    /// <summary>
    /// HOTween.From with a relative property starts the clone at spawnPosition + delta and eases it
    /// back to spawnPosition over 2 seconds. With the default delta, it rises 200 units into place.
    /// </summary>
    public void ShowWinAmount(double amount, Vector3 spawnPosition, Vector3 delta, float particleDestroyTime = 1.6f, float destroyTime = 1.0f)
    {
        if(_winAmountPrefab != null)
        {
            Transform tempText = Instantiate(_winAmountPrefab, spawnPosition, Quaternion.identity) as Transform;
            if (tempText != null)
            {
                TextBoxProxy label = tempText.GetComponent<TextBoxProxy>();
                if (label != null)
                {
                    // "N0" rounds to a whole number and adds group separators by the current
                    // culture, so 1234.6 becomes "+1,235" under en-US.
                    label.text = "+" + amount.ToString("N0");
                }

                // Width is the character count times half a scaled font size. "+1,235" is 6
                // characters, so at font size 40 it gives 6 × 1.5 = 9 as the x scale of each
                // particle system.
                float textLength = label.text.Length * ((label._tmpro.fontSize * _magicTextMultiplier) / 2f);

                ParticleSystem[] particles = tempText.GetComponentsInChildren<ParticleSystem>();
                for (int i = 0; i < particles.Length; i++)
                {
                    particles[i].transform.localScale = new Vector3(textLength, 1f, 1f);
                }
                 // Particles stop on their own timer, separate from when the object is destroyed.
                 StartCoroutine(StopParticleTimer(particles, particleDestroyTime));
                // tweens
                HOTween.From(tempText, 2,
                        new TweenParms().Prop("localPosition", delta, true).Ease(EaseType.EaseOutCubic).
                        OnComplete(() =>
                {
                    // Destruction is queued destroyTime seconds after the 2-second move ends.
                    Destroy(tempText.gameObject, destroyTime);
                })
                    );

                // Two yoyo loops of 1 second: first from transparent white up to the label's
                // colour, then back, so the label is faded out when the move ends.
                HOTween.From(label, 1.0f,
                   new TweenParms().Prop("color", new Color(1,1,1,0)).Loops(2,LoopType.Yoyo).Ease(EaseType.EaseInOutQuint));
            }

        }
    }
    /// <summary>
    /// Each entry is null-checked, because Unity's == reports destroyed objects as null and the
    /// popup may be gone before the wait ends.
    /// </summary>
    public IEnumerator StopParticleTimer(ParticleSystem[] particles, float time)
    {
        yield return new WaitForSeconds(time);
        for (int i = 0; i < particles.Length; i++)
        {
            if (particles[i] != null)
            {
                particles[i].Stop();
            }
        }
    }

	/// <summary>
	/// Runs as a coroutine, so the caller is not held up by the waits.
	/// </summary>
	public void ShowRandom()
	{
		StartCoroutine(ShowRandomCor());
	}

	IEnumerator ShowRandomCor()
	{
		_text.gameObject.SetActive(true);
		string winText = winTexts[Random.Range(0, winTexts.Length)];
		_text.text = winText;

        if(_textColors != null)
        {
            GradientColor gradient = _textColors[Random.Range(0, _textColors.Count)];
            _textMesh.color = gradient.color1;
            _textMesh.color2 = gradient.color2;
        }

        // Clears any scale or position left by the previous run's exit tween or the bounce
        // entrance.
        _textTransform.localScale = Vector3.one;
        _textTransform.position = _targetPos;
        _textTransform.rotation = Quaternion.identity;

		AnimateInLabel();
		// The label stays up for 2 seconds; the 0.3-second exit tween then finishes within the
		// following 0.4-second wait before the label is hidden.
		yield return new WaitForSeconds(2f);
		AnimateOutLabel();

		yield return new WaitForSeconds(.4f);

        _text.gameObject.SetActive(false);
	}

	void AnimateInLabel()
	{
		float speed = 0.3f;
		int moveTypes = 5;
		// Gives a value from 0 to 4, each with its own case.
		int rand = Random.Range(0, moveTypes);
		
		switch(rand)
		{
			default:
			case 0:
				// Drops the label 200 units, then bounces it back up to the resting position.
				_textTransform.position += new Vector3(0, -200, 0);
				HOTween.To(_textTransform, speed, new TweenParms().Prop("position", _targetPos).
				           Ease(EaseType.EaseOutBounce));
				break;
			case 1:
				_textTransform.localScale = Vector3.zero;
				HOTween.To(_textTransform, speed, new TweenParms().Prop("localScale", Vector3.one).Ease(EaseType.EaseOutBounce));
				break;
			case 2:
				// Starts three times larger and bounces down to normal size.
				_textTransform.localScale = new Vector3(3f, 3f, 3f);
				HOTween.To(_textTransform, speed, new TweenParms().Prop("localScale", Vector3.one).Ease(EaseType.EaseOutBounce));
				break;
            case 3:
                // Both gradient colours are set to zero alpha, then tweened back to their original
                // values.
                Color originalColor = _textMesh.color;
                Color originalColor2 = _textMesh.color2;
                Color lerped = _textMesh.color;
                lerped.a = 0f;
                Color lerped2 = _textMesh.color2;
                lerped2.a = 0f;
                _textMesh.color = lerped;
                _textMesh.color2 = lerped2;
                HOTween.To(_textMesh, speed, new TweenParms().Prop("color", originalColor).Ease(EaseType.Linear));
                HOTween.To(_textMesh, speed, new TweenParms().Prop("color2", originalColor2).Ease(EaseType.Linear));
                
                break;
            case 4:
                _textTransform.localScale = Vector3.zero;
                HOTween.To(_textTransform, speed, new TweenParms().Prop("localScale", Vector3.one).Ease(EaseType.EaseOutBounce));
                break;

		}
	}

	void AnimateOutLabel()
	{
		float speed = 0.3f;
		int moveTypes = 2;
		// Gives 0 or 1: shrink to nothing, or fade both gradient colours out.
		int rand = Random.Range(0, moveTypes);
		
		switch(rand)
        {
            default:
            case 0:
                HOTween.To(_textTransform, speed, new TweenParms().Prop("localScale", Vector3.zero).Ease(EaseType.Linear));
                break;
            case 1:
                Color lerped = _textMesh.color;
                lerped.a = 0f;
                Color lerped2 = _textMesh.color2;
                lerped2.a = 0f;
                // Only alpha changes; the hue stays as it was during the fade.
                HOTween.To(_textMesh, speed, new TweenParms().Prop("color", lerped).Ease(EaseType.Linear));
                HOTween.To(_textMesh, speed, new TweenParms().Prop("color2", lerped2).Ease(EaseType.Linear));
                break;
		}
	}

}
