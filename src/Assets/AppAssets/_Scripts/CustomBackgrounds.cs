/*
 * Builds the base and free-spin backgrounds under the slot machine in Awake, then swaps them when
 * free spins start and just before the free-spin summary. Each background is a new GameObject on
 * the reels layer with one child per part, and each child renders either a Unity sprite or a
 * copied tk2d sprite. The free-spin background is created only when its part list is non-empty.
 * Without it the swap handlers do nothing, so the base background stays shown. OnDestroy
 * unsubscribes and destroys both created objects.
 */
using UnityEngine;

public class CustomBackgrounds : MonoBehaviour {
    [System.Serializable]
    public class BackgroundPart {
        public tk2dSprite _sprite;
        public Sprite _spriteU;
        public Vector3 _position;
        public Vector3 _scale = Vector3.one;
    }

    public Vector3 _scale = Vector3.one;

    public BackgroundPart[] _bgCompound;
    public BackgroundPart[] _bgCompoundFreeSpins;
    public BackgroundPart[] _bgSimple;
    public BackgroundPart[] _bgSimpleFreeSpins;
    public bool _useCompoundBackground;

    private GameObject _background;
    private GameObject _fsBackground;
    private SlotMachine _slotMachine;

    private void Awake() {
        _slotMachine = SlotMachine.instance;
        _slotMachine.OnStartFreeSpins += OnStartFreeSpins;
        _slotMachine.OnBeforeFreeSpinsSummary += OnBeforeFreeSpinsSummary;

        // _useCompoundBackground picks which pair of part lists is used; the other pair is ignored
        // entirely.
        if (_useCompoundBackground) {
            _background = CreateBackground("bg", _bgCompound);
            if (_bgCompoundFreeSpins.Length > 0) {
                _fsBackground = CreateBackground("fs_bg", _bgCompoundFreeSpins);
                _fsBackground.SetActive(false);
            }
        } else {
            _background = CreateBackground("bg", _bgSimple);
            if (_bgSimpleFreeSpins.Length > 0) {
                _fsBackground = CreateBackground("fs_bg", _bgSimpleFreeSpins);
                _fsBackground.SetActive(false);
            }
        }

    }
    private void OnDestroy() {
        _slotMachine.OnStartFreeSpins -= OnStartFreeSpins;
        _slotMachine.OnBeforeFreeSpinsSummary -= OnBeforeFreeSpinsSummary;

        if (_background != null) {
            Destroy(_background);
        }
        if (_fsBackground != null) {
            Destroy(_fsBackground);
        }
    }

    void OnStartFreeSpins(int numSpins) {
        if (_fsBackground != null) {
            _fsBackground.SetActive(true);
            if (_background != null) {
                _background.SetActive(false);
            }
        }
    }

    void OnBeforeFreeSpinsSummary(double freeSpinPayout) {
        if (_fsBackground != null) {
            _fsBackground.SetActive(false);
            if (_background != null) {
                _background.SetActive(true);
            }
        }
    }

    GameObject CreateBackground(string name, BackgroundPart[] parts) {
        GameObject bg = new GameObject(name);
        bg.transform.parent = _slotMachine.transform;
        // Only the z of the reels holder's local position is kept, so the background is centred on
        // the machine at the reels' depth.
        Vector3 refPos = _slotMachine._reelsHolder.localPosition;
        refPos.x = 0;
        refPos.y = 0;
        bg.transform.localPosition = refPos;
        bg.transform.localScale = _scale;
        bg.layer = Layers.reelsLayer;

        for (int i = 0; i < parts.Length; i++) {
            var part = parts[i];

            var obj = new GameObject("p" + i);
            obj.transform.parent = bg.transform;
            obj.transform.localPosition = part._position;
            obj.transform.localScale = part._scale;
            obj.layer = Layers.reelsLayer;

            // A part with both sprites set uses _spriteU. A part with neither still gets an empty
            // child object.
            if (part._spriteU != null) {
                var sr = obj.AddComponent<SpriteRenderer>();
                sr.sprite = part._spriteU;
            } else if (part._sprite != null) {
                var sr = obj.AddComponent<tk2dSprite>();
                Utils.CopyStyleSprite(part._sprite, sr);
            }
        }

        return bg;
    }
}
