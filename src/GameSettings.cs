/*
 * Holds tunable game data as inspector-set fields and overlays them with values from a flat
 * key/value settings file. This data covers hideout locations, AI odds and the mini-game setting
 * blocks. Start asks ContentManager for the file by name and hands the bytes to OnProcessFile,
 * which runs Deserialize. Load does the same from the local DataFiles copy, and Save writes the
 * file back through Serializer, which calls into Serialize. Deserialize first sorts every entry by
 * its type tag into the three dictionaries. The reflective Unserialize helpers then walk each
 * field and pull matching keys through TryGet, so a key missing from the file leaves the current
 * value in place.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;

public sealed class GameSettings : MonoSingleton<GameSettings>, ISerializableElement
{
    [System.Serializable]
    public class Character
    {
        public string name;
        public GameObject landAvatar;
        public GameObject seaAvatar;
        public Color color;
        public Material tileHighlight;
        public Material tileStart;
        public string voYes;
        public string voHappy;
        public string voSad;
        public string voAngry;
        public string voGiggle;
    }

    [System.Serializable]
    public class AI
    {
        public float winOddsBase;
        public float winOddsScale;
    }

    public Character[]        Characters;
    public int[]              HideoutLocations;
    public AI                 AITreasureSettings;
    public BatMiniGame.Setting[]    BatMiniGameSettings;
    public KrakenMiniGame.Setting[] KrakenMiniGameSettings;
    public SpiderMiniGame.Setting[] SpiderMiniGameSettings;
    public WhaleMiniGame.Setting[]  WhaleMiniGameSettings;
    public CannonDuelMiniGame.Setting CannonDuelMiniGameSetting;
    public SwordDuelMiniGame.Setting  SwordDuelMiniGameSetting;
    public PirateKingMiniGame.Setting PirateKingMiniGameSetting;

    /// <summary>
    /// These hold the parsed entries from the last Deserialize, split by the type tag read with
    /// each key. TryGet looks only in the dictionary that matches the requested type, so a value
    /// tagged as float never fills an int field.
    /// </summary>
    private Dictionary<string, int> _intData = new Dictionary<string, int>();
    private Dictionary<string, float> _floatData = new Dictionary<string, float>();
    private Dictionary<string, string> _strData = new Dictionary<string, string>();

    public string Filename { get { return "settings.dat"; } }
    public string SaveDirectory { get { return Application.dataPath + "/DataFiles"; } }
    public string Fullname { get { return SaveDirectory + "/" + Filename; } }

    // MonoBehaviour interface

    void Start()
    {
        // The lambda forwards the downloaded or cached bytes and their version to OnProcessFile,
        // and passes its bool result back to ContentManager.
        MonoSingletonAuto<ContentManager>.Instance.DownloadOrReadCached(Filename, null,
            (contents, version) => { return OnProcessFile(contents, version); },
            null
        );
    }

    public void Save()
    {
        DebugLog.Print("GameSettings:Save", new object[] {});
        // Directory.CreateDirectory does nothing when the folder already exists, so this works on
        // a first run and on later ones alike. File.Create then overwrites any earlier settings
        // file.
        Directory.CreateDirectory(SaveDirectory);
        using (FileStream serializationStream = File.Create(Fullname))
        {
            Serializer.Serialize(serializationStream, this, new System.Action(() =>
            {
                DebugLog.Print("GameSettings:Save succeeded.", new object[] { });
            }));
        }
    }

    public void Load()
    {
        DebugLog.Print("GameSettings:Load", new object[] {});
        // With no local file, Load logs the error and returns, and every field keeps its current
        // value.
        if (!File.Exists(Fullname))
        {
            DebugLog.Error("File {0} not found.", new object[] { Fullname });
            return;
        }

        using (FileStream deserializationStream = File.OpenRead(Fullname))
        {
            Serializer.Deserialize(deserializationStream, this, new System.Action(() =>
            {
                DebugLog.Print("GameSettings:Load succeeded.", new object[] { });
            }));
        }
    }

    #region Implementation of ISerializableElement

    /// <summary>
    /// Writes keys in the same shapes that Deserialize reads back, and Characters is neither
    /// written nor read. For example, AITreasureSettings gives "ai_winOddsBase" and
    /// "ai_winOddsScale", and element 2 of HideoutLocations gives "hideoutLocation2".
    /// </summary>
    public void Serialize(StreamWriter streamWriter)
    {
        Serialize(streamWriter, "hideoutLocation", HideoutLocations);
        Serialize(streamWriter, "ai", AITreasureSettings);
        Serialize(streamWriter, "bat", BatMiniGameSettings);
        Serialize(streamWriter, "kraken", KrakenMiniGameSettings);
        Serialize(streamWriter, "spider", SpiderMiniGameSettings);
        Serialize(streamWriter, "whale", WhaleMiniGameSettings);
        Serialize(streamWriter, "cannon", CannonDuelMiniGameSetting);
        Serialize(streamWriter, "sword", SwordDuelMiniGameSetting);
        Serialize(streamWriter, "pirate", PirateKingMiniGameSetting);

    }

    public void Deserialize(StreamReader streamReader)
    {
        // Clearing first keeps keys from an earlier file out of this load. Within one file, a
        // repeated key keeps the last value read.
        _intData.Clear();
        _floatData.Clear();
        _strData.Clear();

        string key = string.Empty;
        string value = string.Empty;
        string type = string.Empty;

        // DeserializeKeyValue fills key, value and type for each entry until it returns false. The
        // type tag is matched against type names such as typeof(int).ToString(), which is
        // "System.Int32". Entries with any other tag are logged and dropped.
        while (Serializer.DeserializeKeyValue(streamReader, ref key, ref value, ref type))
        {
            if (typeof(int).ToString() == type)
            {
                // Parsing uses InvariantCulture, so a decimal point means the same under any
                // system locale. A malformed number throws out of Deserialize before the
                // Unserialize calls below run, so such a file changes no field, and OnProcessFile
                // catches the exception.
                _intData[key] = int.Parse(value, CultureInfo.InvariantCulture);
            }
            else if (typeof(float).ToString() == type)
            {
                _floatData[key] = float.Parse(value, CultureInfo.InvariantCulture);
            }
            else if (typeof(string).ToString() == type)
            {
                _strData[key] = value;
            }
            else
            {
                DebugLog.Error("Unsupported type found unserializing {0}: {1}", new object[] { Filename, type });
            }
        }

        // These calls run only after the whole file is read, because the helpers look values up in
        // the filled dictionaries. Element counts come from the arrays already on this object, so
        // the file cannot add elements and keys past the last index are ignored. Each array must
        // be non-null.
        Unserialize("hideoutLocation", ref HideoutLocations);
        Unserialize("ai", ref AITreasureSettings);
        Unserialize("bat", ref BatMiniGameSettings);
        Unserialize("kraken", ref KrakenMiniGameSettings);
        Unserialize("spider", ref SpiderMiniGameSettings);
        Unserialize("whale", ref WhaleMiniGameSettings);
        Unserialize("cannon", ref CannonDuelMiniGameSetting);
        Unserialize("sword", ref SwordDuelMiniGameSetting);
        Unserialize("pirate", ref PirateKingMiniGameSetting);
    }

    #endregion

    #region Custom Serialization

    /// <summary>
    /// C# picks this overload for array arguments. Each element gets the prefix plus its index,
    /// e.g. "bat0", "bat1", and goes through the single-value overload.
    /// </summary>
    private void Serialize<T>(StreamWriter streamWriter, string prefix, T[] data)
    {
        for (int index = 0; index < data.Length; ++index)
        {
            Serialize(streamWriter, prefix + index, data[index]);
        }
    }

    private void Serialize<T>(StreamWriter streamWriter, string prefix, T data)
    {
        // The type's public instance fields decide the shape. A type with none, such as int, float
        // or string, is written as one value under the prefix. A class such as AI is written field
        // by field as prefix_fieldName. The data must be non-null because GetType is called on it.
        FieldInfo[] fieldInfos = data.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public);
        if (fieldInfos.Length <= 0)
        {
            Serializer.SerializeKeyValue(streamWriter, prefix, data);
        }
        else
        {
            for (int i = 0; i < fieldInfos.Length; ++i)
            {
                string finalPrefix = prefix + "_" + fieldInfos[i].Name;
                if (typeof(int) == fieldInfos[i].FieldType)
                {
                    Serializer.SerializeKeyValue(streamWriter, finalPrefix, (int)fieldInfos[i].GetValue(data));
                }
                else if (typeof(float) == fieldInfos[i].FieldType)
                {
                    Serializer.SerializeKeyValue(streamWriter, finalPrefix, (float)fieldInfos[i].GetValue(data));
                }
                else if (typeof(string) == fieldInfos[i].FieldType)
                {
                    Serializer.SerializeKeyValue(streamWriter, finalPrefix, (string)fieldInfos[i].GetValue(data));
                }
                else
                {
                    // Fields of any other type, including nested classes and arrays, are logged
                    // and skipped, so only int, float and string fields reach the file.
                    DebugLog.Error("Unsupported type found serializing {0}: {1}", new object[] { Filename, fieldInfos[i].FieldType.ToString() });
                }
            }
        }
    }

    /// <summary>
    /// The element count comes from the existing array, mirroring the array overload of Serialize,
    /// so index keys line up with what was written.
    /// </summary>
    private void Unserialize<T>(string prefix, ref T[] data)
    {
        for (int index = 0; index < data.Length; ++index)
        {
            Unserialize(prefix + index, ref data[index]);
        }
    }

    private void Unserialize<T>(string prefix, ref T data)
    {
        // Uses the same shape rule as Serialize, so the keys built here match the ones written.
        // For a class, each field's current value is passed as the fallback, so a field missing
        // from the file keeps its inspector value. The same holds for a field stored there under
        // another type tag.
        FieldInfo[] fieldInfos = data.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public);
        if (fieldInfos.Length <= 0)
        {
            // A field-less type is replaced wholesale by TryGet's result. The ref parameter
            // carries the new value back into the array element or field.
            data = TryGet(prefix, data);
        }
        else
        {
            for (int i = 0; i < fieldInfos.Length; ++i)
            {
                string finalPrefix = prefix + "_" + fieldInfos[i].Name;
                if (typeof(int) == fieldInfos[i].FieldType)
                {
                    int defaultValue = (int)fieldInfos[i].GetValue(data);
                    // SetValue writes into the object that data refers to, so class-typed settings
                    // such as AI change in place.
                    fieldInfos[i].SetValue(data, TryGet(finalPrefix, defaultValue));
                }
                else if (typeof(float) == fieldInfos[i].FieldType)
                {
                    float defaultValue = (float)fieldInfos[i].GetValue(data);
                    fieldInfos[i].SetValue(data, TryGet(finalPrefix, defaultValue));
                }
                else if (typeof(string) == fieldInfos[i].FieldType)
                {
                    string defaultValue = (string)fieldInfos[i].GetValue(data);
                    fieldInfos[i].SetValue(data, TryGet(finalPrefix, defaultValue));
                }
                else
                {
                    DebugLog.Error("Unsupported type found unserializing {0}: {1}", new object[] { Filename, fieldInfos[i].FieldType.ToString() });
                }
            }
        }
    }

    /// <summary>
    /// Chooses the dictionary by T and returns defaultValue on any miss. For example,
    /// TryGet("ai_winOddsBase", 0.5f) returns the parsed number when the file had that key tagged
    /// as a float, and 0.5f otherwise. The (T)(object) casts box and unbox the concrete value so it
    /// can be returned as T.
    /// </summary>
    private T TryGet<T>(string key, T defaultValue)
    {
        if (typeof(T) == typeof(int))
        {
            int returnValue = 0;
            if (_intData.TryGetValue(key, out returnValue))
            {
                return (T)(object)returnValue;
            }
        }
        else if (typeof(T) == typeof(float))
        {
            float returnValue = 0;
            if (_floatData.TryGetValue(key, out returnValue))
            {
                return (T)(object)returnValue;
            }
        }
        else if (typeof(T) == typeof(string))
        {
            string returnValue = string.Empty;
            if (_strData.TryGetValue(key, out returnValue))
            {
                return (T)(object)returnValue;
            }
        }
        else
        {
            // An unsupported T is logged and falls through to return defaultValue unchanged.
            DebugLog.Error("Unsupported type found unserializing {0}: {1}", new object[] { Filename, typeof(T).ToString() });
        }

        return defaultValue;
    }

    #endregion

    /// <summary>
    /// Receives the file bytes from ContentManager. Any exception thrown while reading or parsing
    /// is logged as a warning, and the method returns true either way.
    /// </summary>
    private bool OnProcessFile(byte[] contents, int version)
    {
        try
        {
            using (MemoryStream memoryStream = new MemoryStream(contents))
            {
                using (StreamReader streamReader = new StreamReader(memoryStream))
                {
                    Deserialize(streamReader);
                }
            }
        }
        catch (System.Exception e)
        {
            DebugLog.Warning("Exception parsing string table version {0}. {1}", new object[] { version.ToString(), e.Message });
        }

        return true;
    }
}
