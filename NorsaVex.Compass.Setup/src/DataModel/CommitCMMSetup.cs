/*
 * Commits one CMM setup to the server's setup service and reports how it differs from the stored
 * original. The constructor first uses the local service: it fetches the original CMM and its
 * generic parameters. It then picks the CMM to commit: for a deleted key, the original with every
 * part marked Deleted; otherwise the provider's copy, which is loaded from the local service and
 * pushed into the provider when the provider has no data yet. Finally it switches the URL to the
 * server. GetState runs the comparison and rebuilds the list that GetSetupChangesList returns, so
 * it must be called first. DoRequest saves through the server URL, and GetResults returns the last
 * feedback.
 */
using System.Collections;
using System.Windows.Forms;
using System.Web.Services.Protocols;
using log4net;

using NorsaVex.Compass.ServerCommunication;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.CompassSimulator;

namespace NorsaVex.Compass.Setup.DataModel
{
	internal class CommitCMMSetup : Request, ICommitRequest
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(CommitCMMSetup));
		/// <summary>
		/// Stored version fetched in the constructor; null when the service has none, which
		/// CompareCMM treats as a newly created CMM.
		/// </summary>
		readonly CMMSetup originalCMM = null;

		/// <summary>
		/// String form of the commit key, passed to every service call.
		/// </summary>
		string key;
		ServerHeader header;

		CMMSetup cmm;
		GenParameter[] generic;

		/// <summary>
		/// First feedback entry of the most recent call that returned any; null when none did.
		/// </summary>
		ServerFeedBack error;
        ServerFeedBack gerr;
		/// <summary>
		/// Null until GetState compares a non-null CMM; each entry ends with ';'.
		/// </summary>
		ArrayList setupChangesList;

		#region Webservice
		private readonly SetupServer request;
		#endregion


		public CommitCMMSetup(string server, ServerHeader header, CommitKey Key, CMMSetupProvider provider) : base (server)
		{
			this.header = header;
            key = Key.Key.ToString();

			request = new NorsaVex.Compass.Setup.CompassSimulator.SetupServer();
            request.SoapVersion = SoapProtocolVersion.Soap12;
            // Local URL first, so GetOrg and LoadCMMInfo read local data; the switch to the server
            // happens only at the end of the constructor.
            request.Url = LocalSettings.GetSetupServiceUrl(request.Url);

            //
            // Get original CMM
            //

            object obj = request.GetOrg(key, typeof(CMMSetup).Name);
			originalCMM = obj as CMMSetup;
            // Generic parameters are fetched separately and attached to the original, so deletion
            // and comparison see them.
            if (originalCMM != null) originalCMM.GenericParameters = (GenParameter[])request.GetOrg(key, typeof(GenParameter[]).Name);

            // For a deleted key the original is committed with every part marked Deleted, when
            // the original exists.
            if (Key.State == SetupStatus.Deleted)
            {
                //
                // set all to be deleted
                //
                cmm = originalCMM;
                // With no original, cmm stays null and GetState reports Unchanged.
                if (cmm != null)
                    cmm.State = SetupStatus.Deleted;
                if (cmm != null && cmm.GenericParameters != null)
                {
                    foreach (GenParameter par in cmm.GenericParameters)
                    {
                        par.State = SetupStatus.Deleted;
                    }
                }
            }
            else
                cmm = provider.CMM;


            // Provider has no data yet, so the CMM of a key that is not deleted is loaded from the
            // local service and pushed back into the provider.
            if (!provider.IsLoaded && Key.State != SetupStatus.Deleted)
            {
                // The out parameter replaces the provider's CMM chosen above.
                ServerFeedBack[] retVal = request.LoadCMMInfo(header, key, out cmm);
                if (retVal != null && retVal.Length != 0)
                {
                    error = retVal[0];
                    // Generic parameters are loaded and the provider is updated only on error code
                    // 0; otherwise error keeps that feedback for GetResults.
                    if (error.ErrorCode == 0)
                    {
                        // generic
                        retVal = request.LoadGenericParameters(header, key, out generic);
                        // When no generic parameters come back, the CMM keeps the
                        // GenericParameters it was loaded with.
                        if (generic != null) cmm.GenericParameters = generic;

                        provider.Update(cmm);
                    }
                }
            }

            // From here on the server's service is used, so DoRequest saves to the server.
            request.Url = GlobalSettings.GetSetupServiceUrl(server, request.Url);
        }

        public SetupStatus GetState()
		{
			SetupStatus status = SetupStatus.Unchanged;

			if (cmm != null)
			{
				// CompareCMM also recreates setupChangesList.
				status = CompareCMM(cmm);
			}
			else
				status = SetupStatus.Unchanged;

			return status;
		}

		public ArrayList GetSetupChangesList()
		{
			return setupChangesList;
		}


		protected override void DoRequest()
		{
			ServerFeedBack[] retVal = request.SaveCMMInfo(header, key, cmm);
			if (retVal != null && retVal.Length != 0) error = retVal[0];

			// Generic parameters are saved only after a CMM save with error code 0; error then
			// reflects the generic save.
			if (error != null && error.ErrorCode == 0 && cmm.GenericParameters != null)
			{
				retVal = request.SaveGenericParameters(header, cmm.GenericParameters);
				if (retVal != null && retVal.Length != 0) error = retVal[0];
			}
		}
		public ServerFeedBack GetResults()
		{
			return error;
		}


		private SetupStatus CompareCMM( CMMSetup newCMMInfo)
		{
            // New list for each comparison, so results of earlier calls never accumulate.
            setupChangesList = new ArrayList();

			if (newCMMInfo == null)
			{
				setupChangesList.Add("CMM deleted;");

				return SetupStatus.Deleted;
			}
			else
			{

				// The original's State is copied onto the new CMM, so both carry the same State
				// when compared.
				if (originalCMM != null)
					newCMMInfo.State = originalCMM.State;	// copy back
				else
				{
					// newly created
					if (cmm.GenericParameters != null)
					{
						// GetState passes cmm itself, so these are the parameters of the CMM being
						// checked; all become New.
						foreach(GenParameter par in cmm.GenericParameters)
						{
							par.State = SetupStatus.New;
						}
					}
					// newly created
					setupChangesList.Add("CMM created;");
					return SetupStatus.Modified;
				}

				// Each change string str reported by ReflectChanges is logged and stored as
				// "str;"; any change gives Modified.
				ReflectChanges changed = new ReflectChanges(newCMMInfo, originalCMM);
				string[] changes;
				if (changed.HasChanged(out changes, Server))
				{
					log.Debug(string.Format("CMM setup changed id({0})", newCMMInfo.CMMId));
                    foreach (string str in changes)
                    {
                        log.Debug("   ---> " + str);
                        setupChangesList.Add(string.Format("{0};", str));
                    }
					return SetupStatus.Modified;
				}
				else
					return SetupStatus.Unchanged;
			}
		}
	}
}
