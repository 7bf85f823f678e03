/*
 * Forwards 3D and 2D trigger entries from this object to the linked PachinkoBall's OnCollide,
 * passing the other collider's transform.
 */
using UnityEngine;

public class PachinkoBallCollider : MonoBehaviour
{
	public PachinkoBall _ball;

	public void OnTriggerEnter(Collider otherCollider)
	{
		_ball.OnCollide(otherCollider.transform);
	}
	
	public void OnTriggerEnter2D(Collider2D otherCollider)
	{
		_ball.OnCollide(otherCollider.transform);
	}
}
