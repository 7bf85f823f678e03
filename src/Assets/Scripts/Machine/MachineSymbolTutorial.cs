/*
 * Full-screen help window that finds the configured help symbols on the visible reels, lifts them
 * in front of the window and fades in a description for each, then puts them back when the window
 * closes. Setup fills _symbols once from the reels; OnOpen either hands the reveal to OnStartShow
 * subscribers (the animators) or moves every symbol at once. OnClose and ForceClose restore symbol
 * positions, layers and buttons, then fire OnCancel so subscribers stop their tweens. SetupButtons
 * brings highlight areas and the spin button forward and records the z offset that OnClose later
 * undoes.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Holoville.HOTween;

public class MachineSymbolTutorial : FullScreenWindow
{
    /// <summary>
    /// One help symbol taken from a reel: _symbol is null when no visible holder matched,
    /// _startLayer is the layer to restore, and _wasMoved marks entries lifted to the help plane so
    /// only those are restored.
    /// </summary>
    [System.Serializable]
    public class SymbolEntry
    {
        public SlotReelSymbol _symbol;
        public int _startLayer;
        public bool _wasMoved;
    }
    
    [SerializeField] private TextBoxProxy _titleText;
    [SerializeField] private List<Transform> _helpItemPositions;
    public List<TextBoxProxy> _descriptions;
    public List<SymbolEntry> _symbols {
        get;
        private set;
    }
    public tk2dButton _spinButton;

    public System.Action OnStartShow;
    public System.Action OnCancel;

    /// <summary>
    /// Latches after an immediate restore so any later close path skips restoring again.
    /// </summary>
    private bool _forceBack = false;
    /// <summary>
    /// The window's z when SetupButtons ran; applied to the highlight areas there and subtracted
    /// again in OnClose.
    /// </summary>
    private float _zTranslation;
    private bool _buttonsMoved;
    private bool _symbolsMoved;

    public override void Start()
    {
        // Without an enabled slot machine the component removes itself before registering
        // callbacks or building symbols.
        if (!SlotMachine.instance.enabled) {
            Destroy(this);
            return;
        }

        AddOnOpenCallback(OnOpen);
        AddOnCloseCallback(OnClose);
        UiManager.instance.AddOnMakeActionCallback(ForceClose);

        // The title starts fully transparent and all descriptions inactive; Setup then re-enables,
        // at alpha zero, only those with a found symbol.
        HideTexts();

        Setup();
        _forceBack = false;

        if (_spinButton)
        {
            _spinButton.ButtonDownEvent += ButtonSpinReels;
        }

        //set position only for X, our Z is not ready yet
        Vector3 pos = transform.position;
        pos.x = SlotMachine.instance._uiManagerSlotMachine._reels.position.x;
        transform.position = pos;

        //show
        base.Start();
        DoneLoading();
    }
    
    private void HideTexts() {
        Color color = _titleText.color;
        color.a = 0;
        _titleText.color = color;
        for (int i = 0; i < _descriptions.Count; i++) {
            _descriptions[i].gameObject.SetActive(false);
        }
    }

    private void OnDestroy()
    {
        if (_spinButton)
        {
            _spinButton.ButtonDownEvent -= ButtonSpinReels;
        }

        RevertButtons();
        RemoveOnOpenCallback(OnOpen);
        RemoveOnCloseCallback(OnClose);
        UiManager.instance.RemoveOnMakeActionCallback(ForceClose);
    }
    
    private void OnOpen()
    {
        // If a spin has already happened, the window is closed at once instead of shown.
        if (SlotMachine.instance._didSpin)
        {
            ForceClose();
            return;
        }

        if (!_closing)
        {
            // A subscriber to OnStartShow drives the reveal itself; without one, all symbols move
            // together and ShowTitle chains the descriptions.
            if (OnStartShow != null)
            {
                OnStartShow();
            }
            else
            {
                AnimationMoveToHelpPositions();
                _symbolsMoved = true;
            }
        }
    }

    private void OnClose()
    {
        // Setting _closing here stops a later OnOpen from starting the reveal.
        _closing = true;

        // Highlights were translated by _zTranslation in SetupButtons; the negative translation
        // undoes it, and only if that move actually happened.
        if (_buttonsMoved)
        {
            Transform[] highlights = UiManager.instance._slotMachineUi._helpScreenHighlightedAreas;
            for (int i = 0; i < highlights.Length; i++)
            {
                highlights[i].Translate(0, 0, -_zTranslation);
            }

            if (Brain._widescreen && LobbyTopBar.instance._paytableButton != null)
            {
                LobbyTopBar.instance._paytableButton.transform.Translate(0, 0, -_zTranslation);
            }
        }

        RevertButtons();
        if (_symbolsMoved) {
            AnimationMoveToStartPositions();
        }   
        if (OnCancel != null) {
            OnCancel();
        }
    }

    void ButtonSpinReels(tk2dButton source)
    {
        // Reacts only to presses of the tutorial's own spin button.
        if (source == _spinButton)
        {
            UiManager.instance.SpinReels();
        }
    }

    private void ForceClose()
    {
        // Forced close snaps symbols back without a tween because the window hides immediately.
        if (_symbolsMoved)
        {
            AnimationMoveToStartPositions(true);
        }   
        HideImmediately();
        UiManager.instance.SetBlackStatus(false, false, 2f, 0, 0.8f);
        if (OnCancel != null)
        {
            OnCancel();
        }
    }
    

    private void AnimationMoveToHelpPositions()
    {
        // Pairs the i-th entry with the i-th help position, so _helpItemPositions needs at least
        // as many entries as _symbols.
        for (int i = 0; i < _symbols.Count; i++)
        {
            _symbols[i]._wasMoved = true;
            MoveToHelpPosition(_symbols[i]._symbol, _helpItemPositions[i]);
        }
    }

    /// <summary>
    /// Keeps the symbol's x and y and only brings it to the help plane's depth; the animator calls
    /// this as its path reaches each symbol.
    /// </summary>
    public void MoveToHelpPositionZOnly(SymbolEntry se)
    {
        
        se._wasMoved = true;
        var s = se._symbol;
        MoveToHelpPosition(s, new Vector3(s._t.position.x, s._t.position.y, _helpItemPositions[0].position.z));
    }

    /// <summary>
    /// Depth of the first help position serves as the help plane; requires a non-empty
    /// _helpItemPositions.
    /// </summary>
    public float HelpPositionZ()
    {
        return _helpItemPositions[0].position.z;
    }

    private void MoveToHelpPosition(SlotReelSymbol symbol, Transform helpPosition)
    {
        MoveToHelpPosition(symbol, helpPosition.position);
    }

    private void MoveToHelpPosition(SlotReelSymbol symbol, Vector3 position)
    {
        if (symbol)
        {
            // ShowTitle is passed as the move's completion callback, which starts the title fade
            // and the description chain.
            symbol.MoveToPosition(position.z, position, 0.5f, symbol._sprite.scale, ShowTitle, string.Empty);

            // For tall symbols the attached tall object's layer is switched instead of the cell's,
            // matching the layer recorded in Setup.
            if (symbol._attachedTallSymbol != null)
            {
                HelperMethods.ChangeLayer(symbol._attachedTallSymbol.gameObject, LayerMask.LayerToName(gameObject.layer));
            }
            else
            {
                HelperMethods.ChangeLayer(symbol.gameObject, LayerMask.LayerToName(gameObject.layer));
            }
        }
    }

    private void ShowTitle()
    {
        Color color = _titleText.color;
        color.a = 1;
        // Tweens the title's alpha to 1 over 0.25 seconds, then starts fading descriptions from
        // index 0.
        HOTween.To(_titleText, 0.25f, new TweenParms().Prop("color", color).OnComplete(() => {
            ShowDescription(0);
        })); 
    }
    /// <summary>
    /// Fades description n in over 0.25 seconds; with animateNext it continues with n+1 while below
    /// the count of _symbols, so three symbols show 0, 1 and 2 in turn. The animator passes false
    /// to reveal one at a time.
    /// </summary>
    public void ShowDescription(int descriptionNumber, bool animateNext = true)
    {
        TextBoxProxy td = _descriptions[descriptionNumber];
        td.gameObject.SetActive(true);
        Color color = td.color;
        color.a = 1;
        HOTween.To(td, 0.25f, new TweenParms().Prop("color", color).OnComplete(() => {
            if (animateNext && descriptionNumber + 1 < _symbols.Count) {
                ShowDescription(descriptionNumber + 1);
            } 
        }));
    }

    private void AnimationMoveToStartPositions(bool forceBack = false)
    {
        // Does nothing after a forced restore. A normal close tweens moved entries back over 0.25
        // seconds; a forced one snaps them back with zero duration. Both skip entries never moved
        // and restore the recorded layer by name.
        if (!_forceBack) { 
            if (!forceBack)
            {
                for (int i = 0; i < _symbols.Count; i++)
                {
                    SymbolEntry entry = _symbols[i];
                    if (entry._symbol != null && entry._wasMoved)
                    {
                        entry._symbol.RestorePositionNoBlink(true, 0.25f, LayerMask.LayerToName(entry._startLayer));
                    }
                }
            }
            else
            {
                _forceBack = true;
                for (int i = 0; i < _symbols.Count; i++)
                {
                    SymbolEntry entry = _symbols[i];
                    if (entry._symbol != null && entry._wasMoved)
                    {
                        entry._symbol.RestorePositionNoBlink(false, 0, LayerMask.LayerToName(entry._startLayer));
                    }
                }
            }
        }   
    }

    private bool Setup()
    {
        // Rebuilt from scratch each time Setup runs.
        _symbols = new List<SymbolEntry>();

        for (int i = 0; i < SlotMachine.instance._reels.Count; i++)
        {
            // ContainsHelpSymbol yields a help symbol index for reel i, or -1; that index selects
            // both the description box and the configured symbol value to search for.
            int symbolId = SlotReelDistance.ContainsHelpSymbol(i);
            if (symbolId != -1)
            {
                TextBoxProxy symbolDescription = _descriptions[symbolId];
                SlotReelSymbol helpSymbol = GetHelpSymbolFromReel(SlotMachine.instance._reels[i], symbolId);
                SymbolEntry se = new SymbolEntry();
                se._symbol = helpSymbol;
                // The entry is added even when no holder matched, so _symbols holds one entry per
                // reel that reports a help symbol.
                _symbols.Add(se);

                if (helpSymbol != null)
                {
                    if (se._symbol._attachedTallSymbol != null)
                    {
                        se._startLayer = se._symbol._attachedTallSymbol.gameObject.layer;
                    }
                    else
                    {
                        se._startLayer = se._symbol.gameObject.layer;
                    }

                    symbolDescription.gameObject.SetActive(true);
                    Color color = symbolDescription.color;
                    color.a = 0;
                    symbolDescription.color = color;
                    // Description text is the symbol model's hint for the found symbol value.
                    symbolDescription.text = SlotMachine.instance._symbolCollectionManager._model.GetSymbolForSymbolId(se._symbol._symbolValue)._hint;
                }
                else
                {
                    symbolDescription.gameObject.SetActive(false);
                }
            }
        }

        bool symbolsFound = true;
        // A count mismatch means fewer reels reported help symbols than are configured; Except
        // then lists configured values absent from those found, without duplicates, for the error
        // log.
        if (_symbols.Count != SlotMachine.instance._themeConfig._helpScreenSymbols.Length)
        {
            symbolsFound = false;
            //not all symbols were found, blame someone!
            List<SymbolValue> foundSymbols = new List<SymbolValue>();
            for (int i = 0, max = _symbols.Count; i < max; i++)
            {
                if (_symbols[i]._symbol != null)
                {
                    foundSymbols.Add(_symbols[i]._symbol._symbolValue);
                }
            }

            var missingSymbols = SlotMachine.instance._themeConfig._helpScreenSymbols.Except(foundSymbols);

            List<string> missingSymbolsString = new List<string>();
            foreach (var missingSymbol in missingSymbols)
            {
                missingSymbolsString.Add(missingSymbol.ToString());
            }
            string error = "MachineSymbolTutorial: did not find all symbols! " + string.Join(", ", missingSymbolsString.ToArray());
            FC.Debug.LogError(error);
        }

        // This case is only logged; callers still index _descriptions by position in _symbols.
        if (_symbols.Count > _descriptions.Count)
        {
            string error = string.Format("MachineSymbolTutorial: More symbols than description texts! Symbols: {0}, Descriptions: {1}.", _symbols.Count, _descriptions.Count);
            FC.Debug.LogError(error);
        }

        return symbolsFound;
    }

    public void SetupButtons() {
        UiManagerSlotMachine ui = UiManager.instance._slotMachineUi;
        // Uses the window's own z as the offset, so a window at z -500 moves each highlight by
        // -500 along its local z axis.
        _zTranslation = transform.position.z;

        Transform[] highlights = ui._helpScreenHighlightedAreas;
        for (int i = 0; i < highlights.Length; i++)
        {
            highlights[i].Translate(0, 0, _zTranslation);
        }

        if (Brain._widescreen && LobbyTopBar.instance._paytableButton != null)
        {
            LobbyTopBar.instance._paytableButton.transform.Translate(0, 0, _zTranslation);
        }

        _buttonsMoved = true;

        // Puts the spin button canvas on the FSW sorting layer at order 150 so it draws above the
        // window; RevertButtons returns it to Default at order 1 but leaves overrideSorting on.
        if (ui._spinButtonCanvas != null) {
             ui._spinButtonCanvas.overrideSorting = true;
             ui._spinButtonCanvas.sortingLayerName = "FSW";
             ui._spinButtonCanvas.sortingOrder = 150;
        }
    }

    public void RevertButtons() {
        UiManagerSlotMachine ui = UiManager.instance._slotMachineUi;

        if (ui._spinButtonCanvas != null)
        {
            ui._spinButtonCanvas.overrideSorting = true;
            ui._spinButtonCanvas.sortingLayerName = "Default";
            ui._spinButtonCanvas.sortingOrder = 1;
        }
    }

    private SlotReelSymbol GetHelpSymbolFromReel(SlotReelDistance reel, int helpSymbolId)
    {           
        // Returns the first visible holder whose value equals the configured help symbol at
        // helpSymbolId, or null when none matches.
        SlotReelSymbol[] symbols = reel.GetVisibleSymbolHolders();
        for (int i = 0; i < symbols.Length; i++)
        {
            if (symbols[i]._symbolValue == SlotMachine.instance._themeConfig._helpScreenSymbols[helpSymbolId])
            {
                return symbols[i];
            }
        }

        return null;
    }
}
