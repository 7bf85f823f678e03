using System.Collections.Generic;

// Repairs applied to a loaded save (the PersistedDataChangeInfoFixUser actions).
public static class FixUser
{
  // Purchased sku counts keyed with the store's id prefix are merged under the plain sku.
  public static void RemovePurchasedSkuPrefixes(PersistedData data)
  {
    string prefix = Constants._sku_idPrefix;
    if (data.purchasedSkus == null || string.IsNullOrEmpty(prefix))
      return;

    Dictionary<string, int> fixedSkus = new Dictionary<string, int>();
    foreach (var kvp in data.purchasedSkus)
    {
      string sku = kvp.Key.StartsWith(prefix) ? kvp.Key.Substring(prefix.Length) : kvp.Key;
      int count;
      fixedSkus.TryGetValue(sku, out count);
      fixedSkus[sku] = count + kvp.Value;
    }
    data.purchasedSkus = fixedSkus;
  }

  // A save is never loaded in the middle of free spins: a free-spin multiplier choice left in the save is dropped.
  public static void ResetFreeSpins(PersistedData data)
  {
    if (data.genericKeyValueCollection == null)
      return;

    data.genericKeyValueCollection.Remove(PersistedDataChangeInfoCustomFreeSpinsMultiplier.STARTING_OPTION_KEY);
    data.genericKeyValueCollection.Remove(PersistedDataChangeInfoCustomFreeSpinsMultiplier.BETWEEN_SPINS_OPTION_KEY);
  }
}
