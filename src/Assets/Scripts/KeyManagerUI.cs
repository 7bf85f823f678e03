using System;
using UnityEngine;
using Holoville.HOTween;

public class KeyManagerUI : MonoBehaviour
{
    public TextBoxProxy _text;
    public Transform _keyLocator;
    public Transform _panelT;

    public Transform _posLobby;
    public Transform _posGame;
    public Transform _smallKeyPreafab;

    [HideInInspector]
    public KeyManager _keyManager;
    [HideInInspector]
    public Transform _t;

    public KeyManagerWindow _keyManagerWindowPrefab;
    [HideInInspector]
    public KeyManagerWindow _keyManagerWindow;

    /// <summary>
    /// Can differ from KeyManager._keys, since updates with updateView false are not shown.
    /// </summary>
    private int _displayedKeys;

    public static KeyManagerUI instance;
    private bool _themeWasUnlocked;
    private float _showTime;	//for TrackingEvents

    void Awake()
    {
        instance = this;
        _t = transform;
        _keyManager = GetComponent<KeyManager>();

        if(_keyManager != null) {
            _keyManager.OnDataChange += OnDataChange;
            // On delayed start the view always refreshes from KeyManager.
            _keyManager.OnStart += delegate {
                OnDataChange(true);
            };
        }
        else {
            FC.Debug.LogError("Key manager not created.");
        }
        _showTime = Time.time;	//for TrackingEvents
    }

    //Useful for debugging
    public void SetKeys(int keys)
    {
        if (_text == null) return;
        _displayedKeys = keys;
        _text.text = keys.ToString();
    }

    /// <summary>
    /// Syncs keys from KeyManager and then updates keys.
    /// </summary>
    public void SyncKeys()
    {
        SetKeys(_keyManager._keys);
    }

    public void AddKeys(int keys)
    {
        SetKeys(_displayedKeys + keys);
    }

    public void MoveToGamePos()
    {
        if(_posGame != null){
            _panelT.position = _posGame.position;
        }
    }

    public void MoveToLobbyPos()
    {
        if (_posLobby != null){
            _panelT.position = _posLobby.position;
        }
    }

    /// <summary>
    /// Offsets by -650 in z; only a matching MoveToBack returns the panel to its former depth.
    /// </summary>
    void MoveToFront(){
        _panelT.position += new Vector3(0, 0, -650);
    }

    void MoveToBack(){
        _panelT.position += new Vector3(0 ,0, 650);
    }

    public void KeyOnClick() {
    }

    public void ShowWindow(string theme, int keyCost, bool hasEnoughKeys, UnityEngine.Object sender) {
        if (_keyManagerWindowPrefab == null)
        {
            return;
        }
        // Reset for each window, so close tracking and the download trigger reflect this window
        // only.
        _themeWasUnlocked = false;
        _keyManagerWindow = Instantiate(_keyManagerWindowPrefab);
        if (_keyManagerWindow == null) {
            FC.Debug.LogError("Key manager window is null.");
            return;
        }

        _keyManagerWindow._themeId = theme;
        _keyManagerWindow._sender = sender;
        if (sender != null && sender is MonoBehaviour)
        {
            _keyManagerWindow._expandFromPosition = (sender as MonoBehaviour).transform;
        }
        if (hasEnoughKeys)
        {
            _keyManagerWindow.SetFromPrefab(keyCost);
        }
        else
        {
            // "key" for a cost of 1, "keys" otherwise.
            string reqStr = string.Format("Requires {0} key{1}", keyCost, keyCost == 1 ? string.Empty : "s");
            _keyManagerWindow.SetLocked(keyCost, reqStr, string.Empty);
        }

        _keyManagerWindow.AddOnCloseCallback(KeyManagerWindowOnClose);
        _keyManagerWindow.OnBuy += KeyManagerWindowOnBuy;
        _keyManagerWindow.OnBeforeDestroy += KeyManagerWindowOnBeforeDestroy;
    }

    void OnDataChange(bool updateView) {
        FC.Debug.LogFormat("KeyManagerUI.OnDataChange: _keys({0}), _displayedKeys({1}), updateView({2})", _keyManager._keys, _displayedKeys, updateView);
        // With updateView false, the shown number stays as it was until SetKeys or SyncKeys.
        if (updateView) {
            SetKeys(_keyManager._keys);
        }
    }
    void KeyManagerWindowOnClose() {
        if (_keyManagerWindow != null) {
            _keyManagerWindow.OnBuy -= KeyManagerWindowOnBuy;
            _keyManagerWindow.RemoveOnCloseCallback(KeyManagerWindowOnClose);

			/*
			 * TrackingEvent(action, val, machine, gameRound, secs)
			 * cat:"dialog"
			 * type:"unlock_machine"
			 * Possible action values: unlock (Clicked on Unlock button), close (Clicked on X button or outside the guy), close_button (Clicked on Close button)
			 * The val attribute would have the number of machines that you have unlocked so far
			 * The machine attribute would have the unique ID of the machine. Else blank
			 * The secs attributes would have the number of seconds the guy is open till he closes.
			 * */
			if(!_themeWasUnlocked)
			{
				// val counts unlocks beyond the initial themes.
				TrackingEvent wiEvent = new TrackingEvent(TrackingEventCategory.dialog, TrackingEventType.unlock_machine) {action = "close", val = DataPersister.instance._data.unlockedMachines.Count - Brain.instance._gameConsts.INITIAL_THEMES.Count, secs = Time.time - _showTime};
				wiEvent.machine = _keyManagerWindow._themeId;
				TrackingEngine.UploadEvent(wiEvent);
			}
        }
    }

    void KeyManagerWindowOnBeforeDestroy(KeyManagerWindow window){
        // Only a window that actually unlocked a theme starts the tile's download.
        if(window != null && _themeWasUnlocked){
            _themeWasUnlocked = false;
            UITileNew tileContainingTheme = window._sender as UITileNew;
            if(tileContainingTheme != null){
                FC.Debug.Log("KeyManagerUI: theme was unlocked, so triggering download: " + tileContainingTheme._theme._id);
                tileContainingTheme.OnUnlock();
            }
        }
    }

    void KeyManagerWindowOnBuy(KeyManagerWindow window) {
        string themeType = window._themeId;
        // Read before paying, since the fallback cost depends on the unlocked count, which the
        // unlock changes.
        int keyCost = _keyManager.NextMachineUnlockKeyCost(themeType);

        if(_keyManager.PayAndUnlockTheme(themeType, delegate{OnThemeUnlock(themeType, false);})) {
            AnimateKeys(window._smallKeyT, keyCost);
            SetKeys(_keyManager._keys);
            _themeWasUnlocked = true;
			
			/*
			 * TrackingEvent(action, val, machine, gameRound, secs)
			 * cat:"dialog"
			 * type:"unlock_machine"
			 * Possible action values: unlock (Clicked on Unlock button), close (Clicked on X button or outside the guy), close_button (Clicked on Close button)
			 * The val attribute would have the number of machines that you have unlocked so far
			 * The machine attribute would have the unique ID of the machine. Else blank
			 * The secs attributes would have the number of seconds the guy is open till he closes.
			 * */
			TrackingEvent wiEvent = new TrackingEvent(TrackingEventCategory.dialog, TrackingEventType.unlock_machine) {action = "unlock", val = DataPersister.instance._data.unlockedMachines.Count - Brain.instance._gameConsts.INITIAL_THEMES.Count, secs = Time.time - _showTime};
			wiEvent.machine = themeType;
			TrackingEngine.UploadEvent(wiEvent);
        }
        else {
            FC.Debug.LogError("KeyManagerWindowOnBuy: Failed to unlock theme: " + themeType);
        }
    }

    void OnThemeUnlock(string themeType, bool isDebug) {
    }

    void AnimateKeys(Transform end, int keyCost)
    {
        if(_smallKeyPreafab == null)
        {
            return;
        }

        Vector3 start = _keyLocator.transform.position;
        AnimateKeys(start, end, keyCost);
    }

    /// <summary>
    /// Animates keys from start to end and calls onComplete when completed.
    /// </summary>
    public void AnimateKeys(Vector3 start, Transform end, int keyCount, float startDelay = 0f, Action onComplete = null)
    {
        AnimateKeys(start, end.position, keyCount, startDelay, onComplete);
    }

    public void AnimateKeys(Vector3 start, Vector3 end, int keyCount, float startDelay = 0f, Action onComplete = null)
    {
        if(_smallKeyPreafab == null)
        {
            return;
        }

        // With no keys to fly, the completion callbacks run at once.
        if (keyCount == 0)
        {
            if(_keyManagerWindow != null)
            {
                _keyManagerWindow.AnimationIsCompleted();
            }
            if(onComplete != null)
            {
                onComplete();
            }
            return;
        }

        // Shifting the middle point 50 units sideways bends the path. end is a copied struct, so
        // flattening its z leaves the caller's value as it was.
        Vector3 midPoint = ((start + end) * 0.5f) + new Vector3(50f, 0, 0);

        midPoint.z = start.z;
        end.z = start.z;

        Vector3[] path = new Vector3[3] { start, midPoint, end };

        for(int i = 0; i < keyCount; i++) {
            // A per-iteration copy, so each closure sees its own index.
            int index = i;
            var key = Instantiate(_smallKeyPreafab);
            key.position = start;
            // Hidden until its delayed tween starts.
            key.gameObject.SetActive(false);

            bool lastKey = i == keyCount - 1;

            // Each key flies 0.7 s, started 0.3 s after the one before. Three keys end at
            // startDelay + 1.3 s.
            HOTween.To(key, 0.7f, new TweenParms().Prop("position", new Holoville.HOTween.Plugins.PlugVector3Path(path, PathType.Curved))
                .Delay(startDelay + (0.3f * index))
                .OnStart(() => {
                    key.gameObject.SetActive(true);
                    HelperMethods.ChangeLayer(key.gameObject, "Treasure");
                })
                .OnComplete(() =>{
                    AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._unlockKeyHit);
                    // All keys last equally long, so the last one started is the last to finish.
                    // The completion callbacks fire only for it.
                    if(index == keyCount - 1 && _keyManagerWindow != null)
                    {
                        _keyManagerWindow.AnimationIsCompleted();
                    }
                    if(key != null)
                    {
                        Destroy(key.gameObject);
                    }

                    if(lastKey && onComplete != null)
                    {
                        onComplete();
                    }
                }));
        }
    }
}
