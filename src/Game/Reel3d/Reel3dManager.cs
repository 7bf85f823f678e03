/*
 * Creates and holds every 3D reel, lays them out in a row, and tracks which symbols each reel
 * shows once it stops. Awake registers the singleton and sets the extra-symbol counts that
 * Reel3dController.Init reads, so it must run before CreateReels. Reel stop events switch each
 * reel's symbols on or off and cache the visible ones per reel.
 */
using FC;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Reel3dManager : MonoBehaviour
{
    [Header("Reel Setup")]
    public GameObject _reelPrefab;

    public Material _reelMaterial;
    public Transform _reelsRoot;
    public float _reelDistance;

    [Header("Per Reel")]
    public float _symbolDistance;

    public float _radius;
    public float _zOffset;

    [HideInInspector]
    public Reel3dController[] _reels;

    public static Reel3dManager instance;

    // Keep track of all symbols
    public Reel3dSymbolSlot[][] _visibleSymbols;

    private void Awake()
    {
        if (instance != null)
        {
            FC.Debug.LogError("Multiple Reel3dManager instances");
        }
        // A second instance logs an error but still replaces the first.
        instance = this;

        SlotReelModel.EXTRA_SYMBOLS_BOT = 2;
        SlotReelModel.EXTRA_SYMBOLS_TOP = 2;
        // Two hidden symbols above and two below the visible area.
        SlotReelModel.NUM_MAX_SYMBOLS = SlotReelModel.NUM_MAX_SYMBOLS_VISIBLE + SlotReelModel.EXTRA_SYMBOLS_BOT + SlotReelModel.EXTRA_SYMBOLS_TOP;
        // One runtime clone that every reel's drum shares.
        _reelMaterial = new Material(_reelMaterial);
    }

    private void Start()
    {
        SlotMachine.instance.OnReelStop += OnReelStop;
    }

    void OnReelStop(int reelId)
    {
        Reel3dSymbolSlot[] allSymbols = _reels[reelId].GetAllSymbols();
        List<Reel3dSymbolSlot> visibleSymbolList = new List<Reel3dSymbolSlot>();

        foreach (Reel3dSymbolSlot symbol in allSymbols)
        {
            if (_reels[reelId].IsSymbolVisible(symbol))
            {
                symbol.TurnOn(false);
                visibleSymbolList.Add(symbol);
            }
            else
            {
                symbol.TurnOff(false);
            }

            symbol.SetBlur(0);
        }

        // Kept in spawn-list order, not sorted by height; entries stay null until their reel first
        // stops.
        _visibleSymbols[reelId] = visibleSymbolList.ToArray();
    }

    public void CreateReels()
    {
        // Reels are placed at i times _reelDistance from the root for i in -midOffset..midOffset.
        // Example: 5 reels give x -2d..2d and ids 0..4.
        int midOffset = SlotMachine.instance._model._numReels / 2;
        List<Reel3dController> reelList = new List<Reel3dController>();

        for (int i = -midOffset; i <= midOffset; i++)
        {
            Transform reelObj = Instantiate(_reelPrefab).transform;
            reelObj.SetParent(_reelsRoot, false);
            reelObj.localPosition = new Vector3(i * _reelDistance, 0, 0);
            Reel3dController rc = reelObj.GetComponent<Reel3dController>();
            rc.Init(i + midOffset, _symbolDistance, _radius, _zOffset);
            rc._drumMeshRenderer.sharedMaterial = _reelMaterial;
            reelList.Add(rc);
        }

        _reels = reelList.ToArray();
        _visibleSymbols = new Reel3dSymbolSlot[_reels.Length][];
    }

    public void SetReelEdit(bool enabled)
    {
        foreach (Reel3dController reel in _reels)
        {
            reel.SetReelEdit(enabled);
        }
    }

    /// <summary>
    /// Creates reels only if none exist yet, so repeated calls are harmless.
    /// </summary>
    public void SetupReels()
    {
        if (_reels == null || _reels.Length == 0)
        {
            CreateReels();
        }
    }

    /// <summary>
    /// Throws, via Reel3dController.GetSymbol, unless exactly one slot on that reel has the visible
    /// id.
    /// </summary>
    public Reel3dSymbolSlot GetSymbol(int reelId, int visibleId)
    {
        return _reels[reelId].GetSymbol(visibleId);
    }
}
