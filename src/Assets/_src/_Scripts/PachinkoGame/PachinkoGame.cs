/*
 * Runs the pachinko bonus round. Awake tunes global physics and enlarges the help text, Start
 * prices every bucket from the last bet and sets the starting ball count, and AfterShowCor unlocks
 * play after two seconds or a tap. Each touch release passes through Update into HandleClick,
 * which spends a ball and spawns a PachinkoBall. FixedUpdate periodically removes stuck, fallen or
 * old balls and refunds them. Balls call back into AddCoins, AddBall and BallRemoved, and the last
 * of these starts EndGamePachinko once the _balls set and the remaining count are both empty. The
 * static instance is the link the balls use.
 */
#pragma warning disable 429, 162 // Unreachable code detected & is Obsolete
#pragma warning disable 618 // CurrentUISkin deprecated
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using Holoville.HOTween;

public class PachinkoGame : MiniGameBase
{
	/// <summary>
	/// OnStart and OnBallDrop are the hooks PachinkoGameFlowHints subscribes to for showing help
	/// messages.
	/// </summary>
	public Action<PachinkoGame> OnStart;
	public Action<PachinkoGame> OnBallDrop;

	public static PachinkoGame instance;

	public PachinkoBall _ballPrefab;
	public Transform _ballRoot;
	/// <summary>
	/// Stored as a float, but it only ever changes by whole steps.
	/// </summary>
	public float _ballsRemaining;
	public TextBoxProxy _ballsRemainingText;
	public TextBoxProxy _helpText;
	private Vector3 _helpTextPos;
	private Vector3 _helpTextScale;

	public bool _use3DPhysics = true;
	/// <summary>
	/// Taps whose world x is 500 or more units from the game root's x do not launch a ball.
	/// </summary>
	public const float BOUNDARY = 500f;
	
	public const double START_BALLS = 10;
	public const double IAP_BALLS = 20;
	private bool _forceStartGame;
	private float _startTime;
	
	public HashSet<PachinkoBall> _balls = new HashSet<PachinkoBall>();
	public GameObject _ballInBucketParticlePrefab;
	public GameObject _ballCollisionParticlePrefab;
	public tk2dSprite _bg;
	public tk2dSprite _ballIcon;
	public PachinkoBucket[] _buckets;
	public PachinkoPeg[] _pegGroup1;
	public PachinkoPeg[] _pegGroup2;
	public bool _testMode;

	private float _nextBallStopCheckTime;
	private float _nextBallSpawnTime;
	private Camera _camera;

	protected override void Awake()
	{
		if (!Application.isPlaying)
		{
			return;
		}
		
		_testMode = false;
		instance = this;
		base.Awake();
		_miniGameType = TrackingEventType.pachinko;
		_trackingName = "pachinko_bonus";
		
		// These Physics settings are global, so they stay in effect for every other scene object
		// after this game.
		if (_use3DPhysics == true)
		{
			Physics.bounceThreshold = 150;
			Physics.sleepThreshold = 500;
			Physics.solverIterationCount = 3;
			Physics.gravity = new Vector3(0, -1200f, 0);
		}
		
		Time.maximumDeltaTime = 1f;

		_nextBallStopCheckTime = Time.time + 5f;
		_camera = UiManager.instance._cameraUi;
		_forceStartGame = false;
		
		_helpTextScale = _helpText.transform.localScale;
		_helpTextPos = _helpText.transform.localPosition;
		// The help text starts enlarged 1.5 times at an intro position; the stored original
		// position and scale are restored later by AfterShowCor.
		_helpText.transform.localPosition = new Vector3(312f, -333f, 0);
		_helpText.transform.localScale = _helpTextScale * 1.5f;
	}

	protected override void Start()
	{
		if (!Application.isPlaying)
		{
			return;
		}
		
		Vector3 p = transform.localPosition;
		p.z = -600f;
		transform.localPosition = p;
		
		base.Start();
		StartCoroutine(SetBucketValue());
		// With a delayed start, neither the starting balls nor the OnStart event is set up here.
		if(_delayedStart)
		{
			return;
		}
		SetBallsRemaining((float)START_BALLS);

		if (OnStart != null)
		{
			OnStart(this);
		}
	}
	
	private bool _gameEnded = false;
	
	void FixedUpdate()
	{
		// The first check runs 5 seconds after Awake, and later checks run every 1.5 seconds.
		if (Time.time >= _nextBallStopCheckTime)
		{
			_nextBallStopCheckTime = Time.time + 1.5f;
			if (_balls.Count <= 0)
			{
				return;
			}
			
			foreach (PachinkoBall ball in _balls)
			{
				if (ball._caught)
				{
					continue;
				}
				bool destroyBall = false;
				
				// Destroy balls that are taking too long.
				if (ball._spawnTime <= Time.time - 20f)
				{
					destroyBall = true;
				}

				// 3D physics.
				if (ball._rb != null)
				{
					// Falls off screen, destroy
					if (ball._rb.position.y <= -2000f)
					{
						destroyBall = true;
					}
					
					if (ball._rb.IsSleeping())
					{
						ball._sleepingCheckCounter++;
					}
					else 
					{
						if (ball._rb.velocity.sqrMagnitude <= 0.05f && ball._rb.angularVelocity.sqrMagnitude <= 0.05f)
						{
							ball._sleepingCheckCounter++;
						}
						else
						{
							ball._sleepingCheckCounter = 0;
						}
					}
				}

				// 2D physics.
				if (ball._rb2D != null)
				{
					// Falls off screen, destroy
					if (ball._rb2D.position.y <= -2000f)
					{
						destroyBall = true;
					}
					
					if (ball._rb2D.IsSleeping())
					{
						ball._sleepingCheckCounter++;
					}
					else if (ball._rb2D.velocity.sqrMagnitude <= 0.05f && ball._rb2D.angularVelocity <= 0.05f)
					{
						ball._sleepingCheckCounter++;
					}
					
					float travelDist = (ball._lastTrackedPosition-ball._t.position).magnitude;
		
					// For 2D balls one check can add up to two to the counter, once for a sleeping
					// or slow body and once for moving under 30 units. Moving 30 units or more
					// resets it even after a slow-body increment.
					if (travelDist < 30f)
					{
						ball._sleepingCheckCounter++;
					}
					
					else 
					{
						ball._lastTrackedPosition = ball._t.position;
						ball._sleepingCheckCounter = 0;
					}
				} 
		
				// Remove balls that stayed still over several checks
				if ((ball._sleepingCheckCounter >= 3) || destroyBall)
				{
					StartCoroutine(ball.Destroy());
					// Stuck or expired balls are refunded, so the player does not lose them.
					AddBall();
				}
			}
		}
	}

	
	IEnumerator SetBucketValue()
	{
		PachinkoBucket[]buckets = GetComponentsInChildren<PachinkoBucket>();
		double lastBet = SlotMachine.instance._model._lastBetAmount;

		if ( TournamentDataManager.instance.GuamStyleTournamentPoints() )
		{
			lastBet = TournamentDataManagerModel.GetBonusGameBasePointsForBet( lastBet );
		}

		foreach (PachinkoBucket bucket in buckets)
		{
			// Example: a last bet of 100 with a _coinValue of 2.5 pays 250. A bet of 1 with a
			// _coinValue of 0.5 gives 0.5, which is raised to the minimum of 1.
			double bucketVal = Math.Round(bucket._coinValue, 2);
			double val = lastBet * bucketVal;
			if (val < 1)
            {
				val = 1;
			}
			bucket.SetCoinValue(val);
        }
		yield break;
    }
	
	protected override void AfterShow()
	{
		StartCoroutine(AfterShowCor());
	}
	
	IEnumerator AfterShowCor()
	{
		_startTime = Time.time + 2.0f;
		
		// Play unlocks after two seconds, or sooner if a tap during _showing sets _forceStartGame.
		while(Time.time < _startTime && !_forceStartGame)
		{
			yield return 1;
		}
		
		_showing = false;
		HOTween.To(_helpText.transform, 0.5f, new TweenParms().Prop("localPosition", _helpTextPos));
		HOTween.To(_helpText.transform, 0.5f, new TweenParms().Prop("localScale", _helpTextScale));
	}
	
	public void SetBallsRemaining(float balls)
	{
		_ballsRemaining = balls;
		UpdateBallsRemainingText();
	}
	
	public void AddBall()
	{
		_ballsRemaining++;
		// _trackingVal1 counts balls used, so every refund subtracts one and every launch adds
		// one.
		_trackingVal1--;
		UpdateBallsRemainingText();
	}
	
	void UpdateBallsRemainingText()
	{
		_ballsRemainingText.text = string.Format("x {0}", _ballsRemaining.ToString());
	}
	
	public void AddCoins(double coins)
	{
		// In tournament-points mode the credit display is prefixed with a sprite tag.
		string prefix = TournamentDataManager.instance.GuamStyleTournamentPoints() ? "<sprite=0>" : string.Empty;

		_totalCoinsCreditBalance.AddCredits(
				coins, 
				true, 
				false, 
				CreditBalanceModel.Giver.Normal,
				preText: prefix
			);
		_totalWinnings+=coins;
	}
	
	/// <summary>
	/// With cameraCoords false, clickPosition.x is taken as a world x with no boundary check.
	/// Otherwise the screen point is projected at the camera-to-game distance. The ball spawns at y
	/// 788 and the game root's z plus zMod.
	/// </summary>
	void HandleClick(Vector2 clickPosition, float zMod=0, bool cameraCoords=true)
	{
		Vector3 touchPos = Vector3.zero;
		bool shouldLaunch = true;
		float x;
		
		if (cameraCoords == true)
		{
			touchPos = _camera.ScreenToWorldPoint(new Vector3(clickPosition.x, clickPosition.y, Vector3.Distance(_camera.transform.position, _t.position)));
			x = touchPos.x;
			
			if (x <= (-BOUNDARY + _t.position.x))
			{
				shouldLaunch = false;
			}
			else if (x >= (BOUNDARY + _t.position.x))
			{
				shouldLaunch = false;
			}
		}
	
		// Force ball spawn position, no need to clamp.
		else
		{
			touchPos.x = clickPosition.x;
			x = touchPos.x;
		}
		
		if (shouldLaunch == false)
		{
			return;
		}
		
		// A tap during the intro only ends the intro; it does not launch a ball.
		if (_showing == true)
		{
			_forceStartGame = true;
			return;
		}
		
		if (_testMode == false)
		{
			if (_ballsRemaining == 0)
			{
				return;
			}
			
			_ballsRemaining--;
			_trackingVal1++;
			UpdateBallsRemainingText();
		}
		
		else
		{
			// Test mode adds a ball on every launch instead of spending one, so the count never
			// runs out.
			_ballsRemaining++;
			_trackingVal1--;
			UpdateBallsRemainingText();
		}
		
		PachinkoBall newBall = GameObject.Instantiate(_ballPrefab) as PachinkoBall;
		newBall._t.parent = _ballRoot;
		newBall._t.localPosition = newBall._t.localPosition.SetZ(-1f);
	
		newBall.Launch(new Vector3(x, 788f, _t.position.z + zMod));
		
		_balls.Add(newBall);

		if (OnBallDrop != null)
		{
			OnBallDrop(this);
		}
	}
	
	public void BallRemoved()
	{
		// Test mode never ends the game.
		if (_testMode == false && _balls.Count == 0 && _ballsRemaining == 0)
		{
			StartCoroutine(EndGamePachinko());
		}
	}

	void Update()
	{
		if(Input.touchCount > 0)
		{
			var touchInput = Input.GetTouch(0);
			if (touchInput.phase == TouchPhase.Ended)
			{
				// Launches are limited to one every 0.25 seconds of fixed time.
				if(Time.fixedTime >= _nextBallSpawnTime)
				{
					_nextBallSpawnTime = Time.fixedTime + 0.25f;
					//Manually call click handler instead of referencing input because input is marked as Ended only once.
					HandleClick(touchInput.position);
				}
			}
		}
	}

	public IEnumerator EndGamePachinko()
	{
		// The _gameEnded flag ensures that repeated BallRemoved calls start the ending only once.
		if (_gameEnded == false)
		{
			_gameEnded = true;
			yield return new WaitForSeconds(0.5f);

			StartCoroutine(EndGame(.5f));
		}
	}
	
	protected override bool Advance()
	{
		return base.Advance();
	}
}
