/*
 * Spins the object about its z axis at a steady speed and reverses direction at random intervals.
 * Start can randomize the starting z angle and sets the first reversal for three seconds later.
 * Update counts that timer down, flips the speed's sign, picks the next interval between 0.75 and
 * 5 seconds, and writes the angle in local or world space.
 */
using UnityEngine;

public class AxisRotator : MonoBehaviour {

    public float _rotationTime;
    public Space space = Space.Self;
    public float _rotationSpeed = 360f;
    public bool _startWithRandomAngle = true;
	void Start () 
    {
        if (_startWithRandomAngle)
        {
            // randomize starting position
            Vector3 randangle = transform.localEulerAngles;
            randangle.z = UnityEngine.Random.Range(0f, 360f);
            transform.localEulerAngles = randangle;
        }
        // This overwrites any value set in the inspector, so the first reversal always comes three
        // seconds after Start.
        _rotationTime = 3;
	}

    void Update()
    {
        Vector3 angle = (space == Space.Self) ? transform.localEulerAngles : transform.eulerAngles;

        _rotationTime -= Time.deltaTime;
        if ( _rotationTime <= 0 )
        {
            _rotationSpeed *= -1;
            _rotationTime = UnityEngine.Random.Range(0.75f, 5f);
        }

        angle.z += (_rotationSpeed * Time.deltaTime);
        if (space == Space.Self)
        {
            transform.localEulerAngles = angle;
        }
        else if (space == Space.World)
        {
            transform.eulerAngles = angle;
        }


    }
}
