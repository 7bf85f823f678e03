/*
 * Runs the interactive level-up reward panel: it grows the panel in, shows a row of chests, lets
 * the player open chests one at a time, and grants one prize per pick. `StartAnimation` builds
 * hidden prize views from the level-up model and starts `ShowChestsCor`, which enables the chests
 * and enters the picking state. Each chest click goes through `ChestButtonClicked` into
 * `ShowAndGivePrize` and `ShowPrize`. After the last allowed pick, `ShowAllPrizes` waits for a
 * click and for awards to finish, then shrinks the panel and sets the result state.
 * `WaitForShowingResult` polls that state, and `FinalizeAnim` tears the views down and restores
 * music.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;

public class LevelUpAnimationNew : LevelUpAnimationBase
{
    private const string TEXT_OPEN = "Open!";
    private const string TEXT_OPENED = "Play on!";

    public List<TreasurePrizeAnimator> _prizeViewPrefabs;
    public TextBoxProxy _levelLabel;
    public TextBoxProxy _acceptButtonLabel;
	public GameObject _chestsRoot;
    public GameObject _userInputListener;
    public Transform _chestsArt;
    public TreasureChestButton[] _chests;
    public Transform _burstPrefab;
    public GameObject[] _enabledGameObjects;
    public GameObject _acceptButtonHighlight;

    protected LevelUpModel _model;

    Transform _t;
    SpewManager _spewManager;
    /// <summary>
    /// Holds one entry per entry of `_prizesToGive`, at the same index, including null entries when
    /// no view prefab matched, so later code indexes it by pick number and null-checks each entry.
    /// </summary>
    List<TreasurePrizeAnimator> _prizeViews = new List<TreasurePrizeAnimator>();
    List<TreasurePrize> _winningPrizes;
    List<Transform> _animLevelUpStars = new List<Transform>();

    State __state;
    /// <summary>
    /// Each assignment also records the outgoing state in `_prevState`, which
    /// `WaitForShowingResult` reads.
    /// </summary>
    State _state { get { return __state; } set { _prevState = __state; __state = value; } }
    State _prevState;
    /// <summary>
    /// Set by `GUIUserClicked`, or by `GUIAcceptButtonClicked` outside the picking state. Only
    /// `ShowAllPrizes` consumes it, after resetting it.
    /// </summary>
    bool _userClicked;
    private int _numChestsPicked = 0;
    private AudioSource _secondaryMusicSource;
    private bool _playedMusic;
    /// <summary>
    /// Incremented once per finished or skipped `ShowAndGivePrize`, and compared against 2 in
    /// `ShowAllPrizes`.
    /// </summary>
    int _prizesAwarded;

    /// <summary>
    /// When non-empty, these replace `TEXT_OPEN` and `TEXT_OPENED` as the accept button label.
    /// </summary>
    public string _textOpen = string.Empty;
    public string _textOpened = string.Empty;

    private enum State
    {
        Default,
        WaitingToStart,
        StarsMovingToCenter,
        LabelAnimation,
        PrizeAnimation,
        PrizePick,
        PrizeShowAll,
        PrizeResult
    }

    void Awake()
    {
        // The panel starts nearly invisible, and `StartAnimation` tweens it up to full scale.
        transform.localScale = new Vector3(0.05f, 0.05f, 1f);
        _model = Brain.instance._levelUpModel;
    }

    // Use this for initialization
    void Start()
    {
        _t = transform;
        _spewManager = SpewManager.instance;
        
        // Hides the chest root and subscribes to every chest's click before any animation can
        // enable the chests.
        InitChests();
    }
	
	public override void StartAnimation()
	{
        SpewManager.instance.SetBlackStatus(true);
        _state =  State.WaitingToStart;

        // Resetting the count makes the first pick map to prize index 0 again.
        _numChestsPicked = 0;

        if( AudioPlayer.instance._globalAudio._levelUpTrigger._audioClip != null )
            AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._levelUpTrigger, 0f, 1.5f, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important, 0f);

		if ( !GameSettings.instance._isClassic )
		{
			MusicController.instance.Play( AudioPlayer.instance._globalAudio._levelUpMainMusic, true );

			// The callback keeps the playing source so that `FinalizeAnim` can fade the secondary
			// track out later.
			if ( AudioPlayer.instance.GetGroupEnabled( AudioPlayer.SoundGroup.Music ) )
                AudioPlayer.instance.PlaySoundEffect( AudioPlayer.instance._globalAudio._levelUpSecondaryMusic, 0f, 0.5f,
                                                      aSrc => _secondaryMusicSource = aSrc,
                                                      null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important, 0f );
            // The flag tells `FinalizeAnim` that the main music was replaced and must be restored
            // or faded.
            _playedMusic = true;
		}

        CreatePrizeViews(); //show crates
		UpdateText();

        if (_acceptButtonLabel != null)
        {
            string textToUse = TEXT_OPEN;
            if (_textOpen != string.Empty)
                textToUse = _textOpen;
            _acceptButtonLabel.text = textToUse;
        }

        StartCoroutine(ShowChestsCor());

        // This runs alongside `ShowChestsCor` and grows the panel from the 0.05 scale set in
        // `Awake` to 1 over 0.32 s.
        HOTween.To(transform, 0.32f, new TweenParms().Prop("localScale", new Vector3( 1f, 1f, 1f)).Ease(EaseType.EaseOutCubic));
    }

    public override IEnumerator WaitForShowingResult()
	{
		// The loop yields every frame. It ends when the state is `PrizeResult` or the previous
		// state was `PrizeShowAll`, which happens when the closing tween in `ShowAllPrizes`
		// completes.
		do
		{
			yield return 1;
		}
		while ( _state != State.PrizeResult && _prevState != State.PrizeShowAll );
	}

    public override void FinalizeAnim()
    {
        DestroyPrizeViews();

		if ( _playedMusic )
		{
			// If the saved music setting is on, normal music resumes; otherwise the level-up music
			// is faded out.
			if ( DataPersister.instance._data.music )
				MusicController.instance.PlayMusic();
			else
				MusicController.instance.FadeMusic( 1f, true );
		}

        if (_secondaryMusicSource != null)
            AudioPlayer.instance.FadeAudioSource(_secondaryMusicSource, 1f, 0f, 0f, true);
    }

    public override void Advance()
    {
        GUIAcceptButtonClicked();
    }

    void CreatePrizeViews()
    {
        if (_prizeViews != null)
            _prizeViews.Clear();

        for( int i = 0; i < _model._prizesToGive.Count; i++ ) //create a box for each item
        {
            TreasurePrizeWeight prize = _model._prizesToGive[i];
            TreasurePrizeAnimator view = CreateViewForPrize(prize);
            _prizeViews.Add(view);
        }

        //now create the winning prizes
		_winningPrizes = new List<TreasurePrize>();
        // Only the first `_numOfPrizesToPick` entries get a real prize object, placed beside the
        // views. An entry is skipped when its prefab or its view is null.
        for( int i=0; i < _model._numOfPrizesToPick; i++ )
        {
            TreasurePrize prizePrefab = TreasurePrizeDefinitions.instance._prizeDict[_model._prizesToGive[i]._type];
            if (prizePrefab != null && _prizeViews[i] != null)
            {
                TreasurePrize newPrize = Instantiate(prizePrefab);
                newPrize.transform.parent = _prizeViews[i].transform.parent;
                _winningPrizes.Add(newPrize);
                newPrize._quantity = _model._prizesToGive[i]._quantity;
            }
        }
    }

    TreasurePrizeAnimator CreateViewForPrize(TreasurePrizeWeight prize)
    {
        // Uses the first prefab whose type matches. With no match it logs an error and returns
        // null, and the caller still stores that null.
        TreasurePrizeAnimator prizeViewPrefab = _prizeViewPrefabs.Find(pw => pw._type == prize._type);
        if (prizeViewPrefab == null)
        {
            FC.Debug.LogError("Prize view not found for: " + prize._type);
            return null;
        }
        TreasurePrizeAnimator prizeView = Instantiate(prizeViewPrefab);
        prizeView.transform.parent = _chestsRoot.transform;
        // The view stays inactive until `ShowPrize` reveals it at the picked chest.
        prizeView.gameObject.SetActive(false);

        return prizeView;
    }

    void DestroyPrizeViews()
    {
        if (_prizeViews != null)
        {
            foreach (var pView in _prizeViews)
                if (pView != null) Destroy(pView.gameObject);

            _prizeViews.Clear();
        }
    }

    IEnumerator ShowChestsCor()
    {
        _state = State.PrizeAnimation;
        _chestsRoot.SetActive(true);
 
        Transform chestsT = _chestsRoot.transform;

        chestsT.localScale = Vector3.one;

        if (_chestsArt != null)
        {
            _chestsArt.localScale = Vector3.one;
        }

        // A `From` tween animates the chest root from zero up to the scale of 1 just assigned,
        // overshooting slightly.
        HOTween.From(chestsT, 1f, new TweenParms().Prop("localScale", Vector3.zero)
                                                    .Ease(EaseType.EaseOutBack));

        Transform labelT = _levelLabel.transform;
        labelT.localScale = new Vector3(0.4f, 0.4f, 1f);
        HOTween.To(labelT, 1f, new TweenParms().Delay(0.1f)
                                                .Prop("localScale", Vector3.one)
                                                .Ease(EaseType.EaseOutBack));

        // `HideChest` squashes picked chests to zero height, so their scale is restored before
        // they are shown again.
        foreach (var c in _chests)
            c._t.localScale = Vector3.one;

        yield return 1; // wait one frame so that transforms are properly set

		if( GameSettings.instance._isClassic == false )
			yield return new WaitForSeconds( 0.4f );

        foreach(var o in _enabledGameObjects)
            o.SetActive(true);

        foreach (var chest in _chests)
        {
            chest.enabled = true;
            chest.SetForPicking();
            chest.Highlight();
        }

        // `PrizePick` is the only state in which the accept button opens chests instead of
        // registering a plain click.
        _state = State.PrizePick;

        // Skip input and start the transition for the classic user
        // Classic sees the rewards, but doesnt take any action for them
		if ( GameSettings.instance._isClassic == true )
			GUIAcceptButtonClicked();
			
    }

    IEnumerator ShowAllPrizes()
    {
        _state = State.PrizeShowAll;
        yield return new WaitForSeconds(0.5f);

        _userClicked = false;
        _userInputListener.SetActive(true);

        // Both conditions must hold: for example, a click after only one award keeps waiting until
        // a second award finishes.
        while ( _userClicked == false || _prizesAwarded < 2 ) //wait until user clicks
        {
            yield return 1;
        }

        _userInputListener.SetActive(false);

        // Only the views at winning-prize indices were highlighted in `ShowPrize`, so only those
        // are un-highlighted.
        for (int i = 0; i < _winningPrizes.Count; i++)
        {
            var prizeView = _prizeViews[i];
            if (prizeView != null) prizeView.StopHighlight();
        }

        foreach(var o in _enabledGameObjects)
            o.SetActive(false);

        // Shrinking the whole panel to zero and then setting `PrizeResult` in the completion
        // callback is what releases `WaitForShowingResult`.
        HOTween.To(transform, 0.2f, new TweenParms().Prop("localScale", Vector3.zero)
                                                    .Ease(EaseType.EaseOutCubic)
                                                    .OnComplete(() =>
                                                    {
                                                        _chestsRoot.SetActive(false);
                                                        _state = State.PrizeResult;
                                                    }));
    }

    void InitChests()
    {
        _chestsRoot.SetActive(false);

        foreach (var chest in _chests)
        {
            chest.OnClick += ChestButtonClicked;
            chest.MakeDisabled();
        }
    }

    void HideChest(TreasureChestButton chest)
    {
        // Flattens the chest vertically over 0.7 s while its prize view grows in its place.
        HOTween.To(chest._t, 0.7f, new TweenParms().Prop("localScale", new Vector3(1f, 0, 1f))
                                                        .Ease(EaseType.Linear));
    }

    IEnumerator ShowPrize(int num, Transform parent)
    {
        if (_burstPrefab != null)
        {
            Transform fx = Instantiate(_burstPrefab);
            // The burst and the prize view use the chest's position with z shifted by -50.
            fx.position = parent.position + new Vector3(0f, 0f, -50f);
        }

        TreasurePrizeAnimator prizeView = _prizeViews[num];
        if (prizeView != null)
        {
            Transform prizeViewT = prizeView.transform;
            prizeView.gameObject.SetActive(true);
            prizeViewT.localScale = new Vector3(0, 0, 0);
            prizeViewT.position = parent.position + new Vector3(0f, 0f, -50f);

            HOTween.To(prizeViewT, 0.8f, new TweenParms().Prop("localScale", new Vector3(1f, 1f, 1f))
                                                         .Ease(EaseType.EaseOutBack));

            // Views for picked indices are highlighted. Any other view is tinted grey at 0.6 per
            // colour channel.
            if (num < _model._numOfPrizesToPick)
            {
                prizeView.Highlight();
            }
            else
            {
                prizeView._sprite.color = new Color(0.6f, 0.6f, 0.6f, 1.0f);
            }
        }

        // The prize sound plays only outside classic mode, only for an index that has a winning
        // prize, and never for `CoinVariableAmount`.
        if (GameSettings.instance._isClassic == false && num < _winningPrizes.Count)
        {
            TreasurePrize winningPrize = _winningPrizes[num];
            FCSoundClip sound = AudioPlayer.instance._globalAudio.GetSoundForPrize(winningPrize._type);

            if( sound._audioClip != null && winningPrize._type != TreasurePrizeType.CoinVariableAmount )
                AudioPlayer.instance.PlaySoundEffect(sound, 0f, 1f, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important, 0f);
        }

        // The caller starts this coroutine without yielding on it, so this wait delays nothing
        // else.
        yield return new WaitForSeconds(1f); //feel extra special
    }

    void UpdateText()
    {
        if (_levelLabel != null)
            _levelLabel.text = "LEVEL " + (Brain.instance._xp._expLevel + 1);
    }

    public void GUIAcceptButtonClicked()
    {
        // Outside the picking state, a press only counts as the click that `ShowAllPrizes` waits
        // for.
        if (_state != State.PrizePick)
        {
            _userClicked = true;
            return;
        }

        foreach (var chest in _chests)
        {
            if(chest._wasPicked == false)
                ChestButtonClicked(chest);
        }
    }

    public void GUIUserClicked()
    {
        _userClicked = true;
    }

    void ChestButtonClicked(TreasureChestButton chestButton)
    {
        // The guard checks the prize at the next pick index, not anything tied to this particular
        // chest.
        if (_model._prizesToGive[_numChestsPicked]._wasPicked)
            return;

        if (chestButton._wasPicked)
            return;

		if( GameSettings.instance._isClassic == false )
		{
			AudioPlayer.instance.PlaySoundEffect( AudioPlayer.instance._globalAudio._levelUpReward, 0f, 1f, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important, 0f );
			MusicController.instance.FadeMusic( 1f, false );
		}
        HideChest(chestButton);
        // The prize depends on pick order, not on which chest was clicked: the first chest opened
        // always shows `_prizesToGive[0]`. The first part of `ShowAndGivePrize` runs here at once,
        // up to its first yield.
        StartCoroutine(ShowAndGivePrize(_numChestsPicked, chestButton));

        chestButton._wasPicked = true;
        _numChestsPicked++;

        // Reaching the pick limit locks every chest, relabels the button, and hands control to
        // `ShowAllPrizes`.
        if (_numChestsPicked >= _model._numOfPrizesToPick)
        {
            foreach(var c in _chests)
            {
                c.MakeDisabled();
                c.StopHighlight();
            }
            
            if (_acceptButtonHighlight != null)
            {
                _acceptButtonHighlight.SetActive(false);
            }
            if (_acceptButtonLabel != null)
            {
                string textToUse = TEXT_OPENED;
                if (_textOpened != string.Empty)
                    textToUse = _textOpened;
                _acceptButtonLabel.text = textToUse;
            }

            StartCoroutine(ShowAllPrizes());
        }
    }

    IEnumerator ShowAndGivePrize(int i, TreasureChestButton chestButton)
    {
        // Missing views or prizes still count as awarded, so the wait loop in `ShowAllPrizes` can
        // finish.
        if (i >= _prizeViews.Count || _prizeViews[i] == null 
            || i >= _winningPrizes.Count || _winningPrizes[i] == null)
        {
            _prizesAwarded += 1;
            yield break;
        }

        _model._prizesToGive[i]._wasPicked = true;
        StartCoroutine(ShowPrize(i, chestButton._t));
        // `ShowPrize` has already run to its first yield and moved the view onto the chest, so the
        // prize copies that position.
        _winningPrizes[i].transform.position = _prizeViews[i].transform.position;

        if (GameSettings.instance._isClassic == false)
        {
            yield return new WaitForSeconds(1f); //feel extra special
        }
        
        TreasurePrize prize = _winningPrizes[i];

        if (_prizeViews.Count > i && _prizeViews[i] != null)
        {
            var prizeView = _prizeViews[i];
            prize._view = prizeView;
        }

        // The prize is given with its view attached, using view sync.
        prize.GivePrize(syncType: SyncType.View);

        yield return new WaitForSeconds(0.1f); //time for boxes to hide again
        // Counting the award only after the short pause keeps `ShowAllPrizes` from closing while
        // boxes are still hiding.
        _prizesAwarded++;
    }
}
