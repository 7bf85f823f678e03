// Store sku prefixes a save's sku names are repaired with (DataPersister, FixUser).
public static class Constants
{
	// The store id prefix of the game's skus; saves keep the plain sku.
	public const string _sku_idPrefix = "com.jbc.slots.";
	// An older store's prefix: owed skus carrying it move to _sku_idPrefix while the token is set (unused: empty).
	public const string _sku_fd2IdPrefix = "";
	public const string _sku_fd2PrefixToken = "";
}
