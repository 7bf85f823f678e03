// A cell of the board: reel (column) and position (row from the top).
public class SymbolPosition
{
	public int _reel;
	public int _position;

	public SymbolPosition()
	{
	}

	public SymbolPosition(int reel, int position)
	{
		_reel = reel;
		_position = position;
	}
}
