/*
 * Plays a jackpot celebration built from a set of sprite symbols, fireworks, particle systems and
 * text boxes assigned in the inspector. Awake hides the text objects, records each symbol's local
 * position, shrinks every symbol to zero scale and gives each its own material copy that uses the
 * highlight shader and mask. The helper methods build HOTween parameter sets for growing,
 * spinning, pulling a symbol toward the second symbol and moving it to a given end position. Play
 * stores a completion callback and starts the coroutine. AnimateSymbolHighlight scrolls a
 * material's shader values each frame while _animateSymbolHighlights stays true, and OnDestroy
 * destroys the material copies.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween;
using Holoville.HOTween.Plugins;

public class JackpotEffect : MonoBehaviour
{
    public tk2dSprite[] _jackpotSymbols;

    public float _startTweenDelay;
    public float _rotationAngles;
    public float _startScaleTime;
    public float _startRotationTime;
    public float _jackpotSymbolHighlightTime;
    public float _pullIntoCenterTime;

    public bool _displayJackpotSymbolsAtEnd;

    public float _explosionTime;

    public ParticleSystem[] _leftFireworks;
    public ParticleSystem[] _rightFireworks;

    public ParticleSystem _explosionEffect;

    public bool _playOnStart;
    public bool _animateSymbolHighlights = true;

    public Shader _shader;
    public Texture _mask;

    public TripleTextBox _newWinnerTripleText;
    public AnimationCurve _tripleTextFlyInCurve;
    public float _tripleTextFlyInTime;
    public float _tripleTextFlyOutTime;
    public float _tripleTextShowTime;

    public float _sinWaveAnimateDistance;
    public TripleTextBox _newWinnerNameTripleText;
    public SinWaveTextEffect _sinWaveText;

    public ParticleSystem[] _jackpotStarburstParticles;

    /// <summary>
    /// Local positions captured in Awake, indexed the same way as _jackpotSymbols.
    /// </summary>
    protected Vector3[] _originalPositions;
    protected Vector3 _originalTripleTextPosition;
    protected System.Action _doneCb;
    /// <summary>
    /// Material copies made in Awake; entry i belongs to _jackpotSymbols[i] and is destroyed in
    /// OnDestroy.
    /// </summary>
    protected Material[] _symbolHighlightsMats;
    
    void Awake()
    {
        _sinWaveText.gameObject.SetActive(false);
        // Read before the object is deactivated, so it holds the position set in the scene.
        _originalTripleTextPosition = _newWinnerTripleText.transform.localPosition;
        _newWinnerTripleText.gameObject.SetActive(false);
        _newWinnerNameTripleText.gameObject.SetActive(false);

        _originalPositions = new Vector3[_jackpotSymbols.Length];
        for(int i = 0; i < _originalPositions.Length; i++)
        {
            _originalPositions[i] = _jackpotSymbols[i].transform.localPosition;
        }

        for(int i = 0; i < _jackpotSymbols.Length; i++)
        {
            // Zero scale hides each symbol until a tween such as the one from GetScaleParams grows
            // it back to 1.
            _jackpotSymbols[i].transform.localScale = Vector3.zero;
        }

        //Create one material per JP symbol to animate its highlight.
        int numSymbolMats = _jackpotSymbols.Length;
        _symbolHighlightsMats = new Material[ numSymbolMats ];
        for ( int i=0;i<numSymbolMats;++i )
        {
            Renderer currSpriteRenderer = _jackpotSymbols[i].GetComponent<Renderer>();
            // Copying sharedMaterial keeps later _ScrollU and _ColorScroll changes on this symbol
            // only, instead of every renderer sharing the original material.
            Material matInstance = new Material(currSpriteRenderer.sharedMaterial);
            // DontSave keeps the runtime copy out of the scene and out of automatic unloading, so
            // OnDestroy has to destroy it.
            matInstance.hideFlags = HideFlags.DontSave;
            matInstance.shader = _shader;
            matInstance.SetTexture("_MaskTex",_mask);

            _symbolHighlightsMats[i] = matInstance;

            currSpriteRenderer.sharedMaterial = _symbolHighlightsMats[i];
            _jackpotSymbols[i].SetUv2 = true;
        }
    }

    void Start()
	{
        if (_playOnStart)
        {
            StartCoroutine(PlayCor(1.0f, "Blah blah", "Test", "123,456,789"));
        }
	}

    TweenParms GetExplosionMovementParams(Vector3 endPos)
    {
        TweenParms moveParams = new TweenParms();
        moveParams.Prop("localPosition", endPos);
        moveParams.Prop("localScale", new Vector3(1.0f, 1.0f, 1.0f));

        // Picks a random spin of 360 to 1000 degrees around Z; Beyond360 makes the tween turn
        // through the full angle instead of taking the shortest path.
        PlugQuaternion quat = new PlugQuaternion(new Vector3(0, 0, Random.Range(360.0f, 1000.0f)));
        quat.Beyond360(true);
        moveParams.Prop("rotation", quat);
        moveParams.Ease(EaseType.Linear);

        return moveParams;
    }

    TweenParms GetMoveToCenterParams(float rotationAngle)
    {
        TweenParms moveParams = new TweenParms();
        // The target is read when the parameters are built, not when the tween runs, and needs at
        // least two symbols.
        Vector3 pos = _jackpotSymbols[1].transform.localPosition;
        moveParams.Prop("localPosition", pos);
        moveParams.Prop("localScale", new Vector3(0.5f, 0.5f, 1.0f));

        PlugQuaternion quat = new PlugQuaternion(new Vector3(0, 0, rotationAngle));
        moveParams.Prop("rotation", quat);

        moveParams.Ease(EaseType.EaseOutQuart);

        return moveParams;
    }

    TweenParms GetScaleParams(float delay = 0)
    {
        TweenParms scaleParams = new TweenParms();
        scaleParams.Prop("localScale", new Vector3(1, 1, 1));
        scaleParams.Ease(EaseType.EaseOutQuad);

        // A delay of zero or less adds no Delay call.
        if (delay > 0)
        {
            scaleParams.Delay(delay);
        }

        return scaleParams;
    }

    TweenParms GetRotationParams(float delay = 0)
	{
		TweenParms rotParams;

		rotParams = new TweenParms();

		// With Beyond360, a _rotationAngles of 720 spins two full turns.
		PlugQuaternion quat = new PlugQuaternion(new Vector3(0, 0, _rotationAngles));
		quat.Beyond360(true);
		rotParams.Prop("rotation", quat);
		rotParams.Ease(EaseType.EaseOutCubic);

		if(delay > 0)
		{
			rotParams.Delay(delay);
		}

		return rotParams;
	}

    public void Play(float delay, string firstText, string winnerName, string winningsAmount, System.Action doneCb)
    {
        _doneCb = doneCb;
        StartCoroutine( PlayCor(delay,firstText,winnerName,winningsAmount) );
    }

    IEnumerator PlayFireworks(float time, float timeBetweenFireworks = 0.25f)
    {
        // Alternates left firework j and right firework j with a gap between each, checking the
        // end time after every wait; _rightFireworks needs at least as many entries as
        // _leftFireworks. With time 1 and a gap of 0.25, about four fireworks play.
        float endTime = Time.time + time;

        while (Time.time < endTime)
        { 
            for (int j = 0; j < _leftFireworks.Length; j++)
            {
                _leftFireworks[j].Play();
                yield return new WaitForSeconds(timeBetweenFireworks);
                if (Time.time >= endTime) { yield break; }

                _rightFireworks[j].Play();
                yield return new WaitForSeconds(timeBetweenFireworks);
                if (Time.time >= endTime) { yield break; }
            }
        }
    }

	IEnumerator PlayCor(float delay, string firstText, string winnerName, string winningsAmount)
	{
		// A delay of 1.0 waits 0.8 seconds.
		yield return new WaitForSeconds(delay-0.2f);
    }

    protected IEnumerator AnimateSymbolHighlight( Material mat, float offset, bool animateColorScroll = true, float scrollModifier = -0.6f )
    {
        // Setting the flag false while this runs ends every running highlight loop after its
        // current frame.
        _animateSymbolHighlights = true;

        // _ScrollU starts at 0.6 + offset and moves by scrollModifier per second; with offset 0
        // and the default -0.6 it reaches 0 after one second.
        float currValue = 0.6f + offset;
        float colorScrollT = 0;

        mat.SetFloat ("_ColorScroll", colorScrollT);

        while( _animateSymbolHighlights == true )
        {
            // When animateColorScroll is false, _ColorScroll stays at the 0 set above.
            colorScrollT += Time.deltaTime;

            mat.SetFloat ("_ScrollU", currValue);

            if( animateColorScroll == true )
            {
                mat.SetFloat ("_ColorScroll", colorScrollT);
            }

            currValue += (Time.deltaTime * scrollModifier);
            yield return 0;
        }
    }

    void OnDestroy()
    {
        //Cleanup the dynamically created materials...
        if( _symbolHighlightsMats != null )
        {
            for( int i=0,iLen=_symbolHighlightsMats.Length; i < iLen; ++i )
            {
                Material currMat = _symbolHighlightsMats[i];
                if( currMat !=null )
                {
                    Destroy(currMat);
                    // Clearing the slot makes a second pass skip the already destroyed material.
                    _symbolHighlightsMats[i] = null;
                }
            }
        }
    }

    
};
