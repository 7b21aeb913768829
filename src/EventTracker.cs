using System.Collections.Generic;
using System.Collections;
using System.Security.Cryptography;
using System;
using UnityEngine;

using BitConverter = System.BitConverter;
using LogType = UnityEngine.LogType;
using Application = UnityEngine.Application;

public class EventTracker : MonoSingletonAuto<EventTracker>
{
	public string Sha1Mac { get; private set; }

	void Awake()
	{
		Sha1Mac = GetSha1Mac();

		Application.RegisterLogCallback((condition, stackTrace, type) =>
		{
			if (type == LogType.Exception)
			{
				Dictionary<string, string> parameters = new Dictionary<string, string>();
				parameters["Condition"] = condition;
				parameters["StackTrace"] = stackTrace;
				LogEventToServer(type.ToString(), parameters);
			}
		});
	}

	void AddParsedTableEntry(Hashtable jsonTable, KeyValuePair<string, string> kvp)
	{
		int intValue;
		if (int.TryParse(kvp.Value, out intValue))
		{
            jsonTable.Add(kvp.Key, intValue);
            return;
		}   

		float floatValue;
		if (float.TryParse(kvp.Value, out floatValue))
		{
			jsonTable.Add(kvp.Key, floatValue);
		}
        else
        {
            jsonTable.Add(kvp.Key, kvp.Value);
        }
	}

	private void LogEventToServer(string eventName, Dictionary<string, string> parameters)
	{
		Hashtable jsonTable = new Hashtable();

		jsonTable.Add("EventType", eventName);
		jsonTable.Add("sessionid", MonoSingletonAuto<SessionManager>.Instance.SessionId);
		jsonTable.Add("gametime", Time.time);
		jsonTable.Add("localtime", DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss tt"));
		jsonTable.Add("localtimezone", System.TimeZone.CurrentTimeZone.StandardName);
		jsonTable.Add("sha1mac", Sha1Mac);
		jsonTable.Add("ver", ServerInfo.ServerAPIVersion);
        jsonTable.Add("appid", ServerInfo.ZALRANEX_Raw_AppID);
		jsonTable.Add("DeviceType", SystemInfo.deviceType.ToString());
		jsonTable.Add("DeviceModel", SystemInfo.deviceModel);

		foreach (KeyValuePair<string, string> kvp in parameters)
		{
			AddParsedTableEntry(jsonTable, kvp);
		}

		string serializedString = MiniJSON.jsonEncode(jsonTable);

		new SecureRequest(SecureRequest.RequestType.LogEvent, serializedString, true /* useEncryption */);
	}

	public void LogEvent(string eventName, Dictionary<string, string> parameters) 
	{
		LogEventToServer(eventName, parameters);
	}

	string GetSha1Mac()
	{
#if !UNITY_EDITOR && UNITY_ANDROID
		string mac = string.Empty;

		AndroidJavaClass unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		
		using (AndroidJavaObject currActivity = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity"))
		{
			using (AndroidJavaObject wifiManager = currActivity.Call<AndroidJavaObject>("getSystemService", "wifi"))
			{
				using (AndroidJavaObject wifiInfo = wifiManager.Call<AndroidJavaObject>("getConnectionInfo"))
				{
					mac = wifiInfo.Call<string>("getMacAddress");
				}
			}
		}		

		if (!string.IsNullOrEmpty(mac))
		{
			byte[] bytes = System.Text.Encoding.UTF8.GetBytes(mac);
			if( bytes.Length > 0 )
			{
				SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider();
				byte[] sha1Key = sha1.ComputeHash(bytes);
				string sha1Mac = BitConverter.ToString(sha1Key);
				sha1Mac = sha1Mac.Replace("-", string.Empty);
				
				DebugLog.Print("Network adapter has MAC = " + mac + " - SHA1HASH = " + sha1Mac);
				return sha1Mac;
			}

		}

		DebugLog.Print("No network interface found!");
#endif		
		return string.Empty;
	}
}
