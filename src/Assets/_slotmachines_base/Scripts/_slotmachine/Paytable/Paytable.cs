/*
 * Builds and pages through the pay table window for the current slot machine. When the window is
 * about to show, BeforeShow reads the machine's symbols and group payouts, sorts the visible
 * symbols into categories, and creates pages in a fixed order through CreatePage. CreatePage
 * records each page in _pages, so a page's index matches the order it was created in. After
 * building, the window shows the start page, which SetPageToLayout can choose in advance by
 * storing a deferred call that runs once the pages exist. The back and forward handlers cycle
 * through _pages with wraparound, and showing or hiding the window turns the reels and the
 * animation root off or on.
 */
using UnityEngine;
using System.Collections.Generic;
using FC;

public class Paytable : FullScreenWindow
{
	/// <summary>
	/// When true, Wild, Bonus and Scatter each get their own description pages and the high2 list
	/// is not paged; when false, high2 symbols are paged as a plain symbol grid.
	/// </summary>
	public bool _oneSpecialSymbolPerPage = true;
	/// <summary>
	/// Page size settings used to split lists into pages. With 6 symbols per page, 14 symbols
	/// become pages of 6, 6 and 2.
	/// </summary>
	public int _maxNumberOfPaylinesPerPage = 30;
	public int _tallSymbolsPerPage = 2;
	public int _symbolsPerPage = 6;
	[Multiline]
	public string _waysToPayText = "Playing ways to pay machine.";
    public string _defaultCaptionText = "PAY TABLE";
	public PaytablePage _pagePrefab;
    public PaytableSymbol _symbolPrefab;
    public PaytablePayline _paylinePrefab;
	public Transform _backButton;
	public Transform _forwardButton;
	public Canvas _canvas;
    public RectTransform _panelMain;
    public Transform _rootPages;
	public TextBoxProxy _caption;
	public TextBoxProxy _captionDetails;
	public bool _themeStart;
	/// <summary>
	/// Set to false while BeforeShow builds pages and to true in AfterShow once the window is
	/// shown.
	/// </summary>
	[HideInInspector] public bool _doneLoading;

	private List<PaytablePage> _pages = new List<PaytablePage>();
	/// <summary>
	/// -1 means no page has been shown yet, so the first SyncShowPage call with any index is not
	/// skipped by its equality check.
	/// </summary>
	private int _currentPage = -1;

	[System.Serializable]
	public class CustomPageInfo
	{
		public string _captionText;
		public string _detailsText;
		public Sprite _sprite;
		public bool _singlePage;
	}
	
	/// <summary>
	/// Index shown at the end of BeforeShow; defaults to 0 and is updated by SetPageToLayout.
	/// </summary>
	int _startPage;
	/// <summary>
	/// Holds a SetPageToLayout request made before the pages were built; BeforeShow runs it after
	/// building.
	/// </summary>
	System.Action _setStartPage;
	bool _isSetup;

	SlotMachine _slotMachine;

	public static Paytable instance;
	
	//------------------------------------------------------------------------------------------------
	public override void Awake()
	{		
		// Assigned before base.Awake so the static reference is already set while the base class
		// initialises.
		instance = this;
		
		base.Awake();

		// Cached once here; BeforeShow logs an error and builds nothing if it is null.
		_slotMachine = SlotMachine.instance;
		_expandFromPosition = null;
		if( _canvas != null )
		{
			_canvas.worldCamera = CameraLocator.instance._ui;			
		}
	}

	//------------------------------------------------------------------------------------------------
	public override void Start()
	{
		// Transition types are set before base.Start runs.
		if( GameSettings.instance._isClassic )
		{
			_transitionIn = TransitionType.slide;
			_transitionOut = TransitionType.slide;
		}

		base.Start();

		DoneLoading();		
	}
	
	//------------------------------------------------------------------------------------------------
	protected override void BeforeShow()
	{
		base.BeforeShow();

		if( _slotMachine == null )
		{
			FC.Debug.LogError( "SlotMachine is null." );			
			return;
		}

		// Cleared while pages are being built; AfterShow sets it back once the window is shown.
		_doneLoading = false;

		// Copies the model's symbol list so the categorising loop works on its own list.
		List<Symbol> symbols = new List<Symbol>( _slotMachine._symbolCollectionManager._model._symbols );
		List<PayoutTable.Entry> groups = _slotMachine._spinResolver._payoutTable.GetGroupPayouts();

		// create categories
		List<Symbol> wholeScreenSymbols = new List<Symbol>();
		List<Symbol> tallSymbols = new List<Symbol>();
		List<Symbol> high1Symbols = new List<Symbol>();
		List<Symbol> high2Symbols = new List<Symbol>();
		List<Symbol> high3Symbols = new List<Symbol>();
		List<Symbol> mid1Symbols = new List<Symbol>();
		List<Symbol> mid2Symbols = new List<Symbol>();

		// split symbols into categories
		foreach( Symbol symbol in symbols )
		{
			// Hidden symbols never reach any category list.
			if( symbol._paytableHints._hidden )
				continue;

			// skip symbols that are in the group symbol list
			bool symbolBelongsToGroup = false;
			// A symbol listed in any group payout is left out here, because CreateGroupsPages
			// shows it on that group's page.
			foreach( PayoutTable.Entry entry in groups )
			{
				if( entry._source._symbols.Contains( symbol._value ) )
				{
					symbolBelongsToGroup = true;
					break;
				}
			}
			if( symbolBelongsToGroup )
				continue;			

			// split per category
			bool symbolAddedToCategory = false;
			// Expanding symbols go only to high3. Whole-screen symbols go to their own list and
			// stop there unless _duplicateInAllList is set, in which case they also fall through
			// to the value-based categories below.
			if( symbol._paytableHints._isExpandingSymbol )
			{
				high3Symbols.Add( symbol );
				symbolAddedToCategory = true;
			}
			else if( symbol._paytableHints._wholeScreen && !symbolAddedToCategory )
			{
                wholeScreenSymbols.Add( symbol );
				if( symbol._paytableHints._duplicateInAllList )
				{
					symbolAddedToCategory = false;
				}
				else
				{
					symbolAddedToCategory = true;
				}
			}

			// Tall symbols go to the tall list. Otherwise the enum value picks the list: up to 7
			// goes to high1, or to mid1 if flagged as mid; 8 to 14 goes to mid1; above 14 goes to
			// high2. For example, a non-tall symbol with value 10 lands in mid1.
			if( !symbolAddedToCategory )
			{
                if( symbol._paytableHints._isTallSymbol )
                {
                    tallSymbols.Add( symbol );
                }
				else if( (int)symbol._value <= 7 )
				{
					if( symbol._paytableHints._isMidSymbol )
					{
						mid1Symbols.Add( symbol );
					}
					else
					{
						high1Symbols.Add( symbol );
					}
				}
				else if( (int)symbol._value <= 14 )
				{
					mid1Symbols.Add( symbol );
				}
				else
				{
                    high2Symbols.Add( symbol );
				}
			}
		}

		// sort
        wholeScreenSymbols.Sort( SymbolSort );
        tallSymbols.Sort( SymbolSort );
		high2Symbols.Sort( SymbolSort );
		mid1Symbols.Sort( SymbolSort );
		high1Symbols.Sort( SymbolSort );

        // custom pages
        bool skipOtherPages = false;
        // Theme pages are always created first, so they take the lowest page indices.
        CreateThemeSpecificPages( out skipOtherPages );

        if( !skipOtherPages )
        {
	        // Page order from here: tournament, high2 (only when the flag is false), tall, mid1,
	        // groups, high1, special symbols (only when the flag is true), whole screen,
	        // expanding, then paylines.
	        if( TournamentDataManager.instance.TournamentActive( true ) )
	        {
	            CreateTournamentPage();
	        }

			if( !_oneSpecialSymbolPerPage )
			{
				CreateSymbolsPages( high2Symbols );
			}

            CreateTallSymbolsPages( tallSymbols );
			CreateSymbolsPages( mid1Symbols );
			CreateGroupsPages( groups );
			CreateSymbolsPages( high1Symbols );        

			if( _oneSpecialSymbolPerPage )
			{
				// Receives the full, unfiltered symbol list, so that method repeats the hidden and
				// expanding checks itself.
				CreateSpecialSymbolsPages( symbols );
			}

	        CreateWholeScreenSymbolsPages( wholeScreenSymbols );
	        
	        CreateExpandingSymbolsPages( high3Symbols );

	        CreatePaylinesPages();
	    }
        
		// Marks pages as built so SetPageToLayout can act directly from now on; a pending request
		// is run immediately after.
		_isSetup = true;
		if( _setStartPage != null )
		{
			_setStartPage();
		}

		// If the deferred request already showed _startPage, this call returns early because
		// _currentPage already equals it.
		SyncShowPage( _startPage );

		if( _themeStart )
		{
			// Theme start opens the window without a transition or sounds. AfterShow turns sounds
			// back on, but the transition type stays none.
			_transitionIn = TransitionType.none;
			_playOpenCloseSounds = false;
		}
	}
	
	//------------------------------------------------------------------------------------------------
	protected override void AfterShow()
	{
		base.AfterShow();
		
		// restore possible settings from start
		_playOpenCloseSounds = true;
		
		// The reels and the animation root are hidden only if the window actually ended up shown;
		// Hide turns both back on.
		if( _shown )
		{
			// hide reels
			if( _slotMachine._uiManagerSlotMachine._reels != null )
			{
				_slotMachine._uiManagerSlotMachine._reels.gameObject.SetActive( false );
			}
			OffScreenCameras.instance._animationsRoot.gameObject.SetActive( false );
			_doneLoading = true;
		}
	}

    //------------------------------------------------------------------------------------------------
	public override void Hide( bool overrideAdvance, bool runPendingActions )
	{
		// The base hide runs first, then the reels and animations are reactivated and the UI
		// manager is notified.
		base.Hide( overrideAdvance, runPendingActions );

		// show reels
		if( _slotMachine._uiManagerSlotMachine._reels != null )
		{
			_slotMachine._uiManagerSlotMachine._reels.gameObject.SetActive( true );
		}
        OffScreenCameras.instance._animationsRoot.gameObject.SetActive( true );

        UiManager.instance.PaytableClosed();
	}

    //------------------------------------------------------------------------------------------------
    void CreateThemeSpecificPages( out bool skipOtherPages )
    {
        skipOtherPages = false;

        CustomPageInfo[] customPages = _slotMachine._themeConfig._paytablePages;
        if( customPages == null || customPages.Length == 0 )
            return;

        // Every custom page is created even when one marks _singlePage; that flag only suppresses
        // the generated pages after these.
        foreach( var item in customPages )
        {
            if( item._singlePage )
            {
                skipOtherPages = true;
            }
            PaytablePage page = CreatePage();
            page.SetData( this, PaytablePage.Layout.CustomPage, new object[]{ item } );
            page.SetCaption( item._captionText, item._detailsText );
        }
    }

    //------------------------------------------------------------------------------------------------
	void CreateSymbolsPages( List<Symbol> symbols )
	{
		// Pages are flushed every _symbolsPerPage items and at the last item, so a final partial
		// page is still created.
		if( symbols.Count == 0 ) return;

		List<Symbol> pageSymbols = new List<Symbol>();

		for( int i = 0; i < symbols.Count; i++ )
		{
			pageSymbols.Add( symbols[i] );
						
			if( (i + 1) % _symbolsPerPage == 0 || i == symbols.Count - 1 )
			{
				if( pageSymbols.Count != 0 )
				{
					PaytablePage page = CreatePage();
					page.SetData( this, PaytablePage.Layout.Symbols, new object[]{ pageSymbols, _symbolPrefab } );
					SetSymbolsCaption( page );
					pageSymbols.Clear();
				}
			}
		}
	}
	
	//------------------------------------------------------------------------------------------------
	void CreateTallSymbolsPages( List<Symbol> symbols )
	{
		List<Symbol> pageSymbols = new List<Symbol>();
		
		for( int i = 0; i < symbols.Count; i++ )
		{
			pageSymbols.Add( symbols[i] );
			
			// Same chunking as CreateSymbolsPages, using _tallSymbolsPerPage; an empty list
			// creates no page.
			if( (i + 1) % _tallSymbolsPerPage == 0 || i == symbols.Count - 1 )
			{
				if( pageSymbols.Count != 0 )
				{
					PaytablePage page = CreatePage();
					
					// A tall symbol height above 2 selects the full-height layout.
					if( _slotMachine._themeConfig._tallSymbolHeight > 2 )
					{
						page.SetData( this, PaytablePage.Layout.TallSymbolsFull, new object[]{ pageSymbols, _symbolPrefab } );
					}
					else
					{
						page.SetData( this, PaytablePage.Layout.TallSymbols, new object[]{ pageSymbols, _symbolPrefab } );
					}
					SetSymbolsCaption( page );
					pageSymbols.Clear();
				}
			}
		}
	}

    //------------------------------------------------------------------------------------------------
	void CreateGroupsPages( List<PayoutTable.Entry> groups )
	{
		// One page per group entry; null entries are skipped.
		for( int i = 0; i < groups.Count; i++ )
		{
			PayoutTable.Entry entry = groups[i];
			if( entry != null )
			{
				// symbols
				List<Symbol> groupSymbols = new List<Symbol>();
				// Each symbol value in the group is resolved to the first model symbol with that
				// value. Values with no match are left out, so the page can list fewer symbols
				// than the group defines.
				foreach( SymbolValue symbol in entry._source._symbols )
				{
					foreach( Symbol instance in _slotMachine._model._symbolCollectionManagerModel._symbols )
					{
						if( instance._value == symbol )
						{
							groupSymbols.Add( instance );
							break;
						}
					}
				}

				// create page
				PaytablePage page = CreatePage();
				page.SetData( this, PaytablePage.Layout.GroupSymbols, new object[]{ groupSymbols, _symbolPrefab, entry } );
			}
		}
	}
	
	//------------------------------------------------------------------------------------------------
	void CreateTournamentPage()
	{
		PaytablePage page = CreatePage();
        string caption;
        string captionDetails;
        // The progressive tournament takes its own layout and fixed captions instead of the
        // regular tournament ones.
        if( TournamentDataManager.instance.ProgressiveTournamentActive() )
        {
            caption = "Progressive Jackpot";
            captionDetails = "Massive JACKPOT! Bet BIG to Win!";
            page.SetData( this, PaytablePage.Layout.ProgressiveTournament );
        }
        else
        {
            caption = "TOURNAMENT BONUS!";
            captionDetails = "Bet BIG for a chance to win extra BONUS coins and BONUS experience!";
            page.SetData( this, PaytablePage.Layout.Tournament );
        }
		page.SetCaption( caption, captionDetails );
	}
	
	//------------------------------------------------------------------------------------------------
	void SetSymbolsCaption( PaytablePage page )
	{
		// The caption uses the theme's payline count in a "ways" sentence, for example "This game
		// plays 25 ways." for a count of 25.
		int numPaylines = _slotMachine._themeConfig.GetNumPaylines();
        string captionDetails = string.Format( "This game plays {0} ways.", numPaylines );
		page.SetCaption( _defaultCaptionText, captionDetails );
	}

	//------------------------------------------------------------------------------------------------
	void CreateExpandingSymbolsPages( List<Symbol> symbols )
	{
		// Each expanding symbol gets its own page with a fixed detail line.
		for( int i = 0; i < symbols.Count; i++ )
		{
			PaytablePage page = CreatePage();
			Symbol symbolData = symbols[i];
			page.SetData( this, PaytablePage.Layout.ExpandingSymbol, new object[]{ symbolData, _symbolPrefab } );
			page.SetCaption( GetSymbolCaption( symbolData), "Chance to EXPAND making its entire reel WILD!" );
		}
	}
	
	//------------------------------------------------------------------------------------------------
	void CreateWholeScreenSymbolsPages( List<Symbol> symbols )
	{		
		foreach( Symbol symbolData in symbols )
		{	
			// check if there are multiple entries for this symbol
			List<Symbol.PaytableHints> symbolHints = new List<Symbol.PaytableHints>();
			symbolHints.Add( symbolData._paytableHints );
			if( symbolData._additionalPaytableHints != null && symbolData._additionalPaytableHints.Length > 0 )
			{
				symbolHints.AddRange( symbolData._additionalPaytableHints );				
			}

			// create one page per entry
			foreach( Symbol.PaytableHints hints in symbolHints )
			{
				PaytablePage page = CreatePage();
				// The tall check uses the main hints even while iterating additional entries, and
				// the tall layout is not passed the current hints.
				if( symbolData._paytableHints._isTallSymbol )
				{
					page.SetData( this, PaytablePage.Layout.TallSymbolWithDescription, new object[]{ symbolData, _symbolPrefab } );
				}
				else
				{
					page.SetData( this, PaytablePage.Layout.SymbolWithDescription, new object[]{ symbolData, _symbolPrefab, hints } );
				}
				page.SetCaption( GetSymbolCaption( symbolData), GetSymbolCaptionDetails( symbolData ) );
			}
		}
	}
	
	//------------------------------------------------------------------------------------------------
	void CreateSpecialSymbolsPages( List<Symbol> symbols )
	{
		foreach( Symbol symbolData in symbols )
		{
			if( symbolData._paytableHints._hidden )
			{
				continue;
			}
			Symbol symbolToUse = null;
			if( symbolData._paytableHints._isExpandingSymbol )
			{
				continue;
			}
			// Only Wild, Bonus and Scatter get pages here; every other symbol value leaves
			// symbolToUse null and is skipped.
			switch( symbolData._value )
			{
				case SymbolValue.Hi_Wild: 	symbolToUse = symbolData; break;
				case SymbolValue.Hi_Bonus: 	symbolToUse = symbolData; break;
				case SymbolValue.Hi_Scatter:symbolToUse = symbolData; break;	
			}

			if( symbolToUse != null )
			{
				// check if there are multiple entries for this symbol
				List<Symbol.PaytableHints> symbolHints = new List<Symbol.PaytableHints>();
				symbolHints.Add( symbolData._paytableHints );
				if( symbolData._additionalPaytableHints != null && symbolData._additionalPaytableHints.Length > 0 )
				{
					symbolHints.AddRange( symbolData._additionalPaytableHints );				
				}

				// create one page per entry
				foreach( Symbol.PaytableHints hints in symbolHints )
				{
					PaytablePage page = CreatePage();
					if( symbolToUse._paytableHints._isTallSymbol )
					{
						page.SetData( this, PaytablePage.Layout.TallSymbolWithDescription, new object[]{ symbolData, _symbolPrefab } );
					}
					else
					{
						page.SetData( this, PaytablePage.Layout.SymbolWithDescription, new object[]{ symbolData, _symbolPrefab, hints } );
					}
					page.SetCaption( GetSymbolCaption( symbolData), GetSymbolCaptionDetails( symbolData ) );
				}
			}			
		}	
	}
	
	//------------------------------------------------------------------------------------------------
	void CreatePaylinesPages()
	{		
		if( _slotMachine._themeConfig._use1024Paylines )
		{
			PaytablePage page = CreatePage();			
			page.SetData( this, PaytablePage.Layout.Paylines1024, new object[]{ FormatWaysToPayText( _waysToPayText ) } );
			// Config5x3 shows 243 and every other reel config shows 1024.
			int numPaylines = _slotMachine._themeConfig._reelConfigId == SlotReelModel.ReelConfigId.Config5x3 ? 243 : 1024;
			page.SetCaption( string.Format( "{0} WAYS TO WIN", numPaylines ), string.Empty );
		}
		else
		{
			List<int[]> paylines = new List<int[]>();
			// The resolver's payline list is read through the static SlotMachine instance.
			List<int[]> groups = SlotMachine.instance._spinResolver._payLines;
			int count = groups.Count;
			
			for( int i = 0; i < count; i++ )			
			{
				int[] pl = groups[i];

				paylines.Add( pl );
				
				// A page is flushed every _maxNumberOfPaylinesPerPage lines and at the last line.
				if( (i + 1) % _maxNumberOfPaylinesPerPage == 0 || i == count - 1 )
				{					
					// instantiate and configure page
					PaytablePage page = CreatePage();
					// The second argument is the index of the page's first payline. With 30 per
					// page and 45 lines, i = 29 gives 0 and i = 44 gives (44 / 30) * 30 = 30.
					page.SetData( this, PaytablePage.Layout.Paylines, new object[]{ paylines, (i / _maxNumberOfPaylinesPerPage) * _maxNumberOfPaylinesPerPage, _slotMachine._themeConfig._reelConfigId, _paylinePrefab } );
					// The detail line is shown only when at least one special symbol exists;
					// otherwise it is empty and SetCaption hides the details box.
					string specialSymbolText = GetSpecialSymbolNames() != string.Empty ? FormatWaysToPayText( "All pays left to right except %SPECIAL% which pay ANY." ) : string.Empty; 
					page.SetCaption( string.Format( "{0} PAY LINES", count ), specialSymbolText );
					
					paylines.Clear();
				}
			}
		}
	}
	
	//------------------------------------------------------------------------------------------------
	string GetSymbolCaption( Symbol symbol )
	{
		// A non-empty caption from the hints always wins over the generated caption.
		if( symbol._paytableHints._caption != string.Empty ) return symbol._paytableHints._caption;
		
		switch( symbol._value )
		{
			case SymbolValue.Hi_Bonus: 		return GetBonusGameName().ToUpper() + " BONUS";
			case SymbolValue.Hi_Scatter:	return "FREE SPINS";
		    // A wild named anything other than "WILD" becomes "WILD " plus its name. A wild named
		    // "Wild" falls through and becomes "WILD SYMBOL", just as "Cherry" becomes "CHERRY
		    // SYMBOL".
		    case SymbolValue.Hi_Wild:
				if( symbol._name.ToUpper() != "WILD" ) return "WILD " + symbol._name.ToUpper();
				break;
		}

        return ( symbol._name + " symbol" ).ToUpper();
	}
	
	//------------------------------------------------------------------------------------------------
	string GetSymbolCaptionDetails( Symbol symbol )
	{
		if( symbol._paytableHints._captionDetails != string.Empty ) return symbol._paytableHints._captionDetails;

		switch( symbol._value )
		{
			case SymbolValue.Hi_Bonus: 		
				switch( _slotMachine._themeConfig._bonusGameType )
				{
					// OldBonus falls through and uses the same Pachinko text.
					case SlotMachineBonusGameType.OldBonus:
					case SlotMachineBonusGameType.Pachinko: return "WIN BIG with 10 FREE Pachinko Balls!";
					case SlotMachineBonusGameType.ProgressivePick: return "Find the PRIZE to WIN BIG!";
					default: return "WIN BIG with the " + _slotMachine._themeConfig._name + " BONUS GAME!";
				}
			case SymbolValue.Hi_Scatter:	return "Go for BIG WINS with " + GetFreeSpinsAmount() + " FREE SPINS!";
			case SymbolValue.Hi_Wild: 		return "Substitutes for ALL symbols except " + GetBonusAndScatterNames() + ".";
		}

		return string.Empty;
	}

	//------------------------------------------------------------------------------------------------
	public static string GetBonusGameName()
	{
		SlotMachine sm = SlotMachine.instance;

		// Resolution order: the two pachinko types return "pachinko", then the generic mini-game's
		// non-empty name, then the theme name.
		if( sm._themeConfig._bonusGameType == SlotMachineBonusGameType.Pachinko ||
			sm._themeConfig._bonusGameType == SlotMachineBonusGameType.OldBonus )
		{
			return "pachinko";
		}

		if( sm._themeConfig._genericMiniGamePrefab != null )
		{
			MiniGameBase miniGame = sm._themeConfig._genericMiniGamePrefab.GetComponent<MiniGameBase>();
			if( miniGame != null && miniGame._name != string.Empty )
			{
				return miniGame._name;
			}
		}

		return sm._themeConfig._name;
	}

	//------------------------------------------------------------------------------------------------
	public static string GetFreeSpinsAmount()
	{
		SlotMachine sm = SlotMachine.instance;

		// Without the custom mechanic the amount is "5". With it, differing _on2Amount and
		// _on5Amount give "up to" plus _on5Amount, so 10 and 25 give "up to 25"; equal values give
		// that single number.
		CustomFreeSpins customFreeSpins = sm._model.GetCustomMechanics<CustomFreeSpins>();
		if( customFreeSpins == null )
		{
			return 5.ToString();
		}
		else
		{
			if( customFreeSpins._on5Amount != customFreeSpins._on2Amount )
			{
				return "up to " + customFreeSpins._on5Amount;
			}
			else
			{
				return customFreeSpins._on2Amount.ToString();
			}
		}
	}

	//------------------------------------------------------------------------------------------------
	PaytablePage CreatePage()
	{
		// The page is parented without keeping its world position, its scale and position are
		// reset, and it is appended to _pages, so its index equals its creation order.
		PaytablePage page = Object.Instantiate( _pagePrefab ) as PaytablePage;

		// re-parent
		page._t.SetParent( _rootPages, false );
		
		// reset transforms
		page._t.localScale = Vector3.one;
		page._t.localPosition = Vector3.zero;
		
		// save reference
		_pages.Add( page );

		return page;
	}

	//------------------------------------------------------------------------------------------------
	void SyncShowPage( int pageIndex )
	{
		// Re-showing the current page does nothing, which leaves the caption as it is.
		if( _currentPage == pageIndex ) return;

		// Activates only the page at the index, deactivates every other page, and copies the shown
		// page's caption into the window.
		pageIndex = Mathf.Clamp( pageIndex, 0, _pages.Count );
		
		// sync page state
		for( int i = 0; i < _pages.Count; i++ )
		{
			if( i == pageIndex )
			{
				_pages[i].gameObject.SetActive( true );
				SetCaption( _pages[i]._captionText, _pages[i]._detailsText );
				_currentPage = pageIndex;
			}
			else
			{
				_pages[i].gameObject.SetActive( false );
			}
		}
	}
	
	//------------------------------------------------------------------------------------------------
	void SyncButtonsState()
	{
		// Hides the back button on the first page and the forward button on the last one.
		_backButton.gameObject.SetActive( !( _currentPage == 0 ) );
		_forwardButton.gameObject.SetActive( !( _currentPage == _pages.Count - 1 ) );
	}
	
	//------------------------------------------------------------------------------------------------
	public void SetCaption( string caption, string details )
	{
		if( _caption != null )
		{
			// An empty caption falls back to _defaultCaptionText, and empty details hide the
			// details box instead of showing a blank line.
			_caption.text = caption != string.Empty ? caption : _defaultCaptionText;
		}
		if( _captionDetails != null )
		{
			if( details != string.Empty )
			{
				_captionDetails.gameObject.SetActive( true );
				_captionDetails.text = details;
			}
			else
			{
				_captionDetails.gameObject.SetActive( false );
			}
		}
	}
	
	//------------------------------------------------------------------------------------------------
	public void BackOnClick()
	{
		int prevpage = _currentPage - 1;
		// Navigation wraps around: with 5 pages, back from page 0 goes to page 4 and forward from
		// page 4 goes to page 0.
		if( prevpage < 0 ) prevpage = _pages.Count - 1;
		
		SyncShowPage( prevpage );
	}
	
	//------------------------------------------------------------------------------------------------
	public void ForwardOnClick()
	{
		int nextPage = _currentPage + 1;
		if( nextPage > _pages.Count - 1 ) nextPage = 0;
		
		SyncShowPage( nextPage );
	}
	
	//------------------------------------------------------------------------------------------------
	public void SetPageToLayout( PaytablePage.Layout layout, int numPageSkips )
	{
		// wait for Start
		if( !_isSetup )
		{
			// Called before the pages exist, the request is stored and replayed by BeforeShow with
			// the same arguments. A later call before setup replaces any earlier stored request.
			_setStartPage = () => { SetPageToLayout( layout, numPageSkips ); };	
			return;
		}

		for( int i = 0; i < _pages.Count; i++ )
		{
			if( _pages[ i ]._currentLayout == layout )
			{
				// The post-decrement skips that many matching pages first, so numPageSkips 0 picks
				// the first page with the layout and 1 picks the second. Otherwise _startPage is
				// unchanged and an error is logged.
				if( numPageSkips-- == 0 )
				{
					_startPage = i;
					SyncShowPage( i );
					return;
				}
			}
		}
		FC.Debug.LogError( "Paytable.SetPageToLayout Error: page not found" );
	}
	
	//------------------------------------------------------------------------------------------------
	int SymbolSort( Symbol x, Symbol y )
	{
		// Orders by descending enum value, so values 3 and 9 sort as 9, 3.
		if( (int)x._value > (int)y._value )
		{
			return -1;
		}

		if( (int)x._value < (int)y._value )
		{
			return 1;
		}

		return 0;
	}
	
	/// <summary>
	/// Replaces the %MIN_BET%, %PAYLINES_LITERAL%, %SPECIAL% and %BASEBET% tokens in the given
	/// text. The minimum bet uses the "N0" format, for example 1,000.
	/// </summary>
	string FormatWaysToPayText( string input )
	{
		string output = input;
		
		// min bet
		output = output.Replace( "%MIN_BET%", _slotMachine._model._minBetAmount.ToString( "N0" ) );
		
		// paylines literal
		output = output.Replace( "%PAYLINES_LITERAL%", GetNumberOfPaylinesLiteral() );
		
		// special symbol names
		output = output.Replace( "%SPECIAL%", GetSpecialSymbolNames() );

		// base bet
		output = output.Replace( "%BASEBET%", GetBaseBet() );

		return output;
	}
	
	string GetNumberOfPaylinesLiteral()
	{		
		// Returns a spelled-out count only for ways-to-pay themes with the Config5x3 or Config4x5
		// reel config, and an empty string otherwise.
		if( _slotMachine._themeConfig._use1024Paylines )
		{
			switch( _slotMachine._themeConfig._reelConfigId )
			{
                case SlotReelModel.ReelConfigId.Config5x3: return "two hundred and forty-three";
                case SlotReelModel.ReelConfigId.Config4x5: return "one thousand and twenty-four";
			}
		}
		
		return string.Empty;
	}
	
	string GetBaseBet()
	{
		// Returns a value only for the same two ways-to-pay reel configs, and an empty string
		// otherwise.
		if( _slotMachine._themeConfig._use1024Paylines )
		{
			switch( _slotMachine._themeConfig._reelConfigId )
			{
                case SlotReelModel.ReelConfigId.Config5x3: return 30.ToString();
                case SlotReelModel.ReelConfigId.Config4x5: return 40.ToString();
			}
		}
		
		return string.Empty;
	}
	
	string GetSpecialSymbolNames()
	{
		List<Symbol> symbols = new List<Symbol>( _slotMachine._symbolCollectionManager._model._symbols );
		
		// Names are joined in the order of this array, not the model's symbol order, and every
		// symbol matching a value is appended. A bonus named "Gem" and a scatter named "Star" give
		// "GEM & STAR".
		SymbolValue[] specialSymbols = new SymbolValue[]{ SymbolValue.Hi_Bonus, SymbolValue.Hi_Scatter, SymbolValue.Hi_Special1, SymbolValue.Xp_Star, SymbolValue.Tournament_Symbol };
		
		string output = string.Empty;
		foreach( SymbolValue special in specialSymbols )
		{
			foreach( Symbol symbol in symbols )
			{
				if( symbol._value == special )
				{
					if( output != string.Empty )
					{
						output += " & ";
					}
					output += symbol._name.ToUpper();
				}
			}
		}
		
		return output;
	}

	/// <summary>
	/// Same joining as GetSpecialSymbolNames but limited to Bonus and Scatter; used in the wild
	/// symbol's detail line.
	/// </summary>
	public static string GetBonusAndScatterNames()
	{
		List<Symbol> symbols = new List<Symbol>( SlotMachine.instance._symbolCollectionManager._model._symbols );
		
		SymbolValue[] specialSymbols = new SymbolValue[]{ SymbolValue.Hi_Bonus, SymbolValue.Hi_Scatter };
		
		string output = string.Empty;
		foreach( SymbolValue special in specialSymbols )
		{
			foreach( Symbol symbol in symbols )
			{
				if( symbol._value == special )
				{
					if( output != string.Empty )
					{
						output += " & ";
					}
					output += symbol._name.ToUpper();
				}
			}
		}
		
		return output;
	}
}
