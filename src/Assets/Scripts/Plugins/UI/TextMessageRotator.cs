/*
 * Alternates two messages on a text box, showing the first for _message1Time seconds and the
 * second for _message2Time, then repeating. Text is written only when the active message changes
 * or right after StartRotation.
 */
using UnityEngine;

public class TextMessageRotator : MonoBehaviour {

    public string _message1;
    public float _message1Time = 3;

    public string _message2;
    public float _message2Time = 3;

    private float _currentTime;

    public TextBoxProxy _letters;
    public TextBoxProxy _digitsOnly;

    private bool _warmStart = false;

    public void StartRotation(string m1, float t1, string m2, float t2) {
        _warmStart = true;
        _currentTime = 0f;
        _message1 = m1;
        _message1Time = t1;
        _message2 = m2;
        _message2Time = t2;
        // Runs an update immediately; _warmStart forces the text write even though the active
        // message did not change.
        Update();
    }

	void Start () {
	
	}

    /// <summary>
    /// Both boxes are cleared on enable and, through OnDisable, on disable too.
    /// </summary>
    void OnEnable() {
        if (_letters != null) {
            _letters.text = string.Empty;
        }
        if (_digitsOnly != null) {
            _digitsOnly.text = string.Empty;
        } 
    }

    void OnDisable() {
        OnEnable();
    }   

	void Update () {

        int oldValue = TimeToMessage(_currentTime);
        _currentTime += Time.deltaTime;
        // Wraps after a full cycle: with 3 and 3, time resets once past 6 seconds and message 1
        // shows again.
        if (_currentTime > _message1Time + _message2Time) {
            _currentTime = 0f;
        } 
        int newValue = TimeToMessage(_currentTime);

        if (oldValue != newValue || _warmStart) {
            _warmStart = false;
            int messageValue = newValue == 0 ? 0 : 1;
		    string message = messageValue == 0 ? _message1 : _message2;
            if (ContainsLetter(message)) {
                if (_letters != null) {
                    _letters.text = message;
                }
                if (_digitsOnly != null) {
                    _digitsOnly.text = string.Empty;
                }
            } else {
                // In this branch too, the message goes to _letters and _digitsOnly is cleared.
                if (_letters != null) {
                    _letters.text = message;
                }
                if (_digitsOnly != null) {
                    _digitsOnly.text = string.Empty;
                }
            }
        }
	}

    // Time, Index in Messages array
    private int TimeToMessage(float t) {
        // A time of exactly 0 falls through to the final return, also message 0; message 1 covers
        // the half-open range from t1 up to t1 plus t2.
        if (t > 0 && t < _message1Time) {
            return 0;
        }
        if (t >= _message1Time && t < _message1Time + _message2Time) {
            return 1;
        }
        return 0;
    }

    /// <summary>
    /// Returns true at the first letter found; an empty string yields false.
    /// </summary>
    private bool ContainsLetter(string msg) {
        for (int i = 0; i<msg.Length; i++) {
            char c = msg[i];
            if (char.IsLetter(c)) {
                return true;
            }
        }
        return false;
    }
}
