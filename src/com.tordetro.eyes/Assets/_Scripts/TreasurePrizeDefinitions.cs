/*
 * Builds a lookup from prize type to its configured TreasurePrize, and registers itself as the
 * shared instance when LoadPrizes runs. Entries from the _prizeDefinitions array are added first.
 * Child TreasurePrize components, inactive ones included, only fill in types that are still
 * missing.
 */
using UnityEngine;
using System.Collections.Generic;

public class TreasurePrizeDefinitions : MonoBehaviour {
    public static TreasurePrizeDefinitions instance;

	public TreasurePrize[] _prizeDefinitions;
	public Dictionary<TreasurePrizeType, TreasurePrize> _prizeDict
					= new Dictionary<TreasurePrizeType, TreasurePrize>();

	public void LoadPrizes() {
		TreasurePrizeDefinitions.instance = this;
		{
			for (int i = 0, count = _prizeDefinitions.Length; i < count; ++i) {
				TreasurePrize prizeInfo = _prizeDefinitions[i];
				// Dictionary.Add throws if the array holds two prizes of the same type.
				_prizeDict.Add(prizeInfo._type, prizeInfo);
			}
		}
		{
			TreasurePrize[] treasurePrizes = GetComponentsInChildren<TreasurePrize>(true);
			for (int i = 0, count = treasurePrizes.Length; i < count; ++i) {
				TreasurePrize treasurePrizeReward = treasurePrizes[i];
				// Array entries take precedence, so a child whose type is already present is
				// skipped.
				if (!_prizeDict.ContainsKey(treasurePrizeReward._type)) {
					_prizeDict.Add(treasurePrizeReward._type, treasurePrizeReward);
				}
			}
		}

		FC.Debug.Log("loaded " + _prizeDict.Count + " prizes");
	}
}
