/// <summary>
/// Synchronous repair change: strip purchased sku prefixes, fix user collections, or reset free
/// spins, with an optional sku prefix.
/// </summary>
public class PersistedDataChangeInfoFixUser : PersistedDataChangeInfoBase
{
  public enum Action
  {
    RemovePurchasedSkuPrefixes,
    FixUserCollections,
    ResetFreeSpins,
  }

  public Action _action;
  public string _sku_prefix;

  public PersistedDataChangeInfoFixUser() : base()
  {
    _isAsync = false;
  }
}
