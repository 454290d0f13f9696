/*
 * Prepares and commits one VIM resource to the setup service. On construction, the server's
 * original and its generic parameters are fetched, and the resource to commit is picked: for a
 * delete, the original flagged Deleted; otherwise the provider's copy, replaced by a server load
 * when the provider has not loaded. GetState diffs the pick against the original and records the
 * change texts returned by GetSetupChangesList. DoRequest saves the resource and then, on success,
 * its generic parameters; GetResults hands back the latest feedback.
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
	/// Summary description for CommitVIMSetup.
	/// </summary>
	internal class CommitVIMSetup : Request, ICommitRequest
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(CommitVIMSetup));
		private string key;
		private ServerHeader header;
		private VIMResource vim = null;
		private GenParameter[] generic = null;

		private ServerFeedBack error;
		private ServerFeedBack gerr;

		private ArrayList setupChangesList;

		private readonly SetupServer request;
		private readonly VIMResource originalVIM = null;


        public CommitVIMSetup(string server, ServerHeader header, CommitKey Key, VIMResourceProvider provider)
			: base(server)
		{
			this.header = header;
			key = Key.Key.ToString();

			request = new SetupServer { SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12 };
			request.Url = LocalSettings.GetSetupServiceUrl(request.Url);


			// get the matching seralized compass object from server
			object deserialized = request.GetOrg(key, typeof(VIMResource).Name);
			// The as cast leaves this null when the server has no original or returns another
			// type, which later makes CompareVIM treat the resource as created.
			originalVIM = deserialized as VIMResource;

			// insert generic parameters
			if (originalVIM != null)
				originalVIM.GenericParameters = (GenParameter[])request.GetOrg(key, typeof(GenParameter[]).Name);

			// A delete commits the server original with every node flagged Deleted, when the
			// original exists.
			if (Key.State == SetupStatus.Deleted)
			{
				// deleted, make sure we flag all subnodes as deleted
				vim = originalVIM;
				if (vim != null)
					vim.State = SetupStatus.Deleted;
				if (vim != null && vim.GenericParameters != null)
				{
					foreach(GenParameter p in vim.GenericParameters)
					{
						p.State = SetupStatus.Deleted;
					}
				}
			}
			else
				vim = provider.VIM;


			// When the provider has not loaded a resource that is not being deleted, the server
			// copy replaces the resource chosen above, and the provider is updated with it.
			if (!provider.IsLoaded && Key.State != SetupStatus.Deleted)
			{
				// vim is overwritten through the out argument regardless of the outcome, and
				// provider.Update runs only when the first feedback reports error code 0.
				ServerFeedBack[] feedBack = request.LoadVIMInfo(header, key, out vim);
				if (feedBack != null && feedBack.Length != 0)
				{
					error = feedBack[0];
					if (error.ErrorCode == 0)
					{
						feedBack = request.LoadGenericParameters(header, key, out generic);
						// The parameter load's feedback is ignored; only a non-null array is
						// attached to the loaded resource.
						if (generic != null)
							vim.GenericParameters = generic;

						provider.Update(vim);
					}
				}
			}

			NodeKey nodeKey = new NodeKey(key);
			// Keep this last: the loads above use the local service URL, and switching to the
			// node's server here directs DoRequest's saves there.
			request.Url = GlobalSettings.GetSetupServiceUrl(nodeKey.Server, request.Url);
		}

		public SetupStatus GetState()
		{
			SetupStatus ret = SetupStatus.Unchanged;

			if (vim != null)
			{
				ret = CompareVIM(vim);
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
			ServerFeedBack[] feedBack = request.SaveVIMInfo(header, key, vim);
			
			if (feedBack != null && feedBack.Length != 0)
				error = feedBack[0];

			// call to SaveVIMInfo returns with success, also save generic parameters
			if (error != null && error.ErrorCode == 0 && vim.GenericParameters != null)
			{
				// This is reached only when error holds code 0, which may be the constructor's
				// load feedback if SaveVIMInfo returned nothing; the parameter save's first
				// feedback then replaces it.
				feedBack = request.SaveGenericParameters(header, vim.GenericParameters);
				if (feedBack != null && feedBack.Length != 0)
					error = feedBack[0];
			}
		}
		public ServerFeedBack GetResults()
		{
			return error;
		}

		#endregion

		private SetupStatus CompareVIM(VIMResource newVIMResource)
		{
			// A new list is built per call, so it stays null until GetState runs with a non-null
			// resource.
			setupChangesList = new ArrayList();

			// deleted or created
			if (newVIMResource == null)
			{
				setupChangesList.Add("VIM deleted;");
				return SetupStatus.Deleted;
			}

			// The original's State is copied across so both copies match on it before
			// ReflectChanges runs; with no original, every generic parameter is set to New and the
			// result is Modified.
			if (originalVIM != null)
				newVIMResource.State = originalVIM.State;
			else
			{
				if (vim.GenericParameters != null)
				{
					foreach(GenParameter p in vim.GenericParameters)
					{
						p.State = SetupStatus.New;
					}
				}
				setupChangesList.Add("VIM created;");
				return SetupStatus.Modified;
			}


			ReflectChanges chg = new ReflectChanges(newVIMResource, originalVIM);
			string[] changes;

			// check differences in the VIMResource
			if (chg.HasChanged(out changes, Server))
			{
				log.Debug(string.Format("VIM setup changed id({0})", newVIMResource.VIMNodeId));
				foreach (string s in changes)
				{
					log.Debug("   ---> " + s);
					// Each change is stored with a trailing semicolon, so "x" becomes "x;".
					setupChangesList.Add(string.Format("{0};", s));
				}
				return SetupStatus.Modified;
			}

			return SetupStatus.Unchanged;
		}

	}
}
