/*
 * Computes and checks a hash string over each message's text, and moves messages to and from
 * encrypted text. ValidatingMessage builds the hashed text from the subclass's GetHashMessage plus
 * a nonzero rid, stores the result in hash, and later recomputes it to validate a received
 * message. EncryptedMessage sets its hash, serializes itself with JsonFx and passes the JSON
 * through SimpleEncryption. Its static decoders reverse this, and the V2 decoder expects a
 * checksum in front of the JSON. PersistedDataSaveFile keeps the hashing and requires subclasses
 * to supply a guid and save info.
 */
using UnityEngine;
using System;

public class ValidatingMessage
{
    public ValidatingMessage()
    {
    }

    /// <summary>
    /// Holds the checksum written by SetHash. ValidateMessage compares it with a freshly computed
    /// one, so any field change after SetHash makes validation fail.
    /// </summary>
    public string hash { get; set; }

    /// <summary>
    /// Zero means no rid: it is then left out of the hashed text, and the check is skipped when the
    /// expected id is also 0.
    /// </summary>
    public int rid { get; set; }

    /// <summary>
    /// Subclasses override this to return the text their hash covers. The base version contributes
    /// nothing.
    /// </summary>
    public virtual string GetHashMessage()
    {
        return string.Empty;
    }

    private string GetHashMessageInternal()
    {
        string messageToHash = null;

        if (rid != 0)
        {
            // Example: with GetHashMessage returning "abc" and rid 7, the hashed text is "abc,7".
            // With rid 0 it is just "abc".
            messageToHash = string.Format("{0},{1}", GetHashMessage(), rid);
        }
        else
        {
            messageToHash = GetHashMessage();
        }

        return messageToHash;
    }

    public string GetHash()
    {
        string message = GetHashMessageInternal();
        // Encoding.Unicode gives UTF-16 little-endian bytes. Changing the encoding would change
        // every hash, so stored or received hashes would stop matching.
        byte[] bytes = System.Text.Encoding.Unicode.GetBytes(message);
        string hash = SimpleHash.Hash(bytes);
        return hash;
    }

    public void SetHash()
    {
        // Must run after all hashed fields and rid are set.
        hash = GetHash();
    }

    /// <summary>
    /// Byte length of the checksum prefix that DecryptMessageV2 splits off before the JSON.
    /// </summary>
    public const int CONST_CHECKSUM_LENGTH = 12;

    /// <summary>
    /// Hashes the raw JSON text and requires an exact, case-sensitive string match with the
    /// supplied checksum.
    /// </summary>
    public static bool ValidateMessage(string json, string checksum)
    {
        string hash = HelperMethods.GetValidatingMessageHash(json);

        if (hash != checksum)
        {
            FC.Debug.LogErrorFormat("ValidateMessage failed! static");
            return false;
        }

        return true;
    }

    /// <summary>
    /// The stored hash is checked first, so a rid mismatch is only reported when the hash matched.
    /// Example: with matching hashes and rid 42, an expected id of 42 or 0 returns true, and 41
    /// fails with reason "rid".
    /// </summary>
    public bool ValidateMessage(int expectedRandomId = 0)
    {
        string hash = GetHash();
        string failureReason = string.Empty;

        if (this.hash == hash)
        {
            //In some messages, i don't send the rid.
            if (expectedRandomId == 0)
            {
                return true;
            }

            if (expectedRandomId == rid)
            {
                return true;
            }
            else
            {
                failureReason = "rid";
            }
        }
        else
        {
            failureReason = "hash";
        }
        
        // Logs both rids, both hashes and the exact hashed text so a mismatch can be traced.
        FC.Debug.LogErrorFormat("ValidateMessage failed: type({0}), kind({1}), clientGameVersion({2}), rid({3} vs {4}), hash({5} vs {6}), internalHash({7})",
            GetType().Name,
            failureReason,
            65,
            expectedRandomId,
            rid,
            this.hash,
            hash,
            GetHashMessageInternal()
            );

        return false;
    }
}

public class EncryptedMessage : ValidatingMessage
{
    public EncryptedMessage()
    { }

    public string GetEncryptedMessage()
    {
        // Hashing before serializing makes the JSON carry a hash that matches the fields it is
        // written with.
        SetHash();
        string msg = JsonFx.Json.JsonWriter.Serialize(this);
        string msgEncrypted = SimpleEncryption.Encrypt(msg);
        return msgEncrypted;
    }

    public byte[] GetEncryptedMessageBytes()
    {
        SetHash();

        string msg = JsonFx.Json.JsonWriter.Serialize(this);
        byte[] msgEncrypted = SimpleEncryption.EncryptBytes(msg);
        return msgEncrypted;
    }

    public static string StaticGetDecryptedMessage(string msg)
    {
        // Returns only the decrypted text. There is no parsing and no hash check.
        string msgDecrypted = SimpleEncryption.Decrypt(msg, false);
        return msgDecrypted;
    }
    
    /// <summary>
    /// An empty or null decryption logs and returns default(T), which is null because T is a class.
    /// This path never checks the hash, so callers that need it must call ValidateMessage on the
    /// result.
    /// </summary>
    public static T DecryptMessage<T>(string msg, bool utf8 = false) where T : class
    {
        string msgDecrypted = SimpleEncryption.Decrypt(msg, utf8);
        if(!string.IsNullOrEmpty(msgDecrypted))
        { 
            T messageRecived = HelperMethods.ParseJson<T>(msgDecrypted);
            if (messageRecived == null)
            {
                FC.Debug.Log("ValidatingMessage Decrypt: decrypt success but json parse failed");
                return null;
            }
            return messageRecived;
        }
        FC.Debug.Log("ValidatingMessage Decrypt: decrypt failed. " + msg);
        return default(T);
    }
    
    /// <summary>
    /// After DecryptBytes, bytes 0 to 11 are read as UTF-8 checksum text and the rest as UTF-8
    /// JSON. For example, a 112-byte buffer yields a 12-byte checksum and 100 bytes of JSON. Each
    /// failing step logs and returns null.
    /// </summary>
    public static T DecryptMessageV2<T>(string msg, bool utf8 = false) where T: class
    {
        byte[] decryptMsg = SimpleEncryption.DecryptBytes(msg);
        if(decryptMsg == null)
        {
            FC.Debug.Log(string.Format("DecryptMessageV2: decryption: {0}, {1}", typeof(T), msg));
            return null;
        }

        string msgChecksum = null;
        try
        {
            // Exceptions from reading the buffer are caught here and turned into a null result.
            msgChecksum = HelperMethods.GetStringUtf8(decryptMsg, 0, CONST_CHECKSUM_LENGTH);
        }
        catch (Exception e)
        {
            FC.Debug.Log(string.Format("DecryptMessageV2: failed getting checksum: {0}, {1}, {2}, {3}", e.GetType(), e.Message, typeof(T), msg));
            return null;
        }
        if(msgChecksum.IsEmpty())
        {
            FC.Debug.Log(string.Format("DecryptMessageV2: failed getting checksum: {0}, {1}", typeof(T), msg));
            return null;
        }

        string msgStr = null;
        try
        {
            msgStr = HelperMethods.GetStringUtf8(decryptMsg, CONST_CHECKSUM_LENGTH, (decryptMsg.Length - CONST_CHECKSUM_LENGTH));
        }
        catch (Exception e)
        {
            FC.Debug.Log(string.Format("DecryptMessageV2: failed getting json: {0}, {1}, {2}, {3}", e.GetType(), e.Message, typeof(T), msg));
            return null;
        }
        if(msgStr.IsEmpty())
        {
            FC.Debug.Log(string.Format("DecryptMessageV2: failed getting json: {0}, {1}", typeof(T), msg));
            return null;
        }

        // The checksum is verified before parsing, so a mismatching payload is never deserialized.
        string hash = HelperMethods.GetValidatingMessageHash(msgStr);
        if (msgChecksum != hash)
        {
            FC.Debug.Log(string.Format("DecryptMessageV2: checksum doesnt match! cheater? {0}, {1}", typeof(T), msgStr));
            return null;
        }

        T msgDecrypted = HelperMethods.ParseJson<T>(msgStr);
        if(msgDecrypted == null)
        {
            FC.Debug.Log(string.Format("DecryptMessageV2: decrypt success but json parse failed: {0}, {1}", typeof(T), msgStr));
            return null;
        }

        return msgDecrypted;
    }
}

/// <summary>
/// Save data that keeps the hashing behaviour of ValidatingMessage. Subclasses must supply an
/// identifier and a save description.
/// </summary>
public abstract class PersistedDataSaveFile : ValidatingMessage
{
    protected PersistedDataSaveFile()
        : base()
    { }

    public abstract string GetGuid();
    public abstract string GetSaveInfo();
}
