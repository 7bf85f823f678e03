/*
 * Gathers the fields of one request to the game's server, taking guid from the loaded save data,
 * when there is one, and the device id at construction. HashMessageAndGetForm sets the hash once
 * before building the form, so every field must be final before it is called.
 */
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

// The request message RemoteSaves posts to the game's server: its fields and a hash over them with the request id.
public class PostData : ValidatingMessage {
	public string guid;
	public string deviceId;
	public string giftGuid;
	public string json;
	public string log;
	public string gameVersion;
	public string isError;
	public string snId;
	public int snType;
	public string forcePromo;
	public string env;

	public PostData() {
		if ( DataPersister.instance != null && DataPersister.instance._data != null ) {
			guid = DataPersister.instance._data.guid;
		}
		deviceId = HelperMethods.DeviceId;
	}

	public PostData( bool newRequestId ) : this() {
		if ( newRequestId ) {
			// GetInt32's upper bound is exclusive, so rid is from 1 to int.MaxValue - 1 and never
			// 0; without a new id, rid keeps whatever value it already has.
			rid = RandomNumberGenerator.GetInt32( 1, int.MaxValue );
		}
	}

	public override string GetHashMessage() {
		StringBuilder sb = new StringBuilder();
		// Null fields append nothing, so a null field and an empty one give the same hash text.
		sb.Append( guid ).Append( ',' ).Append( deviceId ).Append( ',' ).Append( giftGuid ).Append( ',' );
		sb.Append( json ).Append( ',' ).Append( log ).Append( ',' ).Append( gameVersion ).Append( ',' ).Append( isError ).Append( ',' );
		sb.Append( snId ).Append( ',' ).Append( snType ).Append( ',' ).Append( forcePromo ).Append( ',' ).Append( env );
		return sb.ToString();
	}

	public WWWForm HashMessageAndGetForm() {
		SetHash();
		WWWForm form = new WWWForm();
		AddField( form, "guid", guid );
		AddField( form, "deviceId", deviceId );
		AddField( form, "giftGuid", giftGuid );
		AddField( form, "json", json );
		AddField( form, "log", log );
		AddField( form, "gameVersion", gameVersion );
		AddField( form, "isError", isError );
		AddField( form, "snId", snId );
		// snType, rid and hash are always sent, even at 0, while text fields are left out by
		// AddField when null or empty.
		form.AddField( "snType", snType );
		AddField( form, "forcePromo", forcePromo );
		AddField( form, "env", env );
		form.AddField( "rid", rid );
		form.AddField( "hash", hash );
		return form;
	}

	private static void AddField( WWWForm form, string name, string value ) {
		if ( !string.IsNullOrEmpty( value ) ) {
			form.AddField( name, value );
		}
	}

	public override string ToString() {
		return string.Format( "PostData: guid({0}) deviceId({1}) rid({2}) giftGuid({3}) snId({4}) snType({5}) isError({6}) gameVersion({7}) env({8}) forcePromo({9}) json({10})",
			guid, deviceId, rid, giftGuid, snId, snType, isError, gameVersion, env, forcePromo, json );
	}
}
