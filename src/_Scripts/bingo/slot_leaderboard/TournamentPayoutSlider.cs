/*
 * Runs a slide-down tournament payout panel. It starts with one LOADING row, and when
 * UpdatePayoutInfo gets data it rebuilds one row per payout level. The backgrounds grow by twenty
 * units for each row past seven, capped at 360, and past twenty-five rows a scroll area takes
 * over. SlideIn toggles the panel with a 0.4 second tween whose distance is the slide offset plus
 * the current growth. While a tween runs, _animating blocks new slides and defers payout rebuilds
 * until it ends. Player rank, score and Facebook state are forwarded to a TournamentSlotUi.
 */
using Facebook.Unity;
using ZENLANIX.Sessions;
using Holoville.HOTween;
using UnityEngine;
using UnityEngine.UI;
using ZENLANIX;
using System.Collections;
using System.Collections.Generic;


public class TournamentPayoutSlider : MonoBehaviour 
{
	// Display settings, these are offsets to match the design in the negative space
	private const float SLIDE_OFFSET = 250f;
	/// <summary>
	/// Vertical spacing between payout rows, and also the growth added per row beyond seven.
	/// </summary>
	private const float SLOT_HEIGHT = 20f;
	/// <summary>
	/// Rows that fit without growing the backgrounds; beyond 25 rows the growth is fixed and the
	/// scroll area takes over.
	/// </summary>
	private const int NUM_OF_SLOTS_NO_EXTENSION = 7;
	private const int NUM_OF_SLOTS_MAX_EXTENSION = 25;
	
	// User data
	public TournamentSlotUi _playerSlot;

	// Payout data
	public tk2dSlicedSprite _background;
	public TournamentPayoutSlot _paylineSlotPrefab;
	public tk2dSlicedSprite _paylineAreaBackground;
	public List<TournamentPayoutSlot> _paylines;

	public Transform _bottomMask;
	public tk2dUIScrollableArea _scrollArea;
	public GameObject _facebookButton; 

	// Info
	private TournamentPayoutLevel[] _payouts;
	/// <summary>
	/// How far the backgrounds have grown so far. It is kept so a rebuild applies only the
	/// difference and so slides cover the full height.
	/// </summary>
	private float _currentExtension;
	/// <summary>
	/// True once the slide-in tween has finished, false again after the slide-out tween finishes.
	/// </summary>
	private bool _shown;
	/// <summary>
	/// Set while a slide tween runs; it blocks new slides and defers payout rebuilds.
	/// </summary>
	private bool _animating;
	/// <summary>
	/// Keeps only one deferral coroutine waiting for a tween to end.
	/// </summary>
	private bool _waitingForAnimation;

	void Start()
	{
		_shown = false;
		_animating = false;
		_waitingForAnimation = false;

		_paylines  = new List<TournamentPayoutSlot>();
		// Placeholder row showing LOADING until UpdatePayoutInfo replaces it.
		_paylines.Add(CreateSlot(null, 0));
		_currentExtension = 0f;

		_scrollArea.gameObject.SetActive(false);

		// Initially off-screen
		transform.Translate(0f, SLIDE_OFFSET, 0f, Space.Self);

		// The login button shows only while the Facebook SDK reports no logged-in user; SlideIn
		// refreshes it each time.
		if (_facebookButton != null)
		{
			_facebookButton.SetActive(!FB.IsLoggedIn);
		} 
	}

	public void UpdatePlayerScore(double score)
	{
		_playerSlot.SetScore(score, false);
	}

	//callback from FB
	public void ConnectedToFacebook(string fbId)
	{
		_playerSlot.ConnectedToFacebook(fbId);
	}

	/// <summary>
	/// Clones the row prefab as its sibling at the prefab's position, then moves it down
	/// SLOT_HEIGHT per index, so index 3 lands 60 units below. Null data gives a LOADING row. A
	/// rank pair of [4,10] reads 4-10 and [1,1] reads 1, and amounts use group separators.
	/// </summary>
	TournamentPayoutSlot CreateSlot(TournamentPayoutLevel data, int index)
	{
		var newSlot = Instantiate(_paylineSlotPrefab);
	
		if (data != null)
		{
			if (data.p != null && data.p.Length == 2)
			{
				// This handles the case when everyone gets in 1st place
				if (data.p[0] == data.p[1])
				{
					newSlot._rank.text = data.p[0].ToString();
				}
				else
				{
					newSlot._rank.text = string.Format("{0}-{1}", data.p[0], data.p[1]);
				}
			}
			else
			{
				FC.Debug.LogError("Bad data in Tournament Payout Slot!");
			}

			newSlot._coins.text = data.c.ToString("N0");
			newSlot._xp.text = data.x.ToString("N0");	
		}
		else
		{
			newSlot._xp.text = "LOADING";
            newSlot._rank.text = "LOADING";
			newSlot._coins.text = "LOADING";
		}
		
		// Make sure the sprite renderers are rendered properly
		newSlot._rank.Commit();
		newSlot._xp.Commit();
		newSlot._coins.Commit();

		// Rearrange parent as a sibling
		newSlot.transform.parent = _paylineSlotPrefab.transform.parent;
		newSlot.transform.position = _paylineSlotPrefab.transform.position;
		newSlot.gameObject.layer = _paylineSlotPrefab.gameObject.layer;
		newSlot.name = string.Format("Payout slot : {0}", index);

		// Shift the created sloth down by an amount to make room for the others		
		newSlot.transform.Translate(0f, -SLOT_HEIGHT*index, 0f, Space.Self);
		newSlot.gameObject.SetActive(true);
		return newSlot;
	}

	/// <summary>
	/// Scans the leaderboard entries in order and hands only the first one belonging to the current
	/// player to the player row; if none match, the row is left as it was.
	/// </summary>
	public void UpdatePlayerInfo(LeaderboardResponse response)
	{
		// Find the user's data and update the slot
		var leaderboardRanks = response.r;

		for (int i = 0; i < leaderboardRanks.Count; i++)
		{
			if (leaderboardRanks[i].IsCurrentPlayer())
			{
				_playerSlot.SetData(leaderboardRanks[i], -3);
				break;
			}
		}
	}

	public void UpdatePayoutInfo(TournamentPayoutLevel[] payouts)
	{
		// Null or empty payouts are rejected and the rows already shown stay untouched.
		if (payouts == null || payouts.Length == 0)
		{
			FC.Debug.LogError("No data in TournamentPayoutSlider!");
			return;
		}

		// Stored before the animation check so the deferred rebuild uses the newest list; calls
		// arriving while a deferral waits just replace it.
		_payouts = payouts;
		if (_animating)
		{
			if (!_waitingForAnimation)
			{
				_waitingForAnimation = true;
				StartCoroutine(DoNotUpdatePayoutsWhileAnimatingCor());
			}
			return;
		}

		// All old rows, including the LOADING placeholder, are destroyed before the rebuild.
		if (_paylines != null && _paylines.Count > 0)
		{
			for (int i = 0; i < _paylines.Count; i++)
			{
				Destroy(_paylines[i].gameObject);
			}
		}

		_paylines = new List<TournamentPayoutSlot>();
		for (int i = 0; i < payouts.Length; i++)
		{
			_paylines.Add(CreateSlot(payouts[i], i));
		}

		// Example: 10 rows give (10-7)*20 = 60 units of growth; 30 rows give the fixed 360, with
		// 600 units of content shown through a 500-unit window.
		float newYExtension = 0;
		if (_paylines.Count > NUM_OF_SLOTS_NO_EXTENSION)
		{
			newYExtension = (_paylines.Count - 7)*SLOT_HEIGHT;
		}
		
		if (_paylines.Count > NUM_OF_SLOTS_MAX_EXTENSION)
		{
			newYExtension = 360f;
			_scrollArea.ContentLength = _paylines.Count*SLOT_HEIGHT;
			_scrollArea.VisibleAreaLength = 500f;
		}
				
		// If this is different grow/shrink the panel
		if (newYExtension != _currentExtension)
		{	
			// Only the difference is applied, so going from 60 back to 0 shrinks both backgrounds
			// by 60.
			float extensionLength = newYExtension - _currentExtension;
			
			Vector2 newSize = _background.dimensions;
			newSize.y += extensionLength;
			_background.dimensions = newSize;
			
			Vector2 newSize2 = _paylineAreaBackground.dimensions;
			newSize2.y += extensionLength;
			_paylineAreaBackground.dimensions = newSize2;

			// While hidden, the panel moves by the same amount, so the shown position reached by
			// sliding SLIDE_OFFSET plus the new extension stays where it was.
			if (!_shown)
			{
				// Recenter back just outside
				transform.Translate(0, extensionLength, 0, Space.Self);
			}			
			
			_currentExtension = newYExtension;	
		}
	}

	// Don't update the payouts while we're animating in or out, doesn't look right
	IEnumerator DoNotUpdatePayoutsWhileAnimatingCor()
	{
		// Checks once per frame. When the tween ends it clears the waiting flag so later calls can
		// defer again, then rebuilds from the latest stored payouts.
		while (_animating) { yield return 1; }
		_waitingForAnimation = false;
		UpdatePayoutInfo(_payouts);
	}

	/// <summary>
	/// Acts as a toggle: when hidden it enables the scroll area and slides down, and when shown it
	/// hands off to SlideOut. Calls during a tween are ignored. The tracking event records collapse
	/// or expand from the state before the toggle.
	/// </summary>
	public void SlideIn()
	{
		if (!_animating)
		{
			if (_facebookButton != null)
			{
				_facebookButton.SetActive(!FB.IsLoggedIn);
			}

			TrackingEngine.UploadEvent(
				new TrackingEvent(TrackingEventCategory.tournament)
				{
					sub1 = TrackingEventSub1.dialog,
					sub2 = TrackingEventSub2.top_bar,
					sub6 = (_shown? TrackingEventSub6.collapse : TrackingEventSub6.expand).ToString(),
					val = 1
				}, true);

			if (!_shown)
			{
				_animating = true;
				_scrollArea.gameObject.SetActive(true);
				Vector3 destination = transform.localPosition;
				// Example: with 60 units of growth the panel moves down 310 units.
				destination.y -= (SLIDE_OFFSET + _currentExtension);
				HOTween.To(
					transform,
					0.4f,
					new TweenParms().Prop(
						              "localPosition",
						              destination,
						              false
					              ).Ease(EaseType.EaseOutQuad).
						OnComplete(() => { _animating = false; _shown = true;}));
			}
			else
			{
				SlideOut();
			}
		}
	}
	
	/// <summary>
	/// Reverses SlideIn over the same distance. On completion it hides the scroll area and resets
	/// its content to the origin, so the next opening starts unscrolled.
	/// </summary>
	void SlideOut()
	{
		if (!_animating && _shown)
		{
			_animating = true;
			Vector3 destination = transform.localPosition;
			destination.y += (SLIDE_OFFSET + _currentExtension);
			HOTween.To(
				transform,
				0.4f,
				new TweenParms().Prop(
					"localPosition",
					destination,
					false
				).Ease(EaseType.EaseOutQuad).
				OnComplete(() => { _animating = false; _shown = false; _scrollArea.gameObject.SetActive(false); _scrollArea.contentContainer.transform.localPosition = Vector3.zero;}));
		}
	}

	void ShowRankingScreen()
	{
		// Show the ranking screen
		TournamentDataManager.instance.ShowRankingScreen("", false, -1);
	}
	
	/// <summary>
	/// An empty stored Facebook user id is taken as not logged in, which starts the login and
	/// records the click; otherwise the identity screen opens.
	/// </summary>
	void FacebookButtonClicked()
	{
		// Attempt to login if not already logged in, otherwise forward to the identity screen
		if (string.IsNullOrEmpty(DataPersister.instance._FacebookUserId))
		{
			SocialNetworkFacebook.FacebookLogin(OnFbConnected, OnFbError, false);

			TrackingEngine.UploadEvent(
				new TrackingEvent(TrackingEventCategory.channel)
				{
					sub1 = TrackingEventSub1.fb_connect,
					sub2 = TrackingEventSub2.button,
					sub4 = "tournament",
					sub6 = TrackingEventSub6.click.ToString(),
					cnt = 1
				}, true);
		}
		else
		{
			UiManager.instance.ShowTournamentFacebookIdentityScreen();
		}
	}

	public void OnFbConnected( string firstName )
	{
	}

	public void OnFbError(string error)
	{
		// Login failures are reported to the remote error log, tagged with this class name.
		RemoteSaves.instance.UploadUserError("TournamentPayoutSlider", "OnFbError: " + error, false);
	}
	
	/// <summary>
	/// Returns true when the press was consumed because the panel was shown. A press during the
	/// slide-out tween still returns true without starting another tween.
	/// </summary>
	public bool BackButtonPressed()
	{
		// See if the back button was pressed
		if (_shown) 
		{
			SlideOut();
			return true;
		}
		return false;
	}
}
