/*
 * Yes/no dialog built on FullScreenWindow that keeps the instance that last ran Awake in a static
 * field. SetData fills in the texts and stores a callback. However the dialog closes, the callback
 * gets true for yes and false for anything else, at most once, and the window then hides without
 * the Advance check.
 */
using System;
using UnityEngine;
using KingdomOfHeaven;

public class GenericDialog : FullScreenWindow {
    public TextBoxProxy _title1, _bodyText, _yesButtonText, _noButtonText;
    public GameObject _yesButton, _noButton, _closeButton;
    public Action<bool> _dialogClosedCb = null;
    public static GenericDialog instance;

    public override void Awake() {
        // Clearing the shared expand point makes the dialog use only its own _expandFromPosition,
        // or none.
        instance = this;
        FullScreenWindow._sExpandFromPosition = null;
        base.Awake();
    }

    public override void Start() {
        base.Start();
        // Loads without waiting for _autoShow; the _loaded guard makes a second call from
        // base.Start harmless.
        DoneLoading();
    }

    public void SetData(string title, string bodyText, Action<bool> callback = null, string yesButtonText = "Yes", string noButtonText = "No") {
        FC.Debug.Log(string.Format("GenericDialog.SetData: title='{0}', body='{1}'", title, bodyText));
        _dialogClosedCb = callback;
        _title1.text = title;
        _bodyText.text = bodyText;
        _yesButtonText.text = yesButtonText;
        // A null or empty no text hides the no button and centers the yes button at x = 0.
        if (string.IsNullOrEmpty(noButtonText)) {
            _noButton.gameObject.SetActive(false);
            Vector3 yesButtonPos = _yesButton.transform.localPosition;
            yesButtonPos.x = 0.0f;
            _yesButton.transform.localPosition = yesButtonPos;
        } else {
            _noButtonText.text = noButtonText;
        }
    }

    public override void Hide() {
        // With a pending callback, a plain close counts as a no answer.
        if (_dialogClosedCb != null) {
            NoButtonClicked();
        } else {
            base.Hide();
        }
    }
    
    public void YesButtonClicked() {
        if (_dialogClosedCb != null) {
            // Cleared after the call so the answer is delivered once; Hide(true) does not go
            // through the overridden Hide().
            _dialogClosedCb(true);
            _dialogClosedCb = null;
        }
        Hide(true);
    }


    public void NoButtonClicked() {
        if (_dialogClosedCb != null) {
            _dialogClosedCb(false);
            _dialogClosedCb = null;
        }
        Hide(true);
    }

}
