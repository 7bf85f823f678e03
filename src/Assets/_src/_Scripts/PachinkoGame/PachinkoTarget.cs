/*
 * Marks a ball trigger target; PachinkoBall.OnCollide pays coins only when _giveCoins is set and a
 * bucket is linked.
 */
using UnityEngine;

public class PachinkoTarget : MonoBehaviour 
{
	public bool _giveCoins;
	public PachinkoBucket _bucket;
}
