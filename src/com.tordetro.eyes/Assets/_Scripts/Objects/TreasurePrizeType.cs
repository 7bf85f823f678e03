// Prize kinds; the numbers are the prize ids the server sends with gifts (1001 coins, 1002 XP).
public enum TreasurePrizeType
{
	Error = -1,
	None = 0,
	coin = 1,
	CoinVariableAmount = 1001,
	ExperienceVariableAmount = 1002,
	VIPPoints = 1003,
	MaxBet = 1004,
	Key = 1005,
}
