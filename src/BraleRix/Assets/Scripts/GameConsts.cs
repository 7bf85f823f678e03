using System.Collections.Generic;

// Fixed values of the game's rules (Brain._gameConsts).
public class GameConsts
{
	// The themes every new player has unlocked.
	public List<string> INITIAL_THEMES = new List<string> { "wildfruits", "lucky7" };
	public int START_KEYS = 2;
	// The gift for connecting to Facebook.
	public ulong ON_CONNECTED_COIN_BONUS = 50000;
	public string ON_CONNECTED_GIFT_GUID = "fb-connect-gift";
}
