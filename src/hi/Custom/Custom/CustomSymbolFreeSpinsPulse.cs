/*
 * Adds presentation to the free-spin trigger computed by CustomSymbolFreeSpins. A land sound plays
 * when a reel with a recorded cell stops. While reel stopping blocks, a pulse sound plays and the
 * trigger symbol pops on every recorded reel, one row at a time from the top. Popped symbols are
 * moved to the overlay layer and pushed along z, and the payout event puts them back on their
 * layer and at their original positions.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;

public class CustomSymbolFreeSpinsPulse : MonoBehaviour
{
    public FCSoundClip _landSound;
    public FCSoundClip _pulseSound;
	
    private CustomSymbolFreeSpins _symbolFreeSpins;
    private SlotMachine _slotMachine;

	private SymbolValue _symbol;
	/// <summary>
	/// Duration of each half of the pop. A full pop takes twice this, and each row that pops waits
	/// this long before the next row starts.
	/// </summary>
	private float _animationLength = 0.15f;
	private List<int> _winningReels = new List<int>();
	/// <summary>
	/// Each popped symbol paired with the local position it had before being pushed, so OnPayout
	/// can put it back.
	/// </summary>
	private List<KeyValuePair<SlotReelSymbol, Vector3>> _animatedSymbols = new List<KeyValuePair<SlotReelSymbol, Vector3>>();

    private void Awake()
    {
        _slotMachine = SlotMachine.instance;
        _symbolFreeSpins = _slotMachine._model.GetCustomMechanics<CustomSymbolFreeSpins>();
        // Returning before subscribing means none of the handlers run when the mechanic is
        // missing.
        if( _symbolFreeSpins == null ) { FC.Debug.LogError( "Custom symbol free spin mechanic not found." ); return; }
		
		_symbol = _symbolFreeSpins._symbol;
		
        _slotMachine.OnReelStop += OnReelStop;
        _slotMachine.OnReelsStopBlocking += OnReelsStopBlocking;
        _slotMachine.OnPayout += OnPayout;
    }

    private void OnReelStop( int reelId )
    {
        // _reelPositions holds one entry per recorded cell, so Contains matches a reel however
        // many of its cells were recorded.
        if( _symbolFreeSpins._reelPositions.Contains( reelId ) && _landSound._audioClip != null )
        {
            AudioPlayer.instance.PlaySoundEffect( _landSound, 0f, 1f, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important, 0f );
        }
    }

    private IEnumerator OnReelsStopBlocking()
    {
		// Distinct reel ids of the trigger, rebuilt every time the reels stop.
		_winningReels.Clear();
		if( _symbolFreeSpins._triggered )
		{
			for( int x = 0; x < _symbolFreeSpins._reelPositions.Count; x++ )
			{
				if( !_winningReels.Contains( _symbolFreeSpins._reelPositions[ x ] ) )
				{
					_winningReels.Add( _symbolFreeSpins._reelPositions[ x ] );
				}
			}
			
            if( _pulseSound._audioClip != null )
            {
                AudioPlayer.instance.PlaySoundEffect( _pulseSound, 0f, 1f, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important, 0f );
            }

			// The row count is taken from reel 0 and used for all reels.
			int numSymbolsPerReel = _slotMachine._reels[ 0 ]._symbolsFromTopToBottom.Length;
			for( int row = 0; row < numSymbolsPerReel; row++ )
			{
				bool animatingThisRow = false;
				for( int reelIndex = 0; reelIndex < _winningReels.Count; reelIndex++ )
				{
					int reelId = _winningReels[ reelIndex ];
					SlotReelSymbol symbol = _slotMachine._reels[ reelId ]._symbolsFromTopToBottom[ row ];
					// Cells are matched by the live symbol value on each reel, not by the recorded
					// row positions.
					if( symbol._symbolValue == _symbol )
					{
						animatingThisRow = true;
						HelperMethods.ChangeLayer( symbol.gameObject, Layers.reelsOverlay );
						Vector3 originalPos = symbol._t.localPosition;
						// Moves the symbol by -170 on its local z axis; the position saved just
						// above lets ResetSymbol undo this.
						symbol._t.Translate( 0f, 0f, -170f );
						HOTween.To( symbol._t, _animationLength, new TweenParms().Prop( "localScale", new Vector3( 1.5f, 1.5f, 1.5f ) ).Ease( EaseType.EaseOutQuint ) );
						// The shrink back to scale 1 is delayed by one duration, so it starts as
						// the grow ends. ResetSymbol does not touch scale.
						HOTween.To( symbol._t, _animationLength, new TweenParms().Prop( "localScale", new Vector3( 1f, 1f, 1f ) ).Ease( EaseType.EaseInQuint ).Delay( _animationLength ) );
						_animatedSymbols.Add( new KeyValuePair<SlotReelSymbol, Vector3>( symbol, originalPos ) );
					}
				}
				
				if( animatingThisRow )
				{
					// Waiting only after rows that popped makes successive rows pulse in sequence,
					// 0.15 seconds apart.
					yield return new WaitForSeconds( _animationLength );
				}
			}
		}
    }

    private void ResetSymbol( SlotReelSymbol symbol, Vector3 originalPosition )
    {
        HelperMethods.ChangeLayer( symbol.gameObject, Layers.symbols );
        symbol._t.localPosition = originalPosition;
    }

    private void OnPayout()
    {
        if( _animatedSymbols.Count > 0 )
        {
            for( int i = 0; i < _animatedSymbols.Count; i++ )
            {
                ResetSymbol(_animatedSymbols[i].Key, _animatedSymbols[i].Value);
            }
            // Cleared so that the next spin's pops are tracked from an empty list.
            _animatedSymbols.Clear();
        }
    }

    private void OnDestroy()
    {
        _slotMachine.OnReelStop -= OnReelStop;
        _slotMachine.OnReelsStopBlocking -= OnReelsStopBlocking;
        _slotMachine.OnPayout -= OnPayout;
    }
}
