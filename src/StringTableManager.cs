/*
 * Builds one key-to-text map from tables whose lines are separated by '|'. Start loads each listed
 * table from Resources, then asks ContentManager for a downloaded or cached copy, and
 * OnProcessFile parses whatever arrives into the same map, where later lines replace earlier
 * values. GetText returns the key itself when no entry exists.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;

public sealed class StringTableManager : MonoSingleton<StringTableManager>
{
	private const char delimiter = '|';

	public List<string> stringTables;

	private Dictionary<string, string> stringEntries = new Dictionary<string, string>();
	private List<ContentManager.FileSyncDetails> downloadDetails = new List<ContentManager.FileSyncDetails>();

	private enum Language
	{
		English,
	}

	Language language = Language.English;

	void Start()
	{
		stringEntries.Clear();
		LoadStringTables();
		DownloadStringTables();
	}

	void LoadStringTables()
	{
		for (int i = 0; i < stringTables.Count; ++i)
		{
			string fileName = "StringTables/" + GetFileName(stringTables[i]);
			TextAsset asset = (TextAsset)Resources.Load(fileName);
			ParseContents(asset.text);
		}
	}

	void DownloadStringTables()
	{
		for (int i = 0; i < stringTables.Count; ++i)
		{
			string fileName = GetFileName(stringTables[i]) + ".txt";
			var fileSyncData = ContentManager.Instance.DownloadOrReadCached(fileName, null, OnProcessFile, null);
			downloadDetails.Add(fileSyncData);
		}
	}

	/// <summary>
	/// Only English exists, so every name gets "_en": "menu" loads StringTables/menu_en and
	/// downloads menu_en.txt.
	/// </summary>
	string GetFileName(string fileName)
	{
		string suffix = null;

		switch (language)
		{
		case Language.English:
			suffix = "_en";
			break;

		default:
			suffix = "_en";
			break;
		}

		return fileName + suffix;
	}

	void ParseContents(string stringContents)
	{
		StringReader reader = new StringReader(stringContents);

		string line = reader.ReadLine();

		while (line != null)
		{
            if (line != string.Empty)
            {
                //Split the line into key/value
                string[] parts = line.Split(delimiter);

	            // A line without '|' is skipped, and the next line must be read before continue or
	            // the loop would repeat it.
	            if (parts.Length <= 1)
	            {
		            line = reader.ReadLine();
		            continue;
	            }

                // Only the first two fields are used, so "OK | Fine | x" maps "OK" to "Fine".
                string key = parts[0];
                string value = parts[1];

                if (key != null && value != null)
                {
                    key = key.Trim();
                    value = value.Trim();
                    //Any \n characters found should be replaced with the newline character
                    value = value.Replace(@"\n", "\n");
                    stringEntries[key] = value;
                }
            }

			line = reader.ReadLine();
		}

		reader.Close();
	}

    bool OnProcessFile(byte[] contents, int version)
    {
        try
        {
            string stringContents = System.Text.Encoding.UTF8.GetString(contents);
            ParseContents(stringContents);
        }
        catch (Exception e)
        {
            DebugLog.Warning("Exception parsing string table version {0}. {1}", version.ToString(), e.Message);
        }
        // True is returned even when parsing throws, and entries parsed before the exception stay
        // in the map.
        return true;        
    }

	public string GetText(string key)
	{
		string entry;
		if (!string.IsNullOrEmpty(key) && (stringEntries != null) && stringEntries.TryGetValue(key, out entry))
		{
			key = entry;
		}
		return key;
	}
}
