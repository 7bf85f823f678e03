/*
 * Full-screen dialog that shows two lines of text and reports a yes or no choice about an incoming
 * save. SetData stores the texts, the callback and the new save's JSON, GUID, RID and version.
 * Either button writes the choice into p1, invokes the callback with that data, then clears the
 * callback so a repeat click skips it, and hides the window. Awake publishes the newest instance
 * in a static field.
 */
using UnityEngine;
using TMPro;

public class CloudSyncDialog : FullScreenWindow {

	public TextMeshProUGUI _bodyText1;
	public TextMeshProUGUI _bodyText2;
	public System.Action<CloudSyncData> _dialogClosedCb;
	public CloudSyncData _cloudSyncData;

	public static CloudSyncDialog instance;

	public override void Awake (){
		instance = this;
		// The expand-from position is cleared before the base Awake runs, so this window does not
		// grow out of a position a previous window left behind.
		FullScreenWindow._sExpandFromPosition = null;
		base.Awake();
	}

	// Use this for initialization
	public override void Start () {
		base.Start();
		DoneLoading();
	}

	override protected bool Advance(){
		return true;
	}

	public void SetData(string bodyText1, string bodyText2, System.Action<CloudSyncData> callback, 
		string newSaveJson, string newSaveGuid, int newSaveRID, int newSaveVersion){
		_bodyText1.text = bodyText1;
		_bodyText2.text = bodyText2;
		_dialogClosedCb = callback;
		_cloudSyncData = new CloudSyncData();
		_cloudSyncData.newSaveGuid = newSaveGuid;
		_cloudSyncData.newSaveJson = newSaveJson;
		_cloudSyncData.newSaveRid = newSaveRID;
		_cloudSyncData.newSaveVersion = newSaveVersion;
	}

	public void YesButtonClicked(){
		if(_dialogClosedCb != null){
			_cloudSyncData.p1 = true;
			_dialogClosedCb.Invoke(_cloudSyncData);
			_dialogClosedCb = null;
		}
		Hide(true);
	}

	public void NoButtonClicked(){
		if(_dialogClosedCb != null){
			_cloudSyncData.p1 = false;
			_dialogClosedCb.Invoke(_cloudSyncData);
			_dialogClosedCb = null;
		}
		Hide(true);
	}

	public class CloudSyncData{
		/// <summary>
		/// True when the yes button closed the dialog, false for no.
		/// </summary>
		public bool p1;
		public string newSaveJson;
		public string newSaveGuid;
		public int newSaveRid;
		public int newSaveVersion;
	}
}
