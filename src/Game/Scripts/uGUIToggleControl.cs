/*
 * Checkbox-style uGUI control: each Button click flips _Enabled, which shows or hides _mark and
 * raises OnStateChanged only when the value actually changes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class uGUIToggleControl : MonoBehaviour
{
    public event Action<bool> OnStateChanged;

    public GameObject _mark;
    public bool _on = true;

    public bool _Enabled
    {
        get
        {
            return _on;
        }
        set
        {
            if (_on == value)
                return;

            _on = value;
            _mark.SetActive(value);
            if (OnStateChanged != null)
                OnStateChanged(value);
        }
    }

    void Start()
    {
        GetComponent<Button>().onClick.AddListener(() => OnClick());
        // Syncs the mark with the inspector value of _on without raising the event.
        _mark.SetActive(_on);
    }

    void OnClick()
    {
        _Enabled = !_Enabled;
    }
}
