/*
 * Simple message box: SetData fills the title and body and stores an optional callback that
 * receives the id of the button that closed the dialog.
 */
using UnityEngine;

public class MessageBoxDialog : FullScreenWindow
{
	public TextBoxProxy _title1;
	public TextBoxProxy _bodyText;
	public TextBoxProxy _yesButtonText;
	public TextBoxProxy _noButtonText;

	System.Action<string> _dialogClosedCb;

	// Use this for initialization
	public override void Awake ()
	{
		base.Awake();
	}
	
	public override void Start () {
		base.Start();
		DoneLoading();
	}
	
	public void SetData ( string title, string bodyText, System.Action<string> callback = null )
	{
		if(_title1!=null)
			_title1.text = title;

		if(_bodyText!=null)
			_bodyText.text = bodyText;

		_dialogClosedCb = callback;
	}
	
	public override void Hide()
	{
		// With a callback pending, Hide goes through ButtonClicked("cancel") so the callback hears
		// about the dismissal.
		if(_dialogClosedCb!=null)
		{
			ButtonClicked("cancel");
		}
		else
		{
			base.Hide ();
		}
	}

	public void ButtonClicked( string buttonId )
	{

		if(_dialogClosedCb!=null)
		{
			_dialogClosedCb(buttonId);
			// Cleared before Hide(true) so a second close cannot invoke it again.
			_dialogClosedCb = null;
		}

		Hide(true);
	}

}
