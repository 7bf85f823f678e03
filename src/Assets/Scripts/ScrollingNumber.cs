/*
 * Shows a number as a row of digit reels that scroll upward, so a value reported every few seconds
 * appears to count up smoothly. Reel 0 is the ones digit, at the right. ProcessNewNumber turns
 * each accepted report into a rate in units per second, and Update rolls the ones reel at that
 * rate and passes whole turns on as carries that the higher reels scroll through. SetNumber snaps
 * every reel to an exact value, and Lock freezes the display until Unlock.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ScrollingNumber : MonoBehaviour
{
	const float UPDATE_TIME = 10f;

	public tk2dTextMesh _digit;
	public float _digitHeight;
	public float _digitWidth;
	public float _digitsPerSecond = 50000f;
	public int _maxLength;
	public float _minimumIncreaseRate;
	public float _maxIncreaseRate;
	public bool _testNumber;
	public float _slowSpeed;
	public float _fastSpeed;

	List<int> _targetDigits;
	List<int> _currentDigits;
	List<GameObject> _baseDigits;
	List<float> _distanceToMove;
	bool _active;
	/// <summary>
	/// Indexed by digit position in GetCurrentNumber and Update, so it covers positions 0 through
	/// 11.
	/// </summary>
	double[] POWERS_OF_TEN = { 1, 10, 100, 1000, 10000, 100000, 1000000, 10000000,  100000000, 1000000000, 10000000000, 100000000000 };
	double[] TEST_DATA = { 100, 100000, 1000000, 10000000, 100000000, 1000000000 };
	double _maxNumber;
	float _safetyTimer;
	float _numberOfSameNumbersProcessed;
	float _lastProcessedNumberTime;
	double _lastProcessedNumber;
	double _queuedNumber;
	double _queuedNumberTime;
	bool _locked;
	float _fullReelHeight;

	void Awake()
	{
		_active = false;
		_locked = false;
		// One full turn of a reel, ten digit heights, taking the 10 from UPDATE_TIME.
		_fullReelHeight = _digitHeight * UPDATE_TIME;
		_numberOfSameNumbersProcessed = 0f;
		_lastProcessedNumber = 0;
		_lastProcessedNumberTime = 0f;
		_queuedNumberTime = 0;
		CreateNumbers();
	}

	void CreateNumbers()
	{
		_baseDigits = new List<GameObject>();
		_targetDigits = new List<int>();
		_currentDigits = new List<int>();
		_distanceToMove = new List<float>();

		float spaceCounter = 0f;

		float spaceWidth = _digitWidth / 4f;

		for( int i = 0; i < _maxLength; i++ )
		{
			//CREATE THE BASE OBJECT
			GameObject newDigitBase = new GameObject();
			newDigitBase.transform.parent = transform;
			newDigitBase.transform.localPosition = Vector3.zero;

			GameObject newDigitScrollBase = new GameObject();
			newDigitScrollBase.transform.parent = newDigitBase.transform;
			newDigitScrollBase.name = "Digit " + i;
			newDigitScrollBase.transform.position = _digit.transform.position;

			//CREATE THE CHILDREN
			for( int j = -1; j < 10; j++ )
			{
				tk2dTextMesh newDigit = Instantiate( _digit ) as tk2dTextMesh;
				newDigit.transform.parent = newDigitScrollBase.transform;
				newDigit.transform.localPosition = Vector3.zero;
				newDigit.transform.Translate( 0f, -_digitHeight * j, 0f );
				newDigit.text = (j == -1) ? "9" : j.ToString();
				newDigit.Commit();
				newDigit.gameObject.SetActive( true );
			}

			newDigitScrollBase.transform.Translate( -i * _digitWidth - spaceCounter, 0f, 0f );
			// True for i = 3, 6, 9 and so on, so commas fall every three digits from the right;
			// because each comma is parented to the digit base, it hides along with its digit.
			if( (i + 1) % 3 == 1 && i > 1 )
			{
				tk2dTextMesh newComma = Instantiate( _digit ) as tk2dTextMesh; 
				newComma.transform.parent = newDigitBase.transform;
				newComma.transform.position = newDigitScrollBase.transform.position;
				newComma.transform.Translate( _digitWidth / 2.2f, 0f, 0f );
				newComma.text = ",";
				newComma.Commit();
				newComma.gameObject.SetActive( true );
				spaceCounter += spaceWidth;
				newDigitScrollBase.transform.Translate( -spaceWidth, 0f, 0f );
			}

			_baseDigits.Add( newDigitScrollBase );
			_distanceToMove.Add( 0f );
			_targetDigits.Add( 0 );
			_currentDigits.Add( 0 );
		}
	}

	void Start()
	{
		if( _testNumber )
			StartCoroutine( DelayedStartCor() );
	}

	IEnumerator DelayedStartCor()
	{
		yield return new WaitForSeconds( 1f );
		for( int i = 0; i < TEST_DATA.Length; i++ )
		{
			yield return new WaitForSeconds( 5f );
			ProcessNewNumber( TEST_DATA[ i ] );
		}

		yield return new WaitForSeconds( UPDATE_TIME );
		for( int i = 0; i < TEST_DATA.Length; i++ )
		{
			yield return new WaitForSeconds( 2f );
			ProcessNewNumber( TEST_DATA[i] + 50000 );
		}
	}

	/// <summary>
	/// Rebuilds the displayed value from the digit list: digits 4, 3, 2, 1 give 4 + 30 + 200 + 1000
	/// = 1234.
	/// </summary>
	double GetCurrentNumber()
	{
		double testNumber = 0;
		for( int i = 0; i < _currentDigits.Count; i++ )
		{
			testNumber += _currentDigits[ i ] * POWERS_OF_TEN[ i ];
		}
		return testNumber;
	}

	public void Lock( double number )
	{
		_locked = true;
		_active = false;
		_maxNumber = number;
		Stop();
	}

	public void Unlock()
	{
		_locked = false;
		_safetyTimer = Time.time + 20f;
	}

	public void ProcessNewNumber( double number )
	{
		if( _locked )
			return;

		// The check runs on the decimal text, so with _maxLength 6 a report of 1000000, which is
		// seven characters, is dropped.
		if( number.ToString().Length > _maxLength )
		{
			FC.Debug.LogError( "Scrolling number has exceeded max length! " + number.ToString() );
			return;
		}

		float curTime = Time.time;
		if( _lastProcessedNumberTime == 0f )
		{
			SetNumber( number );
		}
		else
		{
			double curNum = GetCurrentNumber();

			//this safety timer will make sure it doesnt get caught somehow if the server never tells us to stop
			_safetyTimer = Time.time + 20f;

			// Reports that arrive within UPDATE_TIME seconds of the last accepted one are only
			// queued. _queuedNumber is never cleared, so Update resubmits the latest queued value
			// each time the window reopens.
			if( _queuedNumberTime >= Time.time )
			{
				_queuedNumber = number;
				return;
			}

			_queuedNumberTime = Time.time + UPDATE_TIME;
			_maxNumber = number;
			// After more than 10 identical reports in a row, the reels stop and snap to that
			// value.
			if( number == _lastProcessedNumber )
			{
				_numberOfSameNumbersProcessed ++;
				if( _numberOfSameNumbersProcessed > UPDATE_TIME )
				{
					if( _active )
						Stop();
					
					_lastProcessedNumberTime = Time.time;
					return;
				}
			}
			else
			{
				_numberOfSameNumbersProcessed = 0f;
			}

			// A falling value is not scrolled backwards; Stop snaps straight to it.
			if( number < _lastProcessedNumber )
			{
				_lastProcessedNumber = number;
				_lastProcessedNumberTime = Time.time;
				Stop();
				return;
			}
			
			_active = true;

			double numberDifference = number - _lastProcessedNumber;
			
			float timeSinceLastCheck = curTime - _lastProcessedNumberTime;

			if( timeSinceLastCheck < UPDATE_TIME )
			{
				FC.Debug.LogError( "ScrollingNumber error! Numbers were processed between UPDATE TIMES! " + timeSinceLastCheck );
				return;
			}
			
			// The rate is measured from the displayed value rather than the last report: with a
			// last report of 1000, a new report of 2000 and the display at 1100 after 10 s, the
			// difference is 2000 - 1100 = 900, which gives 90 per second before clamping.
			if( curNum != _lastProcessedNumber )
			{
				double timeModifier = curNum - _lastProcessedNumber;
				numberDifference -= timeModifier;
			}

			//DAMN THIS WILL GO FAST
			_digitsPerSecond = (float)( numberDifference / timeSinceLastCheck );

			//Cap the min and max speed having it go too fast/slow is not a good look
			if( _digitsPerSecond < _minimumIncreaseRate )
				_digitsPerSecond = _minimumIncreaseRate;

			if( _digitsPerSecond > _maxIncreaseRate )
				_digitsPerSecond = _maxIncreaseRate;
		}

		_lastProcessedNumber = number;
		_lastProcessedNumberTime = curTime;
	}

	void Stop()
	{
		_active = false;
		StartCoroutine( DelayedSetNumberCor() );
	}

	IEnumerator DelayedSetNumberCor()
	{
		yield return 1;
		SetNumber( _maxNumber );
	}

	/// <summary>
	/// Digits come from the number's text read right to left, so 1234 puts 4 in position 0 and
	/// raises reel 0 by four digit heights. Higher positions are zeroed and hidden with their
	/// commas, and all pending travel is cleared.
	/// </summary>
	void SetNumber( double number )
	{
		_queuedNumberTime = Time.time + UPDATE_TIME;
		string numString = number.ToString();
		int numLength = numString.Length;
		for( int i = 0; i < numLength; i++ )
		{
			int curNum = int.Parse( numString[ numLength - 1 - i ].ToString() );
			_currentDigits[ i ] = curNum;
			Vector3 localPos = _baseDigits[ i ].transform.localPosition;
			localPos.y = 0f;
			_baseDigits[ i ].transform.localPosition = localPos;
			_baseDigits[ i ].transform.Translate( 0f, _digitHeight * curNum, 0f );
			_baseDigits[ i ].transform.parent.gameObject.SetActive( true );
		}

		for( int i = numLength; i < _maxLength; i++ )
		{
			_currentDigits[ i ] = 0;
			Vector3 localPos = _baseDigits[ i ].transform.localPosition;
			localPos.y = 0f;
			_baseDigits[ i ].transform.localPosition = localPos;
			_baseDigits[ i ].transform.parent.gameObject.SetActive( false );
		}

		for( int i = 0; i < _maxLength; i++ )
			_distanceToMove[i] = 0f;
	}

	void Update()
	{
		if( _locked )
			return;

		if( _queuedNumberTime < Time.time && _queuedNumber > 0 )
		{
			ProcessNewNumber( _queuedNumber );
		}

		if( _active )
		{
			int currentPosition = 0;
			// This is the distance the ones reel moves this frame: a rate of 50 with a 30-unit
			// digit height and a 0.02 s frame gives 30, which is one digit.
			float movementAmount = _digitsPerSecond * _digitHeight * Time.deltaTime;

			// Whole reel turns are split off as carries and only the remainder is moved, so 700
			// units on a 300-unit reel moves 100 and counts 2 carries.
			_baseDigits[ currentPosition ].transform.Translate( 0f, movementAmount % _fullReelHeight, 0f );
			int numberOfMultiplers = (int)Mathf.Floor( movementAmount / _fullReelHeight );

			int emergencyBreak = 0;
			while( _baseDigits[ currentPosition ].transform.localPosition.y > _digitHeight * 9f )
			{
				//WOOOWEE THIS FIRST ONE IS THE COOLEST
				_baseDigits[ currentPosition ].transform.Translate( 0f, -_fullReelHeight, 0f );
				emergencyBreak ++;
				if( emergencyBreak > 100 )
				{
					FC.Debug.LogError( "EMERGENCY BREAK IN SCROLLING NUMBER!" );
				}
				
				numberOfMultiplers ++;
			}

			// Each carry adds one digit height of pending travel to the tens reel and bumps its
			// digit. When that digit wraps to 0, the carry ripples to the next reel, stopping at
			// the last one.
			for( int i = 0; i < numberOfMultiplers; i++ )
			{
				//make the next one tumble over
				_distanceToMove[ currentPosition + 1 ] += _digitHeight;
				_currentDigits[ currentPosition + 1 ] = (_currentDigits[ currentPosition + 1 ] + 1 ) % 10;
					
				int nextOver = 0;
				while( _currentDigits[ currentPosition + 1 + nextOver ] == 0 )
				{
					_distanceToMove[ currentPosition + 2 + nextOver ] += _digitHeight;
					_currentDigits[ currentPosition + 2 + nextOver ] = (_currentDigits[ currentPosition + 2 + nextOver ] + 1 ) % 10;
					nextOver ++;
					if( currentPosition + 2 + nextOver >= _maxLength ) break;
				}
			}

			// Each reel with pending travel scrolls at the rate divided by its power of ten, never
			// slower than _slowSpeed and never past its pending distance. At a rate of 5000, the
			// tens reel runs at 500 digits per second and the thousands reel at 5.
			for( int i = 0; i < _maxLength; i++ )
			{
				if( _distanceToMove[i] > 0 )
				{
					float extra = _digitsPerSecond / (float)POWERS_OF_TEN[i];
					if( extra < _slowSpeed )
						extra = _slowSpeed;

					movementAmount = extra * _digitHeight * Time.deltaTime;

					if( movementAmount > _distanceToMove[i] )
						movementAmount = _distanceToMove[i];

					_distanceToMove[i] -= movementAmount;
					emergencyBreak = 0;

					_baseDigits[i].transform.Translate( 0f, movementAmount % _fullReelHeight, 0f );
					while( _baseDigits[i].transform.localPosition.y > _digitHeight * 9f )
					{
						//WOOOWEE THIS FIRST ONE IS THE COOLEST
						_baseDigits[i].transform.Translate( 0f, -_fullReelHeight, 0f );
						emergencyBreak ++;
						if( emergencyBreak > 100 )
						{
							FC.Debug.LogError( "HUGE ERROR: Emergency while loop break in ScrollingNumber!" );
						}
					}

					if( !_baseDigits[ i ].gameObject.activeInHierarchy )
					{
						_baseDigits[ i ].transform.parent.gameObject.SetActive( true );
					}
				}
			}

			// Once 20 seconds pass with no report, reels that overtake the last reported value are
			// stopped and snapped back to it; test mode skips this.
			if( _safetyTimer < Time.time && !_testNumber )
			{
				double currentNumber = GetCurrentNumber();
				if( currentNumber > _maxNumber )
				{
					Stop();
				}
			}
		}
	}
}
