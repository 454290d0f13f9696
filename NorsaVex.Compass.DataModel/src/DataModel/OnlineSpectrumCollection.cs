/*
 * Spectrum collection for a spectrum fetched live rather than from history. It is created unloaded
 * and event-only, holding the time range, plot settings, frequency range, line count and detector.
 * InitMeas walks the setup tree through connection service queries to find the channel name, slot
 * number and LAN address. When a GetOnlineSpectrum request completes, meas_SpectrumRecieved turns
 * the first returned array into a SpectrumInfo with a frequency axis and unit scaling. It then
 * marks the collection loaded and calls Notify.
 */
using System;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.ServerCommunication;
using NorsaVex.Compass.WebServiceDef.PlotServer;
using System.Collections.Generic;
using NorsaVex.Compass.DataCollector.DataCollector;
using NorsaVex.Compass.DataCollector.DataCollector.SpecialQuerry;
using NorsaVex.CompassCore.DataCollectorFacade;
using NorsaVex.CompassCore.DataCollectorFacade.Commands;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

namespace NorsaVex.Compass.DataModel
{
	class OnlineSpectrumCollection : SpectrumCollection
	{
		int frequencyRange = 0;
		int slotNumber;
		/// <summary>
		/// Kept as text; Spectrum parses it with Convert.ToInt32, which throws FormatException on
		/// non-numeric text and turns null into 0.
		/// </summary>
		string numberOfLines;
		string detector;
		string  channelName;
		string  ipLan;
		
		GetOnlineSpectrum getOnlineSpectrum = null;

		public OnlineSpectrumCollection(NodeKey key, DateTime start, DateTime end,int numberOfPlotSteps, int maxPoints, int frequencyRange, string numberOfLines, string detector)
		{
			this.frequencyRange = frequencyRange;
			this.numberOfLines = numberOfLines; 
			this.detector = detector;
			 
			this.Key = key;
			// The time range is stored as Unix time in the inherited minz and maxz.
			this.minz = UnixTime.FromDateTime(start);
			this.maxz = UnixTime.FromDateTime(end);
			this.MaxPoints = maxPoints;
			this.PlotSteps = numberOfPlotSteps;
			this.isLoaded = false;
			isEventDataOnly = true;
		}
	
		private void InitMeas()
		{
			// The query chain first gets the setup resource key from Key, then its parent and
			// grandparent tree elements. It then fetches the decoded setup details of the
			// resource, the parent and the grandparent in turn.
			NodeKeyContainerQuery nQuery = new NodeKeyContainerQuery(Key, ConnectionQueryType.SetupResourceKey, ServerQueryAction.Refresh);
            NodeKey resKey = DataModelSubsystem.ConnectionService.SendQuery<NodeKey>(Key.Server, nQuery);

            // Each null reply ends the method early and leaves later fields at their previous
            // values. channelName is set before the slot number, so a partial result is possible.
            if (resKey == null) return;

            nQuery = new NodeKeyContainerQuery(resKey, ConnectionQueryType.ParentTreeElementDetails, ServerQueryAction.None);
            ICommonTreeElement parentEle = DataModelSubsystem.ConnectionService.SendQuery<ICommonTreeElement>(resKey.Server, nQuery);

            if (parentEle == null) return;

            nQuery = new NodeKeyContainerQuery(parentEle.Key, ConnectionQueryType.ParentTreeElementDetails, ServerQueryAction.None);
            ICommonTreeElement parentParentEle = DataModelSubsystem.ConnectionService.SendQuery<ICommonTreeElement>(parentEle.Key.Server, nQuery);
            if (parentParentEle == null) return;

            nQuery = new NodeKeyContainerQuery(resKey, ConnectionQueryType.DecodedSetupChannel, ServerQueryAction.None);
            SetupChannelDetails result = DataModelSubsystem.ConnectionService.SendQuery<SetupChannelDetails>(resKey.Server, nQuery);
            if (result == null) return;
            channelName = result.ChannelName;

            nQuery = new NodeKeyContainerQuery(parentEle.Key, ConnectionQueryType.DecodedSetupChannel, ServerQueryAction.None);
            SetupSMMDetails resultSMM = DataModelSubsystem.ConnectionService.SendQuery<SetupSMMDetails>(parentEle.Key.Server, nQuery);
            if (resultSMM == null) return;
            slotNumber = resultSMM.SlotNumber;

            nQuery = new NodeKeyContainerQuery(parentParentEle.Key, ConnectionQueryType.DecodedSetupChannel, ServerQueryAction.None);
            SetupRackDetails resultRck = DataModelSubsystem.ConnectionService.SendQuery<SetupRackDetails>(parentParentEle.Key.Server, nQuery);
            if (resultRck == null) return;
            ipLan = resultRck.IPLanA;
		}

        #region SCALING
        /// <summary>
        /// Get scaling factor for spectra
        /// </summary>
        /// <returns>returns value to be multiplied to spectra to scale in units as per users settings. 
        /// Returns 1 if units are m/s² or unknown, 39.37 if in/s</returns>
        private double GetScalingFactor()
        {
            // The unit comes from the physicals of the resource setup tree element cached under
            // Key's string form. Matching is exact and case-sensitive, and both long and short
            // inch spellings are listed.
            PhysicalsProvider provider = new PhysicalsProvider(DataCollector.DataCollector.DataCache.Get(new CacheKey(typeof (IResourceSetupTreeElement), Key.ToString())) as ITreeElement);         
            string unit = provider.Physicals.Unit;

            switch (unit)
            {
                case "m/s²":
                    return 1;
                case "g":
                    return 0.1019367991845056;
                case "mm/s":
                    return 1000;
                case "inch/s":
                    return 39.37007874015748;
                case "in/s":
                    return 39.37007874015748;
                case "inch":
                    return 39.37007874015748;
                case "in":
                    return 39.37007874015748;
                case "mils":
                    return 39370.078740157485;
                case "µm":
                    return 1000000;
                case "mm":
                    return 1000;
                default:
                    return 1;
            }
        }
        #endregion

        /// <summary>
        /// Builds a one-spectrum SpectrumInfo from data[0] only; an empty list returns a
        /// SpectrumInfo with no spectrum or axis set.
        /// </summary>
        private SpectrumInfo Spectrum(List<float[]> data)
		{
			
			SpectrumInfo spectrumInfo = new SpectrumInfo();

			if(data.Count>0)
			{
                float[] yAxiz = new float[data[0].Length];
				float[] xAxiz = new float[yAxiz.Length];
                
                int lines = Convert.ToInt32(numberOfLines);
                
				// Example: a frequency range of 1000 and 400 lines give a spacing of 2.5, so the
				// axis runs 2.5, 5.0 and so on, never starting at 0. A line count of 0 makes the
				// spacing infinite or NaN.
				float deltaX =(float)frequencyRange / (float)lines;
				Spectrum spec = new Spectrum();
				spec.Deltacolumn = 0;
                
				spec.Noofcomponents = yAxiz.Length;
				spec.Rpm = 0;

				// Stamped with the local time at conversion.
				spec.Time = UnixTime.FromDateTime(DateTime.Now);
				
				spectrumInfo.Speclist = new Spectrum[]{spec};
				spectrumInfo.Tracking = 0;
				
                float scalingFactor = (float)GetScalingFactor();
				for(int lv=0; lv<yAxiz.Length; lv++)
				{
					xAxiz[lv] = (lv + 1) * deltaX;

                    // Every bin except the last is scaled; the last is forced to 0.
                    if (lv < yAxiz.Length - 1)
                        yAxiz[lv] = data[0][lv] * scalingFactor;
                    else
                        yAxiz[lv] = 0f;
				}
				spectrumInfo.Xaxiz = xAxiz;
				spec.Value = yAxiz;
			}
			return spectrumInfo;
		}

		/// <summary>
		/// Handles a completed request. On success with data the spectrum is rebuilt; on success
		/// without data the previous spectrumData stays, but IsLoaded still becomes true. Notify
		/// runs in every case, including failure, so listeners should check IsLoaded.
		/// </summary>
		void meas_SpectrumRecieved(NorsaVex.Compass.ServerCommunication.Request req)
		{
			List<float[]> data;
            string xUnit;
			DateTime measTime;
			bool result;
			((GetOnlineSpectrum)req).GetResults(out data, out result, out xUnit, out measTime);
			if (result) 
			{
                if (data != null && data.Count != 0) 
                    spectrumData = Spectrum(data);
                
                IsLoaded = true;
			}
			Notify();
		}
	}
}
