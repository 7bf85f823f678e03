/*
 * Slides the lobby's bottom bar with DOTween between its resting position and an offset hidden
 * position. Awake waits for the uGUICanvasAutoScaler: it calls Initialize at once if the scaler is
 * ready, otherwise it subscribes to the scaler's event. Initialize records the resting position
 * and then hides the bar. Show and Hide do nothing before that point. Each kills any running slide
 * before starting its own and raises its completion event when the slide ends.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class LobbyBottomBar : MonoBehaviour
{
	protected bool _isHidden;
	public event Action _onShowComplete;
	public event Action _onHideComplete;
	protected bool _initialized;
	public tk2dFcButtonWrapper[] _buttons;
	public Transform[] _uiSlots;
	public tk2dFcButtonWrapper _vipButton ;
	public tk2dFcButtonWrapper _buyButton ;
	#region Unity code
	#region added methods
	public bool IsHidden
	{ get { return _isHidden; } }
	public bool IsInitialized
	{ get { return _initialized; } }

	public Vector2 _hideOffset = Vector2.zero;
	public float _hideDuration = 0.25F;

	protected Vector2 _initialPos = Vector2.zero;
	protected RectTransform _rect;
	protected uGUICanvasAutoScaler _scaler;
	public static LobbyBottomBar instance = null;
	private Tweener _hideTweener = null;
	#endregion

	void Awake()
	{
		instance = this;
		_rect = GetComponent<RectTransform>();
		_scaler = GetComponent<uGUICanvasAutoScaler>();
		// Without a scaler the bar never initializes, so Show and Hide stay no-ops.
		if ( _scaler != null )
		{
			if ( _scaler.IsInitialized )
				Initialize();
			else
				_scaler._onInitialized += Initialize;
		}
	}

	protected void Initialize()
	{
		// Captured after the scaler has run, so later Show calls return to the scaled resting
		// position.
		_initialPos = new Vector2(_rect.position.x, _rect.position.y);
		_initialized = true;
		// Unsubscribes so a later scaler event does not re-record the position or hide the bar
		// again.
		_scaler._onInitialized -= Initialize;
		// _isHidden starts false, so this first Hide passes its guard and slides the bar away.
		Hide();
	}
	#endregion

	public void Show()
	{
		if ( !IsInitialized ) return;
		if ( !IsHidden ) return;

		_isHidden = false;

		// Killing the previous tween stops a half-finished Hide from competing with this Show, and
		// the interrupted slide's completion event is not raised.
		if (_hideTweener != null) {
			_hideTweener.Kill();
			_hideTweener = null;
		}
		_hideTweener = _rect.DOLocalMove (_initialPos, _hideDuration).OnComplete
			(
				() => {
					if (_onShowComplete != null) _onShowComplete ();
				}
			);
	}

	public void Hide()
	{
		if ( !IsInitialized ) return;
		if ( IsHidden ) return;

		_isHidden = true;

		if (_hideTweener != null) {
			_hideTweener.Kill();
			_hideTweener = null;
		}
		// The hidden target is the resting position plus _hideOffset; an offset of (0, -200) moves
		// the bar 200 units down.
		_hideTweener = _rect.DOLocalMove (_initialPos + _hideOffset, _hideDuration).OnComplete
			(
				() => {
					if (_onHideComplete != null) _onHideComplete ();
				}
			);
	}
	
	public void ConnectToFB(string descr)
	{
		// OnFacebookConnected is passed for both callback arguments. The tracking event is
		// uploaded whatever the login result is.
		SocialNetworkFacebook.FacebookLogin(OnFacebookConnected, OnFacebookConnected, false);
		{
			var evt1 = new TrackingEvent(TrackingEventCategory.channel);
			evt1.sub1 = TrackingEventSub1.fb_connect;
			evt1.sub2 = TrackingEventSub2.button;
			evt1.sub4 = descr;
			evt1.sub6 = TrackingEventSub6.click.ToString();
			evt1.cnt = 1;
			TrackingEngine.UploadEvent(evt1);
		}
	}

	public void OnFacebookConnected(string response)
	{
	}

	public void AddCreditsButton(Transform btn)
	{
		UiManager.instance.AddCreditsButton( btn, false); 
	}
}
