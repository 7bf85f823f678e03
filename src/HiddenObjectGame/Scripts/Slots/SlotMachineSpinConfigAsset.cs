/*
 * Stores spin tuning as an editor-creatable asset, pairing each setting with a same-named override
 * flag.
 */
using JsonFx.Json;
using UnityEngine;

[CreateAssetMenu()]
public class SlotMachineSpinConfigAsset : ScriptableObject
{
    public SlotMachineSpinConfig _config = new SlotMachineSpinConfig();
    public SlotMachineSpinConfigOverrides _overrides = new SlotMachineSpinConfigOverrides();
}
