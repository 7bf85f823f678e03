/*
 * Builds one page of the paytable screen by showing one of several layout objects set up in the
 * Inspector, each a serializable nested class that holds its own UI references. SetData records
 * the owning Paytable, turns on the layout whose _layout tag equals the requested Layout, hands it
 * a loosely typed argument array, and hides every other listed layout. SetCaption stores the
 * caption and details text and forwards them to the current layout, so it reaches a layout only
 * after SetData has chosen one. Most layouts fill their content by cloning a PaytableSymbol or
 * PaytablePayline prefab under their root transforms, and some use the static GenerateBodyText and
 * GenerateSubcaptionText helpers for their text.
 */
using UnityEngine;
using System.Collections.Generic;
using ZENLANIX;
using UnityEngine.UI;

public class PaytablePage : MonoBehaviour 
{
	/// <summary>
	/// Base of every layout. _layout is the tag that PaytablePage.SetData compares with the
	/// requested Layout, and _t is the object it shows or hides. The base SetData and SetCaption do
	/// nothing, so a layout that does not override them ignores its data or caption.
	/// </summary>
	[System.Serializable]
	public class BaseLayout
	{
		public Layout 		_layout;
		/// <summary>
		/// A layout whose _t is left null is skipped by both Awake and PaytablePage.SetData, so it
		/// can never become the current layout.
		/// </summary>
		public Transform 	_t;

		public virtual void SetData(PaytablePage page, params object[] data)
		{
		}

		public virtual void SetCaption(string caption, string details = "")
		{
		}
	}

	[System.Serializable]
	public class LayoutSymbols : BaseLayout
	{
		public Transform 	_root;
		public TextBoxProxy _caption;

		/// <summary>
		/// Expects exactly two arguments, a List&lt;Symbol&gt; and then the PaytableSymbol prefab.
		/// A wrong count logs "Wrong arguments." and a wrong type logs and returns before anything
		/// is cloned.
		/// </summary>
		public override void SetData(PaytablePage page, params object[] data)
		{
			// Symbol List
			if (data != null && data.Length == 2)
			{
				List<Symbol> symbols   	 = data[0] as List<Symbol>;
				PaytableSymbol prefab 	 = data[1] as PaytableSymbol;

				if (symbols == null || prefab == null)
				{
					FC.Debug.LogError("Wrong argument type.");
					return;
				}

				foreach (Symbol symbol in symbols)
				{
					// Symbols valued None get no tile, so a list of five with one None produces
					// four clones.
					if (symbol._value == SymbolValue.None)
						continue;

					// SetParent with false keeps the clone's local values, so scale and position
					// are then reset to give each clone unit scale and zero offset inside _root.
					PaytableSymbol s = Instantiate(prefab) as PaytableSymbol;
					s.transform.SetParent(_root, false);
					s.transform.localScale 		= Vector3.one;
					s.transform.localPosition 	= Vector3.zero;			
					s.LoadSymbol(symbol, true, false, true, false, false);
				}
			}
			else
			{
				FC.Debug.LogError("Wrong arguments.");
			}
		}

		/// <summary>
		/// Only the details string is written to this layout's caption box. The caption argument is
		/// not used here.
		/// </summary>
		public override void SetCaption(string caption, string details = "")
		{
			if (_caption != null)
			{
				_caption.text = details;
			}
		}

	}

	[System.Serializable]
	public class LayoutSymbolsGroup : BaseLayout
	{
		public Transform 	_root;
		public Transform 	_groupRoot;
		public TextBoxProxy _caption;

		/// <summary>
		/// Takes three arguments: the symbol list, the prefab and a PayoutTable.Entry. It clones
		/// one tile per symbol that is not None under _root, the same way LayoutSymbols does.
		/// </summary>
		public override void SetData(PaytablePage page, params object[] data)
		{
			// Symbol List
			if (data != null && data.Length == 3)
			{
				List<Symbol> symbols   	 	= data[0] as List<Symbol>;
				PaytableSymbol	prefab 	 	= data[1] as PaytableSymbol;
				PayoutTable.Entry entry 	= data[2] as PayoutTable.Entry;

				if (symbols == null || prefab == null || entry == null)
				{
					FC.Debug.LogError("Wrong argument type.");
					return;
				}

				foreach (Symbol symbol in symbols)
				{
					if (symbol._value == SymbolValue.None)
						continue;
					
					PaytableSymbol s = Instantiate(prefab) as PaytableSymbol;
					s.transform.SetParent(_root, false);
					s.transform.localScale 		= Vector3.one;
					s.transform.localPosition 	= Vector3.zero;			
					s.LoadSymbol(symbol, true, false, true, false, false);
				}

				// One extra clone under _groupRoot shows the group prize through LoadGroup with
				// the entry. It is created even when every symbol in the list was None.
				PaytableSymbol ss 	   = Instantiate(prefab) as PaytableSymbol;
				ss.transform.SetParent(_groupRoot, false);
				ss.transform.localScale 	= Vector3.one;
				ss.transform.localPosition 	= Vector3.zero;			
				ss.LoadGroup(entry, true, false, true, false, false);
			}
			else
			{
				FC.Debug.LogError("Wrong arguments.");
			}
		}

		public override void SetCaption(string caption, string details = "")
		{
			if (_caption != null)
			{
				_caption.text = details;
			}
		}
	}

	[System.Serializable]
	public class LayoutCustomPage : BaseLayout
	{
		public Transform 		_root;
		public Image 			_image;
		public Button 			_closeButton;

		/// <summary>
		/// Takes a single Paytable.CustomPageInfo and shows its sprite. The close button is wired
		/// before the image is set.
		/// </summary>
		public override void SetData(PaytablePage page, params object[] data)
		{
			if (data != null && data.Length == 1)
			{
				Paytable.CustomPageInfo info = data[0] as Paytable.CustomPageInfo;

				if (info == null)
				{
					FC.Debug.LogError("Wrong argument type.");
					return;
				}

				// page._paytable is assigned at the start of PaytablePage.SetData, before this
				// layout's SetData is called, so the handler belongs to the paytable passed in
				// that call.
				if (_closeButton != null)
					_closeButton.onClick.AddListener(page._paytable.CloseButtonOnClick);

				SetImage(info._sprite);
			}
			else
			{
				FC.Debug.LogError("Wrong arguments.");
			}
		}

		public void SetImage(Sprite sprite)
		{
			if (_image != null)
			{
				_image.sprite = sprite;
			}
		}
	}

	[System.Serializable]
	public class LayoutTallSymbols : BaseLayout
	{
		public Transform 	_root;
		public TextBoxProxy _caption;

		/// <summary>
		/// Same argument contract as LayoutSymbols. This class also backs _layoutTallSymbolsFull,
		/// and the two instances differ only by their _layout tag and their Inspector references.
		/// </summary>
		public override void SetData(PaytablePage page, params object[] data)
		{
			// Symbol List
			if (data != null && data.Length == 2)
			{
				List<Symbol> symbols   	 = data[0] as List<Symbol>;
				PaytableSymbol prefab 	 = data[1] as PaytableSymbol;

				if (symbols == null || prefab == null)
				{
					FC.Debug.LogError("Wrong argument type.");
					return;
				}

				// Unlike LayoutSymbols, symbols valued None are not skipped here, so every entry
				// in the list gets a tile.
				foreach (Symbol symbol in symbols)
				{
					PaytableSymbol s = Instantiate(prefab) as PaytableSymbol;
					s.transform.SetParent(_root, false);
					s.transform.localScale 		= Vector3.one;
					s.transform.localPosition 	= Vector3.zero;			
					s.LoadSymbol(symbol, true, false, true, false, false);
				}
			}
			else
			{
				FC.Debug.LogError("Wrong arguments.");
			}
		}

		public override void SetCaption(string caption, string details = "")
		{
			if (_caption != null)
			{
				_caption.text = details;
			}
		}

	}

	[System.Serializable]
	public class LayoutTallSymbolAndSymbols : BaseLayout
	{
		public Transform 	_root;

		public override void SetData(PaytablePage page, params object[] data)
		{
			// Symbol List
			if (data == null || data.Length != 2)
			{
				FC.Debug.LogError("Wrong arguments.");
			}
		}
	}	

	[System.Serializable]
	public class LayoutSymbolWithDescription : BaseLayout
	{
		public Transform 	_root;
		public Transform 	_pos;
		public TextBoxProxy _caption;
		public TextBoxProxy _text;

		/// <summary>
		/// Takes three arguments: a Symbol, the prefab and that symbol's PaytableHints. Only the
		/// symbol and the prefab are type-checked before use.
		/// </summary>
		public override void SetData(PaytablePage page, params object[] data)
		{
			// Symbol + Text
			if (data != null && data.Length == 3)
			{
				Symbol symbol = data[0] as Symbol;
				PaytableSymbol prefab = data[1] as PaytableSymbol;
				Symbol.PaytableHints hints = data[2] as Symbol.PaytableHints;

				if (symbol == null || prefab == null)
				{
					FC.Debug.LogError("Wrong argument type.");
					return;
				}
				
				PaytableSymbol s = Instantiate(prefab) as PaytableSymbol;
				s.transform.SetParent(_root, false);
				s.transform.localScale 		= Vector3.one;
				s.transform.localPosition 	= Vector3.zero;

				// show_payouts starts true only for non-special symbols. Each later check can only
				// switch it on, never off. For example, a special symbol gets payouts shown if its
				// hints list custom payouts, if the spin resolver's payout table has an entry for
				// its value, or, for Hi_Scatter, if CustomScatterPayout mechanics exist.
				bool show_payouts = !Symbol.IsSpecialSymbol(symbol._value);
				
				// in cases where special symbol values paysout
				if (hints._customPayouts != null && hints._customPayouts.Length > 0)
					show_payouts = true;
				
				// in cases where special symbol values paysout
				if (SlotMachine.instance._model._spinResolver._payoutTable.ContainsPayout(symbol._value))
					show_payouts = true;

				// based on model paytable 
				if (symbol._value == SymbolValue.Hi_Scatter)
				{
					CustomScatterPayout payoutMechanics = SlotMachine.instance._model.GetCustomMechanics<CustomScatterPayout>();
					
					if (payoutMechanics != null)
						show_payouts = true;
				}

				// The same show_payouts decision goes into two of LoadSymbol's flags.
				s.LoadSymbol(symbol, false, false, show_payouts, true, show_payouts);

				if (_text != null)
				{
					_text.text = GenerateBodyText(symbol, hints);
				}

				if (_caption != null)
				{
					// The caption object is hidden when the subcaption equals string.Empty and
					// shown with the text otherwise, so symbols without caption details leave no
					// empty box.
					string s_caption = GenerateSubcaptionText(hints);

					if (s_caption != string.Empty)
					{
						_caption.gameObject.SetActive(true);
						_caption.text = s_caption;
					}
					else
					{
						_caption.gameObject.SetActive(false);
					}
				}
			}
			else
			{
				FC.Debug.LogError("Wrong arguments.");
			}
		}
	}	

	[System.Serializable]
	public class LayoutTallSymbolWithDescription : BaseLayout
	{
		public Transform 	_root;
		public Transform 	_pos;
		public TextBoxProxy _caption;
		public TextBoxProxy _text;

		/// <summary>
		/// Two arguments, a Symbol and the prefab. The tile is loaded with every LoadSymbol flag
		/// false.
		/// </summary>
		public override void SetData(PaytablePage page, params object[] data)
		{
			// Symbol + Text
			if (data != null && data.Length == 2)
			{
				Symbol symbol = data[0] as Symbol;
				PaytableSymbol prefab = data[1] as PaytableSymbol;

				if (symbol == null || prefab == null)
				{
					FC.Debug.LogError("Wrong argument type.");
					return;
				}
				
				PaytableSymbol s = Instantiate(prefab) as PaytableSymbol;
				s.transform.SetParent(_root, false);
				s.transform.localScale 		= Vector3.one;
				s.transform.localPosition 	= Vector3.zero;
				s.LoadSymbol(symbol, false, false, false, false, false);

				// The body is the symbol's raw _desc. GenerateBodyText is not used here, so hint
				// body text and the scatter, wild and bonus texts do not apply to this layout.
				_text.text = symbol._desc;
			}
			else
			{
				FC.Debug.LogError("Wrong arguments.");
			}
		}

		public override void SetCaption(string caption, string details = "")
		{
			if (_caption != null)
			{
				_caption.text = details;
			}
		}
	}

	[System.Serializable]
	public class LayoutExpandingSymbol : BaseLayout
	{
		public Transform 	_rootExpanded;		// Animated expanded
		public Transform 	_rootNormal;		// Tall Normal
		public TextBoxProxy _text;				// Info		
		public TextBoxProxy _caption;

		/// <summary>
		/// Two arguments, a Symbol and the prefab. It builds two tiles from the same prefab, one
		/// under _rootExpanded with LoadSymbol's second flag set and one under _rootNormal with the
		/// fifth flag set. The body text comes from the symbol's own _paytableHints.
		/// </summary>
		public override void SetData(PaytablePage page, params object[] data)
		{
			// Symbol + Text
			if (data != null && data.Length == 2)
			{
				Symbol symbol = data[0] as Symbol;
				PaytableSymbol prefab = data[1] as PaytableSymbol;

				if (symbol == null || prefab == null)
				{
					FC.Debug.LogError("Wrong argument type.");
					return;
				}

				// Here payouts are shown only for non-special symbols. None of the hint,
				// payout-table or scatter-mechanics checks used by LayoutSymbolWithDescription are
				// applied.
				bool show_payouts = !Symbol.IsSpecialSymbol(symbol._value);

				{
					PaytableSymbol exp = Instantiate(prefab) as PaytableSymbol;
					RectTransform rt = exp.transform as RectTransform;
					rt.SetParent(_rootExpanded, false);
					rt.localScale 		= Vector3.one;
					rt.localPosition 	= Vector3.zero;
					// The prefab root must be a RectTransform for this cast. A zero sizeDelta
					// makes the rect span exactly its anchors, so with stretched anchors the clone
					// fills its root.
					rt.sizeDelta 		= Vector2.zero;
					exp.LoadSymbol(symbol, false, true, show_payouts, false, false);
				}

				{
					PaytableSymbol norm = Instantiate(prefab) as PaytableSymbol;
					RectTransform rt = norm.transform as RectTransform;
					rt.SetParent(_rootNormal, false);
					rt.localScale 		= Vector3.one;
					rt.localPosition 	= Vector3.zero;
					rt.sizeDelta 		= Vector2.zero;
					norm.LoadSymbol(symbol, false, false, show_payouts, true, false);
				}
				// _text is written without a null check, unlike the caption box.
				_text.text = GenerateBodyText(symbol, symbol._paytableHints);
			}
			else
			{
				FC.Debug.LogError("Wrong arguments.");
			}
		}

		public override void SetCaption(string caption, string details = "")
		{
			if (_caption != null)
			{
				_caption.text = details;
			}
		}
	}

	[System.Serializable]
	public class LayoutPaylines : BaseLayout
	{
		public Transform 	_root;
		public TextBoxProxy _caption;
		public Color[] 		_colors;

		/// <summary>
		/// Takes four arguments: a List&lt;int[]&gt; of paylines, a boxed int start index, the reel
		/// config as a boxed int, and the PaytablePayline prefab. Only the list and the prefab are
		/// checked with as. The two int casts throw if those slots hold anything other than boxed
		/// ints.
		/// </summary>
		public override void SetData(PaytablePage page, params object[] data)
		{
			if (data != null && data.Length == 4)
			{
				List<int[]>		paylines 	= data[0] as List<int[]>;
				// startIdx is the zero-based number of the first line on this page. It increases
				// per line, so a nonzero start lets numbering and colors continue from an earlier
				// line.
				int 			startIdx 	= (int)data[1];
				SlotReelModel.ReelConfigId config = (SlotReelModel.ReelConfigId)((int)data[2]);
				PaytablePayline prefab 		= data[3] as PaytablePayline;
				
				if (paylines == null || prefab == null)
				{
					FC.Debug.LogError("Wrong argument type.");
					return;
				}
				
				for (int i = 0; i < paylines.Count; i++)
				{
					int[] payline = paylines[i];

					// Colors repeat every six lines. For example, startIdx 7 gives color_idx 1 and
					// label 8. With only four colors, startIdx 5 gives index 5, which is out of
					// range, so _colors[0] is used.
					int color_idx = startIdx % 6;
					PaytablePayline pp = Instantiate(prefab) as PaytablePayline;

					Color color = (color_idx < _colors.Length ? _colors[color_idx] : _colors[0]);

					// Set also activates the child layout matching config and tints its cells. The
					// clone is parented afterwards, with its local values kept and its scale reset
					// to one.
					pp.Set(startIdx + 1, config, payline, color);
					pp._t.SetParent(_root, false);
					pp._t.localScale 		= Vector3.one;															
					startIdx++;
				}
			}
			else
			{
				FC.Debug.LogError("Wrong arguments.");
			}
		}

		public override void SetCaption(string caption, string details = "")
		{
			if (_caption != null)
			{
				_caption.text = details;
			}
		}
	}

	[System.Serializable]
	public class LayoutPaylines1024 : BaseLayout
	{
		public Transform 	_root;
		public TextBoxProxy _caption;
		public TextBoxProxy _text;

		/// <summary>
		/// Takes one string of rules text and shows it as is.
		/// </summary>
		public override void SetData(PaytablePage page, params object[] data)
		{
			// Symbol + Text
			if (data != null && data.Length == 1)
			{
				string paytable_rules = data[0] as string;
				
				if (paytable_rules == null)
				{
					FC.Debug.LogError("Wrong argument type.");
					return;
				}

				_text.text = paytable_rules;
			}
			else
			{
				FC.Debug.LogError("Wrong arguments.");
			}
		}

		public override void SetCaption(string caption, string details = "")
		{
			if (_caption != null)
			{
				_caption.text = details;
			}
		}
	}
	
	[System.Serializable]
	public class LayoutTournament : BaseLayout
	{
		public TextBoxProxy jackPotValue;
		public TextBoxProxy betDetails;
		public TextBoxProxy betLevel;

		/// <summary>
		/// The data argument is ignored. All values come from the static tournament data and
		/// manager. N0 formats with group separators and no decimals, so 1234567 shows as 1,234,567
		/// in an English culture.
		/// </summary>
		public override void SetData(PaytablePage page, params object[] data)
		{
			jackPotValue.text = TournamentDataManager._data.prizePool.ToString("N0");
			betDetails.text = string.Format("Bet {0} or higher to gain BONUS diamonds.", TournamentDataManager.instance.GetMinBetAmount().ToString("N0"));
			betLevel.text = string.Format("Must be level {0} to join.",TournamentDataManager._data.GetLockLevel());
		}
	}

	[System.Serializable]
	public class LayoutProgressiveTournament : BaseLayout
	{
		public TextBoxProxy jackPotValue;
		public TextBoxProxy betDetails;
		public TextBoxProxy betAnte;

		/// <summary>
		/// Also ignores data and reads the tournament and jackpot state directly.
		/// </summary>
		public override void SetData(PaytablePage page, params object[] data)
		{
			// The "$" prefix is added only when GameSettings reports _isLights. The amount is the
			// jackpot counter's display value for this tournament's key.
			jackPotValue.text = ((GameSettings.instance._isLights)? "$":string.Empty) + JackpotCounterManager.instance.GetCounterShowAmount(TournamentDataManager._data.key).ToString("N0");

			double minBet = TournamentDataManager.instance.GetMinBetAmount();
			// The displayed minimum bet includes the ante. It is the base minimum plus
			// GetBetAnteAmount computed on that minimum.
			minBet += TournamentDataManager.instance.GetBetAnteAmount(minBet, true);

			betDetails.text = string.Format("Bet {0} or higher to be eligible to win the progressive jackpot.", minBet.ToString("N0"));

			float betAnteAmount = TournamentDataManager._data.betAnte;
			// P0 multiplies by 100 and drops decimals, so a betAnte of 0.1 reads as 10% in an
			// English culture. A zero or negative ante leaves the line empty.
			betAnte.text = betAnteAmount > 0?
						   string.Format("{0} Ante Bet applied to all valid bets.\nWins are not multiplied by Ante Bet.", betAnteAmount.ToString("P0"))
						   : string.Empty;
		}
	}

	/// <summary>
	/// Tags matched against each layout's _layout field. Requesting None activates nothing unless
	/// some layout is tagged None.
	/// </summary>
	public enum Layout
	{
		None,
		Symbols,
		TallSymbols,
		TallSymbolAndSymbols,
		SymbolWithDescription,
		TallSymbolWithDescription,
		ExpandingSymbol,
		Paylines,
		Paylines1024,
		TallSymbolsFull,
		CustomPage,
		Tournament,
		ProgressiveTournament,
		GroupSymbols,
		
		END_ENUM	// known issue : last enum must always be "END_ENUM";
	}
	
	// for caption and text (info)
	[HideInInspector] 	public string 		_captionText    = string.Empty;
	[HideInInspector] 	public string 		_detailsText   	= string.Empty;

	/// <summary>
	/// Replaced on every SetData call. LayoutCustomPage reads it to wire its close button.
	/// </summary>
	public 	Paytable 			_paytable 			{ get; private set; }
	public 	Layout 				_currentLayout 	   = Layout.None;			// sets this page as what is currently active
	/// <summary>
	/// Stays null until some SetData call finds a matching layout. A later call with no match does
	/// not clear it or _currentLayout, so both can still point at a layout that is now hidden.
	/// </summary>
	public 	BaseLayout 			_currentLayoutGO   = null;					// the currently active object

	public 	TextBoxProxy 		_caption;
	public 	TextBoxProxy 		_details;

	// Layouts
	public 	LayoutSymbols 				_layoutSymbols;						// 0...8 symbols
	public 	LayoutTallSymbols 			_layoutTallSymbols;					// 0...2 tall symbols
	public 	LayoutTallSymbols 			_layoutTallSymbolsFull;				// 0...3 tall symbols
	public 	LayoutTallSymbolAndSymbols 	_layoutTallSymbolAndSymbols;		// very specific use
	public 	LayoutSymbolWithDescription _layoutSymbolWithDescription;		// 1 symbol + text
	public 	LayoutTallSymbolWithDescription _layoutTallSymbolWithDescription;// 1 symbol + text
	public 	LayoutExpandingSymbol 		_layoutExpandingSymbol;				// 1 symbol + text with normal/expanded symbols
	public 	LayoutSymbolsGroup 			_layoutSymbolsGroup;				// 0...8 symbols and 1 group prize
	public 	LayoutPaylines				_layoutPaylines;					// 0...3 paylines
	public 	LayoutPaylines1024			_layoutPaylines1024;				// Variation B (1024 ways)
	public 	LayoutCustomPage			_layoutCustomPage;					// Custom page
	public 	LayoutTournament			_layoutTournament;					// Tournaments
	public 	LayoutProgressiveTournament			_layoutProgressiveTournament;					// Progressive Tournaments

	[HideInInspector] 	public 	Transform 					_t;

	
	/// <summary>
	/// SetData visits layouts in this order. If two share a tag, both are shown and the later one
	/// becomes _currentLayoutGO.
	/// </summary>
	List<BaseLayout> 	_layouts 		   = new List<BaseLayout>();

	/// <summary>
	/// Fills _layouts, so SetData does nothing for a page whose Awake has not run yet.
	/// </summary>
	void Awake()
	{
		_t = transform;

		// Setup layout helpers
		_layouts.Add(_layoutSymbols);
		_layouts.Add(_layoutTallSymbols);
		_layouts.Add(_layoutTallSymbolsFull);
		_layouts.Add(_layoutTallSymbolAndSymbols);
		_layouts.Add(_layoutSymbolWithDescription);
		_layouts.Add(_layoutTallSymbolWithDescription);
		_layouts.Add(_layoutExpandingSymbol);
		_layouts.Add(_layoutSymbolsGroup);
		_layouts.Add(_layoutPaylines);
		_layouts.Add(_layoutPaylines1024);
		_layouts.Add(_layoutCustomPage);
		_layouts.Add(_layoutTournament);
		_layouts.Add(_layoutProgressiveTournament);

		// All off by default, in case not set in Editor
		foreach (BaseLayout layout in _layouts)
		{
			// Layouts whose _t is not set are left out of the initial hiding.
			if (layout._t == null)
				continue;

			layout._t.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Shows the layout tagged with the given Layout, passes it the data array, and records it as
	/// current. Every other layout with a _t is hidden.
	/// </summary>
	public void SetData(Paytable paytable, Layout layout, params object[] data)
	{
		_paytable = paytable;

		// deactivate all, except the one sent
		foreach (BaseLayout l in _layouts)	
		{
			if (l._t == null)
				continue;

			// Activation happens before the layout's SetData, so its objects are active while it
			// clones prefabs and sets text.
			if (l._layout == layout)
			{
				l._t.gameObject.SetActive(true);

				// Populate the Parameters!
				l.SetData(this, data);
				_currentLayout 		= layout;
				_currentLayoutGO 	= l;
			}	
			else
			{
				l._t.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// The stored strings are kept even when no layout is current yet.
	/// </summary>
	public void SetCaption(string caption, string details = "")
	{
		// save for change languages runtime
		_captionText 	= caption;
		_detailsText 	= details;

		if (_currentLayoutGO != null)
		{
			_currentLayoutGO.SetCaption(caption, details);
		}
	}

	/// <summary>
	/// Returns the hint body text when it differs from string.Empty. Otherwise the text is built
	/// from the symbol's value: the scatter, wild and bonus symbols get fixed texts shaped by the
	/// active mechanics and theme, and any other symbol uses its _desc.
	/// </summary>
	public static string GenerateBodyText(Symbol symbol, Symbol.PaytableHints hints)
	{
		SlotMachine sm  = SlotMachine.instance;
		string 		ret = string.Empty;

		if (hints._bodyText != string.Empty)
		{
			return hints._bodyText;
		}

		switch (symbol._value)
		{
		case SymbolValue.Hi_Scatter: // scatter
			// The count comes from Paytable.GetFreeSpinsAmount, and the symbol name is upper-cased
			// into the sentence.
			ret += string.Format("3+ {0} awards {1} FREE SPINS. \n", symbol._name.ToUpper(), Paytable.GetFreeSpinsAmount());

			// The expanding-wild note is added only when ExpandingSymbols mechanics are present in
			// the model.
			ExpandingSymbols expanding_scatter = sm._model.GetCustomMechanics<ExpandingSymbols>();
			if (expanding_scatter != null)
				ret += string.Format("WILD SYMBOL always EXPANDS during FREE SPINS!\n");
			
			ret += "FREE SPINS may be retriggered. \nFREE SPINS are played at the same Bet Size which triggered the FREE SPINS.";
			break;
			
		case SymbolValue.Hi_Wild: // wild
			// The same ExpandingSymbols check picks between the expanding and the plain wild text.
			// Both name the bonus and scatter symbols the wild does not replace.
			string bonus_scatter_name = Paytable.GetBonusAndScatterNames();

			ExpandingSymbols expanding_wild = sm._model.GetCustomMechanics<ExpandingSymbols>();

			if (expanding_wild != null)
				ret += string.Format("This is an EXPANDING WILD symbol.\nHas a chance to EXPAND and turn ALL SYMBOLS on its reel WILD!"
						  +
						 "\nSubstitutes for ALL symbols except {0}. "
						  , bonus_scatter_name);
			else
				ret += string.Format("This is a WILD symbol.\nSubstitutes for ALL symbols except {0}."
							  +
							 "\nDoes not substitute for {0} to complete winning {0} combinations or activate the FREE SPINS & BONUS GAMES."
							  , bonus_scatter_name);

			break;
		case SymbolValue.Hi_Bonus: // bonus

			// Pachinko and OldBonus themes get the pachinko text. Every other bonus type gets the
			// reveal-game text with the theme's bonus game name.
			if (sm._themeConfig._bonusGameType == SlotMachineBonusGameType.Pachinko || sm._themeConfig._bonusGameType == SlotMachineBonusGameType.OldBonus)
			{
				ret += string.Format("3+ {0} awards the PACHINKO BONUS.\nLand each PACHINKO BALL in a BASKET to WIN the corresponding PRIZE!"
				     	  +
					     	 "\nWatch out for pegs and other objects which may throw your Pachinko Ball off course."
					      , symbol._name.ToUpper());
			}
			else
			{
				ret += string.Format("3+ {0} awards the {1} BONUS GAME.\n", symbol._name.ToUpper(), Paytable.GetBonusGameName());
				ret += "TOUCH to reveal COINS and WIN!\n Revealing a SPECIAL PRIZE awards ALL currently hidden COIN PRIZES!"
				  +
				  	   "\nRevealing something BAD ends the BONUS.\nTotal Bonus Prize is the sum of ALL revealed COINS.";
			}
			break;
		default:
			{
				// Every value without its own case falls back to the symbol's description.
				ret += symbol._desc;
			}
			break;
		}
		
		return ret;
	}

	/// <summary>
	/// Returns the hint's caption details unchanged. LayoutSymbolWithDescription hides its caption
	/// box when this equals string.Empty.
	/// </summary>
	public static string GenerateSubcaptionText(Symbol.PaytableHints hints)
	{
		return hints._captionDetails;
	}
}
