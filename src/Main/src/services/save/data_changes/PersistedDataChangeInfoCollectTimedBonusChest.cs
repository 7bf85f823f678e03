/*
 * Carries the friend count, login state, time, item count and amount recorded when a timed bonus
 * chest is collected.
 */
using UnityEngine;
using System;

public class PersistedDataChangeInfoCollectTimedBonusChest : PersistedDataChangeInfoBase
{
	public PersistedDataChangeInfoCollectTimedBonusChest()
	{
		_isAsync = false;
	}
	public int numFriends;
	public bool fbLoggedIn;
	public DateTime collectionTime;
	public int collectionItems;
	public float bonusAmount;
}
