/*
 * Instantiates each configured prefab in Awake and parents it under this object, the reels holder,
 * or one of the slot machine UI roots, placed at that parent's origin. The instances are tracked
 * and destroyed in OnDestroy, so they live only as long as this component.
 */
using UnityEngine;
using System.Collections.Generic;

public class CustomObjects : MonoBehaviour
{
    [System.Serializable]
    public class ObjectEntry
    {
        public Transform prefab;
        public TargetParent parent;
    }

    public enum TargetParent
    {
        Default,
        ReelsHolder,
        UiFront,
        UiBack
    }

    public ObjectEntry[] _objects;

    private SlotMachine _slotMachine;
    private List<Transform> _instances = new List<Transform>();

    private void Awake()
    {
        _slotMachine = SlotMachine.instance;

        foreach (ObjectEntry entry in _objects)
        {
            // Entries without a prefab are skipped.
            if (entry.prefab != null)
            {
                Transform newObj = (Transform)Object.Instantiate(entry.prefab);
                Transform target = null;

                switch (entry.parent)
                {
                    case TargetParent.Default: target = transform; break;
                    case TargetParent.ReelsHolder: target = _slotMachine._reelsHolder; break;
                    // UiFront falls back to the main UI root when no front root is set.
                    case TargetParent.UiFront:
                        target = _slotMachine._uiManagerSlotMachine._uiFrontRoot != null ? _slotMachine._uiManagerSlotMachine._uiFrontRoot.transform : null;

                        if (target == null)
                        {
                            target = _slotMachine._uiManagerSlotMachine._uiRoot.transform;
                        }
                        break;

                    case TargetParent.UiBack: target = _slotMachine._uiManagerSlotMachine._uiBehindRoot.transform; break;
                }

                // Assigning parent keeps the world position, so localPosition is reset afterwards
                // to put the object at the parent's origin.
                newObj.parent = target;
                newObj.localPosition = Vector3.zero;
                _instances.Add(newObj);
            }
        }
    }

    private void OnDestroy()
    {
        foreach (Transform t in _instances)
        {
            // An instance may already be destroyed along with its parent; Unity's null check skips
            // those.
            if (t != null)
            {
                Object.Destroy(t.gameObject);
            }
        }

        _instances.Clear();
    }
}
