/*
 * Base for slot machine mechanics configured through JSON. Init(Brain) stores the brain, through
 * which _model reaches the slot machine model, and then calls the overridable Init hook.
 * Subclasses subscribe to model events in that hook and undo the subscriptions in Unload.
 */
using JsonFx.Json;
using UnityEngine;

[JsonSerializationMode(JsonSerializationModes.SimpleStruct)]
public class CustomMechanics : FCMonoBehaviour
{
    [JsonSerialize]
    public int executionOrder;
    [Multiline]
    public string devNotes = string.Empty;

    protected Brain _brain {get; private set;}
    protected SlotMachineModel _model {get {return _brain._slotMachineModel;}}

    public void Init(Brain brain)
    {
        _brain = brain;
        Init();
    }

    protected virtual void Init() {}
    public virtual void LateInit() {}
    public virtual void Unload() {}
    public virtual string RewardLiteral() {return string.Empty;}
}
