/*
 * Writes _progress into the DownloadAnimationControllerBase on the same object every frame. When
 * _debugAnimation is on, it sweeps _progress between 0 and 100 at 25 units per second, which takes
 * four seconds in each direction.
 */
using UnityEngine;

public class KeyholeAnimator : MonoBehaviour 
{
  [Range(0, 100)]
  public float _progress;
  public bool _debugAnimation = true;

  private DownloadAnimationControllerBase keyhole;
  private bool forward = true;

	void Start () 
  {
    keyhole = GetComponent<DownloadAnimationControllerBase>();
	}
	
	void Update () 
  {
    if (_debugAnimation)
    {
      float speed = 25f;
      if (forward)
      {
        _progress += speed * Time.deltaTime;
        if (_progress >= 100)
        {
          forward = false;
          _progress = 100f;
        }
      }

      if (!forward)
      {
        _progress -= speed * Time.deltaTime;
        if (_progress <= 0)
        {
          forward = true;
          _progress = 0;
        }
      }
    }

    keyhole.progress = _progress;
	}
}
