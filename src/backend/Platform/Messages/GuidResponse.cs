/*
 * Holds a guid reply that may carry save data, and defines the comma-separated text its inherited
 * hash check covers.
 */
using System;
using System.Linq;
using System.Text;
using TorsavoLib.Messages;
using TorsavoLib;

public class GuidResponse : ValidatingMessage
{
    public string guid;
    public bool hasData; // If true, repsonse is being sent with save data.
    public string deviceId;
    public String pdJson;
    public DateTime date;

    public static System.Text.StringBuilder sb = new System.Text.StringBuilder();

    public override string GetHashMessage()
    {
        sb.Length = 0;
        sb.Append(guid);
        sb.Append(',');
        sb.Append(hasData);
        sb.Append(',');
        sb.Append(deviceId);
        sb.Append(',');
        sb.AppendSpecial(date);
        // pdJson is appended only when IsNotEmpty holds; without it the message ends at the date.
        if (pdJson.IsNotEmpty())
        {   
            sb.Append(',');
            sb.Append(pdJson);
        }
        return sb.ToString();
    }
}
