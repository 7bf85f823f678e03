/*
 * Assigns one unique mask id to every FCSymbolMask in _masks, either given directly or derived
 * from a reel id; a null array is ignored.
 */
using UnityEngine;

public class MaskedAnimation : MonoBehaviour {

    public FCSymbolMask[] _masks;

    public void SetMaskIdToReel(int _reelId) {
        int id = FCSymbolMask.GetMaskIdForReel(_reelId);
        SetMaskId(id);
    }
    
    public void SetMaskId(int uniqueMaskId) {
        if (_masks == null)
            return;

        foreach (var mask in _masks) {
            mask.SetUniqueId(uniqueMaskId);
        }
    }
}
