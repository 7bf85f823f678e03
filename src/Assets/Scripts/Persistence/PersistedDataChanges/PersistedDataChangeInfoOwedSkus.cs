/// <summary>
/// Synchronous change record that names one sku and whether to add it or remove it.
/// </summary>
public class PersistedDataChangeInfoOwedSkus: PersistedDataChangeInfoBase
{
  public enum Action
  {
    Add,
    Remove,
  }

  public string _sku;
  public Action _action;

  public PersistedDataChangeInfoOwedSkus() : base()
  {
    _isAsync = false;
  }
}
