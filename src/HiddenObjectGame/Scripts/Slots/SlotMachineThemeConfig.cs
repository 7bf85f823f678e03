using JsonFx.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

[JsonSerializationMode(JsonSerializationModes.ChildDerived)]
public class SlotMachineThemeConfig : MonoBehaviour
{
    //-- Theme config

    [JsonSerialize]
    public string _name;
    [JsonSerialize]
    public string _id;
    [JsonSerialize]
    public SlotReelModel.ReelConfigId _reelConfigId;

    [Multiline]
    public String _unlockText;

    public ThemeSelectorTags.TagType _tagType;

    // If set, this replaces the base theme UI.
    public GameObject _themeSpecificUIObjectPrefab;
    public GameObject _customMechanicsContainer;

    /// <summary>
    /// Channels are bytes over 255: 0x9A/255 ≈ 0.604, 0x63/255 ≈ 0.388, blue 0 and alpha 1.
    /// </summary>
    public Color _tournamentSideBarTextColor = new Color(0x9A / 255f, 0x63 / 255f, 0x00 / 255f, 0xFF / 255f); //9A6300 

    [Header("Symbols")]
    public Symbol[] _symbols;    // order of symbols that the theme designers like. This is the order they are shown on Tower and pay chart.

    [Header("Audio")]
    public FCMusicClip _music;
    public FCSoundClip _reelStart;
    public FCSoundClip _reelStop;
    public FCSoundClip _suspenseSound;
    public FCSoundClip _laughingHead;
    public FCSoundClip _chance;

    [Header("Art config")]
    // Surfacing to inspector
    public NewConfig _config;

    // Class for definitions

    [Serializable]
    public class NewConfig
    {
        public Sprite _reelBg;
    }

    // property for neatness
    public SlotMachineThemeConfig _themeConfig { get { return this; } }

    public SlotMachineThemeConfig _themeConfigNew { get { return null; } }

    [Header("Bets")]
    [JsonSerialize]
    public float _bigWinWager = 4.0f;

    [Header("Min bet")]
    public bool _useMinBet;
    public int _minBet = 0;

    [Header("Tuning")]
    [JsonSerialize]
    public bool _useSlotDesignerTuning;
    [JsonSerialize]
    public TextAsset _tuningConfig;                                  // theme specific configuration file.

    [JsonSerialize]
    public bool _use1024Paylines = false;
    [JsonSerialize]
    public bool _useTallSymbols;                                    // use tall symbols on reels 2, 3, and 4
    [JsonSerialize]
    public bool _variableHeightTallSymbols;                         // the extra symbols on tall symbols have variable height and not always 1 symbol height
    [JsonSerialize]
    public int _tallSymbolHeight = 3;                               // how tall is the extra symbol in symbol heights?
    [JsonSerialize]
    public int _scatterWinCount = 3;                                // number of scatter symbols needed for a scatter pay
    [JsonSerialize]
    public int _scatterWinCountFreeSpins = 3;                       // number of scatter symbols needed for a scatter pay in free spins
    [JsonSerialize]
    public SymbolValue _extraSuspenseSymbol;                        // symbol that will cause extra suspense if seen on reel 1 or 2
    [JsonSerialize]
    public float _expectedWinPerFreeSpin;                            // expected average win per free spin
    [JsonSerialize]
    public float _expectedWinFromBonus;                             // expected average win for the bonus if theme has a fixed win per bonus

    [Header("Experience")]
    public bool _useCustomExperienceFromBet;
    public double _customExperienceFromBet = 0.8;                    // special values for experience added per dollar bet


    [Header("Tutorial")]
    public MachineSymbolTutorial _customTutorial;                   // If set, overrides the default helpscreen for symbol changes.
    [JsonSerialize]
    public SymbolValue[] _helpScreenSymbols;                        // The three symbols to show in the helpscreen tutorial.
    public int[] _helpScreenReels;                                  // (optional) The reels or columns to highlight in the helpscreen tutorial.  Leave empty to use bottom row for symbols.
    public int _helpScreenPositions = -1;                            // (optional) The positions or rows to highlight in the helpscreen tutorial. Leave empty to use 0 unless not 3x5.
    public bool _showPaytableOnStart = false;

    [Header("Pay table")]
    public Paytable.CustomPageInfo[] _paytablePages;

    [Header("Bonus Game")]
    public SlotMachineBonusGameType _bonusGameType;                 // type of bonus game.
    public GameObject _genericMiniGamePrefab;                       // If configured, we will instantiate this within the GenericMiniGameController to show the bonus game.
    public bool _canOverrideJackpot = true;                         // Certain Slot Machines (i.e junglebook) dont want the JP affected by Whale Hunt, so this stops that.

    [Header("Options")]
    public bool _showRegularMessages = true;                        // Used to toggle whether to show Wins (e.g. Mega Win!, Small Win!; default is true ) 
    public bool _playCoinHitSound = true;                           // Used to toggle whether or not to show the CashSpin_CoinHit sound
    public bool _playExperienceSound = true;                        // Used to toggle whether or not to play "exp_win_fanfare"

    public bool _alwaysSpewCoinsOnWin = false;                      // Always drop coins on win
    public float _paylineAnimationTime;                             // If set, specify a different time that the payline animation stays up (on larger window sizes, this can be too quick)
    public int _paylineNumPulses = 2;                               // How many times to pulse the payline when animating it. Set to zero to have it continuously pulse until the next payline occurs.
    public bool _useCustomReelPadding;
    public float _customReelPadding = 11.0f;
    public bool _useCustomReelMaskSize;                                 // To use the Inspector value for _customReelMaskSize
    public Vector2 _customReelMaskSize;                             // Used to set the size of the reel mask
    public bool _useCustomIconsSize;                                    // To use the Inspector value for _customIconSize
    public Vector2 _customIconSize;                                 // Each theme may use a predefined size of symbols, specified in inspector.
    public bool _useInnerShadow;                                    // Each theme can toggle whether to use inner-shadow to enhance the paying 3-strip symbol.        
    public bool _scaleSymbolsBasedOnDistance;                       // Toggle whether or not the pay symbols on the middle screen should scale based on distance from camera (i.e. so farther ones stay smaller)

    public bool _useCustomPaylinesColor;
    public Color _customPaylinesColor = Color.white;

    public int _reelStripStart;                                     // Controls which index the reels initialize at for spin resolution.  Useful for avoiding wins on start.

    [Header("Spin tuning")]
    public SlotMachineSpinConfigAsset _spinConfig;
    public ReelSpinList _reelSpinList;

    [Header("FX")]
    public GameObject _fxPaylinePrefab;                         // fx that animate a payline being paid
    public GameObject _fxExpandPrefab;                          // fx that animates a reel symbol changing to expanded
    public GameObject _fxBonusSymbolPrefab;                     // fx that animate the bonus symbol being landed
    public SymbolValue _cometSymbol = SymbolValue.Hi_Bonus;      // symbol that triggers a "comet" animation
    /// <summary>
    /// New instances start with both bonus and scatter as flyby symbols. Hi_Bonus is also the
    /// default comet symbol, so it counts either way.
    /// </summary>
    public List<SymbolValue> _flyBySymbols = new List<SymbolValue>() { SymbolValue.Hi_Bonus, SymbolValue.Hi_Scatter }; // symbols that can trigger the flyby effect before coming to a full stop
    public FrameAnimation _fxSymbolFramePrefab;                 // custom symbol frame effect (uses prefab size to determine size of symbol)
    public FrameAnimation _fxTallSymbolFramePrefab;             // same as above, but for tall symbols
    public bool _highlightScatterPaylines = true;

    [Header("Lights Vfx")]
    public Color _vfxColorNormalReels;              // Color to use on the lights Vfx for all normal state reels
    public Color _vfxColorNormalSymbols;            // Color to use on the lights Vfx for all normal state Symbol Images
    public Color _vfxColorSecondaryReels;           // Color to use on the lights Vfx for all secondary state reels
    public Color _vfxColorSecondarySymbols;         // Color to use on the lights Vfx for all secondary state Symbol Images

    public ForcedWinOverride[] _forcedWinOverrides;

    [JsonSerialize]
    [HideInInspector]
    public string[] _customMechanicsSerialized;
    [JsonSerialize]
    [HideInInspector]
    public string[] _customMechanicsTypes;

    /// <summary>
    /// Builds a display name from a theme id. Null or empty gives an empty string, and an id in
    /// _themeIdExceptions gives its fixed name. Otherwise the first letter is upper-cased and a
    /// space goes before every later capital, so "wildWest" becomes "Wild West" and "ABC" becomes
    /// "A B C".
    /// </summary>
    static public string GetThemeNameFromId(string id)
    {
        if (string.IsNullOrEmpty(id))
            return string.Empty;

        // Doubling the length covers the worst case of a space added before every character after
        // the first.
        StringBuilder sb = new StringBuilder(id.Length * 2);

        string l = id.ToLower();
        // The exact id is tried first so mixed-case keys such as "KingArthur" match. The
        // lower-cased id then catches lower-case keys, so "VegasLights" finds "vegaslights".
        if (_themeIdExceptions.ContainsKey(id))
        {
            return _themeIdExceptions[id];
        }
        else if (_themeIdExceptions.ContainsKey(l))
        {
            return _themeIdExceptions[l];
        }

        // Only the first character is forced upper; later characters keep their case.
        sb.Append(id[0].ToString().ToUpper());

        for (int i = 1; i < id.Length; i++)
        {
            // The check on the previous character stops a second space when the id already has
            // one, so "Big Win" stays as it is.
            if (char.IsUpper(id[i]) && id[i - 1] != ' ')
                sb.Append(' ');
            sb.Append(id[i]);
        }

        return sb.ToString();
    }

    /// <summary>
    /// Keys with capitals match only an id of the same case. Lower-case keys match any casing of
    /// the id through the lower-cased lookup.
    /// </summary>
    private static Dictionary<string, string> _themeIdExceptions = new Dictionary<string, string> {
        { "Buffalo", "Buffalo Charge" },
        { "Dracula", "Dracula's Bride" },
        { "KingArthur", "Secrets of Camelot" },
        { "PeterPan", "Flight to Neverland" },
        { "Zeus", "Mighty Zeus" },
        { "piratescove", "Pirate Cove" },
        { "vegaslights", "Vegas Lights" },
        { "heartoftheocean", "Heart of the Ocean" },
        { "BeautyBeast", "Beauty and Beast" },
        { "jewelofthenile", "Jewel of the Nile" },
        { "gorillariches", "Gorilla Riches" },
        { "rhinocharge", "Rhino Charge" },
        { "diamonddoublerev", "Diamond Double" },
        { "double7rev", "Double 7" },
        { "fivexpayrev", "5x Times Pay" },
        { "fivexstarsrev", "5x Stars" },
        { "libertybellrev", "Liberty Bell" },
        { "luckycloverrev", "Lucky Clover" },
        { "redwildsevensrev", "Red Wild Sevens" },
        { "wildtriplecherryrev", "Wild Triple Cherry" }
    };

    //-- A symbol is a flyby symbol if it is the comet symbol or one of the configured flyby symbols.
    public bool IsFlyBySymbol(SymbolValue sv)
    {
        // The comet symbol counts as flyby even when it is missing from _flyBySymbols.
        if (_cometSymbol == sv)
            return true;

        // A null list leaves the comet symbol as the only flyby symbol.
        if (_flyBySymbols != null)
        {
            if (_flyBySymbols.Contains(sv))
                return true;
        }
        else
            return false;

        return false;
    }

    /// <summary>
    /// With _use1024Paylines the count is the number of ways for the reel layout: 3 rows on 5 reels
    /// give 3^5 = 243, and 4 rows give 4^5 = 1024. Otherwise it is the length of the live machine's
    /// payline list.
    /// </summary>
    internal int GetNumPaylines()
    {
        if (!_use1024Paylines)
        {
            // Reads through SlotMachine.instance, so that machine and its spin resolver must be
            // set up before this is called.
            return SlotMachine.instance._spinResolver._payLines.Count;
        }
        else
        {
            switch (_reelConfigId)
            {
                case SlotReelModel.ReelConfigId.Config3x5:
                    return 243;
                case SlotReelModel.ReelConfigId.Config4x5:
                    return 1024;
                default:
                    break;
            }
        }

        // Any other layout with _use1024Paylines set ends up with 0 paylines.
        return 0;
    }
}
