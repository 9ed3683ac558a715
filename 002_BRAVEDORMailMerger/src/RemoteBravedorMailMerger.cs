using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Bravedor.Shared;
using Bravedor.Shared.Diagnostics;
using Bravedor.Shared.Utilities;
using BRAVEDORMailMerger.Interfaces;

namespace BRAVEDORMailMerger
{
	internal class Security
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
			key = HexEncoding.GetBytes(hexKey, out outSize);
			IV = HexEncoding.GetBytes(hexIV, out outSize);

            myRijndael.Key = key;
            myRijndael.IV = IV;
        }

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
			encryptStream.FlushFinalBlock();
			byte[] encryptedHash = memStreamEncryptedData.ToArray();
			
			return encryptedHash;
		}

		internal string EncryptToString(string string2Encrypt)
		{
			byte[] encryptedData = Encrypt(string2Encrypt, false);

			string dataString = HexEncoding.ToString(encryptedData);

			return dataString;
		}
		internal string Decrypt(string hexString2Decrypt)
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

			byte[] decryptedData = new byte[byteArray2Decrypt.Length];
			decryptStream.Read(decryptedData, 0, decryptedData.Length);
			string decryptedString;
			if(decryptedData.Length>=2)
			{
				int k=0;
				byte a;
				a = decryptedData[k+1];
				char c = System.Convert.ToChar(a);
				if(char.IsSurrogate(System.Convert.ToChar(System.Convert.ToChar(decryptedData[k])*256+c)))
				{
					useAsciiTextConverter = false;
				}
			}

			if(useAsciiTextConverter)
				decryptedString = textConverter.GetString(decryptedData);
			else
				decryptedString = textConverterUnicode.GetString(decryptedData, 2, decryptedData.Length-2);

			return decryptedString.TrimEnd('\0');
		}

		public string Decrypt(string hexString2Decrypt, string hkey, string hiv)
		{
			//convert hex decrypt string into bytes
			int hlen=0;
			byte[] string2Decrypt = HexEncoding.GetBytes(hexString2Decrypt, out hlen);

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
	}


	public class RemoteMailMerger : System.MarshalByRefObject,IAPFWOfficeAddin
	{
		private MailMergeApp mergeApp;


		public RemoteMailMerger(MailMergeApp app)
		{
			this.mergeApp = app;
		}

		public string EndPointName
		{
			get { return "BRAVEDORMailMerger.soap"; }
		}

		public void Save(string clientFilename, string serverFilename)
		{
			mergeApp.SaveDocument(clientFilename, serverFilename);
		}

		public bool Test()
		{
			return true;
		}

		public void CreateContactHistory(string docId, string regarding, bool attach, string filename, string historyType)
		{
			mergeApp.RemoteCreateHistory(docId, regarding, attach, filename, historyType);
		}

		public string GetQuoteRegarding()
		{
			return this.mergeApp.GetQuoteRegarding();
		}

		public bool IsAttachment()
		{
			return this.mergeApp.MergeOutputType == AMMOutputType.Attachment;
		}

		public void PowerPointSaveAs(bool saveas)
		{
			this.mergeApp.ppSaveAs = saveas;
		}
	}

	public class RemoteBravedorMailMergerObjectFactory
	{
		private static ArrayList remotedObjects = new ArrayList();
		private static bool started = false;
		private static bool isStarting = false;
		private static bool stopRequested = false;

		private static BravedorTcpServerChannel serverChannel;

		/// <summary>
		/// Starts the remoting service.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public static void Startup(MailMergeApp app)
		{
			if (started)
				return; // already started.

			isStarting = true;

			// Create the service object to remote and add to the list
			remotedObjects.Add(new RemoteMailMerger(app));

			// Create, bind to the local host and open the channel.
			serverChannel = new BravedorTcpServerChannel("BRAVEDORMailMergerId=" + Process.GetCurrentProcess().Id.ToString(), "localhost");
			serverChannel.Open();

			// tell all interested parties the service is starting up.  Pass in the list
			// of registered services in case any of them wants to create an object
			// inproc and talk to it directly.  They may cast to the correct type since
			// they know what they added.
			NotifyStartup();

			// Expose the objects for remote calling.
			foreach (RemoteMailMerger o in remotedObjects)
			{
				RemotingServices.Marshal(o, o.EndPointName);
			}

			isStarting = false;
			started = true;

			if(stopRequested)
			{
				stopRequested = false;
				Shutdown();
			}
		}

		/// <summary>
		/// Stops the remoting service 
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public static void Shutdown()
		{
			if (!started && !isStarting)
				return; // not started.

			if(!started && isStarting)
			{
				stopRequested = true;
				return;
			}

			stopRequested = false;

			// tell the objects that the service is stopping, and let them know the
			// list of registered objects.
			NotifyShutdown();

			foreach (RemoteMailMerger o in remotedObjects)
			{
				RemotingServices.Disconnect(o);
			}

			serverChannel.Close();

			remotedObjects.Clear();

			started = false;
		}

		/// <summary>
		/// Visits each remoted object when the service is starting.
		/// </summary>
		static void NotifyStartup()
		{
			foreach (object o in remotedObjects)
			{
				RemoteMailMerger remotedObj = (RemoteMailMerger) o;
			}
		}

		/// <summary>
		/// Visits each remoted object when the service is shutting down.
		/// </summary>
		static void NotifyShutdown()
		{
			foreach (object o in remotedObjects)
			{
				RemoteMailMerger remotedObj = (RemoteMailMerger) o;
			}
		}
	}
}
