/*
 * Tracks free gifts by GUID: regular gifts in _freeGifts and tournament gifts in _tourneyGifts.
 * After Init, each persisted-data load resets the state and restores client-only gifts saved as
 * JSON. It then marks the manager ready, asks the server for gifts and resends claims for GUIDs
 * already recorded as claimed. Batches from the server, from storage and from AddPendingClientGift
 * all pass through GiftsReceived. That method filters them with IsGiftClaimable and _giftsSeen,
 * raises _onFreeGiftsListUpdated and links tournament gifts to user scores for the tournament
 * callback. ClaimFreeGift removes a gift locally and raises _onFreeGiftRemoved.
 */
using JsonFx.Json;
using System;
using System.Collections.Generic;
using UnityEngine;

public class FreeGiftManager : FCMonoBehaviour
{
	public enum GiftChannelType : int
	{
		Feed,
		Request,
		FeedBack,
		FBPurchase
	}

	public enum GiftSubType : int
	{
		Coins,
		FreeSpins
	}

	public const string errorInvalidGiftType = "Error: Invalid gift type.";

	public const string errorInvalidChannelType = "Error: Invalid gift channel type.";

	public const string errorMaxReached = "Daily limit reached for this gift.";

	public const string errorGiftIsAlreadyClaimed = "You already claimed this gift!";

	public const string errorGiftIsNotReady = "Error: We're not ready to claim gifts yet!";

	public static FreeGiftManager instance;

	public Dictionary<string, FreeGifts> _freeGifts = new Dictionary<string, FreeGifts>();

	public Dictionary<string, FreeGifts> _tourneyGifts = new Dictionary<string, FreeGifts>();

	public bool _shown;

	private Brain _brain;

	/// <summary>
	/// Set in GotPersistedData; because it is static, it is shared by every instance.
	/// </summary>
	private static bool _init;

	private Dictionary<string, TournamentUserScore> _keyToTournamentUserScore = new Dictionary<string, TournamentUserScore>();

	private System.Action<Dictionary<string, TournamentUserScore>> _gotTournamentGiftsCallback;

	/// <summary>
	/// GUIDs accepted since the last data load; this set stops the same gift from being added twice
	/// to either dictionary.
	/// </summary>
	private HashSet<string> _giftsSeen = new HashSet<string>();

	/// <summary>
	/// GUIDs with a server claim already sent since the last load; ClaimFreeGiftOnServer uses this
	/// set to send each claim at most once.
	/// </summary>
	public HashSet<string> _claimedGiftsOnServer = new HashSet<string>();

	public static bool Ready
	{
		get
		{
			return _init;
		}
	}

	public event System.Action _onFreeGiftsListUpdated;

	public event System.Action<string> _onFreeGiftRemoved;

	private void Awake()
	{
		instance = this;
	}

	public void Init()
	{
		_brain = Brain.instance;
		DataPersister.instance.AddOnDataLoadedCallback(GotPersistedData);
	}

	private void GotPersistedData(PersistedData data)
	{
		// The date and key records are discarded on each load; claimed GUIDs are kept in
		// claimedGifts.
		data.claimedGiftDates = null;
		data.claimedGiftKeys = null;
		data.sentGiftDates = null;
		data.sentGiftKeys = null;
		if (data.claimedGifts == null)
		{
			data.claimedGifts = new List<string>();
		}
		// Everything is cleared first so that a reload starts from the persisted data alone.
		_freeGifts.Clear();
		_tourneyGifts.Clear();
		_keyToTournamentUserScore.Clear();
		_giftsSeen.Clear();
		_claimedGiftsOnServer.Clear();
		List<FreeGifts> parsedGifts = ParsePendingClientGifts();
		// The pending JSON is cleared after parsing. GiftsReceived then appends each accepted
		// client-only gift back to _brain._pd, so when data is that same object the list is
		// rebuilt rather than duplicated, and rejected gifts drop out of it.
		data.pendingClientGifts = null;
		if (parsedGifts != null && parsedGifts.Count > 0)
		{
			GiftsReceived(new FreeGiftResponse
			{
				freeGifts = parsedGifts
			});
		}
		// Ready is set only after local gifts are restored, and before the server check and the
		// claim replays.
		_init = true;
		CheckForGifts(true);
		// Locally recorded claims are resent. The _claimedGiftsOnServer set limits each to one
		// request per load, including any that IsGiftClaimable already sent above.
		foreach (string guid in data.claimedGifts)
		{
			ClaimFreeGiftOnServer(guid);
		}
	}

	public void AddGotTournamentGiftsCallback(System.Action<Dictionary<string, TournamentUserScore>> cb)
	{
		// Only one callback is kept, so a new one replaces the old. It runs straight away if
		// matching data already exists.
		_gotTournamentGiftsCallback = cb;
		CheckForTournamentGifts();
	}

	private void CheckForTournamentGifts()
	{
		if (_gotTournamentGiftsCallback == null)
		{
			return;
		}
		if (_tourneyGifts.Count == 0)
		{
			return;
		}
		// Collects the tournament keys that have both a pending gift and a known user score; two
		// gifts from one tournament give a single entry. If nothing matches, the callback is
		// skipped.
		Dictionary<string, TournamentUserScore> dictionary = new Dictionary<string, TournamentUserScore>();
		foreach (KeyValuePair<string, FreeGifts> tourneyGift in _tourneyGifts)
		{
			string tournamentKeyFromGift = Tournament.GetTournamentKeyFromGift(tourneyGift.Value);
			if (!dictionary.ContainsKey(tournamentKeyFromGift) && _keyToTournamentUserScore.ContainsKey(tournamentKeyFromGift))
			{
				dictionary.Add(tournamentKeyFromGift, _keyToTournamentUserScore[tournamentKeyFromGift]);
			}
		}
		if (dictionary.Count > 0)
		{
			_gotTournamentGiftsCallback(dictionary);
		}
	}

	public void CheckForGifts(bool forceCheck = false)
	{
		RemoteSaves.instance.GetFreeGifts(GiftsReceived, forceCheck);
	}

	private void GiftsReceived(FreeGiftResponse resp)
	{
		for (int i = 0; i < resp.freeGifts.Count; i++)
		{
			FreeGifts freeGifts = resp.freeGifts[i];
			// A null gift or GUID is logged and skipped; the rest of the batch is still processed.
			if (freeGifts == null || freeGifts.giftGuid == null)
			{
				FC.Debug.LogError("GiftsReceived: GIFT IS NULL!");
			}
			else if (IsGiftClaimable(freeGifts))
			{
				// IsGiftClaimable already rejects GUIDs held in either dictionary, so the else
				// branch means the gift was seen and later removed, for example by ClaimFreeGift.
				if (!_giftsSeen.Contains(freeGifts.giftGuid))
				{
					FC.Debug.Log("GiftsReceived: added gift! " + freeGifts);
					_giftsSeen.Add(freeGifts.giftGuid);
					if (freeGifts.isTournament)
					{
						_tourneyGifts.Add(freeGifts.giftGuid, freeGifts);
					}
					else
					{
						_freeGifts.Add(freeGifts.giftGuid, freeGifts);
						// Client-only regular gifts are also appended to the persisted pending
						// JSON so that they survive a restart.
						if (freeGifts.isClientOnly)
						{
							AddPendingClientGiftInternal(freeGifts);
						}
					}
				}
				else
				{
					RemoteSaves.instance.UploadUserError("FreeGift", "we thought gift was claimable but we've already seen it! " + freeGifts);
				}
			}
		}
		FC.Debug.Log("Done with gifts received!");
		// Raised after every batch, even when nothing new was added; GiftBoxWindow filters the
		// repeats by GUID.
		if (this._onFreeGiftsListUpdated != null)
		{
			this._onFreeGiftsListUpdated();
		}
		// A response without json keeps the previous score map, and the loop below still links new
		// tournament gifts to it.
		if (resp.json != null)
		{
			_keyToTournamentUserScore = resp.ParseTournamentUserScore();
		}
		foreach (TournamentUserScore value2 in _keyToTournamentUserScore.Values)
		{
			if (value2.giftList == null)
			{
				value2.giftList = new List<FreeGifts>();
			}
			foreach (KeyValuePair<string, FreeGifts> tourneyGift in _tourneyGifts)
			{
				// The Contains check stops a gift being listed twice when a later batch reruns
				// this linking on the same map.
				if (Tournament.GetTournamentKeyFromGift(tourneyGift.Value) == value2.key && !value2.giftList.Contains(tourneyGift.Value))
				{
					value2.giftList.Add(tourneyGift.Value);
				}
			}
		}
		CheckForTournamentGifts();
	}

	public bool IsGiftClaimable(FreeGiftResponse resp)
	{
		// True only if every gift is claimable, so an empty list also gives true.
		for (int i = 0; i < resp.freeGifts.Count; i++)
		{
			FreeGifts gift = resp.freeGifts[i];
			if (!IsGiftClaimable(gift))
			{
				return false;
			}
		}
		return true;
	}

	public bool IsGiftClaimable(FreeGifts gift, bool skipAlreadyExistsCheck = false)
	{
		TreasurePrizeType prizeType = TreasurePrizeType.None;
		// The checks run in order: claimed flag, valid prize id, not already held, not already
		// claimed locally. The last check also resends the server claim, so this method has a side
		// effect.
		if (gift.claimed)
		{
			return false;
		}
		// An undefined id stays None and is rejected with the same error as None and Error.
		if (Enum.IsDefined(typeof(TreasurePrizeType), gift.prizeId))
		{
			prizeType = (TreasurePrizeType)gift.prizeId;
		}
		if (prizeType == TreasurePrizeType.None || prizeType == TreasurePrizeType.Error)
		{
			FC.Debug.LogError("FreeGifts: invalid prize id. guid(" + gift.giftGuid + ") prizeId(" + gift.prizeId + ")");
			return false;
		}
		// Regular gifts are always checked for duplicates; skipAlreadyExistsCheck only relaxes the
		// tournament check.
		if (!gift.isTournament && _freeGifts.ContainsKey(gift.giftGuid))
		{
			return false;
		}
		if (!skipAlreadyExistsCheck && gift.isTournament && _tourneyGifts.ContainsKey(gift.giftGuid))
		{
			return false;
		}
		if (_brain._pd.claimedGifts.Contains(gift.giftGuid))
		{
			// Progressive gifts send their quantity with the claim; all other gifts send 0.
			ClaimFreeGiftOnServer(gift.giftGuid, gift.isProgressive ? (ulong)gift.quantity : 0ul);
			return false;
		}
		return true;
	}

	public void ClaimFreeGiftOnServer(string giftGuid, double quantity = 0.0)
	{
		// A second call with the same GUID sends nothing until the set is cleared on the next
		// load.
		if (!_claimedGiftsOnServer.Contains(giftGuid))
		{
			_claimedGiftsOnServer.Add(giftGuid);
			RemoteSaves.instance.ClaimFreeGift(giftGuid, quantity);
		}
	}

	/// <summary>
	/// Tournament gifts are only removed locally; no event is raised and no server claim is made.
	/// </summary>
	public void ClaimTournamentGift(FreeGifts gift)
	{
		if (_tourneyGifts != null && _tourneyGifts.ContainsKey(gift.giftGuid))
		{
			_tourneyGifts.Remove(gift.giftGuid);
		}
	}

	public void ClaimFreeGift(FreeGifts gift)
	{
		if (gift != null)
		{
			if (_freeGifts != null && _freeGifts.ContainsKey(gift.giftGuid))
			{
				_freeGifts.Remove(gift.giftGuid);
			}
			// The event is raised whether or not the GUID was in the dictionary.
			if (this._onFreeGiftRemoved != null)
			{
				this._onFreeGiftRemoved(gift.giftGuid);
			}
		}
	}

	/// <summary>
	/// Dictionary enumeration order is not guaranteed, so this returns whichever entry comes first,
	/// or null when there are none.
	/// </summary>
	public FreeGifts GetFirstFreeGift()
	{
		if (_freeGifts == null)
		{
			return null;
		}
		foreach (KeyValuePair<string, FreeGifts> freeGift in _freeGifts)
		{
			return freeGift.Value;
		}
		return null;
	}

	public int GiftCount
	{
		get
		{
			return (_freeGifts == null) ? 0 : _freeGifts.Count;
		}
	}

	public bool CanSendGift(string toSnId, GiftSubType giftSubType, bool doSend, DateTime sendTime)
	{
		return true;
	}

	public List<FreeGifts> ParsePendingClientGifts()
	{
		List<FreeGifts> list = new List<FreeGifts>();
		PersistedData pd = _brain._pd;
		if (!string.IsNullOrEmpty(pd.pendingClientGifts))
		{
			// A parse failure is logged and gives an empty list; the text itself is left untouched
			// here.
			FreeGifts[] array = HelperMethods.ParseJson<FreeGifts[]>(pd.pendingClientGifts);
			if (array == null)
			{
				FC.Debug.LogError("FreeGiftManager: could not parse existing pending client gift json! " + pd.pendingClientGifts);
			}
			else
			{
				int i = 0;
				for (int num = array.Length; i < num; i++)
				{
					list.Add(array[i]);
				}
			}
		}
		return list;
	}

	private void AddPendingClientGiftInternal(FreeGifts gift)
	{
		FC.Debug.Log("FreeGiftManager: adding client gift: " + gift.ToString());
		List<FreeGifts> list = ParsePendingClientGifts();
		list.Add(gift);
		// Each add parses and reserializes the whole JSON array.
		_brain._pd.pendingClientGifts = JsonWriter.Serialize(list);
	}

	public bool AddPendingClientGift(FreeGifts gift)
	{
		// Goes through GiftsReceived so that the usual claimable and already-seen checks apply to
		// locally added gifts.
		GiftsReceived(new FreeGiftResponse
		{
			freeGifts = new List<FreeGifts>
			{
				gift
			}
		});
		return true;
	}

	public void RemovePendingClientGift(FreeGifts gift)
	{
		FC.Debug.Log("FreeGiftManager: removing client gift: " + gift.ToString());
		List<FreeGifts> list = ParsePendingClientGifts();
		// Iterates backwards so RemoveAt does not shift entries not yet visited; every entry with
		// the GUID is removed.
		for (int num = list.Count - 1; num >= 0; num--)
		{
			if (list[num].giftGuid == gift.giftGuid)
			{
				list.RemoveAt(num);
				FC.Debug.Log("FreeGiftManager: removed client gift: " + gift.giftGuid);
			}
		}
		// An emptied list is stored as an empty string rather than "[]", which
		// ParsePendingClientGifts treats as no gifts.
		_brain._pd.pendingClientGifts = ((list.Count != 0) ? JsonWriter.Serialize(list) : string.Empty);
	}
}
