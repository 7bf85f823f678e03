/*
 * Once in Awake, hides each listed object whose target aspect does not match Brain._widescreen;
 * matching objects keep whatever active state they already had.
 */
using UnityEngine;

public class CustomAspectRatioObjects : MonoBehaviour {
    public enum TargetAspect {
        WidescreenOnly,
        NormalOnly,
    }

    [System.Serializable]
    public class ObjectEntry {
        public TargetAspect _aspect;
        public GameObject _gameObject;
    }

    public ObjectEntry[] _objects;

    private void Awake() {
        foreach (var obj in _objects) {
            if (Brain._widescreen && obj._aspect == TargetAspect.NormalOnly) {
                obj._gameObject.SetActive(false);
            }
            if (!Brain._widescreen && obj._aspect == TargetAspect.WidescreenOnly) {
                obj._gameObject.SetActive(false);
            }
        }
    }
}
