/*
 * Attaches a single Inspector-editable string, _tag, to a GameObject, with no behaviour of its
 * own.
 */
using UnityEngine;

public class CustomTag : MonoBehaviour
{
    public string _tag;
}
