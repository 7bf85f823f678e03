#if UNITY_EDITOR
using Holoville.HOTween;
#else
using DG.Tweening;
#endif
using UnityEngine.SceneManagement;
using UnityEngine;

public class SineTransformScale : MonoBehaviour {

    public Transform _transform;
    public float _minValue;
    public float _maxValue;
    public float _timeScale = 1;

    void Update() {
        if(_transform == null) {
            return;
        }
        float t = Mathf.Sin(Time.time * _timeScale);
        t = (t + 1) * 0.5f;
        float value = Mathf.Lerp(_minValue, _maxValue, t);
        Vector3 scale = new Vector3(value, value, 1);
        _transform.localScale = scale;
    }
}
