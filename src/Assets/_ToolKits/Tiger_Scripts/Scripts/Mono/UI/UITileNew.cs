using UnityEngine;
using System.Collections;
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// A lobby tile that loads its theme card when it comes into view and shows lock, tag and jackpot
/// state. On click, it downloads the theme if needed, then loads the slot machine.
/// </summary>
public class UITileNew : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IDropHandler
{
    public Button _button;
    public Image _placeholderCard;
    public TextBoxProxy _placeholderText;
    public RectTransform _animationRoot;
    GameObject _themeTagGO = null;
    GameObject _secondaryTagGO = null;

    public SlotMachineLobbyConfig _theme = null;
    Transform _cardTransform = null;
    Transform _border = null;
    public ThemeSelectorCard _lobbyCard { get; private set; }
    public virtual bool _isLocked
    {
        get { return _locked; }
        set { _locked = value; }
    }
    
    ThemeSelectorCardRotator _rotator = null;
    GameObjectLoadingRequest _goRequest;
    [HideInInspector]
    public bool _isPromo = false;
    public int _siblingIndex;
    public bool _addToQueue;
    bool _locked = true;
    bool _inStateTransition = false; //Whether it causes a state transition (takes you into the slot machine)

    // Tile art speed lock, part 1 (part 2 is in ThemeSelectorCardRotator)
    bool _speedLocked;

    // Variables related to clearing, art, and drop down menu
    bool _cleared = true; // Whether the tile's art was cleared (to minimize memory usage when it's not in view).
    bool _loadingAborted = false;
    float _lastClickTime;
    int _order;

    bool _doneProgressiveSetup = false;

    // Download animation
    [HideInInspector]
    public DownloadAnimationControllerBase _downloadAnimation;
    private bool _waitingForDownload;
    private DownloadRequestCallbackGroup _callbacks;

    private UILobby _lobby;
    // The purpose of this list is for the two types of tile buttons (drop, normal) to have no clicking animation and do nothing on click.
    private List<ThemeSelectorTags.TagType> _nonClickableTags = new List<ThemeSelectorTags.TagType>
    {
        ThemeSelectorTags.TagType.ComingSoon,
        ThemeSelectorTags.TagType.UnlockLevel
    };

    Coroutine _jackpotCor;

    //---------------//
    //    STARTUP    //
    private void Awake()
    {
        _locked = true;
        _lobby = UILobby.instance;
        _lobby.OnPromoTileAddedOrRemoved += OnPromoTileAddedOrRemoved;

        // 16:9 (about 1.78) counts as wide. 4:3 (about 1.33) takes the tablet scale. OnDrop uses
        // the same 1.6 cut-off.
        bool wideScreen = Brain._aspectRatio >= 1.6f;
        if (wideScreen)
        {
            if (GameSettings.instance._useTiledLobbyCustomScale)
            {
                transform.localScale = GameSettings.instance._tiledLobbyCustomScale;
            }
        }
        else
        {
            if (GameSettings.instance._useTiledLobbyCustomScaleTablet)
            {
                transform.localScale = GameSettings.instance._tiledLobbyCustomScaleTablet;
            }
        }
    }

    void Start()
    {
        _siblingIndex = transform.GetSiblingIndex();
        _doneProgressiveSetup = false;
        TournamentDataManager.instance.TournamentsUpdated += TournamentsUpdated;
    }

    void TournamentsUpdated(Tournament[] tournaments)
    {
        if ((_theme != null) && (_lobbyCard != null) && !_theme._forceNoJackpot)
        {
            Tournament t = TournamentDataManager.instance.TryGetProgressiveTournament(_theme._id);
            SetProgressive(t);
        }
        // The handler unsubscribes itself, so only the first tournament update reaches the tile.
        // Later art loads read the tournament directly in SetTileArt.
        TournamentDataManager.instance.TournamentsUpdated -= TournamentsUpdated;
        _doneProgressiveSetup = true;
    }

    //---------------//
    //     SETUP     //
    public void SetTileInitial(SlotMachineLobbyConfig theme, int order)
    {
        _theme = theme;
        _cleared = true;
        _order = order;
        name = _theme._id;
    }
    //When the lobby tiles are moved in or out of the visible area, they are dynamically assigned the theme card,
    //this handles this functionality.
    public void SetThemeTileArt()
    {
        // While a load is in flight, nothing changes, including _addToQueue.
        if (_goRequest != null && _goRequest._coroutine != null)
        {
            return;
        }
        _addToQueue = false;
        // The art is already present, so it isn't loaded twice.
        if (!_cleared)
        {
            return;
        }

        _loadingAborted = false;
        // slot machine card
        string assetMappingName = string.Format("lobbycard-{0}", _theme._id.ToLower());

        if (_goRequest == null)
        {
            _goRequest = AsynchronousLoadingManager._instance.RequestGameObjectLoad(assetMappingName, false,
                OnLobbyCardResourceLoaded);
        }
    }

    private void OnLobbyCardResourceLoaded(GameObject go)
    {
        // ClearTile sets _loadingAborted while a load is in flight. In that case the loaded card
        // is dropped instead of instantiated. _goRequest is reset either way, so a later
        // SetThemeTileArt can request the card again.
        if (_loadingAborted || !_cleared)
        {
            FC.Debug.LogWarningFormat("UITileNew.SetThemeTileArt: Not running SetTileArt ({0}), _loadingAborted == {1} || _cleared == {2}", _theme._id, _loadingAborted, _cleared);
        }
        else
        {
            ThemeSelectorCard resource = go.GetComponent<ThemeSelectorCard>();
            SetTileArt(resource);
        }
        _goRequest = null;
    }

    public void SetPromoTileArt(string name, int order)
    {
        _isPromo = true;
        _loadingAborted = false;
        _goRequest =
            AsynchronousLoadingManager._instance.RequestGameObjectLoad("lobbycard-" + name, false, OnPromoCardResourceLoaded);
    }

    private void OnPromoCardResourceLoaded(GameObject go)
    {
        ThemeSelectorCard resource = go.GetComponent<ThemeSelectorCard>();
        SetTileArt(resource);
        _goRequest = null;
    }

    private void SetTileArt(ThemeSelectorCard prefab)
    {
        if (prefab == null) FC.Debug.LogError("Lobby card is null " + gameObject.name);

        // Border is specific to the theme and must be set before setting the card.
        Transform newBorder = prefab._border;
        // The border is instantiated first. As the earlier sibling, it is drawn beneath the card
        // under UGUI.
        if (GameSettings.instance._isSlotsVacation)
        {
            newBorder = Resources.Load("sv-generic-border", typeof(Transform)) as Transform;
        }
        if (newBorder != null)
        {
            _border = Utils.InstantiateAsChild(newBorder.transform, _animationRoot);
        }

        _lobbyCard = Utils.InstantiateAsChild(prefab.transform, _animationRoot).GetComponent<ThemeSelectorCard>();

        if (!_isPromo)
        {
            if (_theme._forceNoJackpot == true)
            {
                SetProgressive(null);
            }
            else
            {
                Tournament t = TournamentDataManager.instance.TryGetProgressiveTournament(_theme._id);
                // Until the first TournamentsUpdated has been handled, the counter is forced to
                // show. After that the override is false.
                SetProgressive(t, !_doneProgressiveSetup);
                // This falls back to the last persisted jackpot when no live progressive
                // tournament exists. jackpotAmounts must hold every id found in jackpotThemeToKey,
                // or the indexer throws.
                if (t == null && DataPersister.instance != null && DataPersister.instance._log != null)
                {
                    PersistedDataLog log = DataPersister.instance._log;
                    if (log.jackpotThemeToKey != null)
                    {
                        if (log.jackpotThemeToKey.ContainsKey(_theme._id))
                        {
                            string key = log.jackpotThemeToKey[_theme._id];
                            double amount = log.jackpotAmounts[_theme._id];
                            SetProgressive(key, amount);
                        }
                    }
                }
            }

        }

        if (!GameSettings.instance._isSlotsVacation)
        {
            ThemeSelectorCard fg = _lobbyCard.GetComponent<ThemeSelectorCard>();

            if (fg != null)
            {
                // Mask
                if (fg._mask != null)
                {
                    // Gives neighbouring tiles distinct single-bit mask ids, one of 1, 2, 4 … 128.
                    // Sibling index 10 gives 10 % 8 = 2, so the mask is 4. Tiles eight apart share
                    // a bit.
                    int mask = _siblingIndex % 8;
                    mask = (int)(Mathf.Pow(2, mask));
                    fg._mask.SetUniqueId(mask);
                }

                // Rotator
                if (!GameSettings.instance._disableCardsAnimationRotations)
                {
                    if (fg != null && fg._animationRoot != null)
                    {
                        _rotator = fg._animationRoot.gameObject.AddComponent<ThemeSelectorCardRotator>();
                        // Spreads rotation phases over four slots. Order 6 gives index 2.
                        _rotator._index = _order % 4;
                        _rotator._total = 4;
                        _rotator.FillArrays(fg.gameObject);
                        _rotator.tile = this;
                        _rotator.ResetState();
                    }
                }
            }
        }

        _cleared = false;
        _addToQueue = false;
        if (!_isPromo)
        {
            // Only theme tiles are counted here. ClearTile decrements the same counter, so each
            // art load should be matched by exactly one clear.
            _lobby._tilesLoaded++;
        }
        // ResetLockedStatus must run before ResetTag because ResetTag reads _locked. ResetTag also
        // returns early while _cleared is true, so _cleared has to be false first.
        ResetLockedStatus();
        ResetTag();
    }

    //We re-get our index when promo tiles are added or removed, whether this one counted or not.
    private void OnPromoTileAddedOrRemoved()
    {
        _siblingIndex = transform.GetSiblingIndex();
    }

    public void ReplacePromoTileArt(GameObject promoArtPrefab)
    {
        Button newButton = promoArtPrefab.GetComponent<Button>();
        // The tile's click listeners become those of the given prefab's button.
        _button.onClick = newButton.onClick;
    }

    // Clears the tile art
    public void ClearTile(bool hidingLobby = false)
    {
        // The early return leaves _cleared, the counters and the tags untouched. Only the pending
        // request is dealt with, either stopped outright or left to discard its result in
        // OnLobbyCardResourceLoaded.
        if (_goRequest != null)
        {
            // It's too late to abort this request since the response's been received, so handle the
            // response, then abort the clear after
            if (hidingLobby)
            {
                AsynchronousLoadingManager._instance.StopGameObjectLoad(_goRequest);
                _goRequest = null;
            }
            else
            {
                _loadingAborted = true;
            }
            return;
        }

        if (_cleared)
        {
            return; // Nothing to clear
        }

        if (_lobbyCard != null)
        {
            Destroy(_lobbyCard.gameObject);
            _lobbyCard = null;
        }
        if (_themeTagGO != null)
        {
            Destroy(_themeTagGO);
            _themeTagGO = null;
        }
        if (_secondaryTagGO != null)
        {
            Destroy(_secondaryTagGO);
            _secondaryTagGO = null;
        }
        if (_border != null)
        {
            Destroy(_border.gameObject);
            _border = null;
        }
        _cleared = true;
        _rotator = null;
        _loadingAborted = true;
        _addToQueue = false;
        // Pairs with the increment in SetTileArt.
        _lobby._tilesLoaded--;

        HideStatus();

        // Runs after the card, tags and border are destroyed so their assets can be released.
        UiManager.instance.UnloadAssets(0.0f, ignoreTimer: false);
    }

    //---------------//
    //   TEAR DOWN   //
    void OnDestroy()
    {
        _lobby.OnPromoTileAddedOrRemoved -= OnPromoTileAddedOrRemoved;
    }

    //---------------------//
    //  VISUAL REFRESHERS  //

    public void HidePlaceholder()
    {
        _placeholderCard.color = Color.clear;
        _placeholderText.gameObject.SetActive(false);
    }

    public void ShowPlaceholder()
    {
        _placeholderCard.color = Color.white;
        _placeholderText.gameObject.SetActive(true);
    }

    public void ResetLockedStatus()
    {
        if (_isPromo)
        {
            _locked = false;
            return;
        }
        // Coming Soon themes stay locked even if the player data, a promo or VIP would otherwise
        // unlock them. Promo tiles are never locked.
        if (_theme._TagType == ThemeSelectorTags.TagType.ComingSoon)
        {
            _locked = true;
            return;
        }
        if(DataPersister.instance._data.IsMachineUnlocked(_theme._id) || 
           PromoManager.instance.IsThemeUnlocked(_theme._id) ||
           Brain.instance._vipManagerModel._allThemesUnlocked)
        {
            _locked = false;
        }
        else
        {
            _locked = true;
        }
    }

    // Determines how to set the tag and whether the button is interactable
    public void ResetTag()
    {
        // Promo tiles and tiles without art get no tags. Tags are parented under the card's
        // animation root.
        if (_isPromo || _cleared) return;

        SetSecondaryTag(_theme._SecondaryTagType);

        if (!_locked)
        {
            _button.interactable = true;
            SetTag(ThemeSelectorTags.TagType.None);
            return;
        }
        if (_theme._TagType == ThemeSelectorTags.TagType.ComingSoon)
        {
            _button.interactable = false;
            SetTag(ThemeSelectorTags.TagType.ComingSoon);
            return;
        }
        // Themes without specific settings keep the button interactable even when the player can't
        // afford them. A click then reaches the key window in OnPointerClick.
        GameSettings.ThemeSpecificSettings themeSettings = GameSettings.instance.GetThemeSettings(_theme._id);
        if (themeSettings == null)
        {
            _button.interactable = true;

            // Set item unlock status on whether player can afford unlock
            KeyManager keyManager = Brain.instance._keyManager;
            int keyCost = keyManager.NextMachineUnlockKeyCost(_theme._id);
            if (keyManager._keys < keyCost)
            {
                // Singular and plural forms, e.g. "NEEDS 1 KEY" and "NEEDS 3 KEYS".
                string text = string.Format("NEEDS {0} KEY{1}", keyCost, keyCost == 1 ? string.Empty : "S");
                SetTag(ThemeSelectorTags.TagType.NeedsMoreKeys, text, keyCost);
            }
            else
            {
                // show play now, can unlock
                SetTag(ThemeSelectorTags.TagType.UnlockNow);
            }
        }
        else
        {
            ThemeSelectorTags.TagType tagType = ThemeSelectorTags.TagType.None;
            string text = string.Empty;
            object userData = null;

            // We have special settings, need to check level or keys to see what to open
            int levelRequired = themeSettings._unlockLevel;
            int keysRequired = Brain.instance._keyManager.NextMachineUnlockKeyCost(_theme._id);
            int internalKeyCount = Brain.instance._keyManager._keys;

            // With no persisted data the level stays at -1, so any positive required level is not
            // met.
            int lvlData = -1;
            if (DataPersister.instance._data != null)
            {
                lvlData = (int)DataPersister.instance._data.xpLevel;
            }

            bool hasUnlockKeys = false;
            bool hasUnlockLevel = false;
            
            //If we require a level, we cannot unlock if we don't meet the requirements.
            if (themeSettings.RequiresLevel() == true)
            {
                // An unlock level of 0 counts as no level requirement.
                if (levelRequired != 0)
                {
                    if (lvlData >= levelRequired)
                        hasUnlockLevel = true;
                    else
                    {
                        hasUnlockLevel = false;
                        tagType = ThemeSelectorTags.TagType.UnlockLevel;
                        text = "Unlock at Level " + levelRequired;
                        userData = levelRequired;
                    }
                }
                else
                    hasUnlockLevel = true;
            }
            else hasUnlockLevel = true;

            if (themeSettings.RequiresKeys() == true)
            {
                if (internalKeyCount >= keysRequired)
                    hasUnlockKeys = true;
                else
                {
                    hasUnlockKeys = false;
                    // The keys check runs after the level check. When both fail, the tag becomes
                    // NeedsMoreKeys while text and userData still hold the level values.
                    tagType = ThemeSelectorTags.TagType.NeedsMoreKeys;
                }
            }
            else hasUnlockKeys = true;

            if (hasUnlockKeys == true && hasUnlockLevel == true)
            { 
                tagType = ThemeSelectorTags.TagType.UnlockNow;
                text = string.Empty;
                _button.interactable = true;
            }
            else 
            {
                _button.interactable = false;
            }

            // set the tag
            SetTag(tagType, text, userData);
        }
    }

    /// <summary>
    /// Set the theme tag based upon the status of the theme
    /// </summary>
    /// <param name="tag"></param>
    private void SetTag(ThemeSelectorTags.TagType tag, string text = "", object userData = null)
    {
        if (tag == ThemeSelectorTags.TagType.None)
        {
            if (_themeTagGO != null)
            {
                Destroy(_themeTagGO);
            }
            return;
        }

        // If the provider or the tag art is missing, the previous tag stays in place.
        if (ThemeTagsArtProvider.instance == null)
            return;

        ThemeSelectorTags.ThemeSelectorTagArt tagInfo = ThemeTagsArtProvider.instance.GetTag(tag);

        if (tagInfo == null || tagInfo._tagPrefab == null)
            return;

        // Destroy the tag before getting a new one (lock > keys)
        if (_themeTagGO != null)
        {
            Destroy(_themeTagGO);
        }

        // Create the tag and get the components
        Transform tagTransform = Utils.InstantiateAsChild(tagInfo._tagPrefab, _animationRoot.transform);

        // Position tag
        tagTransform.localPosition = GameSettings.instance._tagPos;

        // Adjust visibility depending on UGUI/Mesh tags
        if (GameSettings.instance._usingUguiTags)
        {
            Image tagImage = tagTransform.GetComponentInChildren<Image>();
            if (tagImage != null)
            {
                tagImage.enabled = true;
            }
        }
        else
        {
            SpriteRenderer tagSpriteRenderer = tagTransform.GetComponentInChildren<SpriteRenderer>();
            if (tagSpriteRenderer != null)
            {
                tagSpriteRenderer.enabled = true;
            }
        }

        // Get components
        _themeTagGO = tagTransform.gameObject;
        TextBoxProxy tagText = _themeTagGO.GetComponentInChildren<TextBoxProxy>();
        if (tagText != null)
        {
            // The tag art's own text wins over the text argument. %LEVEL_COST% is filled from
            // userData, which must be an int when not null. For example, "Unlock at Level
            // %LEVEL_COST%" with 12 becomes "Unlock at Level 12".
            if (tagInfo._text != string.Empty)
            {
                string s = tagInfo._text;

                if (s.Contains("%LEVEL_COST%"))
                {
                    string replaceWith = string.Empty;
                    if (userData != null)
                    {
                        replaceWith = ((int)userData).ToString();
                    }

                    s = s.Replace("%LEVEL_COST%", replaceWith);
                }
                    
                tagText.text = s;
            }
            else if (text != string.Empty)
            {
                tagText.text = text;
            }
        }
    }

    /// <summary>
    /// Should only be used to display NEW tags currently
    /// </summary>
    /// <param name="tag"></param>
    private void SetSecondaryTag(ThemeSelectorTags.TagType tag)
    {
        // A None secondary tag with nothing to destroy goes on to look up the art for None.
        if (tag == ThemeSelectorTags.TagType.None && _secondaryTagGO != null)
        {
            Destroy(_secondaryTagGO);
            return;
        }

        if (ThemeTagsArtProvider.instance == null)
            return;

        ThemeSelectorTags.ThemeSelectorTagArt tagInfo = ThemeTagsArtProvider.instance.GetTag(tag);

        if (tagInfo != null && tagInfo._tagPrefab != null)
        {
            // Destroy the tag before getting a new one (lock > keys)
            if (_secondaryTagGO != null)
            {
                Destroy(_secondaryTagGO);
            }

            // Create the tag and get the components
            Transform tagTransform = Utils.InstantiateAsChild(tagInfo._tagPrefab, _animationRoot.transform);

            // Position tag
            tagTransform.localPosition = GameSettings.instance._secondaryTagPos;

            // Get components
            _secondaryTagGO = tagTransform.gameObject;
        }
    }

    ///<summary> This method sets the amount of jackpot and plays a coroutine to rotate the tag </summary>
    void SetProgressive(Tournament tournament, bool showCounterOverride = false)
    {
        _lobbyCard.SetProgressive(tournament, showCounterOverride, OnSetProgressive);
    }

    // Used to set the jackpot amount for a theme after the last jackpot has been awarded
    void SetProgressive(string key, double amount)
    {
        _lobbyCard.SetProgressive(null, false, OnSetProgressive, key, amount);
    }

    /// <summary> Sets up the roll between tag and the jackpot counter by
    /// initiating the ToggleJackpotTagCor() coroutine if the jackpot counter has been spawned</summary>
    public void OnSetProgressive(JackpotCounter counter)
    {
        // This stops any earlier toggle so only one coroutine drives the tag and counter. The
        // toggle starts only when a main tag exists and the build is not classic.
        if (_jackpotCor != null)
        {
            StopCoroutine(_jackpotCor);
        }
        if (_themeTagGO != null)
        {
            if (!GameSettings.instance._isClassic)
            {
                _jackpotCor = StartCoroutine(ToggleJackpotTagCor(counter.gameObject));
            }
        }
    }

    ///<summary>We need to pass in a game object since one tag is in the tile and the other is spawned seperately</summary>
    IEnumerator ToggleJackpotTagCor(GameObject counter)
    {
        // The counter shows for 5 s, then the tag for 3 s, repeating. The loop ends as soon as
        // either object is destroyed, leaving whichever was last shown active.
        while (true)
        {
            if (counter == null)
            {
                break;
            }
            counter.SetActive(true);
            if (_themeTagGO == null)
            {
                break;
            }
            _themeTagGO.SetActive(false);
            yield return new WaitForSeconds(5);
            if (_themeTagGO == null)
            {
                break;
            }
            _themeTagGO.SetActive(true);
            if (counter == null)
            {
                break;
            }
            counter.SetActive(false);
            yield return new WaitForSeconds(3);
        }
        _jackpotCor = null;
    }

    //---------------------//
    // TOUCH AND ANIMATION //

    // Applies hover status to the thing based on touch status.
    // Also determines whether to play the wait animation or not.
    public void OnPointerClick(PointerEventData eventData)
    {
        // Event data is null when the click comes from OnUnlock.
        if (eventData != null && eventData.button == PointerEventData.InputButton.Right)
        {
            // Do nothing on right-click but be sure to intercept here so that it isn't handled elsewhere.
            return;
        }

        // Do not respond to click if the theme is not yet implemented
        if (_theme != null && _theme._TagType == ThemeSelectorTags.TagType.ComingSoon) return;

        if (_speedLocked) return;

        if (TuningDataManager.instance == null || !TuningDataManager.instance._tuningDataDownloaded)
        {
            Brain.instance.ShowDownloadingAndErrorDialog(DownloadingAndErrorDialog.DialogState.DownloadingTuningData,
                "clicked a lobby tile without tuning data");
            return;
        }

        if (!TournamentDataManager._dataLoaded)
        {
            Brain.instance.ShowDownloadingAndErrorDialog(DownloadingAndErrorDialog.DialogState.DownloadingTuningData,
              "clicked a lobby tile without tournament data");
            return;
        }

        // Show the download status on clicking the tile again while downloading
        if (_waitingForDownload)
            ShowStatus();

        // is a theme tile and it's locked
        if (_isLocked && !_lobby._locked && _theme != null)
        {
            // ACCIDENT PREVENTION RULES BEGINNING
            // Play a compound 'tick' sound on click if locked, except when Coming Soon has been clicked.
            if (!_nonClickableTags.Contains(_theme._TagType))
            {
                if (AudioPlayer.instance._globalAudio._themeLockedSound._audioClip != null)
                    AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._themeLockedSound);
                // Bring up Key Manager
                if (KeyManagerUI.instance != null)
                {
                    int keyCost = Brain.instance._keyManager.NextMachineUnlockKeyCost(_theme._id);
                    int currentKeys = Brain.instance._keyManager._keys;

                    bool showKeyIndicator = false;
                    bool allowKeyPurchase = true;

                    GameSettings.ThemeSpecificSettings keySettings = GameSettings.instance.GetThemeSettings(_theme._id);

                    if (keySettings != null)
                    {
                        //If we don't need to display keys, we will turn off the keys indicator.
                        if (keySettings.RequiresKeys() == true)
                            showKeyIndicator = keyCost <= currentKeys ? true : false;
                        else
                            allowKeyPurchase = false;
                    }
                    else
                        showKeyIndicator = keyCost <= currentKeys ? true : false;

                    if(allowKeyPurchase == true)
                        KeyManagerUI.instance.ShowWindow(_theme._id, keyCost, showKeyIndicator, this);
                }
            }

            if (_themeTagGO != null)
            {
                // Killing the old tween and resetting the scale stops repeated clicks from
                // compounding. DOScale to 0.95 with 4 yoyo loops of 0.1 s gives two pulses over
                // 0.4 s and ends at scale 1.
                DOTween.Kill(_themeTagGO.transform, false);
                _themeTagGO.transform.localScale = Vector3.one;
                _themeTagGO.transform.DOScale(0.95f, 0.1f).SetLoops(4, LoopType.Yoyo);
            }
        }

        // Sometimes we receive double-input. Android touch I think. Only one recieved without this.
        // Promo Tiles don't play the 'JUMP' animation and thus don't rely on this conditional check.
        if (_waitingForDownload ||
            _isLocked ||
            !TournamentDataManager._dataLoaded ||
            !UiManager.instance.CanLeaveLobby() ||
            gameObject.activeInHierarchy == false ||
            _lobby._locked == true ||
            UiManager.instance._currentFullScreenWindow != null ||
            UiManager.instance._inStateTransition == true ||
            _lobby._themeIsDownloading == true)
        {

            FC.Debug.Log("--------- " + name + "clicked, waiting: " + _waitingForDownload + " / tdm first load: " + TournamentDataManager._dataLoaded + 
                " / leave: " + UiManager.instance.CanLeaveLobby() + 
                " / isLocked " + _isLocked + " / in trans: " + UiManager.instance._inStateTransition +
                " / seeking: " + _lobby._locked + " / _currentFullScreenWindow: " + (UiManager.instance._currentFullScreenWindow != null) +
                " / another theme downloading: " + (_lobby._themeIsDownloading)); 
            return;
        }

        if (_isPromo)
        {
            PromoTileClicked();
            return;
        }

        // The UI transition flag is set once per tile. DownloadStatus below 100 and DownloadError
        // release it.
        if (!_inStateTransition) { UiManager.instance.SetInStateTransition(true); _inStateTransition = true; }

        AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._uiButtonClick);

        // Themes that are already downloaded, or that don't need a download, go straight to
        // loading.
        if (DownloadManager.instance.IsThemeDownloaded(_theme._id) || !_theme._Download)
        {
            PlayButtonClickedDownload();
        }
        else
        {
            UILobby.instance._startPlayingAfterJump = false;
            _waitingForDownload = true;
            if (_callbacks == null)
                _callbacks = new DownloadRequestCallbackGroup();
            _callbacks._successCb = DownloadSuccess;
            _callbacks._statusCb = DownloadStatus;
            _callbacks._errorCb = DownloadError;
            DownloadManager.instance.DownloadTheme(_theme._id, DownloadRequestSource.ThemeSelector, _callbacks);
            _lobby._themeIsDownloading = true;
            // The screen is kept awake for the download. DownloadSuccess and DownloadError restore
            // the system setting.
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
        }
    }

    //Special eventhandling for promo tiles
    private void PromoTileClicked()
    {
        AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._uiButtonClick);
        bool promoWindowUp = PromoManager.instance.PromoTileClicked(this.transform);
        if (!promoWindowUp) //Generic dummy. If a promo has been clicked it will have a refer, if not it's the dummy
        {
            UiManager.instance.AddCreditsButton(transform);
        }
        IAPScreen._refer = "dummy_promo";
    }

    public void OnDrop(PointerEventData eventData)
    {
        // On wide screens a drop also counts as a click. The horizontal drag must stay under the
        // low-speed threshold, and more than 0.05 s must have passed since the last pointer down.
        if (Brain._aspectRatio < 1.6f) return; // we're on tablet, don't execute this via swipe

        float clickTime = Time.time;

        if (System.Math.Abs(eventData.pressPosition.x - eventData.position.x) < _lobby._movementSettings._thresholdForLowSpeedClicks
            && clickTime - _lastClickTime > 0.05f)
            OnPointerClick(eventData);
    }

    // Draw attention to locked themes by deactivating the button. This is done on pointer down, meaning the player forgets their finger is on the button.
    // This artifically causes the button to re-activate, allowing the player to go into the "needs more x" menu's.
    // This also handles tile button speed locks. See also ThemeSelectorCardRotator, part 2 of speed lock.
    public void OnPointerDown(PointerEventData eventData)
    {
        if (GameSettings.instance._isClassic)
        {
            if (_isLocked)
            {
                _button.transition = Selectable.Transition.None;  // No available animation state
            }
            else
            {
                _button.transition = Selectable.Transition.Animation;  // We have a KeyframeAnimation anim state
            }
        }

        // Theme tiles must have a _theme here. Non-clickable tags skip both the click time and the
        // speed lock update.
        if (!_isPromo && _nonClickableTags.Contains(_theme._TagType))
            return;

        _lastClickTime = Time.time;

        // A press while the lobby scrolls faster than the threshold disables the button and sets
        // _speedLocked, which makes OnPointerClick ignore the release.
        if (_lobby._speed > _lobby._movementSettings._thresholdForHighSpeedClicks)
        {
            _button.interactable = false;
            _speedLocked = true;
        }
        else
        {
            _button.interactable = true;
            _speedLocked = false;
        }
    }

    private IEnumerator _playButtonClickedDownloadCor = null;
    void PlayButtonClickedDownload()
    {
        // Re-entrancy guard. Every exit path of the coroutine sets the field back to null.
        if (_playButtonClickedDownloadCor != null)
        {
            return;
        }
        _playButtonClickedDownloadCor = PlayButtonClickedDownloadCor();
        StartCoroutine(_playButtonClickedDownloadCor);
    }

    IEnumerator PlayButtonClickedDownloadCor()
    {
        _waitingForDownload = false;
        // Loading progress advances in stages: 0 at start, 0.3 after the animation frame, 0.5 just
        // before the slot machine is loaded.
        SlotMachine._loadingProgress = 0;
        if (!UiManager.instance.ShouldLoadSlotMachine())
        {
            _playButtonClickedDownloadCor = null;
            HideStatus();
            _lobby.LockScrolling(locked: false, nonInteractive: false);
            yield break;
        }

        ThemeSelectorObjectAnimator anim = GetComponent<ThemeSelectorObjectAnimator>();
        if (anim != null)
        {
            anim.PlayShortAnimation();
            if (AudioPlayer.instance._globalAudio._unlockUnlock._audioClip != null)
                AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._unlockUnlock);
            yield return null;
        }
        else
        {
            yield return null;
        }

        // Locking the lobby makes further clicks on any tile return at the click guard.
        _lobby._locked = true;
        SlotMachine._loadingProgress = 0.3f;
        if (GameSettings.instance._isClassic)
        {
            yield return new WaitForSeconds(1.0f); // wait for closing anim to end and logo preview anim to start
        }
        else
            yield return new WaitForSeconds(0.5f); // Wait for jump animation to end

        _playButtonClickedDownloadCor = null;
        SlotMachine._loadingProgress = 0.5f;
        // The slot machine is only loaded if the tile is still enabled and active after the waits.
        if (enabled == true && gameObject.activeInHierarchy == true)
        {
            HideStatus();
            UiManager.instance.HideLobbyAndLoadSlotMachine(_theme, false, _lobby._tryEnterTournament);
            _lobby._tryEnterTournament = false;
            _lobby._lastThemeIndex = _siblingIndex;
        }
    }

    public bool IsTileOffScreen()
    {
        // Screen edges widened by half a cell. For example, middle 540, width 1080 and cell 300
        // give -150 and 1230.
        float leftLimit = Brain.GetMiddleScreenPosition().x - Brain._screenWidth / 2f - UILobby.instance._tilesGrid.cellSize.x / 2f;
        float rightLimit = Brain.GetMiddleScreenPosition().x + Brain._screenWidth / 2f + UILobby.instance._tilesGrid.cellSize.x / 2f;
        if (transform.position.x > rightLimit || transform.position.x < leftLimit)
        {
            return true;
        }
        return false;
    }

    public void SetUpForSlideIn()
    {
        // This pushes the art a screen width plus half a cell to the right. SlideIn then tweens
        // anchoredPosition back to zero, which is assumed to be the rest position.
        _animationRoot.position = new Vector2(_animationRoot.position.x + Brain._screenWidth + UILobby.instance._tilesGrid.cellSize.x / 2f, _animationRoot.position.y);
    }

    public void SlideIn(float animTime, bool lastOne = false)
    {
        if (lastOne)
        {
            // Only the tile passed lastOne clears the entering-lobby flag and triggers the lobby
            // pop-ups when its tween completes.
            DOTween.To(() => { return _animationRoot.anchoredPosition;  }, (x) => { _animationRoot.anchoredPosition = x; }, 
                Vector2.zero, animTime).SetEase(Ease.OutBack, 0.7f)
                .OnComplete(() => {
                    UiManager.instance._enteringLobbyAnimationsPlaying = false;
                    PromoManager.instance.TryShowingLobbyPopUps();
                });
        }
        else
        {
            DOTween.To(() => { return _animationRoot.anchoredPosition; }, (x) => { _animationRoot.anchoredPosition = x; },
                Vector2.zero, animTime).SetEase(Ease.OutBack, 0.7f);
        }
    }

    public void ShowStatus()
    {
        // A cleared tile has no card or border to grey out, so no status is shown.
        if (_cleared) return;

        if (_downloadAnimation == null)
        {
            // Is not downloading - show setup
            GameObject resource = Resources.Load(GameSettings.instance._footprint.downloadingAnimation) as GameObject;
            Transform t = Utils.InstantiateAsChild(resource.transform, transform);
            _downloadAnimation = t.GetComponent<DownloadAnimationControllerBase>();
            _downloadAnimation._parentTile = this;

            // Update texture on status
            if (GameSettings.instance._isSlotsVacation)
            {
                _lobbyCard.GetComponent<Image>().color = Color.grey;
                _border.GetComponentInChildren<Image>().color = Color.grey;
            }

            // Hide secondary tag (NEW, etc)
            if (_secondaryTagGO != null)
            {
                _secondaryTagGO.gameObject.SetActive(false);
            }
        }
    }
    public void HideStatus()
    {
        if (_downloadAnimation != null)
        {
            _downloadAnimation.OnHide();
            Destroy(_downloadAnimation.gameObject);

            // Colours are only restored while the art still exists.
            if (GameSettings.instance._isSlotsVacation && !_cleared)
            {
                _lobbyCard.GetComponent<Image>().color = Color.white;
                _border.GetComponentInChildren<Image>().color = Color.white;
            }

            if (_secondaryTagGO != null)
            {
                _secondaryTagGO.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Callback from Download Animation Controller
    /// </summary>
    public void OnUnlock()
    {
        if (_downloadAnimation != null)
        {
            _downloadAnimation.AnimateOnUnlock();
            // OnPointerClick accepts null event data, and passing it re-runs the click path now
            // that the theme is unlocked.
            OnPointerClick(null);
        }
    }

    /// <summary>
    /// Gets called when a theme is successfully downloaded.
    /// </summary>
    /// <param name="req"></param>
    private bool DownloadSuccess(DownloadRequest req)
    {
        // Unity overloads == so that a destroyed component compares equal to null. The download
        // callback can arrive after the tile is gone, and this check keeps it from touching a dead
        // object.
        if (this == null || gameObject == null)
            return true;
        _waitingForDownload = false;
        _lobby._themeIsDownloading = false;
        _lobby.LockScrolling(locked: true, nonInteractive: false);
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
        // Scrolling is locked first. If the tile has scrolled out of view, the lobby is asked to
        // select the theme instead of starting it from here.
        if (IsTileOffScreen())
        {
            _lobby.SelectTheme(_theme._id, true, 0.5f, false);
        }
        else
        {
            PlayButtonClickedDownload();
        }
        return true;
    }

    /// <summary>
    /// Gets called when the status of the download changes.
    /// </summary>
    /// <param name="status"></param>
    protected virtual void DownloadStatus(int status)
    {
        if (this == null || gameObject == null)
            return;
        // Releasing the transition flag while progress is below 100 keeps the rest of the UI
        // usable during a long download.
        if (status < 100 && _inStateTransition == true) { _inStateTransition = false; UiManager.instance.SetInStateTransition(false); }
        ShowStatus();
        if (_downloadAnimation != null)
        {
            _downloadAnimation.progress = status;
        }
    }

    /// <summary>
    /// Gets called when a theme download fails
    /// </summary>
    /// <param name="req"></param>
    protected virtual void DownloadError(DownloadRequest req)
    {
        if (this == null || gameObject == null)
            return;
        _waitingForDownload = false;
        ShowStatus();
        if (_inStateTransition == true) { _inStateTransition = false; UiManager.instance.SetInStateTransition(false); }
        if (_downloadAnimation != null)
        {
            _downloadAnimation.ShowError("Download Error");
        }
        // Clearing the lobby-wide downloading flag lets other tiles pass the click guard again.
        _lobby._themeIsDownloading = false;
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
    }
}
