/*
 * Full-screen window that lists unclaimed free gifts as GiftBoxRow instances. It publishes itself
 * through a static instance and builds the GiftBoxModel that rows use to claim gifts. Start
 * subscribes to FreeGiftManager's list and removal events and fills the list; BeforeClose
 * unsubscribes. A set of gift GUIDs keeps each gift to a single row across repeated list updates.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GiftBoxWindow : FullScreenWindow
{
	public static GiftBoxWindow instance;

	public Canvas _canvas;

	public RectTransform _viewContent;

	public GiftBoxRow _rowPrefab;

	private HashSet<string> _gifts = new HashSet<string>();

	public GiftBoxModel _model;

	public override void Awake()
	{
		base.Awake();
		if (_canvas != null)
		{
			_canvas.worldCamera = CameraLocator.instance._ui;
		}
		instance = this;
		_model = new GiftBoxModel(Brain.instance, FreeGiftManager.instance);
	}

	protected override bool Advance()
	{
		// In classic mode this returns true instead of deferring to the base class while any gift
		// is still unclaimed.
		if (GameSettings.instance._isClassic && FreeGiftManager.instance._freeGifts.Any((KeyValuePair<string, FreeGifts> gift) => !gift.Value.claimed))
		{
			return true;
		}
		return base.Advance();
	}

	public override void Start()
	{
		base.Start();
		FreeGiftManager.instance._onFreeGiftsListUpdated += OnGiftListUpdated;
		FreeGiftManager.instance._onFreeGiftRemoved += OnFreeGiftRemoved;
		// The update event only covers later responses, so gifts that already exist are added here
		// before DoneLoading.
		OnGiftListUpdated();
		DoneLoading();
	}

	private void OnFreeGiftRemoved(string giftGuid)
	{
		// Only the GUID is dropped here; each row destroys itself after it is collected.
		if (_gifts.Contains(giftGuid))
		{
			_gifts.Remove(giftGuid);
		}
	}

	private void OnGiftListUpdated()
	{
		foreach (KeyValuePair<string, FreeGifts> freeGift in FreeGiftManager.instance._freeGifts)
		{
			if (!freeGift.Value.claimed)
			{
				AddGift(freeGift.Value);
			}
		}
	}

	protected override void BeforeClose()
	{
		FreeGiftManager.instance._onFreeGiftsListUpdated -= OnGiftListUpdated;
		FreeGiftManager.instance._onFreeGiftRemoved -= OnFreeGiftRemoved;
		base.BeforeClose();
	}

	public void AddGift(FreeGifts gift)
	{
		if (!_gifts.Contains(gift.giftGuid))
		{
			_gifts.Add(gift.giftGuid);
			GiftBoxRow giftBoxRow = UnityEngine.Object.Instantiate(_rowPrefab);
			giftBoxRow.SetGift(gift);
			// Passing false keeps the prefab's local layout instead of its world position, which
			// is what a UI rect placed under the scroll content needs.
			giftBoxRow.transform.SetParent(_viewContent, false);
		}
	}
}
