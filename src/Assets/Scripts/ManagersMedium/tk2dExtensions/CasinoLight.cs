/*
 * Shows or hides the _on sprite and sets its alpha, leaving the _off sprite untouched.
 */
using UnityEngine;

public class CasinoLight : MonoBehaviour
{
	public tk2dSprite _on;
	public tk2dSprite _off;
	
	public void Set(bool status, float alpha = 1)
	{
		_on.gameObject.SetActive(status);
		Color c = _on.color;
		c.a = alpha;
		_on.color = c;
	}
}
