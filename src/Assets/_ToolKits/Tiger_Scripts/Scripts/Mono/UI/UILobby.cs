/*
 * Start builds one tile per configured theme and places the tiles side by side in the grid
 * content. Each frame, Update measures how fast the content scrolls sideways, which other
 * components read through instance, and loads or clears each tile's art by whether the tile is on
 * screen. SelectTheme runs a coroutine that waits for UiManager to be idle, smoothly scrolls the
 * chosen tile to the middle of the screen with scrolling locked, and can then click the tile. Show
 * recentres on the last theme and plays any theme queued by SetNextThemeToPlay; Hide clears every
 * tile.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

// The tiled lobby: one UITileNew per theme of GameSettings in a horizontal strip (_tilesGrid) that scrolls;
// tiles load their card art while on screen; the lobby can seek to a theme and start playing it.
public class UILobby : MonoBehaviour
{
	[Serializable]
	public class MovementSettings
	{
		public float _thresholdForLowSpeedClicks = 20f;
		/// <summary>
		/// ThemeSelectorCardRotator stops turning cards while _speed is above this value.
		/// </summary>
		public float _thresholdForHighSpeedClicks = 1500f;
	}

	public static UILobby instance;

	public RectTransform _scrollRectTransform;
	public ScrollRect _scrollRect;
	public GridLayoutGroup _tilesGrid;
	public UITileNew _tilePrefab;
	public MovementSettings _movementSettings = new MovementSettings();
	public float _slideInTime = 0.6f;

	[HideInInspector] public Vector2 _scrollRectShownPos;
	[HideInInspector] public bool _loaded;
	[HideInInspector] public bool _locked;
	[HideInInspector] public bool _themeIsDownloading;
	[HideInInspector] public bool _startPlayingAfterJump;
	[HideInInspector] public bool _tryEnterTournament;
	[HideInInspector] public int _lastThemeIndex = -1;
	[HideInInspector] public int _tilesLoaded;
	/// <summary>
	/// The content's absolute horizontal speed, in local units per second, updated every frame by
	/// Update.
	/// </summary>
	[HideInInspector] public float _speed;
	[HideInInspector] public UITileNew _promoTile;
	public event Action OnPromoTileAddedOrRemoved;

	private List<UITileNew> _tiles = new List<UITileNew>();
	private List<UITileNew> _slideInTiles = new List<UITileNew>();
	private string _nextThemeToPlay;
	private Coroutine _selectThemeCor;
	private float _lastContentX;

	private RectTransform _content { get { return (RectTransform)_tilesGrid.transform; } }

	void Awake()
	{
		instance = this;
		_scrollRectShownPos = _scrollRectTransform.localPosition;
	}

	void Start()
	{
		int order = 0;
		foreach (SlotMachineLobbyConfig theme in GameSettings.instance._themes)
		{
			UITileNew tile = Instantiate(_tilePrefab);
			RectTransform rt = (RectTransform)tile.transform;
			rt.SetParent(_content, false);
			// Puts the centre of each cell at (order + 0.5) cell widths; e.g. order 0 sits at 0.5
			// × cellSize.x and order 2 at 2.5 × cellSize.x.
			rt.localPosition = new Vector3((order + 0.5f) * _tilesGrid.cellSize.x, 0f, 0f);
			tile.SetTileInitial(theme, order);
			_tiles.Add(tile);
			order++;
		}
		_lastContentX = _content.localPosition.x;
		_loaded = true;
		FC.Debug.Log("UILobby: " + _tiles.Count + " tiles");
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	void Update()
	{
		float x = _content.localPosition.x;
		// A zero deltaTime gives 0 instead of a division by zero; e.g. a 30-unit move in 0.02 s
		// gives 1500.
		_speed = Time.deltaTime > 0f ? Mathf.Abs(x - _lastContentX) / Time.deltaTime : 0f;
		_lastContentX = x;

		foreach (UITileNew tile in _tiles)
		{
			if (tile.IsTileOffScreen())
			{
				tile.ClearTile();
			}
			else
			{
				tile.SetThemeTileArt();
			}
		}
	}

	public void Show()
	{
		gameObject.SetActive(true);
		ResetLockedStatus();
		// _lastThemeIndex is -1 after Reset, so nothing is recentred then.
		if (_lastThemeIndex >= 0 && _lastThemeIndex < _tiles.Count)
		{
			CenterOn(_tiles[_lastThemeIndex]);
		}
		if (!string.IsNullOrEmpty(_nextThemeToPlay))
		{
			// The queue is cleared before SelectTheme runs, so the queued theme plays only once.
			string themeId = _nextThemeToPlay;
			_nextThemeToPlay = null;
			SelectTheme(themeId, true, 1f, false);
		}
	}

	public void Hide()
	{
		foreach (UITileNew tile in _tiles)
		{
			tile.ClearTile(true);
		}
		gameObject.SetActive(false);
	}

	public void Reset()
	{
		if (_selectThemeCor != null)
		{
			StopCoroutine(_selectThemeCor);
			_selectThemeCor = null;
		}
		_nextThemeToPlay = null;
		_startPlayingAfterJump = false;
		_tryEnterTournament = false;
		_themeIsDownloading = false;
		_lastThemeIndex = -1;
		_content.localPosition = new Vector3(0f, _content.localPosition.y, _content.localPosition.z);
		SetLockStatus(false);
		ResetLockedStatus();
	}

	public void ResetLockedStatus()
	{
		if (DataPersister.instance == null || DataPersister.instance._data == null)
		{
			return;
		}
		foreach (UITileNew tile in _tiles)
		{
			tile.ResetLockedStatus();
			tile.ResetTag();
		}
	}

	// A theme-unlock promo came or went: the tiles' locks follow PromoManager.IsThemeUnlocked.
	public void SetThemeUnlockPromo()
	{
		ResetLockedStatus();
	}

	public void SetLockStatus(bool locked)
	{
		_locked = locked;
		if (_scrollRect != null)
		{
			_scrollRect.enabled = !locked;
		}
	}

	public void LockScrolling(bool locked, bool nonInteractive)
	{
		if (_scrollRect != null)
		{
			_scrollRect.enabled = !locked;
		}
		// Unlike SetLockStatus, _locked follows nonInteractive rather than locked, so scrolling
		// and interaction can be locked apart.
		_locked = nonInteractive;
	}

	// Played after the next return to the lobby.
	public void SetNextThemeToPlay(string themeId)
	{
		_nextThemeToPlay = themeId;
	}

	public void SelectTheme(string themeId, bool startPlaying, float scrollTime, bool tryEnterTournament)
	{
		// Theme ids match without regard to case, and the first matching tile is used.
		UITileNew tile = _tiles.Find(t => t._theme != null && string.Equals(t._theme._id, themeId, StringComparison.OrdinalIgnoreCase));
		if (tile == null)
		{
			FC.Debug.LogError("UILobby.SelectTheme: no tile for theme " + themeId);
			return;
		}
		// Only one selection runs at a time: a new call stops the previous scroll wherever it
		// stands.
		if (_selectThemeCor != null)
		{
			StopCoroutine(_selectThemeCor);
		}
		_tryEnterTournament = tryEnterTournament;
		_startPlayingAfterJump = startPlaying;
		_selectThemeCor = StartCoroutine(SelectThemeCor(tile, startPlaying, scrollTime));
	}

	private IEnumerator SelectThemeCor(UITileNew tile, bool startPlaying, float scrollTime)
	{
		// Nothing moves until UiManager is out of any state transition and no full-screen window
		// is open.
		while (UiManager.instance._inStateTransition || UiManager.instance._currentFullScreenWindow != null)
		{
			yield return null;
		}
		SetLockStatus(true);
		float startX = _content.localPosition.x;
		// Moves the content by the gap between the screen middle and the tile's x; e.g. content at
		// -200, middle at 480 and tile at 700 give a goal of -420.
		float goalX = startX + Brain.GetMiddleScreenPosition().x - tile.transform.position.x;
		for (float t = 0f; t < scrollTime; t += Time.deltaTime)
		{
			SetContentX(Mathf.Lerp(startX, goalX, Mathf.SmoothStep(0f, 1f, t / scrollTime)));
			yield return null;
		}
		// The exact goal is set here because the loop ends before t reaches scrollTime; a
		// scrollTime of 0 or less skips the loop and jumps straight to the goal.
		SetContentX(goalX);
		SetLockStatus(false);
		_selectThemeCor = null;
		if (startPlaying)
		{
			tile.OnPointerClick(null);
			// _startPlayingAfterJump is cleared here only when the click did not start a UiManager
			// state transition.
			if (!UiManager.instance._inStateTransition)
			{
				_startPlayingAfterJump = false;
			}
		}
	}

	private void CenterOn(UITileNew tile)
	{
		SetContentX(_content.localPosition.x + Brain.GetMiddleScreenPosition().x - tile.transform.position.x);
	}

	private void SetContentX(float x)
	{
		Vector3 p = _content.localPosition;
		_content.localPosition = new Vector3(x, p.y, p.z);
	}

	public void GetVisibleTilesForSlideIn()
	{
		_slideInTiles.Clear();
		foreach (UITileNew tile in _tiles)
		{
			if (!tile.IsTileOffScreen())
			{
				tile.SetUpForSlideIn();
				_slideInTiles.Add(tile);
			}
		}
	}

	public IEnumerator SlideInVisibleTiles()
	{
		// With no tiles to animate, the lobby entry animations count as finished at once and lobby
		// pop-ups are tried right away.
		if (_slideInTiles.Count == 0)
		{
			UiManager.instance._enteringLobbyAnimationsPlaying = false;
			PromoManager.instance.TryShowingLobbyPopUps();
			yield break;
		}
		for (int i = 0; i < _slideInTiles.Count; i++)
		{
			// Tiles start 0.08 s apart, and only the last one is passed true as its second
			// argument.
			_slideInTiles[i].SlideIn(_slideInTime, i == _slideInTiles.Count - 1);
			yield return new WaitForSeconds(0.08f);
		}
		_slideInTiles.Clear();
	}
}
