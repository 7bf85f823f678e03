/*
 * Decodes and validates gift requests that arrive as JSON dictionaries, and builds the
 * pipe-separated payload that such requests carry. FacebookRequestData packs prize type, quantity
 * and sender id into "type|quantity|sender|hash" and reads that form back. FacebookRequest's JSON
 * constructor takes the payload from the "data" entry and rebuilds it through CreateFromCsv. It
 * accepts the payload only if ValidateMessage passes and the sender id matches the request's
 * "from" id. ClaimGiftComplete then reports a tracking event for a successful claim.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TorsavoLib.Messages;
using TorsavoLib;

public class FacebookRequestData : ValidatingMessage
{
    public TreasurePrizeType _prizeType;
    public ulong _quantity;
    public string _senderFbId;

    /// <summary>methods that don't affect payload</summary>
    public static System.Text.StringBuilder sb = new System.Text.StringBuilder();

    /// <summary>
    /// Quantity is left out, so two requests that differ only in amount print the same.
    /// </summary>
    public override string ToString()
    {
        return string.Format("{0}-{1}", _prizeType, _senderFbId);
    }

    /// <summary>
    /// Builds the text the hash covers: the prize type as its integer value, then quantity, then
    /// sender id, joined by '|' in the order CreateFromCsv reads them. The shared builder is
    /// cleared first so text from an earlier call does not carry over.
    /// </summary>
    public override string GetHashMessage()
    {
        sb.Length = 0;
        sb.Append((int)_prizeType);
        sb.Append('|');
        sb.Append(_quantity);
        sb.Append('|');
        sb.Append(_senderFbId);
        return sb.ToString();
    }

    /// <summary>
    /// Fields are read by position and anything after the fourth is ignored. For example,
    /// "3|500|12345|abc" gives prize type 3, quantity 500, sender "12345" and hash "abc". Fewer
    /// than four fields, or a type or quantity that does not parse, returns null.
    /// </summary>
    public static FacebookRequestData CreateFromCsv(string csv)
    {
        var csvArr = csv.Split('|');
        if (csvArr.Length < 4)
        {
            FC.Debug.LogError("FacebookRequestData.CreateFromCsv: error 1: " + csv);
            return null;
        }

        FacebookRequestData frd = new FacebookRequestData();
        int prizeType = 0;
        if (int.TryParse(csvArr[0], out prizeType))
        {
            frd._prizeType = (TreasurePrizeType)prizeType;
        }
        else
        {
            FC.Debug.LogError("FacebookRequestData.CreateFromCsv: error 2: " + csv);
            return null;
        }

        if (!ulong.TryParse(csvArr[1], out frd._quantity)) {
            FC.Debug.LogError("FacebookRequestData.CreateFromCsv: error 3: " + csv);
            return null;
        }

        frd._senderFbId = csvArr[2];
        frd.hash = csvArr[3];

        return frd;
    }

    /// <summary>
    /// SetHash runs before the message is built, so the trailing hash field is filled in when it is
    /// appended. Output over 255 characters returns the literal "error" rather than null, so
    /// callers must test for that string.
    /// </summary>
    public string HashAndSerializeToCsv()
    {
        SetHash();

        string request = string.Format("{0}|{1}", GetHashMessage(), hash);
        if (request.Length > 255)
        {
            FC.Debug.LogError("FacebookRequestData.HashAndSerializeToCsv: FB only supports 255 chars and we're " + request.Length + "! " + request);
            return "error";
        }
        return request;
    }
}

public class FacebookRequest
{
    public SocialNetworkActionType actionType;

    // These are pulled from data field
    public TreasurePrizeType prizeType;
    public ulong quantity;

    public string fromUserName;
    public string fromUserId;
    public string requestId;
    public string objectId;
    public string message;
    public string data;
    public DateTime createdTime;
    public bool isValid;
    public bool dummyGift;

    /// <summary>
    /// With CoinVariableAmount and quantity 500 this gives "gold x500"; every other type gives its
    /// enum name.
    /// </summary>
    public string prizeName
    {
        get
        {
            switch (prizeType)
            {
                case TreasurePrizeType.CoinVariableAmount:
                    return string.Format("gold x{0}", quantity);
                default:
                    return prizeType.ToString();
            }
        }
    }

    public FacebookRequest()
    {
    }

    /// <summary>
    /// isValid stays false unless every check passes. A missing id, or a created_time that is
    /// missing or does not parse, returns early and leaves later fields unset.
    /// </summary>
    public FacebookRequest(Dictionary<string, object> json)
    {
        isValid = false;
        requestId = json.SafeGet<string>("id");
        if (requestId == null)
        {
            FC.Debug.LogWarning("FacebookRequest: could not parse request id");
            isValid = false;
            return;
        }

        // Parse info from FB request
        var fbActionType = json.SafeGet<string>("action_type");
        if (fbActionType != null)
            actionType = (SocialNetworkActionType)Enum.Parse(typeof(SocialNetworkActionType), UppercaseFirstLetter(fbActionType));

        var fbFrom = json.SafeGet<Dictionary<string, object>>("from");
        if (fbFrom != null)
        {
            fromUserName = fbFrom["name"] as string;
            fromUserId = fbFrom["id"] as string;
        }

        message = json.SafeGet<string>("message");

        string fbTime = json.SafeGet<string>("created_time");
        if (!String.IsNullOrEmpty(fbTime) && DateTime.TryParse(fbTime, out createdTime))
        {
            createdTime = createdTime.ToUniversalTime();
        }
        else
        {
            isValid = false;
            FC.Debug.LogWarning("FacebookRequest: not a valid request because date is missing or invalid. " + requestId + ", " + fbTime);
            return;
        }

        data = json.SafeGet<string>("data");
        if (data != null)
        {
            var fbData = FacebookRequestData.CreateFromCsv(data);
            if (fbData == null)
            {
                FC.Debug.LogWarning("FacebookRequest: not a valid request because data failed to parse. " + requestId + ", " + data);
            }
            else if (!fbData.ValidateMessage())
            {
                FC.Debug.LogWarning("FacebookRequest: not a valid request because data failed security check. " + requestId + ", " + data);
            }
            else if (fbData._senderFbId != fromUserId)
            {
                FC.Debug.LogWarning("FacebookRequest: not a valid request because request sender id's dont match. " + fromUserId + ", " + data);
            }
            else
            {
                prizeType = fbData._prizeType;
                quantity = fbData._quantity;

                isValid = true;
            }
        }
        else
        {
            FC.Debug.LogWarning("FacebookRequest: not a valid request because data is missing. " + requestId);
        }
    }

    private string UppercaseFirstLetter(string str)
    {
        // Null or empty input returns an empty string; otherwise only the first character changes.
        if (string.IsNullOrEmpty(str))
            return string.Empty;

        return string.Format("{0}{1}", char.ToUpper(str[0]), str.Substring(1));
    }

    public override string ToString()
    {
        return string.Format("Request <{0}> of type {1} from {2} : {3} with data: {4}", requestId, actionType.ToString(), fromUserName, message, data);
    }

    /// <summary>
    /// The log line is always written, but the tracking event is sent only on success. The event
    /// takes the prize name from prizeId and its value from the stored quantity.
    /// </summary>
    public void ClaimGiftComplete(bool claimSuccess, TreasurePrizeType prizeId)
    {
        FC.Debug.Log(string.Format("FacebookRequest.ClaimGiftComplete: reqId({0}) success({1})", requestId, claimSuccess));

        if (claimSuccess)
        {
            //analytics event
            TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.channel)
            {
                sub2 = TrackingEventSub2.gift,
                sub3 = prizeId.ToString(),
                sub5 = "facebook",
                sub4 = "client",
                sub6 = TrackingEventSub6.claim.ToString(),
                val = quantity,
                cnt = 1,
                txt_val = message,
                target_fbId = fromUserId,
                fb_req_id = requestId,
                playerFbId = DataPersister.instance._FacebookUserId,
            });
        }
    }
}
