/*
 * Drives the lights UI around the slot machine: a top info panel that shows either a bonus counter
 * or a progressive jackpot, side cabinet and background sprites, an optional laughing head
 * animation, a glow material shared by the glow images, and highlights on the credits and level
 * areas. Awake registers the instance, and Start clones the glow material and subscribes to
 * SlotMachine load and disable events, so SlotMachine.instance must exist by then. On load the
 * theme's chance voice clip replaces the one in ReelSpinManager's sound dictionary, and on disable
 * the saved clip goes back, any laughing head is destroyed and its sound entry is nulled. The
 * bonus display expects SetBonusDataInitial first; UpdateBonusData calls then raise a target
 * multiplier that a single coroutine counts up to, one step every half second.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using CM;
using DG.Tweening;

public class UiManagerLights : MonoBehaviour
{
    /// <summary>
    /// Set by the last instance to wake; a second instance logs an error but still takes over.
    /// </summary>
    public static UiManagerLights instance;

    /// <summary>
    /// Pairs a cabinet style with its sprite; SetSideCabinets uses the first entry in _cabnets
    /// whose style matches.
    /// </summary>
    [System.Serializable]
    public class Cabinet
    {
        public enum Styles
        {
            Silver,
            Gold
        }

        public Styles _style;
        public Sprite _sprite;
    }

    public Image[] _bgImages;
    public TextMeshProUGUI _bonusCredits;
    public TextMeshProUGUI _bonusMultiplier;
    public TextMeshProUGUI _bonusTotal;
    public Image _bonusImage;
    public ParticleSystem[] _bonusImageVfx;
    public GameObject _bonusRoot; 
    public GameObject _jackpotRoot;
    public GameObject _topInfoPanel;
    public Transform _laughingHeadRoot;
    public Image[] _sideCabinetImages;

    [Header("Machine Lights")]

    public Texture2D _rainbowTexture;
    public Texture2D _aniticipationTexture;

    public GameObject _tbGlow;
    public GameObject[] _otherGlows;
    public Material _glowMaterial;
    public CanvasGroup _glowGroup;

    [Header("Credits and Level Area")]

    public GameObject _creditsHighlight;
    public GameObject _levelHighlight;

    /// <summary>
    /// Target multiplier built up by UpdateBonusData; _currentDisplayedMultiplier trails it one
    /// step per coroutine pass.
    /// </summary>
    private int _currentBonusMultiplier = 0;
    private int _currentDisplayedMultiplier = 0;
    private int _bonusCreditsValue = 0;

    /// <summary>
    /// Non-null while the counting coroutine runs, so UpdateBonusData never starts a second one.
    /// </summary>
    private Coroutine _updateBonusCor = null;
    private SkeletonAnimation _laughingHead = null;

    private Texture2D _themeSpinTexture = null;
    private Color _themeAnticipationColor = Color.white;

    /// <summary>
    /// The dictionary's previous VOChance clip, held while the theme's clip replaces it; null means
    /// there is nothing to restore.
    /// </summary>
    private FCSoundClip _originalChance = null;

    public Cabinet[] _cabnets;

    private void Awake()
    {
        if (instance != null)
        {
            FC.Debug.LogError("Oops, multiple UiManagerLights instances");
        }

        instance = this;
    }

    // Use this for initialization
    void Start()
    {
        // Cloned so the SetFloat and SetColor calls below change only this instance's glows, and
        // since every glow image gets the same clone one change updates them all.
        _glowMaterial = new Material(_glowMaterial);

        _tbGlow.GetComponent<Image>().material = _glowMaterial;

        foreach(GameObject go in _otherGlows)
        {
            go.GetComponent<Image>().material = _glowMaterial;
        }

        SlotMachine.instance.OnLoad += OnSlotMachineLoad;
        SlotMachine.instance.OnBeforeDisable += OnSlotMachineDisable;
    }

    void OnDestroy()
    {
    }

    void OnSlotMachineLoad()
    {
        if(TournamentDataManager.instance.ProgressiveTournamentActive())
        {
            ShowJackpotArea();
        }

        SlotMachineThemeConfig themeConfig = SlotMachine.instance._themeConfig;

        // The swap needs both a theme clip and a live ReelSpinManager; otherwise _originalChance
        // stays null and disable restores nothing.
        if(themeConfig._chance != null && ReelSpinManager.instance != null)
        {
            _originalChance = ReelSpinManager.instance._sfxDict[ReelSpinSFX.VOChance];
            ReelSpinManager.instance._sfxDict[ReelSpinSFX.VOChance] = themeConfig._chance;
        }

        AnimateCredits(false);
        AnimateLevel(false);
    }

    void OnSlotMachineDisable()
    {
        // Only a theme that called SetLaughingHead has a head to remove, so the global flag and
        // sound entry are cleared with it.
        if(_laughingHead != null)
        {
            Destroy(_laughingHead.gameObject);
            _laughingHead = null;

            if(ReelSpinManager.instance._sfxDict.ContainsKey(ReelSpinSFX.ThemeLaughingHead))
            {
                // The entry is set to null rather than removed, so SetLaughingHead later
                // overwrites it through the ContainsKey branch.
                ReelSpinManager.instance._sfxDict[ReelSpinSFX.ThemeLaughingHead] = null;
            }

            CustomLightsUiSetup.useLaughingHead = false;
        }

        HideTopInfoPanel();

        // Clearing _originalChance after restoring keeps a later disable from writing it back
        // again.
        if(ReelSpinManager.instance != null && _originalChance != null)
        {
            ReelSpinManager.instance._sfxDict[ReelSpinSFX.VOChance] = _originalChance;
            _originalChance = null;
        }

        AnimateCredits(false);
        AnimateLevel(false);
    }

    public void ShowBonusArea()
    {
        ShowTopInfoPanel();
        _jackpotRoot.SetActive(false);
        _bonusRoot.SetActive(true);
    }

    public void HideBonusArea()
    {
        //If a progressive tournament is active diplay the prog jackpot, if not, hide top info panel
        if(TournamentDataManager.instance.ProgressiveTournamentActive())
        {
            ShowJackpotArea();
        }
        else
        {
            HideTopInfoPanel();
        }
    }

    public void ShowJackpotArea()
    {
        ShowTopInfoPanel();
        _jackpotRoot.SetActive(true);
        _bonusRoot.SetActive(false);
    }

    public void HideTopInfoPanel()
    {
        _topInfoPanel.SetActive(false);
    }

    public void ShowTopInfoPanel()
    {
        _topInfoPanel.SetActive(true);
    }

    public void SetSideCabinets(Cabinet.Styles style)
    {
        Sprite bgSprite = null;

        foreach(Cabinet c in _cabnets)
        {
            if(c._style == style)
            {
                bgSprite = c._sprite;
                break;
            }
        }

        // With no matching style the side images keep whatever sprite they already had.
        if(bgSprite != null)
        {
            foreach(Image img in _sideCabinetImages)
            {
                img.sprite = bgSprite;
            }
        }
    }

    public void SetBonusDataInitial(int bonusCredits, Sprite icon)
    {
        _bonusCreditsValue = bonusCredits;
        _bonusCredits.text = HelperMethods.ConvertToShortNumberNotation(bonusCredits);

        _bonusMultiplier.text = "0";
        _bonusTotal.text = "0";
        // Both counters go back to zero so the coroutine counts up from the start of the new
        // bonus.
        _currentBonusMultiplier = _currentDisplayedMultiplier = 0;
        _bonusImage.sprite = icon;

        int numParticles = _bonusImageVfx.Length;

        // Particle objects are switched on but left silent until each counting step enables
        // emission.
        for(int i = 0, count = numParticles; i < count; i++)
        {
            _bonusImageVfx[i].gameObject.SetActive(true);
            _bonusImageVfx[i].enableEmission = false;
        }
    }

    /// <summary>
    /// Calls add up: with a target of 2, a display at 0 and a call with 3, the target becomes 5 and
    /// the display steps 1 to 5; a call made while the coroutine runs only raises the target its
    /// loop condition reads.
    /// </summary>
    public void UpdateBonusData(int additonalMultiplier)
    {
        _currentBonusMultiplier += additonalMultiplier;

        if(_updateBonusCor == null)
        {
            _updateBonusCor = StartCoroutine(UpdateBonusDataCor());
        }
    }

    IEnumerator UpdateBonusDataCor()
    {
        int totalParticles = _bonusImageVfx.Length;

        while(_currentDisplayedMultiplier < _currentBonusMultiplier)
        {
            _currentDisplayedMultiplier++;

            _bonusMultiplier.text = _currentDisplayedMultiplier.ToString();
            // Total is the displayed step times the bonus credits, so 100 credits shows 100, 200
            // and so on up to 500 for a multiplier of 5.
            _bonusTotal.text = HelperMethods.ConvertToShortNumberNotation(_currentDisplayedMultiplier * _bonusCreditsValue);

            for(int i = 0; i < totalParticles; i++)
            {
                _bonusImageVfx[i].enableEmission = true;
                _bonusImageVfx[i].Play();
            }

            _bonusImage.transform.DOPunchScale(new Vector3(1.3f, 1.3f), 0.5f, 0, 0.0f);

            // Each step lasts half a second, matching the punch tween, before emission is switched
            // back off.
            yield return new WaitForSeconds(0.5f);

            for(int i = 0; i < totalParticles; i++)
            {
                _bonusImageVfx[i].enableEmission = false;
            }
        }

        // Cleared at the end so the next UpdateBonusData can start a fresh coroutine.
        _updateBonusCor = null;
    }

    public void SetThemeVfx(Texture2D themeSpin, Color themeSecondary)
    {
        _themeSpinTexture = themeSpin;
        _themeAnticipationColor = themeSecondary;
    }

    public void SetBackground(Sprite bg)
    {
        foreach(Image img in _bgImages)
        {
            img.sprite = bg;
        }
    }

    public void SetLaughingHead(SkeletonAnimation anim, Vector2 pos, Vector2 scale, FCSoundClip laughingHeadSound)
    {
        if(anim == null)
        {
            return;
        }

        // The copy starts inactive under _laughingHeadRoot and only becomes visible through
        // PlayLaughingHeadAnimation.
        GameObject obj = Instantiate(anim.gameObject);
        obj.SetActive(false);

        _laughingHead = obj.GetComponent<SkeletonAnimation>();
        _laughingHead.overrideVertexColor = true;

        obj.transform.SetParent(_laughingHeadRoot, false);
        obj.transform.localPosition = pos;
        obj.transform.localScale = scale;

        // The sound is registered only when it has a clip, adding the key if the dictionary lacks
        // it.
        if(laughingHeadSound._audioClip != null)
        {
            if(ReelSpinManager.instance._sfxDict.ContainsKey(ReelSpinSFX.ThemeLaughingHead))
            {
                ReelSpinManager.instance._sfxDict[ReelSpinSFX.ThemeLaughingHead] = laughingHeadSound;
            }
            else
            {
                ReelSpinManager.instance._sfxDict.Add(ReelSpinSFX.ThemeLaughingHead, laughingHeadSound);
            }
        }
        
        CustomLightsUiSetup.useLaughingHead = true;
    }

    public void PlayLaughingHeadAnimation()
    {
        // Returns when there is no head or it is already showing, so an animation in progress is
        // not restarted.
        if(_laughingHead == null || _laughingHead.gameObject == null || _laughingHead.gameObject.activeSelf)
        {
            return;
        }

        _laughingHead.Reset();

        // Fades the head in over 0.35 s by scaling its vertex colour from 0 to 1, which
        // overrideVertexColor allows.
        DOTween.To(()=> 0.0f, (alpha) =>
        {
            _laughingHead.vertexColor = Color.white * alpha;
        }, 1.0f, 0.35f);

        _laughingHead.gameObject.SetActive(true);

        // When the animation ends the head fades out over 0.35 s and is deactivated, ready for the
        // next call.
        _laughingHead.state.End += (state, index) =>
        {
            DOTween.To(() => 1.0f, (alpha) =>
            {
                _laughingHead.vertexColor = Color.white * alpha;

            }, 0.0f, 0.35f).OnComplete(() =>
            {
                _laughingHead.gameObject.SetActive(false);
            });
        };
    }

    public void SetMachineVfx(ReelSpinVFXConfiguration vfx)
    {
        // A null or None configuration hides all glow through the group alpha; otherwise the alpha
        // is the configured intensity.
        if(vfx == null || vfx._type == ReelSpinVFXConfiguration.ReelSpinVfxType.None)
        {
            _glowGroup.alpha = 0.0f;

            // no game theme vfx or game theme vfx not assigned, just hide all glow
            return;
        }
        else
        {
            _glowGroup.alpha = vfx._intensity;
        }

        if(vfx._type == ReelSpinVFXConfiguration.ReelSpinVfxType.Rainbow)
        {
            _glowMaterial.SetFloat("_RainbowMode", 1);
            _glowMaterial.SetFloat("_RainbowSpeed", vfx._rainbowSpeed);
            _glowMaterial.SetFloat("_RainbowStart", vfx._rainbowStart);

            _tbGlow.SetActive(true);

            // RainbowSideOnly hides _tbGlow and then falls through to the Rainbow case for its
            // texture and white colour.
            switch(vfx._rainbowType)
            {
                case ReelSpinVFXConfiguration.RainbowType.RainbowSideOnly:
                {
                    _tbGlow.SetActive(false);
                    goto case ReelSpinVFXConfiguration.RainbowType.Rainbow;
                }
                case ReelSpinVFXConfiguration.RainbowType.Rainbow:
                {
                    _glowMaterial.SetTexture("_Rainbow", _rainbowTexture);
                    _glowMaterial.SetColor("_Color", Color.white);
                }
                break;
                case ReelSpinVFXConfiguration.RainbowType.ThemeAnticipation:
                {
                    // Uses the colour stored by SetThemeVfx, or white if it was never called.
                    _glowMaterial.SetTexture("_Rainbow", _aniticipationTexture);
                    _glowMaterial.SetColor("_Color", _themeAnticipationColor);
                }
                break;
                case ReelSpinVFXConfiguration.RainbowType.ThemeSpin:
                {
                    // Uses the texture stored by SetThemeVfx, which stays null until that call.
                    _glowMaterial.SetTexture("_Rainbow", _themeSpinTexture);
                    _glowMaterial.SetColor("_Color", Color.white);
                }
                break;
            }
        }
        else if(vfx._type == ReelSpinVFXConfiguration.ReelSpinVfxType.SolidColor)
        {
            // Solid colour turns rainbow mode off and tints with the configuration's colour.
            _glowMaterial.SetFloat("_RainbowMode", 0);
            _glowMaterial.SetColor("_Color", vfx.GetColor());
        }
    }

    /// <summary>
    /// A default from (transparent black) means start at the material's current colour, so
    /// transparent black cannot be given as an explicit start.
    /// </summary>
    void FadeGlow(Color to, float time, Color from = default(Color), System.Action onComplete = null)
    {
        DOTween.To(() =>
        {
            return from == default(Color) ? _glowMaterial.GetColor("_Color") : from;
        }, (color) =>
        {
            _glowMaterial.SetColor("_Color", color);

        }, to, time).OnComplete(()=> { if(onComplete != null) { onComplete(); } });
    }

    public void AnimateCredits(bool val)
    {
        if(_creditsHighlight == null)
        {
            return;
        }

        _creditsHighlight.SetActive(val);

        // Switching the highlight off also cancels any timed highlight from AnimateCreditsFor.
        if(val == false)
        {
            _creditsAnimTime = 0.0f;
        }
    }

    public void AnimateLevel(bool val)
    {
        if(_levelHighlight == null)
        {
            return;
        }

        _levelHighlight.SetActive(val);
    }

    /// <summary>
    /// Seconds left on a timed credits highlight; zero or less means no timer is running.
    /// </summary>
    float _creditsAnimTime = 0.0f;

    /// <summary>
    /// AnimateCreditsFor(2) shows the highlight and Update turns it off once about two seconds of
    /// frame time have passed.
    /// </summary>
    public void AnimateCreditsFor(float time)
    {
        AnimateCredits(true);
        _creditsAnimTime = time;
    }

    private void Update()
    {
        float prev = _creditsAnimTime;

        if(_creditsAnimTime > 0.0f)
        {
            _creditsAnimTime -= Time.deltaTime;

            // The highlight is turned off on the frame the countdown drops below zero, after which
            // the outer check stops further work.
            if(_creditsAnimTime < 0.0f )
            {
                if(prev > 0.0f)
                {
                    AnimateCredits(false);
                }
            }
        }
    }
}
