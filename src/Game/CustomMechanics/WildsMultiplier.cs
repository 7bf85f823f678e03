/*
 * Applies wild multipliers to a spin's raw payline and scatter results and records which wild
 * cells took part. Init parses an optional weights text asset into a table keyed by free-spin
 * number. Each ApplyMultiplier call rebuilds shuffle bags from that table. It then draws either
 * one multiplier for the whole spin or one per Hi_Wild cell on the final board, and rewrites each
 * result's payout and multiplier according to _multiplierLogic. _triggered is cleared on every
 * reel spin and set when a result is multiplied; _wilds lists the distinct wild cells with their
 * multiplier and weight index.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class WildsMultiplier : CustomMechanics {
  [JsonFx.Json.JsonSerialize]
  public MultiplierLogic _multiplierLogic;
  [JsonFx.Json.JsonSerialize]
  public MulitiplierGeneration _mulitiplierGeneration;
  [JsonFx.Json.JsonSerialize]
  public int _constantMulitplier = 3;
  [JsonFx.Json.JsonSerialize]
  public TextAsset _configWeights;
  [JsonFx.Json.JsonSerialize]
  public bool _stackMultipliers;

  private int _currentNumberOfFreeSpins;

  // key = fsNum
  Dictionary<int, Dictionary<int, int>> _weightsConfig = new Dictionary<int, Dictionary<int, int>>();
  /// <summary>
  /// The inner map goes from multiplier to weight, as read from the config rows. The bags and
  /// _weights are rebuilt on each request, and _weights keeps each row's multipliers in config
  /// order so that a drawn value can be turned into an index.
  /// </summary>
  Dictionary<int, URandom.ShuffleBagCollection<int>> _weightsBags = new Dictionary<int, URandom.ShuffleBagCollection<int>>();
  Dictionary<int, List<int>> _weights = new Dictionary<int, List<int>>();

  public bool _triggered { get; private set; }
  public List<WildEntry> _wilds { get; private set; }

  #region CustomMechanics

  protected override void Init() {
    _wilds = new List<WildEntry>();
    ReadConfigs();
    _model.OnSpinReels += OnSpinReels;
  }

  public override void Unload() {
    _model.OnSpinReels -= OnSpinReels;
  }

  #endregion

  /// <summary>
  /// fsCount selects the weights row when the logic is DependsOnNumberOfFreeSpins. Results are
  /// changed in place, and nothing is rewritten when no drawn multiplier exceeds 1.
  /// </summary>
  public void ApplyMultiplier(SlotMachineSpinResolverModel.RawSpinResults rawSpinResults, int fsCount) {
    _wilds.Clear();

    InitWeights();
    _currentNumberOfFreeSpins = fsCount;

    SymbolSpriteData[,] board = _model._symbolCollectionManagerModel._finalBoard;

    Multipliers multiplierSetForTheSpin = new Multipliers();
    bool haveMultiplier = false;
    switch (_mulitiplierGeneration) {
    case MulitiplierGeneration.OneForAll:
      multiplierSetForTheSpin._multiplier = GetMultiplier(fsCount, ref multiplierSetForTheSpin._multiplierIndex);
      if (multiplierSetForTheSpin._multiplier > 1) {
        haveMultiplier = true;
      }
      break;
    case MulitiplierGeneration.Individual:
      // The grids are sized from the first reel's visible count, so every reel is taken to show
      // that many rows; non-wild cells keep multiplier 1.
      multiplierSetForTheSpin._individual = new int[_model._numReels, _model._reels[0]._numSymbolsVisible];
      multiplierSetForTheSpin._individualIndex = new int[_model._numReels, _model._reels[0]._numSymbolsVisible];
      for (int i = 0; i < _model._numReels; i++) {
        for (int j = 0; j < _model._reels[0]._numSymbolsVisible; j++) {
          int multiplier = 1;
          if (board[i, j]._symbolValue == SymbolValue.Hi_Wild) {
            multiplier = GetMultiplier(fsCount, ref multiplierSetForTheSpin._multiplierIndex);
            // _multiplierIndex is shared and overwritten on each draw, so this per-cell copy keeps
            // each wild's own index.
            multiplierSetForTheSpin._individualIndex[i, j] = multiplierSetForTheSpin._multiplierIndex;
          }
          multiplierSetForTheSpin._individual[i, j] = multiplier;
          if (multiplier > 1) {
            haveMultiplier = true;
          }
        }
      }
      break;
    }

    if (haveMultiplier) {
      for (int payline = 0, linesCount = rawSpinResults._paylines.Count; payline < linesCount; payline++) {
        List<PaylineResult> results = rawSpinResults._paylines[payline];
        if (results != null) {
          ApplyMultiplier(results, fsCount, multiplierSetForTheSpin);
        }
      }
      // Scatter results go through the same rules; in the default branch, scatter results without
      // payline data are skipped.
      ApplyMultiplier(rawSpinResults._scatter, fsCount, multiplierSetForTheSpin);
    }
  }

  private void ApplyMultiplier(List<PaylineResult> results, int fsCount, Multipliers m) {
    SymbolSpriteData[,] board = _model._symbolCollectionManagerModel._finalBoard;
    foreach (PaylineResult r in results) {
      // ConstantMultiplier multiplies only non-wild wins whose computed multiplier exceeds 1.
      // ConstantMulitiplierNoWilds multiplies every result by the spin multiplier, regardless of
      // wilds. Every other logic multiplies only non-wild wins that substituted a wild.
      switch (_multiplierLogic) {
      case MultiplierLogic.ConstantMultiplier:
        // wild paylines are not multiplied
        if (r._symbol == SymbolValue.Hi_Wild) {
          continue;
        }

        int mult = GetMultiplierForPayline(r, m, _stackMultipliers);
        if (mult > 1) {
          r._payOut = r._payOut * mult;
          r._multiplier = mult;
          _triggered = true;
          GetWildsFromBoard(board, r, m);
        }
        break;

      case MultiplierLogic.ConstantMulitiplierNoWilds:
        r._payOut = r._payOut * m._multiplier;
        r._multiplier = m._multiplier;
        _triggered = true;
        break;

      default:
        if (r._processPaylineData == null) {
          if (r._match == PaylineResultMatchType.Scatter) {
            continue;
          }
          FC.Debug.LogError("Why null here");
          continue;
        }
        // wilds does nor trigger wilds multiplier
        if (r._symbol == SymbolValue.Hi_Wild) {
          continue;
        }
        // does payline contain wilds?
        if (!r._processPaylineData.HasSymbolSubstitution(SymbolValue.Hi_Wild)) {
          continue;
        }

        _triggered = true;
        // With 1024 ways, a result that combines several ways (_accumulate > 1) is repriced way by
        // way; a single way is handled like a payline.
        if (_model._themeConfig._use1024Paylines) {
          if (r._accumulate > 1) {
            ApplyMultiplierWTP(r, m, board);
          } else {
            int multWTP = GetMultiplierForPayline(r, m, _stackMultipliers);
            r._payOut = r._payOut * multWTP;
            r._multiplier = multWTP;
          }
        } else {

          int multWTP = GetMultiplierForPayline(r, m, _stackMultipliers);
          r._payOut = r._payOut * multWTP;
          r._multiplier = multWTP;
        }

        GetWildsFromBoard(board, r, m);
        break;
      }
    }
  }

  /// <summary>
  /// OneForAll counts active wild substitutions: with stacking, a multiplier of 3 and two wilds
  /// gives 3^2 = 9, and without stacking it gives 3. Individual multiplies the per-cell values
  /// along the payline, where non-wild cells contribute 1, so x2 and x3 wilds give 6.
  /// </summary>
  private int GetMultiplierForPayline(PaylineResult r, Multipliers m, bool stack) {
    int mult = 1;

    switch (_mulitiplierGeneration) {
    case MulitiplierGeneration.OneForAll:
      int numWilds = r.NumActiveSubstitutions(SymbolValue.Hi_Wild);
      if (numWilds > 0) {
        if (stack) {
          mult = (int)Mathf.Pow(m._multiplier, numWilds);
        } else {
          mult = m._multiplier;
        }
      }
      break;
    case MulitiplierGeneration.Individual:
      for (int i = 0; i < r._symbolPositions.Length; i++) {
        int symbolMult = m._individual[r._reelPositions[i], r._symbolPositions[i]];
        mult = mult * symbolMult;
      }
      break;
    }

    return mult;
  }

  /// <summary>
  /// Splits the payout back into one way's pay, then sums each way's multiplier from ProcessOneWay.
  /// Example: a payout of 40 over 4 ways is 10 per way; if one way holds a x3 wild, the total is
  /// 3+1+1+1 = 6, giving payout 60 and multiplier 6. A total of 1 or less leaves the result
  /// untouched.
  /// </summary>
  private void ApplyMultiplierWTP(PaylineResult r, Multipliers m, SymbolSpriteData[,] board) {
    double basePay = (double)r._payOut / r._accumulate;
    int wilds = 0;

    // -1 marks a reel not taken into the combination, and the loops nest only as deep as _count.
    // All five per-reel lists are counted up front, so _positionsByReel needs at least five
    // entries.
    int i = -1, j = -1, k = -1, l = -1, n = -1;
    List<List<SymbolPosition>> l2 = r._positionsByReel;
    int l0Count = l2[0].Count;
    int l1Count = l2[1].Count;
    int l2Count = l2[2].Count;
    int l3Count = l2[3].Count;
    int l4Count = l2[4].Count;

    for (i = 0; i < l0Count; i++) {
      for (j = 0; j < l1Count; j++) {
        if (r._count == 2) {
          ProcessOneWay(i, j, k, l, n, r, board, m, ref wilds);
        } else {
          for (k = 0; k < l2Count; k++) {
            if (r._count == 3) {
              ProcessOneWay(i, j, k, l, n, r, board, m, ref wilds);
            } else {
              for (l = 0; l < l3Count; l++) {
                if (r._count == 4) {
                  ProcessOneWay(i, j, k, l, n, r, board, m, ref wilds);
                } else {
                  for (n = 0; n < l4Count; n++) {
                    if (r._count == 5) {
                      ProcessOneWay(i, j, k, l, n, r, board, m, ref wilds);
                    }
                  }
                }
              }
            }
          }
        }
      }
    }

    if (wilds > 1) {
      r._payOut = wilds * basePay;
      r._multiplier = wilds;
    }
  }

  /// <summary>
  /// Builds the way's positions from the indices that are not -1 and adds the way's multiplier to
  /// multAcc. A way without a wild adds 1, so it still counts at base pay.
  /// </summary>
  private void ProcessOneWay(int i, int j, int k, int l, int n, PaylineResult r, SymbolSpriteData[,] board, Multipliers m, ref int multAcc) {
    List<List<SymbolPosition>> l2 = r._positionsByReel;
    List<SymbolPosition> ll = new List<SymbolPosition>();
    if (i != -1) {
      ll.Add(l2[0][i]);
    }
    if (j != -1) {
      ll.Add(l2[1][j]);
    }
    if (k != -1) {
      ll.Add(l2[2][k]);
    }
    if (l != -1) {
      ll.Add(l2[3][l]);
    }
    if (n != -1) {
      ll.Add(l2[4][n]);
    }

    // compute availible wilds
    switch (_mulitiplierGeneration) {
    case MulitiplierGeneration.OneForAll:
      int mult = m._multiplier;
      int wildsCount = SlotMachineSpinResolverModel.GetSymbolCountOnPositions(SymbolValue.Hi_Wild, board, ll);
      if (wildsCount > 0) {
        if (_stackMultipliers) {
          mult = (int)Mathf.Pow(mult, wildsCount);
        }
        multAcc += mult;
      } else {
        multAcc += 1;
      }
      break;

    case MulitiplierGeneration.Individual:
      int mm = 1;
      for (int w = 0; w < ll.Count; w++) {
        SymbolPosition sw = ll[w];
        mm *= m._individual[sw._reel, sw._position];
      }
      if (mm > 0) {
        multAcc += mm;
      } else {
        multAcc += 1;
      }
      break;
    }
  }

  /// <summary>
  /// Records each Hi_Wild cell on the payline once, checking for duplicates against the cells
  /// already gathered from earlier results of the same spin.
  /// </summary>
  private void GetWildsFromBoard(SymbolSpriteData[,] board, PaylineResult r, Multipliers m) {
    if (r == null || r._symbolPositions == null) {
      return;
    }
    for (int i = 0; i < r._symbolPositions.Length; i++) {
      SymbolValue v = board[r._reelPositions[i], r._symbolPositions[i]]._symbolValue;
      if (v == SymbolValue.Hi_Wild) {
        bool exist = false;
        foreach (WildEntry w in _wilds) {
          if (w._row == r._reelPositions[i] && w._col == r._symbolPositions[i]) {
            exist = true;
            break;
          }
        }
        if (!exist) {
          int mult = _mulitiplierGeneration == MulitiplierGeneration.Individual ?
              m._individual[r._reelPositions[i], r._symbolPositions[i]] : m._multiplier;
          int index = _mulitiplierGeneration == MulitiplierGeneration.Individual ?
              m._individualIndex[r._reelPositions[i], r._symbolPositions[i]] : m._multiplierIndex;
          _wilds.Add(new WildEntry() {
            _row = r._reelPositions[i],
            _col = r._symbolPositions[i],
            _multiplier = mult,
            _index = index
          });
        }
      }
    }
  }

  // events

  private void OnSpinReels() {
    _triggered = false;
  }

  /// <summary>
  /// Both constant logics return _constantMulitplier without drawing. Otherwise the method draws
  /// from the bag for fsNum (DependsOnNumberOfFreeSpins) or for key -1, and falls back to 1 when no
  /// such bag exists. index becomes the drawn value's position in the config row, or stays 1 when
  /// the value is not found.
  /// </summary>
  private int GetMultiplier(int fsNum, ref int index) {
    if (_multiplierLogic == MultiplierLogic.ConstantMultiplier) {
      return _constantMulitplier;
    }
    if (_multiplierLogic == MultiplierLogic.ConstantMulitiplierNoWilds) {
      return _constantMulitplier;
    }

    int fsMatchIndex = _multiplierLogic == MultiplierLogic.DependsOnNumberOfFreeSpins ? fsNum : -1;
    URandom.ShuffleBagCollection<int> shuffleBag = null;
    if (_weightsBags.ContainsKey(fsMatchIndex)) {
      shuffleBag = _weightsBags[fsMatchIndex];
    }
    List<int> weights = null;
    if (_weights.ContainsKey(fsMatchIndex)) {
      weights = _weights[fsMatchIndex];
    }

    // default
    int res = 1;
    if (shuffleBag != null) {
      res = shuffleBag.Next();
    }
    index = 1;
    if (weights != null) {
      for (int i = 0; i < weights.Count; i++) {
        if (weights[i] == res) {
          index = i;
          break;
        }
      }
    }

    return res;
  }

  /// <summary>
  /// Each non-comment line reads fsNum:mult-weight pairs separated by spaces or commas; for
  /// example, 5:2-50,3-30 gives free spin 5 multipliers 2 and 3 with weights 50 and 30. Lines that
  /// do not split into exactly two parts at the colon are skipped, and so are pairs that do not
  /// split into exactly two parts. A non-numeric field makes int.Parse throw, and a repeated fsNum
  /// or multiplier makes Add throw.
  /// </summary>
  private void ReadConfigs() {
    if (_configWeights == null) {
      return;
    }

    string configs = _configWeights.text;
    if (configs == null) {
      return;
    }

    _weightsConfig = new Dictionary<int, Dictionary<int, int>>();

    string[] rows = configs.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
    int i = 0;
    foreach (string row in rows) {
      i++;
      if (row.StartsWith("#")) {
        continue;
      }

      string[] arg = row.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries);
      if (arg.Length != 2) {
        continue;
      }

      int fsNum = int.Parse(arg[0]);
      Dictionary<int, int> sets = new Dictionary<int, int>();
      string[] combSet = arg[1].Split(new string[] { " ", "," }, StringSplitOptions.RemoveEmptyEntries);

      foreach (string comb in combSet) {
        string[] arg2 = comb.Split(new string[] { "-" }, StringSplitOptions.RemoveEmptyEntries);
        if (arg2.Length != 2) {
          continue;
        }
        int mult = int.Parse(arg2[0]);
        int prob = int.Parse(arg2[1]);
        sets.Add(mult, prob);
      }

      _weightsConfig.Add(fsNum, sets);
    }
  }

  // per request
  private void InitWeights() {
    if (_weightsConfig == null) {
      return;
    }

    // Bags are built on the brain's secure random source, and because they are recreated on each
    // request, no draw depletion carries over from one spin to the next.
    NPack.MersenneTwister sRnd = _model._brain._secureRnd._rand;
    _weightsBags = new Dictionary<int, URandom.ShuffleBagCollection<int>>();
    _weights = new Dictionary<int, List<int>>();
    foreach (var kv in _weightsConfig) {
      int fsNum = kv.Key;
      URandom.ShuffleBagCollection<int> sbc = new URandom.ShuffleBagCollection<int>(sRnd);
      List<int> weights = new List<int>();

      Dictionary<int, int> data = kv.Value;
      foreach (var kv2 in data) {
        sbc.Add(kv2.Key, kv2.Value);
        weights.Add(kv2.Key);
      }

      _weights.Add(fsNum, weights);
      _weightsBags.Add(fsNum, sbc);
    }
  }


  /// <summary>
  /// _row holds the reel index and _col the visible row position, as filled by GetWildsFromBoard.
  /// </summary>
  public class WildEntry {
    public int _row = -1;
    public int _col = -1;
    public int _multiplier = 1;
    public int _index = 1;
  }

  /// <summary>
  /// Draw for one spin: _multiplier and _multiplierIndex serve OneForAll, and the grids, indexed
  /// [reel, row], serve Individual.
  /// </summary>
  private class Multipliers {
    public int _multiplierIndex = 0;
    public int _multiplier = 1;
    public int[,] _individual; // within a board
    public int[,] _individualIndex; // within a board
  }

  public enum MultiplierLogic {
    DependsOnNumberOfFreeSpins,
    SimpleShuffleBag,
    ConstantMultiplier,
    StackingShuffleBag,
    ConstantMulitiplierNoWilds
  }

  public enum MulitiplierGeneration {
    OneForAll,
    Individual
  }
}
