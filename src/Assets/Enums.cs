/*
 * Declares the game-wide enumerations: download options and sources, forced wins, reel spin
 * behaviour and sounds, symbols, themes, promos, platforms and tracking event fields. Every member
 * has an explicit number, and some lists skip values or go negative, so a member's value comes
 * from that number rather than its position. DownloadFlags, ForcedWinType, PromoFilterBits and
 * SyncType carry [Flags].
 */
using System;

public enum CoinSpewType
{
	Normal = 0,
	FreeSpinning = 1,
	NormalReversed = 2,
}

/// <summary>
/// Values run row by row over a 3×3 grid, so value / 3 gives the row and value % 3 the column; for
/// example, CenterRight = 5 gives row 1, column 2.
/// </summary>
public enum DockPosition
{
	TopLeft = 0,
	TopMiddle = 1,
	TopRight = 2,
	CenterLeft = 3,
	Center = 4,
	CenterRight = 5,
	BottomLeft = 6,
	BottomMiddle = 7,
	BottomRight = 8,
}

/// <summary>
/// Each member is a single bit, so options combine with |; for example, Texture | CacheToDisk is 2
/// + 16 = 18, and None (0) means no option is set.
/// </summary>
[Flags]
public enum DownloadFlags
{
	None = 0,
	AssetBundle = 1,
	Texture = 2,
	SpritePacking = 4,
	External = 8,
	CacheToDisk = 16,
	CacheToMemory = 32,
	DownloadOneAtATime = 64,
	Promo = 128,
	Theme = 256,
	Background = 512,
}

/// <summary>
/// DownloadRequestSourceCount equals the number of members before it (values 0 to 7), so it does
/// not count itself.
/// </summary>
public enum DownloadRequestSource
{
	SlotMachine = 0,
	Promo = 1,
	ThemeSelector = 2,
	Retry = 3,
	TournamentsLobby = 4,
	TournamentsHistory = 5,
	TournamentsResults = 6,
	Dummy = 7,
	DownloadRequestSourceCount = 8,
}

[Serializable]
public enum FCScriptAnimCoordinatesType
{
	Global = 0,
	Local = 1,
}

[Serializable]
public enum FCScriptAnimLoopType
{
	Loop = 0,
	BackAndForth = 1,
	OneTime = 2,
}

/// <summary>
/// Only None through Xp are single bits; members from 17 on are plain numbers that share bits with
/// lower ones. For example, Jackpot = 17 = BigWin | Xp, so Enum.HasFlag(Jackpot) is also true for
/// that combination.
/// </summary>
[Flags]
public enum ForcedWinType
{
	None = 0,
	BigWin = 1,
	Scatter = 2,
	Bonus = 4,
	Win = 8,
	Xp = 16,
	Jackpot = 17,
	ExpandingWildOnTheLastReel = 18,
	BonusSymbolOnMidReel = 19,
	BigWinOver10 = 20,
	BigWinOver25 = 21,
	BigWinOver50 = 22,
	WinWithSymbol = 23,
	WinWithWildsCount = 24,
	WinOverX = 25,
	ScattersCount = 26,
	AllSymbolsOnReelAre = 27,
	NoWin = 28,
	ScatterWinWithSymbol = 35,
}

/// <summary>
/// Lists BigWin, Scatter, Bonus and Win as consecutive values 0 to 3, where ForcedWinType gives the
/// same names the bits 1, 2, 4 and 8.
/// </summary>
public enum ForcedWinTypeArray
{
	BigWin = 0,
	Scatter = 1,
	Bonus = 2,
	Win = 3,
}

public enum FreeSpinSelectionType
{
	None = 0,
	BonusPrize = 1,
	Multiplier = 2,
	StaticScreen = 3,
}

public enum GameState
{
	Lobby = 0,
	SlotMachine = 1,
}

public enum OverlayReplacementType
{
	None = 0,
	Special = 1,
	Payline = 2,
}

public enum PaylineResultMatchType
{
	None = 0,
	Scatter = 1,
	InARow = 2,
}

public enum PersistedDataType
{
	None = 0,
	PersistedData = 1,
	UserTrackingData = 2,
	SocialNetworkIdToGuidMap = 3,
	DeviceIdToGuidMap = 4,
	DeletedGuids = 5,
	GuidResponse = 6,
}

/// <summary>
/// Each non-zero value equals its scale factor (OneX 1, TwoX 2, FourX 4), leaving 3 unused;
/// AutoDetect is 0.
/// </summary>
public enum PlatformResolutionPlatform
{
	AutoDetect = 0,
	OneX = 1,
	TwoX = 2,
	FourX = 4,
}

public enum PlatformType
{
	Test = 0,
	iOS = 1,
	Android = 2,
	Web = 3,
	AndroidWeb = 4,
	AndroidAmazon = 5,
}

public enum PromoActionType
{
	None = 0,
	BonusXp = 1,
	SkuBundle = 2,
	Info = 3,
	ThemeUnlock = 4,
	ValueAdd = 5,
	ChangePaylines = 6,
	ChangePayouts = 7,
	ChangeReels = 8,
	ProgressiveSale = 9,
	ProgressiveSaleValueAdd = 10,
	PlayTournament = 11,
	ProgressiveSaleDiscount = 12,
	ProgressiveSaleValueAddDirect = 13,
	PlayTournamentUnlock = 14,
	ShowCoinStore = 15,
	OneTimeSale = 16,
	ChangeSlotTuning = 17,
	NewCoinStore = 18,
	OpenFullScreenPromo = 19,
	GoToTheme = 20,
	OpenTheme = 21,
	OpenCoinStore = 22,
	LobbyPromo = 23,
	AutoOpenFullScreenPromo = 24,
}

/// <summary>
/// Backed by a short rather than an int, so the type holds 16 bits.
/// </summary>
[Flags]
public enum PromoFilterBits : short
{
	None = 0,
	NoPurchasesYet = 1,
}

public enum ReelSpinFreeSpinEnum
{
	DontCare = 0,
	FreeSpinning = 1,
	NotFreeSpinning = 2,
	WonFreeSpins = 3,
	WonMoreFreeSpins = 4,
}

/// <summary>
/// None is 11 rather than 0, so a default or zero-initialised ReelSpinMovement is Rumble, not None.
/// </summary>
public enum ReelSpinMovement
{
	Rumble = 0,
	Normal = 1,
	Reverse = 2,
	BreatheUp = 3,
	Nudge = 4,
	ReverseNudge = 5,
	Sync = 6,
	Cascading = 7,
	BounceStop = 8,
	ReverseSync = 9,
	ReverseCascade = 10,
	None = 11,
}

public enum ReelSpinSFX
{
	None = 0,
	Build1 = 1,
	BonusLand = 2,
	ScatterLand = 3,
	WildLand = 4,
	NormalReelStop = 5,
	Shing = 6,
	BonusTrigger = 7,
	ScatterTrigger = 8,
	VOBonus = 9,
	VOOneMore = 10,
	VOChance = 11,
	VODoubleWildChance = 12,
	Nudge1 = 13,
	Nudge2 = 14,
	Nudge3 = 15,
	Nudge4 = 16,
	Nudge5 = 17,
	Rumble = 18,
	VO1Bonus = 19,
	VO2Bonus = 20,
	VO3Bonus = 21,
	VO4Bonus = 22,
	VO5Bonus = 23,
	VO6Bonus = 24,
	VO7Bonus = 25,
	VO8Bonus = 26,
	VO9Bonus = 27,
	VO10Bonus = 28,
	VORetrigger = 29,
	VOTwoMore = 30,
	ThemeLaughingHead = 31,
	VOBonusToWild = 32,
	Cascade = 33,
	RiserEnd = 34,
	RumbleV2 = 35,
	RumbleV3 = 36,
}

public enum ReelSpinWinTypeEnum
{
	DontCare = 0,
	Win = 1,
	DontWin = 2,
	FourOfAKind = 3,
	FiveOfAKind = 4,
}

public enum SlotMachineBonusGameType
{
	OldBonus = 0,
	Pachinko = 1,
	WhackAMole = 2,
	PeterPan = 3,
	ProgressivePick = 4,
	GenericMinigame = 5,
	Wheel = 6,
}

/// <summary>
/// Every member is negative except END_ENUM, which is 0.
/// </summary>
public enum SlotMachineThemeType
{
	Promos = -9,
	Tournamjents = -8,
	Blackack = -7,
	BonusWheel = -6,
	TestSmall = -5,
	TestBig = -4,
	Global = -3,
	SpewManager = -2,
	None = -1,
	END_ENUM = 0,
}

/// <summary>
/// Keeps most negative numbers of SlotMachineThemeType, some spelled differently; -2 is
/// TreasureChest here and -10 is added. The themes take 0 to 11, and END_ENUM = 12 equals their
/// count.
/// </summary>
public enum SlotMachineThemeTypeLegacy
{
	Promos2 = -10,
	Promos = -9,
	Tournaments = -8,
	Blackjack = -7,
	BonusWheel = -6,
	TestSmall = -5,
	TestBig = -4,
	Global = -3,
	TreasureChest = -2,
	None = -1,
	Alladin = 0,
	LittleMermaid = 1,
	SherlockHolmes = 2,
	PeterPan = 3,
	AliceInWonderland = 4,
	KingArthur = 5,
	GoldenDragons = 6,
	Buffalo = 7,
	Zeus = 8,
	Dracula = 9,
	Oz = 10,
	LifeOfPi = 11,
	END_ENUM = 12,
}

public enum SocialNetworkActionType
{
	Send = 0,
	Askfor = 1,
	Invite = 2,
	FreeGift = 3,
}

public enum SocialNetworkType
{
	None = 0,
	Facebook = 1,
}

public enum SymbolType
{
	Low = 0,
	Mid = 1,
	Hi = 2,
}

/// <summary>
/// Low1–Low7 take 1–7 and Mid1–Mid7 take 8–14, so for a Low or Mid member (value - 1) / 7 gives the
/// tier and (value - 1) % 7 + 1 the rank. For example, Mid3 = 10 gives tier 1, rank 3; END_ENUM =
/// 25 is one past the last member.
/// </summary>
public enum SymbolValue
{
	None = 0,
	Low1 = 1,
	Low2 = 2,
	Low3 = 3,
	Low4 = 4,
	Low5 = 5,
	Low6 = 6,
	Low7 = 7,
	Mid1 = 8,
	Mid2 = 9,
	Mid3 = 10,
	Mid4 = 11,
	Mid5 = 12,
	Mid6 = 13,
	Mid7 = 14,
	Hi_Wild = 15,
	Hi_Bonus = 16,
	Hi_Scatter = 17,
	Xp_Star = 18,
	Hi_Expanding_Scatter = 19,
	Hi_Expanding_Wild = 20,
	Hi_Special1 = 21,
	Tournament_Symbol = 22,
	Jackpot_Symbol = 23,
	Hi_Special2 = 24,
	END_ENUM = 25,
}

public enum SymbolWinAnimationType
{
	Default = 0,
	ProgressiveJackpot = 1,
}

/// <summary>
/// ModelView = 3 equals Model | View, so a value with both bits set is reported by ToString as
/// ModelView.
/// </summary>
[Flags]
public enum SyncType
{
	None = 0,
	Model = 1,
	View = 2,
	ModelView = 3,
}

/// <summary>
/// Members are lower case with underscores, and ToString returns the name as written; for example,
/// dynamic_tuning gives "dynamic_tuning".
/// </summary>
public enum TrackingEventCategory
{
	ftue = 0,
	session = 1,
	play = 2,
	channel = 3,
	purchase = 4,
	spend = 5,
	collect = 6,
	debug = 7,
	settings = 8,
	dialog = 9,
	audio = 10,
	voiceover = 11,
	tournament = 12,
	facebook = 13,
	dynamic_tuning = 14,
	ads = 15,
	free = 16,
	send = 17,
	vip = 18,
	attribution = 19,
}

public enum TrackingEventSub1
{
	none = 0,
	session_complete = 1,
	email = 2,
	fb_request = 3,
	sms = 4,
	coins = 5,
	frame_rate = 6,
	download_time = 7,
	notification = 8,
	fb_feed = 9,
	error = 10,
	rate = 11,
	/// <summary>
	/// adminFix and admin_fix are separate members with values 12 and 13, so they are neither equal
	/// nor interchangeable.
	/// </summary>
	adminFix = 12,
	admin_fix = 13,
	loading_message = 14,
	download_update = 15,
	pachinko = 16,
	bundle = 17,
	fb_feed_sender = 18,
	fb_feed_clicker = 19,
	fb_request_sender = 20,
	fb_request_clicker = 21,
	promo = 22,
	fb_connect = 23,
	fully_loaded_time = 24,
	startup_time = 25,
	chartboost = 26,
	survey = 27,
	daily = 28,
	blackjack = 29,
	voiceover = 30,
	info = 31,
	memory_warning = 32,
	dialog = 33,
	start = 34,
	result = 35,
	memory_warning_startup = 36,
	startup_time_native = 37,
	coin_store = 38,
	notification_register = 39,
	age_gate = 40,
	force_odds = 41,
	download = 42,
	changed_guid = 43,
	error_dialog = 44,
	fb_friend_invite = 45,
	faq_update = 46,
	full_screen_window = 47,
	incent_video = 48,
	interstitial = 49,
	offer_wall = 50,
	cloud_sync = 51,
	send = 52,
	fb_canvas_startup_time = 53,
	vip_points = 54,
	attributionchanged = 55,
	migration = 56,
	app_crash = 57,
}

public enum TrackingEventSub2
{
	none = 0,
	level_up = 1,
	invite = 2,
	enter_game = 3,
	spin = 4,
	wins = 5,
	sound = 6,
	music = 7,
	unlock = 8,
	gift = 9,
	prize_wheel = 10,
	hand = 11,
	doubledown = 12,
	options = 13,
	notification = 14,
	upgrade_chest = 15,
	lobby = 16,
	left_bar = 17,
	top_bar = 18,
	history = 19,
	result = 20,
	identity = 21,
	ranking = 22,
	bet = 23,
	tournament = 24,
	not_tournament = 25,
	error = 26,
	screen = 27,
	connected = 28,
	login = 29,
	/// <summary>
	/// The @ lets required, a C# keyword, serve as a member name; the name itself is required, and
	/// ToString returns it without the @.
	/// </summary>
	@required = 30,
	optional = 31,
	availability = 32,
	finished = 33,
	got_coins = 34,
	interstitial = 35,
	button = 36,
	collect_bonus = 37,
	connect_gift = 38,
	friends = 39,
	return_gift = 40,
	collect_daily = 41,
	decay = 42,
	purchase = 43,
}

public enum TrackingEventSub5
{
	none = 0,
	bet = 1,
	win = 2,
	big_win = 3,
	bonus_game = 4,
	scatter = 5,
	scatter_coins = 6,
	admin = 7,
	bonus_game_pachinko = 8,
	level_up = 9,
	days = 10,
	seen = 11,
	play = 12,
	close = 13,
	facebook = 14,
	sms = 15,
	email = 16,
	rate = 17,
	tournament = 18,
	reel = 19,
	guest = 20,
	end_tournament = 21,
	free_gift_manager = 22,
	background_update = 23,
	gem = 24,
	tournament_load_time = 25,
	earn = 26,
	blackjack = 27,
	jackpot = 28,
	progressive = 29,
	age_selected = 30,
}

public enum TrackingEventSub6
{
	none = 0,
	NewUser = 1,
	click = 2,
	send = 3,
	USD = 4,
	on = 5,
	off = 6,
	yes = 7,
	no = 8,
	later = 9,
	claim = 10,
	view = 11,
	win = 12,
	open = 13,
	close = 14,
	voice = 15,
	novoice = 16,
	reset = 17,
	DAU = 18,
	coin = 19,
	gem = 20,
	expand = 21,
	collapse = 22,
	rank = 23,
	exp = 24,
	skip = 25,
	spin = 26,
	show_begin = 27,
	show_end = 28,
	fail = 29,
	success = 30,
	review = 31,
	feedback_click = 32,
	alternate_download = 33,
	prize_display = 34,
	hide = 35,
}

public enum TrackingEventType
{
	None = 0,
	spin = 1,
	feature_win = 2,
	win_freq = 3,
	change_machine = 4,
	change_bet = 5,
	level_up = 6,
	coin_store = 7,
	promo = 8,
	bonus_chest = 9,
	daily_bonus = 10,
	options = 11,
	pay_table = 12,
	scroll = 13,
	connect = 14,
	gift = 15,
	unlock_machine = 16,
	vip_level_up = 17,
	vip_decay = 18,
	tournament = 19,
	attribution_changed = 20,
	free_spins = 21,
	pachinko = 22,
	excalibur_game = 23,
	grail_pick = 24,
	hourly_bonus = 25,
	out_of_coin = 26,
	ad = 27,
	excalibur_room = 28,
	iapOffer = 29,
	saleOffer = 30,
}

/// <summary>
/// Values are grouped in blocks of a hundred: spin counts from 0, levels from 100, bonus games from
/// 300, slot machines from 400, coin and purchase events from 500, further ones from 700, and Win1
/// at 900.
/// </summary>
public enum TrackingObjective
{
	Spin1 = 0,
	Spin10 = 1,
	Spin20 = 2,
	Spin50 = 3,
	Spin100 = 4,
	Spin200 = 5,
	Spin300 = 6,
	Level2 = 100,
	Level6 = 101,
	Level9 = 102,
	BonusGame1 = 300,
	BonusGame3 = 301,
	BonusGame5 = 302,
	BonusGame10 = 303,
	SlotMachine1 = 400,
	SlotMachine2 = 401,
	SlotMachine3 = 402,
	SlotMachine4 = 403,
	SawOutOfMoneyMessage = 500,
	SawScreenCoins = 501,
	BoughtCoins = 502,
	BoughtPromo = 503,
	FacebookConnected = 700,
	Survey = 701,
	GotIncentivizedPushReward = 702,
	Win1 = 900,
}
