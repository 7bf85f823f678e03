/*
 * An empty component with no fields or methods, listed in the add-component menu under
 * tgLib/Utils.
 */
using UnityEngine;

[AddComponentMenu("tgLib/Utils/Sorting Layer Exposed")]
public class SortingLayerExposed : MonoBehaviour
{

}
