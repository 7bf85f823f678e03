/*
 * Drives one 3D slot reel. A pool of symbol slots is turned around a drum, and each slot is
 * recycled from one end of the strip to the other when it leaves range. The reel's _tb lights and
 * anticipation effect are tinted and pulsed from spin VFX configurations. Init must run before
 * Start, which clones materials, fills the pool and subscribes to machine load and disable.
 * OnMachineLoad then spawns the symbols and records their world positions. Spin moves
 * ReelPosition, whose setter sets the _dirMod direction that spawning, recycling and strip reads
 * all use.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Reel3dController : MonoBehaviour, iReel
{
    public GameObject _reelSlotPrefab;
    public Transform _reelSlotRoot;
    public Transform _drum;
    public MeshRenderer _drumMeshRenderer;
    public List<MeshRenderer> _tbGlow;
    public List<MeshRenderer> _tbBulbs;
    public List<SpriteRenderer> _tbOverGlow;
    public Transform[] _tbBulbShiftTransform;
    /// <summary>
    /// Z step per reel applied to each _tbBulbShiftTransform in Init; it is multiplied by the
    /// reel's distance from the middle reel.
    /// </summary>
    public float _shiftMod;

    /// <summary>
    /// Reel speed, in symbols per second, at which blur starts; the blur amount is speed minus
    /// this, clamped to 0..1.
    /// </summary>
    public float _blurStart;

    public GameObject _anticipationEffect;
    public MeshRenderer _anticipationDivider;
    public MeshRenderer _anticipationLights;
    /// <summary>
    /// Per-reel clones made in Start, so tinting one reel never touches the shared asset or other
    /// reels.
    /// </summary>
    Material _anticipationDividerMaterial;
    Material _anticipationLightsMaterial;

    //Model
    private int _reelId;

    private float _symbolDistance;
    private float _radius;
    private float _zOffset;

    private int _numSymbols;
    private int _poolSize;
    /// <summary>
    /// Number of slot ids below zero; spawned ids run from -_symbolOffset upward and despawn bounds
    /// are ±_symbolOffset symbol distances.
    /// </summary>
    private int _symbolOffset;

    /// <summary>
    /// Slots move between these two lists: _symbolPool holds inactive spares, and
    /// _symbolPoolSpawned holds slots placed on the reel.
    /// </summary>
    List<Reel3dSymbolSlot> _symbolPool;
    List<Reel3dSymbolSlot> _symbolPoolSpawned;

    SlotReelModel _model;
    /// <summary>
    /// 1 while ReelPosition is decreasing (symbols moving down), -1 while increasing; it picks
    /// which end recycled slots go to and which way ids shift.
    /// </summary>
    int _dirMod;

    public event System.Action<int> _reelHasStopped;

    //Positioning
    private float _reelPosition;

    public float ReelPosition
    {
        get
        {
            return _reelPosition;
        }

        private set
        {
            // Direction is taken from the sign of the change, so a zero change counts as -1.
            // Assigning through the setter always repositions every spawned symbol.
            _dirMod = value - _reelPosition < 0 ? 1 : -1;
            _reelPosition = value;
            UpdateReelPosition();
        }
    }

    //Drag functionality
    bool _reelEditEnabled;

    bool _dragging;
    Vector3 _prevMousePos;

    //VFX
    private float _reelDistance;
    private float _prevReelDistance;
    private float _reelSpeed;
    ReelSpinVFXConfiguration _symbolVfx;
    ReelSpinVFXConfiguration _reelVfx;
    /// <summary>
    /// Static, so all reels share one machine effect and the last reel to assign it wins.
    /// </summary>
    static ReelSpinVFXConfiguration _machineVfx;

    //TB
    Material _tbGlowMaterial;

    Material _tbBulbsMaterial;
    Material _tbOverGlowMaterial;
    Coroutine _blinkCor;

    bool _blinkLow;
    Color _bulbColor;
    Color _glowColor;
    Color _overglowColor;
    /// <summary>
    /// Gates the light tween's writes, so TurnOff's grey and black colours are not overwritten by
    /// the pulse.
    /// </summary>
    bool _isOn;
    Tweener _tbLightsTweener;
    public AnimationCurve _tbLightPulse;
    AnimationCurve _reelVfxCurve;
    /// <summary>
    /// Applied with forceUpdate at the end of every machine load.
    /// </summary>
    public List<ReelSpinVFXConfiguration> _defaultVfx;

    /// <summary>
    /// Each light list is given one clone of its first renderer's material, falling back to a
    /// Diffuse material when the list is empty or has none, so all bulbs of a reel share one
    /// tintable material.
    /// </summary>
    private void Start()
    {
        PrefabFootprintConfig footprint = GameSettings.instance._footprint;

        //Assign materials
        if (_tbBulbs.Count > 0 && _tbBulbs[0].sharedMaterial != null)
        {
            _tbBulbsMaterial = new Material(_tbBulbs[0].sharedMaterial);
        }
        else
        {
            _tbBulbsMaterial = new Material(Shader.Find("Diffuse"));
        }

        if (_tbGlow.Count > 0 && _tbGlow[0].sharedMaterial != null) 
        {
            _tbGlowMaterial = new Material(_tbGlow[0].sharedMaterial);
        }
        else
        {
            _tbGlowMaterial = new Material(Shader.Find("Diffuse"));
        }

        if (_tbOverGlow.Count > 0 && _tbOverGlow[0].sharedMaterial != null)
        {
            _tbOverGlowMaterial = new Material(_tbOverGlow[0].sharedMaterial);
        }
        else
        {
            _tbOverGlowMaterial = new Material(Shader.Find("Diffuse"));
        }

        _anticipationDividerMaterial = new Material(_anticipationDivider.sharedMaterial);
        _anticipationLightsMaterial = new Material(_anticipationLights.sharedMaterial);

        _tbBulbs.ForEach(mr => mr.sharedMaterial = _tbBulbsMaterial);
        _tbGlow.ForEach(mr => mr.sharedMaterial = _tbGlowMaterial);
        _tbOverGlow.ForEach(sr => sr.sharedMaterial = _tbOverGlowMaterial);

        _anticipationDivider.sharedMaterial = _anticipationDividerMaterial;
        _anticipationLights.sharedMaterial = _anticipationLightsMaterial;

        _reelVfxCurve = _tbLightPulse;

        _symbolPool = new List<Reel3dSymbolSlot>();
        _symbolPoolSpawned = new List<Reel3dSymbolSlot>();

        _dirMod = 1;

        // Uses _poolSize, which only Init sets, so Init has to be called before Start.
        SetupPool();

        SlotMachine.instance.OnLoad += OnMachineLoad;
        SlotMachine.instance.OnBeforeDisable += OnMachineDisable;
    }

    private void ResetReel()
    {
        _reelDistance = 0;
        _prevReelDistance = 0;
        _reelSpeed = 0;
        // Goes through the setter, which may leave _dirMod at -1; OnMachineLoad resets it to 1
        // before spawning.
        ReelPosition = 0;
    }

    public void SetReelEdit(bool enable)
    {
        _reelEditEnabled = enable;
    }

    /// <summary>
    /// Dragging only begins when edit mode is on; the coroutine runs until OnMouseUp clears
    /// _dragging.
    /// </summary>
    private void OnMouseDown()
    {
        if (_reelEditEnabled)
        {
            _dragging = true;
            _prevMousePos = Input.mousePosition;
            StartCoroutine(UpdateMouse());
        }
    }

    private void OnMouseUp()
    {
        _dragging = false;

        if (_reelEditEnabled)
        {
            FinishDrag();
        }
    }

    void FinishDrag()
    {
        // Removes the fractional part of ReelPosition so it lands on a whole symbol, rounding
        // toward zero because C# % keeps the sign. Example: distance 2, position 5 gives
        // Spin(0.5), which takes 1 off to reach 4; position -5 gives Spin(-0.5), reaching -4.
        Spin(ReelPosition % _symbolDistance / _symbolDistance);
        SlotMachine.instance._symbolCollectionManager._model.SaveReelPositions();
        // Balances the increment made when the drag coroutine started.
        SlotMachine.instance._spinLockout--;
        _symbolPoolSpawned.ForEach(s => s.SetBlur(0));
    }

    IEnumerator UpdateMouse()
    {
        // Blocks spinning for the whole drag; FinishDrag releases it.
        SlotMachine.instance._spinLockout++;

        while (_dragging)
        {
            Vector3 mousePos = Input.mousePosition;
            float distance = mousePos.y - _prevMousePos.y;

            // The vertical pixel delta is scaled down by symbol distance and radius. Dragging up
            // gives a negative spin, which raises ReelPosition.
            Spin(-distance / _symbolDistance / _radius / 2);

            _prevMousePos = mousePos;
            // Any non-null yield resumes on the next frame, so the reel follows the mouse once per
            // frame.
            yield return 1;
        }
    }

    /// <summary>
    /// Unsubscribes from the machine and destroys the material clones made in Start.
    /// </summary>
    private void OnDestroy()
    {
        SlotMachine.instance.OnLoad -= OnMachineLoad;
        SlotMachine.instance.OnBeforeDisable -= OnMachineDisable;

        if (_tbGlowMaterial != null)
        {
            Destroy(_tbGlowMaterial);
        }

        if (_tbBulbsMaterial != null)
        {
            Destroy(_tbBulbsMaterial);
        }

        if (_tbOverGlowMaterial != null)
        {
            Destroy(_tbOverGlowMaterial);
        }

        if (_anticipationDividerMaterial != null)
        {
            Destroy(_anticipationDividerMaterial);
        }

        if (_anticipationLightsMaterial != null)
        {
            Destroy(_anticipationLightsMaterial);
        }
    }

    private void OnMachineDisable()
    {
        // DespawnSlot removes the slot from the list, so index 0 keeps moving until the list is
        // empty.
        while(_symbolPoolSpawned.Count > 0)
        {
            DespawnSlot(_symbolPoolSpawned[0]);
        }

        ResetReel();
    }

    /// <summary>
    /// Rebuilds the reel after a machine load: it loads this reel's strip data, places the strip at
    /// the theme's start without the blank check, spawns one slot per symbol, and publishes world
    /// positions for the machine to use.
    /// </summary>
    void OnMachineLoad()
    {
        // With _dirMod at 1, SpawnSlot gives ids -_symbolOffset, -_symbolOffset+1, and so on in
        // spawn order.
        _dirMod = 1;

        SymbolValue reelStripSymbol = SymbolValue.None;

        SlotMachine machine = SlotMachine.instance;

        SlotMachineSpinResolverModel spinResolver = machine._spinResolver;

        machine._symbolCollectionManager._model.LoadSymbolCollectionFromSlotDesignerReelData(
            Brain.instance._rnd, 
            spinResolver._reelsOrder[_reelId], 
            spinResolver._reelsOrderWeights[_reelId], 
            spinResolver._reelsOrderFreeSpins[_reelId], 
            spinResolver._reelsOrderFreeSpinsWeights[_reelId], _reelId, 
            machine._themeConfig._tallSymbolHeight,
            reelStripSymbol,
            machine._themeConfig._helpScreenPositions);

        SetPosition(machine._themeConfig._reelStripStart, false);

        for (int i = 0; i < _numSymbols; i++)
        {
            SpawnSlot(GetNextSprite());
        }

        UpdateReelPosition();

        //Initialise all symbol positions
        SlotMachine machineRef = SlotMachine.instance;

        // Re-read after the load, since the machine model's reels may have been replaced.
        _model = machineRef._model._reels[_reelId];
        int numReels = machineRef._model._numReels;
        // The first reel to load allocates the shared arrays for every reel; later reels only fill
        // their own row.
        if (machineRef._symbolPositions == null)
        {
            machineRef._symbolPositions = new Vector3[numReels, _model._numSymbolsVisible];
            machineRef._allSymbolPositions = new Vector3[numReels, _model._numSymbols];
        }

        // Positions come sorted by y ascending, so index 0 is the lowest visible symbol.
        Vector3[] vPos = GetSymbolPositions(false);
        for (int i = 0; i < vPos.Length; i++)
        {
            machineRef._symbolPositions[_reelId, i] = vPos[i];
        }

        Vector3[] allPos = GetSymbolPositions(true);
        for (int i = 0; i < allPos.Length; i++)
        {
            machineRef._allSymbolPositions[_reelId, i] = allPos[i];
        }

        //Required for symbol animations using relative offsets
        int midPos = (int)(vPos.Length / 2f);
        // Both values come from the middle visible symbol; for example, 3 visible positions give
        // midPos 1.
        SlotMachine._symbolZ1 = vPos[midPos].z;
        SlotMachine._symbolZ2 = vPos[midPos].z;

        SetReelVFX(_defaultVfx, true);
    }

    public void Init(int id, float slotDistance, float radius, float zOffset)
    {
        _reelId = id;
        gameObject.name = "Reel3dController - reel " + _reelId;

        SlotReelModel[] reels = SlotMachine.instance._model._reels;
        _model = reels[_reelId];

        _symbolDistance = slotDistance;
        _radius = radius;
        _zOffset = zOffset;

        _numSymbols = _model._numSymbols;
        // Example: 3 visible symbols with EXTRA_SYMBOLS_BOT set to 2 by Reel3dManager gives 3/2 +
        // 2 = 3, so ids run -3..3 for 7 symbols.
        _symbolOffset = _model._numSymbolsVisible / 2 + SlotReelModel.EXTRA_SYMBOLS_BOT;
        _poolSize = _numSymbols;

        // Example: with 5 reels, ids 0..4 map to offsets -2..2, so the middle reel's bulbs stay
        // put. The += adds to the existing position, so each Init call shifts the bulbs again.
        int offsetId = _reelId - reels.Length / 2;
        foreach (Transform tbshift in _tbBulbShiftTransform)
        {
            tbshift.localPosition += new Vector3(0, 0, offsetId * _shiftMod);
        }
    }

    Vector3[] GetSymbolPositions(bool includeHidden)
    {
        IEnumerable<Reel3dSymbolSlot> symbols = _symbolPoolSpawned;
        if (!includeHidden)
        {
            symbols = symbols.Where(IsSymbolVisible).ToList();
        }

        // World positions sorted by height, not by slot id or list order.
        return symbols.Select(s => s.transform.position).OrderBy(pos => pos.y).ToArray();
    }

    /// <summary>
    /// Visible slots are those whose id is within half the visible count of zero, e.g. ids -1..1
    /// when 3 symbols are visible.
    /// </summary>
    public bool IsSymbolVisible(Reel3dSymbolSlot symbol)
    {
        int midOffset = _model._numSymbolsVisible / 2;
        return symbol._id >= -midOffset && symbol._id <= midOffset;
    }

    void SetupPool()
    {
        for (int i = 0; i < _poolSize; i++)
        {
            AddSlotToPool();
        }
    }

    public Reel3dSymbolSlot[] GetVisibleSymbols()
    {
        return _symbolPoolSpawned.Where(IsSymbolVisible).ToArray();
    }

    public Reel3dSymbolSlot[] GetAllSymbols()
    {
        return _symbolPoolSpawned.ToArray();
    }

    /// <summary>
    /// Single throws unless exactly one spawned slot reports that visible id.
    /// </summary>
    public Reel3dSymbolSlot GetSymbol(int visibleId)
    {
        return _symbolPoolSpawned.Single(s => s.GetVisibleId() == visibleId);
    }

    void AddSlotToPool()
    {
        Reel3dSymbolSlot slotObj = Instantiate(_reelSlotPrefab).GetComponent<Reel3dSymbolSlot>();

        slotObj.Init();
        slotObj.transform.SetParent(_reelSlotRoot, false);
        slotObj.gameObject.SetActive(false);
        // Starts inactive under the slot root; it is only placed once spawned and positioned.
        slotObj.transform.position = new Vector3(2000, 0, 0); //positional glitch hack in case visibility fails
        _symbolPool.Add(slotObj);
    }

    /// <summary>
    /// Grows the pool by one slot when it is empty. A null sprite still spawns a slot, but leaves
    /// it inactive.
    /// </summary>
    void SpawnSlot(SymbolSpriteData data)
    {
        if (_symbolPool.Count == 0)
        {
            FC.Debug.Log("Reel3dController: extending symbol pool size");
            AddSlotToPool();
        }

        Reel3dSymbolSlot slotObj = _symbolPool[0];
        _symbolPool.RemoveAt(0);

        slotObj.gameObject.SetActive(data != null);
        // Moving down, the new slot goes on top of the spawned range; moving up, it takes the
        // bottom id.
        slotObj._id = _dirMod > 0 ? -_symbolOffset + _symbolPoolSpawned.Count : -_symbolOffset;
        slotObj.SetSpriteData(data, _symbolVfx);

        _symbolPoolSpawned.Add(slotObj);
    }

    /// <summary>
    /// Returning a slot shifts the remaining ids by _dirMod and moves _reelPosition the opposite
    /// way by one symbol, leaving their world positions unchanged. It writes the field directly, so
    /// the direction is not recomputed and nothing is repositioned.
    /// </summary>
    void DespawnSlot(Reel3dSymbolSlot slot)
    {
        slot.gameObject.SetActive(false);
        _symbolPool.Add(slot);
        _symbolPoolSpawned.Remove(slot);

        foreach (Reel3dSymbolSlot item in _symbolPoolSpawned)
        {
            item._id -= _dirMod;
        }

        _reelPosition += _symbolDistance * _dirMod;
    }

    /// <summary>
    /// Reuses a slot that has left range rather than despawning it. The others are shifted as in
    /// DespawnSlot so they keep their place, and this slot is moved to the far end with a new
    /// sprite.
    /// </summary>
    void CycleSymbol(Reel3dSymbolSlot slot, SymbolSpriteData data)
    {
        foreach (Reel3dSymbolSlot item in _symbolPoolSpawned)
        {
            if (item == slot) continue;

            item._id -= _dirMod;
        }

        _reelPosition += _symbolDistance * _dirMod;
        // With 7 slots and _symbolOffset 3, moving down puts the slot at id 3 (top); moving up
        // puts it at -3 (bottom).
        slot._id = _dirMod > 0 ? -_symbolOffset + _symbolPoolSpawned.Count - 1 : -_symbolOffset;
        slot.SetSpriteData(data, _symbolVfx);
    }

    void UpdateReelPosition()
    {
        for (int i = 0; i < _symbolPoolSpawned.Count; i++)
        {
            Reel3dSymbolSlot symbol = _symbolPoolSpawned[i];
            // A slot's position on the strip is the reel position plus its id times the symbol
            // spacing; SetRotation turns it onto the drum.
            float symbolPosition = ReelPosition + symbol._id * _symbolDistance;
            symbol.SetRotation(symbolPosition, _radius, _zOffset);
            symbol.SetBlur(Mathf.Clamp(_reelSpeed - _blurStart, 0, 1));

            // A slot may cross the bound in a single step, so after cycling, i is decremented to
            // place the same slot again at its new id. Slots already placed keep their positions
            // because CycleSymbol compensates _reelPosition.
            if (CheckForDespawn(symbolPosition))
            {
                CycleSymbol(symbol, GetNextSprite());
                i--;
            }
        }
    }

    private void Update()
    {
        UpdateSpeed(Time.deltaTime);
    }

    /// <summary>
    /// Speed is the absolute change in _reelDistance (in symbol units) per second, measured once
    /// per frame; blur in UpdateReelPosition reads it.
    /// </summary>
    public void UpdateSpeed(float deltaTime)
    {
        float dist = Mathf.Abs(_reelDistance - _prevReelDistance);
        _reelSpeed = dist / deltaTime;

        _prevReelDistance = _reelDistance;
    }

    /// <summary>
    /// The model is told the read direction, true when the reel moves up, so strip order follows
    /// the spin.
    /// </summary>
    SymbolSpriteData GetNextSprite()
    {
        SymbolSpriteData symData = SlotMachine.instance._symbolCollectionManager._model.GetNextSymbolSpriteIdSlotDesigner(_reelId, _dirMod < 0);

        return symData;
    }

    /// <summary>
    /// A slot is out of range once its whole extent is past ±_symbolOffset spacings. Example:
    /// spacing 1 and offset 3 despawn below -3.5 or above 3.5.
    /// </summary>
    bool CheckForDespawn(float pos)
    {
        float dist = _symbolDistance / 2;
        return pos + dist < -_symbolOffset * _symbolDistance || pos - dist > _symbolOffset * _symbolDistance;
    }

    //positive value moves symbols downwards. Treats each symbol offset as a unit (2 = roughly two symbols upwards)
    public void Spin(float distance)
    {
        ReelPosition -= distance * _symbolDistance;
        _reelDistance += distance;
        // Turns the drum mesh by the same amount in degrees about its z axis, so it moves with the
        // symbols.
        _drum.Rotate(new Vector3(0, 0, distance * _symbolDistance));
    }

    /// <summary>
    /// Sets this reel's strip through the ordered-position call so it stops after symbolsUntilEnd
    /// symbols; the bool is the model's result.
    /// </summary>
    public bool Cut(int symbolsUntilEnd, int overridePos = -1)
    {
        return Brain.instance._slotMachineModel._symbolCollectionManagerModel.SetOrderedReelPos(_reelId, symbolsUntilEnd, true, overridePos);
    }

    public void SetPosition(int position)
    {
        SetPosition(position, true);
    }

    /// <summary>
    /// The one-argument overload always requests the blank check; OnMachineLoad skips it.
    /// </summary>
    public void SetPosition(int position, bool checkBlank)
    {
        Brain.instance._slotMachineModel._symbolCollectionManagerModel.SetReelPos(_reelId, position, checkBlank);
    }

    public void SetReelVFX(List<ReelSpinVFXConfiguration> vfx)
    {
        SetReelVFX(vfx, false);
    }

    /// <summary>
    /// Sorts configurations into reel, symbol and machine slots by their flags; later entries
    /// overwrite earlier ones. Each slot is then re-applied only when it changed or forceUpdate is
    /// set.
    /// </summary>
    public void SetReelVFX(List<ReelSpinVFXConfiguration> vfx, bool forceUpdate)
    {
        ReelSpinVFXConfiguration oldReelVfx = _reelVfx;
        ReelSpinVFXConfiguration oldSymbolVfx = _symbolVfx;
        ReelSpinVFXConfiguration oldMachineVfx = _machineVfx;

        for (int i = 0; i < vfx.Count; i++)
        {
            if (vfx[i] == null)
            {
                FC.Debug.LogError("What the hell! Reel VFX null in " + _reelId);
                continue;
            }

            // Entries reporting HasReelVFX are not applied here.
            if (vfx[i].HasReelVFX)
            {
                continue;
            }

            // Laughing head only triggers the lights animation and is not stored in any slot; type
            // None is ignored.
            if (vfx[i]._type == ReelSpinVFXConfiguration.ReelSpinVfxType.LaughingHead)
            {
                UiManagerLights.instance.PlayLaughingHeadAnimation();
            }
            else if (vfx[i]._type != ReelSpinVFXConfiguration.ReelSpinVfxType.None)
            {
                if (vfx[i]._reelEffect)
                {
                    _reelVfx = vfx[i];
                }

                if (vfx[i]._symbolEffect)
                {
                    _symbolVfx = vfx[i];
                }

                if (vfx[i]._machineEffect)
                {
                    _machineVfx = vfx[i];
                }
            }
        }

        //Assign spinning symbol VFX
        if (forceUpdate || oldSymbolVfx != _symbolVfx)
        {
            // Inactive slots (null sprite data) are left unchanged.
            _symbolPoolSpawned.ForEach(s => { if (s.gameObject.activeSelf) s.SetVfx(_symbolVfx); });
        }

        //Assign reel VFX
        if (forceUpdate || (oldReelVfx != _reelVfx && _reelVfx._type != ReelSpinVFXConfiguration.ReelSpinVfxType.None))
        {
            // A change to a config of type None does not rebuild the lights unless forced.
            UpdateReelVfx();
        }

        //Assign machine VFX
        if (forceUpdate || (oldMachineVfx != _machineVfx && _machineVfx._type != ReelSpinVFXConfiguration.ReelSpinVfxType.None))
        {
            UiManagerLights.instance.SetMachineVfx(_machineVfx);
        }

        //Turn on settled symbol VFX on block start
        if (_symbolVfx != null && _symbolVfx._turnOnLandedSymbolsOnBlockStart)
        {
            // Lights the visible symbols and switches off hidden ones as if the reel had landed.
            _symbolPoolSpawned.ForEach(s => { if (IsSymbolVisible(s)) s.TurnOn(false); else s.TurnOff(false); });
            // Clears the speed so the next reposition before Update draws no blur.
            _reelSpeed = 0;
        }
    }

    /// <summary>
    /// Rebuilds the light animation for the current reel config: it kills the old tween, sets
    /// rainbow shader values, shows or hides the anticipation effect, stores the colours, turns the
    /// lights on and starts an endless curve-driven pulse.
    /// </summary>
    void UpdateReelVfx()
    {
        if (_tbLightsTweener != null)
        {
            _tbLightsTweener.Kill();
        }

        // White is used when there is no config or it has no colour.
        Color c = _reelVfx != null && _reelVfx.UsesColor ? _reelVfx.GetColor() : Color.white;
        ReelSpinVFXConfiguration.ReelSpinVfxType effect = _reelVfx != null ? _reelVfx._type : ReelSpinVFXConfiguration.ReelSpinVfxType.None;

        if (effect == ReelSpinVFXConfiguration.ReelSpinVfxType.Rainbow)
        {
            _tbGlowMaterial.SetFloat("_RainbowMode", 1);
            _tbBulbsMaterial.SetFloat("_RainbowMode", 1);
            _tbOverGlowMaterial.SetFloat("_RainbowMode", 1);

            _tbGlowMaterial.SetFloat("_RainbowStart", _reelVfx._rainbowStart);
            _tbBulbsMaterial.SetFloat("_RainbowStart", _reelVfx._rainbowStart);
            _tbOverGlowMaterial.SetFloat("_RainbowStart", _reelVfx._rainbowStart);

            _tbGlowMaterial.SetFloat("_RainbowSpeed", _reelVfx._rainbowSpeed);
            _tbBulbsMaterial.SetFloat("_RainbowSpeed", _reelVfx._rainbowSpeed);
            _tbOverGlowMaterial.SetFloat("_RainbowSpeed", _reelVfx._rainbowSpeed);
        }
        else
        {
            _tbGlowMaterial.SetFloat("_RainbowMode", 0);
            _tbBulbsMaterial.SetFloat("_RainbowMode", 0);
            _tbOverGlowMaterial.SetFloat("_RainbowMode", 0);
        }

        if (_reelVfx != null && _reelVfx._anticipationOn)
        {
            // The anticipation materials copy the rainbow values just written to the glow
            // material, so they match the lights.
            _anticipationDividerMaterial.SetFloat("_RainbowMode", _tbGlowMaterial.GetFloat("_RainbowMode"));
            _anticipationLightsMaterial.SetFloat("_RainbowMode", _tbGlowMaterial.GetFloat("_RainbowMode"));

            _anticipationDividerMaterial.SetFloat("_RainbowStart", _tbGlowMaterial.GetFloat("_RainbowStart"));
            _anticipationLightsMaterial.SetFloat("_RainbowStart", _tbGlowMaterial.GetFloat("_RainbowStart"));

            _anticipationDividerMaterial.SetFloat("_RainbowSpeed", _tbGlowMaterial.GetFloat("_RainbowSpeed"));
            _anticipationLightsMaterial.SetFloat("_RainbowSpeed", _tbGlowMaterial.GetFloat("_RainbowSpeed"));

            _anticipationEffect.SetActive(true);
        }
        else
        {
            _anticipationEffect.SetActive(false);
        }

        _glowColor = c;
        _overglowColor = c;

        // Each non-zero channel is raised by 0.5, so the bulbs glow brighter than the halo.
        // Example: (1, 0, 0.2) becomes (1.5, 0, 0.7).
        Color brightColor = c;
        if (brightColor.r > 0) brightColor.r += .5f;
        if (brightColor.g > 0) brightColor.g += .5f;
        if (brightColor.b > 0) brightColor.b += .5f;
        _bulbColor = brightColor;

        TurnOn();

        if (_blinkCor != null)
        {
            StopCoroutine(_blinkCor);
            _blinkCor = null;
        }

        //blinking vfx
        LoopType lt = LoopType.Yoyo;
        // Defaults are a yoyo loop with no delay; a speed of -1 means the duration is later taken
        // from the curve's length.
        float delay = 0;
        float speed = -1;

        if (effect == ReelSpinVFXConfiguration.ReelSpinVfxType.Blinking)
        {
            _reelVfxCurve = _reelVfx._curve;
            lt = _reelVfx._loopType;
            // Blinking reuses the config's rainbow start and speed as the tween delay and
            // duration.
            delay = _reelVfx._rainbowStart;
            speed = _reelVfx._rainbowSpeed;
        }
        else
        {
            _reelVfxCurve = _tbLightPulse;
        }

        if (_reelVfxCurve.length > 0)
        {
            // The tween runs time from 0 to the curve's last key. Without a Blinking speed, it
            // takes that many seconds per leg, e.g. a curve ending at 0.8 pulses up over 0.8 s and
            // back over 0.8 s.
            float endTime = _reelVfxCurve.keys[_reelVfxCurve.length - 1].time;

            if (speed == -1)
            {
                speed = endTime;
            }
            
            _tbLightsTweener = DOTween.To(() => 0f, time =>
            {
                // Skipping updates while off keeps TurnOff's colours; TurnOn restores the stored
                // colours rather than the current pulse value.
                if (!_isOn)
                {
                    return;
                }
                    
                float mod = _reelVfxCurve.Evaluate(time);
                _tbGlowMaterial.SetColor("_Color", c * mod);
                _tbBulbsMaterial.SetColor("_Color", brightColor * mod);
                _tbOverGlowMaterial.SetColor("_Color", c * mod);
            }, endTime, speed).SetLoops(-1, lt).SetDelay(delay);
        }
    }

    /// <summary>
    /// Stores the current, possibly mid-pulse, colours so TurnOn can restore them, then dims the
    /// bulbs to grey and the glows to black.
    /// </summary>
    void TurnOff()
    {
        _bulbColor = _tbBulbsMaterial.GetColor("_Color");
        _glowColor = _tbGlowMaterial.GetColor("_Color");
        _overglowColor = _tbOverGlowMaterial.GetColor("_Color");

        _tbBulbsMaterial.SetColor("_Color", Color.gray);
        _tbGlowMaterial.SetColor("_Color", Color.black);
        _tbOverGlowMaterial.SetColor("_Color", Color.black);

        _anticipationEffect.SetActive(false);

        _isOn = false;
    }

    void TurnOn()
    {
        _tbBulbsMaterial.SetColor("_Color", _bulbColor);
        _tbGlowMaterial.SetColor("_Color", _glowColor);
        _tbOverGlowMaterial.SetColor("_Color", _overglowColor);

        // The anticipation materials take the glow colour but are not pulsed by the tween.
        if (_reelVfx != null && _reelVfx._anticipationOn)
        {
            _anticipationDividerMaterial.SetColor("_Color", _glowColor);
            _anticipationLightsMaterial.SetColor("_Color", _glowColor);
        }

        _isOn = true;
    }

    /// <summary>
    /// Raises _reelHasStopped with this reel's id if anyone is subscribed.
    /// </summary>
    public void ReelHasStopped()
    {
        if (_reelHasStopped != null)
        {
            _reelHasStopped(_reelId);
        }
    }

    public void ReelHasStarted()
    {
        
    }

    /// <summary>
    /// The strip queries below all delegate to the symbol collection model, keyed by this reel's
    /// id.
    /// </summary>
    public int GetCurrentReelIndex()
    {
        return _model._symbolCollectionModel.GetCurrentReelIndex(_reelId);
    }

    public int GetLengthOfReel()
    {
        return _model._symbolCollectionModel.GetReelLength(_reelId);
    }

    public int GetFinalReelIndex()
    {
        return _model._symbolCollectionModel._lastFinalBoardPositions[_reelId];
    }
}
