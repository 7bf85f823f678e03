/*
 * Holds an Inspector-assigned array of slot lobby theme configs, nothing more.
 */
using UnityEngine;
public class UnusedThemes : MonoBehaviour
{
    public SlotMachineLobbyConfig[] _themes;
}
