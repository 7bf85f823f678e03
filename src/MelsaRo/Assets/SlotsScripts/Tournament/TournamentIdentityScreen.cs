/*
 * Shows the guest name and picture derived from the persisted guid, and records the current time
 * as the last time the Facebook connect dialog was shown. The button starts the Facebook
 * connection through the lobby bottom bar and then hides the screen.
 */
using UnityEngine;
using UnityEngine.UI;

public class TournamentIdentityScreen : FullScreenWindow
{
	public static TournamentIdentityScreen instance;

	public TextBoxProxy _guestText;
	public Image _guestImage;

	public override void Start()
	{
		instance = this;
		string guid = DataPersister.instance._data.guid;
		_guestText.text = TournamentDataManagerModel.GetGuestName(guid);
		_guestImage.sprite = TournamentDataManagerModel.GetGuestSprite(guid);
		TournamentDataManager.instance._lastTimeShownFacebookConnectDialog = System.DateTime.Now;

		base.Start();
		DoneLoading();
	}

	public void OnFbButtonPressed()
	{
		LobbyBottomBar.instance.ConnectToFB("tournament identity screen");
		Hide();
	}
}
