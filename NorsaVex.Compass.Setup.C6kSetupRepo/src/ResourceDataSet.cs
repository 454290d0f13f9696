/*
 * Decides which elements and parameters of a resource tree go into the report, and adds report
 * rows that are built here rather than read from an element's own parameter list. ElementQualifies
 * accepts a fixed set of element types and filters channels and primary measurements further by
 * visibility and flags. ParameterQualifies drops a few named parameters for CLVC6000 and CLVim,
 * then defers to the base grid check, which looks up the position through the GetParameterLayout
 * override below. CreateExtraParameters is called by the base CollectParameters ahead of the
 * element's own parameters. It adds TM logic or machine-state rows for SMM elements depending on
 * ApplicationId, and an alarm logic row for relay channels.
 */
using System.Collections.Generic;
using System.Drawing;
using NorsaVex.Compass.Setup.XmlTransmitter;
using NorsaVex.Compass.Setup.DataModel;

namespace NorsaVex.Compass.Setup.C6k_SetupReport {
	/// <summary>
	/// Class for creating CV6/CVM/VM-600 data sets for report generation.
	/// </summary>
	class ResourceDataSet : ReportDataSet {
		public ResourceDataSet(CLElementBase startElement) : base(startElement) {
		}

		/// <summary>
		/// A null DataElement matches none of the `is` tests and returns false. Listed types other
		/// than channels and primary measurements qualify unconditionally.
		/// </summary>
		public override bool ElementQualifies(RptElement rptElement) {
			bool result = false;
			CLElementBase elem = rptElement.DataElement;
			result = elem is CLPlant || elem is CLOPCServer || elem is CLVC6000 ||
				elem is CLSMM || elem is CLResourceGroup || elem is CLVim || elem is CLImexNode ||
				elem is CLChannel || elem is CLPrimaryMeasurement;

			if (result) {
				// For these two types the answer comes from the private overload, not from the
				// type match. CLChannel is tested first, so an element that is a channel never
				// reaches the measurement overload.
				if (elem is CLChannel)
					return ElementQualifies(elem as CLChannel);
				else if (elem is CLPrimaryMeasurement)
					return ElementQualifies(elem as CLPrimaryMeasurement);
			}

			return result;
		}

		/// <summary>
		/// Any one of these conditions excludes the channel: it is hidden, or the DIO_EMPTY_NAME or
		/// COUNTER_RESET_BIT flag is set. Active state is not consulted here; the base
		/// GetElementActive handles that separately.
		/// </summary>
		bool ElementQualifies(CLChannel channel) {
			if (!channel.Visible)
				return false;

			if (channel.ChannelFlags(EChannelFlags.DIO_EMPTY_NAME))
				return false;

			if (channel.ChannelFlags(EChannelFlags.COUNTER_RESET_BIT))
				return false;

			return true;
		}

		bool ElementQualifies(CLPrimaryMeasurement measurement) {
            // Only ResVisible decides inclusion here; Active and the owning channel's state are
            // not checked.
            if (!measurement.ResVisible) return false;

            return true;
		}

		/// <summary>
		/// For CLVC6000 both UpdateButtonCaption and UpdateLanSettings are excluded, while for
		/// CLVim only UpdateLanSettings is. Every other parameter must still pass the base test: it
		/// must be displayed, and its layout location must fall inside the element's grid size.
		/// </summary>
		public override bool ParameterQualifies(RptElement rptElement, RptParameter rptParameter) {
            if (rptElement.DataElement is CLVC6000) {
                switch (rptParameter.Name) {
                    case "UpdateButtonCaption":
                    case "UpdateLanSettings":
                        return false;
                }
            }
            if (rptElement.DataElement is CLVim) {
                switch (rptParameter.Name) {
                    case "UpdateLanSettings":
                        return false;
                }
            }
            return base.ParameterQualifies(rptElement, rptParameter);
        }

		/// <summary>
		/// The named parameters are positioned by their SMM layout, so the base location check in
		/// ParameterQualifies measures them against that grid. A null parameter yields a null
		/// layout, which GetParameterLocation turns into (-1,0), failing the X &lt; 0 test.
		/// </summary>
		public override CLLayoutBase GetParameterLayout(CLParameterBase dataParameter) {
			if (dataParameter == null)
				return null;

			// Handle SMM title and CVM separately - they are not shown in SMM layout
			if (dataParameter.Name == "MeasurementTitle" || dataParameter.Name == "CVMCompatibleCaption") {
				return dataParameter.SMMLayout;
			}

			// Handle Temperature channel TM logic Expression 1/2 that is shown on SMM Layout row
			if (dataParameter.Name == "TMExpression1" || dataParameter.Name == "TMExpression2") {
				return dataParameter.SMMLayout;
			}

			// Handle Alarm logic parameter
			if (dataParameter.Name == "ALogicExpression") {
				return dataParameter.SMMLayout;
			}

			// return default
			return dataParameter.PropertyLayout;
		}

		/// <summary>
		/// Create additional, virtual parameters for this data element.
		/// </summary>
		/// <remarks>
		/// We currently add some pseudo-parameters for showing properties
		/// which are located somewhere else in the layout, but are contained
		/// in the same element(i e Machine State Setup).
		/// </remarks>
		/// <returns>List of additional parameters.</returns>
		public override System.Collections.Generic.List<RptParameter> CreateExtraParameters(RptElement rptElement) {
			// The extra rows are appended to whatever the base list holds; ReportDataSet itself
			// returns an empty list.
			System.Collections.Generic.List<RptParameter> extraElements = base.CreateExtraParameters(rptElement);

			// TM parameters
			if (rptElement.DataElement is CLSMM) {
				CLSMM smm = rptElement.DataElement as CLSMM;
				// A06 and A08 get machine-state rows, and A04 and A05 get TM logic rows. Any other
				// ApplicationId adds nothing.
				if (smm.ApplicationId == "SM-610-A06" || smm.ApplicationId == "SM-610-A08")
					extraElements.AddRange(this.CreateMachineStateParameters(smm));
				if (smm.ApplicationId == "SM-610-A04" || smm.ApplicationId == "SM-610-A05")
					extraElements.AddRange(this.CreateTMLogicParameters(smm));
			}

			// Alarm parameters
			if (rptElement.DataElement is CLChannel) {
				CLChannel channel = rptElement.DataElement as CLChannel;
				// Only relay channels get the alarm logic row; other channel types add nothing.
				if (channel.ChannelType == EChannelType.Relay)
					extraElements.AddRange(this.CreateRelayLogicParameters(rptElement.DataElement as CLChannel));
			}

			return extraElements;
		}

		List<RptParameter> CreateTMLogicParameters(CLSMM smm) {
			List<RptParameter> parameters = new List<RptParameter>();
			if (smm == null)
				return parameters;

			// Every TM row shares this base location and is told apart only by the offset
			// arguments passed to CreateParameter.
			Point location = new Point(0, 100);

			// The caption-only "TM Logic" header is built directly rather than through
			// CreateParameter, so it has no backing data parameter.
			RptParameter param = new RptParameter();
			param.Caption = "TM Logic";
			param.Format = RptParameterFormat.Caption;
			param.Location = location;
			parameters.Add(param);

			// CreateParameter can return null here, for example when the expression parameter is
			// absent; that row is then left out.
			param = RptHelper.CreateParameter(smm.ParameterList["TMExpression1"], this, location, 0, 1);
			if (param != null)
				parameters.Add(param);

			param = RptHelper.CreateParameter(smm.ParameterList["TMExpression2"], this, location, 0, 2);
			if (param != null)
				parameters.Add(param);
			
			return parameters;
		}

		List<RptParameter> CreateRelayLogicParameters(CLChannel channel) {
			List<RptParameter> parameters = new List<RptParameter>();
			if (channel == null)
				return parameters;

			Point location = new Point(0, 100);

			RptParameter param = RptHelper.CreateParameter(channel.ParameterList["ALogicExpression"], this, location, 0, 0);
			parameters.Add(param);

			return parameters;
		}

		List<RptParameter> CreateMachineStateParameters(CLSMM smm) {
			List<RptParameter> parameters = new List<RptParameter>();

            if (smm == null || smm.MachineStateSetup == null)
                return parameters;

            // When the CVMCompatible parameter is missing, the flag stays false, which selects the
            // non-CVM formats and disables the row limits below.
            bool cvmCompatible = false;
            if (smm.ParameterList[EMachineStateParameterNames.CVMCompatible] != null)
                cvmCompatible = smm.ParameterList[EMachineStateParameterNames.CVMCompatible].B;

            CLMachineStateSetup setup = smm.MachineStateSetup;
            // A setup whose element list has exactly one entry produces no machine-state rows at
            // all.
            if (setup.ElementList.Count == 1)
                return parameters;

            Point location = new Point(0, 100);

            // Create machine state measurement row
            RptParameter param = RptHelper.CreateParameter(
                setup.ParameterList["CVMCompatibleCaption"],
                this,
                location,
                0,
                0
            );
            // The caption row's value is replaced with the CVMCompatible contents rather than the
            // caption parameter's own value.
            param.Format = RptParameterFormat.CaptionValue;
            param.Value = setup.ParameterList.Contents(EMachineStateParameterNames.CVMCompatible, null);
            parameters.Add(param);

            // Point is a value type, so each Offset moves only this local copy, and each helper
            // receives its own copy at the current Y. Example: the caption is at Y=100, the state
            // names at 101, and the first measurement with limits at 102.
            location.Offset(0, 1);
            parameters.AddRange(CreateMachineStateParameters(setup, location, cvmCompatible));

            // For each controlling measurement, list limits
            foreach (CLControllingMeasurement measurement in setup.ElementList) {
                // NoLimits measurements are skipped before the offset, so they do not use up a
                // row.
                if (measurement.MeasurementType == EMeasurementLimitType.NoLimits)
                    continue;

                location.Offset(0, 1);
                parameters.AddRange(CreateMachineStateParameters(measurement, location, cvmCompatible));
            }

			return parameters;
		}

        /// <summary>
        /// Emits the title and the MS1–MS5 names, plus MS6–MS8 only when not CVM-compatible. That
        /// gives 6 parameters in CVM mode and 9 otherwise. Each name parameter's Value is copied
        /// into Caption and shown in Caption format, so the state name is rendered as a caption.
        /// </summary>
        List<RptParameter> CreateMachineStateParameters(CLMachineStateSetup setup, Point location, bool cvmCompatible) {
            List<RptParameter> parameters = new List<RptParameter>();            

            // MeasurementTitle - description of measurement
            RptParameter param = RptHelper.CreateParameter(
                setup.ParameterList["MeasurementTitle"],
                this,
                location,
                0,
                0
            );
            param.Format = cvmCompatible ? RptParameterFormat.MachineStateTitleCVM : RptParameterFormat.MachineStateTitle;
            parameters.Add(param);

            // MS1_Name - description of machine state 1
            param = RptHelper.CreateParameter(
                setup.ParameterList["MS1_Name"],
                this,
                location,
                1,
                0
            );
            param.Format = RptParameterFormat.Caption;
            param.Caption = param.Value;
            parameters.Add(param);

            // MS2_Name - description of machine state 2
            param = RptHelper.CreateParameter(
                setup.ParameterList["MS2_Name"],
                this,
                location,
                2,
                0
            );
            param.Format = RptParameterFormat.Caption;
            param.Caption = param.Value;
            parameters.Add(param);

            // MS3_Name - description of machine state 3
            param = RptHelper.CreateParameter(
                setup.ParameterList["MS3_Name"],
                this,
                location,
                3,
                0
            );
            param.Format = RptParameterFormat.Caption;
            param.Caption = param.Value;
            parameters.Add(param);

            // MS4_Name - description of machine state 4
            param = RptHelper.CreateParameter(
                setup.ParameterList["MS4_Name"],
                this,
                location,
                4,
                0
            );
            param.Format = RptParameterFormat.Caption;
            param.Caption = param.Value;
            parameters.Add(param);

            // MS5_Name - description of machine state 5
            param = RptHelper.CreateParameter(
                setup.ParameterList["MS5_Name"],
                this,
                location,
                5,
                0
            );
            param.Format = RptParameterFormat.Caption;
            param.Caption = param.Value;
            parameters.Add(param);
                

            // Following 3 parameters are not used in CVM
            if (!cvmCompatible) {
                // MS6_Name - description of machine state 6
                param = RptHelper.CreateParameter(
                    setup.ParameterList["MS6_Name"],
                    this,
                    location,
                    6,
                    0
                );
                param.Format = RptParameterFormat.Caption;
                param.Caption = param.Value;
                parameters.Add(param);

                // MS7_Name - description of machine state 7
                param = RptHelper.CreateParameter(
                    setup.ParameterList["MS7_Name"],
                    this,
                    location,
                    7,
                    0
                );
                param.Format = RptParameterFormat.Caption;
                param.Caption = param.Value;
                parameters.Add(param);

                // MS8_Name - description of machine state 8
                param = RptHelper.CreateParameter(
                    setup.ParameterList["MS8_Name"],
                    this,
                    location,
                    8,
                    0
                );
                param.Format = RptParameterFormat.Caption;
                param.Caption = param.Value;
                parameters.Add(param);
            }
            
            return parameters;
        }
		
        /// <summary>
        /// rowOffset numbers the rows inside this column: 0 for the header, then 1, 2, … for each
        /// limit. Measurement types other than Synchronous and Asynchronous return an empty list.
        /// </summary>
        List<RptParameter> CreateMachineStateParameters(CLControllingMeasurement measurement, Point location, bool cvmCompatible) {
			List<RptParameter> parameters = new List<RptParameter>();
			RptParameter param;

            int rowOffset = 0;

			switch (measurement.MeasurementType) {
				// MS1-8 limits
				case EMeasurementLimitType.Synchronous:
					// Add MS column name
					param = RptHelper.CreateParameter(
						measurement.ParameterList[EMachineStateSetupNames.ControllingMeasurement],
						this,
						location,
						rowOffset++,
						0
					);
					param.Format = cvmCompatible ? RptParameterFormat.MachineStateSyncCVM : RptParameterFormat.MachineStateSync;
					// The measurement's name moves into Caption, and Value is overwritten with its
					// unit.
					param.Caption = param.Value;
					param.Value = measurement.ParameterList.Contents("ControllingMeasurementUnit", null);
					parameters.Add(param);

					foreach(CLMachineStateLimit limit in measurement.ElementList) {
						// High
						param = RptHelper.CreateParameter(
							limit.ParameterList[EMachineStateSetupNames.UpperLimit],
							this,
							location,
							rowOffset++,
							0
						);

						// The offset has already been incremented when this runs, so the sixth
						// limit (rowOffset 7) breaks before being added. In CVM mode at most five
						// limit rows appear; otherwise every limit is listed.
						if ((cvmCompatible == true) && (rowOffset > 6))
							break;

						param.Max = limit.ParameterList.Contents(EMachineStateSetupNames.UpperLimit, null);
						param.Min = limit.ParameterList.Contents(EMachineStateSetupNames.LowerLimit, null);
						// Shown as a range, for example Min "10" and Max "20" give "10..20".
						param.Value = param.Min + ".." + param.Max;
						parameters.Add(param);
					}
					break;

				// Rolling, emergency, allow dynamic limits
				case EMeasurementLimitType.Asynchronous:
					// Add MS column name
					param = RptHelper.CreateParameter(
						measurement.ParameterList[EMachineStateSetupNames.ControllingMeasurement],
						this,
						location,
						rowOffset++,
						0
					);
					// Asynchronous limits show only the LogicState of each limit, with no range.
					param.Format = cvmCompatible ? RptParameterFormat.MachineStateAsyncCVM : RptParameterFormat.MachineStateAsync;
					param.Caption = param.Value;
					param.Value = measurement.ParameterList.Contents("ControllingMeasurementUnit", null);
					parameters.Add(param);

					foreach(CLMachineStateLimit limit in measurement.ElementList) {
						param = RptHelper.CreateParameter(
							limit.ParameterList[EMachineStateSetupNames.LogicState],
							this,
							location,
							rowOffset++,
							0
						);

						// Same cut-off as the synchronous case: in CVM mode only offsets 1–5 are
						// kept.
						if ((cvmCompatible == true) && (rowOffset > 6))
							break;

						parameters.Add(param);
					}
					break;
			}

			return parameters;
		}
	} // end of class ResourceDataSet
} // end of namespace
