// An entry of a scrolling list of social-network users: id, picture address and display name.
public abstract class ScrollableAreaItem
{
	public string _snId;
	public string _avatarUrl;

	public string _name
	{
		get { return GetName(); }
	}

	protected abstract string GetName();
}
