/*
 * Shows a full-screen list of the player's past tournament results, read from
 * TournamentDataManager's history array. If the array is still null after the window shows, a
 * coroutine polls every frame until it appears. After the manager's wait limit it swaps the
 * loading text for a timeout message but keeps waiting. Once data is present, the loaded section
 * replaces the loading section and up to _maxNumSlotsDisplayed rows are stacked downward from the
 * top anchor.
 */
using UnityEngine;
using System.Collections;

public class TournamentHistoryScreen : FullScreenWindow 
{
	public Transform _topSlotPosition;
	public TournamentHistorySlot _slotPrefab;
	public float _slotDistance = 0;
	public int _maxNumSlotsDisplayed = 0;
	public GameObject _loadingSection;
	public tk2dTextMesh _loadingText;
	public GameObject _loadedSection;
	TournamentUserScore[] _data;
	TournamentHistorySlot[] _slots;

	public override void Start()
	{
		this._data = TournamentDataManager.instance._tournamentHistory;

		_loadingSection.SetActive (true);
		_loadedSection.SetActive (false);

		base.Start ();

		DoneLoading();
	}

	protected override void AfterShow()
	{
		if (_data == null)
		{
			StartCoroutine(WaitForDataCor());
		}
		else
		{
			Initialize ();
		}
	}

	IEnumerator WaitForDataCor()
	{
		System.DateTime startTime = System.DateTime.Now;
		bool changedText = false;
		// Checks once per frame; the timeout text is written at most once, and the loop only ends
		// when the data arrives.
		while (TournamentDataManager.instance._tournamentHistory == null)
		{
			yield return 1;
			if (!changedText)
			{
				if (startTime.AddSeconds (TournamentDataManager.NUM_SECONDS_WAIT_FOR_DATA) < System.DateTime.Now)
				{
					_loadingText.text = TournamentDataManager.REQUEST_TIMEOUT_TEXT;
					_loadingText.Commit ();

					changedText = true;
				}
			}
		}
		// data has arrived.
		this._data = TournamentDataManager.instance._tournamentHistory;
		Initialize ();
	}

	void Initialize()
	{
		_loadingSection.SetActive (false);
		_loadedSection.SetActive (true);

		// initilize the slots
		int count = Mathf.Min (_maxNumSlotsDisplayed, _data.Length);
		_slots = new TournamentHistorySlot[count];
		for (int i = 0; i < count; i++)
		{
			_slots[i] = CreateSlot(_data[i], i, _topSlotPosition);
		}
	}

	TournamentHistorySlot CreateSlot(TournamentUserScore data, int index, Transform basePosition)
	{
		TournamentHistorySlot slot = GameObject.Instantiate(_slotPrefab) as TournamentHistorySlot;
		slot.name = string.Format("Tournament history slot {0}", index);
		slot.SetData(data);
		slot.transform.position = basePosition.position;
		slot.transform.parent = basePosition.parent;
		// Each slot starts at the anchor and moves down by index times _slotDistance in its own
		// local space.
		slot.transform.Translate(0, (-1 * _slotDistance) * (float)index, 0);

		return slot;
	}
}
