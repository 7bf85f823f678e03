using UnityEngine;

// Invites a friend by e-mail or text message through the device's mail and SMS apps.
public static class InviteFriends
{
	private const string SUBJECT = "Play Jackpot Bonus Casino with me!";

	private static string Body
	{
		get { return "I'm playing Jackpot Bonus Casino. Join me: " + RemoteSaves.ANDROID_STORE_URL; }
	}

	public static void EmailFriendButtonPressed()
	{
		Application.OpenURL("mailto:?subject=" + System.Uri.EscapeDataString(SUBJECT) + "&body=" + System.Uri.EscapeDataString(Body));
	}

	public static void TextFriendButtonPressed()
	{
		Application.OpenURL("sms:?body=" + System.Uri.EscapeDataString(Body));
	}
}
