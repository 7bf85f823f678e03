/*
 * Drives a full-screen popup that shows one of four VIP messages: a Facebook sync prompt, a
 * level-up announcement, a points reward or a warning that VIP status may lapse. A caller picks
 * the mode with SetVipPopUp, which turns on the needed child objects, fills in the texts and adds
 * a click listener to a button. While the warning is shown, Update rewrites the countdown every
 * frame. On a level-up that awards keys, Hide is intercepted: AnimateGivingKeys flies the keys to
 * the key counter and credits them, and the final key's callback is what actually closes the
 * window.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using FC;
using TMPro;
using UnityEngine.Events;

// Popup showing info about VIP
// - LevelUp
// - Received Points
// - Decay warning
// - FB Connect
public class VipPopUpWindow : FullScreenWindow
{
    /// <summary>
    /// The mode set by SetVipPopUp; of these, Update acts only on DECAY_WARNING.
    /// </summary>
    public enum VipPopUpType
    {
        FACEBOOK_CONNECT,
        LEVEL_UP,
        GAIN_POINTS,
        DECAY_WARNING
    };

    // Black canvas with camera
    public Canvas _canvas;

    public TextMeshProUGUI _mainText;
    public TextMeshProUGUI _subText;

    public RectTransform _panelMain;
    public UnityEngine.UI.Image _mainImage;

    // Which kind of popup this window is showing
    VipPopUpType _type;

    /// <summary>
    /// Turned on only in the decay warning layout.
    /// </summary>
    public GameObject[] _coins;

    public GameObject _box;
    public TextBoxProxy _boxText;

    public GameObject _glowEffect;

    /// <summary>
    /// Key slots in display order; only the first ten at most are ever shown or animated.
    /// </summary>
    public UnityEngine.UI.Image[] _keyImages;

    public GameObject _congratsText;

    public GameObject _youWonText;

    public Button _facebookButton;

    public Button _greenButton;
    public TextBoxProxy _greenButtonText;

    /// <summary>
    /// When set, the points text uses plain words instead of an inline sprite, and the level-up
    /// skips the key row altogether.
    /// </summary>
    public bool _revampLayout;

    /// <summary>
    /// Set only by the level-up branch when keys are awarded; it makes Hide play the key animation
    /// and EnterVipClicked wait for the close.
    /// </summary>
    bool _givingKeys;
    /// <summary>
    /// Keeps the full, uncapped count; AnimateGivingKeys folds anything above ten into the last
    /// key.
    /// </summary>
    int _keysToGive;

    /// <summary>
    /// Stops a repeated Hide from starting a second animation or closing early; it is never cleared
    /// here, so the last key's callback calls base.Hide directly.
    /// </summary>
    bool _keysAnimationRunning;

    VipManagerModel _model;

    /// <summary>
    /// Each Awake overwrites this, so it points at the most recently created window.
    /// </summary>
    public static VipPopUpWindow instance;

    public override void Awake()
    {
        base.Awake();
        instance = this;
        _model = Brain.instance._vipManagerModel;

        // For some reason this will sometimes not be set automatically, so
        // we will set it here just to make sure
        if (_canvas != null)
        {
            _canvas.worldCamera = CameraLocator.instance._ui;
        }
    }

    public override void Start()
    {
        base.Start();
        DoneLoading();
    }

    public void Update()
    {
        // With 3 days left this shows "3 days to make..."; with 0 days, 5 hours and 7 minutes it
        // shows "5:7 to make...".
        if (_type == VipPopUpType.DECAY_WARNING)
        {
            System.TimeSpan timeLeft = _model.GetTimeLeftInCurrentMonth();
            if (timeLeft.Days > 0)
            {
                string days = "days";
                if (timeLeft.Days == 1)
                {
                    days = "day";
                }
                _subText.text = string.Format("{0} {1} to make a purchase and maintain your VIP status.", timeLeft.Days, days);
            }
            else
            {
                _subText.text = string.Format("{0}:{1} to make a purchase and maintain your VIP status.", timeLeft.Hours, timeLeft.Minutes);
            }
        }
    }

    /// <summary>
    /// The meaning of arg depends on type: a point amount for GAIN_POINTS, a number of days for
    /// LEVEL_UP, and unused otherwise. Listeners are added with AddListener, so each call stacks
    /// another one on the button.
    /// </summary>
    public void SetVipPopUp(VipPopUpType type, int arg = 100)
    {
        _type = type;
        VipManagerView view = VipManagerView.instance;
        VipManagerModel model = Brain.instance._vipManagerModel;

        switch (type)
        {
            case (VipPopUpType.DECAY_WARNING):
                System.TimeSpan timeLeft = _model.GetTimeLeftInCurrentMonth();

                _mainText.text = "You haven't purchased coins recently!";
                if (timeLeft.Days > 0)
                {
                    string days = "days";
                    if (timeLeft.Days == 1)
                    {
                        days = "day";
                    }
                    _subText.text = string.Format("{0} {1} to make a purchase and maintain your VIP status.", timeLeft.Days, days);
                }
                else
                {
                    _subText.text = string.Format("{0}:{1} to make a purchase and maintain your VIP status.", timeLeft.Hours, timeLeft.Minutes);
                }

                _mainImage.gameObject.SetActive(false);
                _mainText.gameObject.SetActive(true);
                _subText.gameObject.SetActive(true);

                for (int i = 0, icap = _coins.Length; i < icap; ++i)
                {
                    _coins[i].gameObject.SetActive(true);
                }

                _greenButtonText.text = "Buy Coins!";
                // Opens the coin purchase flow and records "VIP" as the referral source.
                _greenButton.onClick.AddListener(() => {
                    UiManager.instance.AddCreditsButton();
                    IAPScreen._refer = "VIP";
                });
                break;

            case (VipPopUpType.GAIN_POINTS):
                _congratsText.gameObject.SetActive(true);
                _youWonText.gameObject.SetActive(true);

                _box.gameObject.SetActive(true);
                // With arg 100 this gives "100 VIP POINTS", or "<sprite=0> 100", where the tag is
                // a TextMeshPro inline sprite.
                _boxText.text = string.Format(_revampLayout ? "{0} VIP POINTS" : "<sprite=0> {0}", arg);

                _greenButtonText.text = "Enter Vip!";
                _greenButton.onClick.AddListener(() => {
                    view.ForceOpenVipWindow();
                });
                break;

            case (VipPopUpType.LEVEL_UP):
                int currentLevel = Brain.instance._vipManagerModel.GetCurrentLevel();
                _congratsText.gameObject.SetActive(true);

                _mainImage.gameObject.SetActive(true);
                _mainImage.sprite = view.GetBigSpriteForVipLevel(currentLevel);
                if (_glowEffect != null)
                {
                    _glowEffect.gameObject.SetActive(true);
                }

                _box.gameObject.SetActive(true);
                _boxText.text = model.GetCurrentVipLevelName();

                // arg counts days, so 3 gives 72 hours; if the configured all-themes unlock time
                // is longer than 72, the text says "another 72 hours".
                int hours = arg * 24;
                string extra = string.Empty;
                if (DataPersister.instance._data.vipAllThemesUnlockHours > hours)
                {
                    extra = "another ";
                }

                _mainText.gameObject.SetActive(true);
                _mainText.fontSize = 28;
                _mainText.text = string.Format("You've reached a new VIP level! \n All machines unlocked for {0}{1} hours!", extra, hours);


                // Only the older layout without level-based theme unlocks shows the key row.
                if (_revampLayout)
                {
                    _subText.gameObject.SetActive(false);
                }
                else if (GameSettings.instance._unlockThemesByLevel)
                {
                    _subText.gameObject.SetActive(false);
                    
                }
                else
                {
                    int keysToGive = model.GetTotalKeysForLevelUp(arg);
                    if (keysToGive > 0)
                    {
                        _subText.gameObject.SetActive(true);
                        _subText.fontSize = 28;
                        _subText.text = string.Format("You've won {0} free keys!", keysToGive);
                        _keysToGive = keysToGive;

                        // For 13 keys the text still says 13 and _keysToGive stays 13, but only
                        // ten images are turned on.
                        if (keysToGive > 10)
                        {
                            FC.Debug.LogError("THIS WINDOW IS WIDE ENOUGH FOR 10 KEYS!");
                            keysToGive = 10;
                        }

                        for (int i = 0; i < keysToGive; ++i)
                        {
                            _keyImages[i].gameObject.SetActive(true);
                        }

                        _givingKeys = true;
                    }
                    // Grows the panel by 180 to fit the key row, even when no keys are awarded.
                    _panelMain.sizeDelta = new Vector2(_panelMain.sizeDelta.x, _panelMain.sizeDelta.y + 180);
                }

                _greenButtonText.text = "ENTER VIP";
                _greenButton.onClick.AddListener(() => {
                    EnterVipClicked();
                });
                break;

            case (VipPopUpType.FACEBOOK_CONNECT):
                _mainImage.gameObject.SetActive(true);

                _mainText.gameObject.SetActive(true);
                _mainText.text = "Sync your VIP status!";

                _subText.gameObject.SetActive(true);
                _subText.text = "Protect your game data.";

                _greenButton.gameObject.SetActive(false);

                _facebookButton.gameObject.SetActive(true);
                _facebookButton.onClick.AddListener(() => {
                    SocialNetworkFacebook.FacebookLogin(null, null, false);
                });
                break;

            default:
                break;
        }

    }

    /// <summary>
    /// With keys pending, the first call starts the animation instead of closing; calls made while
    /// it runs do nothing.
    /// </summary>
    public override void Hide()
    {
        // If there is points or a key to give them, animate that first
        if (_givingKeys && !_keysAnimationRunning)
        {
            StartCoroutine(AnimateGivingKeys());
            _keysAnimationRunning = true;
        }
        else if (!_keysAnimationRunning)
        {
            base.Hide();
        }
    }

    // Clicked on "Enter Vip" on the level up popup
    public void EnterVipClicked()
    {
        // We are giving keys, so we should make vipWindow open after that has finished
        if (_givingKeys)
        {
            // Opens the VIP window only once the keys have been credited and the window has
            // closed.
            AddOnCloseCallback(VipManagerView.instance.ForceOpenVipWindow);
        }
        else
        {
            VipManagerView.instance.ForceOpenVipWindow();
        } 
    }

    /// <summary>
    /// For 13 keys, amount is 10 and extra is 3: keys one to nine each animate and credit one, and
    /// the tenth animates and credits four before hiding, for 13 in total.
    /// </summary>
    IEnumerator AnimateGivingKeys()
    {         
        int amount = _keysToGive;
        int extra = 0;
        if (amount > 10)
        {
            extra = amount - 10;
            amount = 10;
        }

        Vector3 end = KeyManagerUI.instance._keyLocator.transform.position;
        for (int i = 0; i < amount; ++i)
        {
            Vector3 start = _keyImages[i].transform.position;
            // Start and end both get z of -20, so each key flies in one plane.
            start.z = -20.0f;
            end.z = start.z;

            if (i == amount - 1)
            {
                KeyManagerUI.instance.AnimateKeys(start, end, 1 + extra, 0.0f,
                    delegate () {
                        KeyManagerUI.instance.AddKeys(1 + extra);
                        base.Hide();
                    });
            }
            else
            {
                KeyManagerUI.instance.AnimateKeys(start, end, 1, 0.0f,
                    delegate () {
                        KeyManagerUI.instance.AddKeys(1);
                    });
            }

            // Wait one frame before we hide the key image, because otherwise
            // we can see a glimpse of a doubled up key when AnimateKeys is taking over
            // the key rendering
            yield return 1;
            // A transparent colour hides the slot's image while leaving the slot in place.
            _keyImages[i].color = new Color(0, 0, 0, 0);
            // Launches are 0.3 seconds apart, so ten keys take about three seconds to start.
            yield return new WaitForSeconds(0.3f);
        }
    }
}
