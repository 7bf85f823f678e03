/*
 * Plays a list of scripted moves on transforms, one entry after another, from a coroutine started
 * when the behaviour starts. Each FCScriptedAnim holds a target, a start delay, a duration, a loop
 * mode, a coordinate space, a position offset and an easing curve. Animate walks the array in
 * order and waits on RunAnim for each move. RunAnim eases the transform from where it stands to
 * that spot plus the offset.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class FCScriptedAnim
{
    public Transform _t;
    public float _delay;         //How long should we delay before starting anything
    public float  _time;          //How long to animate the object
    public FCScriptAnimLoopType _loopType;  // The animation type (one time, loop, etc.)
    public FCScriptAnimCoordinatesType _coordinatesType;
    public Vector3  _position;    // Amount to move by, set to 0 to not move object
    public Quaternion _rotation;
    public Vector3  _scale;
    public AnimationCurve _curve; // Animation curve to use
}

public class FCScriptedAnimBehavior : MonoBehaviour
{
    public FCScriptedAnim[] _anims;

    private void Start()
    {
        if (_anims.Length > 0)
        {
            StartCoroutine(Animate());
        }
    }

    private IEnumerator Animate()
    {
        int i = 0;
        while (i < _anims.Length)
        {
            var anim = _anims[i];

            if (anim._delay > 0)
            {
                // use anim._delay to start the animation later.
                yield return new WaitForSeconds(anim._delay);
            }

            if (anim._loopType == FCScriptAnimLoopType.OneTime)
            {
                yield return StartCoroutine(RunAnim(anim));
            }
            else if (anim._loopType == FCScriptAnimLoopType.Loop)
            {
                // Loop and BackAndForth entries repeat forever, so Animate never reaches i++ for
                // them and later entries in the array do not run.
                while (true)
                {
                    yield return StartCoroutine(RunAnim(anim));
                }
            }
            else if (anim._loopType == FCScriptAnimLoopType.BackAndForth)
            {
                while (true)
                {
                    yield return StartCoroutine(RunAnim(anim));

                    //Move back the way you came
                    anim._position *= -1;
                    yield return StartCoroutine(RunAnim(anim));
                    // Restoring the sign leaves the offset as authored, so each pass of the loop
                    // starts with the forward move.
                    anim._position *= -1;
                }
            }
            i++;
        }
    }

    private IEnumerator RunAnim(FCScriptedAnim anim)
    {
        if (anim._position != Vector3.zero)
        {
            Vector3 startPos;
            Vector3 endPos;
            if (anim._coordinatesType == FCScriptAnimCoordinatesType.Global)
            {
                startPos = anim._t.position;
                endPos = startPos + anim._position;
            }
            else
            {
                startPos = anim._t.localPosition;
                endPos = startPos + anim._position;
            }

            float t = 0;
            float time = 0;
            while (t < 1)
            {
                // t is computed before time grows, so the first frame uses 0 and the loop ends
                // after the frame where t reaches at least 1; with _time 1 and frames of 0.5 s, t
                // runs 0, 0.5, 1.
                t = time / anim._time;
                time += Time.deltaTime;

                if (anim._coordinatesType == FCScriptAnimCoordinatesType.Global)
                {
                    anim._t.position = Vector3.Lerp(startPos, endPos, anim._curve.Evaluate(t));
                }
                else
                {
                    anim._t.localPosition = Vector3.Lerp(startPos, endPos, anim._curve.Evaluate(t));
                }

                yield return 1;
            }
        }
    }
}
