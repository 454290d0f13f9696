/*
 * Lists parameter names by reading the constant names of parameter enums through Enum.GetNames.
 * The combined methods join several enums in a fixed order: base measurement names before specific
 * ones, and SMM names before channel and primary-measurement names. Each method returns a new
 * array on every call.
 */
using NorsaVex.Compass.Setup.DataModel;
using System;
using System.Collections;

namespace NorsaVex.Compass.Setup.Controller.DatabaseConnection
{
	public class CLParameterNamesProvider
	{
		public CLParameterNamesProvider ()
		{
		}
		
		/// <summary>
		/// The SMM names are all kept. From the channel and primary-measurement lists, any entry
		/// equal to "name" in any letter case is dropped, so only the SMM's name entry remains. No
		/// other duplicates across the enums are removed.
		/// </summary>
		public string[] GetAllParameterNames()
		{
			string[] smmParamNames = GetSMMParameterNames ();
			string[] channelParamNames = GetChannelParameterNames ();
			string[] primMeasNames = GetPrimaryMeasurementParameterNames ();
			System.Collections.ArrayList names = new System.Collections.ArrayList();
			names.AddRange(smmParamNames);
			foreach (string paramName in channelParamNames) if (paramName.ToLower () != "name") names.Add(paramName);
			foreach (string paramName in primMeasNames) if (paramName.ToLower () != "name") names.Add(paramName);
			string[] retArray = new string[names.Count];
			names.CopyTo(retArray);
			return retArray;
		}

		public string[] GetVC6000ParameterNames()
		{
			return GetParameterNames(typeof(EVC6000ParameterNames));
		}

		public string[] GetSMMParameterNames()
		{
			return GetParameterNames(typeof(ESMMParameterNames));
		}

		public string[] GetChannelParameterNames()
		{
			return GetParameterNames(typeof(EChannelParameterNames));
		}

		public string[] GetPrimaryMeasurementParameterNames()
		{
			// General measurement names come first, followed by the names specific to primary
			// measurements.
			string[] measParamNames = GetParameterNames(typeof(EMeasurementParameterNames));
			string[] primParamNames = GetParameterNames(typeof(EPrimaryMeasurementParameterNames));
			System.Collections.ArrayList primMeasNames = new System.Collections.ArrayList();
			primMeasNames.AddRange(measParamNames);
			primMeasNames.AddRange(primParamNames);
			string[] retArray = new string[primMeasNames.Count];
			primMeasNames.CopyTo(retArray);
			return retArray;
		}

		public string[] GetAdaptedMeasurementParameterNames()
		{
			// This has the same layout as the primary list: shared measurement names first, then
			// the adapted-measurement names.
			string[] measParamNames = GetParameterNames(typeof(EMeasurementParameterNames));
			string[] adaptParamNames = GetParameterNames(typeof(EAdaptedMeasurementParameterNames));
			System.Collections.ArrayList primMeasNames = new System.Collections.ArrayList();
			primMeasNames.AddRange(measParamNames);
			primMeasNames.AddRange(adaptParamNames);
			string[] retArray = new string[primMeasNames.Count];
			primMeasNames.CopyTo(retArray);
			return retArray;
		}
		
		public string[] GetCMMParameterNames()
		{
			string[] cmmParamNames = GetParameterNames(typeof(ECMMParameterNames));
			// The names are copied through an ArrayList into a new array with the same contents
			// and order as the enum's names.
			System.Collections.ArrayList cmmNames = new System.Collections.ArrayList();
			cmmNames.AddRange(cmmParamNames);
			string[] retArray = new string[cmmNames.Count];
			cmmNames.CopyTo(retArray);
			return retArray;
		}
		
		private string[] GetParameterNames(System.Type enumType)
		{
			// Enum.GetNames returns the constant names sorted by their underlying values, and
			// throws ArgumentException if the type is not an enum.
			return System.Enum.GetNames(enumType);
		}
	}
}
