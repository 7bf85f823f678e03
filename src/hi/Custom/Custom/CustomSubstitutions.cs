/*
 * Replaces the spin resolver's substitution rules at startup with four fixed entries for Mid2
 * through Mid5. Each entry lists the other three symbols in its exception set. The Mid3, Mid4 and
 * Mid5 entries also carry a reel list holding only reel 1, while the Mid2 entry sets no reel list.
 */
using UnityEngine;
using FC.Architecture;

public class CustomSubstitutions : CustomMechanics
{
    protected override void Init()
    {
        FC.Debug.LogError("CustomSubstitutions");
        SlotMachineSpinResolverModel.SubstitutionData data = new SlotMachineSpinResolverModel.SubstitutionData();
        SlotMachineSpinResolverModel.SubstitutionInfo info = new SlotMachineSpinResolverModel.SubstitutionInfo();

        info._symbol = SymbolValue.Mid2;
        info._except = new System.Collections.Generic.HashSet<SymbolValue>() { SymbolValue.Mid3, SymbolValue.Mid4, SymbolValue.Mid5 };
        data.Add(info);
        info = new SlotMachineSpinResolverModel.SubstitutionInfo();
        info._symbol = SymbolValue.Mid3;
        info._except = new System.Collections.Generic.HashSet<SymbolValue>() { SymbolValue.Mid2, SymbolValue.Mid4, SymbolValue.Mid5 };
        info._reels = new System.Collections.Generic.List<int>() { 1 };
        data.Add(info);
        info = new SlotMachineSpinResolverModel.SubstitutionInfo();
        info._symbol = SymbolValue.Mid4;
        info._except = new System.Collections.Generic.HashSet<SymbolValue>() { SymbolValue.Mid2, SymbolValue.Mid3, SymbolValue.Mid5 };
        info._reels = new System.Collections.Generic.List<int>() { 1 };
        data.Add(info);
        info = new SlotMachineSpinResolverModel.SubstitutionInfo();
        info._symbol = SymbolValue.Mid5;
        info._except = new System.Collections.Generic.HashSet<SymbolValue>() { SymbolValue.Mid2, SymbolValue.Mid3, SymbolValue.Mid4 };
        info._reels = new System.Collections.Generic.List<int>() { 1 };
        data.Add(info);

        // The list is cleared first, so only these four entries remain and any rules already
        // present are dropped.
        _model._spinResolver._substitutionData._symbols.Clear();
        _model._spinResolver._substitutionData._symbols.AddRange(data._symbols);
    }
}
