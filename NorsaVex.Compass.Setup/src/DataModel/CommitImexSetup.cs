/*
 * Prepares and commits one Imex resource to the setup service. The constructor fetches the
 * server's original copy with its generic parameters, then chooses what to commit: for a delete,
 * the original flagged Deleted; otherwise the provider's copy, or a fresh server load when the
 * provider has not loaded. GetState compares that choice with the original and fills the list that
 * GetSetupChangesList returns. DoRequest saves the resource, then saves its generic parameters
 * only on success, and GetResults returns the latest feedback.
 */
using System.Collections;
using System.Runtime.Remoting;
using System.Web.Services;
using log4net;

using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.Plugin;
using NorsaVex.Compass.Setup;
using NorsaVex.Compass.Setup.CompassSimulator;
using NorsaVex.Compass.ServerCommunication;
using Request=NorsaVex.Compass.ServerCommunication.Request;

namespace NorsaVex.Compass.Setup.DataModel
{
	/// <summary>
	/// Summary description for CommitImexSetup.
	/// </summary>
	internal class CommitImexSetup : Request, ICommitRequest
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(CommitImexSetup));
		private string key;
		private ServerHeader header;
		private ImexResource imex = null;
		private GenParameter[] generic = null;

		private ServerFeedBack error;
		private ServerFeedBack gerr;

		private ArrayList setupChangesList;

		private readonly SetupServer request;
		/// <summary>
		/// The server's stored copy, used as the baseline for comparison; it is null when GetOrg
		/// returns nothing or an object that is not an ImexResource.
		/// </summary>
		private readonly ImexResource originalImex = null;


		public CommitImexSetup(string server, ServerHeader header, CommitKey Key, ImexResourceProvider provider)
			: base(server)
		{
			this.header = header;
			key = Key.Key.ToString();

			request = new SetupServer { SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12 };
			request.Url = LocalSettings.GetSetupServiceUrl(request.Url);


			// get the matching seralized compass object from server
			object deserialized = request.GetOrg(key, typeof(ImexResource).Name);
			originalImex = deserialized as ImexResource;

			// insert generic parameters
			if (originalImex != null)
				originalImex.GenericParameters = (GenParameter[])request.GetOrg(key, typeof(GenParameter[]).Name);

			// A delete commits the server original with every node flagged Deleted, when the
			// original exists.
			if (Key.State == SetupStatus.Deleted)
			{
				// deleted, make sure we flag all subnodes as deleted
				imex = originalImex;
				if (imex != null)
					imex.State = SetupStatus.Deleted;
				if (imex != null && imex.GenericParameters != null)
				{
					foreach(GenParameter p in imex.GenericParameters)
					{
						p.State = SetupStatus.Deleted;
					}
				}
			}
			else
				imex = provider.Imex;


			// When the provider has not loaded a resource that is not being deleted, the server
			// copy replaces the resource chosen above, and the provider is updated with it.
			if (!provider.IsLoaded && Key.State != SetupStatus.Deleted)
			{
				// The out argument replaces imex whatever the feedback says; the provider is only
				// updated when the first feedback carries error code 0.
				ServerFeedBack[] feedBack = request.LoadImexInfo(header, key, out imex);
				if (feedBack != null && feedBack.Length != 0)
				{
					error = feedBack[0];
					if (error.ErrorCode == 0)
					{
						// The feedback of the parameter load is not inspected; parameters are
						// attached only when a non-null array comes back.
						feedBack = request.LoadGenericParameters(header, key, out generic);

						if (generic != null)
							imex.GenericParameters = generic;

						provider.Update(imex);
					}
				}
			}

			NodeKey nodeKey = new NodeKey(key);
			// This must come after all the loads above, because from here on the service points at
			// the node's own server, so DoRequest saves there rather than to the local service.
			request.Url = GlobalSettings.GetSetupServiceUrl(nodeKey.Server, request.Url);
		}

		public SetupStatus GetState()
		{
			SetupStatus ret = SetupStatus.Unchanged;

			if (imex != null)
			{
                ret = CompareImex(imex);
			}
			else
				ret = SetupStatus.Unchanged;

			return ret;
		}

		public ArrayList GetSetupChangesList()
		{
			return setupChangesList;
		}

		#region Request Members

		protected override void DoRequest()
		{
			ServerFeedBack[] feedBack = request.SaveImexInfo(header, key, imex);

			if (feedBack != null && feedBack.Length != 0)
				error = feedBack[0];

			// If the save returned nothing, error may still hold the constructor's load feedback;
			// generic parameters are saved only when the current error code is 0, and their first
			// feedback then replaces it.
			if (error != null && error.ErrorCode == 0 && imex.GenericParameters != null)
			{
				feedBack = request.SaveGenericParameters(header, imex.GenericParameters);
				if (feedBack != null && feedBack.Length != 0)
					error = feedBack[0];
			}
		}
		public ServerFeedBack GetResults()
		{
			return error;
		}

		#endregion

		private SetupStatus CompareImex(ImexResource newImexResourve)
		{
			// The list is rebuilt on each call, so GetSetupChangesList returns null until GetState
			// has run with a non-null resource.
			setupChangesList = new ArrayList();

			// deleted or created
			if (newImexResourve == null)
			{
				setupChangesList.Add("Imex deleted;");
				return SetupStatus.Deleted;
			}

			// Copying the original's State makes both copies agree on it before ReflectChanges
			// compares them; with no original, the resource counts as created and every generic
			// parameter is marked New.
			if (originalImex != null)
				newImexResourve.State = originalImex.State;
			else
			{
				if (imex.GenericParameters != null)
				{
					foreach(GenParameter p in imex.GenericParameters)
					{
						p.State = SetupStatus.New;
					}
				}
				setupChangesList.Add("Imex created;");
				return SetupStatus.Modified;
			}


			ReflectChanges chg = new ReflectChanges(newImexResourve, originalImex);
			string[] changes;

			// check differences in the ImexResource
			if (chg.HasChanged(out changes, Server))
			{
				log.Debug(string.Format("Imex setup changed id({0})", newImexResourve.ImexNodeId));
				foreach (string s in changes)
				{
					log.Debug("   ---> " + s);
					// Each change gets a trailing semicolon, so a change text "x" is stored as
					// "x;".
					setupChangesList.Add(string.Format("{0};", s));
				}
				return SetupStatus.Modified;
			}

			return SetupStatus.Unchanged;
		}

	}
}
