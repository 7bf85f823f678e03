/*
 * Swaps configured source symbols for randomly drawn targets. Text data is parsed into a weighted
 * bag of targets for each source symbol. Before each final board is generated, one target is drawn
 * for every source and stored. Each special-symbol request from the model is then rewritten
 * through that stored mapping.
 */
using UnityEngine;
using FC.Architecture;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using URandom;

public class CustomSymbolReplacement : CustomMechanics
{
	public TextAsset _SymbolReplacementData;
	
	private Dictionary<SymbolValue,SymbolValue> _overrideSymbols;
	private Dictionary<SymbolValue, ShuffleBagCollection<SymbolValue>> _shuffleBags;
	
	protected override void Init ()
	{
		InitData(_SymbolReplacementData.text);
        _model.OnBeforeFinalBoardGeneration += ModelOnBoardGeneration;
        _model.OnReelSpecialSymbol += OnReelSpecialSymbol;
	}

    public override void Unload()
    {
        _model.OnBeforeFinalBoardGeneration -= ModelOnBoardGeneration;
        _model.OnReelSpecialSymbol -= OnReelSpecialSymbol;
    }

    private void OnReelSpecialSymbol(ref SymbolValue value)
    {
        value = GetReplacement(value);
    }

    private void ModelOnBoardGeneration()
	{
        GenerateNewMysts();
	}
	
	/// <summary>
	/// Expects word tokens in groups of three: source name, target name and a whole-number weight.
	/// For example, tokens S T1 3 S T2 1 give source S a bag holding T1 with weight 3 and T2 with
	/// weight 1. Only runs of word characters are captured, so any other character separates
	/// tokens. A trailing group of fewer than three tokens is ignored, and a non-numeric weight
	/// makes int.Parse throw. A source that appears again adds entries to its existing bag.
	/// </summary>
	public void InitData(string data)
	{
        _overrideSymbols = new Dictionary<SymbolValue, SymbolValue>();
        _shuffleBags = new Dictionary<SymbolValue, ShuffleBagCollection<SymbolValue>>();
		
		int tripleIndex = 0;
		string[] matchTriple = new string[3];
		MatchCollection matches = Regex.Matches(data, @"(\w+)(?:[\t\n\r]*)");
		foreach(Match match in matches)
		{
			matchTriple[tripleIndex] = match.Groups[1].Value;
			tripleIndex++;
			
			if(tripleIndex == 3)
			{
				tripleIndex = 0;
				
				SymbolValue sourceSymbol = SlotMachineSpinResolverModel.StringToSymbolValue( matchTriple[0] );
				SymbolValue targetSymbol = SlotMachineSpinResolverModel.StringToSymbolValue( matchTriple[1] );
				int probability = int.Parse(matchTriple[2]);
				
				// Initialize shuffle bags (initially with no entries)
				if(!_shuffleBags.ContainsKey(sourceSymbol))
				{
					_shuffleBags.Add( sourceSymbol, new ShuffleBagCollection<SymbolValue>( Brain.instance._rnd._rand ) );
					// Until GenerateNewMysts first runs, every source maps to None.
					_overrideSymbols.Add(sourceSymbol, SymbolValue.None);
				}
				
				_shuffleBags[sourceSymbol].Add( targetSymbol, probability );
			}
		}
	}
	
	public void GenerateNewMysts()
	{
		// Generate target symbols.
		foreach(KeyValuePair<SymbolValue, ShuffleBagCollection<SymbolValue>> pair in _shuffleBags)
		{
			// One draw per source for each board, stored until the next board replaces it.
			SymbolValue symbol = pair.Value.Next();
			_overrideSymbols[pair.Key] = symbol;
		}
		
		// Loop targets to check for cases where A -> B and B -> C (resulting in just A -> C).
		foreach(KeyValuePair<SymbolValue, ShuffleBagCollection<SymbolValue>> pair in _shuffleBags)
		{
			// Each key is rewritten at most once, through the mapping as it stands at that moment:
			// if A draws B and B draws C, A becomes C.
			if(_overrideSymbols.ContainsKey(_overrideSymbols[pair.Key]))
			{
				_overrideSymbols[pair.Key] = _overrideSymbols[_overrideSymbols[pair.Key]];
			}
		}
	}
	
	private SymbolValue GetReplacement(SymbolValue old)
	{	
		if(_overrideSymbols.ContainsKey(old))
		{
			return _overrideSymbols[old];
		}
		
		// A symbol that is not a configured source is logged and returned unchanged.
		FC.Debug.LogError("CustomSymbolReplacement.GetReplacement: No Replacement found for " + old);
		
		return old;
	}
}
