/*
 * Keeps one live dialog in _instance, which Awake sets. ShowDialog creates the view from Resources
 * when there is none, or when the current one is waiting to hide, then fills it through SetData
 * with a title and body chosen by DialogState and an optional single button. HideImmediately
 * called before the window has shown only sets _hideWhenShown, and Update does the hide once the
 * show has finished. OneButtonPressed hides the window and then runs the stored callback at most
 * once.
 */
using UnityEngine;

// The window the game shows while it waits on the server (tuning data, a downloaded save, the connection) and for errors.
public class DownloadingAndErrorDialog : FullScreenWindow
{
    public const string VIEW_PATH = "views/downloadingAndErrorDialog";

    private static DownloadingAndErrorDialog _instance;

    public enum DialogState
    {
        DownloadingTuningData,
        DownloadedSaveReadyToLoad,
        NoInternet,
        GenericError,
        Info,
    }

    public TextBoxProxy _titleText;
    public TextBoxProxy _bodyText;
    public TextBoxProxy _errorText;
    public TextBoxProxy _buttonText;
    public GameObject _button;

    public DialogState _state;
    private System.Action _onOneButtonCb;
    private bool _hideWhenShown;

    public override void Awake()
    {
        _instance = this;
        base.Awake();
    }

    public override void Start()
    {
        base.Start();
        DoneLoading();
    }

    void Update()
    {
        // Waits for both _shown and the end of the state transition, so a deferred hide does not
        // cut into the show.
        if (_hideWhenShown && _shown && !_inStateTransition)
        {
            _hideWhenShown = false;
            base.HideImmediately();
        }
    }

    public static DownloadingAndErrorDialog GetInstance(DialogState state)
    {
        // A dialog waiting to hide counts as gone. Callers get null for it, as they do for any
        // other state.
        if (_instance != null && _instance._state == state && !_instance._hideWhenShown)
        {
            return _instance;
        }
        return null;
    }

    public static void ShowDialog(DialogState state, string internalError, System.Action onOneButtonCb, string oneButtonText, string genericError, string customTitle, bool stillShowTopBar, bool closeFromBlack)
    {
        FC.Debug.Log(string.Format("DownloadingAndErrorDialog.ShowDialog: {0}, {1}", state, internalError));
        // A copy that is waiting to hide is not reused; a new view is loaded, and the old copy
        // still hides itself in its Update.
        if (_instance == null || _instance._hideWhenShown)
        {
            GameObject prefab = Resources.Load(VIEW_PATH) as GameObject;
            if (prefab == null)
            {
                FC.Debug.LogError("DownloadingAndErrorDialog: no view at " + VIEW_PATH);
                return;
            }
            // Relies on Awake of the new copy, which Instantiate runs for an active prefab, to
            // point _instance at it before the lines below use it.
            Instantiate(prefab).name = prefab.name;
        }
        _instance._stillShowTopBar = stillShowTopBar;
        _instance._closeFromBlackClick = closeFromBlack;
        _instance.SetData(state, internalError, onOneButtonCb, oneButtonText, genericError, customTitle);
    }

    private void SetData(DialogState state, string internalError, System.Action onOneButtonCb, string oneButtonText, string genericError, string customTitle)
    {
        _state = state;
        _onOneButtonCb = onOneButtonCb;
        string title;
        string body;
        string buttonText = oneButtonText;
        switch (state)
        {
            case DialogState.DownloadingTuningData:
                title = "Loading";
                body = "Getting the latest game data from the server...";
                break;
            case DialogState.DownloadedSaveReadyToLoad:
                title = "Cloud Sync";
                body = "We found your saved game on our servers. Press OK to load it.";
                break;
            case DialogState.NoInternet:
                title = "No Connection";
                body = "An internet connection is required to play. Reconnecting...";
                break;
            case DialogState.Info:
                title = "Info";
                body = genericError;
                // Info uses genericError as its body even when it is null, and its button defaults
                // to OK. GenericError, the default case, also falls back to a stock body.
                buttonText = buttonText ?? "OK";
                break;
            default:
                title = "Error";
                body = genericError ?? "Something went wrong.";
                buttonText = buttonText ?? "OK";
                break;
        }
        // For the other states a button appears only if text or a callback is given. For example,
        // NoInternet with neither shows no button, which leaves the dialog open until code hides
        // it.
        if (buttonText == null && onOneButtonCb != null)
        {
            buttonText = "OK";
        }
        // An empty custom title keeps the state's own title.
        _titleText.text = string.IsNullOrEmpty(customTitle) ? title : customTitle;
        _bodyText.text = body;
        _errorText.text = internalError ?? string.Empty;
        _button.SetActive(buttonText != null);
        _buttonText.text = buttonText ?? string.Empty;
    }

    public override void HideImmediately()
    {
        if (!_shown)
        {
            // A hide that comes before the show has finished is deferred. From this point
            // GetInstance and ShowDialog treat this copy as gone.
            _hideWhenShown = true;
            return;
        }
        base.HideImmediately();
    }

    public void OneButtonPressed()
    {
        // The callback is taken and cleared before hiding and calling. A second press then does
        // nothing, and a callback that shows this dialog again keeps the new callback it sets.
        System.Action cb = _onOneButtonCb;
        _onOneButtonCb = null;
        Hide(true);
        if (cb != null)
        {
            cb();
        }
    }
}
