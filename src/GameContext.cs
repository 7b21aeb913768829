/*
 * Holds game-wide values in three typed dictionaries on the one instance that
 * Singleton<GameContext> creates. Set overwrites a key, and Get returns the stored value or, on a
 * miss, logs the key and returns the caller's default.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed class GameContext : Singleton<GameContext> {
	/// <summary>
	/// Each type has its own dictionary, so one key can hold an int, a float and a string at once;
	/// after Set("a", 1), Get("a", 0f) misses and returns 0f.
	/// </summary>
	private Dictionary<string, int> intData = new Dictionary<string, int>();
	private Dictionary<string, float> floatData = new Dictionary<string, float>();
	private Dictionary<string, string> strData = new Dictionary<string, string>();

	public void Set(string key, int value) {
		intData[key] = value;
	}

	public void Set(string key, float value) {
		floatData[key] = value;
	}

	public void Set(string key, string value) {
		strData[key] = value;
	}

	public int Get(string key, int defaultValue) {
		int result;
		// The default is only returned, not stored, so the next lookup of the same key misses and
		// logs again.
		if(!intData.TryGetValue(key, out result)) {
			DebugLog.Print("Failed to look up value for key: {0}",  key);
			result = defaultValue;
		}
		return result;
	}

	public float Get(string key, float defaultValue) {
		float result;
		if(!floatData.TryGetValue(key, out result)) {
			DebugLog.Print("Failed to look up value for key: {0}",  key);
			result = defaultValue;
		}
		return result;
	}

	public string Get(string key, string defaultValue) {
		string result;
		if(!strData.TryGetValue(key, out result)) {
			DebugLog.Print("Failed to look up value for key: {0}",  key);
			result = defaultValue;
		}
		return result;
	}

	/// <summary>
	/// After this, every Get returns its default until the key is Set again.
	/// </summary>
	public void Clear() {
		intData = new Dictionary<string, int>();
		floatData = new Dictionary<string, float>();
		strData = new Dictionary<string, string>();
	}

	public void Dump() {
		foreach(KeyValuePair<string, int> entry in intData) {
			DebugLog.Print("key:{0} value:{1}", entry.Key, entry.Value.ToString());	
		}

		foreach(KeyValuePair<string, float> entry in floatData) {
			DebugLog.Print("key:{0} value:{1}", entry.Key, entry.Value.ToString());	
		}

		foreach(KeyValuePair<string, string> entry in strData) {
			DebugLog.Print("key:{0} value:{1}", entry.Key, entry.Value);	
		}
	}
}
