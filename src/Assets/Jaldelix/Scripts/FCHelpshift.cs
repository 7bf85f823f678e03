/*
 * Wraps the Helpshift support SDK. Start installs it and keeps the handle in _support, which every
 * show method uses, so those methods rely on Start having run. The FAQ and conversation openers
 * first upload a dialog tracking event, then pass a metadata map built from game and device state,
 * plus player state when saved data is loaded. The string-argument callbacks mostly just log; the
 * notification count callback parses its text and raises _onGetNotificationCount.
 */
using UnityEngine;
using System.Collections.Generic;

using HSMiniJSON;
using Helpshift;
using System;

public class FCHelpshift : MonoBehaviour
{
	public static FCHelpshift instance;

	#region Interface

	public HelpshiftSdk _support;
	/// <summary>
	/// Raised with the unread count parsed in didReceiveNotificationCount.
	/// </summary>
	public event Action<int> _onGetNotificationCount;

	public void helpshiftSessionBegan(string message){
		FC.Debug.Log ("Session Began ************************************************************");
	}
	
	public void helpshiftSessionEnded(string message){
		FC.Debug.Log ("Session ended ************************************************************");
	}
	
	public void alertToRateAppAction(string result){
		FC.Debug.Log ("User action on alert :"+result);
	}
	
	public void didReceiveNotificationCount(string count){
		FC.Debug.Log ("Notification async count : " + count);
		// With no subscribers the count is only logged. Text such as "3" is raised as 3, and text
		// that does not parse, such as "abc", is raised as 0.
		if (_onGetNotificationCount != null)
		{
			int val = 0;
			if (int.TryParse(count, out val))
			{
				_onGetNotificationCount(val);
			}
			else
			{
				_onGetNotificationCount(0);
			}
		}
	}
	
	public void didReceiveInAppNotificationCount(string count){
		FC.Debug.Log ("In-app Notification count : " + count);
	}
	
	public void newConversationStarted(string message){
	}
	
	public void userRepliedToConversation(string newMessage){
	}
	
	public void userCompletedCustomerSatisfactionSurvey(string json){		
		Dictionary<string, object> dict = Json.Deserialize(json) as Dictionary<string, object>;		
		FC.Debug.Log("Customer satisfaction information : "+dict);		
	}

	#endregion

	private void Awake()
	{
		instance = this;
	}

	void Start () {
		Dictionary<string,object> config;
		config = new Dictionary<string,object>()
		{		
			{"enableDialogUIForTablets","yes"},
			{"showSearchOnNewConversation","yes"}
		};
		
		_support = HelpshiftSdk.getInstance();
		_support.install("YOUR_HELPSHIFT_API_KEY", "support.example", "YOUR_HELPSHIFT_APP_ID", config);	
	}

	public void onShowFAQsClick(string errorText = null, string extraText = null)
	{
		TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.dialog) { sub2 = TrackingEventSub2.options, sub5 = "faq", cnt = 1 ,sub6 = errorText, txt_val = extraText}, true);
		_support.showFAQs(GetConversationConfigMap());
	}

	public void ShowConversation(string errorText = null, string extraText = null)
	{
		TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.dialog) { sub2 = TrackingEventSub2.options, sub5 = "get-help", cnt = 1, sub6 = errorText, txt_val = extraText}, true);
		_support.showConversation(GetConversationConfigMap());
	}

	/// <summary>
	/// Builds the map handed to showFAQs and showConversation. Custom fields go under
	/// "hs-custom-metadata", and the tag list is stored inside them as a string array under
	/// "hs-tags".
	/// </summary>
	Dictionary<string,object> GetConversationConfigMap()
	{
		Dictionary<string, object> customIssueFields = new Dictionary<string, object>();		
		customIssueFields.Add("game", "jbc");
		// Real time since startup in whole minutes, formatted with group separators. For example,
		// 200 seconds is 3.33 minutes and is written as "3".
		customIssueFields.Add("game-running-minutes", (Time.realtimeSinceStartup/60.0f).ToString("N0"));
		customIssueFields.Add("device-id", HelperMethods.DeviceId);
		var tags = new List<string>();
		tags.Add("jbc");

		// Player fields and the payer and vip tags are added only once DataPersister holds loaded
		// data. Otherwise only game, running minutes, device id and the "jbc" tag are sent.
		if(DataPersister.instance != null && DataPersister.instance._data != null)
		{
			customIssueFields.Add("level", DataPersister.instance._data.xpLevel.ToString("N0"));
			customIssueFields.Add("is-payer", (Brain.instance.IsPayer() == true ? "yes" : "no"));
			customIssueFields.Add("usd-spend", DataPersister.instance._data.lifetimeUsdSpendVerified.ToString("N2"));
			customIssueFields.Add("keys", Brain.instance._keyManager._keys.ToString("N0"));
			customIssueFields.Add("bank-balance", DataPersister.instance._data.numCoins.ToString("N0"));
			if(Brain.instance.IsPayer())
			{
				tags.Add("payer");
			}

			if(Brain.instance._vipManagerModel.GetCurrentVipService())
			{
				tags.Add("vip");
			}
		}
		customIssueFields.Add("hs-tags", tags.ToArray());		
		Dictionary<string, object> conversationConfig = new Dictionary<string, object>();
		conversationConfig.Add("hs-custom-metadata", customIssueFields);
		return conversationConfig;
	}
		
	public void onShowFAQSectionClick(){
		GameObject sectionText = GameObject.FindGameObjectWithTag("faq_section_id");		
		UnityEngine.UI.InputField val = sectionText.GetComponent(typeof(UnityEngine.UI.InputField)) as UnityEngine.UI.InputField;
		
		try {  
			// The conversion only checks that the text parses as a 16-bit number. Its result is
			// discarded and the original text is passed on. Non-digit text throws FormatException,
			// which is logged, and nothing is shown.
			System.Convert.ToInt16(val.text);				
			_support.showFAQSection(val.text);  
		}  
		catch(FormatException ex) {  
			FC.Debug.Log ("Input string is not a sequence of digits : " + ex);
		}
	}
	
	public void onShowFAQClick(){
		GameObject faqText = GameObject.FindGameObjectWithTag("faq_id");		
		UnityEngine.UI.InputField val = faqText.GetComponent(typeof(UnityEngine.UI.InputField)) as UnityEngine.UI.InputField;
		
		try {  
			// Same digit check as the section handler, applied to the single FAQ id field.
			System.Convert.ToInt16(val.text);				
			_support.showSingleFAQ(val.text);  
		}  
		catch(FormatException ex) {  
			FC.Debug.Log ("Input string is not a sequence of digits : " + ex);
		}
	}
	
	public void onShowReviewReminderClick()
	{		
		_support.showAlertToRateAppWithURL("market://details?id=com.example.app");
	}
}
