// Stand-in for the Android device that Unity's AndroidJavaClass and AndroidJavaObject reach (plain
// stand-in): the current activity, its wifi service and the connection info, whose MAC address is
// the one a current Android device gives apps. The app's own Java side is not here: a static call
// on it only keeps what it is given.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        /// <summary>The arguments of the last static call on the app's own Java side, by method.</summary>
        public static readonly Dictionary<string, object[]> Given = new Dictionary<string, object[]>();

        readonly string className;

        public AndroidJavaObject(string className) { this.className = className; }

        public T Call<T>(string methodName, params object[] args)
        {
            switch (className + "." + methodName)
            {
                case "android.app.Activity.getSystemService":
                    if ((string)args[0] == "wifi") return (T)(object)new AndroidJavaObject("android.net.wifi.WifiManager");
                    break;
                case "android.net.wifi.WifiManager.getConnectionInfo":
                    return (T)(object)new AndroidJavaObject("android.net.wifi.WifiInfo");
                case "android.net.wifi.WifiInfo.getMacAddress":
                    return (T)(object)"02:00:00:00:00:00";
            }
            throw new NotSupportedException(className + "." + methodName);
        }

        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }

        /// <summary>The player's current activity, the only static field the game reads.</summary>
        public T GetStatic<T>(string fieldName)
        {
            return (T)(object)new AndroidJavaObject("android.app.Activity");
        }

        public void CallStatic(string methodName, params object[] args) { Given[methodName] = args; }
    }
}
