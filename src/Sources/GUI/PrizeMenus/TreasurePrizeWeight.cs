// One level-up prize: its kind, its draw weight and quantity, and whether the player has opened it.
[System.Serializable]
public class TreasurePrizeWeight
{
	public TreasurePrizeType _type;
	public int _weight;
	public double _quantity;
	public bool _wasPicked;
}
