/*
 * Aims, sizes, positions and colours a ray at a selected prize. The distance from the origin to
 * the prize's parent local position sets the sprite's scale. The angle from the arcsine of y over
 * that distance sets the z rotation. The object then moves to the prize's world position and
 * optionally takes its ray colour.
 */
using UnityEngine;
public class SelectionRayParticles : MonoBehaviour
{
    public ParticleSystem _baseRay;
    public ParticleSystem _secondaryRay;

    public SpriteRenderer _baseRaySpite;

    //don't frack with these unless you know what you're doing! They're complicated
    private const float ANGLE_ADJUSTMENT_FOR_RAY_WIDTH = 6f;
    private const float ANGLE_ADJUSTMENT_FOR_PARTICLE_START_ROTATION = -90f;

    private const float LENGTH_SCALE_MIN = 2f;
    private const float LENGTH_SCALE_MAX = 3f;

    public void SetUpSelectionRay(LightsSelectionPrize selectedPrize, float currentSpinSpeed, bool staticColors, bool leadingRay = false)
    {
        Vector3 localPosition = selectedPrize.transform.parent.localPosition;
        float distance = (float)System.Math.Sqrt(System.Math.Pow(localPosition.x, 2) + System.Math.Pow(localPosition.y, 2));
        _baseRaySpite.transform.localScale = new Vector3(distance * 0.75f, distance * 0.5f, 1);
        // Asin only covers -90 to 90 degrees, so left-side targets are mirrored. For (-1, 1) it
        // gives 45, which becomes -45 - 180 = -225, the same direction as 135 degrees.
        float angle = (float)System.Math.Asin(localPosition.y / distance);
        angle *= Mathf.Rad2Deg;
        if (localPosition.x < 0)
        {
            angle *= -1;
            angle -= 180;
        }
        transform.localRotation = Quaternion.Euler(transform.localRotation.x, transform.localRotation.y, angle);

        transform.position = selectedPrize.transform.position;

        //update beam colors to match prize type
        if (!staticColors)
        {
            _baseRaySpite.color = selectedPrize._primaryRayColor;
        }

        // A leading ray always takes the prize's colour at 25% alpha, even when staticColors kept
        // the colour unchanged above.
        if (leadingRay)
        {
            _baseRaySpite.color = new Color(selectedPrize._primaryRayColor.r, selectedPrize._primaryRayColor.g, selectedPrize._primaryRayColor.b, 0.25f);
        }
    }
}
