/*
 * Shows this object's children one at a time in order, each for _waitTime seconds, and wraps back
 * to the first. Every enable hides all children first and restarts from child 0.
 */
using UnityEngine;
using System.Collections;

public class ActivateChildren : MonoBehaviour
{
    [SerializeField]
    private float _waitTime = 5.0f;
    private int _currentChildIndex = 0;

    void OnEnable()
    {
        _currentChildIndex = 0;
        StartCoroutine(ActivateLoop());
    }

    private IEnumerator ActivateLoop()
    {
        for (int i = 0; i < transform.childCount; ++i)
        {
            transform.GetChild(i).gameObject.SetActive(false);
        }
        while (true)
        {
            transform.GetChild(_currentChildIndex).gameObject.SetActive(true);

            yield return new WaitForSeconds(_waitTime);

            transform.GetChild(_currentChildIndex).gameObject.SetActive(false);
            _currentChildIndex++;
            // Wraps the index back to the first child; for example, with 3 children, 2 + 1 = 3
            // becomes 0.
            _currentChildIndex %= transform.childCount;
        }
    }
}
