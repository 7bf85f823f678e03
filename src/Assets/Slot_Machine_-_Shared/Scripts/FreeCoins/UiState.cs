// What the UI shows.
public enum UiState
{
	None,
	Lobby,
	SlotMachine,
	FullScreenWindow,
	Normal,
	MissionControl,
}
