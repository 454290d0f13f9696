/*
 * Describes logged measurements for display. MeasurementType takes a measurement name, monitoring
 * extension, continuous flag, node line and machine state, and answers localized labels and many
 * yes/no classifications, most of them switches over the measurement name enum or comparisons with
 * the node line or extension. Several flags are built on the Category switch, so editing that
 * switch also changes IsBipolar, IsRpm, IsDc, IsDigital and IsLogic. MeasurementValue wraps a
 * float with a sentinel for invalid readings and defines comparison, min/max and formatting around
 * it. ModelLoadChecker collects providers, recomputes a combined loaded flag whenever one of them
 * signals, and raises Changed only when that flag flips.
 */
using System;
using System.Globalization;
using System.Collections;
using NorsaVex.Compass.DataCollector.DataCollector;
using NorsaVex.Compass.WebServiceDef.LogViewService;
using LogView = NorsaVex.Compass.WebServiceDef.LogViewService;


namespace NorsaVex.Compass.DataModel
{
	/// <summary>
	/// All five fields are private and set only by the constructor, so every classification below
	/// depends only on the constructor arguments; the labels also depend on what TextRepository
	/// returns.
	/// </summary>
	public class MeasurementType
	{
		private static TextRepository textRepository = TextRepository.Instance;

		/// <summary>
		/// Stores the arguments as given, with no validation; cont becomes IsContinuous and also
		/// decides whether MeasName is lowercased.
		/// </summary>
		public MeasurementType(WebServiceDef.LogViewService.MachineState machinestate, MeasName measName, MonExt monExt, bool cont, NodeLine nodeLine)
		{
			this.machineState = machinestate;
			this.measName = measName;
			this.monExt = monExt;
			this.continuous = cont;
			this.nodeLine = nodeLine;
		}

		public string MeasName
		{
			get
			{
				// The key is built from the enum member name, so MD_AC_V looks up
				// "MeasName.MD_AC_V.Text"; renaming an enum member changes the key the lookup
				// uses.
				string name = TextRepository.Instance.GetText("MeasName." + measName + ".Text");
				// Non-continuous measurements get the whole label lowercased with the current
				// culture, since ToLower is called without a culture argument.
				if (!continuous)
					name = name.ToLower();

				return name;
			}
		}

		public MeasName MeasNameEnum
		{
			get
			{
				return measName;
			}
		}
		
		/// <summary>
		/// A plain membership list that overlaps IsValidScalar but is not the same set:
		/// MD_BODE_FREQ, MD_LOGIC_FREQ and MD_CEPSTRUM are classic but not valid scalars, while
		/// MD_DC_V and INST_RPM_1 are valid scalars but not classic.
		/// </summary>
		public bool IsClassic
		{
			get
			{
				switch (MeasNameEnum)
				{
					case WebServiceDef.LogViewService.MeasName.MD_AC_V:
					case WebServiceDef.LogViewService.MeasName.MD_ACE_V:
					case WebServiceDef.LogViewService.MeasName.MD_AC_DC_V:
					case WebServiceDef.LogViewService.MeasName.MD_HARM_1_V:
					case WebServiceDef.LogViewService.MeasName.MD_PEAK_V:
					case WebServiceDef.LogViewService.MeasName.MD_HARM_1_A:
					case WebServiceDef.LogViewService.MeasName.MD_PEAK_A:
					case WebServiceDef.LogViewService.MeasName.MD_HARM_1_G:
					case WebServiceDef.LogViewService.MeasName.MD_PEAK_G:
					case WebServiceDef.LogViewService.MeasName.MD_HARM_2_V:
					case WebServiceDef.LogViewService.MeasName.MD_PEAK_TRANS_NORM_V:
					case WebServiceDef.LogViewService.MeasName.MD_HARM_2_A:
					case WebServiceDef.LogViewService.MeasName.MD_PEAK_TRANS_NORM_A:
					case WebServiceDef.LogViewService.MeasName.MD_HARM_2_G:
					case WebServiceDef.LogViewService.MeasName.MD_PEAK_TRANS_NORM_G:
					case WebServiceDef.LogViewService.MeasName.MD_HARM_3_V:
					case WebServiceDef.LogViewService.MeasName.MD_PEAK_US_V:
					case WebServiceDef.LogViewService.MeasName.MD_HARM_3_A:
					case WebServiceDef.LogViewService.MeasName.MD_PEAK_US_A:
					case WebServiceDef.LogViewService.MeasName.MD_HARM_3_G:
					case WebServiceDef.LogViewService.MeasName.MD_PEAK_US_G:
					case WebServiceDef.LogViewService.MeasName.MD_AC_M12_V:
					case WebServiceDef.LogViewService.MeasName.MD_PEAK_M12_V:
					case WebServiceDef.LogViewService.MeasName.MD_AC_TRUE_V:
					case WebServiceDef.LogViewService.MeasName.MD_LOGIC_FREQ:
					case WebServiceDef.LogViewService.MeasName.MD_DIG_OUT:
					case WebServiceDef.LogViewService.MeasName.MD_CEPSTRUM:
					case WebServiceDef.LogViewService.MeasName.MD_PEAK_V_SPECTRUM:
					case WebServiceDef.LogViewService.MeasName.MD_AC_RMS_A:
					case WebServiceDef.LogViewService.MeasName.MD_DC_A:
					case WebServiceDef.LogViewService.MeasName.MD_AC_RMS_12_A:
					case WebServiceDef.LogViewService.MeasName.MD_VMETER:
					case WebServiceDef.LogViewService.MeasName.MD_DC_GAP_STEP:
					case WebServiceDef.LogViewService.MeasName.MD_RU_SPECTRUM:
					case WebServiceDef.LogViewService.MeasName.MD_CD_SPECTRUM:
					case WebServiceDef.LogViewService.MeasName.MD_AC_RMS_HP_A:
					case WebServiceDef.LogViewService.MeasName.MD_AC_RMS_MF_A:
					case WebServiceDef.LogViewService.MeasName.MD_AC_PEAK_A:
					case WebServiceDef.LogViewService.MeasName.MD_AC_RMS_RT_A:
					case WebServiceDef.LogViewService.MeasName.MD_AC_RMS_ST_A:
					case WebServiceDef.LogViewService.MeasName.MD_AC_TRUE_A:
					case WebServiceDef.LogViewService.MeasName.MD_BODE_FREQ:
					case WebServiceDef.LogViewService.MeasName.MD_DC_GAP:
						return true;
				}

				return false;
			}
		}

		public string MonExt
		{
			get
			{
				string ext;
				// The Bode measurement never shows an extension even when one is set, and NA also
				// gives the empty string, which ToString checks to decide whether to append
				// anything.
				if (monExt == WebServiceDef.LogViewService.MonExt.NA || MeasNameEnum == WebServiceDef.LogViewService.MeasName.MD_BODE_FREQ)
					ext = "";
				else
					ext = "/" + TextRepository.Instance.GetText("MonExt." + monExt + ".Text");

				return ext;
			}
		}

		/// <summary>
		/// The first nine members take 0 through 8 in order, and the four-letter aliases reuse
		/// those values, so CategoryEnum.VIBR == CategoryEnum.Magnitude is true. Formatting a
		/// shared value may print either name. The three members with explicit numbers sit well
		/// above 8, and Category never returns them.
		/// </summary>
		public enum CategoryEnum { Magnitude, Phase, DC, RPM, Combined, Digital, MachineState, Logic, Invalid,
            // Names the plots (010) use.
            ANYV = Digital,
            AUTO = Combined,
            LDCL = DC,
            LETS = Logic,
            MACH = MachineState,
            MidSeries = 1005,
            MidSeriesRipple = 1006,
            SpectrumTranslation = 1007,
            TORS = Phase,
            VIBR = Magnitude, }


		/// <summary>
		/// Maps each measurement name to one display group. Any name not listed, such as MD_VMETER,
		/// MD_DC_GAP or MD_BODE_FREQ, falls through to Invalid. MD_TEMP is grouped with the two RPM
		/// inputs, so IsRpm is true for it too.
		/// </summary>
		public CategoryEnum Category
		{
			get
			{
				switch (MeasNameEnum)
				{
					case WebServiceDef.LogViewService.MeasName.INST_RPM_1:
					case WebServiceDef.LogViewService.MeasName.INST_RPM_2:
					case WebServiceDef.LogViewService.MeasName.MD_TEMP:
						return CategoryEnum.RPM;

					case WebServiceDef.LogViewService.MeasName.MD_DC_V:
					case WebServiceDef.LogViewService.MeasName.MD_DC_A:
					case WebServiceDef.LogViewService.MeasName.MD_DC_G:
						return CategoryEnum.DC;

					case WebServiceDef.LogViewService.MeasName.MD_AC_V:
					case WebServiceDef.LogViewService.MeasName.MD_ACE_V:
					case WebServiceDef.LogViewService.MeasName.MD_AC_DC_V:
					case WebServiceDef.LogViewService.MeasName.MD_HARM_1_V:
					case WebServiceDef.LogViewService.MeasName.MD_HARM_1_A:
					case WebServiceDef.LogViewService.MeasName.MD_HARM_1_G:
					case WebServiceDef.LogViewService.MeasName.MD_HARM_2_V:
					case WebServiceDef.LogViewService.MeasName.MD_HARM_2_A:
					case WebServiceDef.LogViewService.MeasName.MD_HARM_2_G:
					case WebServiceDef.LogViewService.MeasName.MD_HARM_3_V:
					case WebServiceDef.LogViewService.MeasName.MD_HARM_3_A:
					case WebServiceDef.LogViewService.MeasName.MD_HARM_3_G:
					case WebServiceDef.LogViewService.MeasName.MD_AC_M12_V:
					case WebServiceDef.LogViewService.MeasName.MD_AC_TRUE_V:
					case WebServiceDef.LogViewService.MeasName.MD_RAW_SPECTRUM:
					case WebServiceDef.LogViewService.MeasName.MD_PEAK_V_SPECTRUM:
					case WebServiceDef.LogViewService.MeasName.MD_FD_RMS_A:
					case WebServiceDef.LogViewService.MeasName.MD_FD_RMS_G:
					case WebServiceDef.LogViewService.MeasName.MD_FD_RMS_V:
					case WebServiceDef.LogViewService.MeasName.MD_RU_SPECTRUM:
					case WebServiceDef.LogViewService.MeasName.MD_CD_SPECTRUM:
					case WebServiceDef.LogViewService.MeasName.MD_AC_PEAK_A:
					case WebServiceDef.LogViewService.MeasName.MD_AC_G:
					case WebServiceDef.LogViewService.MeasName.MD_AC_TRUE_A:
					case WebServiceDef.LogViewService.MeasName.MD_AC_TRUE_G:
					case WebServiceDef.LogViewService.MeasName.MD_AC_M12_A:
					case WebServiceDef.LogViewService.MeasName.MD_AC_M12_G:
					case WebServiceDef.LogViewService.MeasName.MD_AC_PEAK_G:
						return CategoryEnum.Magnitude;

					case WebServiceDef.LogViewService.MeasName.MD_PEAK_V:
					case WebServiceDef.LogViewService.MeasName.MD_PEAK_A:
					case WebServiceDef.LogViewService.MeasName.MD_PEAK_G:
					case WebServiceDef.LogViewService.MeasName.MD_PEAK_TRANS_NORM_V:
					case WebServiceDef.LogViewService.MeasName.MD_PEAK_TRANS_NORM_A:
					case WebServiceDef.LogViewService.MeasName.MD_PEAK_TRANS_NORM_G:
					case WebServiceDef.LogViewService.MeasName.MD_PEAK_US_V:
					case WebServiceDef.LogViewService.MeasName.MD_PEAK_US_A:
					case WebServiceDef.LogViewService.MeasName.MD_PEAK_US_G:
					case WebServiceDef.LogViewService.MeasName.MD_PEAK_M12_V:
					case WebServiceDef.LogViewService.MeasName.MD_PEAK_M12_A:
					case WebServiceDef.LogViewService.MeasName.MD_PEAK_M12_G:
						return CategoryEnum.Phase;

					case WebServiceDef.LogViewService.MeasName.MD_CEPSTRUM:
					case WebServiceDef.LogViewService.MeasName.MD_AC_RMS_A:
					case WebServiceDef.LogViewService.MeasName.MD_AC_RMS_12_A:
					case WebServiceDef.LogViewService.MeasName.MD_AC_RMS_HP_A:
					case WebServiceDef.LogViewService.MeasName.MD_DUT:
					case WebServiceDef.LogViewService.MeasName.MD_DERIVED_SPECTRUM:
					case WebServiceDef.LogViewService.MeasName.MD_AC_RMS_MF_A:
					case WebServiceDef.LogViewService.MeasName.MD_AC_RMS_RT_A:
					case WebServiceDef.LogViewService.MeasName.MD_AC_RMS_ST_A:
					case WebServiceDef.LogViewService.MeasName.MD_AIRGAP:
					case WebServiceDef.LogViewService.MeasName.MD_MF:
					case WebServiceDef.LogViewService.MeasName.MD_RT:
					case WebServiceDef.LogViewService.MeasName.MD_BLADETIP:
					case WebServiceDef.LogViewService.MeasName.MD_AC_RMS_A_12:
						return CategoryEnum.Combined;

					case WebServiceDef.LogViewService.MeasName.MD_LOGIC_FREQ:
						return CategoryEnum.Digital;

					case WebServiceDef.LogViewService.MeasName.MD_GAP_STEP:
					case WebServiceDef.LogViewService.MeasName.MD_RELAY_STATUS:
						return CategoryEnum.Logic;

					case WebServiceDef.LogViewService.MeasName.MD_MACHINE_STATE:
						return CategoryEnum.MachineState;

					default:
						return CategoryEnum.Invalid;
				}
			}
		}

		public bool HasMachineState
		{
			get
			{
				// Because && binds tighter than ||, this reads: MachineState.Instance.None does
				// not report the stored state as none, and either the node line is ONLINE or it is
				// a measured-data line with a non-continuous measurement. Example: with a machine
				// state set, a continuous MEASUREDDATA measurement gives false, while the same
				// measurement on ONLINE gives true.
				return !MachineState.Instance.None(machineState) && (IsOnline || IsCmm && !IsContinuous);
			}
		}

		public bool IsComputed
		{
			get
			{
				return nodeLine == NodeLine.COMPUTED;
			}
		}

		public bool IsOffline
		{
			get
			{
				return nodeLine == NodeLine.OFFLINE;
			}
		}

		public bool IsOnline
		{
			get
			{
				return nodeLine == NodeLine.ONLINE;
			}
		}

		public bool IsDims
		{
			get
			{
				return nodeLine == NodeLine.DMS;
			}
		}

		public bool IsCmm
		{
			get
			{
				// Both MEASUREDDATA and MEASUREDROUTING count here, and HasMachineState depends on
				// this pair.
				return nodeLine == NodeLine.MEASUREDDATA || nodeLine == NodeLine.MEASUREDROUTING;
			}
		}

		public bool IsRelay
		{
			get
			{
				return MeasNameEnum == WebServiceDef.LogViewService.MeasName.MD_RELAY_STATUS;
			}
		}

		public bool IsProfile
		{
			get
			{
				return monExt == WebServiceDef.LogViewService.MonExt.PROFILE;
			}
		}

		public bool IsScalarVsScalar
		{
			get
			{
				return MeasNameEnum == WebServiceDef.LogViewService.MeasName.MD_BODE_FREQ;
			}
		}

		public bool IsCorrelation
		{
			get
			{
				// A wider test than IsScalarVsScalar. Every Bode measurement passes both, and a
				// RESTRICTED_MM extension makes any measurement a correlation as well.
				return MeasNameEnum == WebServiceDef.LogViewService.MeasName.MD_BODE_FREQ || monExt == WebServiceDef.LogViewService.MonExt.RESTRICTED_MM;
			}
		}

		public bool IsRestricted
		{
			get
			{
				return monExt == WebServiceDef.LogViewService.MonExt.RESTRICTED;
			}
		}

		public bool IsMachineState
		{
			get
			{
				return MeasNameEnum == WebServiceDef.LogViewService.MeasName.MD_MACHINE_STATE;
			}
		}

		public bool IsCepstrum
		{
			get
			{
				return MeasNameEnum == WebServiceDef.LogViewService.MeasName.MD_CEPSTRUM;
			}
		}

		public bool IsContinuous
		{
			get
			{
				return continuous;
			}
		}

		/// <summary>
		/// Includes MD_DC_V, MD_DC_G, MD_TEMP, the two RPM inputs and SE_GAPVOLTAGE, which
		/// IsClassic leaves out, but none of the spectrum names.
		/// </summary>
		public bool IsValidScalar
		{
			get
			{
				switch (MeasNameEnum)
				{
					case WebServiceDef.LogViewService.MeasName.MD_DC_V:
					case WebServiceDef.LogViewService.MeasName.MD_AC_V:
					case WebServiceDef.LogViewService.MeasName.MD_ACE_V:
					case WebServiceDef.LogViewService.MeasName.MD_AC_DC_V:
					case WebServiceDef.LogViewService.MeasName.MD_HARM_1_V:
					case WebServiceDef.LogViewService.MeasName.MD_PEAK_V:
					case WebServiceDef.LogViewService.MeasName.MD_HARM_1_A:
					case WebServiceDef.LogViewService.MeasName.MD_PEAK_A:
					case WebServiceDef.LogViewService.MeasName.MD_HARM_1_G:
					case WebServiceDef.LogViewService.MeasName.MD_PEAK_G:
					case WebServiceDef.LogViewService.MeasName.MD_HARM_2_V:
					case WebServiceDef.LogViewService.MeasName.MD_PEAK_TRANS_NORM_V:
					case WebServiceDef.LogViewService.MeasName.MD_HARM_2_A:
					case WebServiceDef.LogViewService.MeasName.MD_PEAK_TRANS_NORM_A:
					case WebServiceDef.LogViewService.MeasName.MD_HARM_2_G:
					case WebServiceDef.LogViewService.MeasName.MD_PEAK_TRANS_NORM_G:
					case WebServiceDef.LogViewService.MeasName.MD_HARM_3_V:
					case WebServiceDef.LogViewService.MeasName.MD_PEAK_US_V:
					case WebServiceDef.LogViewService.MeasName.MD_HARM_3_A:
					case WebServiceDef.LogViewService.MeasName.MD_PEAK_US_A:
					case WebServiceDef.LogViewService.MeasName.MD_HARM_3_G:
					case WebServiceDef.LogViewService.MeasName.MD_PEAK_US_G:
					case WebServiceDef.LogViewService.MeasName.MD_AC_M12_V:
					case WebServiceDef.LogViewService.MeasName.MD_PEAK_M12_V:
					case WebServiceDef.LogViewService.MeasName.MD_AC_TRUE_V:
					case WebServiceDef.LogViewService.MeasName.INST_RPM_1:
					case WebServiceDef.LogViewService.MeasName.MD_AC_RMS_A:
					case WebServiceDef.LogViewService.MeasName.MD_DC_A:
					case WebServiceDef.LogViewService.MeasName.MD_AC_RMS_12_A:
					case WebServiceDef.LogViewService.MeasName.MD_VMETER:
					case WebServiceDef.LogViewService.MeasName.SE_GAPVOLTAGE:
					case WebServiceDef.LogViewService.MeasName.MD_AC_RMS_MF_A:
					case WebServiceDef.LogViewService.MeasName.MD_AC_PEAK_A:
					case WebServiceDef.LogViewService.MeasName.MD_AC_RMS_RT_A:
					case WebServiceDef.LogViewService.MeasName.MD_AC_RMS_ST_A:
					case WebServiceDef.LogViewService.MeasName.INST_RPM_2:
					case WebServiceDef.LogViewService.MeasName.MD_AC_G:
					case WebServiceDef.LogViewService.MeasName.MD_AC_TRUE_A:
					case WebServiceDef.LogViewService.MeasName.MD_TEMP:
					case WebServiceDef.LogViewService.MeasName.MD_AC_TRUE_G:
					case WebServiceDef.LogViewService.MeasName.MD_AC_M12_A:
					case WebServiceDef.LogViewService.MeasName.MD_PEAK_M12_A:
					case WebServiceDef.LogViewService.MeasName.MD_AC_M12_G:
					case WebServiceDef.LogViewService.MeasName.MD_PEAK_M12_G:
					case WebServiceDef.LogViewService.MeasName.MD_DC_G:
					case WebServiceDef.LogViewService.MeasName.MD_AC_PEAK_G:
					case WebServiceDef.LogViewService.MeasName.MD_DC_GAP:
					case WebServiceDef.LogViewService.MeasName.MD_AC_RMS_A_12:
						return true;
				}

				return false;
			}
		}

		/// <summary>
		/// All twelve names here fall in the Magnitude branch of Category: harmonics 1 to 3 and
		/// M12, each in V, A and G forms. This property pairs with IsVectorPhase.
		/// </summary>
		public bool IsVectorMagnitude
		{
			get
			{
				switch (MeasNameEnum)
				{
					case WebServiceDef.LogViewService.MeasName.MD_HARM_1_V:
					case WebServiceDef.LogViewService.MeasName.MD_HARM_1_A:
					case WebServiceDef.LogViewService.MeasName.MD_HARM_1_G:
					case WebServiceDef.LogViewService.MeasName.MD_HARM_2_V:
					case WebServiceDef.LogViewService.MeasName.MD_HARM_2_A:
					case WebServiceDef.LogViewService.MeasName.MD_HARM_2_G:
					case WebServiceDef.LogViewService.MeasName.MD_HARM_3_V:
					case WebServiceDef.LogViewService.MeasName.MD_HARM_3_A:
					case WebServiceDef.LogViewService.MeasName.MD_HARM_3_G:
					case WebServiceDef.LogViewService.MeasName.MD_AC_M12_V:
					case WebServiceDef.LogViewService.MeasName.MD_AC_M12_A:
					case WebServiceDef.LogViewService.MeasName.MD_AC_M12_G:
						return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Lists the same twelve names as the Phase branch of Category, so for now this equals
		/// Category == CategoryEnum.Phase. That equality holds only while both lists are edited
		/// together.
		/// </summary>
		public bool IsVectorPhase
		{
			get
			{
				switch (MeasNameEnum)
				{
					case WebServiceDef.LogViewService.MeasName.MD_PEAK_V:
					case WebServiceDef.LogViewService.MeasName.MD_PEAK_A:
					case WebServiceDef.LogViewService.MeasName.MD_PEAK_G:
					case WebServiceDef.LogViewService.MeasName.MD_PEAK_TRANS_NORM_V:
					case WebServiceDef.LogViewService.MeasName.MD_PEAK_TRANS_NORM_A:
					case WebServiceDef.LogViewService.MeasName.MD_PEAK_TRANS_NORM_G:
					case WebServiceDef.LogViewService.MeasName.MD_PEAK_US_V:
					case WebServiceDef.LogViewService.MeasName.MD_PEAK_US_A:
					case WebServiceDef.LogViewService.MeasName.MD_PEAK_US_G:
					case WebServiceDef.LogViewService.MeasName.MD_PEAK_M12_V:
					case WebServiceDef.LogViewService.MeasName.MD_PEAK_M12_A:
					case WebServiceDef.LogViewService.MeasName.MD_PEAK_M12_G:
						return true;
				}
				return false;
			}
		}

		/// <summary>
		/// True only for the RU and CD spectra, which IsValidSpectrum and IsClassic also include.
		/// </summary>
		public bool IsRuAsCdAsSpectrum
		{
			get
			{
				switch (MeasNameEnum)
				{
					case WebServiceDef.LogViewService.MeasName.MD_RU_SPECTRUM:
					case WebServiceDef.LogViewService.MeasName.MD_CD_SPECTRUM:
						return true;
				}
				return false;
			}
		}

		/// <summary>
		/// MD_CEPSTRUM and MD_DERIVED_SPECTRUM count as spectra here although Category puts them in
		/// Combined; every other name in this list is Magnitude.
		/// </summary>
		public bool IsValidSpectrum
		{
			get
			{
				switch (MeasNameEnum)
				{
					case WebServiceDef.LogViewService.MeasName.MD_RAW_SPECTRUM:
					case WebServiceDef.LogViewService.MeasName.MD_CEPSTRUM:
					case WebServiceDef.LogViewService.MeasName.MD_PEAK_V_SPECTRUM:
					case WebServiceDef.LogViewService.MeasName.MD_FD_RMS_A:
					case WebServiceDef.LogViewService.MeasName.MD_FD_RMS_G:
					case WebServiceDef.LogViewService.MeasName.MD_FD_RMS_V:
					case WebServiceDef.LogViewService.MeasName.MD_RU_SPECTRUM:
					case WebServiceDef.LogViewService.MeasName.MD_CD_SPECTRUM:
					case WebServiceDef.LogViewService.MeasName.MD_DERIVED_SPECTRUM:
						return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Covers the three FD_RMS names, all of which IsValidSpectrum also accepts.
		/// </summary>
		public bool IsCPB
		{
			get
			{
				switch (MeasNameEnum)
				{
					case WebServiceDef.LogViewService.MeasName.MD_FD_RMS_A:
					case WebServiceDef.LogViewService.MeasName.MD_FD_RMS_G:
					case WebServiceDef.LogViewService.MeasName.MD_FD_RMS_V:
						return true;
				}

				return false;
			}
		}

		public bool IsDut
		{
			get
			{
				return MeasNameEnum == WebServiceDef.LogViewService.MeasName.MD_DUT;
			}
		}

		public bool IsSegData
		{
			get
			{
				// Equivalent to IsAirGap || IsBladeTip || IsMF || IsRT, and Category places all
				// four names in Combined.
				return MeasNameEnum == WebServiceDef.LogViewService.MeasName.MD_AIRGAP ||
					MeasNameEnum == WebServiceDef.LogViewService.MeasName.MD_BLADETIP ||
					MeasNameEnum == WebServiceDef.LogViewService.MeasName.MD_MF ||
					MeasNameEnum == WebServiceDef.LogViewService.MeasName.MD_RT;
			}
		}

		public bool IsAirGap
		{
			get
			{
				return MeasNameEnum == WebServiceDef.LogViewService.MeasName.MD_AIRGAP;
			}
		}

		public bool IsBladeTip
		{
			get
			{
				return MeasNameEnum == WebServiceDef.LogViewService.MeasName.MD_BLADETIP;
			}
		}

		public bool IsMF
		{
			get
			{
				return MeasNameEnum == WebServiceDef.LogViewService.MeasName.MD_MF;
			}
		}

		public bool IsRT
		{
			get
			{
				return MeasNameEnum == WebServiceDef.LogViewService.MeasName.MD_RT;
			}
		}

		public bool IsBipolar
		{
			get
			{
				// Defined by exclusion, so anything outside Magnitude counts as bipolar, including
				// names that Category maps to Invalid. Example: MD_PEAK_V (Phase) and MD_VMETER
				// (Invalid) give true, while MD_AC_V (Magnitude) gives false.
				return Category != CategoryEnum.Magnitude;
			}
		}

		public bool IsRpm
		{
			get
			{
				return Category == CategoryEnum.RPM;
			}
		}

		public bool IsDc
		{
			get
			{
				return Category == CategoryEnum.DC;
			}
		}

		public bool IsDigital
		{
			get
			{
				return Category == CategoryEnum.Digital;
			}
		}

		public bool IsLogic
		{
			get
			{
				return Category == CategoryEnum.Logic;
			}
		}

		public override string ToString()
		{
			// MonExt already begins with a slash, so the result reads "label /ext". Each call
			// repeats the text lookups instead of caching them.
			if (MonExt != "")
				return MeasName + " " + MonExt;
			else
				return MeasName;
		}

		/// <summary>
		/// machineState is read only by HasMachineState; the other fields feed the label and
		/// classification properties.
		/// </summary>
		private WebServiceDef.LogViewService.MachineState machineState;
		private MeasName measName;
		private MonExt monExt;
		private NodeLine nodeLine;
		private bool continuous;
	}

	/// <summary>
	/// Wraps a float reading in which exactly -1E+37 marks invalid. default(MeasurementValue) holds
	/// 0 and is therefore valid, so InvalidValue is the way to express a missing reading.
	/// Serialization stores the single float, so the sentinel survives a round trip.
	/// </summary>
	[Serializable()]
	public struct MeasurementValue
	{
		static public MeasurementValue InvalidValue
		{
			get
			{
				// Builds a fresh value holding the sentinel, and all such values compare equal to
				// each other under ==.
				return new MeasurementValue(invalidConstant);
			}
		}

		public static Boolean Equals(MeasurementValue m1, MeasurementValue m2)
		{
			// Compares the raw floats, so two invalid values are equal, while a NaN reading is
			// never equal to anything, itself included.
			return (m1.val == m2.val);
		}
		public static Boolean operator == (MeasurementValue m1, MeasurementValue m2)
		{
			return (m1.val == m2.val);
		}
		public static Boolean operator > (MeasurementValue m1, MeasurementValue m2)
		{
			// An invalid operand on either side returns true, and < does the same. With one
			// invalid side, both a > b and a < b are therefore true, so check Invalid before
			// relying on ordering.
			if (m1.Invalid || m2.Invalid)
			{
				return true;
			}
			return (m1.val > m2.val);
		}
		public static Boolean operator <(MeasurementValue m1, MeasurementValue m2)
		{
			if (m1.Invalid || m2.Invalid)
			{
				return true;
			}
			return (m1.val < m2.val);
		}
		public static Boolean operator != (MeasurementValue m1, MeasurementValue m2)
		{
			return !(m1.val == m2.val);
		}
		public static MeasurementValue Min(MeasurementValue m1, MeasurementValue m2)
		{
			// Invalid operands are skipped. Min(InvalidValue, 3) returns 3 and Min(2, 5) returns
			// 2; if both are invalid, m2 comes back, still invalid.
			if (m1.Invalid)
				return m2;
			if (m2.Invalid)
				return m1;
			return new MeasurementValue(Math.Min(m1.val, m2.val));
		}
		public static MeasurementValue Max(MeasurementValue m1, MeasurementValue m2)
		{
			// Follows the same skipping rule as Min, so folding a series with Max starting from
			// InvalidValue yields the largest valid reading, or InvalidValue if none is valid.
			if (m1.Invalid)
				return m2;
			if (m2.Invalid)
				return m1;
			return new MeasurementValue(Math.Max(m1.val, m2.val));
		}

		public MeasurementValue(float val)
		{
			this.val = val;
		}

		public Boolean Equals(MeasurementValue m)
		{
			return Equals(this, m);
		}

		public override Boolean Equals(Object o)
		{
			// Unboxes without a type test, so a null or a boxed value of another type makes the
			// cast throw instead of returning false.
			return this.Equals((MeasurementValue)o);
		}

		public override int GetHashCode()
		{
			return val.GetHashCode();
		}

		public Boolean Invalid
		{
			get
			{
				// An exact float comparison with the sentinel: a computed value close to -1E+37
				// but not equal to it stays valid.
				return val == invalidConstant;
			}
		}

		public float Value
		{
			get
			{
				return val;
			}
		}

		public override string ToString()
		{
			return ToString(String.Empty, CultureInfo.InvariantCulture);
		}
		public string ToString(string format, IFormatProvider provider)
		{
			// Invalid values print the localized "Plot.InvalidValue.Text" and ignore format and
			// provider. The parameterless overload passes an empty format and the invariant
			// culture, so valid values print the same on every machine.
			if (this.Invalid)
			{
				return TextRepository.Instance.GetText("Plot.InvalidValue.Text");
			}
			else
			{
				return val.ToString(format, provider);
			}
		}

		public static implicit operator float(MeasurementValue m)
		{
			// Exposes the raw number, so in float arithmetic an invalid value becomes -1E+37 with
			// no warning.
			return m.Value;
		}

		private const float invalidConstant = -1E+37F;
		private float val;
	}

    /// <summary>
    /// Tracks whether every added provider reports IsLoaded, and raises Changed on each transition
    /// of that combined flag.
    /// </summary>
    public class ModelLoadChecker
    {
		/// <summary>
		/// Starts not loaded. With no providers the flag stays false, because it is recomputed only
		/// by AddModel or a provider notification.
		/// </summary>
		public ModelLoadChecker()
		{
			isLoaded = false;
			providers = new ArrayList();
		}

        public bool IsLoaded
        {
            get { return isLoaded; }
        }


        public event EventHandler Changed;


        public void AddModel(IProvider provider)
        {
            // Subscribes first, then stores, then recomputes, so the new provider's state counts
            // at once. Example: with two loaded providers IsLoaded is true, and adding an unloaded
            // one turns it false and raises Changed. A provider added twice is registered and
            // stored twice, and nothing removes providers.
            provider.Register(new EventHandler(providerChanged));
            providers.Add(provider);
            checkModelLoadStatus();
        }

        /// <summary>
        /// This is the handler given to each provider's Register. Each time it is invoked, the flag
        /// is recomputed from all providers, not only from the sender.
        /// </summary>
        void providerChanged(object sender, System.EventArgs args)
        {
            checkModelLoadStatus();
        }

        void checkModelLoadStatus()
        {
            // Starts true and ANDs in every provider; once the result is false, && skips reading
            // IsLoaded on the remaining providers.
            bool newLoadStatus = true;
            foreach (IProvider p in providers)
            {
                newLoadStatus = newLoadStatus && p.IsLoaded;
            }
            // Changed fires only when the combined flag actually flips, so repeated notifications
            // that leave it unchanged raise nothing.
            if (newLoadStatus != this.isLoaded)
            {
                this.isLoaded = newLoadStatus;
                Notify();
            }
        }
        void Notify()
        {
            // With no subscribers nothing is raised. Handlers run synchronously on the thread that
            // called AddModel or triggered the provider's notification.
            if (Changed != null)
            {
                Changed(this, EventArgs.Empty);
            }
        }
        private bool isLoaded;
        private ArrayList providers;

    }



}
