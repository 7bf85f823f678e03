/*
 * Runs the lights bonus wheel from intro to free-games hand-off. Awake makes two scene copies of
 * the selection ray, reads the free-spin and bonus-symbol counts from the slot machine model and
 * starts IntroSequence. Start builds the wheel model from the weights text and reports its total
 * winnings. IntroSequence fades in the background and one prize view per model prize, plays the
 * explanation texts and then starts Spin; SkipToSpin can cut in at any point, completing pending
 * tweens and building missing prize views before starting Spin itself. Spin lands a moving
 * highlight on each winning selection and adds up the prizes, and EndSequence shows the totals and
 * free games before calling Hide.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Spine;
using TMPro;

[RequireComponent(typeof(LightsBonusSounds))]
public class LightsWheelSelection : MonoBehaviour, iWindow
{
    /// <summary>
    /// Full laps the highlight must make before it may begin slowing down; Spin compares its step
    /// count against positions times this value.
    /// </summary>
    public int _fastLoopsToComplete = 2;
    /// <summary>
    /// Base seconds per highlight step, scaled by waitMod in Spin (0.08 × 0.75 = 0.06 s per step);
    /// slow devices use 0.1 instead.
    /// </summary>
    public float _spinStartSpeed = 0.08f;

    public GameObject _bonusGameMain;
    public GameObject _clickThroughButton;

    [Header("Intro Sequence")]
    public ParticleSystem[] _startEffectParticles;
    public TextMeshPro _bonusText;

    [Header("Explanation Text")]
    public Transform _explanationTextParent;
    public Transform _subTextsParent;
    public Transform _bonusTitleText;
    public TextMeshPro _bonusSymbolsTotalText;
    public TextMeshPro _spinTotalText;
    public TextMeshPro _freeSpinsTotalText;
    public SpriteRenderer _blackHaze;
    int _totalSpins;
    int _totalFreeSpins;
    int _totalSymbols;
    /// <summary>
    /// Authored haze alpha, captured in Awake so ResetSpinStartTexts can restore it after Spin
    /// fades the haze to zero; without it, the next From() fade-in would run from 0 to 0.
    /// </summary>
    float _blackHazeActiveAlpha;
    /// <summary>
    /// Intro tweens that SkipToSpin completes; the background fade's OnComplete empties the list,
    /// which ends SkipToSpin's intro-reset branch.
    /// </summary>
    List<Tweener> _introTweens;
    List<Tweener> _explanationTextTweens;

    [Header("Spin Sequence Texts")]
	public Transform _spinTextsParent;
    public TextMeshPro _startText;
	public TextMeshPro _spinsRemainingNumberText;
    public TextMeshPro _spinsRemainingText;

    [Header("Spin Sequence")]
    public SelectionRayParticles _selectionRayParticle;
    /// <summary>
    /// Cloned from the already-hidden ray instance in Awake; Spin only ever switches it off.
    /// </summary>
    SelectionRayParticles _leadingSelectionRayParticle;
	public Transform _winningSelectionParticles;
    public Transform[] _selectionPrizePositions;
	public SkeletonAnimation _centerObject;
	public SpriteRenderer _background;
    public SpriteRenderer _prizeFrame;
	public LightsSelectionPrize _highPrizePrefab;
    public LightsSelectionPrize _mediumPrizePrefab;
    public LightsSelectionPrize _lowPrizePrefab;
    public LightsSelectionPrize _pinkPrizePrefab;
    public LightsSelectionPrize _yellowPrizePrefab;
    public LightsSelectionPrize _bluePrizePrefab;
    public LightsSelectionPrize _greenPrizePrefab;
    /// <summary>
    /// Duration of each prize view's fade-in, also used as the wait after the last one starts.
    /// </summary>
    float _prizeTweenAnimTime = 1f;
    public TextAsset _weights;
	public FCSoundClip _centerObjectSound;
	public Transform _centerObjectTexts;
	public TextMeshPro _totalWinText;
    public Transform _centerVfx;
    /// <summary>
    /// Held through the callback so SkipToSpin can stop the voice line; the intro clears it once
    /// the line has had time to finish.
    /// </summary>
    AudioSource _youWonXSelectionsAndXFreeSpinsSource;
    /// <summary>
    /// Held so SkipToSpin or the intro can fade the twinkle out.
    /// </summary>
    AudioSource _twinkleSource;
    /// <summary>
    /// Static; SkipToSpin fades it out while it is set, and the intro clears it once the prize
    /// views have faded in.
    /// </summary>
    public static AudioSource _entranceBgmSource;
	List<Tweener> _prizeTweens;

    [Header("End Sequence")]
    public Transform _explanationWithSymbolTexts;
    public TextBoxProxy[] _explanationTexts;
    public SpriteRenderer _bonusSymbol;
    public Transform _freeGamesTextsParent;
    public TextMeshPro _freeGamesTotalText;
    public TextMeshPro _freeGamesText;
    public TextMeshPro _freeGamesStartText;
    public SpriteRenderer _blackBackground;

    public bool _useStaticRayColors;
    public bool _dontHighlightPrizeDuringSpin;

    /// <summary>
    /// Handle for the running intro so SkipToSpin can stop it before it starts a second Spin;
    /// cleared when the intro hands off to Spin.
    /// </summary>
    Coroutine _introCor;
    LightsWheelSelectionModel _model;
    /// <summary>
    /// Index i holds the view for model prize i, parented to position i; Spin reaches views by
    /// position index.
    /// </summary>
    LightsSelectionPrize[] _prizeViews;
	/// <summary>
	/// Running sum of landed prizes, shown in the centre total text with thousands separators.
	/// </summary>
	float _currentWinnings;
    bool _shown;

    AudioPlayerGlobalAudio _globalAudio;
    LightsBonusSounds _sounds;

    /// <summary>
    /// Raised once from Start with the model's total, so only listeners attached before Start hear
    /// it.
    /// </summary>
    public System.Action<float> OnSpinResultsCalculated;

    void Awake()
    {
        // Replaces the prefab reference with a hidden scene instance at this object's origin.
        _selectionRayParticle = Instantiate(_selectionRayParticle);
        _selectionRayParticle.transform.SetParent(transform);
        _selectionRayParticle.transform.localPosition = Vector3.zero;
        _selectionRayParticle.gameObject.SetActive(false);

        // Copies the instance made above rather than the prefab, so this one also starts inactive.
        _leadingSelectionRayParticle = Instantiate(_selectionRayParticle);
        _leadingSelectionRayParticle.transform.SetParent(transform);
        _leadingSelectionRayParticle.transform.localPosition = Vector3.zero;

        _totalFreeSpins = SlotMachine.instance._model._numFreeSpins;
        // Takes the count from the first free-spins payline, so that list must hold at least one
        // entry.
        _totalSymbols = SlotMachine.instance._model._currentSpinResultSummary._freeSpinsPaylines[0]._count;
        
        _globalAudio = AudioPlayer.instance._globalAudio;
        _sounds = GetComponent<LightsBonusSounds>();

        _blackHazeActiveAlpha = _blackHaze.color.a;

        // The coroutine runs until its first wait and reaches _model only after several seconds,
        // by which time Start has built it.
        _introCor = StartCoroutine(IntroSequence());
    }

    void Start()
    {
        // The parsed model's prizes and winning selections drive every later step.
        _model = new LightsWheelSelectionModel(_weights.text);

        if (OnSpinResultsCalculated != null)
        {
            OnSpinResultsCalculated(_model._totalWinnings);
        }

        // One spin per winning selection; this count also indexes the spin-count voice arrays, so
        // they need at least this many entries.
        _totalSpins = _model._winningSelections.Length;

        // Prize i sits at position i, so prizes past the position count have no slot; this case
        // only logs and carries on.
        int modelPrizesLength = _model._prizes.Length;
        if (modelPrizesLength > _selectionPrizePositions.Count())
        {
            FC.Debug.LogError("LightsWheelSelection.Awake: Only " + _selectionPrizePositions.Count() + " prizes are currently supported. Adjust weight file or add more positions to the prefab.");
        }
    }

    public void Show()
    {
        gameObject.SetActive(true);
        _shown = true;
    }

    public void Hide()
    {
        // Turns the reels back on, since the intro and SkipToSpin hide them.
        Reel3dManager.instance.gameObject.SetActive(true);
        gameObject.SetActive(false);
        _shown = false;
    }

    IEnumerator IntroSequence()
    {
        _introTweens = new List<Tweener>();

        _centerObject.gameObject.SetActive(false);
        _background.gameObject.SetActive(false);

        _bonusText.gameObject.SetActive(true);
        // From() animates alpha from 0 up to the text's current alpha over 0.5 s.
        _introTweens.Add(DOTween.ToAlpha(() => _bonusText.color, x => _bonusText.color = x, 0, 0.5f).From());

        AudioPlayer.instance.PlaySoundEffect(_globalAudio._lights_VO_bonus, 0f, 1f);
        yield return new WaitForSeconds(1f);

        int totalParticles = _startEffectParticles.Length;
        for (int i = 0; i < totalParticles; i++)
        {
            _startEffectParticles[i].gameObject.SetActive(true);
        }
        yield return new WaitForSeconds(1.7f);

        Tweener t = UITools.TweenTextOutLeft(_bonusText.transform, 1f, 0f, delegate() { _bonusText.gameObject.SetActive(false); });
        _introTweens.Add(t);

        _background.gameObject.SetActive(true);
        // Three-second background fade-in; when it finishes, the start particles are hidden and
        // _introTweens is emptied.
        t = DOTween.ToAlpha(() => _background.color, x => _background.color = x, 0, 3f).From().OnComplete(() =>
        {
            for (int a = 0; a < totalParticles; a++)
            {
                _startEffectParticles[a].gameObject.SetActive(false);
            }

            _introTweens.Clear();
        });
        _introTweens.Add(t);

        if (_prizeFrame != null)
        {
            _prizeFrame.gameObject.SetActive(true);
            t = DOTween.ToAlpha(() => _prizeFrame.color, x => _prizeFrame.color = x, 0, 3f).From();
            _introTweens.Add(t);
        }

        // Stops new particles but leaves the objects active so live particles play out until the
        // background fade finishes.
        for (int i = 0; i < totalParticles; i++)
        {
            _startEffectParticles[i].enableEmission = false;
        }

        yield return new WaitForSeconds(1.2f);

        Reel3dManager.instance.gameObject.SetActive(false);
        _centerObject.gameObject.SetActive(true);

        AudioPlayer.instance.PlaySoundEffect(_centerObjectSound, 0f, 1f);
        MusicController.instance.Play(_sounds._bonusBgm, false, 0, 100);

        _prizeTweens = new List<Tweener>();
        // _model is set by Start, which has run during the waits above.
        int totalPrizes = _model._prizes.Length;
        _prizeViews = new LightsSelectionPrize[totalPrizes];

        // Staggers the fade-ins so all of them start within 0.5 s; for example 10 prizes start
        // 0.05 s apart.
        float pauseBetweenSelectionTween = 0.5f / totalPrizes;
        for (int i = 0; i < totalPrizes; i++)
        {
            LightsWheelSelectionModel.LightSelectionPrizeData prizeModel = _model._prizes[i];
            LightsSelectionPrize prefab = GetPrefabForType(prizeModel._type);

            // The view keeps the prize value so Spin can add it to the total when it lands there.
            _prizeViews[i] = Utils.InstantiateAsChild(prefab.transform, _selectionPrizePositions[i]).GetComponent<LightsSelectionPrize>();
            _prizeViews[i]._prize = prizeModel._value;

            t = _prizeViews[i].TweenAlpha(_prizeTweenAnimTime);
            _prizeTweens.Add(t);
            yield return new WaitForSeconds(pauseBetweenSelectionTween);
        }

        yield return new WaitForSeconds(_prizeTweenAnimTime);

        for (int i = 0; i < totalPrizes; i++)
        {
            t = _prizeViews[i].FadeToNormalColor(0.5f);
            _prizeTweens.Add(t);
        }

        // Waits 1.5 s plus the fade time, 2.5 s with the default, before the explanation texts.
        yield return new WaitForSeconds(1.5f + _prizeTweenAnimTime);
        _entranceBgmSource = null;
        _prizeTweens.Clear();

        _explanationTextTweens = new List<Tweener>();
        _explanationTextParent.gameObject.SetActive(true);
        // Counts come from Awake (symbols, free spins) and Start (spins).
        _bonusSymbolsTotalText.text = _totalSymbols.ToString();
        _freeSpinsTotalText.text = _totalFreeSpins.ToString();
        _spinTotalText.text = _totalSpins.ToString();

        t = UITools.TweenTextInFromRight(_bonusTitleText.transform, 1f, 0f);
        _explanationTextTweens.Add(t);

        AudioPlayer.instance.PlaySoundEffect(_sounds._bonusPrizeSelectionVO, 0, 1f);

        _blackHaze.gameObject.SetActive(true);
        t = DOTween.ToAlpha(() => _blackHaze.color, x => _blackHaze.color = x, 0f, 0.5f).From();
        _explanationTextTweens.Add(t);

        yield return new WaitForSeconds(1.5f);

        t = _bonusTitleText.transform.DOLocalMove(new Vector3(0, 180f, 0), 1f).SetEase(Ease.OutCubic);
        _explanationTextTweens.Add(t);

        t = _bonusTitleText.transform.DOScale(new Vector3(1f, 1f, 1f), 1f).SetEase(Ease.OutCubic);
        _explanationTextTweens.Add(t);
        
        _subTextsParent.gameObject.SetActive(true);

        // Voice line picked by spin count, for example 3 spins uses element 2.
        AudioPlayer.instance.PlaySoundEffect(_sounds._youWonXBonusSelectionAnd7FreeSpinsVO[_totalSpins - 1], 0, 1f, delegate(AudioSource s) 
        { 
            _youWonXSelectionsAndXFreeSpinsSource = s;
        });

        AudioPlayer.instance.PlaySoundEffect(_sounds._twinkle, 0, 1f, delegate(AudioSource s) {

            _twinkleSource = s;

        });

        t = UITools.TweenTextInFromRight(_subTextsParent.transform, 1f, 0f);
        _explanationTextTweens.Add(t);

        // By now the voice line is treated as finished, so SkipToSpin no longer stops it.
        yield return new WaitForSeconds(4.5f);
        _youWonXSelectionsAndXFreeSpinsSource = null;

        AudioPlayer.instance.FadeAudioSource(_twinkleSource, 0.5f, 0f);

        t = UITools.TweenTextOutLeft(_explanationTextParent, 1f, 0f, delegate()
        {
            _explanationTextParent.gameObject.SetActive(false);
            _explanationTextTweens.Clear();
        });
        _explanationTextTweens.Add(t);
        _twinkleSource = null;

        yield return new WaitForSeconds(1f);

        // Spin hides the click-through button as it starts, so SkipToSpin cannot be fired from it
        // after this hand-off.
        StartCoroutine(Spin());
        _introCor = null;
    }

    public void SkipToSpin()
    {
        // Hidden first so the skip cannot be triggered a second time.
        _clickThroughButton.gameObject.SetActive(false);

        // Runs only while the background fade has not yet finished; Kill with complete true jumps
        // each tween to its end values before removing it.
        if (_introTweens != null && _introTweens.Count > 0)
        {
            for (int i = 0; i < _introTweens.Count; i++)
            {
                DOTween.Kill(_introTweens[i], true);
            }

            for (int i = 0; i < _startEffectParticles.Length; i++)
            {
                _startEffectParticles[i].gameObject.SetActive(false);
            }

            _bonusText.gameObject.SetActive(false);
            _background.gameObject.SetActive(true);

            if (_prizeFrame != null)
            {
                _prizeFrame.gameObject.SetActive(true);
            }

            // Puts the scene in the state the intro would have reached.
            Reel3dManager.instance.gameObject.SetActive(false);
        }

        // Stopping the intro keeps it from later starting its own Spin alongside the one started
        // below.
        if (_introCor != null)
        {
            StopCoroutine(_introCor);
            _introCor = null;
        }

        if (_entranceBgmSource != null)
        {
            AudioPlayer.instance.FadeAudioSource(_entranceBgmSource, 0.3f, 0f);
        }

        if (_twinkleSource != null)
        {
            AudioPlayer.instance.FadeAudioSource(_twinkleSource, 0.3f, 0f);
        }

        if (_youWonXSelectionsAndXFreeSpinsSource != null)
        {
            _youWonXSelectionsAndXFreeSpinsSource.Stop();
        }

        // Restarts the bonus music, as the intro may have been cut before starting it.
        MusicController.instance.Play(_sounds._bonusBgm, false, 0, 100);

        _centerObject.gameObject.SetActive(true);

        // Moves the centre animation on track 0 to its end time, so it shows its final pose at
        // once.
        if (_centerObject.state != null)
        {
            TrackEntry centreObjectAnim = _centerObject.state.GetCurrent(0);
            if (centreObjectAnim != null)
            {
                centreObjectAnim.Time = centreObjectAnim.endTime;
            }
        }

        if (_prizeTweens != null && _prizeTweens.Count > 0)
        {
            for (int i = 0; i < _prizeTweens.Count; i++)
            {
                DOTween.Kill(_prizeTweens[i], true);
            }
        }

        // The intro may have stopped partway through creating views, so only empty slots are
        // filled; every view then gets SetPrizeForSpin.
        int totalPrizes = _model._prizes.Length;
        // Null when the skip came before the intro reached prize creation.
        if (_prizeViews == null)
        {
            _prizeViews = new LightsSelectionPrize[totalPrizes];
        }

        for (int i = 0; i < totalPrizes; i++)
        {
            if (_prizeViews[i] == null)
            {
                LightsWheelSelectionModel.LightSelectionPrizeData prizeModel = _model._prizes[i];
                LightsSelectionPrize prefab = GetPrefabForType(prizeModel._type);

                _prizeViews[i] = Utils.InstantiateAsChild(prefab.transform, _selectionPrizePositions[i]).GetComponent<LightsSelectionPrize>();
                _prizeViews[i]._prize = prizeModel._value;
            }
            _prizeViews[i].SetPrizeForSpin();
        }

        // Completing these tweens also runs their completion callbacks before the explanation
        // texts are hidden.
        if (_explanationTextTweens != null && _explanationTextTweens.Count > 0)
        {
            for (int i = 0; i < _explanationTextTweens.Count; i++)
            {
                DOTween.Kill(_explanationTextTweens[i], true);
            }

            _explanationTextParent.gameObject.SetActive(false);
        }

        StartCoroutine(Spin());
    }

    IEnumerator Spin()
    {
        _clickThroughButton.gameObject.SetActive(false);

        int startIndex = 0; // The position that will be selected first by the spin
		// Each pass is one selection: show the remaining count, play the start cue, run the
		// highlight until it stops on _model._winningSelections[i], then award that prize.
		for(int i = 0; i < _totalSpins; i++)
		{
            _spinTextsParent.gameObject.SetActive(true);
            // With 3 spins the passes show 3, 2 and 1, the last using the singular text.
            _spinsRemainingNumberText.text = (_totalSpins - i).ToString();
            _spinsRemainingText.text = (_totalSpins - i) == 1 ? "selection remaining" : "selections remaining";

            UITools.TweenTextInFromRight(_spinTextsParent, 1f, 0f);
            // Voice chosen by remaining count: 3 remaining plays element 2.
            AudioPlayer.instance.PlaySoundEffect(_sounds._selectionsRemainingVO[_totalSpins - i - 1], 0f, 1f);

            UITools.SetOrderInLayer(6, _centerObjectTexts.gameObject);

            // The haze may still be up from the intro; it is faded in only when hidden.
            if (!_blackHaze.gameObject.activeSelf)
            {
                _blackHaze.gameObject.SetActive(true);
                DOTween.ToAlpha(() => _blackHaze.color, x => _blackHaze.color = x, 0f, 0.5f).From();
            }

            yield return new WaitForSeconds(2f);

            AudioPlayer.instance.PlaySoundEffect(_sounds._startVO, 0, 1f);
            AudioPlayer.instance.PlaySoundEffect(_sounds._startBurst, 0, 1f);

            DOTween.ToAlpha(() => _startText.color, x => _startText.color = x, 0f, 1f);
            DOTween.ToAlpha(() => _blackHaze.color, x => _blackHaze.color = x, 0f, 0.5f);
            _startText.transform.DOScale(3f, 1f);

            UITools.TweenTextOutLeft(_spinsRemainingNumberText.transform, 1, 0f);
            // When the slide-out finishes, the texts are hidden and reset for the next pass.
            _spinsRemainingText.transform.DOMove(new Vector3(UITools._offScreenTextPosLeft.x, _spinsRemainingText.transform.position.y, _spinsRemainingText.transform.position.z), 1f).SetEase(Ease.OutCubic).OnComplete(() =>
            {
                _spinTextsParent.gameObject.SetActive(false);
                ResetSpinStartTexts();
            });
            yield return new WaitForSeconds(1f);

            int currentIndex = startIndex;
            int length = _selectionPrizePositions.Length;
            bool slowDown = false;
            float speed = _spinStartSpeed;
            float slowDownSpeedMod = 1.2f;
            float waitMod = 0.75f;
            // Slow devices use a longer base step, a gentler slowdown and no shortening of the
            // wait.
            if (Brain._slowDevice)
            {
                speed = 0.1f;
                slowDownSpeedMod = 1.1f;
                waitMod = 1f;
            }

            float totalPrizes = 0;
            bool firstPassComplete = false;

            AudioSource whooshSound = null;
            AudioPlayer.instance.PlaySoundEffect(_sounds._prizeSpinWhoosh, 0f, 1f, delegate(AudioSource aSrc)
            {
                whooshSound = aSrc;
            });

            // Each iteration lights one position, waits a step and moves on, wrapping with the
            // modulo below.
            while (true)
            {
                if (currentIndex >= 0 && currentIndex < length)
                {

                    _selectionRayParticle.SetUpSelectionRay(_prizeViews[currentIndex], speed, _useStaticRayColors);
                    _selectionRayParticle.gameObject.SetActive(true);
                    _prizeViews[currentIndex]._selectedGlow.gameObject.SetActive(true);
                    
                    _leadingSelectionRayParticle.gameObject.SetActive(false);

                    AudioPlayer.instance.PlaySoundEffect(_sounds._prizeSpinnerTones[currentIndex], 0f, 1f);

                    // The highlight must meet the winner twice after slowdown starts: the first
                    // meeting only sets the flag and the second stops it there.
                    if (slowDown && currentIndex == _model._winningSelections[i])
                    {
                        if (firstPassComplete)
                        {
                            // Holds on the winner for 0.5 s; currentIndex is left on the winning
                            // position for the award below.
                            yield return new WaitForSeconds(0.5f);
                            _selectionRayParticle.gameObject.SetActive(false);
                            _prizeViews[currentIndex]._selectedGlow.gameObject.SetActive(false);
                            break;
                        }
                        else
                        {
                            firstPassComplete = true;
                        }
                    }
                }
                else
                {
                    FC.Debug.LogError("LightsWheelSelection.Spin: prize index is fucked up!");
                    break;
                }

                int nextIndex = currentIndex + 1;
                nextIndex %= length;
                // Counts steps taken, compared against whole laps below.
                totalPrizes++;

                if (slowDown)
                {
                    // Step time grows geometrically while slowing: 0.08, 0.096, 0.115 seconds and
                    // so on.
                    speed *= slowDownSpeedMod;
                }
                
				// Waits frame by frame until speed × waitMod has passed, so each step lasts at
				// least one frame.
				float waitTime = 0;
				while(waitTime < speed * waitMod)
				{
					yield return null;
					waitTime += Time.deltaTime;
				}

                _selectionRayParticle.gameObject.SetActive(false);
                _prizeViews[currentIndex]._selectedGlow.gameObject.SetActive(false);

                // Slowdown starts once the fast laps are done and the highlight sits half a wheel
                // from the winner. With 8 positions, 2 laps and winner 3, it starts after step 16
                // or later when leaving position 7; it then passes 0–3 (flag set), goes round once
                // more and stops on 3.
                if (!slowDown && totalPrizes >= length * _fastLoopsToComplete && currentIndex == (_model._winningSelections[i] + length/2) %length)
                {
                    slowDown = true;
                    // The whoosh fades over 7 s while the highlight slows.
                    AudioPlayer.instance.FadeAudioSource(whooshSound, 7f, 0f, 0f, true);
                }

                currentIndex = nextIndex;
            }

            // currentIndex is the winning position here.
            Transform winParticles = Utils.InstantiateAsChild(_winningSelectionParticles, _selectionPrizePositions[currentIndex]);
            AudioPlayer.instance.PlaySoundEffect(_sounds._prizeSelectSound, 0, 1f);

            yield return new WaitForSeconds(2f);
            Destroy(winParticles.gameObject);
            _prizeViews[currentIndex]._vfxBehindText.SetActive(true);

            // A copy of the prize text is enlarged, then flies into the centre object, so the
            // view's own text stays in place.
            Transform bigPrizeTextCopy = Utils.InstantiateAsChild(_prizeViews[currentIndex]._prizeText.transform, _prizeViews[currentIndex].transform);
            _prizeViews[currentIndex]._vfxBehindText.SetActive(false);
            bigPrizeTextCopy.DOScale(3, 1f);
            UITools.SetOrderInLayer(110, bigPrizeTextCopy.gameObject);

            yield return new WaitForSeconds(1f);

            // Added before the fly-in tween, which shows the updated total when it arrives.
            _currentWinnings += _prizeViews[currentIndex]._prize;

            bigPrizeTextCopy.DOScale(0f, 1.0f).SetEase(Ease.InBack);
            DOTween.To(() => bigPrizeTextCopy.position, x => bigPrizeTextCopy.position = x, _centerObject.transform.position, 1.0f).SetEase(Ease.InBack).OnComplete(() =>
            {
                AudioPlayer.instance.PlaySoundEffect(_sounds._prizeWinSound, 0f, 1f);
                _centerObjectTexts.gameObject.SetActive(true);
                _totalWinText.text = _currentWinnings.ToString("N0");
                _totalWinText.transform.DOPunchScale(new Vector3(1.5f, 1.5f, 1.5f), 0.5f, 0, 0f);
                _prizeViews[currentIndex]._vfxBehindText.SetActive(false);
                Destroy(bigPrizeTextCopy.gameObject);
            });

            currentIndex++; // Increment the next selection part so that the subsequent wheel spins begin from different locations
			currentIndex %= length;	// Loop around if needed
            // With 8 positions and a win on 7, the next spin starts at 0.
            startIndex = currentIndex;

			yield return new WaitForSeconds(3f);
		}

        // Starts only after every selection has been awarded.
        StartCoroutine(EndSequence());
	}

    IEnumerator EndSequence()
    {
        // Brings the haze back and enlarges and raises the centre total for the final reveal.
        _blackHaze.gameObject.SetActive(true);
		DOTween.ToAlpha(() => _blackHaze.color, x => _blackHaze.color = x, 0f, 0.5f).From();
        _centerObjectTexts.transform.DOScale(1.5f, 1.0f).SetEase(Ease.OutBack, 2);
        _centerObjectTexts.transform.DOLocalMoveY(85f, 0.5f);
        _centerVfx.gameObject.SetActive(true);

        _explanationWithSymbolTexts.gameObject.SetActive(true);

        DOTween.ToAlpha(() => _bonusSymbol.color, x => _bonusSymbol.color = x, 0, 0.5f).From();

        int totalTexts = _explanationTexts.Length;
        for (int i = 0; i < totalTexts; i++)
        {
            _explanationTexts[i].FadeColor(0f, 0.5f, true);
        }

        AudioPlayer.instance.PlaySoundEffect(_sounds._totalBonusPrizesVO, 0f, 1f);

        yield return new WaitForSeconds(4f);
        UITools.SetOrderInLayer(6, _centerObjectTexts.gameObject);

        // Reuses the intro particles, switching emission back on.
        int totalParticles = _startEffectParticles.Length;
        for (int i = 0; i < totalParticles; i++)
        {
            _startEffectParticles[i].gameObject.SetActive(true);
            _startEffectParticles[i].enableEmission = true;
        }

        _blackBackground.gameObject.SetActive(true);
        // When this two-second fade-in finishes, the bonus game root is hidden.
        DOTween.ToAlpha(() => _blackBackground.color, x => _blackBackground.color = x, 0, 2f).From().OnComplete(() => {
            _bonusGameMain.gameObject.SetActive(false);
        });

        yield return new WaitForSeconds(1f);

        _freeGamesTextsParent.gameObject.SetActive(true);
        // Free-spin count read in Awake.
        _freeGamesTotalText.text = _totalFreeSpins.ToString();
        DOTween.ToAlpha(() => _freeGamesTotalText.color, x => _freeGamesTotalText.color = x, 0, 0.5f).From();
        DOTween.ToAlpha(() => _freeGamesText.color, x => _freeGamesText.color = x, 0, 0.5f).From();
        DOTween.ToAlpha(() => _freeGamesStartText.color, x => _freeGamesStartText.color = x, 0, 0.5f).From();

        AudioPlayer.instance.PlaySoundEffect(_sounds._freeGamesStartVO, 0f, 1f);
        yield return new WaitForSeconds(1f);
        // Without From(), these fade the texts out to 0 alpha.
        DOTween.ToAlpha(() => _freeGamesTotalText.color, x => _freeGamesTotalText.color = x, 0, 0.5f);
        DOTween.ToAlpha(() => _freeGamesText.color, x => _freeGamesText.color = x, 0, 0.5f);
        DOTween.ToAlpha(() => _freeGamesStartText.color, x => _freeGamesStartText.color = x, 0, 0.5f);

        for (int i = 0; i < totalParticles; i++)
        {
            _startEffectParticles[i].enableEmission = false;
        }

        _freeGamesTextsParent.transform.DOScale(2, 1f);

        yield return new WaitForSeconds(1f);

        // Hide turns the reels back on and deactivates this object, which also stops its
        // coroutines.
        Hide();
    }

    /// <summary>
    /// Restores what Spin's start cue changed so the next pass can animate it again: start text
    /// colour and scale, the remaining texts centred on x, and the haze hidden at its authored
    /// alpha.
    /// </summary>
    void ResetSpinStartTexts()
    {
        _startText.color = Color.white;
        _startText.transform.localScale = Vector3.one;
        _spinsRemainingNumberText.transform.localPosition = new Vector3(0f, _spinsRemainingNumberText.transform.localPosition.y, 0f);
        _spinsRemainingText.transform.localPosition = new Vector3(0, _spinsRemainingText.transform.localPosition.y, 0);
        _blackHaze.gameObject.SetActive(false);
        _blackHaze.color = new Color(_blackHaze.color.r, _blackHaze.color.g, _blackHaze.color.b, _blackHazeActiveAlpha);

        // Raises the centre texts back above the level Spin and EndSequence set them to.
        UITools.SetOrderInLayer(100, _centerObjectTexts.gameObject);
        UITools.SetOrderInLayer(101, _totalWinText.gameObject);
    }

    public virtual void SetBlackStatus(bool status)
    {
        // Both branches pass the same settings except the on/off flag.
        if(status)
        {
            UiManager.instance.SetBlackStatus(true,true,1,0f,0.8f);
        }
        else
        {
            UiManager.instance.SetBlackStatus(false,true,1,0f,0.8f);
        }
    }

    // Takes a string and returns the matching prefab
    LightsSelectionPrize GetPrefabForType(string type)
    {
        // Maps a prize type string from the model to its prefab; an unmatched string or an
        // unassigned prefab returns null and logs an error.
        LightsSelectionPrize prefab = null;

        switch (type)
        {
            case "high":
                prefab = _highPrizePrefab;
                break;
            case "medium":
                prefab = _mediumPrizePrefab;
                break;
            case "low":
                prefab = _lowPrizePrefab;
                break;
            case "pink":
                prefab = _pinkPrizePrefab;
                break;
            case "yellow":
                prefab = _yellowPrizePrefab;
                break;
            case "green":
                prefab = _greenPrizePrefab;
                break;
            case "blue":
                prefab = _bluePrizePrefab;
                break;
        }

        if(prefab == null)
        {
            FC.Debug.LogError("LightsWheelSelection.GetPrefabForColor: Prefab for type is missing! Either you need to link it into this prefab or add your type to the switch statement");
        }

        return prefab;
    }

    public bool StillShowTopBar()
    {
        return false;
    }

    public void HideImmediately()
    {
    }

    public bool CanCloseFromBlackClick()
    {
        return false;
    }

    public bool Shown()
    {
        // Set by Show and cleared by Hide.
        return _shown;
    }

	public void AddOnCloseCallback(System.Action cb)
	{
	}


    #region iWindow Implementation

    public bool IsBlackEnabled()
    {
        return false;
    }

    public void LostFocus()
    {
    }

    public void GainedFocus()
    {
    }
    #endregion
}
