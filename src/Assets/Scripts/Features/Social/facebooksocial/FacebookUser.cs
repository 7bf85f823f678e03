/*
 * Holds one social-network user's id, first and last name, avatar address and friend type, and
 * compares users by value over those five fields. GetName builds the display name from the two
 * name parts. FromT copies any subclass instance into a plain FacebookUser. GetFacebookPicFilename
 * puts an id into the picture address template. ToString pairs the id with the inherited _name
 * field.
 */
using UnityEngine;
using System;
using ModalityLegacy.Utils;

public class FacebookUser : ScrollableAreaItem
{
	public static string FACEBOOK_URL = "http://graph.facebook.com/{0}/picture?type=square";
	
	public string _firstName;
	public string _lastName;
	public FriendType _type = FriendType.InvitableFriend;
	
	protected override string GetName()
	{
		// Formats "first last", passes the result through CleanFromNonAscii and trims it. A result
		// that ends up empty, such as both parts empty, falls back to "?".
		string name = StringExtensions.CleanFromNonAscii(string.Format("{0} {1}", _firstName, _lastName)).Trim();
		return string.IsNullOrEmpty(name) ? "?" : name;
	}
	
	public FacebookUser()
	{}
	
	public FacebookUser(string id, string firstName, string lastName, string avatarUrl)
	{
		_snId = id;
		_firstName = firstName;
		_lastName = lastName;
		_avatarUrl = avatarUrl;
	}
	
	/// <summary>
	/// Copies exactly the five fields that Equals compares into a new base-class object, so the
	/// copy compares equal to its source under this class's Equals.
	/// </summary>
	public static FacebookUser FromT<T>(T user) where T : FacebookUser
	{
		return new FacebookUser()
		{
			_avatarUrl = user._avatarUrl,
			_firstName = user._firstName,
			_lastName = user._lastName,
			_snId = user._snId,
			_type = user._type,
		};
	}
	
	public static string GetFacebookPicFilename(string facebookId)
	{
		return string.Format(FACEBOOK_URL, facebookId);
	}
	
	public override string ToString()
	{
		return string.Format("<{0}> :: {1}", this._snId, this._name);
	}
	
	public override bool Equals(object obj)
	{
		if (obj == null)
			return false;
		
		FacebookUser lobj = obj as FacebookUser;
		if (lobj != null)
			return 
				(this._snId == lobj._snId)
				&& (this._firstName == lobj._firstName)
				&& (this._lastName == lobj._lastName)
				&& (this._avatarUrl == lobj._avatarUrl)
				&& (this._type == lobj._type);
		
		return false;
	}
	
	public override int GetHashCode()
	{
		return (this._avatarUrl.GetHashCode())
				^ (this._firstName.GetHashCode())
				^ (this._lastName.GetHashCode())
				^ (this._snId.GetHashCode())
				^ (this._type.GetHashCode());
	}
	
	public enum FriendType
	{
		InvitableFriend,
		GameFriend,
		Self,
	}
}
