/*
 * Shows the time left until _endTime as hours:minutes:seconds, refreshing every fifth frame while
 * running. StartTimer, UpdateTime and OnEnable all go through PotentiallyStart, which runs the
 * timer when the end lies in the future and otherwise fires the finished callback and stops it.
 * Start and end times are compared with local DateTime.Now.
 */
using UnityEngine;
using System;

public class CountdownTimer : MonoBehaviour 
{

	public TextBoxProxy _timerText;
	public DateTime _endTime;
	public DateTime _startTime;
	double _lastSeconds = 0;
	bool _running = false;
	Action _onTimerFinishedCb = null;

	public void StartTimer( DateTime startTime, DateTime endTime, Action onTimerFinishedCb = null )
	{
		_startTime = startTime;
		_endTime = endTime;
		_onTimerFinishedCb = onTimerFinishedCb;

		PotentiallyStart();
	}

	void PotentiallyStart()
	{
		// When the end has passed, the callback fires right away, and it fires again on each later
		// OnEnable or UpdateTime with a past end.
		if( _endTime > DateTime.Now )
		{
			_running = true;
		}
		else
		{
			if( _onTimerFinishedCb != null )
			{
				_onTimerFinishedCb();
			}
			
			_running = false;
		}
	}

	void OnEnable()
	{
		PotentiallyStart();
	}

	// Update is called once per frame
	void Update ()
	{
		// Refreshes only on frames whose count is a multiple of 5.
		if( _running && Time.frameCount % 5 == 0 )
		{
            _lastSeconds = UpdateCountdownSeconds(_lastSeconds, _timerText, _endTime);
        }
	}

    private double UpdateCountdownSeconds(double previousTotalSeconds, TextBoxProxy textBox, DateTime endTime)
    {
        double updatedSeconds = previousTotalSeconds;

        TimeSpan timeLeft = endTime.Subtract(System.DateTime.Now);

        // Once no time is left, PotentiallyStart fires the callback and clears _running, so the
        // text keeps its last shown value.
        if (timeLeft.TotalSeconds > 0)
        {
            if (timeLeft.TotalSeconds != previousTotalSeconds)
            {
                string seconds = timeLeft.Seconds.ToString("N0");
                string minutes = timeLeft.Minutes.ToString("N0");
                // Days fold into hours: 1 day 2 h 5 min 9 s shows 26:05:09, and N0 adds a group
                // separator from 1000 hours on.
                string hours = ((int)timeLeft.TotalHours).ToString("N0"); //Easiest way to get overall hours

                if (seconds.Length == 1)
                {
                    seconds = string.Format("0{0}", seconds);
                }

                if (minutes.Length == 1)
                {
                    minutes = string.Format("0{0}", minutes);
                }

                if (hours.Length == 1)
                {
                    hours = string.Format("0{0}", hours);
                }

                if (textBox != null)
                {
                    textBox.text = string.Format("{0}:{1}:{2}", hours, minutes, seconds);
                }

                updatedSeconds = timeLeft.TotalSeconds;
            }
        }
        else
        {
            PotentiallyStart();
        }

        return updatedSeconds;
    }

	public void Reset()
	{
		_running = false;

		_endTime = DateTime.MinValue;
		_startTime = DateTime.MinValue;
		_lastSeconds = 0;

		_timerText.text = "00:00:00";
	}

	public void UpdateTime( DateTime endTime )
	{
		_endTime = endTime;

		PotentiallyStart();
	}

	public void StopTimer()
	{
		_running = false;
		_timerText.text = "00:00:00";
	}

	public bool AlreadyStarted()
	{
		// True once the start time is in the past.
		return _startTime < DateTime.Now;
	}

	public double SecondsInTournament()
	{
		return (_endTime - _startTime).TotalSeconds;
	}

	public float PercentComplete()
	{
		TimeSpan timeLeft = _endTime.Subtract(System.DateTime.Now);
		double secondsLeft = timeLeft.TotalSeconds;

		TimeSpan tournamentLength = _endTime.Subtract(_startTime);
		double startingLength = tournamentLength.TotalSeconds;
		// Divides time left by total length: 30 s left of 120 gives 0.25, a passed end gives a
		// negative value, and equal start and end divide by zero.
		float percent = (float)(secondsLeft/startingLength);

		return percent;
	}
}
