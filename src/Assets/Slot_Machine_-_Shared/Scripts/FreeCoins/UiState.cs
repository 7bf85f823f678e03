// What the UI shows.
public enum UiState
{
	None,
	Lobby,
	SlotMachine,
	FullScreenWindow,
	MissionControl,
	Normal = Lobby,	// the lobby with no window over it
}
