/*
 * Holds one public flag that marks whether a fade is in progress.
 */
using UnityEngine;
using TinyFSM;

public class AudioFadeController
{
    public bool fading = false;
}
