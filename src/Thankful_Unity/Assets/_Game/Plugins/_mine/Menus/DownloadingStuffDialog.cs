/*
 * Full-screen wait dialog shown while a cloud save is fetched: it spins three coins, shows a
 * download percentage and sets its title and body text according to the state given to
 * SetDialogState. Callers set the state first and then call the text setters, which change the
 * text only when the current state matches. Pressing OK marks the dialog ready to close and runs
 * the one-shot _onOkButtonPressed callback. On destruction it uploads a debug tracking event with
 * how long the dialog existed, its state and its texts.
 */
using UnityEngine;

public class DownloadingStuffDialog : FullScreenWindow
{
    public static DownloadingStuffDialog instance;

    public TripleTextBox _text;
    public TripleTextBox _statusText;
    public TripleTextBox _titleText;
    public TripleTextBox _errorText;

    /// <summary>
    /// _coins and _coinRotations are read in parallel by index, and Update uses entries 0 to 2 of
    /// both, so each array needs at least three elements.
    /// </summary>
    public Transform[] _coins;
    public Vector3[] _coinRotations;

    public GameObject _okButton;

    public enum DownloadingStuffDialogState
    {
        /// <summary>
        /// Values start at 1, so an unset _state is 0, which matches no member; SetWaitingForGuid
        /// and the other text setters then change nothing, and the tracking event in OnDestroy
        /// records "0" as the state.
        /// </summary>
        DownloadingSave = 1,
        DownloadedSaveReadyToLoad = 2,
        DownloadingSaveReloadAutomatically = 3,
    }

    public DownloadingStuffDialogState _state;

    private bool _readyToClose;
    /// <summary>
    /// Time.time at Awake; OnDestroy subtracts it to get the number of seconds the dialog existed.
    /// </summary>
    private float _dialogStartedTime;

    /// <summary>
    /// One-shot callback: OkButtonPressed clears it right after calling it.
    /// </summary>
    public System.Action _onOkButtonPressed;

    public override void Awake()
    {
        instance = this;
        base.Awake();
        _dialogStartedTime = Time.time;
    }

    private void OnDestroy()
    {
        instance = null;

        // track whether they're waiting on a waiting screen forever
        float delta = Time.time - _dialogStartedTime;
        // Event value is the time on screen (Awake at 10.0 and destroyed at 42.5 gives 32.5), with
        // the state name and the main and error texts in brackets, sent as one count.
        TrackingEvent te = new TrackingEvent(TrackingEventCategory.debug);
        te.sub1 = TrackingEventSub1.loading_message;
        te.sub6 = _state.ToString();
        te.val = delta;
        te.txt_val = "[" + _text.Text + "] [" + _errorText.Text + "]";
        te.cnt = 1;
        TrackingEngine.UploadEvent(te, true);
    }

    public override void Start()
    {
        base.Start();
        DoneLoading();
    }

    void Update()
    {
        // With a multiplier of 1, each coin turns by its _coinRotations vector in degrees per
        // second around world axes.
        float coinRotationSpeed = 1.0f;
        _coins[0].Rotate(_coinRotations[0] * Time.deltaTime * coinRotationSpeed, Space.World);
        _coins[1].Rotate(_coinRotations[1] * Time.deltaTime * coinRotationSpeed, Space.World);
        _coins[2].Rotate(_coinRotations[2] * Time.deltaTime * coinRotationSpeed, Space.World);
    }

    public override void Hide()
    {
        base.Hide();
    }

    public override void Hide(bool overrideAdvance)
    {
        base.Hide(overrideAdvance);
    }

    public override void HideOrHideImmediately(bool runPendingActions = true)
    {
        base.HideOrHideImmediately(runPendingActions);
    }

    public override void HideImmediately()
    {
        base.HideImmediately();
    }

    private void BlackClicked()
    {
    }

    public void DownloadStatus(int status)
    {
        // The number is shown as given, with no clamping: 37 shows "37%". Any error text is
        // cleared at the same time.
        _statusText.Text = string.Format("{0}%", status);
        _errorText.Text = string.Empty;
    }

    public void SetDialogState(DownloadingStuffDialogState state)
    {
        _state = state;
        _errorText.Text = string.Empty;
        // Only the first two states change widgets; DownloadingSaveReloadAutomatically just
        // records the state and clears the error text, leaving the button, status text and coins
        // as they were.
        if (state == DownloadingStuffDialogState.DownloadingSave)
        {
            _okButton.SetActive(false);
            _statusText.gameObject.SetActive(true);
            _statusText.Text = "0%";
            SetCoinStatus(true);
        }
        else if (state == DownloadingStuffDialogState.DownloadedSaveReadyToLoad)
        {
            _okButton.SetActive(true);
            _statusText.gameObject.SetActive(false);
            SetCoinStatus(false);
        }
    }

    private void SetCoinStatus(bool status)
    {
        // Unity's overloaded == makes this check true once the component or its object has been
        // destroyed, so late calls return without touching the coins.
        if (this == null || gameObject == null)
        {
            return;
        }

        foreach (Transform go in _coins)
        {
            if (go != null && go.gameObject != null)
            {
                go.gameObject.SetActive(status);
            }
        }
    }

    public void SetWaitingForGuid()
    {
        // Text is gated by state: in DownloadedSaveReadyToLoad this call leaves the text
        // unchanged, so SetDialogState must come first.
        if (_state == DownloadingStuffDialogState.DownloadingSave ||
            _state == DownloadingStuffDialogState.DownloadingSaveReloadAutomatically)
        {
            _text.Text = "Waiting for Cloud sync to finish.";
            _titleText.Text = "Cloud Sync";
        }
    }

    public void SetSaveDownloading()
    {
        if (_state == DownloadingStuffDialogState.DownloadingSave ||
            _state == DownloadingStuffDialogState.DownloadingSaveReloadAutomatically)
        {
            _text.Text = "Now syncing your game with the Cloud.";
            _titleText.Text = "Cloud Sync";
        }
    }

    public void SetSaveDownloadedReadyToReload()
    {
        if (_state == DownloadingStuffDialogState.DownloadedSaveReadyToLoad)
        {
            _text.Text = "We found your existing game on our servers. Press \"OK\" to load your saved game.";
            _titleText.Text = "Cloud Sync";
        }
    }

    private void OkButtonPressed()
    {
        _readyToClose = true;

        // The callback runs before it is cleared, so each assignment fires at most once even if OK
        // is pressed again.
        if (_onOkButtonPressed != null)
        {
            _onOkButtonPressed();
            _onOkButtonPressed = null;
        }
    }

    private void FeedbackButtonPressed()
    {
        // The state name is sent with the current error text as extra context for the FAQ screen.
        string extraMessage = _state.ToString();
        OptionsScreen.ShowFaq(_errorText.Text, extraMessage);
    }

    protected override bool Advance()
    {
        // overriding this because this dialog doesn't need to advance for interactivity to be enabled
        if (_inStateTransition) { return true; }
        // Returns true until OK is pressed and false afterwards; during a state transition it
        // always returns true.
        return !_readyToClose;
    }
}
