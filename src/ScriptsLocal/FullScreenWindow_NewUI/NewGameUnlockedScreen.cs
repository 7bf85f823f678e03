/*
 * Shows a screen announcing a newly unlocked machine. Set fills in the text and a title image from
 * Resources, and can ask the loader for the machine's lobby card. The loaded card and its border
 * are copied under _lobbyCardRoot. Play Now hides all windows and, unless the player is already in
 * the lobby, returns there with the theme queued. OnDisable unloads the sprite and destroys the
 * copies.
 */
using UnityEngine;
using UnityEngine.UI;

public class NewGameUnlockedScreen : FullScreenWindow
{
	const string DEFAULT_TEXT = "New Machine\nUnlocked!";
	public TextBoxProxy _text;
	public Image _image;
	public Transform _lobbyCardRoot;
	private Sprite _themeSprite;
    private string _unlockedTheme;
	private GameObjectLoadingRequest _lobbyCardRequest;
	private ThemeSelectorCard _lobbyCard;
	private Transform _lobbyCardBorder;

	public virtual void Start ()
	{
		base.Start();

		DoneLoading();
	}

	public void PlayNowOnClick()
	{
		AddLastWindowHidingCallback(LastWindowHidingCallback);
		HideAllWindows();
	}

	public void CancelOnClick()
	{
		Hide();
	}

	public void CloseButtonOnClick()
	{
		Hide();
	}
	
	void LastWindowHidingCallback()
	{
		// special case for player on lobby; don't change states on them
		
		if (!UiManager.IsInLobby())
		{
			UILobby.instance.SetNextThemeToPlay(_unlockedTheme);
			UiManager.instance._lastState = UiState.Lobby; // return to lobby
			UiManager.instance.ShowLobby(false, false);
		}
	}

	/// <summary>
	/// An empty themeId leaves the screen unchanged, and an empty mainText shows DEFAULT_TEXT.
	/// </summary>
	public void Set(string themeId, string mainText = "", bool showLobbyCard = false)
	{
		if (string.Empty == themeId)
			return;

		_unlockedTheme = themeId;
		
		if (_text != null)
			_text.text = mainText == string.Empty? DEFAULT_TEXT : mainText;

		// The title sprite is loaded by lowercased theme id; when none exists, the image is made
		// fully transparent instead.
		_themeSprite = Resources.Load<Sprite>("unlock-title_" + _unlockedTheme.ToLower());
		if (_themeSprite != null)
		{
			_image.sprite = _themeSprite;
			_image.color = Color.white;
			_image.SetNativeSize();
		}
		else
		{
			_image.color = new Color(0, 0, 0, 0);
		}

		if (showLobbyCard)
		{
			string lobbyCardName = string.Format("lobbycard-{0}", _unlockedTheme.ToLower());

			// A new card request is made only when no earlier request is still pending; the load
			// callback clears it.
			if (_lobbyCardRequest == null)
  			_lobbyCardRequest = AsynchronousLoadingManager._instance.RequestGameObjectLoad(lobbyCardName, false, OnLobbyCardResourceLoaded, null, true);
		}
	}

	void OnDisable()
	{
		Resources.UnloadAsset(_themeSprite);

		if (_lobbyCard != null)
			Destroy(_lobbyCard.gameObject);

		if (_lobbyCardBorder != null)
			Destroy(_lobbyCardBorder.gameObject);
	}

	/// <summary>
	/// Outside the vacation mode, the card's border is copied first, then the card itself; both are
	/// parented to _lobbyCardRoot.
	/// </summary>
	void OnLobbyCardResourceLoaded(GameObject go)
	{
		ThemeSelectorCard card = go.GetComponent<ThemeSelectorCard>();

		if (!GameSettings.instance._isSlotsVacation)
		{
			Transform border = card._border;
			if (border != null)
			{
				_lobbyCardBorder = Utils.InstantiateAsChild(border.transform, _lobbyCardRoot);
				if (_lobbyCardBorder != null)
					MakeStatic(_lobbyCardBorder.gameObject);
			}
		}

		_lobbyCard = Utils.InstantiateAsChild(card.transform, _lobbyCardRoot).GetComponent<ThemeSelectorCard>();
		if (_lobbyCard != null)
			MakeStatic(_lobbyCard.gameObject);

		_lobbyCardRequest = null;
	}

	public void MakeStatic(GameObject go)
	{
		// Moves every renderer under this window, including inactive ones, onto the FSW sorting
		// layer at order 1.
		Renderer[] r = this.GetComponentsInChildren<Renderer>(true);
		foreach(Renderer s in r)
		{
			s.sortingLayerName = "FSW";
			s.sortingOrder = 1;
		}
	}
}
