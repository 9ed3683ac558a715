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
	/// <summary>
	/// Inherits MarshalByRefObject so remote callers get a proxy; every call forwards to the merge
	/// app.
	/// </summary>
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
			// Always true, so any successful return shows the endpoint is reachable.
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
			// Repeated calls return here, so no second object is added.
			if (started)
				return; // already started.

			// Lets Shutdown tell an in-progress startup from a stopped service.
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
				// started is already true here, so this call runs the full stop path; the type
				// lock is reentrant on this thread.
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
				// A stop that arrives mid-startup is recorded and replayed once Startup finishes,
				// rather than closing a half-opened channel.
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

			// Emptying the list lets a later Startup add one fresh object instead of a duplicate.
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
