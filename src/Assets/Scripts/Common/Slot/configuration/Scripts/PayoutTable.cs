/*
 * Holds a flat list of payout entries, each keyed by a source that is a single symbol, a named
 * symbol group or a named combination, plus a payout array and a detection mode. Lookups filter
 * the list by source type and symbol or name and return the first match from List.Find, or null
 * when none matches. Payout arrays are indexed by count minus one, so index 0 is the payout for a
 * count of one.
 */
using System.Collections.Generic;
using UnityEngine;

public class PayoutTable
{
	#region MemberVariables
	public List< Entry > _payOuts = new List< Entry >();
	#endregion

	#region Functions
	public Entry GetPayout( SymbolValue sv )
	{
		return _payOuts.Find( ( a ) =>
		{
			return a._source._type == Source.Type.SymbolValue && a._source._symbol == sv;
		} );
	}

	public Entry GetPayoutWithDetectionMode( SymbolValue sv, DetectionMode mode )
	{
		return _payOuts.Find( ( a ) =>
		{
			return a._source._type == Source.Type.SymbolValue && a._source._symbol == sv && a._detectionMode == mode;
		} );
	}

	/// <summary>
	/// Only symbol-value entries with the given mode are compared, reading each one's payout at
	/// count - 1 (count 3 reads _payouts[2]). The strict greater-than keeps the earliest entry on
	/// ties, and because maxWin starts at 0 an entry paying zero or less is never picked, so the
	/// result is null when nothing pays above zero.
	/// </summary>
	public Entry GetHighestPayoutWithDetectionMode( int count, DetectionMode mode )
	{
		float maxWin = 0.0f;
		Entry entry = null;
		for ( int i = 0; i < _payOuts.Count; i++ )
		{
			Entry currEntry = _payOuts[i];
			if ( currEntry._detectionMode == mode )
			{
				if ( currEntry._source._type == Source.Type.SymbolValue )
				{
					if ( currEntry._payouts.Length > count - 1 && count > 0 )
					{
						float win = currEntry._payouts[count - 1];
						if ( win > maxWin )
						{
							maxWin = win;
							entry = currEntry;
						}
					}
				}
			}
		}

		return entry;
	}

	public bool ContainsPayout( SymbolValue sv )
	{
		return GetPayout( sv ) != null;
	}

	public Entry GetPayoutForGroup( string groupName )
	{
		return _payOuts.Find( ( a ) =>
		{
			return a._source._type == Source.Type.SymbolsGroup && a._source._name == groupName;
		} );
	}

	public List< Entry > GetGroupPayouts()
	{
		List< Entry > res = new List< Entry >();
		foreach (Entry p in _payOuts)
		{
			if ( p._source._type == Source.Type.SymbolsGroup )
			{
				res.Add( p );
			}
		}

		return res;
	}

	public Entry GetPayoutForCombination( string name )
	{
		return _payOuts.Find( ( a ) =>
		{
			return a._source._type == Source.Type.Combination && a._source._name == name;
		} );
	}

	public bool ContainsPayoutForGroup( string groupName )
	{
		return GetPayoutForGroup( groupName ) != null;
	}
	#endregion

	public class Source
	{
		public enum Type
		{
			SymbolValue,
			SymbolsGroup,
			Combination
		}
		
		public Type _type;
		public SymbolValue _symbol;
		public string _name = string.Empty;    // don't assign to null
		public List< SymbolValue > _symbols;

		#region Static
		/// <summary>
		/// The symbol's ToString() becomes the name, so symbol sources also carry a non-empty
		/// _name.
		/// </summary>
		public static Source CreateSymbol( SymbolValue symbol )
		{
			Source source = new Source
			{
				_symbol = symbol,
				_type = Type.SymbolValue,
				_name = symbol.ToString()
			};
			return source;
		}

		/// <summary>
		/// The group's _symbol is taken from the first list element; an empty list only logs an
		/// error and leaves _symbol at its default.
		/// </summary>
		public static Source CreateGroup( string name, List<SymbolValue> sy )
		{
			Source source = new Source
			{
				_type = Type.SymbolsGroup,
				_name = name,
				_symbols = sy
			};

			if ( sy.Count > 0 )
			{
				source._symbol = sy[0];
			}
			else
			{
				FC.Debug.LogError( "Bad symbol list for group: " + name );
			}
			
			return source;
		}

		public static Source CreateCombination( string name, SymbolValue winSymbol )
		{
			Source source = new Source
			{
				_type = Type.Combination,
				_name = name,
				_symbol = winSymbol
			};

			return source;
		}
		#endregion
	}

	public enum DetectionMode
	{
		OnLeft,
		OnAny
	}

	public class Entry
	{
		public Source _source;
		public float[] _payouts;
		public DetectionMode _detectionMode;

		#region Functions
		/// <summary>
		/// Maps counts 1..Length onto indices 0..Length-1 and returns 0 for a null array or an
		/// out-of-range count; with payouts {0, 5, 20}, count 3 gives 20 and count 4 gives 0.
		/// </summary>
		public float GetPayout( int count )
		{
			if ( _payouts == null )
				return 0;
			if ( count > 0 && count - 1 < _payouts.Length )
			{
				return _payouts[count - 1];
			}

			return 0;
		}
		#endregion
	}
}
