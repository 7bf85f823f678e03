/*
 * Holds the rank, coin and XP text meshes that TournamentPayoutSlider fills for one payout row.
 */
using ZENLANIX;
using UnityEngine;

public class TournamentPayoutSlot : MonoBehaviour 
{
	// Paytable slot data
	public tk2dTextMesh _rank;
	public tk2dTextMesh _coins;
	public tk2dTextMesh _xp;
}
