/*
 * Runs the open and close cycle of a full-screen UI window and keeps a static registry of open
 * windows that every instance shares. A window is set up in Start and then OnStart, which places
 * it at its final position at a tiny scale. Show then runs ShowCor, which waits a frame, plays a
 * scale, slide or flip tween and enables the window's buttons. Hide and HideImmediately run the
 * reverse. Both paths go through the static WindowIsShowing, WindowIsHiding and WindowIsHidden,
 * which keep two window stacks, the black backdrop, the top bar and the focused window on
 * UiManager in step.
 */
using DG.Tweening;
using Holoville.HOTween;
using KingdomOfHeaven;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Tweener = Holoville.HOTween.Tweener;

public class FullScreenWindow : MonoBehaviour, iWindow {
    // We need to keep track of which window is showing etc.
    public enum TransitionType {
        none,
        scale,
        slide,
        flip,
    }

    public float _showTime = 0.5f;
    public float _hideTime = 0.3f;
    /// <summary>
    /// Alpha the black backdrop fades to in SetBlackStatus, over _showTime when showing and
    /// _hideTime when hiding.
    /// </summary>
    public float _blackAlpha = 0.8f;
    /// <summary>
    /// Start multiplies x and y of _finalSize by this when Brain._widescreen is false, so 0.9 gives
    /// (0.9, 0.9, 1).
    /// </summary>
    public float _tabletSizeAdjustment = 1.0f;
    /// <summary>
    /// Scale used while hidden; OnStart raises each component to at least 0.01, so the default (0,
    /// 0, 1) becomes (0.01, 0.01, 1).
    /// </summary>
    public Vector3 _hideSize = new Vector3(0.0f, 0.0f, 1.0f);
    /// <summary>
    /// When true, the window registers itself in Awake, shows as soon as it has loaded, and
    /// destroys its GameObject after closing. When false, it is deactivated after loading and Show
    /// registers it instead.
    /// </summary>
    public bool _showImmediately = true;
    public TransitionType _transitionIn = TransitionType.scale;
    public TransitionType _transitionOut = TransitionType.scale;

    // Windows can be closed by black layer clicks or not, but by default yes.
    public bool _closeFromBlackClick = true;

    // default so all the old ones still work.
    public bool _runPendingActionsOnClose = true;

    // Let code disable this
    public bool _playOpenCloseSounds = true;

    /// <summary>
    /// Cached transform, set in Awake, that every tween and position change goes through.
    /// </summary>
    public Transform _t;

    // buttons that should disable during transitions
    public tk2dButton[] _buttonsToDisableOnClose;

    // Let people register callback for when they've loaded/when the window has shown
    public Action _onLoaded;
    /// <summary>
    /// Fired once per close, after the window is deactivated and before WindowIsHidden moves focus,
    /// and then cleared; Show(cb) adds to it.
    /// </summary>
    private event Action _onClose;
    /// <summary>
    /// Fired from AfterShow on every completed show and never cleared.
    /// </summary>
    private event Action _onOpen;

    // Let people fit one of the background sprites to the height of the screen
    public bool _fitToHeight = false;
    public tk2dSprite _bgSpriteForHeight;
    public tk2dSlicedSprite _bgSpriteForHeightSliced;
    /// <summary>
    /// Start rebuilds this from (1, 1, 1) each time, so only the tablet adjustment changes it.
    /// </summary>
    public Vector3 _finalSize;
    /// <summary>
    /// Set in the inspector as an offset from (512, 384). Start adds it, so (0, 20, -10) on a
    /// window whose local z is 0 yields (512, 404, -10), and z is then clamped to no lower than
    /// -2000.
    /// </summary>
    public Vector3 _finalPos;

    /// <summary>
    /// Holds every window that has started showing and not yet finished hiding; the top is the
    /// window that gets focus.
    /// </summary>
    private static Stack<iWindow> _windows = new Stack<iWindow>();
    /// <summary>
    /// Same as _windows, except a window leaves it when its close starts (WindowIsHiding), so its
    /// top decides the backdrop while a closing animation still runs.
    /// </summary>
    private static Stack<iWindow> _windowsForHiding = new Stack<iWindow>();
    /// <summary>
    /// Raised by WindowHasShown at the 80% point of a show.
    /// </summary>
    public static event Action<iWindow> _onOtherWindowOpened;
    /// <summary>
    /// Raised only when a window registers while no other window is in _windowsForHiding.
    /// </summary>
    public static event Action<iWindow> _onOtherWindowOpening;
    /// <summary>
    /// Raised when the last registered window finishes hiding.
    /// </summary>
    public static event Action _onOtherWindowClosed;
    /// <summary>
    /// Raised when the last window in _windowsForHiding starts to close.
    /// </summary>
    public static event Action _onOtherWindowClosing;

    /// <summary>
    /// Flips at the start of Show and Hide, before any animation, so it reports the requested state
    /// rather than what is on screen.
    /// </summary>
    public bool _shown = false;
    /// <summary>
    /// True while this window's own show or hide animation runs; Hide refuses to start during it.
    /// </summary>
    public bool _inStateTransition = false;
    /// <summary>
    /// Set when a show or hide coroutine starts its one-frame wait, and cleared by HideImmediately
    /// so that a coroutine resuming after an immediate hide exits.
    /// </summary>
    private bool _waitingOneFrame = false;
    /// <summary>
    /// Set by OnStart; Show does nothing until it is true.
    /// </summary>
    protected bool _ready = false;
    /// <summary>
    /// Guards DoneLoading so OnStart runs at most once.
    /// </summary>
    private bool _loaded = false;
    public bool _autoShow = false;
    protected bool _closing = false;

    public Transform _expandFromPosition;  // which ipad menu does this expand from
    /// <summary>
    /// Shared fallback used when _expandFromPosition is unset. HideCor clears it after reading, so
    /// it serves one close, and GenericDialog clears it in Awake.
    /// </summary>
    public static Transform _sExpandFromPosition;  // make its way quickly
    public bool _stillShowTopBar;  // if true, don't grey out the top bar when this is up.

    public FCSoundClip _openSound;

    /// <summary>
    /// Time.time recorded in AfterShow.
    /// </summary>
    protected float _windowOpenTime;

    // Allow to override ui manager default black layer behavior.
    // most windows just want to pop to front of black layer and leave behind, but some windows do the opposite!
    public bool _showBlackLayer = true;

    // Only valid until the end of the frame.
    public static Action _lastWindowHidingCallback;

    /// <summary>
    /// Chains a callback that WindowIsHidden invokes when the last window finishes hiding; after
    /// that call all chained callbacks are dropped.
    /// </summary>
    public static void AddLastWindowHidingCallback(Action cb) {
        _lastWindowHidingCallback += cb;
    }

    public void RemoveLastWindowHidingCallback(Action cb) {
        _lastWindowHidingCallback -= cb;
    }

    /// <summary>
    /// Hides every window that has not started closing. The stack is copied first because
    /// HideImmediately calls WindowIsHiding, which pops from _windowsForHiding, and changing a
    /// collection while enumerating it throws. The copy's constructor pushes in enumeration order,
    /// so the oldest window is hidden first.
    /// </summary>
    public static void HideAllWindows() {
        Stack<iWindow> listOfWindows = new Stack<iWindow>(_windowsForHiding);
        foreach (iWindow w in listOfWindows) {
            w.HideImmediately();
        }
    }

    //
    // Keep track of black layer before/after windows display
    //
    private static IEnumerator WaitForUiManager(iWindow window, bool setBlack) {
        // Waits one frame, then polls each frame until UiManager exists, and re-enters
        // WindowIsShowing with the same setBlack value.
        yield return 1; // hack so that one frame has passed.
        while (UiManager.instance == null) {
            FC.Debug.Log("window waiting for ui manager: " + window.ToString());
            yield return 1;
        }
        WindowIsShowing(window, setBlack);
    }
    /// <summary>
    /// Relays a finished show to _onOtherWindowOpened subscribers.
    /// </summary>
    public static void WindowHasShown(iWindow window) {
        if (_onOtherWindowOpened != null)
            _onOtherWindowOpened(window);
    }

    // First we'll add this window to a stack, for detecting which window to send focus to after coming back from another window
    public static void WindowIsShowing(iWindow window, bool setBlack = true) {
        // After a scene switch UiManager may not exist yet; registration is deferred to a
        // coroutine on Brain.instance, and nothing is pushed until it runs.
        if (UiManager.instance == null) {
            // Wait until ui manager loads, if we just switched scenes
            Brain.instance.StartCoroutine(WaitForUiManager(window, setBlack));
            return;
        }
        // Second., we'll adjust the black layer if we can
        if (setBlack && !UiManager.instance._blackStatus)
            window.SetBlackStatus(true);
        // Checked before the push, so the opening event fires only for the first window over an
        // empty screen.
        if (_windowsForHiding.Count == 0 && _onOtherWindowOpening != null) {
            _onOtherWindowOpening(window);
        }

        UiManager.instance.UpdateUIButtonStatusToWindow(window);

        // Third, add ourselves to stack.
        _windows.Push(window);
        // WindowIsHiding later removes the window from the second stack and WindowIsHidden from
        // the first.
        _windowsForHiding.Push(window);

        // last thing to do is make sure ui manager knows which windiow is showing.
        if (UiManager.instance != null) {
            // The previous current window gets LostFocus before this one replaces it.
            UiManager.instance.SetTopBarCanGreyOut(!window.StillShowTopBar());
            if (UiManager.instance._currentFullScreenWindow != null)
                UiManager.instance._currentFullScreenWindow.LostFocus();
            UiManager.instance._currentFullScreenWindow = window;
        }
    }


    /// <summary>
    /// Removes one occurrence of window. The stack must not be empty, because Peek throws on an
    /// empty stack. When the window is not on top, the elements above it are moved to a queue, the
    /// window is popped, and the queued elements are pushed back. If the window is absent, every
    /// element is moved out and pushed back, and nothing is removed.
    /// </summary>
    private static void RemoveWindowFromStack(Stack<iWindow> stack, iWindow window) {
        if (stack.Peek() == window) {
            stack.Pop();
            return;
        }
        Queue<iWindow> queue = new Queue<iWindow>();
        while (stack.Count > 0 && stack.Peek() != window) {
            queue.Enqueue(stack.Pop());
        }

        if (stack.Count > 0)
            stack.Pop();

        // Re-stack the queued elements
        while (queue.Count > 0) {
            stack.Push(queue.Dequeue());
        }
    }

    /// <summary>
    /// Called when a close starts. With no window left behind it, this hides the backdrop and
    /// raises _onOtherWindowClosing. Otherwise the closing window's SetBlackStatus receives the
    /// next window's IsBlackEnabled, which FullScreenWindow returns as true.
    /// </summary>
    public static void WindowIsHiding(iWindow window) {
        RemoveWindowFromStack(_windowsForHiding, window);
        // if this is the last window, either set black or set previous window black.
        if (_windowsForHiding.Count == 0) {
            if (UiManager.instance._black.enabled)
                window.SetBlackStatus(false);
            if (_onOtherWindowClosing != null)
                _onOtherWindowClosing();
        } else {
            window.SetBlackStatus(_windowsForHiding.Peek().IsBlackEnabled());
        }
    }

    /// <summary>
    /// Called when a close has finished. The window is removed from _windows even when UiManager is
    /// gone; the focus and top-bar work after that needs UiManager.
    /// </summary>
    public static void WindowIsHidden(iWindow window) {
        RemoveWindowFromStack(_windows, window);

        if (UiManager.instance == null)
            return;

        // When the last window has closed, this clears the current window and lets the top bar
        // grey out again. It then raises _onOtherWindowClosed, runs and drops the one-shot hiding
        // callbacks, and in the lobby asks PromoManager to show pop-ups.
        if (_windows.Count == 0) {
            UiManager.instance._currentFullScreenWindow = null;
            UiManager.instance.SetTopBarCanGreyOut(true);
            if (_onOtherWindowClosed != null)
                _onOtherWindowClosed();
            if (_lastWindowHidingCallback != null) {
                _lastWindowHidingCallback();
                _lastWindowHidingCallback = null;
            }
            // if we aren't using any state transition, we can use this as a callback mechanism for UpdatePromoStack
            if (UiManager.instance._state == UiState.Lobby) {
                if (PromoManager.instance != null) {
                    PromoManager.instance.TryShowingLobbyPopUps();
                }
            }
        } else {
            // Focus moves to the new top window only if no current window is set or the closing
            // window was the current one, so closing a window underneath leaves focus alone.
            if (UiManager.instance._currentFullScreenWindow == null ||
                UiManager.instance._currentFullScreenWindow == window) {
                iWindow nextWindow = _windows.Peek();
                nextWindow.GainedFocus();
                UiManager.instance._currentFullScreenWindow = nextWindow;
                UiManager.instance.UpdateUIButtonStatusToWindow(nextWindow);
            }
        }
    }

    //
    // everything else
    //
    public virtual void Awake() {
        // Windows set to show immediately register in the stacks here, before they load; Show
        // skips registration for them.
        _t = transform;
        _buttonsToDisableOnClose = GetComponentsInChildren<tk2dButton>(true);
        if (_showImmediately) {
            WindowIsShowing(this);
        }
    }

    /// <summary>
    /// Sets up what OnStart relies on: the final position and size, plus an off-screen parking spot
    /// until loading finishes.
    /// </summary>
    public virtual void Start() {
        FC.Debug.Log(name + ": FullScreenWindow.Start, frame=" + Time.frameCount + ", showImmediate=" + _showImmediately);

        // modify if we want the final size to be slightly smaller.
        _finalPos = new Vector3(512.0f, 384.0f, _t.localPosition.z) + _finalPos;
        _finalPos.z = Mathf.Max(_finalPos.z, -2000.0f);
        // Parks the window 5000 units to the left so it stays out of view until OnStart moves it
        // to _finalPos.
        _t.position = new Vector3(-5000.0f, 0.0f, _t.localPosition.z);
        _finalSize = new Vector3(1.0f, 1.0f, 1.0f);

        if (Brain._widescreen == false) {
            _finalSize.x *= _tabletSizeAdjustment;
            _finalSize.y *= _tabletSizeAdjustment;
        }

        // With _autoShow the window loads itself; otherwise something must call DoneLoading, as
        // GenericDialog does in its Start.
        if (_autoShow)
            DoneLoading();
    }

    protected virtual void BeforeShow() {
    }

    protected virtual void BeforeClose() {
    }

    /// <summary>
    /// Safe to call more than once; only the first call starts OnStart.
    /// </summary>
    protected void DoneLoading() {
        if (_loaded)
            return;
        _loaded = true;
        StartCoroutine(OnStart());
    }
    private IEnumerator OnStart() {
        // Defers setup to the end of the current frame.
        yield return new WaitForEndOfFrame();

        // The this == null test uses Unity's overloaded equality, which is true for a destroyed
        // component. A destroyed, disabled or inactive window stops here and never becomes ready.
        if (this == null || gameObject == null || enabled == false || gameObject.activeInHierarchy == false) {
            // this happens when stacked open/close timers get cleared.
            yield break;
        }

        _t.position = _finalPos;
        // Keeps each hidden-scale component at 0.01 or more, so the scale transitions start from
        // and return to a non-zero size.
        _hideSize.x = Mathf.Max(0.01f, _hideSize.x);
        _hideSize.y = Mathf.Max(0.01f, _hideSize.y);
        _hideSize.z = Mathf.Max(0.01f, _hideSize.z);
        _t.localScale = _hideSize;
        _ready = true;

        // A window with _showImmediately shows right away; any other is deactivated until Show,
        // which requires _ready.
        if (_showImmediately) {
            Show(null);
        } else {
            gameObject.SetActive(false);
        }
        if (_onLoaded != null) {
            _onLoaded();
        }
    }

    /// <summary>
    /// Goes through Hide(), so a subclass that overrides Hide() decides what a close button does.
    /// </summary>
    public virtual void CloseButtonOnClick() {
        Hide();
    }

    public bool Shown() {
        return _shown;
    }

    public void OnDestroy() {
        // Asks UiManager to unload assets whenever a window object is destroyed, which for
        // _showImmediately windows happens after each close.
        UiManager.instance.UnloadAssets();
    }

    public virtual void SetBlackStatus(bool status) {
        if (UiManager.instance == null)
            return;
        // Windows that flip out never touch the backdrop, on show or on hide.
        if (_transitionOut == TransitionType.flip)
            return;
        // Only a status of true with _showBlackLayer set fades the backdrop in, over _showTime;
        // every other case fades it out over _hideTime.
        if (status && _showBlackLayer) {
            UiManager.instance.SetBlackStatus(true, true, _showTime, alpha: _blackAlpha);
        } else {
            UiManager.instance.SetBlackStatus(false, true, _hideTime, alpha: _blackAlpha);
        }
    }

    public virtual void PlayShowSound() {
        if (_playOpenCloseSounds) {
            // A custom _openSound with a clip wins; otherwise the shared menu-open sound plays if
            // the global audio exists.
            if (_openSound != null && _openSound._audioClip != null)
                AudioPlayer.instance.PlaySoundEffect(_openSound, soundGroup: AudioPlayer.SoundGroup.Important);
            else if (AudioPlayer.instance != null && AudioPlayer.instance._globalAudio != null)
                AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._menuSlideOpenIn, soundGroup: AudioPlayer.SoundGroup.Important);
        }
    }

    /// <summary>
    /// Callbacks added here fire once on the next close and are then cleared.
    /// </summary>
    public void AddOnCloseCallback(Action cb) {
        _onClose += cb;
    }
    public void RemoveOnCloseCallback(Action cb) {
        _onClose -= cb;
    }
    /// <summary>
    /// Callbacks added here fire after every completed show.
    /// </summary>
    public void AddOnOpenCallback(Action cb) {
        _onOpen += cb;
    }
    public void RemoveOnOpenCallback(Action cb) {
        _onOpen -= cb;
    }

    /// <summary>
    /// Returning true makes Hide refuse unless overrideAdvance is set. The base version blocks only
    /// during a transition, and subclasses can add their own conditions.
    /// </summary>
    protected virtual bool Advance() {
        if (_inStateTransition)
            return true;
        return false;
    }

    public virtual void Hide() {
        Hide(false, true);
    }

    /// <summary>
    /// During a transition Hide would refuse, so the window is cut off at once; otherwise it closes
    /// with animation and skips the Advance check.
    /// </summary>
    public virtual void HideOrHideImmediately(bool runPendingActions = true) {
        if (_inStateTransition)
            HideImmediately();
        else
            Hide(true, runPendingActions);
    }

    public virtual void Hide(bool overrideAdvance) {
        Hide(overrideAdvance, true);
    }

    /// <summary>
    /// Applies the same tests as the guards in Hide(bool, bool), without hiding.
    /// </summary>
    public bool CanHide(bool overrideAdvance) {
        if (!_shown || _inStateTransition)
            return false;
        if (!overrideAdvance && Advance())
            return false;
        return true;
    }

    public virtual void Hide(bool overrideAdvance, bool runPendingActions) {
        if (this == null || gameObject == null) {
            FC.Debug.Log(string.Format("Hide() not hiding because this(null={0}) or gameObject is null", this == null));
            return;
        }
        if (!_shown || _inStateTransition) {
            FC.Debug.Log("Hide(" + gameObject.name + ") not hiding because _shown(" + _shown + ") is false or _inStateTransition(" + _inStateTransition + ") is true.");
            return;
        }
        if (!overrideAdvance && Advance()) {
            FC.Debug.Log("Hide(" + gameObject.name + ") not hiding because overrideAdvance is false and Advance() is true. ");
            return;
        }

        FC.Debug.Log(string.Format("Hide: hiding window @@@@@@@@@@@@@@@@@@@@ window={0}, {1}", gameObject.name, UiManager.instance != null ? (object)UiManager.instance.GetCurrentStateDebugInfo() : "null"));
        // Because _shown is cleared before the coroutine starts, a Show in the next frame is
        // allowed, and HideCor then exits after its one-frame wait.
        _shown = false;
        _closing = true;
        StartCoroutine(HideCor());
    }
    public bool IsShown() {
        return _shown;
    }

    /// <summary>
    /// Closes with no animation and also works during a show transition, unlike Hide. It does
    /// nothing once _shown is false, which includes the time HideCor is running.
    /// </summary>
    public virtual void HideImmediately() {
        if (this == null || gameObject == null) {
            FC.Debug.Log(string.Format("HideImmediately() not hiding because this(null={0}) or gameObject is null", this == null));
            return;
        }
        if (!_shown) {
            FC.Debug.Log("HideImmediately(" + gameObject.name + ") not hiding because _shown(" + _shown + ").");
            return;
        }
        FC.Debug.Log("HideImmediately @@@@@@@@@@@@@@@@@@@@ " + gameObject.name);

        // Clearing these flags makes any pending ShowCor or HideCor exit. The steps below repeat
        // the end of HideCor in the same order: WindowIsHiding, the one-shot close callbacks, then
        // WindowIsHidden.
        _waitingOneFrame = false;
        _shown = false;
        _inStateTransition = false;
        SetButtonStatus(false);
        _t.localScale = _hideSize;
        gameObject.SetActive(false);
        // Also stops a running ShowCor, so its later steps, such as AfterShow, never run.
        StopAllCoroutines();
        if (UiManager.instance != null) {
            UiManager.instance._inStateTransition = false;
        }
        BeforeClose();
        WindowIsHiding(this);
        if (_onClose != null) {
            _onClose();
            _onClose = null;
        }
        WindowIsHidden(this);

        // Windows shown on load are single-use: their GameObject is destroyed after closing.
        if (_showImmediately)
            Destroy(gameObject);
    }

    private IEnumerator HideCor() {
        // Buttons are disabled and UiManager is marked as transitioning at once, before the
        // one-frame wait.
        SetButtonStatus(false);
        if (UiManager.instance != null)
            UiManager.instance._inStateTransition = true;

        BeforeClose();


        // After the wait, the close is dropped if HideImmediately ran (clearing _waitingOneFrame),
        // if Show ran again (setting _shown), or if another transition started.
        _waitingOneFrame = true;
        yield return 1;
        if (this == null || gameObject == null || enabled == false || gameObject.activeInHierarchy == false) {
            yield break;
        }
        if (_waitingOneFrame == false)
            yield break;
        if (_shown || _inStateTransition)
            yield break;

        _inStateTransition = true;
        WindowIsHiding(this);

        if (_playOpenCloseSounds && AudioPlayer.instance != null && AudioPlayer.instance._globalAudio != null)
            AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._menuSlideClosedOut, soundGroup: AudioPlayer.SoundGroup.Important);

        if (_transitionOut == TransitionType.scale) {
            // Scale-out shrinks toward the expand point when there is one, moving and scaling in
            // parallel. The shared point is cleared here, so it applies to this one close.
            Transform expandOutPosition = (_expandFromPosition != null) ? _expandFromPosition : FullScreenWindow._sExpandFromPosition;
            FullScreenWindow._sExpandFromPosition = null;
            if (expandOutPosition != null) {
                Vector3 expandOutPos = expandOutPosition.position;
                expandOutPos.z = _finalPos.z;
                HOTween.To(_t, _hideTime, new TweenParms().Prop("position", expandOutPos));
            }
            Tweener hideCloseWindowTween = HOTween.To(_t, _hideTime, new TweenParms().Prop("localScale", _hideSize));
            // Only the scale tween is awaited; both tweens use _hideTime, so they end together.
            yield return StartCoroutine(hideCloseWindowTween.WaitForCompletion());
        } else if (_transitionOut == TransitionType.slide) {
            // Slides the window 1000 units up with an in-out sine ease and waits the full
            // _hideTime.
            DOTween.To(() => {
                return _t.position;
            }, (pos) => {
                _t.position = pos;
            }, _t.position + Vector3.up * 1000.0f, _hideTime).SetEase(Ease.InOutSine);
            yield return new WaitForSeconds(_hideTime);
        } else if (_transitionOut == TransitionType.flip) {
            DOTween.To(() => {
                return _t.localScale;
            }, (scale) => {
                _t.localScale = scale;
            }, new Vector3(0.0f, _t.localScale.y, _t.localScale.z), _hideTime);
            // Waits only 70% of _hideTime, so the window is deactivated before the flip reaches
            // zero width; with _hideTime 0.3 that is 0.21 s.
            yield return new WaitForSeconds(_hideTime * 0.7f);
        }

        // A transition of none falls straight through to here in the same frame.
        if (this == null || gameObject == null || enabled == false || gameObject.activeInHierarchy == false) {
            yield break;
        }
        gameObject.SetActive(false);
        if (UiManager.instance != null) {
            UiManager.instance._inStateTransition = false;
        }
        _inStateTransition = false;
        // Close callbacks run before WindowIsHidden hands focus to the next window.
        if (_onClose != null) {
            _onClose();
            _onClose = null;
        }
        WindowIsHidden(this);

        if (_showImmediately)
            Destroy(gameObject);
    }

    public void Show(Action cb = null) {
        FC.Debug.Log(string.Format("Show: showing window @@@@@@@@@@@@@@@@@@@@ window={0}, {1}", gameObject.name, UiManager.instance != null ? (object)UiManager.instance.GetCurrentStateDebugInfo() : "null"));
        // cb is added as a one-shot close callback before the guards, so it is kept even when the
        // show is refused because the window is already shown or not loaded.
        if (cb != null)
            AddOnCloseCallback(cb);
        if (_shown || !_ready) {
            FC.Debug.Log(name + ": not ready");
            return;
        }
        _shown = true;
        FC.Debug.Log(name + ": ready! doing show");
        // Windows with _showImmediately were registered in Awake, so only the others register
        // here.
        if (!_showImmediately)
            WindowIsShowing(this);

        gameObject.SetActive(true);
        StartCoroutine(ShowCor());
    }

    /// <summary>
    /// Waits one frame, then animates the window into place and enables its buttons. The checks
    /// after each wait stop it if the window was hidden, destroyed or deactivated in the meantime.
    /// </summary>
    private IEnumerator ShowCor() {
        if (UiManager.instance != null) {
            UiManager.instance._inStateTransition = true;
        }
        // Don't open two windows at the same time
        _waitingOneFrame = true;
        yield return 1;
        if (this == null || gameObject == null || enabled == false || gameObject.activeInHierarchy == false) {
            yield break;
        }
        if (_waitingOneFrame == false)
            yield break;
        // A Hide during the gap clears _shown and ends the show here.
        if (_shown == false || _inStateTransition)
            yield break;
        _inStateTransition = true;

        BeforeShow();
        PlayShowSound();

        if (_transitionIn == TransitionType.scale) {
            // Scale-in starts at the expand point, if any, and tweens the position to _finalPos
            // while the scale grows from its current value, normally _hideSize, to _finalSize. The
            // shared point is left set, and HideCor reads it on the next close.
            Transform expandOutPosition = (_expandFromPosition != null) ? _expandFromPosition : FullScreenWindow._sExpandFromPosition;
            if (expandOutPosition != null) {
                Vector3 expandOutPos = expandOutPosition.position;
                expandOutPos.z = _finalPos.z;
                _t.position = expandOutPos;
                Tweener moveTween = HOTween.To(_t, _showTime, new TweenParms().Prop("position", _finalPos));
            } else {
               _t.position = _finalPos;
            }
            Tweener popIn = HOTween.To(_t, _showTime, new TweenParms().Prop("localScale", _finalSize));
        } else if (_transitionIn == TransitionType.slide) {
            // Slide-in snaps to full size 1000 units above _finalPos and eases down.
            _t.localScale = _finalSize;
            _t.position = _finalPos + Vector3.up * 1000.0f;
            DOTween.To(() => {
                return _t.position;
            }, (pos) => {
                _t.position = pos;
            }, _finalPos, _showTime).SetEase(Ease.InOutSine);
        } else if (_transitionIn == TransitionType.flip) {
            // Flip-in starts at zero width and widens to _finalSize.
            _t.localScale = new Vector3(0.0f, _finalSize.y, _finalSize.z);
            _t.position = _finalPos;
            DOTween.To(() => {
                return _t.localScale;
            }, (scale) => {
                _t.localScale = scale;
            }, _finalSize, _showTime);
        } else {
            _t.localScale = _finalSize;
            _t.position = _finalPos;
        }
        // Buttons are enabled at 80% of _showTime, and AfterShow runs after another 21%, just past
        // the end of the tween; with _showTime 0.5 that is 0.4 s and about 0.505 s.
        yield return new WaitForSeconds(_showTime*0.8f);
        if (this == null || gameObject == null || enabled == false || gameObject.activeInHierarchy == false) {
            yield break;
        }
        SetButtonStatus(true);

        if( UiManager.instance != null ) {
            UiManager.instance._inStateTransition = false;
        }

        // WindowHasShown fires at the 80% mark, before _inStateTransition clears.
        WindowHasShown(this);
        _inStateTransition = false;
        yield return new WaitForSeconds(_showTime*0.21f);
        if (this == null || gameObject == null || enabled == false || gameObject.activeInHierarchy == false) {
            yield break;
        }
        AfterShow();  // make sure he window doesn't get destroyed before we run this.
    }

    private void SetButtonsToCamera(Camera cam) {
        foreach (tk2dButton but in _buttonsToDisableOnClose) {
            but.viewCamera = cam;
        }
    }

    /// <summary>
    /// Called only when the whole show sequence completes.
    /// </summary>
    protected virtual void AfterShow() {
        _windowOpenTime = Time.time;

        if (_onOpen != null)
            _onOpen();
    }

    /// <summary>
    /// Turns every button collected in Awake on or off; they are off from the start of a close
    /// until 80% through a show.
    /// </summary>
    protected virtual void SetButtonStatus(bool status) {
        foreach (tk2dButton but in _buttonsToDisableOnClose) {
            but.enabled = status;
        }
    }
    public bool StillShowTopBar() {
        return _stillShowTopBar;
    }

    public bool CanCloseFromBlackClick() {
        return _closeFromBlackClick;
    }

    /// <summary>
    /// WindowIsHiding passes the next window's value to the closing window's SetBlackStatus.
    /// </summary>
    public bool IsBlackEnabled() {
        return true;
    }


    /// <summary>
    /// Called on the previous current window when another window registers; empty here.
    /// </summary>
    public void LostFocus() {
    }

    /// <summary>
    /// Called in WindowIsHidden on the window that becomes current; empty here.
    /// </summary>
    public void GainedFocus() {
    }
}
