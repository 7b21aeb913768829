/*
 * Wraps an RSA provider built from the XML key text in the Resources asset Keys/pubkey. Load and
 * parse failures are logged rather than thrown. Decrypt takes Base64 ciphertext and returns the
 * plaintext as UTF-8.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace Mg
{
	class RSA 
	{ 
		static readonly string kFilename = @"Keys/pubkey";

		RSACryptoServiceProvider rsa;

		public RSA()
		{
			// Resources.Load takes a path relative to a Resources folder, without the file
			// extension.
			UnityEngine.TextAsset asset = (UnityEngine.TextAsset)UnityEngine.Resources.Load(kFilename);
			if (asset == null)
			{
				DebugLog.Error("RSA: {0}.xml file not found.", kFilename);
			}
			else
			{
				try
				{
					rsa = new RSACryptoServiceProvider();
					rsa.FromXmlString(asset.text);
				}
				catch (ArgumentNullException e)
				{
					DebugLog.Error("RSA: " + e.Message);
				}
				catch (CryptographicException cryptographicException)
				{
					DebugLog.Error("RSA: " + cryptographicException.Message);
				}
			}
		}


		public byte[] Encrypt(byte[] sourceData)
		{
			// Passing false selects PKCS#1 v1.5 padding instead of OAEP, so the receiver must use
			// the same scheme.
			return rsa.Encrypt(sourceData, false);
		}


		public string Decrypt( string data2Decrypt )
		{
			// First encode to bytes
			byte[] data2DecryptBytes = System.Convert.FromBase64String(data2Decrypt);
			byte[] originalData = rsa.Decrypt(data2DecryptBytes, false);
			// Encode to string
			string decryptedString = System.Text.Encoding.UTF8.GetString(originalData);

			return decryptedString;
		}

	}
}
