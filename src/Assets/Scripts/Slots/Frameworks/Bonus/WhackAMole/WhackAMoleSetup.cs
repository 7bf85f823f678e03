/*
 * Holds the ball and target prefabs that WhackAMoleGame reads after instantiating this object.
 */
using UnityEngine;

public class WhackAMoleSetup : MonoBehaviour
{
    public GameObject _ballPrefab;
    public GameObject _targetPrefab;
}
