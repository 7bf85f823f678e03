/*
 * Holds a target's start pose, with its raised pose in _endTransform. Editor gizmos draw a yellow
 * start sphere, a red end sphere and a line joining them.
 */
using UnityEngine;

public class WhackAMoleTargetConfig : MonoBehaviour 
{
	const float gizmoSize = 100f;
	public Transform _endTransform = null;

	void OnDrawGizmos()
	{
		Gizmos.color = Color.yellow;
		Gizmos.DrawWireSphere(transform.position, transform.localScale.x * gizmoSize);
		Gizmos.color = Color.red;

		if (_endTransform != null)
		{
			Gizmos.DrawWireSphere(_endTransform.position, transform.localScale.x * gizmoSize);
			Gizmos.DrawLine(_endTransform.position, transform.position);
		}
	}
}
