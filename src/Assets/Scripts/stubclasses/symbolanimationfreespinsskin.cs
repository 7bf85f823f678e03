/*
 * Switches a symbol between a normal skin and a free-spins skin. It tracks free-spins mode through
 * the slot machine's start and end callbacks, but changes the visible skin only when the symbol is
 * attached or plays. A symbol already on screen therefore keeps its skin until one of those
 * happens. Other components read _active to pick matching art.
 */
using UnityEngine;

public class SymbolAnimationFreeSpinsSkin : MonoBehaviour 
{
	public Transform _normalSkin;
	public Transform _freeSpinsSkin;

	public bool _active { get; private set; }
	public Transform _activeSkin { get; private set; }
	public SpriteRenderer _activeSkinSR { get; private set; }

	public SpriteRenderer _normalSkinSR { get; private set; }
	public SpriteRenderer _freeSpinsSkinSR { get; private set; }

	private SymbolAnimation _symbolAnimation;
	private SlotMachineModel _slotMachineModel;
	private SlotMachine _slotMachine;
	
	private void Awake()
	{
		_slotMachineModel = SlotMachine.instance._model;
		_slotMachine = SlotMachine.instance;
		_slotMachine.AddStartFreeSpinsCallback(OnStartFreeSpins);
		_slotMachine.OnEndFreeSpins += OnEndFreeSpins;
		_symbolAnimation = GetComponent<SymbolAnimation>();
		if(_symbolAnimation != null)
		{
			_symbolAnimation.OnAttach += OnAttach;
			_symbolAnimation.OnPlay += OnPlay;
		}
		// _activeSkinSR stays null until the first ApplySkin, while _activeSkin starts as the
		// normal skin.
		_activeSkin = _normalSkin;
		// Both skin transforms must be assigned, because their renderers are read here without
		// checks.
		_normalSkinSR = _normalSkin.GetComponent<SpriteRenderer>();
		_freeSpinsSkinSR = _freeSpinsSkin.GetComponent<SpriteRenderer>();
	}
	
	private void OnDestroy()
	{
		_slotMachine.OnStartFreeSpins -= OnStartFreeSpins;
		_slotMachine.OnEndFreeSpins -= OnEndFreeSpins;
	}
	
	private void OnStartFreeSpins(int numSpins)
	{
		_active = true;
	}
	
	private void OnEndFreeSpins(double freeSpinPayout)
	{
		_active = false;
	}
	
	private void OnAttach(SymbolAnimation anim, SlotReelSymbol symbol)
	{
		ApplySkin();
	}
	
	private void OnPlay(SymbolAnimation anim, PaylineController.PaylineAnimationState state)
	{
		ApplySkin();
	}
	
	/// <summary>
	/// The null checks guard only the SetActive calls; the active-skin properties are set
	/// regardless, so a missing skin leaves _activeSkin null.
	/// </summary>
	private void ApplySkin()
	{
		if(_active)
		{
			if(_normalSkin != null)
			{
				_normalSkin.gameObject.SetActive(false);
			}
			if(_freeSpinsSkin != null)
			{
				_freeSpinsSkin.gameObject.SetActive(true);
			}
			_activeSkin = _freeSpinsSkin;
			_activeSkinSR = _freeSpinsSkinSR;
		}
		else
		{
			if(_normalSkin != null)
			{
				_normalSkin.gameObject.SetActive(true);
			}
			if(_freeSpinsSkin != null)
			{
				_freeSpinsSkin.gameObject.SetActive(false);
			}
			_activeSkin = _normalSkin;
			_activeSkinSR = _normalSkinSR;
		}
	}
}
