/*
 * Sends debug output for setup elements to CompassDebugger and tags each message with the
 * element's FullName, or null when no element is given. The overloads that take a parameter or a
 * rule put its ToString text, or "-" when missing, in front of the caller's format. That text is
 * wrapped in quotes, doubled braces or square brackets so the kind of prefix can be told apart.
 */
using System;

namespace NorsaVex.Compass.Setup.DataModel
{
	public class CLDebugger
	{
		#region Normal version

		public static void ShowDebugInfo(CLElementBase elem)
		{
			ShowDebugInfo(elem, "");
		}
		public static void ShowDebugInfo(CLElementBase elem, string text)
		{
			CompassDebugger.Debug(elem != null ? elem.FullName : null, text);
		}

		public static void ShowDebugInfo(CLElementBase elem, string format, params object[] list)
		{
			CompassDebugger.Debug(elem != null ? elem.FullName : null, format, list);
		}

		public static void ShowDebugInfo(CLElementBase elem, CLParameterBase param, string format, params object[] list)
		{
			string formatPar = "'{0}' {1}";
			string parName = param != null ? param.ToString() : null;
			if (parName == null)
				parName = "-";
			format = String.Format(formatPar, parName, format);
			CompassDebugger.Debug(elem != null ? elem.FullName : null, format, list);
		}

		public static void ShowDebugInfo(CLElementBase elem, SetupRules.XLSetupRule rule, string format, params object[] list)
		{
            // For a rule R, String.Format turns the five braces on each side into "{{R}} text". If
            // Debug formats this again with the list, the doubled braces come out as the literal
            // "{R}".
            string formatPar = "{{{{{0}}}}} {1}";
			string ruleName = rule != null ? rule.ToString() : null;
			if (ruleName == null)
				ruleName = "-";
			format = String.Format(formatPar, ruleName, format);
            CompassDebugger.Debug(elem != null ? elem.FullName : null, format, list);
		}

		public static void ShowDebugInfo(CLElementBase elem, SetupRules.XLBusinessRule rule, string format, params object[] list)
		{
			string formatPar = "[{0}] {1}";
			string ruleName = rule != null ? rule.ToString() : null;
			if (ruleName == null)
				ruleName = "-";
			format = String.Format(formatPar, ruleName, format);
			CompassDebugger.Debug(elem != null ? elem.FullName : null, format, list);
		}

		#endregion Normal version
	}
}
