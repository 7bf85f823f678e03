/*
 * Server reply to a change-set verification. The manager checks it with ValidateMessage against
 * the request's rid, then compares _changeId with the set's highest id and reads _result to retry,
 * skip, stop or accept. The PD strings and error fields arrive with it.
 */
using System.Text;

public class PersistedDataVerifyResponse : ValidatingMessage {
public string                   _guid;
public string                   _deviceId;
public string                   _verifedPd;
public string                   _serverPd;
public ulong                    _changeId;
public int                      _result;
public string                   _clientError;
public string                   _nonStrictError;
public bool                     _doDumpException;
public GenericKeyValueCollection _additionalInfo;


public PersistedDataVerifyResponse() { _result = -5; }

public static StringBuilder sb = new StringBuilder();
public override string ToString() {
    return string.Format("result({0}) error({1})", _result, _clientError);
}

/// <summary>
/// Joins the reply fields with commas in a fixed order using the shared static builder;
/// _doDumpException is not part of the text.
/// </summary>
public override string GetHashMessage() {
    sb.Length = 0;
    sb.Append(_guid);
    sb.Append(",");
    sb.Append(_deviceId);
    sb.Append(",");
    sb.Append(_verifedPd);
    sb.Append(",");
    sb.Append(_serverPd);
    sb.Append(",");
    sb.Append(_changeId);
    sb.Append(",");
    sb.Append(_result);
    sb.Append(",");
    sb.Append(_clientError);
    sb.Append(",");
    sb.Append(_nonStrictError);
    sb.Append(",");
    sb.AppendSpecial(_additionalInfo);
    return sb.ToString();
}
}
