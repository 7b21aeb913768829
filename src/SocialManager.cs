/*
 * Tracks achievement progress locally and reports it through Unity's Social API. Initialize
 * registers with SaveLoadManager, creates a zeroed entry for each ID string and starts user
 * authentication. Save and Load persist each entry under its ID plus "Percent" and "Dirty".
 * ReportAchievement only raises stored progress and marks it dirty. OnAuthentication sends every
 * dirty entry through Social.ReportProgress after a successful login.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

public sealed class SocialManager : MonoSingletonAuto<SocialManager>, ISaveLoadAgent
{
    private class Achievement
    {
        public float percent;
        public bool dirty;
    }

    /// <summary>
    /// ReportAchievement maps an ID to its string by (int)id, so this array must list the same
    /// names in the same order as the ID enum.
    /// </summary>
    private readonly string[] kAchievementIDs = new string[] {
        "BillDefeat",
        "BillDefeat1st",
        "Duels",
        "WinGameMonster",
        "WinGameDuel",
        "KrakenLow",
        "KrakenHigh",
        "WhaleLow",
        "WhaleHigh",
        "WhaleEat",
        "BatsLow",
        "BatsHigh",
        "SpidersLow",
        "SpidersHigh",
        "Player1",
        "Player2",
        "Player3",
        "Player4",
        "IntroTut",
        "DuelTut",
        "EndGameTut",
        "MiniGameTut",
        "Move9",
        "Teleporter",
        "AlexWin",
        "AlexSkill",
        "EmmaWin",
        "EmmaSkill",
        "FinnWin",
        "FinnSkill",
        "RustyWin",
        "RustySkill",
        "SkullyWin",
        "SkullySkill"
    };

    /// <summary>
    /// This dictionary is filled by Initialize. Save and Load touch only keys already present, so
    /// Initialize has to run before Load for anything to be read.
    /// </summary>
    private Dictionary<string, Achievement> localAchievements = new Dictionary<string, Achievement>();

    public int FileID()
    {
        return 0;
    }

    public void Save()
    {
        foreach (var item in localAchievements)
        {
            Singleton<SaveLoadManager>.Instance.Write(item.Key + "Percent", item.Value.percent);
            // The flag is stored as the int 1 or 0. Load treats only 1 as dirty.
            Singleton<SaveLoadManager>.Instance.Write(item.Key + "Dirty", item.Value.dirty ? 1 : 0);
        }
    }

    public void Load()
    {
        List<string> keys = new List<string>(localAchievements.Keys);
        foreach (var key in keys)
        {
            // A key absent from the save reads as 0 percent and not dirty, through the defaults
            // passed to Read.
            localAchievements[key].percent = Singleton<SaveLoadManager>.Instance.Read(key + "Percent", 0.0f);
            localAchievements[key].dirty = Singleton<SaveLoadManager>.Instance.Read(key + "Dirty", 0) == 1;
        }
    }

    public void Initialize()
    {
        Singleton<SaveLoadManager>.Instance.Register(this);

        for (int id = 0; id < kAchievementIDs.Length; ++id)
        {
            var achievement = new SocialManager.Achievement();
            achievement.percent = 0.0f;
            achievement.dirty = false;
            localAchievements[kAchievementIDs[id]] = achievement;
        }

        // The callback runs once the platform finishes authenticating, and no progress is sent
        // before then.
        Social.localUser.Authenticate((bool success) => { OnAuthentication(success); });
    }

    private void OnAuthentication(bool success)
    {
        if (success)
        {
            DebugLog.Print("User {0} authenticated.", new object[] { Social.localUser.userName });

            foreach (var achievement in localAchievements)
            {
                // Only entries raised by ReportAchievement, or loaded as dirty, are sent. Their
                // percent is already on the 0 to 100 scale that ReportProgress takes.
                if (achievement.Value.dirty)
                {
                    Social.ReportProgress(achievement.Key, achievement.Value.percent, (bool sucess) => { OnReportAchievement(sucess); });
                }
            }
        }
        else
        {
            DebugLog.Print("Failed to authenticate user.", new object[] { });
        }
    }

    private void OnResetAllAchievements(bool success)
    {
        if (success)
        {
            DebugLog.Print("Reset all achievements succeeded.", new object[] { });
        }
        else
        {
            DebugLog.Print("Reset all achievements failed.", new object[] { });
        }
    }

    void OnReportAchievement(bool success)
    {
        if (success)
        {
            DebugLog.Print("Report achievement succeeded.", new object[] { });
        }
        else
        {
            DebugLog.Print("Report achievement failed.", new object[] { });
        }
    }

    public enum ID
    {
        BillDefeat,
        BillDefeat1st,
        Duels,
        WinGameMonster,
        WinGameDuel,
        KrakenLow,
        KrakenHigh,
        WhaleLow,
        WhaleHigh,
        WhaleEat,
        BatsLow,
        BatsHigh,
        SpidersLow,
        SpidersHigh,
        Player1,
        Player2,
        Player3,
        Player4,
        IntroTut,
        DuelTut,
        EndGameTut,
        MiniGameTut,
        Move9,
        Teleporter,
        AlexWin,
        AlexSkill,
        EmmaWin,
        EmmaSkill,
        FinnWin,
        FinnSkill,
        RustyWin,
        RustySkill,
        SkullyWin,
        SkullySkill
    }

    public void ShowAchievements()
    {
    }

    public void ReportAchievement(ID id, int progress, int max)
    {
        string achievementID = kAchievementIDs[(int)id];
        Achievement achievement = localAchievements[achievementID];
        // For example, progress 3 of max 5 gives 60. It is kept only if it is above the stored
        // percent and not over 100, so stored progress never goes down. With max 0, the float
        // division yields infinity or NaN, both fail the test, and nothing changes.
        float percent = ((float)(progress) / (float)(max)) * 100.0f;
        if ((percent <= 100.0f) && (percent > achievement.percent))
        {
            achievement.percent = percent;
            achievement.dirty = true;
        }
    }
}
