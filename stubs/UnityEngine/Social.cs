// Stand-in for Unity's Social API, a sign-in service that is not rebuilt: the local user signs in
// on the next frame (the platform answers a sign-in later, never inside the call) and reported
// progress is kept in memory.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        string userName { get; }
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }
}

namespace UnityEngine
{
    public static class Social
    {
        sealed class LocalUser : ILocalUser
        {
            public string userName { get { return "Player"; } }
            public bool authenticated { get; private set; }
            internal Action pending;
            public void Authenticate(Action<bool> callback) { pending += () => { authenticated = true; callback?.Invoke(true); }; }
        }

        static LocalUser user = new LocalUser();

        /// <summary>What ReportProgress has been given, by achievement id.</summary>
        public static readonly Dictionary<string, double> Reported = new Dictionary<string, double>();

        public static ILocalUser localUser { get { return user; } }

        /// <summary>Accepted only once the local user has signed in.</summary>
        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            bool ok = user.authenticated;
            if (ok) Reported[achievementID] = progress;
            callback?.Invoke(ok);
        }

        /// <summary>Answers the sign-ins asked for before this frame.</summary>
        internal static void Update()
        {
            Action answer = user.pending;
            user.pending = null;
            answer?.Invoke();
        }

        /// <summary>Signs the user out and forgets what was reported.</summary>
        public static void Reset() { user = new LocalUser(); Reported.Clear(); }
    }
}
