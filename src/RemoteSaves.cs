/*
 * Holds the message types sent to and from the server, each built on ValidatingMessage. Each
 * GetHashMessage override joins chosen fields with fixed separators into the string that gets
 * hashed, so changing field order or separators changes the hash. FriendCount adds only fields and
 * does not override GetHashMessage.
 */
using System;
using System.Text;
using CodeStage.AntiCheat.ObscuredTypes;

public class FacebookPost : ValidatingMessage
{
  public FacebookPost() { }

  public FacebookPost(TreasurePrizeType prize, ulong prizeAmount, string trackingEvent, DateTime postTime)
  {
    // The post id is the player's guid plus the post time in ticks, so two posts by the same
    // player get different ids when their times differ.
    postGuid = DataPersister.instance._data.guid + "_" + postTime.Ticks;
    postDate = postTime;
    prizeId = (int)prize;
    this.prizeAmount = prizeAmount;
    playerFbId = DataPersister.instance._FacebookUserId;
    playerGuid = DataPersister.instance._data.guid;
    playerFN = DataPersister.instance._FirstName;

    // When there is no first name, the Facebook id is used as the display name.
    if (string.IsNullOrEmpty(playerFN))
    {
      playerFN = playerFbId;
    }

    postTrackingEvent = trackingEvent;
  }

  public string postGuid { get; set; }
  public string playerGuid { get; set; }
  public string playerFbId { get; set; }
  public string playerFN { get; set; }
  public DateTime postDate { get; set; }
  public int prizeId { get; set; }
  public ObscuredULong prizeAmount { get; set; }
  public string postTrackingEvent { get; set; }

  public override string ToString()
  {
    return string.Format("postGuid({0}) fbName({1}) fbId({2}) prizeAmt({3:N0}) prizeId({4})", postGuid, playerFN, playerFbId, prizeAmount, prizeId);
  }

  public override string GetHashMessage()
  {
    StringBuilder sb = new StringBuilder();
    sb.Append( playerGuid );    sb.Append( '-' );
    sb.Append( playerFbId );    sb.Append( ',' );
    sb.AppendSpecial(postDate);    sb.Append( '|' );
    sb.Append( prizeId );    sb.Append( ',' );
    // The obscured amount is turned into a plain ulong before it is appended, so its number goes
    // into the hashed string.
    sb.Append( (ulong)prizeAmount );    sb.Append( '.' );
    sb.Append( postTrackingEvent );
    return sb.ToString();
  }
}

public class ReceiptVerificationResponse : ValidatingMessage
{
  public string guid;
  public bool valid;
  public string deviceId;
  public string receiptId;
  public bool sandbox = false;

  public ReceiptVerificationResponse()
  {
  }

  /// <summary>
  /// One builder is shared by all instances and cleared at the start of each call.
  /// </summary>
  public static StringBuilder sb = new StringBuilder();

  public override string GetHashMessage()
  {
    sb.Length = 0;
    sb.Append(receiptId);    sb.Append( ',' );
    sb.Append(valid);    sb.Append( ',' );
    sb.Append(guid);    sb.Append( ',' );
    sb.Append(deviceId);
    // The sandbox flag is appended, with no separator, only when it is true, so non-sandbox
    // responses hash the same as a message without the field.
    if (sandbox)
    {
      sb.Append(sandbox);
    }

    return sb.ToString();
  }
}

public class FriendRequest : ValidatingMessage
{
  public FriendRequest()
  {
  }

  /// <summary>
  /// This shared builder is likewise cleared with Length = 0 before each use.
  /// </summary>
  public static StringBuilder sb = new StringBuilder();
  public string senderGuid { get; set; }
  public string receiverIpOrId { get; set; }
  public string userData { get; set; }
  public int friendRequestType { get; set; }
  public DateTime createdDate { get; set; }

  public override string GetHashMessage()
  {
    sb.Length = 0;
    sb.Append(senderGuid);    sb.Append( ',' );
    sb.Append(receiverIpOrId);    sb.Append( ',' );
    sb.Append(userData);    sb.Append( ',' );
    sb.Append(friendRequestType);    sb.Append( ',' );
    sb.AppendSpecial(createdDate);

    return sb.ToString();
  }
}

public class FriendCount : ValidatingMessage
{
  public int cnt;

  public string deviceId;
}
