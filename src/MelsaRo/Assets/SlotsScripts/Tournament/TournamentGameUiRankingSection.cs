/*
 * Keeps a fixed row of five leaderboard slots laid out from _topSlotPosition, going downward, or
 * leftward when _horizontal is set. Each step is the gap plus one prefab height or width. UpdateUi
 * pads or trims incoming ranks to five and builds the slots on first use. Later updates match
 * slots by their g field, tween rows to their new positions and slide departing rows off one edge.
 * A loading slot stands in for the player until slots exist, and _currentPlayerSlot is found again
 * after every update so score changes land on the player's row.
 */
using UnityEngine;
using Holoville.HOTween;
using System.Collections.Generic;

public class TournamentGameUiRankingSection : MonoBehaviour 
{
	public TournamentSlotUi _slotPrefab;
	public Transform _pointsHitTransform;
	public float _distanceBetweenSlots = 0f;
	public Transform _topSlotPosition;
	public TournamentSlotUi _loadingSlot;
	public bool _horizontal = false;

	/// <summary>
	/// Every array and loop here assumes exactly this many slots; the padding and trimming in
	/// UpdateUi keeps ranks the same length.
	/// </summary>
	readonly int NUM_SLOTS = 5;
	float SLOT_MOVEMENT = 250f;

	TournamentSlotUi _currentPlayerSlot;

	/// <summary>
	/// Null until the first non-empty UpdateUi and again after ResetUi; whenever it is set it has
	/// NUM_SLOTS entries.
	/// </summary>
	TournamentSlotUi[] _slots;

	/// <summary>
	/// Resets the ui.
	/// </summary>
	public void ResetUi()
	{
		// Destroys every created slot and nulls the array so the next UpdateUi rebuilds through
		// CreateSlots; the loading slot is reset to rank 0 and hidden.
		if (_slots != null && _slots.Length > 0)
		{
			for (int i = 0; i < _slots.Length; i++)
			{
				Destroy(_slots[i].gameObject);
				_slots[i] = null;
			}

			_slots = null;
		}

		_loadingSlot.SetRank(0);
		_loadingSlot.SetScore(0, false);
		_loadingSlot.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Gets the points hit transform.
	/// </summary>
	/// <returns>The points hit transform.</returns>
	public Transform GetPointsHitTransform()
	{
		// Looks for the player's row first, and uses an active loading slot only when no slots
		// exist. If slots exist but none belongs to the player, or the loading slot is inactive,
		// it logs and falls back to _pointsHitTransform.
		if (_slots != null && _slots.Length > 0)
		{
			for (int i = 0; i < _slots.Length; i++)
			{
				if (_slots[i].IsCurrentPlayer())
				{
					return _slots[i].GetPointsHitTransform();
				}
			}
		}
		else if (_loadingSlot.gameObject.activeInHierarchy)
		{
			return _loadingSlot.GetPointsHitTransform();
		}

		FC.Debug.LogError("COULD NOT FIND PLAYER HIT TRANSFORM!");
		return _pointsHitTransform;
	}

	/// <summary>
	/// Creates the slots.
	/// </summary>
	void CreateSlots(List<LeaderboardRank> ranks)
	{
		// Expects ranks already padded to NUM_SLOTS by UpdateUi; padding entries get slots that
		// are created but hidden.
		_slots = new TournamentSlotUi[NUM_SLOTS];

		for (int i = 0; i < NUM_SLOTS; i++)
		{
			_slots[i] = CreateSlot(ranks[i], _slotPrefab, _distanceBetweenSlots, i);
			if (ranks[i].fakeRank)
			{
				_slots[i].gameObject.SetActive(false);
			}
		}
	}

	public void UpdatePlayerScore(double score)
	{
		// Before any slots exist, the loading slot shows the score. After that, only the player's
		// row is updated, and nothing happens when the player is not among the five.
		if (_loadingSlot.gameObject.activeInHierarchy)
		{
			_loadingSlot.SetScore(score, true);
		}
		else
		{
			if (_currentPlayerSlot == null)
				return;

			if (_currentPlayerSlot != null)
			{
				_currentPlayerSlot.SetScore(score, true);
			}
			else
			{
				FC.Debug.LogError("CURRENT PLAYER SLOT NULL FOR VIEW UPDATE: " + score);
			}
		}
	}

	public void UpdateUi(List<LeaderboardRank> ranks)
	{
		if (ranks == null || ranks.Count == 0)
			return;

		// Pads short lists with hidden copies of the first entry, so two ranks become five with
		// three fakeRank copies; the caller's list itself is modified.
		while (ranks.Count < NUM_SLOTS)
		{
			ranks.Add(new LeaderboardRank () { f = ranks [0].f, fakeRank = true, g = ranks [0].g, guestPicture = ranks [0].guestPicture, n = ranks [0].n, p = ranks [0].p, r = ranks [0].r, s = ranks [0].s, x = ranks [0].x });
		}
		while (ranks.Count > NUM_SLOTS)
		{
			ranks.RemoveAt (ranks.Count - 1);
		}

		// The first data creates the slots and dismisses the loading slot; later data is merged
		// into the existing slots with animation.
		if (_slots == null)
		{
			_loadingSlot.gameObject.SetActive(false);
			CreateSlots(ranks);
		}
		else
		{
			UpdateSlots(ranks);
		}

		// Found again on every update because slots may have been replaced; stays null if the
		// player is not among the five.
		_currentPlayerSlot = null;
		for (int i = 0; i < _slots.Length; i++)
		{
			if (_slots[i].IsCurrentPlayer())
			{
				_currentPlayerSlot = _slots[i];
				break;
			}
		}
	}

	public void UpdateSlots(List<LeaderboardRank> ranks)
	{
		bool found = false;
		bool[] foundNewSlot = new bool[NUM_SLOTS];

		if (ranks == null)
		{
			FC.Debug.LogError("NULL RANKS!");
		}

		// Filled in rank order: index j holds the slot that should sit at position j after this
		// update.
		TournamentSlotUi[] newSlots = new TournamentSlotUi[_slots.Length];

		for (int i = 0; i < NUM_SLOTS; i++)
		{
			foundNewSlot [i] = false;
		}

		// Set when the player's new r is smaller than the r shown in their slot, for example 4
		// becoming 2. It decides which edge departing rows slide toward and where new rows enter
		// from.
		bool currentPlayerMovedDown = false;
		for (int i = 0; i < _slots.Length; i++)
		{
			if (_slots [i].IsCurrentPlayer ())
			{
				for (int j = 0; j < ranks.Count; j++)
				{
					if (ranks [j].IsCurrentPlayer ())
					{
						if (ranks [j].r < _slots [i].Data ().r)
						{
							currentPlayerMovedDown = true;
						}
						break;
					}
				}

				break;
			}
		}

		// Matches each existing slot to a rank by g. A g already placed destroys the extra slot,
		// and a match at the same index reuses and refreshes the slot. A match at another index
		// creates a new slot at the old index and tweens it to position j; the old slot is then
		// destroyed in the final pass.
		for (int i = 0; i < _slots.Length; i++)
		{
			found = false;
			for (int j = 0; j < ranks.Count; j++)
			{
				if (_slots [i].Data ().g == ranks [j].g)
				{
					if (newSlots [j] != null)
					{
						Destroy (_slots [i].gameObject);
						_slots [i] = null;
					}
					else if (j != i)
					{
						// create a new one
						newSlots [j] = CreateSlot (ranks [j], _slotPrefab, _distanceBetweenSlots, i);
						HOTween.To (newSlots [j].transform, 0.4f, new TweenParms ().Prop ("position", GetSlotPosition (j)).Ease (EaseType.Linear));
					}
					else
					{
						newSlots[j] = _slots[i];

						// update the data again anyways
						newSlots[j].SetData(ranks[j], j);

						foundNewSlot[j] = true;

						if (!ranks[j].fakeRank)
						{
							newSlots[j].gameObject.SetActive(true);
						}
					}

					found = true;
					break;
				}
			}

			// A slot whose g no longer appears is flagged so the final pass skips it. It is then
			// tweened for 0.4 s to a point past the last or first row and destroyed when the tween
			// completes.
			if (!found) 
			{
				foundNewSlot[i] = true;

				Vector3 newPos;
				if (currentPlayerMovedDown)
				{
					// create new one at the bottom and animate down
					newPos = GetSlotPosition(NUM_SLOTS - 1);
					if (_horizontal)
					{
						newPos.x -= 400f;
					}
					else
					{
						newPos.y -= 400f;
					}
				}
				else
				{
					// animate up
					newPos = GetSlotPosition(0);
					if (_horizontal)
					{
						newPos.x += 200f;
					}
					else
					{
						newPos.y += 200f;
					}
				}

				TournamentSlotUi slot = _slots [i];
				HOTween.To (slot.transform, 0.4f, new TweenParms ().Prop ("position", newPos).Ease (EaseType.Linear).OnComplete (
					() => {
						Destroy (slot.gameObject);
					}));
			}
		}

		// The final pass destroys old slots that were neither kept nor flagged as departing. It
		// fills each empty position with a new slot created beyond the list (index -2 or 10) and
		// tweens it into place.
		for (int i = 0; i < NUM_SLOTS; i++)
		{
			if (!foundNewSlot[i] && _slots[i] != null)
			{
				Destroy(_slots[i].gameObject);
				_slots[i] = null;
			}
			if (newSlots [i] == null)
			{
				if (currentPlayerMovedDown)
				{
					newSlots [i] = CreateSlot (ranks [i], _slotPrefab, _distanceBetweenSlots, -2); // -2 is already off screen
				}
				else
				{
					newSlots [i] = CreateSlot (ranks [i], _slotPrefab, _distanceBetweenSlots, 10); // 10 is already off screen
				}
				HOTween.To (newSlots [i].transform, 0.4f, new TweenParms ().Prop ("position", GetSlotPosition (i)).Ease (EaseType.Linear));

				if (ranks [i].fakeRank)
				{
					newSlots [i].gameObject.SetActive (false);
				}
			}
		}

		// By this point every index holds a slot, so replacing the array keeps the NUM_SLOTS
		// invariant.
		_slots = newSlots;
	}

	public void ConnectedToFacebook(string fbId)
	{
		if (_currentPlayerSlot != null)
		{
			_currentPlayerSlot.ConnectedToFacebook(fbId);
		}
	}

	/// <summary>
	/// With a gap of 10 and a height of 60, index 2 sits (10 + 60) * 2 = 140 units below the anchor
	/// in world space.
	/// </summary>
	Vector3 GetSlotPosition(int index)
	{
		Vector3 position = _topSlotPosition.transform.position;
		if(_horizontal)
		{
			position.x -= (_distanceBetweenSlots + _slotPrefab.GetWidth()) * index;
		}
		else
		{
			position.y -= (_distanceBetweenSlots + _slotPrefab.GetHeight()) * index;
		}

		
		return position;
	}

	/// <summary>
	/// Uses the same placement as GetSlotPosition but with the caller's offset; SetParent keeps the
	/// world position, so the slot stays where it was computed.
	/// </summary>
	TournamentSlotUi CreateSlot(LeaderboardRank data, TournamentSlotUi slotPrefab, float offset, int index)
	{
		TournamentSlotUi tournamentSlotUi = Instantiate(slotPrefab) as TournamentSlotUi;
		Vector3 position = _topSlotPosition.transform.position;
		if(_horizontal)
		{
			position.x -= (offset + slotPrefab.GetWidth()) * index;
		}
		else
		{
			position.y -= (offset + slotPrefab.GetHeight()) * index;
		}
		
		tournamentSlotUi.transform.position = position;
		tournamentSlotUi.transform.SetParent(this.transform, true);
		tournamentSlotUi.SetData(data, index);

		return tournamentSlotUi;
	}
}
