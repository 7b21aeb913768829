using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using System.Runtime.InteropServices;

/// <summary>
/// This class handles the saving / loading / deleting of game data as well as serializing it to file.
/// </summary>
public sealed class SaveLoadManager : Singleton<SaveLoadManager>, ISerializableElement {
	/// <summary>
	/// A fileID is an index into this list, in the order the names were passed to Initialize. An
	/// out-of-range id throws ArgumentOutOfRangeException.
	/// </summary>
	private List<string> saveFileNames = new List<string>();
	private List<ISaveLoadAgent> agents = new List<ISaveLoadAgent>(); // In play save load agents.
	
	/* 
	 * Indicates whether save file should be encrypted or not.
	 */
	private bool encryptSaveData = true;
	
	/* 
	 * Local save data.
	 */
	private Dictionary<string, int> intData;
	/// <summary>
	/// The stores are null until Save or Load has run, so Read and Write need one of them first.
	/// </summary>
	private Dictionary<string, float> floatData;
	private Dictionary<string, string> strData;

	/* 
	 * The version number of the save file.
	 */
	private int versionNumber;

	/// <summary>
	/// Sets up the save file paths and the save data version.
	/// </summary>
	public void Initialize(string[] filenames, int version) {
		for(int i = 0; i < filenames.Length; ++i) {
			// Initialize appends, so a second call adds names after the first ones and earlier ids
			// keep their paths.
			saveFileNames.Add(Application.persistentDataPath + "/" + filenames[i]);
		}
		versionNumber = version;
	}

	/// <summary>
	/// Register the specified agent.
	/// </summary>
	/// <param name='agent'>
	/// Agent.
	/// </param>
	public void Register(ISaveLoadAgent agent) {
		agents.Add(agent);
	}

	/// <summary>
	/// Unregister the specified agent.
	/// </summary>
	/// <param name='agent'>
	/// Agent.
	/// </param>
	public void Unregister(ISaveLoadAgent agent) {
		agents.Remove(agent);
	}

	/// <summary>
	/// Save the specified fileID.
	/// </summary>
	/// <param name='fileID'>
	/// File I.
	/// </param>
	public void Save(int fileID) {
		DebugLog.Print("SaveLoadManager:Saving {0}", saveFileNames[fileID]);
		
		// Clear existing save data bank.
		intData = new Dictionary<string, int>();
		floatData = new Dictionary<string, float>();
		strData = new Dictionary<string, string>();
		
		// Gather save data from registered agents.
		foreach(ISaveLoadAgent agent in agents) {
			// Only agents with this fileID write, and they must do so through Write. The stores
			// were just replaced, so values from other files are not saved.
			if(agent.FileID() == fileID) {
				agent.Save();
			}
		}
		
		// Save data into file.
		using (FileStream stream = File.Create(saveFileNames[fileID])) {
			// File layout is byte 0 the version, byte 1 the encryption flag, then key>Type:value
			// lines, encrypted when the flag is 1. Convert.ToByte throws OverflowException for a
			// version outside 0 to 255. File.Create has already truncated any existing file at
			// this point.
			stream.WriteByte(Convert.ToByte(versionNumber));
			stream.WriteByte(Convert.ToByte(encryptSaveData ? 1 : 0));
			DebugLog.Print("version = {0}, encrypt = {1}", versionNumber.ToString(),
                           encryptSaveData.ToString());
			
			if(encryptSaveData) {
				// The two header bytes stay plain; only what follows is encrypted. Key and IV must
				// already be set by Encryptor.Initialize.
				Encryptor.Encrypt(stream, this, Encryptor.Key, Encryptor.IV, 
                                 		delegate() {
					DebugLog.Print("SaveLoadManager:Save succeeded.");
				});
			}
			else {
				Serializer.Serialize(stream, this, 
                                     delegate() {
					DebugLog.Print("SaveLoadManager:Save succeeded.");
				});
			}
		}
	}

	/// <summary>
	/// Load the specified fileID.
	/// </summary>
	/// <param name='fileID'>
	/// FileI D.
	/// </param>
	public void Load(int fileID) {
		DebugLog.Print("SaveLoadManager:Loading {0}", saveFileNames[fileID]);

		// Returns before the stores are replaced, so the earlier data stays.
		if(!DoesSaveFileExist(fileID)) {
			DebugLog.Error("File {0} not found.", saveFileNames[fileID]);
			return;
		}
		
		// Clear existing save data bank.
		intData = new Dictionary<string, int>();
		floatData = new Dictionary<string, float>();
		strData = new Dictionary<string, string>();
		
		// Load save data from file.
		using (FileStream stream = File.OpenRead(saveFileNames[fileID])) {	
			// ReadByte returns -1 at end of file, so a file shorter than two bytes reads as
			// version -1 and unencrypted.
			int saveFileVersion = Convert.ToInt32(stream.ReadByte());
			bool encrypt = Convert.ToInt32(stream.ReadByte()) == 1;
			
			DebugLog.Print("version = {0}, encrypt = {1}", saveFileVersion.ToString(), 
                           encrypt.ToString());
			// A mismatch is only logged; loading continues.
			if(saveFileVersion != versionNumber) {
				DebugLog.Error("Save data version mismatch! (current:{0}, saved:{1})", 
                               versionNumber.ToString(), saveFileVersion.ToString());
			}
			
			// The flag stored in the file decides, not encryptSaveData, so files written either
			// way can be loaded.
			if(encrypt) {
				Encryptor.Decrypt(stream, this, Encryptor.Key, Encryptor.IV, 
                                  delegate() {
					DebugLog.Print("SaveLoadManager:Load succeeded.");
				});
			}
			else {
				Serializer.Deserialize(stream, this, 
                                       delegate() {
					DebugLog.Print("SaveLoadManager:Load succeeded.");
				});
			}
		}
		
		// Pipe save data into registered agents.
		foreach(ISaveLoadAgent agent in agents) {
			// Runs after the file is closed, even if decryption logged an error, with whatever was
			// read. Agents read through Read.
			if(agent.FileID() == fileID) {
				agent.Load();
			}
		}
	}

	/// <summary>
	/// Does the save file exist?
	/// </summary>
	/// <returns>
	/// The save file exist.
	/// </returns>
	/// <param name='fileID'>
	/// File I.
	/// </param>
	public bool DoesSaveFileExist(int fileID) {
		return File.Exists(saveFileNames[fileID]);
	}

	/// <summary>
	/// Delete the save file.
	/// </summary>
	/// <param name='fileID'>
	/// File I.
	/// </param>
	public void DeleteSaveFile(int fileID) {
		if(File.Exists(saveFileNames[fileID])) {
			File.Delete(saveFileNames[fileID]);
		}
	}
	
	public void Serialize(StreamWriter streamWriter) {
		// Order is ints, floats, then strings, one line per entry, for example
		// "coins>System.Int32:5".
		foreach(KeyValuePair<string, int> entry in intData) {
			Serializer.SerializeKeyValue<int>(streamWriter, entry.Key, entry.Value);
		}
		
		foreach(KeyValuePair<string, float> entry in floatData) {
			Serializer.SerializeKeyValue<float>(streamWriter, entry.Key, entry.Value);
		}
		
		foreach(KeyValuePair<string, string> entry in strData) {
			Serializer.SerializeKeyValue<string>(streamWriter, entry.Key, entry.Value);
		}
	}
	
	public void Deserialize(StreamReader streamReader) {
		string key = string.Empty;
		string value = string.Empty;
		string type = string.Empty;
		while(Serializer.DeserializeKeyValue(streamReader, ref key, ref value, ref type)) {
			// type holds the full type name, for example "System.Int32", "System.Single" or
			// "System.String"; lines of any other type are skipped.
			if(typeof(int).ToString() == type) {
				// Parse uses the current culture, as ToString did when saving. A FormatException
				// is not caught here.
				intData[key] = Int32.Parse(value);
			}
			else if(typeof(float).ToString() == type) {
				floatData[key] = float.Parse(value);
			}
			else if(typeof(string).ToString() == type) {
				strData[key] = value;
			}
		}
	}

	/// <summary>
	/// Write the specified key and value.
	/// </summary>
	/// <param name='key'>
	/// Key.
	/// </param>
	/// <param name='value'>
	/// Value.
	/// </param>
	public void Write(string key, int value) {
		intData[key] = value;
	}

	/// <summary>
	/// Write the specified key and value.
	/// </summary>
	/// <param name='key'>
	/// Key.
	/// </param>
	/// <param name='value'>
	/// Value.
	/// </param>
	public void Write(string key, float value) {
		floatData[key] = value;
	}

	/// <summary>
	/// Write the specified key and value.
	/// </summary>
	/// <param name='key'>
	/// Key.
	/// </param>
	/// <param name='value'>
	/// Value.
	/// </param>
	public void Write(string key, string value) {
		strData[key] = value;
	}

	/// <summary>
	/// Read the value for the specified key.
	/// </summary>
	/// <param name='key'>
	/// Key.
	/// </param>
	/// <param name='defaultValue'>
	/// Default value.
	/// </param>
	public int Read(string key, int defaultValue) {
		int value = 0;
		if(!intData.TryGetValue(key, out value)) {
			value = defaultValue;
		}
		return value;
	}

	/// <summary>
	/// Read the value for the specified key.
	/// </summary>
	/// <param name='key'>
	/// Key.
	/// </param>
	/// <param name='defaultValue'>
	/// Default value.
	/// </param>
	public float Read(string key, float defaultValue) {
		float value = 0;
		if(!floatData.TryGetValue(key, out value)) {
			value = defaultValue;
		}
		return value;
	}

	/// <summary>
	/// Read the value for the specified key.
	/// </summary>
	/// <param name='key'>
	/// Key.
	/// </param>
	/// <param name='defaultValue'>
	/// Default value.
	/// </param>
	public string Read(string key, string defaultValue) {
		string value = string.Empty;
		if(!strData.TryGetValue(key, out value)) {
			value = defaultValue;
		}
		return value;
	}
}
