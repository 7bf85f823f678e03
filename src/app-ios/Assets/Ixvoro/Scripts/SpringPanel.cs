/*
 * Eases a ScrollRect's normalized scroll position toward a target each frame, on the x axis, the y
 * axis or both. Begin adds or reuses the component on a GameObject, sets it up and enables it.
 * When the position gets close enough, it snaps to the target, disables itself and calls
 * onFinished, with current set to this panel during that call.
 */
using UnityEngine;
using UnityEngine.UI;

[AddComponentMenu("UI/Internal/Spring Panel")]
[RequireComponent(typeof(ScrollRect))]
public class SpringPanel : MonoBehaviour
{

  public static SpringPanel current;
  public SpringPanel.MoveType moveType;
  private ScrollRect mScroll;
  public SpringPanel.OnFinished onFinished;
  public float strength = 10f;

  public Vector3 target = Vector3.zero;


  public enum MoveType : int
  {
    XAxis = 0,
    YAxis = 1,
    Both = 2,
  }


  private void Start()
  {
    this.mScroll = GetComponent<ScrollRect>();
  }


  private void Update()
  {
    this.AdvanceTowardsPosition();
  }


  protected virtual void AdvanceTowardsPosition()
  {
    // Unscaled time keeps the motion running while Time.timeScale is zero or slowed.
    float deltaTime = Time.unscaledDeltaTime;
    bool atTarget = false;
    // Starting from target means an axis that is not moved already counts as arrived in the
    // distance check below.
    Vector3 vector = this.target;
    float t = UIMath.SpringLerp(this.strength, deltaTime);
    if (this.moveType == SpringPanel.MoveType.XAxis || this.moveType == SpringPanel.MoveType.Both)
    {
      vector.x = Mathf.Lerp(this.mScroll.normalizedPosition.x, this.target.x, t);
    }
    if (this.moveType == SpringPanel.MoveType.YAxis || this.moveType == SpringPanel.MoveType.Both)
    {
      vector.y = Mathf.Lerp(this.mScroll.normalizedPosition.y, this.target.y, t);
    }
    // A squared distance under 1e-7, a distance of about 0.0003, ends the spring.
    if ((vector - this.target).sqrMagnitude < 1E-07f)
    {
      vector = this.target;
      this.enabled = false;
      atTarget = true;
    }
    if (this.moveType == SpringPanel.MoveType.XAxis || this.moveType == SpringPanel.MoveType.Both)
    {
      this.mScroll.horizontalNormalizedPosition = vector.x;
    }
    if (this.moveType == SpringPanel.MoveType.YAxis || this.moveType == SpringPanel.MoveType.Both)
    {
      this.mScroll.verticalNormalizedPosition = vector.y;
    }
    if (atTarget && this.onFinished != null)
    {
      SpringPanel.current = this;
      this.onFinished();
      SpringPanel.current = null;
    }
  }


  public static SpringPanel Begin(GameObject go, Vector3 pos, float strength, SpringPanel.MoveType moveType)
  {
    SpringPanel springPanel = go.GetComponent<SpringPanel>();
    if (springPanel == null)
    {
      springPanel = go.AddComponent<SpringPanel>();
    }
    springPanel.target = pos;
    springPanel.moveType = moveType;
    springPanel.strength = strength;
    // Clears any callback from an earlier run, so a callback has to be attached to the returned
    // panel after this call.
    springPanel.onFinished = null;
    springPanel.enabled = true;
    return springPanel;
  }


  public delegate void OnFinished();
}
