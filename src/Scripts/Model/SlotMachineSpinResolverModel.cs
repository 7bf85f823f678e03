/*
 * Turns a grid of landed reel symbols into a sorted list of wins, and parses the tuning text that
 * defines the paylines, payouts, reel strips, scatter rules and wild substitutions used to do so.
 * LoadDataNew must run first: it installs default substitution and scatter rules, lets the parsed
 * text extend or replace them, rotates strip weights and then allocates the per-spin buffers in
 * SetupForProcessSpinResult. Each spin calls ProcessSpinResult for fixed paylines or
 * ProcessSpinResultWaysToPay for ways-to-pay. Both first collect board-wide scatter wins, then
 * gather candidate results per payline index in _rawSpinResults, let the slot machine model adjust
 * them, keep one best result per index and sort. The returned list and the working buffers are
 * fields reused on every call, so a returned list is cleared and refilled by the next spin.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// Public fields hold the parsed configuration. Private fields are scratch buffers shared by every
/// call to the spin methods, so results are only valid until the next spin is resolved.
/// </summary>
public class SlotMachineSpinResolverModel {
    #region POCOs
    /// <summary>
    /// A named set of symbols from a symbol_group line. A payout entry whose source names the group
    /// matches any member symbol.
    /// </summary>
    public class SymbolsGroup {
        public string _name;
        public List<SymbolValue> _symbols = new List<SymbolValue>();

        public SymbolsGroup() {}

        /// <summary>
        /// Linear search of the member list.
        /// </summary>
        public bool Contains(SymbolValue sym) {
            return _symbols.Contains(sym);
        }
    }

    /// <summary>
    /// Minimum number of copies of _symbol that must appear anywhere on the board for a scatter
    /// win. GetScatterResults uses _numRequiredFS while free spinning and _numRequired otherwise;
    /// both default to 3.
    /// </summary>
    public class ScatterMatchInfo {
        public SymbolValue _symbol;
        public int _numRequired {
            get;
            private set;
        }

        public int _numRequiredFS {
            get;
            private set;
        }

        /// <summary>
        /// True for entries created from scatter_symbols lines in the tuning text, false for the
        /// entries LoadDataNew builds in code.
        /// </summary>
        public bool _isThemeSpecific;

        public ScatterMatchInfo() {
            _numRequired = 3;
            _numRequiredFS = 3;
        }

        public void SetNumRequired(int num, int numFS) {
            _numRequired = num;
            _numRequiredFS = numFS;
        }
    }

    /// <summary>
    /// Scatter rules looked up by symbol with a linear search; at most one rule is kept per symbol.
    /// </summary>
    public class ScatterMatchData {
        private List<ScatterMatchInfo> _symbols = new List<ScatterMatchInfo>();

        public ScatterMatchData() {}

        public bool Contains(SymbolValue sv) {
            return GetInfo(sv) != null;
        }

        public ScatterMatchInfo GetInfo(SymbolValue sv) {
            return _symbols.Find((ScatterMatchInfo info) => {
                return info._symbol == sv;
            });
        }

        /// <summary>
        /// The first rule registered for a symbol wins. LoadDataNew adds its built-in rules before
        /// parsing, so a scatter_symbols line that repeats Hi_Bonus, Hi_Scatter, Xp_Star or
        /// Jackpot_Symbol is logged and dropped, and the built-in required counts stay.
        /// </summary>
        public void Add(ScatterMatchInfo info) {
            if (GetInfo(info._symbol) != null) {
                FC.Debug.LogError("Scatter match already added: " + info._symbol);
            } else {
                _symbols.Add(info);
            }
        }
    }

    /// <summary>
    /// One wild rule: _symbol may stand in for any target except those in _except, and only on the
    /// zero-based reel indexes in _reels; an empty _reels list means every reel.
    /// </summary>
    [Serializable]
    public class SubstitutionInfo {
        public SymbolValue _symbol;
        public string _tag;
        public HashSet<SymbolValue> _except = new HashSet<SymbolValue>();
        public List<int> _reels = new List<int>();
    }

    [Serializable]
    public class SubstitutionData {
        public List<SubstitutionInfo> _symbols = new List<SubstitutionInfo>();

        public SubstitutionData() {}

        public SubstitutionInfo GetInfo(SymbolValue sv) {
            return _symbols.Find((SubstitutionInfo info) => {
                return info._symbol == sv;
            });
        }

        public bool Contains(SymbolValue sv) {
            return GetInfo(sv) != null;
        }

        /// <summary>
        /// Duplicate source symbols are rejected and logged. ParseSubstitutions clears the list
        /// before adding its first rule, so a parsed Hi_Wild rule replaces the default one instead
        /// of colliding with it.
        /// </summary>
        public void Add(SubstitutionInfo info) {
            if (GetInfo(info._symbol) != null) {
                FC.Debug.LogError("Substitution by symbol already added: " + info._symbol);
            } else {
                _symbols.Add(info);
            }
        }
    }

    /// <summary>
    /// All candidate results before selection: every scatter win, plus one list per payline index
    /// (one per evaluated symbol in ways-to-pay), from which SelectBestPaylines later keeps one
    /// result each.
    /// </summary>
    public class RawSpinResults {
        public List<PaylineResult> _scatter;
        public List<List<PaylineResult>> _paylines;

        public RawSpinResults() {}

        /// <summary>
        /// Text dump for debugging, with scatter results first and then every non-null payline
        /// result; null payline lists and null entries are skipped.
        /// </summary>
        public override string ToString() {
            var sb = new StringBuilder();
            sb.AppendLine("Scatter");
            _scatter.ForEach((PaylineResult p) => {
                sb.AppendLine(p.ToFancyString());    
            });
            sb.AppendLine("Normal");
            for (int i = 0, len = _paylines.Count; i < len; i++) {
                var p = _paylines[i];
                if (p != null) {
                    p.ForEach((PaylineResult pr) => {
                        if (pr != null) {
                            sb.AppendLine(pr.ToFancyString());  
                        }
                    });
                }
            }
            return sb.ToString();
        }
    }

    /// <summary>
    /// Chooses which storage the ProcessPaylineData counting methods read: PayLines uses the
    /// one-symbol-per-reel arrays, WaysToPay uses the full reel-by-row boards.
    /// </summary>
    public enum ProcessAlgorithm {
        PayLines,
        WaysToPay,
    }

    /// <summary>
    /// Working state for one payline or, in ways-to-pay, one evaluated symbol. Substitution is
    /// tracked by keeping two views side by side: _originalSymbols or _originalBoard as landed, and
    /// _symbols or _board after wilds were rewritten, so any cell where they differ is a cell a
    /// wild stood in for.
    /// </summary>
    public class ProcessPaylineData {
        public int _paylineIndex;
        public ProcessAlgorithm _algo;
        /// <summary>
        /// Zero-based row index for each reel, taken from the _payLines entry of the payline.
        /// </summary>
        public int[] _positions;
        public SymbolValue[] _symbols;
        public SymbolValue[] _originalSymbols;
        public SymbolValue _symbol;
        public SymbolSpriteData[,] _board;
        public SymbolSpriteData[,] _originalBoard;
        /// <summary>
        /// Results the slot machine model appends while handling combination entries;
        /// ProcessSpinResult moves them into the raw results after each payline.
        /// </summary>
        public List<PaylineResult> _results = new List<PaylineResult>();
        public string _tag;

        public ProcessPaylineData() {}

        /// <summary>
        /// Snapshots the state at the moment a win is found. The arrays are cloned because the same
        /// buffer is reverted and rewritten for every payout entry and payline; the _results list
        /// is shared by reference, and _board and _originalBoard are left unset. When a match is
        /// given, its _replacedSymbols become the substituted view instead of the source's
        /// _symbols.
        /// </summary>
        public ProcessPaylineData(ProcessPaylineData data, CustomCombinationPayouts.MatchResult match=null) {
            _paylineIndex = data._paylineIndex;
            _algo = data._algo;
            _symbol = data._symbol;
            _tag = data._tag;
            _results = data._results;
            // positions always should be the same
            _positions = (int[])data._positions.Clone();
            _originalSymbols = (SymbolValue[])data._originalSymbols.Clone();

            if (match != null) {
                _symbols = (SymbolValue[])match._replacedSymbols.Clone();
            } else {
                _symbols = (SymbolValue[])data._symbols.Clone();
            }
        }

        /// <summary>
        /// Counts how many cells of the result were filled by substituting for symbol. Results with
        /// _isScatterOnPayline check only their _realSymbolPositions; other results check the first
        /// _count reels. The -1 no-substitution value is turned into 0. Any match type other than
        /// InARow is logged and yields 0.
        /// </summary>
        public int NumActiveSubstitutions(PaylineResult p, SymbolValue symbol) {
            if (p._match == PaylineResultMatchType.InARow) {
                int res = 0;
                if (p._isScatterOnPayline) {
                    res = p._processPaylineData.NumSubstitutionsOnAny(symbol, p._realSymbolPositions);
                } else {
                    res = p._processPaylineData.NumSubstitutionsOnLeft(symbol, p._count); 
                }

                return res == -1 ? 0 : res;
            }
            FC.Debug.LogError("Match type not supported.");
            return 0;
        }

        /// <summary>
        /// True when some cell originally showed symbol and now shows something else, meaning
        /// symbol was used as a substitute on this line or board.
        /// </summary>
        public bool HasSymbolSubstitution(SymbolValue symbol) {
            if (_algo == ProcessAlgorithm.PayLines) {
                for (var i = 0; i < _originalSymbols.Length; i++) {
                    if (_originalSymbols[i] == symbol && _symbols[i] != symbol) {
                        return true;
                    }
                }
            } else {
                for (var c = 0; c < _board.GetLength(0); c++) {
                    for (var r = 0; r < _board.GetLength(1); r++) {
                        if (_originalBoard[c,r]._symbolValue == symbol && _board[c,r]._symbolValue != symbol) {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Counts cells in the first count reels whose original symbol was symbol and was
        /// rewritten. Returns -1, not 0, when there are none. Example: originals W,W,Q,K,A and
        /// substituted Q,Q,Q,K,A with symbol W and count 3 gives 2. In ways-to-pay every row of
        /// each of the first count reels is checked.
        /// </summary>
        public int NumSubstitutionsOnLeft(SymbolValue symbol, int count) {
            int res = -1;
            if (_algo == ProcessAlgorithm.PayLines) {
                for (var i = 0; i < _symbols.Length; i++) {
                    if (i >= count) {
                        break;
                    }
                    if (_symbols[i] != _originalSymbols[i] && _originalSymbols[i] == symbol) {
                        if (res == -1) {
                            res = 1;
                        } else {
                            res++;
                        }
                    }
                }
            } else {
                for (int c = 0, len = _board.GetLength(0); c < len; c++) {
                    if (c >= count) {
                        break;
                    }
                    for (int r = 0, len1 = _board.GetLength(1); r < len1; r++) {
                        if (_board[c,r]._symbolValue != _originalBoard[c,r]._symbolValue &&
                            _originalBoard[c,r]._symbolValue == symbol) {
                            if (res == -1) {
                                res = 1;
                            } else {
                                res++;
                            }
                        }
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Same as the overload above, but counts a rewritten cell whatever symbol it originally
        /// held; -1 again means none.
        /// </summary>
        public int NumSubstitutionsOnLeft(int count) {
            int res = -1;
            if (_algo == ProcessAlgorithm.PayLines) {
                for (var i = 0; i < _symbols.Length; i++) {
                    if (i >= count) {
                        break;
                    }
                    if (_symbols[i] != _originalSymbols[i]) {
                        if (res == -1) {
                            res = 1;
                        } else {
                            res++;
                        }
                    }
                }
            } else {
                for (var c = 0; c < _board.GetLength(0); c++) {
                    if (c >= count) {
                        break;
                    }
                    for (var r = 0; r < _board.GetLength(1); r++) {
                        if (_board[c,r]._symbolValue != _originalBoard[c,r]._symbolValue) {
                            if (res == -1) {
                                res = 1;
                            } else {
                                res++;
                            }
                        }
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Counts rewritten cells across the whole line or board whose original symbol was symbol
        /// and whose new symbol differs from it; returns -1 when there are none.
        /// </summary>
        public int NumSubstitutionsOnAny(SymbolValue symbol) {
            int res = -1;
            if (_algo == ProcessAlgorithm.PayLines) {
                for (var i = 0; i < _originalSymbols.Length; i++) {
                    if (_originalSymbols[i] != _symbols[i] &&
                        _originalSymbols[i] == symbol &&
                        _symbols[i] != symbol) {
                        if (res == -1) {
                            res = 1;
                        } else {
                            res++;
                        }
                    }
                }
            } else {
                for (var c = 0; c < _board.GetLength(0); c++) {
                    for (var r = 0; r < _board.GetLength(1); r++) {
                        if (_board[c,r]._symbolValue != _originalBoard[c,r]._symbolValue &&
                            _originalBoard[c,r]._symbolValue == symbol &&
                            _board[c,r]._symbolValue != symbol) {
                            if (res == -1) {
                                res = 1;
                            } else {
                                res++;
                            }
                        }
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Same count restricted to the given positions. In PayLines mode only each position's
        /// _reel indexes the line arrays, and reels past the line length are skipped; in WaysToPay
        /// both _reel and _position index the boards.
        /// </summary>
        public int NumSubstitutionsOnAny(SymbolValue symbol, List<SymbolPosition> positions) {
            int res = -1;
            if (_algo == ProcessAlgorithm.PayLines) {
                foreach (var p in positions) {
                    if (p._reel < _symbols.Length &&
                        _originalSymbols[p._reel] != _symbols[p._reel] &&
                        _originalSymbols[p._reel] == symbol &&
                        _symbols[p._reel] != symbol) {
                        if (res == -1) {
                            res = 1;
                        } else {
                            res++;
                        }
                    }
                }
            } else {
                foreach (var p in positions) {
                    if (_originalBoard[p._reel,p._position]._symbolValue != _board[p._reel,p._position]._symbolValue &&
                        _originalBoard[p._reel,p._position]._symbolValue == symbol &&
                        _board[p._reel,p._position]._symbolValue != symbol) {
                        if (res == -1) {
                            res = 1;
                        } else {
                            res++;
                        }
                    }
                }
            }
            return res;
        }
    }
    #endregion

    #region Public.Props
    public const int NUM_UNIQUE_SYMBOLS = 20;
    /// <summary>
    /// A ways-to-pay win needs the symbol on at least this many consecutive reels counted from reel
    /// 0.
    /// </summary>
    private const int MIN_WTP_MATCH_COUNT = 2;
    #endregion

    #region Protected.Props
    public int _numReels;
    public int _numVisibleSymbolsPerReel;
    public int _highestSymbol = 9;

    /// <summary>
    /// Set in LoadDataNew from the theme config's payline count, not from the number of parsed
    /// lines.
    /// </summary>
    public float _numPayLines = 0.0f;

    /// <summary>
    /// Each array holds the zero-based row to read on each reel for one payline.
    /// </summary>
    public List<int[]> _payLines = new List<int[]>(); 

    /// <summary>
    /// After parsing this holds a single dictionary mapping each symbol found on any base strip to
    /// an array of its total count on each reel.
    /// </summary>
    public List<Dictionary<SymbolValue, int[]>> _reels = new List<Dictionary<SymbolValue, int[]>>(); 
    public List<Dictionary<SymbolValue, int[]>> _spinningReels = new List<Dictionary<SymbolValue, int[]>>(); 
    /// <summary>
    /// Per reel, the symbols in strip order as written; _reelsOrderWeights is parallel and holds
    /// each entry's repeat count, later rotated by ShiftWeights.
    /// </summary>
    public List<List<SymbolValue>> _reelsOrder = new List<List<SymbolValue>>(); 
    public List<List<int>> _reelsOrderWeights = new List<List<int>>(); 

    /// <summary>
    /// Free-spin strips in the same shape; when the text has no free_reel lines these become empty
    /// lists, one per base reel, so reel indexes still line up.
    /// </summary>
    public List<List<SymbolValue>> _reelsOrderFreeSpins = new List<List<SymbolValue>>(); 
    public List<List<int>> _reelsOrderFreeSpinsWeights = new List<List<int>>(); 

    public PayoutTable _payoutTable = new PayoutTable();

    /// <summary>
    /// The property setters are private, but ParseNewTuningConfig fills these through the backing
    /// fields passed by ref.
    /// </summary>
    private ScatterMatchData __scatterMatchData;
    public ScatterMatchData _scatterMatchData {
        get { return __scatterMatchData; }
        private set { __scatterMatchData = value; }
    }

    private SubstitutionData __substitutionData;
    public SubstitutionData _substitutionData {
        get { return __substitutionData; }
        private set { __substitutionData = value; }
    }

    protected HashSet<SymbolValue> _themeSpecificScatterMatchSymbols = new HashSet<SymbolValue>();
    /// <summary>
    /// Symbols evaluated by ProcessSpinResultWaysToPay; each gets its own raw-result index n,
    /// assigned in the order the set enumerates them.
    /// </summary>
    protected HashSet<SymbolValue> _symbolsForMatchInARow = new HashSet<SymbolValue>() {
        SymbolValue.Low1, SymbolValue.Low2, SymbolValue.Low3,
        SymbolValue.Low4, SymbolValue.Low5, SymbolValue.Low6,
        SymbolValue.Low7, SymbolValue.Mid1, SymbolValue.Mid2,
        SymbolValue.Mid3, SymbolValue.Mid4, SymbolValue.Mid5,
        SymbolValue.Mid6, SymbolValue.Mid7,
    }; 

    protected List<SymbolValue> _allThemeSymbols;

    protected HashSet<SymbolValue> _allPaySymbols = new HashSet<SymbolValue>() {
        SymbolValue.None,
        SymbolValue.Low1, SymbolValue.Low2, SymbolValue.Low3,
        SymbolValue.Low4, SymbolValue.Low5, SymbolValue.Low6,
        SymbolValue.Low7, SymbolValue.Mid1, SymbolValue.Mid2,
        SymbolValue.Mid3, SymbolValue.Mid4, SymbolValue.Mid5,
        SymbolValue.Mid6, SymbolValue.Mid7, SymbolValue.Hi_Wild,
        SymbolValue.Hi_Bonus, SymbolValue.Hi_Scatter,
        SymbolValue.Hi_Special1, SymbolValue.Hi_Special2 
    };

    // symbols that should not be substituted in paylines
    protected readonly HashSet<SymbolValue> _notSubstituted = new HashSet<SymbolValue>() {
        SymbolValue.Hi_Wild, SymbolValue.Hi_Bonus, SymbolValue.Hi_Scatter,
        SymbolValue.Xp_Star, SymbolValue.Hi_Expanding_Scatter, SymbolValue.Hi_Expanding_Wild,
        SymbolValue.Tournament_Symbol, SymbolValue.Jackpot_Symbol
    };

    /// <summary>
    /// References taken from the Brain in the constructor.
    /// </summary>
    protected TournamentDataManager _tdm;
    protected Brain _brain;
    protected SlotMachineModel _slotMachineModel;
    protected SlotMachine _slotMachine;

    /// <summary>
    /// True only while one of the two spin methods is running.
    /// </summary>
    public bool _isProcessingResults;
    /// <summary>
    /// The per-spin buffers below are created once in SetupForProcessSpinResult and cleared or
    /// overwritten on every spin.
    /// </summary>
    private List<PaylineResult> _winningSpinResults;
    private RawSpinResults _rawSpinResults;
    private List<PaylineResult> _scatterSpinResults;
    private ProcessPaylineData _processPaylineData;
    /// <summary>
    /// One symbol is read per reel, so this equals the reel count reported by the slot machine
    /// model.
    /// </summary>
    private int _symbolsPerPayline;
    private int _numPaylinesInt;

    /// <summary>
    /// Board positions of each scatter-rule symbol found in the current spin, indexed by the
    /// symbol's integer value.
    /// </summary>
    private List<SymbolPosition>[] _globalMatches;

    #endregion

    #region Constructor
    /// <summary>
    /// Only stores references; LoadDataNew must run before either spin method, because the result
    /// buffers are null until SetupForProcessSpinResult allocates them.
    /// </summary>
    public SlotMachineSpinResolverModel(Brain brain) {
        _brain = brain;
        _tdm = brain._tdm;
        _slotMachineModel = brain._slotMachineModel;
        _slotMachine = brain._slotMachine;
    }
    #endregion

    #region Public.methods
    /// <summary>
    /// Allocates the reusable buffers. Every array in _payLines must have at least one entry per
    /// reel, since ProcessSpinResult reads that many positions from each.
    /// </summary>
    private void SetupForProcessSpinResult() {
        _symbolsPerPayline = _slotMachineModel._numReels;
        this._winningSpinResults = new List<PaylineResult>();

        _rawSpinResults = new RawSpinResults();
        _rawSpinResults._paylines = new List<List<PaylineResult>>();

        this._scatterSpinResults = new List<PaylineResult>();

        this._processPaylineData = new ProcessPaylineData();
        _processPaylineData._symbols = new SymbolValue[_symbolsPerPayline];
        _processPaylineData._originalSymbols = new SymbolValue[_symbolsPerPayline];

        // Sized 25 and indexed by the symbol's integer value in GetScatterResults, so every symbol
        // registered as a scatter rule must have a value below 25.
        _globalMatches = new List<SymbolPosition>[25];
        for (int i = 0, len = 25; i < len; i++) {
            _globalMatches[i] = new List<SymbolPosition>();
        }
    }

    /// <summary>
    /// Payline algorithm: scatter wins first, then for each payline every payout entry is tested
    /// from its landed symbols with wild substitution, every passing count becomes a candidate,
    /// combination entries are left to the slot machine model, and finally one best result per
    /// payline is kept and the list is sorted.
    /// </summary>
    public List<PaylineResult> ProcessSpinResult(SymbolSpriteData[,] board) {
        _isProcessingResults = true;
        _winningSpinResults.Clear();
        _scatterSpinResults.Clear();

        GetScatterResults(board, _scatterMatchData, _slotMachineModel, _scatterSpinResults);
        _rawSpinResults._scatter = _scatterSpinResults;

        // reset payline results
        for (int i = 0, len = _rawSpinResults._paylines.Count; i < len; i++) {
            var lines = _rawSpinResults._paylines[i];
            if (lines != null) {
                lines.Clear();
            }
        }

        for (int i = 0, len = _payLines.Count; i < len; i++) {
            _processPaylineData._paylineIndex = i;
            _processPaylineData._positions = _payLines[i];
            _processPaylineData._algo = ProcessAlgorithm.PayLines;

            _processPaylineData._results.Clear();

            // Reads one symbol per reel at the row the payline names; for example positions
            // {1,1,0} read board[0,1], board[1,1] and board[2,0]. Both views start identical.
            for (int j = 0; j < _symbolsPerPayline; j++) {
                var pos = _processPaylineData._positions[j];
                var sym = board[j, pos]._symbolValue;
                _processPaylineData._symbols[j] = sym;
                _processPaylineData._originalSymbols[j] = sym;
            }

            // Each payout entry is tested independently against the same landed line.
            for (int j = 0, len1 = _payoutTable._payOuts.Count; j < len1; j++) {
                // revert symbols substitution
                for (int k = 0; k < _symbolsPerPayline; k++) {
                    // Substitutions written for the previous entry are undone, so a wild rewritten
                    // to Q for one entry is seen as a wild again by the next, and each snapshot
                    // reflects only its own entry.
                    _processPaylineData._symbols[k] = _processPaylineData._originalSymbols[k];
                }

                var payEntry = _payoutTable._payOuts[j];
                
                switch (payEntry._detectionMode) {
                case PayoutTable.DetectionMode.OnLeft:
                    // Only counts with a positive payout are tested, with k + 1 as the count.
                    // Payouts {0,0,5,20,100} test counts 3, 4 and 5, and each passing count adds
                    // its own candidate; SelectBestPaylines later keeps the highest.
                    for (int k = 0, len2 = payEntry._payouts.Length; k < len2; k++) {
                        var v = payEntry._payouts[k];
                        if (v <= 0.0f) {
                            continue;
                        }
                        CheckOnLeft(_processPaylineData, payEntry, k + 1);
                    }
                    break;
                case PayoutTable.DetectionMode.OnAny:
                    for (int k = 0, len2 = payEntry._payouts.Length; k < len2; k++) {
                        var v = payEntry._payouts[k];
                        if (v <= 0.0f) {
                            continue;
                        }
                        CheckOnAny(_processPaylineData, payEntry, k + 1);
                    }
                    break;
                }

                // Neither check method produces results for combination sources, so these entries
                // are resolved by the slot machine model, which may append to _results; results it
                // leaves without a ProcessPaylineData get the shared buffer object itself.
                if (payEntry._source._type == PayoutTable.Source.Type.Combination) {
                    _slotMachineModel.InvokeOnProcessPayout(payEntry, _processPaylineData);

                    for (int k = 0, len2 = _processPaylineData._results.Count; k < len2; k++) {
                        var r = _processPaylineData._results[k];
                        if (r._processPaylineData == null) {
                            r._processPaylineData = _processPaylineData;
                        }
                    }
                }
            }

            // CheckOnLeft and CheckOnAny have already filed their results directly; this adds
            // whatever the model placed in _results for this payline.
            AddToWins(_processPaylineData._paylineIndex, _processPaylineData._results);
        }

        // The model may adjust or add raw results before the best per payline is chosen.
        _slotMachineModel.InvokeDetermineBestResultOnPayline(_rawSpinResults);

        // Every scatter win is kept, while each payline contributes at most one result.
        _winningSpinResults.AddRange(_rawSpinResults._scatter);
        _winningSpinResults.AddRange(SelectBestPaylines(_rawSpinResults._paylines));

        SortWinnings(ref _winningSpinResults);

        _isProcessingResults = false;

        return _winningSpinResults;
    }

    /// <summary>
    /// Ignores empty input. Otherwise it pads the outer list with empty lists until paylineIndex
    /// exists. Example: with 2 lists and index 4, the loop adds indexes 2 and 3, then a new list is
    /// added at index 4 and the results go there.
    /// </summary>
    private void AddToWins(int paylineIndex, List<PaylineResult> results) {
        if (results.Count <= 0) {
            return;
        }

        while (_rawSpinResults._paylines.Count < paylineIndex) {
            _rawSpinResults._paylines.Add(new List<PaylineResult>());
        }

        List<PaylineResult> paylines;
        if (_rawSpinResults._paylines.Count <= paylineIndex) {
            paylines = new List<PaylineResult>();
            _rawSpinResults._paylines.Add(paylines);
        } else {
            paylines = _rawSpinResults._paylines[paylineIndex];
        }

        paylines.AddRange(results);
    }

    /// <summary>
    /// Same padding as above for a single result; the target list is returned so ProcessPaylineWTP
    /// can append further results to it.
    /// </summary>
    private List<PaylineResult> AddToWins(int paylineIndex, PaylineResult results) {
        while (_rawSpinResults._paylines.Count < paylineIndex) {
            _rawSpinResults._paylines.Add(new List<PaylineResult>());
        }

        List<PaylineResult> paylines;
        if (_rawSpinResults._paylines.Count <= paylineIndex) {
            paylines = new List<PaylineResult>();
            _rawSpinResults._paylines.Add(paylines);
        } else {
            paylines = _rawSpinResults._paylines[paylineIndex];
        }
        paylines.Add(results);
        return paylines;
    }

    /// <summary>
    /// Counts consecutive matches from reel 0 over the first count reels. A reel matches if its
    /// landed symbol is the source symbol or a group member, or if a rule lets it substitute, in
    /// which case the substituted view is rewritten. The first miss stops the scan, and a result is
    /// filed only when all count reels matched. Example: line W,Q,Q,K,A with source Q passes count
    /// 3 through the wild on reel 0, but fails count 4 at K.
    /// </summary>
    private void CheckOnLeft(ProcessPaylineData data, PayoutTable.Entry payEntry, int count) {
        if (payEntry._source._type != PayoutTable.Source.Type.SymbolValue &&
            payEntry._source._type != PayoutTable.Source.Type.SymbolsGroup) {
            return;
        }

        int matchCount = 0;
        bool substitutedSymbols = false;

        for (int i = 0, len = data._symbols.Length; i < len; i++) {
            if (i >= count) {
                break;
            }

            var originalSymbol = data._originalSymbols[i];

            bool match = false;
            switch (payEntry._source._type) {
            case PayoutTable.Source.Type.SymbolValue:
                if (originalSymbol == payEntry._source._symbol) {
                    match = true;
                }
                break;
            case PayoutTable.Source.Type.SymbolsGroup:
                if (payEntry._source._symbols.Contains(originalSymbol)) {
                    match = true;
                }
                break;
            }

            // this could be expensive if there was many combinations
            if (!match) {
                switch (payEntry._source._type) {
                case PayoutTable.Source.Type.SymbolValue:
                    if (CanSubstitute(originalSymbol, payEntry._source._symbol, i)) {
                        match = true;
                        substitutedSymbols = true;
                        data._symbols[i] = payEntry._source._symbol;
                    }
                    break;
                case PayoutTable.Source.Type.SymbolsGroup:
                    if (CanSubstitute(originalSymbol, payEntry._source._symbols, i)) {
                        match = true;
                        substitutedSymbols = true;
                        // Group matches rewrite the cell to the entry's _source._symbol, the same
                        // field the symbol case uses.
                        data._symbols[i] = payEntry._source._symbol;
                    }
                    break;
                }
            } 

            if (match) {
                matchCount++;
            } else {
                break;
            }
        }

        // The copy freezes the substituted view, since the buffer is reverted for the next entry.
        if (matchCount == count) {
            // this is needed for the symbol substitution algo 
            var dataCopy = new ProcessPaylineData(data);
            // Marks a group-sourced result; the group name is passed along as well.
            bool temp = payEntry._source._type == PayoutTable.Source.Type.SymbolsGroup;
            var result = new PaylineResult(_slotMachineModel,
                                           PaylineResultMatchType.InARow,
                                           payEntry._source._symbol,
                                           count,
                                           temp,
                                           payEntry._source._name,
                                           0,
                                           1);

            result._symbolPositions = dataCopy._positions;
            result._processPaylineData = dataCopy;
            result._tag = "sr:onleft";
            AddToWins(data._paylineIndex, result);
        }
    }

    /// <summary>
    /// Unlike CheckOnLeft, the count matching symbols may sit on any reels of the line, not only
    /// consecutive ones from the left; the scan stops as soon as count is reached. Only
    /// single-symbol sources are supported. Example: line Q,K,Q,A,Q with count 3 matches reels 0, 2
    /// and 4, recorded as (row, reel) pairs.
    /// </summary>
    private void CheckOnAny(ProcessPaylineData data, PayoutTable.Entry payEntry, int count) {
        if (payEntry._source._type != PayoutTable.Source.Type.SymbolValue) {
            FC.Debug.LogError("Source type not supported.");
            return;
        }

        int matchCount = 0;
        bool substitutedSymbols = false;

        var posList = new List<int>();
        var reelList = new List<int>();

        for (int i = 0, len = data._symbols.Length; i < len; i++) {
            var originalSymbol = data._originalSymbols[i];

            bool match = false;
            if (payEntry._source._symbol == originalSymbol) {
                match = true;
            } 

            if (!match && CanSubstitute(originalSymbol, payEntry._source._symbol, i)) {
                match = true;
                substitutedSymbols = true;
                data._symbols[i] = payEntry._source._symbol;
            }

            if (match) {
                matchCount++;
                posList.Add(data._positions[i]);
                reelList.Add(i);
            }
            if (matchCount == count) {
                break;
            }
        }

        if (matchCount == count) {
            var dataCopy = new ProcessPaylineData(data);
            // Built as a scatter result and then switched to InARow, the only match type
            // NumActiveSubstitutions counts; that method reads _realSymbolPositions when
            // _isScatterOnPayline is set.
            var result = new PaylineResult(_slotMachineModel,
                                           PaylineResultMatchType.Scatter,
                                           payEntry._source._symbol,
                                           count,
                                           false,
                                           string.Empty,
                                           0,
                                           1);

            // The payout is set explicitly from the entry's value for this count.
            result._payOut = result.NormalizePayout(payEntry.GetPayout(count));
            result._showPayline = true;
            result._tag = "sr:onany";
            result._processPaylineData = dataCopy;
            result._match = PaylineResultMatchType.InARow;

            // Reel indexes cover every reel of the line, while only the matched cells go into
            // _realSymbolPositions.
            var rps = new int[_slotMachineModel._numReels];
            for (int i = 0, len = rps.Length; i < len; i++) {
                rps[i] = i;
            }    
            // This is the _payLines array for the line, the same array reference the buffer holds.
            result._symbolPositions = data._positions;
            result._reelPositions = rps;

            for (int i = 0, len = posList.Count; i < len; i++) {
                result._realSymbolPositions.Add(new SymbolPosition() {
                    _position = posList[i],
                    _reel = reelList[i]
                });
            }

            AddToWins(data._paylineIndex, result);
        }

    }

    /// <summary>
    /// True when any rule whose source is src lets it stand for trg on reelId: trg must not be in
    /// _except, and the rule's reel list must be empty or contain reelId. With the default rule,
    /// Hi_Wild may stand for Low5 on any reel but not for Hi_Bonus. A src with no rule returns
    /// false.
    /// </summary>
    public bool CanSubstitute(SymbolValue src, SymbolValue trg, int reelId) {
        for (int i = 0, len = _substitutionData._symbols.Count; i < len; i++) {
            var n = _substitutionData._symbols[i];
            if (n._symbol != src) {
                continue;
            }
            var check = true;
            if (n._except.Contains(trg)) {
                check = false;
            }
            if (n._reels.Count > 0 && !n._reels.Contains(reelId)) {
                check = false;
            }
            if (check) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// True if src may stand for at least one member of the group on that reel.
    /// </summary>
    public bool CanSubstitute(SymbolValue src, List<SymbolValue> trg, int reelId) {
        for (int i = 0, len = trg.Count; i < len; i++) {
            var sym = trg[i];
            if (CanSubstitute(src, sym, reelId)) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Keeps one result per raw list, ignoring None matches and null lists. A special combination
    /// replaces a non-special best whatever the payouts; otherwise a candidate replaces the best
    /// only with a strictly higher payout, so ties keep the earlier result, and a normal result can
    /// still replace a special one with a higher payout. The chosen result's _paylineId is set to
    /// its list index.
    /// </summary>
    private List<PaylineResult> SelectBestPaylines(List<List<PaylineResult>> paylinesWins) {
        List<PaylineResult> res = new List<PaylineResult>();
        for (int i = 0, len = paylinesWins.Count; i < len; i++) {
            var w = paylinesWins[i];
            if (w == null) {
                continue;
            }
            PaylineResult best = null;
            for (int j = 0; j < w.Count; j++) {
                var p = w[j];
                if (p._match != PaylineResultMatchType.None) {
                    if (p._isSpecialCombination) {
                        if (best != null && best._isSpecialCombination) {
                            if (p._payOut > best._payOut) {
                                best = p;
                            }
                        } else {
                            best = p;
                        }
                    } else {
                        if (best == null) {
                            best = p;
                        } else if (p._payOut > best._payOut) {
                            best = p;
                        }
                    }
                }
            }
            if (best != null) {
                res.Add(best);
                best._paylineId = i;

                if (best._symbolPositions == null) {
                    FC.Debug.LogError("symbols positions are missed somewhere");
                }
            }
        }
        return res;
    }

    /// <summary>
    /// Ways-to-pay algorithm: for each symbol in _symbolsForMatchInARow the landed board is scored
    /// once, then once more per substitution rule on a copy where the rule's source cells become
    /// that symbol. Every candidate for the symbol goes into raw list n, so selection later keeps
    /// the best of the plain and substituted outcomes.
    /// </summary>
    public List<PaylineResult> ProcessSpinResultWaysToPay(SymbolSpriteData[,] board) {
        _isProcessingResults = true;
        _winningSpinResults.Clear();
        _scatterSpinResults.Clear();

        GetScatterResults(board, _scatterMatchData, _slotMachineModel, _scatterSpinResults);
        _rawSpinResults._scatter = _scatterSpinResults;

        for (int i = 0, len = _rawSpinResults._paylines.Count; i < len; i++) {
            _rawSpinResults._paylines[i].Clear();
        }

        int n = 0;
        foreach (var sym in _symbolsForMatchInARow) {
            var res = new ProcessPaylineData() {
                _paylineIndex = n,
                _algo = ProcessAlgorithm.WaysToPay,
                _originalBoard = board,
                _board = board,
                _symbol = sym
            };

            ProcessPaylineWTP(res, _rawSpinResults._paylines);

            for (int substIdx = 0, substLen = _substitutionData._symbols.Count; substIdx < substLen; substIdx++) {
                var subst = _substitutionData._symbols[substIdx];

                // Skips a rule whose source is the symbol being evaluated, a None symbol, and
                // symbols the rule excepts.
                if (subst._symbol == sym) {
                    continue;
                }
                if (sym == SymbolValue.None) {
                    continue;
                }

                if (subst._except.Contains(sym)) {
                    continue;
                }

                var haveSubstitutions = false;

                // Substitution works on a clone so the landed board stays intact for the next rule
                // and the next symbol.
                var posList = GetSymbolPositions(subst._symbol, board);
                var newBoard = CloneBoard(board);
                for (int i = 0, len = posList.Count; i < len; i++) {
                    var pos = posList[i];
                    var check = true;
                    // Source cells on reels outside the rule's reel list keep their symbol; if no
                    // cell changes, no extra evaluation is done.
                    if (subst._reels.Count > 0 && !subst._reels.Contains(pos._reel)) {
                        check = false;
                    }
                    if (check) {
                        newBoard[pos._reel,pos._position]._symbolValue = sym;
                        haveSubstitutions = true;
                    }
                }
                if (haveSubstitutions) {
                    // The landed board is kept as _originalBoard so the substitution-counting
                    // methods can see which cells changed.
                    var substitutedRes = new ProcessPaylineData() {
                        _paylineIndex = res._paylineIndex,
                        _algo = ProcessAlgorithm.WaysToPay,
                        _symbol = res._symbol,
                        _originalBoard = res._board,
                        _board = newBoard
                    };
                    ProcessPaylineWTP(substitutedRes, _rawSpinResults._paylines);
                }
            }

            n++;
        }

        _slotMachineModel.InvokeDetermineBestResultOnPayline(_rawSpinResults);

        _winningSpinResults.AddRange(_rawSpinResults._scatter);
        _winningSpinResults.AddRange(SelectBestPaylines(_rawSpinResults._paylines));

        SortWinnings(ref _winningSpinResults);

        _isProcessingResults = false;

        return _winningSpinResults;
    }

    /// <summary>
    /// Walks reels from reel 0 while each reel holds the symbol. The number of ways is the product
    /// of hits per reel: reels with 2, 1 and 3 hits followed by a reel with none give matchCount 3
    /// and 6 ways. Reels after the first gap still get empty position lists. Fewer than
    /// MIN_WTP_MATCH_COUNT reels produce nothing, and the result is filed only if its payout is
    /// positive.
    /// </summary>
    private void ProcessPaylineWTP(ProcessPaylineData data, List<List<PaylineResult>> paylinesWins) {
        int matchCount = 0;
        var positions = new List<List<SymbolPosition>>();
        int count = 1;
        var shouldCheckNext = true;
        for (int i = 0, len = data._board.GetLength(0); i < len; i++) {
            positions.Add(new List<SymbolPosition>());

            if (shouldCheckNext) {
                var pos = GetSymbolPositionsOnReel(data._symbol, data._board, i);
                if (pos.Count > 0) {
                    matchCount++;
                    positions[i].AddRange(pos);
                    count *= pos.Count;
                } else {
                    shouldCheckNext = false;
                }
            }
        }

        if (matchCount < MIN_WTP_MATCH_COUNT) {
            return;
        }

        var result = new PaylineResult(_slotMachineModel,
                                       PaylineResultMatchType.InARow,
                                       data._symbol, matchCount, false, string.Empty,
                                       0, count);

        result._positionsByReel = positions;
        result.SetPositionsFromList(positions);
        result._processPaylineData = data;
        result._tag = "sr:wtp";
        List<PaylineResult> paylineWinsForCurrentPayline = null;
        if (result._payOut > 0) {
            paylineWinsForCurrentPayline = AddToWins(data._paylineIndex, result);
        }

        // Any results already attached to this data are pointed back at it and filed under the
        // same index, appended to the list just used when one was returned.
        for (int k = 0, len2 = data._results.Count; k < len2; k++) {
            var r = data._results[k];
            r._processPaylineData = data;
        }

        if (data._results.Count > 0) {
            if (paylineWinsForCurrentPayline != null) {
                paylineWinsForCurrentPayline.AddRange(data._results);
            } else {
                AddToWins(data._paylineIndex, data._results);
            }
        }
    }

    /// <summary>
    /// Collects the position of every cell whose symbol has a scatter rule, then creates a result
    /// for each of Hi_Bonus, Hi_Scatter, Xp_Star and Jackpot_Symbol whose board-wide count reaches
    /// the required number; positions of other registered symbols are gathered but no result is
    /// made for them here. Each result carries the full count found, not just the minimum.
    /// </summary>
    public void GetScatterResults(SymbolSpriteData[,] board,
                                  ScatterMatchData data,
                                  SlotMachineModel slotMachineModel,
                                  List<PaylineResult> rv) {
        for (int globalMatchesIdx = 0, globalMatchesLen = _globalMatches.Length;
            globalMatchesIdx < globalMatchesLen; globalMatchesIdx++) {
            _globalMatches[globalMatchesIdx].Clear();
        }

        for (int c = 0, cLen = board.GetLength(0); c < cLen; c++) {
            for (int r = 0, rLen = board.GetLength(1); r < rLen; r++) {
                var symbol = board[c,r]._symbolValue;
                if (data.Contains(symbol)) {
                    _globalMatches[(int)symbol].Add(new SymbolPosition(c, r));
                }
            }
        }

        for (int i = 0, len = _globalMatches.Length; i < len; i++) {
            var sym = (SymbolValue)i;
            switch (sym) {
            case SymbolValue.Hi_Bonus:
            case SymbolValue.Hi_Scatter:
            case SymbolValue.Xp_Star:
            case SymbolValue.Jackpot_Symbol:
                var posList = _globalMatches[i];
                var matchCount = posList.Count;
                var info = data.GetInfo(sym);
                // Example: with Hi_Scatter counts of 3 normally and 2 in free spins, two scatters
                // win only while free spinning.
                var numRequired = slotMachineModel._isFreeSpinning ? info._numRequiredFS : info._numRequired;
                var match = matchCount >= numRequired;
                if (!match) {
                    continue;
                }
                var result = new PaylineResult(slotMachineModel,
                                               PaylineResultMatchType.Scatter,
                                               sym, matchCount, false, string.Empty,
                                               0, 1);
                result._tag = "sr:scatter";
                result.SetPositionsFromList(posList);
                rv.Add(result);
                break;
            default:
                continue;
            }
        }
    }

    /// <summary>
    /// Builds new cells from the symbol value alone, so writes to the clone never reach the landed
    /// board; other cell data is not carried over.
    /// </summary>
    private SymbolSpriteData[,] CloneBoard(SymbolSpriteData[,] board) {
        var p = board.GetLength(0);
        var r = board.GetLength(1);
        var res = new SymbolSpriteData[p, r];
        for (int i = 0; i < p; i++) {
            for (int j = 0; j < r; j++) {
                res[i, j] = new SymbolSpriteData(board[i,j]._symbolValue);
            }
        }
        return res;
    }

    /// <summary>
    /// Column-major scan; the results are ordered by reel, then by row.
    /// </summary>
    public static List<SymbolPosition> GetSymbolPositions(SymbolValue sym, SymbolSpriteData[,] board) {
        List<SymbolPosition> res = new List<SymbolPosition>();

        for (int c = 0, cLen = board.GetLength(0); c < cLen; c++) {
            for (int r = 0, rLen = board.GetLength(1); r < rLen; r++) {
                var _sym = board[c,r]._symbolValue;
                if (_sym == sym) {
                    res.Add(new SymbolPosition(c, r));
                }
            }
        }
        return res;
    }

    /// <summary>
    /// Only column reelId is scanned; an index outside the board gives an empty list.
    /// </summary>
    public static List<SymbolPosition> GetSymbolPositionsOnReel(SymbolValue sym,
                                                                SymbolSpriteData[,] board,
                                                                int reelId) {
        List<SymbolPosition> res = new List<SymbolPosition>();

        for (int c = 0, cLen = board.GetLength(0); c < cLen; c++) {
            if (c != reelId) {
                continue;
            }
            for (int r = 0, rLen = board.GetLength(1); r < rLen; r++) {
                var _sym = board[c,r]._symbolValue;
                if (_sym == sym) {
                    res.Add(new SymbolPosition(c, r));
                }
            }
        }
        return res;
    }

    /// <summary>
    /// Counts how many of the given cells currently hold sym.
    /// </summary>
    public static int GetSymbolCountOnPositions(SymbolValue sym, SymbolSpriteData[,] board, List<SymbolPosition> pos) {
        int count = 0;

        for (int i = 0, len = pos.Count; i < len; i++) {
            var p = pos[i];
            if (sym == board[p._reel, p._position]._symbolValue) {
                count++;
            }
        }
        return count;
    }

    private void SortWinnings(ref List<PaylineResult> winnings) {
        winnings.Sort(SortResults);
    }

    /// <summary>
    /// Hi_Scatter results sort before everything else; two scatter results compare equal. All other
    /// results are ordered by payout, highest first.
    /// </summary>
    private int SortResults(PaylineResult a, PaylineResult b) {
        if (a._symbol == SymbolValue.Hi_Scatter) {
            if (a._symbol == b._symbol) {
                return 0;
            }
            return -1;
        }
        if (b._symbol == SymbolValue.Hi_Scatter) {
            return 1;
        }
        return b._payOut.CompareTo(a._payOut);
    }

    /// <summary>
    /// Order matters: defaults are set up first so the parsed text can replace the wild rule and
    /// add scatter rules, then weights are rotated and the buffers are allocated for the parsed
    /// line count.
    /// </summary>
    public void LoadDataNew(SlotMachineThemeConfig config) {
        var input = config._tuningConfig.text;

        _substitutionData = new SubstitutionData();
        // The default wild's except set is the _notSubstituted set itself, so it cannot stand in
        // for wilds, bonus, scatter and the other listed special symbols.
        var wild = new SubstitutionInfo() {
            _symbol = SymbolValue.Hi_Wild,
            _except = _notSubstituted
        };
        _substitutionData.Add(wild);

        _allThemeSymbols = new List<SymbolValue>();

        _scatterMatchData = new ScatterMatchData();
        var scatterHiBonus = new ScatterMatchInfo() {
            _symbol = SymbolValue.Hi_Bonus
        };
        scatterHiBonus.SetNumRequired(3, 3);
        _scatterMatchData.Add(scatterHiBonus);
        var scatterHiScatter = new ScatterMatchInfo() {
            _symbol = SymbolValue.Hi_Scatter,
        };
        // Only the Hi_Scatter thresholds come from the theme config; the other built-in scatter
        // rules use fixed counts.
        scatterHiScatter.SetNumRequired(config._scatterWinCount, config._scatterWinCountFreeSpins);
        _scatterMatchData.Add(scatterHiScatter);
        var scatterXpStar = new ScatterMatchInfo() {
            _symbol = SymbolValue.Xp_Star
        };
        scatterXpStar.SetNumRequired(1, 1);
        _scatterMatchData.Add(scatterXpStar);
        var scatterJackpot = new ScatterMatchInfo() {
            _symbol = SymbolValue.Jackpot_Symbol
        };
        scatterJackpot.SetNumRequired(3, 3);
        _scatterMatchData.Add(scatterJackpot);

        // A failure is only logged; loading continues with whatever the parse left in place.
        if (!ParseNewTuningConfig(input, GetDefaultPaylinesStr(), ref _payLines, ref _payoutTable, ref _reels,
                                  ref _reelsOrder, ref _reelsOrderWeights, 
                                  ref _reelsOrderFreeSpins, ref _reelsOrderFreeSpinsWeights,
                                  ref __scatterMatchData, 
                                  ref __substitutionData, ref _allThemeSymbols,
                                  config._use1024Paylines, config._reelConfigId)) {
            FC.Debug.LogError("Failed to parse NEW tuning config file.");
        }

        // Both base and free-spin weight lists are rotated the same way.
        ShiftWeights(_reelsOrderWeights);
        ShiftWeights(_reelsOrderFreeSpinsWeights);

        _numPaylinesInt = config.GetNumPaylines();

        _numPayLines = _numPaylinesInt;
        SetupForProcessSpinResult();
    }

    /// <summary>
    /// Rotates each weight list left by EXTRA_SYMBOLS_TOP plus half the visible symbols of reel 0,
    /// truncated. Lists that are null, empty or contain only weights of 1 are left alone. Example:
    /// with a shift of 2, [5,1,3,2] becomes [3,2,5,1]. The matching symbol lists in _reelsOrder are
    /// not rotated here.
    /// </summary>
    private void ShiftWeights(List<List<int>> w) {
        for (int i = 0; i < w.Count; i++) {
            var ww = w[i];
            bool isStrip = ww != null && ww.Count > 0 && ww.IsAny((a) => {
                return a != 1;
            });
            if (!isStrip) {
                continue;
            }
            int numSymbolsVisible = (int)(SlotReelModel.EXTRA_SYMBOLS_TOP + _slotMachineModel._reels[0]._numSymbolsVisible / 2f);
            for (int j = 0; j < numSymbolsVisible; j++) {
                var wwSVal = ww[0];
                ww.RemoveAt(0);
                ww.Add(wwSVal);
            }
        }
    }

    private static string GetDefaultPaylinesStr() {
        // Returns an empty string when no default payline file is loaded; otherwise the file text
        // is prefixed with a newline.
        if (GameLoadingManager.instance._defaultPaylineFile == null) {
            return string.Empty;
        }
        return "\n" + GameLoadingManager.instance._defaultPaylineFile.text;
    }

    private static string GetGlobalPaylinesStr() {
        var globalPaylineFile = GameLoadingManager.instance._globalPaylineFile;
        if (globalPaylineFile != null) {
            return "\n" + globalPaylineFile.text;
        }
        return string.Empty;
    }

    /// <summary>
    /// Every section parser runs its regexes over the whole text, so sections may appear in any
    /// order. Empty input returns false before anything is cleared. Reel strips are parsed only
    /// when reels is non-null and free-spin strips only when reelsOrderFreeSpins is non-null.
    /// </summary>
    private static bool ParseNewTuningConfig(string input,
                                             string defaultPaylinesStr,
                                             ref List<int[]> payLines,
                                             ref PayoutTable payoutTable,
                                             ref List<Dictionary<SymbolValue, int[]>> reels,
                                             ref List<List<SymbolValue>> reelsOrder,
                                             ref List<List<int>> reelsOrderWeights,
                                             ref List<List<SymbolValue>> reelsOrderFreeSpins,
                                             ref List<List<int>> reelsOrderFreeSpinsWeights,
                                             ref ScatterMatchData scatterMatchData,
                                             ref SubstitutionData substitutionData,
                                             ref List<SymbolValue> allThemeSymbols,
                                             bool use1024Paylines,
                                             SlotReelModel.ReelConfigId config
                                            ) {
        if (input.Length == 0) {
            return false;
        }

        var symbolGroups = new List<SymbolsGroup>();

        ParseGroups(input, ref symbolGroups);
        ParsePaylines(input, ref payLines, use1024Paylines, config);
        ParsePayouts(input, ref payoutTable, symbolGroups);
        ParseScatterMatchSymbols(input, ref scatterMatchData);
        ParseSubstitutions(input, ref substitutionData);

        if (reels != null) {
            // Matches blocks such as "reel 1: { E,N,2*W }"; strips are indexed by their order of
            // appearance in the text.
            var reelRegex = @"reel (?<reel_id>\d+):\s+{\s+(?<symbols>[0-9a-zA-Z*]+(,[0-9a-zA-Z*]+)*)\s+}";

            reels.Clear();
            reelsOrder.Clear();
            reelsOrderWeights.Clear();

            var reelRegexCompiled = new Regex(reelRegex);
            var reelMatches = reelRegexCompiled.Matches(input);

            var allReelStrings = new List<string>();

            foreach (Match m in reelMatches) {
                var reelSymbols = m.Groups["symbols"].Value;
                allReelStrings.Add(reelSymbols);
            }

            var reelsRaw = new List<Dictionary<SymbolValue, int>>();

            foreach (var reelSymbols in allReelStrings) {
                var reelOrderOrder = new List<SymbolValue>();
                reelsOrder.Add(reelOrderOrder);
                var reelOrderWeights = new List<int>();
                reelsOrderWeights.Add(reelOrderWeights);

                var reel = new Dictionary<SymbolValue, int>();

                // Empty entries from doubled commas are dropped.
                var reelSymbolsSplitted = reelSymbols.Split(HelperMethods.SPLIT_COMMA, StringSplitOptions.RemoveEmptyEntries);

                // reelSymbols = "E,N,T,J,Q,K,A,7*SA,SB,SC,SD,SE,SF,SG,W,W,W,W,W,W,W,S,B"
                foreach (var reelSymbol in reelSymbolsSplitted) {
                    // reelSymbol = "5*SA" =>
                    // prefix = "SA"
                    // symbolCount = 5
                    string prefix = reelSymbol;

                    // default to 1 symbol
                    int symbolCount = 1;

                    // from "5*SA" => {"5", "SA"}
                    var idAndCount = reelSymbol.Split(HelperMethods.SPLIT_STAR, StringSplitOptions.RemoveEmptyEntries);

                    // reelSymbol = "7*SA"
                    if (idAndCount.Length == 2) {
                        // prefix = "SA"
                        prefix = idAndCount[1];

                        // symbolCount = 7
                        if (!int.TryParse(idAndCount[0], out symbolCount)) {
                            FC.Debug.LogErrorFormat("Failed to parse: {0} in {1} ", prefix, reelSymbol);
                        }
                    }

                    // Unknown codes are logged and mapped to Low7.
                    var symbol = StringToSymbolValue(prefix);
                    // Totals per symbol on this strip, so repeated entries add up: "Q,3*W,Q" gives
                    // Q 2 and W 3, while the order list keeps Q, W, Q with weights 1, 3, 1.
                    if (!reel.ContainsKey(symbol)) {
                        reel.Add(symbol, symbolCount);
                    } else {
                        reel[symbol] += symbolCount;
                    }
                    reelOrderOrder.Add(symbol);
                    reelOrderWeights.Add(symbolCount);

                    if (!(allThemeSymbols.Contains(symbol))) {
                        allThemeSymbols.Add(symbol);
                    }
                }

                reelsRaw.Add(reel);
            }

            var tempDict = new Dictionary<SymbolValue, int[]>();

            // Builds per-reel counts for symbol values 0 through 22; a symbol absent from every
            // strip gets no entry.
            for (int s = 0; s <= 22; s++) {
                var symbolValue = (SymbolValue)s;
                var totalInAllReels = 0;
                var countsPerReel = new int[reelsRaw.Count];

                for (int i = 0; i < reelsRaw.Count; i++) {
                    var reelDictionaryForSymbolValue = reelsRaw[i];

                    if (reelDictionaryForSymbolValue.ContainsKey(symbolValue)) {
                        totalInAllReels += reelDictionaryForSymbolValue[symbolValue];
                        countsPerReel[i] = reelDictionaryForSymbolValue[symbolValue];
                    }
                }

                if (totalInAllReels > 0) {
                    tempDict.Add(symbolValue, countsPerReel);
                }
            }

            // All reels go into this one dictionary, so reels ends up with a single element.
            reels.Add(tempDict);
        }

        // Free-spin strips keep only order and weights; no per-reel count table is built for them.
        if (reelsOrderFreeSpins != null) {
            var reelRegex = @"free_reel (?<reel_id>\d+):\s+{\s+(?<symbols>[0-9a-zA-Z*]+(,[0-9a-zA-Z*]+)*)\s+}";

            reelsOrderFreeSpins.Clear();
            reelsOrderFreeSpinsWeights.Clear();

            var reelRegexCompiled = new Regex(reelRegex);
            var reelMatches = reelRegexCompiled.Matches(input);

            var allReelStrings = new List<string>();

            foreach (Match m in reelMatches) {
                var reelSymbols = m.Groups["symbols"].Value;
                allReelStrings.Add(reelSymbols);
            }

            foreach (var reelSymbols in allReelStrings) {
                var reelOrderOrder = new List<SymbolValue>();
                reelsOrderFreeSpins.Add(reelOrderOrder);
                var reelOrderWeights = new List<int>();
                reelsOrderFreeSpinsWeights.Add(reelOrderWeights);

                var reelSymbolsSplitted = reelSymbols.Split(HelperMethods.SPLIT_COMMA, StringSplitOptions.RemoveEmptyEntries);

                // reelSymbols = "E,N,T,J,Q,K,A,7*SA,SB,SC,SD,SE,SF,SG,W,W,W,W,W,W,W,S,B"
                foreach (var reelSymbol in reelSymbolsSplitted) {
                    // reelSymbol = "5*SA" =>
                    // prefix = "SA"
                    // symbolCount = 5
                    string prefix = reelSymbol;

                    // default to 1 symbol
                    int symbolCount = 1;

                    // from "5*SA" => {"5", "SA"}
                    var idAndCount = reelSymbol.Split(HelperMethods.SPLIT_STAR, StringSplitOptions.RemoveEmptyEntries);

                    // reelSymbol = "7*SA"
                    if (idAndCount.Length == 2) {
                        // prefix = "SA"
                        prefix = idAndCount[1];

                        // symbolCount = 7
                        if (!int.TryParse(idAndCount[0], out symbolCount)) {
                            FC.Debug.LogErrorFormat("Failed to parse: {0} in {1} ", prefix, reelSymbol);
                        }
                    }

                    var symbol = StringToSymbolValue(prefix);
                    reelOrderOrder.Add(symbol);
                    reelOrderWeights.Add(symbolCount);

                    if (!(allThemeSymbols.Contains(symbol))) {
                        allThemeSymbols.Add(symbol);
                    }
                }
            }

            // Without free_reel blocks, one empty placeholder per base reel is added so the two
            // strip lists have the same length.
            if (reelsOrderFreeSpins.Count > 0) {
                FC.Debug.Log("FREE SPINS REELS CONFIG FOUND");
            } else {
                for (int i = 0; i < reelsOrder.Count; i++) {
                    reelsOrderFreeSpins.Add(new List<SymbolValue>());
                    reelsOrderFreeSpinsWeights.Add(new List<int>());
                }
            }
        }
        
        // Sorted by enum value, with duplicates already excluded as symbols were added.
        allThemeSymbols.Sort();

        return true;
    }

    /// <summary>
    /// Parses lines such as "pay 100, 20, 5 on left 1 Q": values run from the 5-match payout down,
    /// with the 5, 4 and 3 values required and the 2 and 1 values optional. A numeric token after
    /// the detection word must be present but is not used. That example stores {0,0,5,20,100},
    /// indexed by count minus one.
    /// </summary>
    private static bool ParsePayouts(string input,
                                     ref PayoutTable payoutTable,
                                     List<SymbolsGroup> groups) {
        if (payoutTable == null) {
            return false;
        }

        var payoutRegex = @"pay\s+(?<match5>\d+),\s*(?<match4>\d+),\s*(?<match3>\d+),?\s*(?<match2>\d+)?,?\s*(?<match1>\d+)?\s+on (?<detection>\w+) ([0-9_.,]+)\s*(?<symbol>\w+)";

        payoutTable._payOuts.Clear();

        var payoutRegexCompiled = new Regex(payoutRegex);
        var payoutMatches = payoutRegexCompiled.Matches(input);

        foreach (Match m in payoutMatches) {
            // number of matches
            var match5 = m.Groups["match5"].Value;
            var match4 = m.Groups["match4"].Value;
            var match3 = m.Groups["match3"].Value;
            var match2 = m.Groups["match2"].Value;
            var match1 = m.Groups["match1"].Value;

            // name or symbol
            var source = m.Groups["symbol"].Value;

            var detection = m.Groups["detection"].Value;

            var payouts = new float[5];
            payouts[0] = string.IsNullOrEmpty(match1) ? 0.0f : float.Parse(match1);
            payouts[1] = string.IsNullOrEmpty(match2) ? 0.0f : float.Parse(match2);
            payouts[2] = float.Parse(match3);
            payouts[3] = float.Parse(match4);
            payouts[4] = float.Parse(match5);

            var sum = 0.0f;
            for (int i = 0; i < payouts.Length; i++) {
                sum += payouts[i];
            }
            // Entries whose payouts are all zero are dropped entirely.
            if (sum <= 0.0f) {
                continue;
            }

            // A source name matching a parsed group takes precedence; otherwise it is read as a
            // symbol code.
            bool isGroup = false;
            SymbolsGroup group = null;
            for (int j = 0; j < groups.Count; j++) {
                if (groups[j]._name == source) {
                    isGroup = true;
                    group = groups[j];
                    break;
                }
            }

            var payEntry = new PayoutTable.Entry();
            payoutTable._payOuts.Add(payEntry);
            payEntry._payouts = payouts;
            if (isGroup) {
                payEntry._source = PayoutTable.Source.CreateGroup(source, group._symbols);
            } else {
                payEntry._source = PayoutTable.Source.CreateSymbol(StringToSymbolValue(source));
            }
            // "left" and "any" are recognised; any other word falls back to OnLeft.
            PayoutTable.DetectionMode res = PayoutTable.DetectionMode.OnLeft;
            switch (detection) {
            case "left":
                res = PayoutTable.DetectionMode.OnLeft;
                break;
            case "any":
                res = PayoutTable.DetectionMode.OnAny;
                break;
            }
            payEntry._detectionMode = res;
        }

        return true;
    }

    /// <summary>
    /// When the text contains the Paylines.inc include, lines named line_&lt;config&gt;_N, with the
    /// reel config enum's name for &lt;config&gt;, are taken from the global payline file within
    /// each "payline line_&lt;config&gt;_A..line_&lt;config&gt;_B" range; several ranges
    /// accumulate. If that yields nothing outside ways-to-pay, it falls back to the default path:
    /// lines in the text itself, then the default payline file.
    /// </summary>
    private static bool ParsePaylines(string input, ref List<int[]> payLines, bool use1024Paylines, SlotReelModel.ReelConfigId config) {

        bool useIncludedPayline = false;
        bool useDefaultPayline = true;

        if (input.Contains("include \"Paylines.inc\"")) {
            var lineSuffix = "_" + config + "_";
            var paylineRegex = "payline line" + lineSuffix + @"(?<start_range>\d+)\.\.line" + lineSuffix + @"(?<end_range>\d+)";

            var reelRegexCompiled = new Regex(paylineRegex);
            var paylineMatches = reelRegexCompiled.Matches(input);

            payLines.Clear();
            foreach (Match m in paylineMatches) {
                var startRange = m.Groups["start_range"].Value;
                var endRange = m.Groups["end_range"].Value;

                int startRangeMatch = int.Parse(startRange);
                int endRangeMatch = int.Parse(endRange);

                useIncludedPayline = true;
                useDefaultPayline = false;
                
                ParsePaylinesInput(GetGlobalPaylinesStr(), ref payLines, use1024Paylines, lineSuffix, startRangeMatch, endRangeMatch);
            }
        }

        // fall back to the standard paylines when the included ones could not be parsed
        if (useIncludedPayline && !use1024Paylines && payLines.Count == 0) {
            FC.Debug.LogError("Error: parsing global pay lines include file.");
            useDefaultPayline = true;
        }
        
        // Standard text payline matches
        if (useDefaultPayline
            && !ParsePaylinesInput(input, ref payLines, use1024Paylines)
            && !ParsePaylinesInput(GetDefaultPaylinesStr(), ref payLines, use1024Paylines)
            && !use1024Paylines && payLines.Count == 0) {
            FC.Debug.LogError("HUGE PROBLEM!  No paylines processed!");
            return false;
        }

        FC.Debug.Log("processed " + payLines.Count + " payLines.");
        return true;
    }

    /// <summary>
    /// Reads blocks such as "payline line3 { 2,2,1,1,2 }" and converts the 1-based rows to 0-based.
    /// When a range is given, only lines whose number lies within it, inclusive, are kept. Returns
    /// false when no line was kept outside ways-to-pay mode.
    /// </summary>
    private static bool ParsePaylinesInput(string input, ref List<int[]> payLines, bool use1024Paylines,
                                           string lineSuffix="", int startRange = -1, int endRange = -1) {
        if (payLines == null) {
            return false;
        }
        
        var paylineRegex = "payline line" + lineSuffix + @"(?<line_num>\d+)\s+{\s+(?<payline>[0-9]+(,[0-9]+)*)\s+}";
        
        // Only a call without a range clears the list, so ranged calls from ParsePaylines append
        // to one another.
        if (startRange == -1) {
            payLines.Clear();
        }
        if (use1024Paylines) {
            FC.Debug.Log("Using Ways To Pay");
        } else {
            var reelRegexCompiled = new Regex(paylineRegex);
            var paylineMatches = reelRegexCompiled.Matches(input);

            foreach (Match m in paylineMatches) {
                var payline = m.Groups["payline"].Value;

                var split = payline.Split(HelperMethods.SPLIT_COMMA, StringSplitOptions.RemoveEmptyEntries);

                var payLineItem = new int[split.Length];
                // "3,3,3,2,1" => {2,2,2,1,0}
                for (int i = 0; i < split.Length; i++) {
                    var pos = split[i];
                    // the values from editor are 1-based and we need 0-based
                    payLineItem[i] = int.Parse(pos) - 1;
                }

                bool isValidLine = true;
                if (startRange != -1 && endRange != -1) {
                    // for included paylines we pull the 'payLines' collection from an included source file
                    // we read a start and end range to ensure we only use that specific subset of paylines
                    // so we validate the line number instead of adding
                    // called in ParsePaylines()
                    isValidLine = false;
                    var lineName = m.Groups["line_num"].Value;
                    int lineNumber = -1;
                    if (int.TryParse(lineName, out lineNumber)) {
                        if (lineNumber >= startRange && lineNumber <= endRange) {
                            isValidLine = true;
                        }
                    }
                }

                if (isValidLine) {
                    payLines.Add(payLineItem);
                }
            }
        }

        if (!use1024Paylines && payLines.Count == 0) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Reads blocks such as "symbol_group name: { SA,SB,SC }" into named groups, logging and
    /// skipping any that end up with no symbols or an empty name.
    /// </summary>
    public static bool ParseGroups(string input, ref List<SymbolsGroup> symbolGroups) {
        if (symbolGroups == null) {
            return false;
        }

        symbolGroups.Clear();

        var groupRegex = @"symbol_group (?<group_name>[0-9a-zA-Z*]+):\s+{\s+(?<symbols>[0-9a-zA-Z*]+(,[0-9a-zA-Z*]+)*)\s+}";

        var reelRegexCompiled = new Regex(groupRegex);
        var groupMatches = reelRegexCompiled.Matches(input);

        foreach (Match m in groupMatches) {
            var group_name = m.Groups["group_name"].Value;
            var symbols = m.Groups["symbols"].Value;

            var group = new SymbolsGroup();
            group._name = group_name;
            var split = symbols.Split(HelperMethods.SPLIT_COMMA, StringSplitOptions.RemoveEmptyEntries);
            foreach (var s in split) {
                var sym = StringToSymbolValue(s);
                group._symbols.Add(sym);
            }

            if (group._symbols.Count > 0 && group._name != string.Empty) {
                symbolGroups.Add(group);
            } else {
                FC.Debug.LogError("Error parsing group");
            }

        }

        return true;
    }

    /// <summary>
    /// Reads blocks such as "scatter_symbols name: { B,S0 }"; the block name is ignored, and each
    /// listed symbol gets a rule requiring 3 in both normal and free spins, unless a rule for it
    /// already exists.
    /// </summary>
    public static bool ParseScatterMatchSymbols(string input, ref ScatterMatchData scatterMatchData) {
        if (scatterMatchData == null) {
            return false;
        }

        var groupRegex = @"scatter_symbols (?<name>[0-9a-zA-Z*]+):\s+{\s+(?<symbols>[0-9a-zA-Z*]+(,[0-9a-zA-Z*]+)*)\s+}";

        var reelRegexCompiled = new Regex(groupRegex);
        var groupMatches = reelRegexCompiled.Matches(input);

        foreach (Match m in groupMatches) {
            var name = m.Groups["name"].Value;
            var symbols = m.Groups["symbols"].Value;
            if (!SlotMachine.instance._simulatorRunning) {
                FC.Debug.LogFormat("Scatter match found: {0}", symbols);
            }
            var split = symbols.Split(HelperMethods.SPLIT_COMMA, StringSplitOptions.RemoveEmptyEntries);
            foreach (var s in split) {
                var sym = StringToSymbolValue(s);
                var info = new ScatterMatchInfo() {
                    _symbol = sym,
                    _isThemeSpecific = true
                };
                info.SetNumRequired(3, 3);
                scatterMatchData.Add(info);
            }
        }

        return true;
    }

    /// <summary>
    /// Reads lines such as "substitute W = all except B,S on reel 2,3"; only "all" is accepted, and
    /// other forms are logged and skipped before any clearing. The first accepted rule clears every
    /// existing rule, including the default wild, so the defaults survive only when no accepted
    /// rule is found. A rule without an except clause excepts nothing.
    /// </summary>
    public static bool ParseSubstitutions(string input, ref SubstitutionData substitutionData) {
        if (substitutionData == null) {
            return false;
        }

        var rx = @"substitute\s+(?<symbol>[0-9a-zA-Z*]+)\s+=\s+(?<what>[0-9a-zA-Z,*]+)\s(except\s(?<except>[0-9a-zA-Z,*]+))?\s?(on\sreel\s(?<reels>[0-9a-zA-Z,*]+))?";

        bool cleared = false;

        var r = new Regex(rx);
        var rm = r.Matches(input);

        foreach (Match m in rm) {
            var symbol = m.Groups["symbol"].Value;
            var what = m.Groups["what"].Value;
            var except = m.Groups["except"].Value;
            var reels = m.Groups["reels"].Value;

            var symValue = StringToSymbolValue(symbol);
            if (what != "all") {
                FC.Debug.LogError("Substitution other then 'all' not supported, use except array instead: " + what);
                continue;
            }

            var info = new SubstitutionInfo();
            info._symbol = symValue;
            if (!string.IsNullOrEmpty(except)) {
                info._except = ParseCommaSeparatedSymbolsHashSet(except);
            }
            if (!string.IsNullOrEmpty(reels)) {
                var innerSheetReels = ParseCommaSeparatedInt(reels);
                // Reel numbers in the text are 1-based; "on reel 1,3" becomes {0,2}.
                for (int i = 0; i < innerSheetReels.Count; i++) {
                    innerSheetReels[i] = innerSheetReels[i] - 1;
                }
                info._reels = innerSheetReels;
            }

            if (!cleared) {
                cleared = true;
                substitutionData._symbols.Clear();
            }
            substitutionData.Add(info);

            if (!SlotMachine.instance._simulatorRunning) {
                FC.Debug.LogFormat("Custom substitution found: {0}", symbol);
            }
        }

        return true;
    }

    /// <summary>
    /// Duplicate codes collapse into one set entry.
    /// </summary>
    public static HashSet<SymbolValue> ParseCommaSeparatedSymbolsHashSet(string input) {
        var res = new HashSet<SymbolValue>();
        var split = input.Split(HelperMethods.SPLIT_COMMA, StringSplitOptions.RemoveEmptyEntries);

        foreach (var s in split) {
            var sym = StringToSymbolValue(s);
            res.Add(sym);
        }

        return res;
    }

    /// <summary>
    /// Keeps the listed order and any duplicates.
    /// </summary>
    public static List<SymbolValue> ParseCommaSeparatedSymbols(string input) {
        var res = new List<SymbolValue>();
        var split = input.Split(HelperMethods.SPLIT_COMMA, StringSplitOptions.RemoveEmptyEntries);

        foreach (var s in split) {
            var sym = StringToSymbolValue(s);
            res.Add(sym);
        }

        return res;
    }

    /// <summary>
    /// Entries that are not integers are skipped: "1,x,3" gives {1,3}.
    /// </summary>
    public static List<int> ParseCommaSeparatedInt(string input) {
        List<int> ints = new List<int>();
        var split = input.Split(HelperMethods.SPLIT_COMMA, StringSplitOptions.RemoveEmptyEntries);

        foreach (var s in split) {
            int num = -1;
            if (int.TryParse(s, out num)) {
                ints.Add(num);
            }
        }

        return ints;
    }

    /// <summary>
    /// Matches trimmed, case-sensitive codes exactly. Jackpot_Symbol and Tournament_Symbol have no
    /// code, and any unknown code is logged and read as Low7.
    /// </summary>
    public static SymbolValue StringToSymbolValue(string val) {
        val = val.Trim();

        if (val == "E")  return SymbolValue.Low1;
        if (val == "N")  return SymbolValue.Low2;
        if (val == "T")  return SymbolValue.Low3;
        if (val == "J")  return SymbolValue.Low4;
        if (val == "Q")  return SymbolValue.Low5;
        if (val == "K")  return SymbolValue.Low6;
        if (val == "A")  return SymbolValue.Low7;
        if (val == "SG") return SymbolValue.Mid1;
        if (val == "SF") return SymbolValue.Mid2;
        if (val == "SE") return SymbolValue.Mid3;
        if (val == "SD") return SymbolValue.Mid4;
        if (val == "SC") return SymbolValue.Mid5;
        if (val == "SB") return SymbolValue.Mid6;
        if (val == "SA") return SymbolValue.Mid7;
        if (val == "S")  return SymbolValue.Hi_Scatter;
        if (val == "W")  return SymbolValue.Hi_Wild;
        if (val == "B")  return SymbolValue.Hi_Bonus;
        if (val == "ES") return SymbolValue.Hi_Expanding_Scatter;
        if (val == "EW") return SymbolValue.Hi_Expanding_Wild;
        if (val == "BL") return SymbolValue.None;
        if (val == "SP1") return SymbolValue.Hi_Special1;
        if (val == "SP2") return SymbolValue.Hi_Special2;
        if (val == "S0") return SymbolValue.Xp_Star;

        FC.Debug.LogError("Bad symbol value: " + val);
        return SymbolValue.Low7;
    }

    /// <summary>
    /// Inverse of StringToSymbolValue. Values with no code return "A", so they read back as Low7.
    /// </summary>
    public static string SymbolValueToString(SymbolValue val) {
        if (val == SymbolValue.Low1)       return "E";
        if (val == SymbolValue.Low2)       return "N";
        if (val == SymbolValue.Low3)       return "T";
        if (val == SymbolValue.Low4)       return "J";
        if (val == SymbolValue.Low5)       return "Q";
        if (val == SymbolValue.Low6)       return "K";
        if (val == SymbolValue.Low7)       return "A";
        if (val == SymbolValue.Mid1)       return "SG";
        if (val == SymbolValue.Mid2)       return "SF";
        if (val == SymbolValue.Mid3)       return "SE";
        if (val == SymbolValue.Mid4)       return "SD";
        if (val == SymbolValue.Mid5)       return "SC";
        if (val == SymbolValue.Mid6)       return "SB";
        if (val == SymbolValue.Mid7)       return "SA";
        if (val == SymbolValue.Hi_Scatter) return "S";
        if (val == SymbolValue.Hi_Wild)    return "W";
        if (val == SymbolValue.Hi_Bonus)   return "B";
        if (val == SymbolValue.Hi_Expanding_Scatter) return "ES";
        if (val == SymbolValue.Hi_Expanding_Wild) return "EW";
        if (val == SymbolValue.None) return "BL";
        if (val == SymbolValue.Hi_Special1) return "SP1";
        if (val == SymbolValue.Hi_Special2) return "SP2";
        if (val == SymbolValue.Xp_Star) return "S0";

        return "A";
    }
    #endregion
}
