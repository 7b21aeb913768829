/*
 * Counts gameplay statistics in a string-keyed table persisted through SaveLoadManager. Initialize
 * registers the manager and seeds every Field below Max at zero under its enum name. Increment and
 * Get change and read counts, and Save and Load write and read each seeded key.
 */
using System.Collections.Generic;

public sealed class StatsManager : Singleton<StatsManager>, ISaveLoadAgent
{
    public enum Field
    {
        GamesPlayed,
        DuelsWon,
        DefeatKraken,
        DefeatWhale,
        EatenByWhale,
        BatKills,
        DefeatSpider,
        TeleportsUsed,
        FinishedBatTutorial,
        FinishedKrakenTutorial,
        FinishedSpiderTutorial,
        FinishedWhaleTutorial,
        FinishedCannondTutorial,
        FinishedSwordTutorial,
        FinishedPirateKingTutorial,
        Max,
    }

    /// <summary>
    /// Keys are Field names produced by ToString, so renaming an enum member changes the key its
    /// count is saved and loaded under.
    /// </summary>
    private Dictionary<string, int> data = new Dictionary<string, int>();

    public int FileID()
    {
        return 0;
    }

    public void Save()
    {
        foreach (var item in data)
        {
            Singleton<SaveLoadManager>.Instance.Write(item.Key, item.Value);
        }
    }

    public void Load()
    {
        // Iterates over a copy of the keys so entries can be reassigned inside the loop. Keys not
        // seeded by Initialize are never read.
        List<string> keys = new List<string>(data.Keys);
        foreach (var key in keys)
        {
            data[key] = Singleton<SaveLoadManager>.Instance.Read(key, 0);
        }
    }

    public void Initialize()
    {
        Singleton<SaveLoadManager>.Instance.Register(this);

        for (int i = (int)(Field.GamesPlayed); i < (int)(Field.Max); ++i)
        {
            string key = ((Field)(i)).ToString();
            data[key] = 0;
        }
    }

    /// <summary>
    /// Adds value to the count and returns the new total. For example, a count of 4 followed by
    /// Increment(DuelsWon, 2) returns 6. A negative value lowers the count, and an unseeded key
    /// starts at value.
    /// </summary>
    public int Increment(Field field, int value)
    {
        string key = field.ToString();
        if (!data.ContainsKey(key))
        {
            data[key] = value;
        }
        else
        {
            data[key] = data[key] + value;
        }

        return data[key];
    }

    public int Get(Field field)
    {
        string key = field.ToString();
        if (!data.ContainsKey(key))
        {
            return 0;
        }

        return data[key];
    }

    public void Dump()
    {
        foreach (var pair in data)
        {
            DebugLog.Print("key:{0} value:{1}", new object[] { pair.Key, pair.Value.ToString() });
        }
    }

}
