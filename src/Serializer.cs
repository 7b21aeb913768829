using UnityEngine;
using System;
using System.IO;

/// <summary>
/// Writes one entry per line as key&gt;Type:value; for example, key "coins" with int 5 gives
/// "coins&gt;System.Int32:5".
/// </summary>
public class Serializer {
	private const string kTypeDelimiter = ">";
	private const string kValueDelimiter = ":";
	
	/// <summary>
	/// Serialize the specified stream, element and onSuccess.
	/// </summary>
	/// <param name='stream'>
	/// Stream.
	/// </param>
	/// <param name='element'>
	/// Element.
	/// </param>
	/// <param name='onSuccess'>
	/// On success.
	/// </param>
	public static void Serialize(Stream stream, ISerializableElement element, Action onSuccess) {
		// Disposing the writer also closes stream.
		using (StreamWriter streamWriter = new StreamWriter(stream)) {
			element.Serialize(streamWriter);
			
			if(onSuccess != null) {
				onSuccess();
			}
		}
	}
	
	/// <summary>
	/// Deserialize the specified stream, element and onSuccess.
	/// </summary>
	/// <param name='stream'>
	/// Stream.
	/// </param>
	/// <param name='element'>
	/// Element.
	/// </param>
	/// <param name='onSuccess'>
	/// On success.
	/// </param>
	public static void Deserialize(Stream stream, ISerializableElement element, Action onSuccess) {
		using (StreamReader streamReader = new StreamReader(stream)) {
			element.Deserialize(streamReader);
			
			if(onSuccess != null) {
				onSuccess();
			}
		}
	}

	/// <summary>
	/// Serializes a key value pair.
	/// </summary>
	/// <param name='streamWriter'>
	/// Stream writer.
	/// </param>
	/// <param name='key'>
	/// Key.
	/// </param>
	/// <param name='value'>
	/// Value.
	/// </param>
	/// <typeparam name='Type'>
	/// The 1st type parameter.
	/// </typeparam>
	public static void SerializeKeyValue<Type>(StreamWriter streamWriter, string key, Type value) {
		// A null value throws NullReferenceException. Keys must not contain '>' or ':' and values
		// must not contain line breaks, or the line will not read back.
		string line = key + kTypeDelimiter + typeof(Type).ToString() + kValueDelimiter + value.ToString();
		
		streamWriter.WriteLine(line);
	}

	/// <summary>
	/// Deserialie a key value pair.
	/// </summary>
	/// <param name='streamReader'>
	/// Stream reader.
	/// </param>
	public static bool DeserializeKeyValue(StreamReader streamReader, ref string key, ref string value, 
                                           ref string type) {
		string line = streamReader.ReadLine();
		bool valid = false;
		// ReadLine gives null at end of stream. An empty line also returns false, which ends the
		// caller's loop, so entries after it are not read.
		if (!string.IsNullOrEmpty(line)) {
			// Splits at the first ':' only, so values may contain ':'.
			string[] parts = line.Split(kValueDelimiter.ToCharArray(), 2);
			if (parts.Length == 2) {
				value = parts[1];
				parts = parts[0].Split(kTypeDelimiter.ToCharArray());
				// A key containing '>' gives more than two parts, so the line is rejected and
				// reading stops.
				if (parts.Length == 2) {
					key  = parts[0];
					type = parts[1];
					valid = true;
				}
			}
		}
		return valid;
	}
}
