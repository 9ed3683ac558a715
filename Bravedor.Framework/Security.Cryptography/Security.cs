/*
 * Encrypts and decrypts text and bytes with Rijndael, passing ciphertext around as hex through
 * HexEncoding. Text is encrypted as UTF-16 bytes behind a two-byte marker, and decryption checks
 * for that marker to choose between UTF-16 and ASCII. The key and IV are static and shared by all
 * instances: the constructor resets them from the hex constants, and the hkey/hiv overloads
 * replace them.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Bravedor.Shared.Utilities;

namespace Bravedor.Security.Cryptography
{
	public class Security
	{
		private static string hexKey = "0000000000000000000000000000000000000000000000000000000000000000";
		private static string hexIV = "00000000000000000000000000000000";

		private ASCIIEncoding textConverter = new ASCIIEncoding();
		private UnicodeEncoding textConverterUnicode = new UnicodeEncoding();
		private RijndaelManaged myRijndael = new RijndaelManaged();
		private static char bogusPrefixChar = '\0';

		private HexEncoding myHexEncoder = new HexEncoding();
		private static byte[] key = new byte[0];
		private static byte[] IV = new byte[0];

		static char BogusChar
		{
			get
			{
				// Walks up from char 0 and stops at the first surrogate code unit, so the marker
				// is a char that cannot stand alone in valid UTF-16 text. Once found, it stays
				// cached in the static field.
				if(bogusPrefixChar == '\0')
				{
					bogusPrefixChar = System.Convert.ToChar(0);
					while(bogusPrefixChar < System.Convert.ToChar(65535))
					{
						if(char.IsSurrogate(bogusPrefixChar))
							return bogusPrefixChar;

						bogusPrefixChar = ++bogusPrefixChar;
					}
				}

				return bogusPrefixChar;
			}
		}

		public Security()
		{
			int outSize=0;
			// This overwrites the static key and IV, so creating an instance undoes any key set
			// earlier through the hkey/hiv overloads.
			key = HexEncoding.GetBytes(hexKey, out outSize);
			IV = HexEncoding.GetBytes(hexIV, out outSize);

            myRijndael.Key = key;
            myRijndael.IV = IV;
        }

		/// <summary>
		/// With useTextConverter false, the bytes are UTF-16 with the marker's high byte then low
		/// byte in front; with true, they are plain ASCII with no marker. The static key and IV are
		/// used, not the ones set on myRijndael.
		/// </summary>
		private byte[] Encrypt(string string2Encrypt, bool useTextConverter)
		{
			//encrypt
			ICryptoTransform encryptor = myRijndael.CreateEncryptor(key, IV); 

			MemoryStream memStreamEncryptedData = new MemoryStream();
			CryptoStream encryptStream = new CryptoStream(memStreamEncryptedData, encryptor, CryptoStreamMode.Write);

			byte[] encryptedData;

			if(useTextConverter)
				encryptedData = textConverter.GetBytes(string2Encrypt);
			else
			{
				byte[] encryptedDataTemp = textConverterUnicode.GetBytes(string2Encrypt);
				encryptedData = new byte[encryptedDataTemp.Length+2];

				encryptedDataTemp.CopyTo(encryptedData, 2);
				
				encryptedData[0] = Convert.ToByte((BogusChar & 0XFF00)/256);
				encryptedData[1] = Convert.ToByte(BogusChar & 0X00FF);
			}

			encryptStream.Write(encryptedData, 0, encryptedData.Length);
			// FlushFinalBlock adds the padding. For example, "ab" is 4 UTF-16 bytes plus 2 marker
			// bytes, which the default PKCS7 padding fills out to one 16-byte block.
			encryptStream.FlushFinalBlock();
			byte[] encryptedHash = memStreamEncryptedData.ToArray();
			
			return encryptedHash;
		}

		public string EncryptToString(string string2Encrypt)
		{
			byte[] encryptedData = Encrypt(string2Encrypt, false);

			string dataString = HexEncoding.ToString(encryptedData);

			return dataString;
		}
		public string Decrypt(string hexString2Decrypt)
		{
			int strlen=0;
			byte[] string2Decrypt = HexEncoding.GetBytes(hexString2Decrypt, out strlen);

			return Decrypt(string2Decrypt);
		}

		private string Decrypt(byte[] byteArray2Decrypt)
		{
			//decrypt

			bool useAsciiTextConverter = true;

			ICryptoTransform decryptor = myRijndael.CreateDecryptor(key, IV);

			MemoryStream memStreamDecryptedData = new MemoryStream(byteArray2Decrypt);
			CryptoStream decryptStream = new CryptoStream(memStreamDecryptedData, decryptor, CryptoStreamMode.Read);

			// The buffer is the ciphertext's size, which is larger than the plaintext, so its
			// unused tail stays zero. For the 16-byte "ab" block, 6 bytes are read and 10 remain
			// zero.
			byte[] decryptedData = new byte[byteArray2Decrypt.Length];
			decryptStream.Read(decryptedData, 0, decryptedData.Length);
			string decryptedString;
			if(decryptedData.Length>=2)
			{
				int k=0;
				byte a;
				a = decryptedData[k+1];
				char c = System.Convert.ToChar(a);
				// Joins the first two bytes, high then low. A surrogate means the marker written
				// by Encrypt, so the text after it is UTF-16; shorter data or no marker falls back
				// to ASCII.
				if(char.IsSurrogate(System.Convert.ToChar(System.Convert.ToChar(decryptedData[k])*256+c)))
				{
					useAsciiTextConverter = false;
				}
			}

			if(useAsciiTextConverter)
				decryptedString = textConverter.GetString(decryptedData);
			else
				decryptedString = textConverterUnicode.GetString(decryptedData, 2, decryptedData.Length-2);

			// Strips the zero tail of the buffer. In the "ab" case, the 14 bytes after the marker
			// decode to "ab" plus five '\0' chars.
			return decryptedString.TrimEnd('\0');
		}

		public string Decrypt(string hexString2Decrypt, string hkey, string hiv)
		{
			//convert hex decrypt string into bytes
			int hlen=0;
			byte[] string2Decrypt = HexEncoding.GetBytes(hexString2Decrypt, out hlen);

			// Replaces the static key and IV for every instance until the next constructor call or
			// hkey/hiv call.
			key = HexEncoding.GetBytes(hkey, out hlen);
			IV = HexEncoding.GetBytes(hiv, out hlen);

			return Decrypt(string2Decrypt);
		}

		public string EncryptToString(string string2Encrypt, string hkey, string hiv)
		{
			int hlen=0;
			key = HexEncoding.GetBytes(hkey, out hlen);
			IV = HexEncoding.GetBytes(hiv, out hlen);

			byte[] encryptedData = Encrypt(string2Encrypt, false);

			string dataString = HexEncoding.ToString(encryptedData);

			return dataString;
		}

		/// <summary>
		/// Encrypts raw bytes (a whole file, for example) with the same key and IV as the text methods.
		/// </summary>
		/// <param name="data2Encrypt">bytes to encrypt</param>
		/// <returns>the encrypted bytes</returns>
		public byte[] Encrypt(byte[] data2Encrypt)
		{
			// No marker or text encoding is applied here; the bytes are encrypted as given with
			// the current static key and IV.
			ICryptoTransform encryptor = myRijndael.CreateEncryptor(key, IV);

			MemoryStream memStreamEncryptedData = new MemoryStream();
			CryptoStream encryptStream = new CryptoStream(memStreamEncryptedData, encryptor, CryptoStreamMode.Write);

			encryptStream.Write(data2Encrypt, 0, data2Encrypt.Length);
			encryptStream.FlushFinalBlock();

			return memStreamEncryptedData.ToArray();
		}
	}
}
