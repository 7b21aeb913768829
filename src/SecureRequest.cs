/*
 * Sends one request to the game server and decodes its reply. SetupAES gives each instance a fresh
 * 128-bit AES key, which goes into the URL query RSA-encrypted along with the IV. The same key can
 * AES-encrypt the posted JSON and decrypts the reply's "result" field before ProcessResponse sees
 * it. The owner calls Update each frame; it returns false until the download finishes.
 */
using System;
using System.Text;
using System.Collections;
using System.Security.Cryptography;

using UnityEngine;
using System.IO;

using RSA = Mg.RSA;
using AesManaged = System.Security.Cryptography.AesManaged;

public class SecureRequest
{
	/// <summary>
	/// Receives the decrypted reply, or an empty string on any failure, plus the device hash; its
	/// return value becomes Update's.
	/// </summary>
	public delegate bool ProcessResponse(string content, string macHash);

	/// <summary>
	/// Member names become the endpoint through ToString, e.g. LogEvent requests LogEvent.do, so
	/// renaming a member changes the URL.
	/// </summary>
	public enum RequestType
	{
		ClientRewards = 0,
		VerifyReceipt,
        Session,
        LoyaltyRewards,
        PushNotifications,
        GetFile,
		LogEvent,
		SocialGame,
        GetUserData,
        PostUserData,
        Announcements
	};
	
	public WWW www { get; private set; }
	ProcessResponse responseFn;
	/// <summary>
	/// A request that never created a WWW counts as done, and then IsError is false.
	/// </summary>
	public bool IsDone { get { return www == null || www.isDone; } }
	public bool IsError { get { return www != null && www.error != null; } }

	AesManaged aes;
	string rsa_aes_key = string.Empty;
	string rsa_aes_iv = string.Empty;

	public SecureRequest(RequestType type, ProcessResponse responseDelegate)
	{
		GetOrPost(type, string.Empty, false, responseDelegate);
	}
	public SecureRequest(RequestType type, string jsonPost, bool encryptPostData)
	{
		GetOrPost(type, jsonPost, encryptPostData, null);
	}

	public SecureRequest(RequestType type, string jsonPost, bool encryptPostData, ProcessResponse responseDelegate)
	{
		GetOrPost(type, jsonPost, encryptPostData, responseDelegate);
	}
	private void GetOrPost(RequestType type, string jsonPost, bool encryptPostData, ProcessResponse responseDelegate)
	{
		// Without a device hash, or on a jailbroken device, no WWW is created, so IsDone is true
		// at once and Update returns false.
		if (JailbreakChecker.IsJailbroken() || string.IsNullOrEmpty(EventTracker.Instance.Sha1Mac))
			return;

		SetupAES();

		responseFn = responseDelegate;

		string url = ConstructURL(type, ServerInfo.ServerAPIVersion, encryptPostData);

		// Empty JSON makes a GET request. Anything else is posted as the form field json_post, and
		// it is sent as Base64 after AES encryption when encryptPostData is set.
		if (string.IsNullOrEmpty(jsonPost))
		{
			www = new WWW(url);
		}
		else
		{
			if (encryptPostData)
			{
				// convert json_post string into a byte[]
				byte[] postData = System.Text.Encoding.UTF8.GetBytes(jsonPost);
				// encrypt byte[] using aes
				byte[] encryptedPostData = Encryptor.EncryptBlock(postData, aes.Key, aes.IV);
				// re-convert encrypted byte[] into string buffer
				jsonPost = Convert.ToBase64String(encryptedPostData);
			}

			WWWForm form = new WWWForm();
			form.AddField("json_post", jsonPost);
			www = new WWW(url, form);
		}
	}
	
	private static readonly char[] kHexChars = "0123456789abcdef".ToCharArray();
	private static readonly string kNotEncoded = "!'()*-._";

	public void CloseConnection()
	{
		if (www != null)
		{
			www.Dispose();
			www = null;
		}
	}
	public bool Update()
	{
		if (www != null)
		{
			try
			{
				if (IsDone)
				{
					// Success needs no WWW error, a callback and some text, and the body must be
					// JSON with a non-empty string under "result".
					if (www.error == null && responseFn != null && www.text != null)
					{
						DebugLog.Print("Secure update request downloaded");
						Hashtable jsonTable = MiniJSON.jsonDecode(www.text) as Hashtable;
						if (jsonTable != null)
						{
							string encryptedContent = jsonTable["result"] as string;
							if (!string.IsNullOrEmpty(encryptedContent))
							{
								// convert b64 encoded msg into a byte[]
								byte[] decodedContent = System.Convert.FromBase64String(encryptedContent);
								// decrypt byte[] using aes
								byte[] decryptedContent = Encryptor.DecryptBlock(decodedContent, aes.Key, aes.IV);
								// re-convert decrypted byte[] into string buffer
								string decryptedString = System.Text.Encoding.UTF8.GetString(decryptedContent);

								// The callback's own verdict is returned here; every other path
								// below hands it an empty string instead.
								return responseFn(decryptedString, EventTracker.Instance.Sha1Mac);
							}
						}
					}
					else
					{
						DebugLog.Print("Error downloading secure request");
					}

					if (responseFn != null)
					{
						// failed to get proper response, call responseFn with empty content anyways, else no-one knows about it
						return responseFn(string.Empty, EventTracker.Instance.Sha1Mac);
					}
				}
			}
			catch (Exception ex)
			{
				// Bad Base64, a failed decryption or a throwing callback all end up here.
				DebugLog.Warning(ex.ToString());
				if (responseFn != null)
				{
					// an answer that can't be decoded or decrypted is no proper response either
					return responseFn(string.Empty, EventTracker.Instance.Sha1Mac);
				}
			}
		}
	
		return false;
	}
	
	public string Error
	{
		get
		{
			if (www != null) return www.error;
			return "SecureRequest Error - WWW is null. Did you pass in a bad constructor parameter?";
		}
	}
	
	private string ConstructURL(RequestType type, int version, bool encryptPostData)
	{
		// The path is the type name plus .do; the query carries sha1mac, key, iv, ver,
		// encryptpostdata and appid, in that order. This needs SetupAES to have filled the key
		// fields first.
		string url = ServerInfo.ActiveServerURI + type.ToString() + ".do";
		url += "?sha1mac=" + EventTracker.Instance.Sha1Mac;
		url += "&key=" + rsa_aes_key;
		url += "&iv=" + rsa_aes_iv;
		url += "&ver=" + version;
		url += "&encryptpostdata=" + (encryptPostData ? 1 : 0);

		string escapedZALRANEXAppID = ServerInfo.GetZALRANEXAppID(aes.Key, aes.IV);
		escapedZALRANEXAppID = WWW.EscapeURL(escapedZALRANEXAppID);
		url += "&appid=" + escapedZALRANEXAppID;
		DebugLog.Print("SecureRequest: url = {0}", url);
		return url;
	}

	private void SetupAES()
	{
		try
		{
			// The key is new and random for each request, and the IV comes from AesManaged, which
			// creates one when it is first read.
			aes = new AesManaged();
			aes.KeySize = 128;
			aes.Padding = PaddingMode.PKCS7;
			aes.Mode = CipherMode.CBC;
			aes.GenerateKey();
			
			RSA rsa = new RSA();
			UTF8Encoding utf8 = new UTF8Encoding();
			// Only the key is RSA-encrypted, while the IV travels as plain Base64. Both are
			// URL-encoded because Base64 uses +, / and =, so "ab+/=" becomes "ab%2b%2f%3d".
			byte[] encryptedKey = rsa.Encrypt(aes.Key);
			string key = Convert.ToBase64String(encryptedKey);
			rsa_aes_key = utf8.GetString(UrlEncodeUnicodeToBytes(key));
			
			string iv = Convert.ToBase64String(aes.IV);
			rsa_aes_iv = utf8.GetString(UrlEncodeUnicodeToBytes(iv));
		}
		catch (Exception ex)
		{
			// A failure is logged and not rethrown, so GetOrPost goes on with whatever fields were
			// set.
			DebugLog.Warning(ex.ToString());
		}
	}

	private static void UrlEncodeChar(char c, Stream result, bool isUnicode)
	{
		// Above 255 only Unicode mode is allowed, which writes %u plus four lowercase hex digits,
		// e.g. 0x20AC gives %u20ac.
		if (c > 255)
		{
			//if left byte is empty do the 2-byte encoding
			if (!isUnicode)
				throw new ArgumentOutOfRangeException("c", c, "c must be less than 256");

			int idx;
			int i = (int) c;
			
			result.WriteByte((byte) '%');
			result.WriteByte((byte) 'u');
			idx = i >> 12;
			result.WriteByte((byte) kHexChars[idx]);
			idx = (i >> 8) & 0x0F;
			result.WriteByte((byte) kHexChars[idx]);
			idx = (i >> 4) & 0x0F;
			result.WriteByte((byte) kHexChars[idx]);
			idx = i & 0x0F;
			result.WriteByte((byte) kHexChars[idx]);
			return;	
		}
		
		if ((c > ' ') && (kNotEncoded.IndexOf(c) != -1))
		{
			result.WriteByte((byte) c);
			return;
		}
		
		if (c == ' ')
		{
			result.WriteByte((byte) '+');
			return;
		}
		
		// Anything outside 0-9, A-Z and a-z is escaped. For example, '/' (0x2F) gives %2f, and in
		// Unicode mode 0xE9 gives %u00e9.
		if (
			(c < '0') || 
			((c < 'A') && (c > '9')) || 
			((c > 'Z') && (c < 'a')) || 
			(c > 'z'))
		{
			if (isUnicode && (c > 127))
			{
				result.WriteByte((byte) '%');
				result.WriteByte((byte) 'u');
				result.WriteByte((byte) '0');
				result.WriteByte((byte) '0');
			}
			else
			{
				result.WriteByte((byte) '%');
			}
			int idx = ((int) c) >> 4;
			result.WriteByte((byte) kHexChars[idx]);
			idx = ((int) c) & 0x0F;
			result.WriteByte((byte) kHexChars[idx]);
		}
		else
		{
			result.WriteByte((byte)c);
		}
	}
	
	/// <summary>
	/// Encodes each byte as a char in non-Unicode mode. Null gives null and an empty array gives an
	/// empty array, both before the range checks. After that, offset must index an element and
	/// count must fit in what remains.
	/// </summary>
	public static byte[] UrlEncodeToBytes(byte[] bytes, int offset, int count)
	{
		if (bytes == null)
			return null;
			
		int len = bytes.Length;
		
		if (len == 0)
			return new byte[0];
	
		if ((offset < 0) || (offset >= len))
			throw new ArgumentOutOfRangeException("offset");
		
		if ((count < 0) || (count > (len - offset)))
			throw new ArgumentOutOfRangeException("count");
			
		MemoryStream result = new MemoryStream(count);
		int end = offset + count;
		
		for (int i = offset; i < end; i++)
			UrlEncodeChar((char) bytes[i], result, false);
		
		return result.ToArray();
	}
	
	/// <summary>
	/// The output is pure ASCII, so decoding it as UTF-8, as SetupAES does, yields the same
	/// characters.
	/// </summary>
	public static byte[] UrlEncodeUnicodeToBytes(string str)
	{
		if (str == null)
			return null;
		
		if (str == string.Empty)
			return new byte[0];

		MemoryStream result = new MemoryStream(str.Length);
		
		foreach (char c in str)
			UrlEncodeChar(c, result, true);
		
		return result.ToArray();
	}
	
	public static string UrlEncodeUnicodeToString(string str)
	{
		if (str == null)
			return null;
		
		if (str == string.Empty)
			return string.Empty;
		
		MemoryStream result = new MemoryStream(str.Length);
		
		foreach (char c in str)
			UrlEncodeChar(c, result, true);
		
		return Encoding.UTF8.GetString(result.ToArray());
	}
}
