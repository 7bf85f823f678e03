/*
 * Shows help-text messages when PachinkoGame raises OnStart or OnBallDrop. It scans _messages in
 * list order for the first entry whose event matches and whose ball-count condition holds, then
 * strips square brackets, fills %BALLS% and writes the result to the game's help text. The OnStart
 * message can appear only if this Start subscribes before PachinkoGame.Start invokes the event.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class PachinkoGameFlowHints : MonoBehaviour
{
	public enum GameEvent
	{
		OnStart,
		OnBallDrop,
		OnPickForRound
	}
	
	public enum Condition
	{
		None,
		NumOfBallsEqualTo,
		NumOfBallsGreaterThen,
		NumOfBallsLessThen,
		NumOfBallsInRange,
		
	}
	
	private PachinkoGame _game;
	
	[Serializable]
	public class Message
	{
		public GameEvent _gameEvent;
		public string _text;

		public Condition _condition;
		public int _arg1;
		public int _arg2;
	}
	
	public List<Message> _messages = new List<Message>();
	
	void Start()
	{
		_game = GetComponent<PachinkoGame>();
		_game.OnStart += OnStart;
		_game.OnBallDrop += OnBallDrop;
	}
	
	private void OnStart(PachinkoGame game)
	{
		TryShowMessage(GameEvent.OnStart);
	}

	private void OnBallDrop(PachinkoGame game)
	{
		TryShowMessage(GameEvent.OnBallDrop);
	}


	
	/// <summary>
	/// Only the first matching message is shown. It returns null, and leaves the text unchanged,
	/// when none matches.
	/// </summary>
	private Message TryShowMessage(GameEvent ev, object arg=null)
	{
		foreach (Message m in _messages)
		{
			if (m._gameEvent != ev)
			{
				continue;
			}
			
			if (CheckCondition(m, arg) == false)
			{
				continue;
			}
			
			FormatAndShowMessage(m, arg);
			return m;
		}
		
		return null;
	}
	
	private void FormatAndShowMessage(Message msg, object arg)
	{
		string formatted = FormatString(msg, arg);
		DoShowMessage(formatted);
	}
	
	private void DoShowMessage(string input)
	{
		_game._helpText.text = input;
	}

	
	private bool CheckCondition(Message msg, object arg)
	{
		if (msg._condition == Condition.None)
		{
			return true;
		}
		
		switch (msg._condition)
		{
		case Condition.NumOfBallsEqualTo:
			// The float ball count is truncated to int before comparing.
			return ((int)_game._ballsRemaining == msg._arg1);
		case Condition.NumOfBallsGreaterThen:
			return ((int)_game._ballsRemaining > msg._arg1);
		case Condition.NumOfBallsLessThen:
			return ((int)_game._ballsRemaining < msg._arg1);
		case Condition.NumOfBallsInRange:
			// _arg1 is inclusive and _arg2 is exclusive. For example, with 7 balls, _arg1 5 and
			// _arg2 10 gives true, while 10 balls gives false.
			return ((int)_game._ballsRemaining >= msg._arg1
					&& ((int)_game._ballsRemaining < msg._arg2));
		}
		
		FC.Debug.LogError("Message condition not supported.");
		return false;
	}

	private string FormatString(Message msg, object arg)
	{
		string formatted = msg._text;
		formatted = formatted.Replace("[", string.Empty);
		formatted = formatted.Replace("]", string.Empty);
		// Ball count
		formatted = formatted.Replace("%BALLS%", _game._ballsRemaining.ToString("N0"));
		return formatted;
	}
}
