/*
 * Resolves a payline by finding the first run of at least three consecutive equal symbols anywhere
 * along it, rather than only from the leftmost position.
 */
using System;

public class SlotMachineSpinResolverAnywhereMatchingModel : SlotMachineSpinResolverModel
{
		#region Constructor
		public SlotMachineSpinResolverAnywhereMatchingModel( Brain brain ) : base( brain )
		{
		}
		#endregion
		
		#region Functions
		protected PaylineResult GetPayoutForPayline( ProcessPaylineData data )
		{
			SymbolValue[] symbols = data._symbols;
			int[] positions = data._positions;
			
			SymbolValue firstSymbol = symbols[0];
			int matchCount = 1;
			
			for ( int i = 1; i < symbols.Length; ++i )
			{
				// A later symbol extends the run only if it equals the run's first symbol, appears
				// in _symbolsForMatchInARow and is not None.
				if ( symbols[i] == firstSymbol && _symbolsForMatchInARow.Contains( symbols[i] ) && symbols[i] != SymbolValue.None )
				{
					matchCount++;
				}
				else
				{
					// The run ended just before i, so it started at i - matchCount; for A,B,B,B,C
					// this happens at i = 4 and gives start 1.
					if ( matchCount >= 3 )
					{
						return new PaylineResult( _slotMachineModel, PaylineResultMatchType.InARow, firstSymbol, matchCount, false, string.Empty, i - matchCount, 1 ) { _symbolPositions = positions };
                    }
					matchCount = 1;
                    firstSymbol = symbols[i];
                }
			}
			// Handles a run reaching the last position, which the loop never closes.
			if ( matchCount >= 3 )
			{
				return new PaylineResult( _slotMachineModel, PaylineResultMatchType.InARow, firstSymbol, matchCount, false, string.Empty, symbols.Length - matchCount, 1 ) { _symbolPositions = positions };
			}
			return new PaylineResult( _slotMachineModel );
		}
		#endregion
}
