/*
 * Prepares one channel setup for saving to the setup service and then saves it. The constructor
 * fetches the stored original and picks the edited copy to save: the original marked deleted, the
 * provider's channel, or a freshly loaded channel. GetState compares the edited copy with the
 * original, rewriting its states, versions and measurement arrays and filling the list that
 * GetSetupChangesList returns. DoRequest then sends that same object with SaveChannel, and
 * GetResults returns the first feedback entry. Because the comparison edits the object that is
 * saved, GetState has to run before DoRequest for the save to carry those marks.
 */
using System;
using System.Xml.Serialization;
using System.Collections;
using NorsaVex.Compass.ServerCommunication;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.Setup.CompassSimulator;
using NorsaVex.Compass.Setup.DataModel;

namespace NorsaVex.Compass.Setup
{
    internal class CommitChannelSetup : Request, ICommitRequest
    {
        private static readonly log4net.ILog log =
       log4net.LogManager.GetLogger(typeof(RequestChannel));

        private CommitKey commitKey;

        /// <summary>
        /// One service proxy serves the constructor's GetOrg and LoadChannel calls and the later
        /// SaveChannel, with its URL switched between them.
        /// </summary>
        private readonly SetupServer channelRequest;

        /// <summary>
        /// Key of the channel as a string, taken from the commit key and passed to every service
        /// call.
        /// </summary>
        private string channelKey;

        /// <summary>
        /// The object that is compared and saved. It may be null, for instance for a deleted
        /// channel with no stored original; GetState then reports Unchanged.
        /// </summary>
        private ChannelSetupDataEx newChannelSetup;
        /// <summary>
        /// Stored version fetched in the constructor, or null when GetOrg returns nothing of this
        /// type; a null original makes CompareChannel treat the channel as new.
        /// </summary>
        private readonly ChannelSetupDataEx orgChannelSetup;

        /// <summary>
        /// First feedback entry from the load or the save; null when the service returns none.
        /// </summary>
        private ServerFeedBack error;
        private XmlSerializer ser = new XmlSerializer(typeof(ChannelSetupDataEx));

        /// <summary>
        /// Stays null until GetState runs the comparison.
        /// </summary>
        private ArrayList setupChangesList = null;
        private ServerHeader serverHeader;
        private XmlSerializer channelSerializer;
        private readonly XmlSerializer measSerializer;

        public CommitChannelSetup(string server, ServerHeader header, CommitKey ckey, DataModel.ChannelProvider chPrv,
            XmlSerializer channelSerializer, XmlSerializer measSerializer)
            : base(server)
        {
            serverHeader = header;
            channelKey = ckey.Key.ToString();
            this.channelSerializer = channelSerializer;
            this.measSerializer = measSerializer;
            channelRequest = new CompassSimulator.SetupServer();
            channelRequest.SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12;
            // The original and any load are read through the URL from LocalSettings; the proxy is
            // pointed at the server's URL only at the end of the constructor, so only the save
            // goes there.
            channelRequest.Url = LocalSettings.GetSetupServiceUrl(channelRequest.Url);
            object o = channelRequest.GetOrg(channelKey, typeof(ChannelSetupDataEx).Name);
            // The 'as' cast gives null when the service returns no object or one of another type.
            orgChannelSetup = o as ChannelSetupDataEx;
            if (orgChannelSetup != null)
                orgChannelSetup.DistributeGenericParameters();

            // For a deleted channel the original itself becomes the object that gets saved. If no
            // original exists, there is nothing to mark.
            if (ckey.State == CompassSimulator.SetupStatus.Deleted)
            {
                this.newChannelSetup = orgChannelSetup;
                if (this.newChannelSetup != null)
                {
                    this.newChannelSetup.State=CompassSimulator.SetupStatus.Deleted;
                    // Every generic parameter of the original is marked deleted as well, so the
                    // saved object carries them as deletions.
                    foreach(GenParameter gen in this.newChannelSetup.AllGeneric)
                        gen.State = CompassSimulator.SetupStatus.Deleted;
                }
            }
            else
                this.newChannelSetup = chPrv.Channel;

            // If the provider has not loaded a channel that is not being deleted, it is loaded
            // from the service here, replacing what was assigned above. The provider is updated
            // only when feedback entries come back.
            if (!chPrv.IsLoaded && ckey.State != CompassSimulator.SetupStatus.Deleted)
            {
                // The out parameter overwrites newChannelSetup even when no feedback comes back.
                ServerFeedBack[] req = channelRequest.LoadChannel(header, channelKey, out this.newChannelSetup);
                if (req != null && req.Length != 0)
                {
                    // Only the first feedback entry is kept.
                    error = req[0];
                    chPrv.Update(this.newChannelSetup);
                }
            }
         // From here on the proxy uses the URL that GlobalSettings gives for this server, and
         // DoRequest's SaveChannel goes there.
         channelRequest.Url = GlobalSettings.GetSetupServiceUrl(server, channelRequest.Url);
        }
        /// <summary>
        /// Returns Unchanged without comparing when there is no channel to save; otherwise the
        /// result of CompareChannel, which is New, Modified or Unchanged.
        /// </summary>
        public CompassSimulator.SetupStatus GetState()
        {
            CompassSimulator.SetupStatus ret = CompassSimulator.SetupStatus.Unchanged;
            if(this.newChannelSetup != null)
                ret = CompareChannel();
            return ret;
        }
        /// <summary>
        /// Holds the formatted change lines built by the last GetState; null before that.
        /// </summary>
        public ArrayList GetSetupChangesList()
        {
            return this.setupChangesList;
        }

        protected override void DoRequest()
        {
            // Sends newChannelSetup as left by the constructor and, if GetState ran, by
            // CompareChannel. If the save returns no entries, error keeps any entry from the
            // constructor's load.
            ServerFeedBack[] resp = channelRequest.SaveChannel(serverHeader, channelKey, newChannelSetup);
            if (resp != null && resp.Length != 0)
                error = resp[0];
        }

        public ServerFeedBack GetResults()
        {
            return error;
        }
        private CompassSimulator.SetupStatus CompareChannel()
        {
            // A fresh list on every call, so a repeated GetState does not add lines twice.
            this.setupChangesList = new ArrayList();
            if (orgChannelSetup != null)
            {
                // Copying state and version from the original means the bump below starts from the
                // stored version: stored version 4 becomes 5 when changes are found and stays 4
                // otherwise, however often this runs. The machine name is cleared before the
                // comparison.
                newChannelSetup.State = orgChannelSetup.State;
                newChannelSetup.ChannelSetting.SetupVersion = orgChannelSetup.ChannelSetting.SetupVersion;
                newChannelSetup.ChannelSetting.MachineName = null;
            }
            CompassSimulator.SetupStatus ret = CompassSimulator.SetupStatus.Unchanged;

            if (orgChannelSetup != null)
            {
                ReflectChanges r = new ReflectChanges(newChannelSetup, orgChannelSetup);
                string[] changedList;
                // Each channel-level difference becomes its own line ending in a semicolon.
                if (r.HasChanged(out changedList, Server))
                {
                    log.Debug(string.Format("Channel changed id({0})", newChannelSetup.ChannelId));
                    foreach (string s in changedList)
                    {
                        log.Debug("   ---> " + s);
                        this.setupChangesList.Add(string.Format("{0};", s));
                    }
                    newChannelSetup.ChannelSetting.SetupVersion++;
                    ret = CompassSimulator.SetupStatus.Modified;
                }
                // Primary
                MeasurementChanges mc = null;
                // allMeasurements and deletedGenerics are shared by the primary, array and scalar
                // passes; DetectMeasurementChanges clears both on entry.
                ArrayList allMeasurements = new ArrayList();
                ArrayList deletedGenerics = new ArrayList();
                mc = new MeasurementChanges(newChannelSetup.PrimaryMeasurements, orgChannelSetup.PrimaryMeasurements);
                // The array is replaced only when something changed, by the merged list with
                // deleted measurements first. Deleted generic parameters from removed or changed
                // measurements go in front of AllGeneric: deleted [d1] and existing [a, b] give
                // [d1, a, b].
                if (mc.DetectMeasurementChanges(allMeasurements, deletedGenerics, this.setupChangesList, Server))
                {
                    ret = CompassSimulator.SetupStatus.Modified;
                    if (deletedGenerics.Count > 0)
                    {
                        deletedGenerics.AddRange(newChannelSetup.AllGeneric);
                        newChannelSetup.AllGeneric = (GenParameter[])deletedGenerics.ToArray(typeof(GenParameter));
                        deletedGenerics.Clear();
                    }
                    newChannelSetup.PrimaryMeasurements =
                        (PrimaryMeasurementSetup[])allMeasurements.ToArray(typeof(PrimaryMeasurementSetup));
                }
                // Array
                allMeasurements.Clear();
                // Same steps as the primary pass, applied to array measurements.
                mc = new MeasurementChanges(newChannelSetup.ArrayMeasurements, orgChannelSetup.ArrayMeasurements);
                if (mc.DetectMeasurementChanges(allMeasurements, deletedGenerics, this.setupChangesList, Server))
                {
                    ret = CompassSimulator.SetupStatus.Modified;
                    if (deletedGenerics.Count > 0)
                    {
                        deletedGenerics.AddRange(newChannelSetup.AllGeneric);
                        newChannelSetup.AllGeneric = (GenParameter[])deletedGenerics.ToArray(typeof(GenParameter));
                        deletedGenerics.Clear();
                    }
                    newChannelSetup.ArrayMeasurements =
                        (ArrayMeasurementSetup[])allMeasurements.ToArray(typeof(ArrayMeasurementSetup));
                }

                // Scalar
                allMeasurements.Clear();
                // Same steps again, applied to scalar measurements.
                mc = new MeasurementChanges(newChannelSetup.ScalarMeasurements, orgChannelSetup.ScalarMeasurements);
                if (mc.DetectMeasurementChanges(allMeasurements, deletedGenerics, this.setupChangesList, Server))
                {
                    ret = CompassSimulator.SetupStatus.Modified;
                    if (deletedGenerics.Count > 0)
                    {
                        deletedGenerics.AddRange(newChannelSetup.AllGeneric);
                        newChannelSetup.AllGeneric = (GenParameter[])deletedGenerics.ToArray(typeof(GenParameter));
                        deletedGenerics.Clear();
                    }
                    newChannelSetup.ScalarMeasurements =
                        (ScalarMeasurementSetup[])allMeasurements.ToArray(typeof(ScalarMeasurementSetup));
                }
                allMeasurements.Clear();
                
                // Channel-level generic parameters already marked deleted are collected and handed
                // to AddToAllGenericParameters.
                ArrayList channelDel = new ArrayList();
                if (newChannelSetup.ChannelSetting.GenericParameters != null)
                {
                    foreach (GenParameter p in newChannelSetup.ChannelSetting.GenericParameters)
                        if(p.State == SetupStatus.Deleted)
                            channelDel.Add(p);
                }
                newChannelSetup.AddToAllGenericParameters(channelDel);
            }
            else
            { // New channelSetup - No orginal channelsetup
                // With no original, the channel and every present measurement get their version
                // raised by one, measurements are marked Modified, and the status returned is New.
                // This branch does not reset from a stored value, so each call raises the versions
                // again.
                newChannelSetup.ChannelSetting.SetupVersion++;
                ret = CompassSimulator.SetupStatus.New;
                if (newChannelSetup.PrimaryMeasurements != null)
                {
                    for (int i = 0; i < newChannelSetup.PrimaryMeasurements.Length; i++)
                    {
                        if (newChannelSetup.PrimaryMeasurements[i] != null)
                        {
                            newChannelSetup.PrimaryMeasurements[i].SetupVersion++;
                            newChannelSetup.PrimaryMeasurements[i].Status = SetupStatus.Modified;
                        }
                        else
                        {
                            // Null slots are filled with empty setups marked Unchanged, so the
                            // array that is sent has no null entries.
                            newChannelSetup.PrimaryMeasurements[i] = new PrimaryMeasurementSetup();
                            newChannelSetup.PrimaryMeasurements[i].Status = SetupStatus.Unchanged;
                        }
                    }
                }
                if (newChannelSetup.ScalarMeasurements != null)
                {
                    for (int i = 0; i < newChannelSetup.ScalarMeasurements.Length; i++)
                    {
                        if (newChannelSetup.ScalarMeasurements[i] != null)
                        {
                            newChannelSetup.ScalarMeasurements[i].SetupVersion++;
                            newChannelSetup.ScalarMeasurements[i].Status = SetupStatus.Modified;
                        }
                        else
                        {
                            newChannelSetup.ScalarMeasurements[i] = new ScalarMeasurementSetup();
                            newChannelSetup.ScalarMeasurements[i].Status = SetupStatus.Unchanged;
                        }
                    }
                }
                if (newChannelSetup.ArrayMeasurements != null)
                {
                    for (int i = 0; i < newChannelSetup.ArrayMeasurements.Length; i++)
                    {
                        if (newChannelSetup.ArrayMeasurements[i] != null)
                        {
                            newChannelSetup.ArrayMeasurements[i].SetupVersion++;
                            newChannelSetup.ArrayMeasurements[i].Status = SetupStatus.Modified;
                        }
                        else
                        {
                            newChannelSetup.ArrayMeasurements[i] = new ArrayMeasurementSetup();
                            newChannelSetup.ArrayMeasurements[i].Status = SetupStatus.Unchanged;
                        }

                    }
                }
                // Every generic parameter of a new channel is marked New.
                foreach (GenParameter p in newChannelSetup.AllGeneric)
                {
                    p.State = SetupStatus.New;
                }
            }
            return ret;
        }

    }
}
