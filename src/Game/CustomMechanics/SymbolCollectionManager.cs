/*
 * Scene holder for the symbol collection model: InitModel must run before Start, because Start
 * calls into the model that InitModel builds from the slot machine and Brain.
 */
using UnityEngine;

public class SymbolCollectionManager : MonoBehaviour {
  [HideInInspector]
  public SlotMachine _slotMachine;
  public Symbol _starSymbol;
  public Symbol _tourneySymbol;
  public Symbol _jackpotSymbol;

  public SymbolCollectionManagerModel _model;

  public void InitModel(SlotMachine slotMachine) {
    _slotMachine = slotMachine;
    _model = new SymbolCollectionManagerModel(this, Brain.instance, _slotMachine);
  }

  void Start() {
    _model.Start();
  }
}
