using System.Security.Cryptography;
using System.IO;
using System;
using System.Text;
using UnityEngine;
using Ionic.Zip;

/// <summary>
/// Static helpers that run Rijndael through a CryptoStream. Only CryptographicException is caught
/// and logged; other exceptions reach the caller. Disposing a CryptoStream also closes the stream
/// passed in, so callers cannot write to it afterwards.
/// </summary>
public sealed class Encryptor {	
	public static byte[] Key { get; private set; }
	public static byte[] IV { get; private set; }

	/// <summary>
	/// Generates a key and IV from an unique device id.
	/// </summary>
	public static void Initialize() {
		try {
			// Non-ASCII characters become '?'. The same device id always yields the same Key and
			// IV, so data written in an earlier run can be read back.
			byte[] buffer = Encoding.ASCII.GetBytes(SystemInfo.deviceUniqueIdentifier);
			// SHA-256 gives 32 bytes, a 256-bit key.
			Key = GetSha256(buffer);
			// MD5 gives 16 bytes, which matches the 128-bit default block size the IV must have.
			IV = GetMD5(buffer);
		}
		catch(CryptographicException e) {
			// On failure Key and IV keep their earlier values, or stay null if they were never
			// set.
			DebugLog.Error("CryptographicException: {0}", e.Message);
		}
	}

	/// <summary>
	/// Encrypt the specified stream, element, key and iv.
	/// </summary>
	/// <param name='stream'>
	/// Stream.
	/// </param>
	/// <param name='element'>
	/// Element.
	/// </param>
	/// <param name='key'>
	/// Key.
	/// </param>
	/// <param name='iv'>
	/// Iv.
	/// </param>
	public static void Encrypt(Stream stream, ISerializableElement element, byte[] key, byte[] iv, Action onSuccess) {
		try {
			using (var rijndael = new RijndaelManaged()) {
				var transform = rijndael.CreateEncryptor(key, iv);	
				using (var cryptoStream = new CryptoStream(stream, transform, CryptoStreamMode.Write)) {
					using (var streamWriter = new StreamWriter(cryptoStream)) {
						element.Serialize(streamWriter);
						// The writer is flushed first so all buffered text passes through the
						// cipher before the final padded block is written.
						streamWriter.Flush();
						cryptoStream.FlushFinalBlock();
						
						if(onSuccess != null) {
							// Runs only after the final block is written; a logged
							// CryptographicException skips it.
							onSuccess();
						}
					}
				}
			}
		}
		catch(CryptographicException e) {
			DebugLog.Error("CryptographicException: {0}", e.Message);
		}
	}

	/// <summary>
	/// Decrypt the specified stream, element, key and iv.
	/// </summary>
	/// <param name='stream'>
	/// Stream.
	/// </param>
	/// <param name='element'>
	/// Element.
	/// </param>
	/// <param name='key'>
	/// Key.
	/// </param>
	/// <param name='iv'>
	/// Iv.
	/// </param>
	public static void Decrypt(Stream stream, ISerializableElement element, byte[] key, byte[] iv, Action onSuccess) {
		try {
			using (var rijndael = new RijndaelManaged()) {
				var transform = rijndael.CreateDecryptor(key, iv);	
				using (var cryptoStream = new CryptoStream(stream, transform, CryptoStreamMode.Read)) {
					using (var streamReader = new StreamReader(cryptoStream)) {
						// A wrong key or IV usually shows up as a CryptographicException from the
						// padding check, which skips onSuccess.
						element.Deserialize(streamReader);
											
						if(onSuccess != null) {
							onSuccess();
						}
					}
				}
			}
		}
		catch(CryptographicException e) {
			DebugLog.Error("CryptographicException: {0}", e.Message);
		}
	}

	/// <summary>
	/// Encrypt the specified stream, text, key and iv.
	/// </summary>
	/// <param name='stream'>
	/// Stream.
	/// </param>
	/// <param name='text'>
	/// Text.
	/// </param>
	/// <param name='key'>
	/// Key.
	/// </param>
	/// <param name='iv'>
	/// Iv.
	/// </param>
	public static void Encrypt(Stream stream, string text, byte[] key, byte[] iv) {
		try {
			using (var rijndael = new RijndaelManaged()) {
				var transform = rijndael.CreateEncryptor(key, iv);	
				using (var cryptoStream = new CryptoStream(stream, transform, CryptoStreamMode.Write)) {
					using (var streamWriter = new StreamWriter(cryptoStream)) {
						// Disposing the writer flushes it and makes the CryptoStream write the
						// final padded block.
						streamWriter.Write(text);
					}
				}
			}
		}
		catch(CryptographicException e) {
			DebugLog.Error("CryptographicException: {0}", e.Message);
		}
	}

	/// <summary>
	/// Decrypt the specified stream, key and iv.
	/// </summary>
	/// <param name='stream'>
	/// Stream.
	/// </param>
	/// <param name='key'>
	/// Key.
	/// </param>
	/// <param name='iv'>
	/// Iv.
	/// </param>
	public static string Decrypt(Stream stream, byte[] key, byte[] iv) {
		// Stays null when decryption fails.
		string text = null;
		
		try {
			using (var rijndael = new RijndaelManaged()) {
				var transform = rijndael.CreateDecryptor(key, iv);	
				using (var cryptoStream = new CryptoStream(stream, transform, CryptoStreamMode.Read)) {
					using (var streamReader = new StreamReader(cryptoStream)) {	
						text = streamReader.ReadToEnd();
					}
				}
			}
		}
		catch(CryptographicException e) {
			DebugLog.Error("CryptographicException: {0}", e.Message);
		}
		
		return text;
	}

	/// <summary>
	/// Encrypts the block.
	/// </summary>
	/// <returns>
	/// The block.
	/// </returns>
	/// <param name='data'>
	/// Data.
	/// </param>
	/// <param name='key'>
	/// Key.
	/// </param>
	/// <param name='iv'>
	/// Iv.
	/// </param>
	public static byte[] EncryptBlock(byte[] data, byte[] key, byte[] iv) {
		// Created outside the try so its contents are still returned after a logged
		// CryptographicException. ToArray works on a closed MemoryStream.
		MemoryStream stream = new MemoryStream();
		try {
			using (var rijndael = new RijndaelManaged()) {
				var transform = rijndael.CreateEncryptor(key, iv);	
				using (var cryptoStream = new CryptoStream(stream, transform, CryptoStreamMode.Write)) {
					using(BinaryWriter writer = new BinaryWriter(cryptoStream)) {
						// Writes the raw bytes with no length prefix, so decrypting yields exactly
						// data.
						writer.Write(data);
					}
				}
			}
		}
		catch(CryptographicException e) {
			DebugLog.Error("CryptographicException: {0}", e.Message);
		}
		
		return stream.ToArray();
	}

	/// <summary>
	/// Decrypts the block.
	/// </summary>
	/// <returns>
	/// The block.
	/// </returns>
	/// <param name='bin'>
	/// Bin.
	/// </param>
	/// <param name='key'>
	/// Key.
	/// </param>
	/// <param name='iv'>
	/// Iv.
	/// </param>
	public static byte[] DecryptBlock(byte[] bin, byte[] key, byte[] iv) {
		try {
			using (var rijndael = new RijndaelManaged()) {
				var transform = rijndael.CreateDecryptor(key, iv);	
				MemoryStream memoryStream = new MemoryStream(bin);
				using (var cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Read)) {
					using(var destination = new MemoryStream()) {
						byte[] buffer = new byte[8192];
						// Read can return fewer bytes than asked for, so the loop runs until it
						// returns 0.
						int bytesRead = cryptoStream.Read(buffer, 0, buffer.Length);
						while (bytesRead > 0) {
							destination.Write(buffer, 0, bytesRead);
							bytesRead = cryptoStream.Read(buffer, 0, buffer.Length);
						}
						return destination.ToArray();
					}
				}
			}
		}
		catch(CryptographicException e) {
			DebugLog.Error("CryptographicException: {0}", e.Message);
		}
		// Reached only when a CryptographicException was logged.
		return null;
	}

	public static void GetNewAESKeys(out byte[] key, out byte[] iv) {		
		DebugLog.Print("Creating new AES");
		using (AesManaged aes = new AesManaged()) {
			DebugLog.Print("Setting AES params");
			// KeySize is set before GenerateKey so the generated key is 16 bytes.
			aes.KeySize = 128;
			aes.Padding = PaddingMode.PKCS7;
			aes.Mode = CipherMode.CBC;
			
			DebugLog.Print("Generating AES key");
			aes.GenerateKey();
			DebugLog.Print("AES details: keysize = " + aes.KeySize + " mode = " + aes.Mode.ToString() + 
					       " padding = " + aes.Padding.ToString());
			
			// Key and IV are read before the using block disposes aes. Only the bytes are
			// returned; the mode and padding set here do not travel with them.
			key = aes.Key;
			iv = aes.IV;
		}
	}

	public static byte[] GetSha256(byte[] buffer) {
		SHA256Managed sha = new SHA256Managed();
		return sha.ComputeHash(buffer);
	}

	public static byte[] GetMD5(byte[] buffer) {
		MD5 md5 = new MD5CryptoServiceProvider();
		return md5.ComputeHash(buffer);
	}

	/// <summary>
	/// Tests this instance.
	/// </summary>
	public static void Test() {
		// Generate arbitrary key and iv.
		Rijndael rijndael = Rijndael.Create();
		
		// Key and IV are written as decimal byte values separated by ", ".
		using (StreamWriter writer = File.CreateText(Application.persistentDataPath + "/Encryptor.Key.txt")) {
			writer.Write(rijndael.Key[0]);
			for(int i = 1; i < rijndael.Key.Length; ++i) {
				writer.Write(", ");
				writer.Write(rijndael.Key[i]);
			}
		}
		
		using (StreamWriter writer = File.CreateText(Application.persistentDataPath + "/Encryptor.IV.txt")) {
			writer.Write(rijndael.IV[0]);
			for(int i = 1; i < rijndael.IV.Length; ++i) {
				writer.Write(", ");
				writer.Write(rijndael.IV[i]);
			}
		}
		
		// Encrypt text
		TestData testData = new TestData("Test data to be encrypted.");
		DebugLog.Print("Encrypting: {0}", testData.data);
		MemoryStream ms = new MemoryStream();
		Encryptor.Encrypt(ms, testData, rijndael.Key, rijndael.IV, null);
		
		// Create encrypted byte array
		byte[] encrypted = ms.ToArray();
		DebugLog.Print("Encrypted: {0}", encrypted.ToString());
		
		// Decrypt text
		ms = new MemoryStream(encrypted);
		// Decrypts into the same object, so data now holds what was read back.
		Encryptor.Decrypt(ms, testData, rijndael.Key, rijndael.IV, null);
		DebugLog.Print("Decrypted: {0}", testData.data);
	}

	public class TestData : ISerializableElement {
		public string data;
		public TestData(string text) {
			data = text;
		}
		
		public void Serialize(StreamWriter streamWriter) {
			// One line goes out and one line comes back, so only text up to the first line break
			// survives the round trip.
			streamWriter.WriteLine(data);
		}
		
		public void Deserialize(StreamReader streamReader) {
			data = streamReader.ReadLine();
		}
	}
}
