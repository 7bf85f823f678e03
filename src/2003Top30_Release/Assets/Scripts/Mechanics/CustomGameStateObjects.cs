using System;
using UnityEngine;

//PURPOSE: Make it easier to designate certain objects to be displayed during either lobby/slotmachine
//USAGE:
//Specify the state.
//Add object into array.
public class CustomGameStateObjects : MonoBehaviour
{
    public enum TargetState
    {
        Lobby,
        SlotMachine
    }

    [Serializable]
    public class ObjectEntry
    {
        public TargetState _state;
        public GameObject _gameObject;
    }

    public ObjectEntry[] _objects;

    void Awake()
    {
        // Starts in the lobby state, so every SlotMachine entry is inactive at load.
        SetState(TargetState.Lobby);
    }

    public void SetState(TargetState state)
    {
        foreach (var objRef in _objects)
        {
            // Each object is set on or off explicitly, so an object listed twice ends in the state
            // of its last entry.
            if (objRef._state == state)
                objRef._gameObject.SetActive(true);
            else
                objRef._gameObject.SetActive(false);
        }
    }
}
