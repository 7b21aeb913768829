
using System;
using System.Text;

using UnityEngine;

using Hashtable = System.Collections.Hashtable;

public static class ServerInfo
{
    static readonly int ClientVersion = 3;

    static readonly string kAppUniqueID = "YOUR_APP_ID";

    static readonly string Server_Prod = @"http://game-server.example/pirates/";

    public static string ActiveServerURI
    {
        get { return Environment.GetEnvironmentVariable("GAME_SERVER_URI") ?? Server_Prod; }
    }

    public static int ServerAPIVersion
    {
        get { return ClientVersion; }
    }

    public static string ZALRANEX_Raw_AppID
    {
        get { return kAppUniqueID; }
    }

    public static string GetZALRANEXAppID(byte[] key, byte[] iv)
    {
        byte[] escapedZALRANEXAppIDByteArr = Encryptor.EncryptBlock(Encoding.UTF8.GetBytes(kAppUniqueID), key, iv);
        string escapedZALRANEXAppID = Convert.ToBase64String(escapedZALRANEXAppIDByteArr);
        return escapedZALRANEXAppID;
    }
}

public class SessionManager : MonoSingletonAuto<SessionManager>
{
    public int SessionId { get; private set; }	

    SecureRequest secureRequest;


#if !UNITY_EDITOR && UNITY_ANDROID

	void SetNativeUrl(string url)
	{
		using (AndroidJavaClass activityClass = new AndroidJavaClass("com.cylania.pirateparty.PiratePlanetActivity"))
		{
			activityClass.CallStatic("sessionManagerSetNativeUrl", url);
		}
	}

	void SetNativeEndSessionBody(string body)
	{
		using (AndroidJavaClass activityClass = new AndroidJavaClass("com.cylania.pirateparty.PiratePlanetActivity"))
		{
			activityClass.CallStatic("sessionManagerSetNativeEndSessionBody", body);
		}
	}

#endif

	void Awake()
	{
		SendBeginSessionRequest();
	}

    void Update()
    {
        if (null != secureRequest)
        {
            secureRequest.Update();
            if (secureRequest.IsDone)
            {
                secureRequest = null;
            }
        }
    }

    void OnApplicationQuit()
    {
        SendEndSessionRequest();
    }

    string GetEndSessionBody()
    {
        return "{ \"session\": { \"command\": \"end_session\", \"session_id\": \"" + SessionId + "\" } }";
    }

	void SendBeginSessionRequest()
	{
		DebugLog.Print("SessionManager SendBeginSessionRequest");

		string jsonPost = "{ \"session\": { \"command\": \"begin_session\" } }";
		secureRequest = new SecureRequest(SecureRequest.RequestType.Session, jsonPost, false, ProcessBeginSession);

#if !UNITY_EDITOR && UNITY_ANDROID
	if (secureRequest.www != null)
		SetNativeUrl(secureRequest.www.url);
	jsonPost = GetEndSessionBody();
	SetNativeEndSessionBody("json_post=" + WWW.EscapeURL(jsonPost));
#endif
}

    bool ProcessBeginSession(string jsonContent, string macHash)
    {
        Hashtable jsonTable = MiniJSON.jsonDecode(jsonContent) as Hashtable;
        if (jsonTable != null)
        {
            Hashtable sessionJson = jsonTable["session"] as Hashtable;
            if (null != sessionJson)
            {
                SessionId = Convert.ToInt32(sessionJson["session_id"] as string);
                DebugLog.Print("SessionId: " + SessionId);

				string endSessionJsonString = GetEndSessionBody();
				
				#if !UNITY_EDITOR && UNITY_ANDROID
				SetNativeEndSessionBody("json_post=" + WWW.EscapeURL(endSessionJsonString));
				#endif

				return true;
            }

            DebugLog.Print("SessionID: Not available");
            foreach (string key in jsonTable.Keys)
            {
                DebugLog.Print("{ " + key + ": {" + jsonTable[key] + "} }");
            }
        }

        return false;
    }

    void SendEndSessionRequest()
    {
        DebugLog.Print("SessionManager SendEndSessionRequest");

        string jsonPost = GetEndSessionBody();
        secureRequest = new SecureRequest(SecureRequest.RequestType.Session, jsonPost, false, ProcessEndSession);
    }

    bool ProcessEndSession(string jsonContent, string macHash)
    {
        return true;
    }
    
	// Called from JNI (Android), do not delete
	public void OnApplicationWillEnterForeground(string message)
	{
		DebugLog.Print("SessionManager OnApplicationWillEnterForeground");
		
		SendBeginSessionRequest();
	}
}
