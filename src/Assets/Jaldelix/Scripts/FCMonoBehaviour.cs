/*
 * Empty MonoBehaviour subclass that adds no fields or methods.
 */
using UnityEngine;

public class FCMonoBehaviour : MonoBehaviour
{
}
