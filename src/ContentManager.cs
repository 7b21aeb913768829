/*
 * Keeps server-held files in step with an encrypted local cache under persistentDataPath. Each
 * request builds a FileSyncDetails job, which starts work in its constructor and is then queued.
 * The manager's Update advances every unfinished job each frame and drops those that reach Done or
 * Error. Reads fetch version info, take inline or URL data, decrypt and maybe decompress it, hand
 * it to a caller callback, and cache it, falling back to the cached copy when the server copy is
 * not newer or cannot be used. Writes get bytes from a callback, then compress, encrypt and post
 * them. A versions.bin table records each cached file's version.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Ionic.Zlib;
using UnityEngine;

public class ContentManager : MonoSingletonAuto<ContentManager>
{
	/// <summary>
	/// Gets the decrypted, decompressed contents and their version; returning false ends the job in
	/// Error.
	/// </summary>
	public delegate bool FileProcessResponse(byte[] contents, int version);

	public delegate void FileVersionResponse(Hashtable hashtable);

	/// <summary>
	/// When supplied, replaces the default CacheFile step; its result picks Done or Error.
	/// </summary>
	public delegate bool FileStoreCached(string path, int version);

	/// <summary>
	/// Fills the stream with data to upload and may change the version through the ref; returning
	/// false ends the job as Done with no upload and no local write.
	/// </summary>
	public delegate bool FileWriteUserData(MemoryStream memstream, ref int version);

	#region ENUM

	/// <summary>
	/// One sync job: reads go NotStarted, InfoDownloading, optionally FileDownloading, then Done or
	/// Error; writes go to FileUploading, then Done or Error.
	/// </summary>
	public class FileSyncDetails
	{
		public enum Operation
		{
			DownloadGlobal,
			ReadUserData,
			WriteUserData
		}
		
		public enum SyncState
		{
			NotStarted,
			InfoDownloading,
			FileDownloading,
			FileUploading,
			Done,
			Error
		}

		readonly Operation _op;
		public SyncState State;

		readonly string _fileName;
		public string Url;
		public string Codekey;
		public string Codeiv;
		public int ServerVersion;
		public int Compressed;

		readonly ContentManager.FileStoreCached	_cacheFileCb;
		readonly ContentManager.FileProcessResponse _processFileCb;
		readonly ContentManager.FileVersionResponse	_versionFileCb;
		readonly ContentManager.FileWriteUserData _writeFileCb;
		

		SecureRequest	_downloadRequest;
		WWW				_dbfiledownloader;

		SecureRequest	_uploadRequest;

		byte[]			_fileData;
		MemoryStream	_cachedMemstream;
		bool			_isCached;

		int				_cachedVersion;
		/// <summary>
		/// Setting this also pushes the value into the manager's version table, which rewrites
		/// versions.bin if it changed; BeginOperation sets the field directly, so it causes no
		/// table write.
		/// </summary>
		public int CachedVersion
		{
			get			{ return _cachedVersion; }
			set { 	_cachedVersion = value;  MonoSingletonAuto<ContentManager>.Instance.UpdateVersion(_fileName,_cachedVersion); }
		}



		/// <summary>
		/// Used for writes; since BeginOperation runs here, the write callback runs before the job
		/// is added to the manager's list.
		/// </summary>
		public FileSyncDetails( string fileName, Operation op, FileWriteUserData writeCallback )
		{
			_fileName = fileName;
			_versionFileCb = null;
			_processFileCb = null;
			_cacheFileCb = null;

			_writeFileCb = writeCallback;

			Url = string.Empty;
			Codekey = string.Empty;
			Codeiv = string.Empty;

			ServerVersion = 0;
			Compressed = 0;

			_cachedMemstream = null;
			_isCached = false;

			_op = op;
			BeginOperation();
		}

		/// <summary>
		/// Used for reads; the version callback gets the raw fileversion object, and a null cache
		/// callback selects the default CacheFile.
		/// </summary>
		public FileSyncDetails( string fileName, Operation op, ContentManager.FileVersionResponse versioncallback, ContentManager.FileProcessResponse processcallback, ContentManager.FileStoreCached cachecallback  )
		{
			_fileName = fileName;
			_versionFileCb = versioncallback;
			_processFileCb = processcallback;
			_cacheFileCb = cachecallback;
			_writeFileCb = null;

			Url = string.Empty;
			Codekey = string.Empty;
			Codeiv = string.Empty;

			ServerVersion = 0;
			Compressed = 0;

			_cachedMemstream = null;
			_isCached = false;

			_op = op;
			BeginOperation();
		}

		/// <summary>
		/// Each case must leave State other than NotStarted; every job then moves forward only
		/// through Update or the response callback.
		/// </summary>
		public void BeginOperation()
		{
			switch(_op)
			{
			case Operation.DownloadGlobal:
				// The table version is sent only when the local file still decrypts; otherwise 0
				// is sent. For example, the table says 5 but the file is missing, so version 0
				// goes to the server.
				_cachedVersion = OpenCachedFileVersion() ? MonoSingletonAuto<ContentManager>.Instance.GetVersion(_fileName) : 0;
				string lRequestParams = "{ \"file\": { \"filename\": \"" + _fileName + "\", \"version\": " + _cachedVersion + " } }";
				_downloadRequest = new SecureRequest(SecureRequest.RequestType.GetFile, lRequestParams, false, new SecureRequest.ProcessResponse(FileVersionDownloadedResponse));
				State = SyncState.InfoDownloading;
				break;
			case Operation.ReadUserData:
				_cachedVersion = OpenCachedFileVersion() ?
						MonoSingletonAuto<ContentManager>.Instance.GetVersion(_fileName) : 0;
				lRequestParams = "{ \"file\": { \"filename\": \"" + _fileName + "\", \"version\": " + _cachedVersion + " } }";
				_downloadRequest = new SecureRequest(SecureRequest.RequestType.GetUserData, lRequestParams, true, new SecureRequest.ProcessResponse(FileVersionDownloadedResponse));
				State = SyncState.InfoDownloading;
				break;
			case Operation.WriteUserData:
				// Writes start from the table version whether or not a local file exists.
				_cachedVersion = MonoSingletonAuto<ContentManager>.Instance.GetVersion(_fileName);
				_cachedMemstream = new MemoryStream();

				// The callback may bump the version, for example from 4 to 5; the table takes 5
				// before UploadUserFile puts it in the request. The local copy is then saved with
				// the shared Encryptor key, in the same form OpenCachedFileVersion reads back.
				if( _writeFileCb.Invoke(_cachedMemstream,ref _cachedVersion) )
				{
					MonoSingletonAuto<ContentManager>.Instance.UpdateVersion( _fileName, CachedVersion );
					UploadUserFile();
					string path = Application.persistentDataPath + "/" + _fileName;
					byte[] encrypteddata = Encryptor.EncryptBlock(_cachedMemstream.ToArray(),Encryptor.Key,Encryptor.IV);
					File.WriteAllBytes(path, encrypteddata );
				}
				else
				{
					State = SyncState.Done;
				}
				break;
			}

			if( State == SyncState.NotStarted )
			{
				DebugLog.Error("ContentManager: File in unknown state!!!");
			}
		}

		/// <summary>
		/// Decrypts the local file with the shared key and keeps its UTF-8 bytes in
		/// _cachedMemstream as the fallback. Any exception is logged and gives false, with
		/// _isCached false. The stream is closed in every case.
		/// </summary>
		private bool OpenCachedFileVersion()
		{
			_isCached = false;
			string path = Application.persistentDataPath + "/" + _fileName;
			
			if(!File.Exists(path))
			{
				return false;
			}
			
			FileStream fs = null;
			try
			{
				fs = File.OpenRead(path);
				string decryptedJson = Encryptor.Decrypt(fs,Encryptor.Key, Encryptor.IV);
				
				//Game needs an in-memory copy of this for use later in file upload and for versioning
				_cachedMemstream = new MemoryStream(Encoding.UTF8.GetBytes(decryptedJson));
				
				_isCached = true;
				
				return true;
			}
			catch (Exception e)
			{
				DebugLog.Warning("Exception loading and decrypting cached file " + path + System.Environment.NewLine + e.Message);
			}
			finally
			{
				if(fs != null)
				{
					fs.Close();
				}
			}
			
			return false;
		}

		/// <summary>
		/// Compresses the in-memory bytes with zlib and encrypts them with a newly generated key
		/// and IV. Key and IV travel base64 in the request, with the original, compressed and
		/// encrypted sizes and an MD5 of the ciphertext. Any exception sets Error instead of
		/// FileUploading.
		/// </summary>
		private void UploadUserFile()
		{
			try
			{
				long originalSize = _cachedMemstream.Length;
				
				byte[] filebytes = ZlibStream.CompressBuffer(_cachedMemstream.ToArray());
				int compressedSize = filebytes.Length;
			
				byte[] key, iv;
				Encryptor.GetNewAESKeys(out key, out iv);
				byte[] encryptedfiledata = Encryptor.EncryptBlock(filebytes, key, iv );
				int dataSize = encryptedfiledata.Length;
				
				byte[] md5 = Encryptor.GetMD5(encryptedfiledata);
			
				string lRequestParams = "{ \"uploadData\": { \"filename\": \"" + _fileName 
						+ "\", \"version\": " + CachedVersion
						+ ", \"codekey\": \"" + System.Convert.ToBase64String(key)
						+ "\", \"codeiv\": \"" + System.Convert.ToBase64String(iv)
						+ "\", \"compressed\": 1, \"original_size\": " + originalSize
						+ ", \"compressed_size\": " + compressedSize 
						+ ", \"data_size\": " + dataSize 
						+ ", \"md5\": \"" + System.Convert.ToBase64String(md5)
						+ "\", \"filedata\": \"" + System.Convert.ToBase64String(encryptedfiledata) + "\" } }";
			
				_uploadRequest = new SecureRequest(SecureRequest.RequestType.PostUserData, lRequestParams, true);
			
				State = SyncState.FileUploading;
			}
			catch (Exception e)
			{
				State = SyncState.Error;
				DebugLog.Warning("Error uploading user data. " + System.Environment.NewLine + e.Message);
			}
		}
		
		/// <summary>
		/// Decrypts with the Codekey and Codeiv from the version response, and decompresses only
		/// when Compressed is nonzero. It gives the bytes to the process callback and caches them
		/// when accepted. Any exception, such as bad base64, a failed decryption or a callback
		/// throwing, falls back to the cached bytes when they exist. _cachedMemstream is cleared on
		/// every path.
		/// </summary>
		private void ProcessFile(byte[] fileData)
		{
			try
			{
				byte[] key = Convert.FromBase64String(Codekey);
				byte[] iv = Convert.FromBase64String(Codeiv);
				
				_fileData = Encryptor.DecryptBlock(fileData,key,iv);
				byte[] uncompressedData = Compressed != 0 ? ZlibStream.UncompressBuffer(_fileData) : _fileData;
				
				if( _processFileCb.Invoke(uncompressedData,ServerVersion) )
				{

					string path = Application.persistentDataPath + "/" + _fileName;
					if( _cacheFileCb != null )
					{
						State = _cacheFileCb.Invoke(path,ServerVersion)?SyncState.Done:SyncState.Error;
					}
					else
					{
						// The default cache stores decrypted, uncompressed bytes re-encrypted with
						// the shared key, the form OpenCachedFileVersion expects.
						State = CacheFile(uncompressedData,path)?SyncState.Done:SyncState.Error;
					}
					// The version is recorded only once the local copy holds this version.
					if(State == SyncState.Done)
					{
						CachedVersion = ServerVersion;
					}
				}
				else
				{
					State = SyncState.Error;
				}
				
			}
			catch (Exception e)
			{
				if(_isCached)
				{
					DebugLog.Warning("Error processing downloaded file contents. Using cached version. " + System.Environment.NewLine + e.Message);
					State = _processFileCb.Invoke(_cachedMemstream.ToArray(), CachedVersion)?SyncState.Done:SyncState.Error;
				}
				else
				{
					State = SyncState.Error;
					DebugLog.Warning("Error processing downloaded file contents. " + System.Environment.NewLine + e.Message);
				}
			}
			
			_cachedMemstream = null;
		}
		/// <summary>
		/// Only polls; from InfoDownloading, success moves on only through
		/// FileVersionDownloadedResponse, which was handed to the request.
		/// </summary>
		public void Update()
		{
			switch(State)
			{
			case SyncState.InfoDownloading:
				_downloadRequest.Update();
				
				if(_downloadRequest.IsError)
				{
					State = SyncState.Error;
				}
				break;
			case SyncState.FileDownloading:
				if(_dbfiledownloader.isDone)
				{
					if(_dbfiledownloader.error == null)
					{
						// A WWW error falls back to the cached copy when one exists, else Error.
						ProcessFile(_dbfiledownloader.bytes);
					}
					else
					{
						if(_isCached && _processFileCb.Invoke(_cachedMemstream.ToArray(),CachedVersion))
						{
							State = SyncState.Done;
						}
						else
						{
							State = SyncState.Error;
						}
						
						_cachedMemstream = null;
					}
				}
				break;
			case SyncState.FileUploading:
				_uploadRequest.Update();
				
				// An upload error is checked before completion, so a request reporting both ends
				// in Error.
				if(_uploadRequest.IsError)
				{
					DebugLog.Warning("Upload of user data failed!");
					State = SyncState.Error;
				}
				else if(_uploadRequest.IsDone)
				{
					State = SyncState.Done;
				}
				break;
			}
		}

		/// <summary>
		/// Needs a fileversion object whose key equals macHash, ignoring case. Every other result,
		/// including a parse exception, reaches the fallback at the end. A missing compressed value
		/// leaves Compressed at 0, so nothing is decompressed.
		/// </summary>
		private bool FileVersionDownloadedResponse( string jsoncontent, string macHash)
		{
			Hashtable responseObject = MiniJSON.jsonDecode(jsoncontent) as Hashtable;
			
			try // don't trust the data coming from the server
			{
				if(responseObject != null)
				{
					Hashtable jsonData = responseObject["fileversion"] as Hashtable;
					if(jsonData != null)
					{
						string fileHashResponse = jsonData["key"] as string;
						
						if(macHash.Equals(fileHashResponse, StringComparison.OrdinalIgnoreCase))
						{
							if(_versionFileCb != null)
							{
								_versionFileCb(jsonData);
							}
							
							object jsonNumber = jsonData["version"];
							// JSON numbers may decode as double or int, so both are accepted; a
							// missing version leaves ServerVersion at 0.
							if(jsonNumber is double)
							{
								ServerVersion = Convert.ToInt32((double)jsonNumber);
							}
							else if(jsonNumber is int)
							{
								ServerVersion = (int)jsonNumber;
							}
							
							// Downloads only when nothing is cached or the server is newer. For
							// example, cached 3 and server 3 reuse the cached bytes; server 4
							// downloads.
							if(!_isCached || (ServerVersion > CachedVersion))
							{
								string file = jsonData["file_data"] as string;
								Url = jsonData["url"] as string;
								Codekey = jsonData["codekey"] as string;
								Codeiv = jsonData["codeiv"] as string;
								
								jsonNumber = jsonData["compressed"];
								if(jsonNumber is double)
								{
									Compressed = Convert.ToInt32((double)jsonNumber);
								}
								else if(jsonNumber is int)
								{
									Compressed = (int)jsonNumber;
								}
								
								// Inline file_data wins over url. Inline data needs only a
								// non-null key and IV, while the URL path needs both to be
								// non-empty.
								if(!string.IsNullOrEmpty(file) && (Codekey != null) && (Codeiv != null))
								{
									_fileData =  Convert.FromBase64String(file);
									
									ProcessFile(_fileData);
									return true;
								}
								else if(!string.IsNullOrEmpty(Url) && !string.IsNullOrEmpty(Codekey) && !string.IsNullOrEmpty(Codeiv))
								{
									_dbfiledownloader = new WWW(Url);
									State = SyncState.FileDownloading;
									return true;
								}
								else
								{
									State = SyncState.Error;
									return false;
								}
							}
							else if(_isCached)
							{
								State = _processFileCb.Invoke(_cachedMemstream.ToArray(),CachedVersion)?SyncState.Done:SyncState.Error;
								_cachedMemstream = null;
								return true;
							}
							else
							{
								State = SyncState.Done;
								return true;
							}
						}
					}
				}
			}
			catch(Exception e)
			{
				DebugLog.Warning("Error parsing downloaded json from server:" + System.Environment.NewLine + jsoncontent + System.Environment.NewLine + e.Message);
			}
			
			// Reached on a key mismatch, missing sections or a parse failure; the result reports
			// whether the cached copy was accepted.
			if(_isCached)
			{
				State = _processFileCb.Invoke(_cachedMemstream.ToArray(),CachedVersion)?SyncState.Done:SyncState.Error;
				_cachedMemstream = null;
				return State == SyncState.Done;
			}
			else
			{
				State = SyncState.Error;
				return false;
			}
		}

		/// <summary>
		/// Returns false after logging if encryption or the write throws.
		/// </summary>
		private static bool CacheFile(byte[] fileContents, string path )
		{
			try 
			{
				byte[] encrypteddata = Encryptor.EncryptBlock(fileContents,Encryptor.Key,Encryptor.IV);
				File.WriteAllBytes(path,encrypteddata);
			}
			catch (Exception e)
			{
				DebugLog.Warning("Exception serializing " + path + " to cache " + e.Message);
				return false;
			}
			return true;
		}

	}

	#endregion

	#region CONTENT_MGR_CODE

	const string VersionTableFile = "versions.bin";
	/// <summary>
	/// Holds every queued job until it reaches Done or Error.
	/// </summary>
	readonly List<FileSyncDetails> _fileList = new List<FileSyncDetails>();
	
	/// <summary>
	/// Maps file name to cached version and mirrors versions.bin.
	/// </summary>
	Dictionary<string,int> _versionTable = new Dictionary<string, int>();
	
	void Awake()
	{
		ReadVersionTable();
	}
	
	/// <summary>
	/// Each public entry starts the job at once, queues it and returns it, so the caller can poll
	/// State.
	/// </summary>
	public FileSyncDetails ReadUserData(string filename, ContentManager.FileVersionResponse versionCallback, ContentManager.FileProcessResponse processCallback, ContentManager.FileStoreCached cacheCallback)
	{
		FileSyncDetails file = new FileSyncDetails(filename,FileSyncDetails.Operation.ReadUserData,versionCallback,processCallback,cacheCallback);
		_fileList.Add(file);
		return file;
	}
	
	public FileSyncDetails WriteUserData(string filename, ContentManager.FileWriteUserData writeCallback)
	{
		FileSyncDetails file = new FileSyncDetails(filename,FileSyncDetails.Operation.WriteUserData, writeCallback);
		_fileList.Add(file);
		return file;
	}

	/// <summary>
	/// Same as ReadUserData but asks for a GetFile request, without the flag ReadUserData passes as
	/// true.
	/// </summary>
	public FileSyncDetails DownloadOrReadCached(string filename, ContentManager.FileVersionResponse versionCallback, ContentManager.FileProcessResponse processCallback, ContentManager.FileStoreCached cacheCallback)
	{
		FileSyncDetails file = new FileSyncDetails(filename,FileSyncDetails.Operation.DownloadGlobal,versionCallback,processCallback,cacheCallback);
		_fileList.Add(file);
		return file;
	}
	
	void Update()
	{
		// The filter is lazy, but each job's state is tested before its Update runs. Finished jobs
		// are removed after the loop, because removing them during enumeration would throw.
		IEnumerable<FileSyncDetails> activeList = from file in _fileList where file.State != FileSyncDetails.SyncState.Done && file.State != FileSyncDetails.SyncState.Error  select file;

		foreach( FileSyncDetails file in activeList)
		{
			file.Update();
		}

		_fileList.RemoveAll(file => (file.State == FileSyncDetails.SyncState.Done || file.State == FileSyncDetails.SyncState.Error) );
	}

	#region Version Table
	
	/// <summary>
	/// Expects name:version entries joined by commas and line breaks, so names must not contain
	/// those characters. For example, "a.dat:3,\r\nb.dat:7" splits to a.dat, 3, b.dat, 7. A
	/// repeated name keeps its last value. On any failure, such as a bad number or an odd token
	/// count, the file is deleted and entries parsed before the failure remain.
	/// </summary>
	void ReadVersionTable()
	{
		string path = string.Format("{0}/{1}",Application.persistentDataPath, VersionTableFile);
		
		_versionTable = new Dictionary<string, int>();
		_versionTable.Clear();

		try
		{
			if(File.Exists(path))
			{
				FileStream fileStream = new FileStream(path, FileMode.Open);
				string rawData = Encryptor.Decrypt(fileStream, Encryptor.Key, Encryptor.IV);
				fileStream.Close();
				
				string[] results = rawData.Split(new char[]{':',',','\r','\n'},StringSplitOptions.RemoveEmptyEntries);
				
				for (int i = 0; i < results.Length; i+= 2)
				{
					string key = results[i];
					string val = results[i+1];
					int intval = Int32.Parse(val);
					
					if(_versionTable.ContainsKey(key))
					{
						_versionTable[key] = intval;
					}
					else
					{
						_versionTable.Add(key, intval);
					}
				}
			}
		}
		catch(Exception e)
		{
			DebugLog.Warning(e.Message);

	        if (File.Exists(path))
			{
				File.Delete(path);
			}
		}
	}

	/// <summary>
	/// Unknown names give 0.
	/// </summary>
	int GetVersion(string fileName)
	{
		int foundVersionNo = 0;
		
		if(_versionTable != null && _versionTable.ContainsKey(fileName))
		{
			foundVersionNo = _versionTable[fileName];
		}

		return foundVersionNo;
	}

	/// <summary>
	/// Writes the format ReadVersionTable parses, trims the trailing separator, and overwrites the
	/// file, encrypted with the shared key.
	/// </summary>
	void WriteVersionTable()
	{
		StringBuilder sb = new StringBuilder();
		foreach(KeyValuePair<string,int> pair in _versionTable)
		{
			sb.Append(pair.Key).Append(":").Append(pair.Value).Append(",\r\n");
		}
		
		string fileData = sb.ToString();
		fileData = fileData.TrimEnd(new char[]{',','\r','\n'});
		
		string path = string.Format("{0}/{1}",Application.persistentDataPath, VersionTableFile);
		
		FileStream filestream = new FileStream(path, FileMode.Create);
		Encryptor.Encrypt(filestream,fileData, Encryptor.Key, Encryptor.IV);
		filestream.Close();
	}
	
	/// <summary>
	/// Rewrites versions.bin only when a name is new or its version differs, so setting the same
	/// version costs no disk write.
	/// </summary>
	void UpdateVersion(string fileName, int version )
	{
		bool isNewVersion = false;

		if(_versionTable.ContainsKey(fileName))
		{
			int oldversion = _versionTable[fileName];
		
			if(oldversion != version)
			{
				_versionTable[fileName] = version;
				isNewVersion = true;
			}
		}
		else
		{
			_versionTable.Add(fileName, version);
			isNewVersion = true;
		}

		if( isNewVersion )
		{
			WriteVersionTable();
		}
	}
	
	#endregion
	#endregion
}
