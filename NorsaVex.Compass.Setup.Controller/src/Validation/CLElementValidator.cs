/*
 * Checks a setup element against a formula-based validation rule and collects an error entry for
 * each condition that fails. Each validator owns one FormulaInterpreter. When a formula names
 * something the interpreter cannot resolve, OnFormulaUnknownParameter answers with text taken from
 * a parameter reached from the element, or from a property of the element itself. Validate stores
 * the current rule in _Validation before evaluating, so log messages from the callback and from
 * IsFormulaOK can name its ID.
 */
namespace NorsaVex.Compass.Setup.Controller.Validation {

    using System;
    using System.Collections;
    using System.Text.RegularExpressions;

    using NorsaVex.Compass.Setup.DataModel;
    using NorsaVex.Compass.Setup.DataModel.SetupRules;
    using NorsaVex.Compass.Setup.DataModel.Validation;
    using NorsaVex.Common.Formula;

    using log4net;

    public class CLElementValidator {
        protected static readonly ILog _log = LogManager.GetLogger("Validator");

        private CLElementBase _Element;
        private FormulaInterpreter _Interpreter;

        /// <summary>
        /// Reused across calls: Validate clears it first, and the array it returns is a separate
        /// copy, so a later call does not change an earlier result.
        /// </summary>
        public ArrayList _ErrorList;
        protected XLValidation _Validation;

        /// <summary>
        /// The greedy first group takes everything up to the last dot, and the second group takes
        /// the rest, which may hold no dot or backslash: "Motor.Speed.Val" gives "Motor.Speed" and
        /// "Val". A name without a dot does not match.
        /// </summary>
        private static Regex _SplittRegex = new Regex("^(.*)\\.([^.\\\\]*)$", RegexOptions.Compiled);                        // parameter.property

        public CLElementValidator(CLElementBase element) {
            _Element = element;
            _ErrorList = new ArrayList();

            _Interpreter = new FormulaInterpreter();
            _Interpreter.FormulaUnknownParameter += OnFormulaUnknownParameter;
            _Interpreter.CurrentNumberFormat = CLNumberFormatter.NeutralNumberFormat;
        }

        /// <summary>
        /// Returns an empty array without checking any condition when a non-empty precondition is
        /// not met or the rule has no condition set. A precondition that throws counts as not met.
        /// Otherwise it returns one entry per condition that is false or fails to evaluate.
        /// </summary>
        internal ValidationErrorEntry[] Validate(XLValidation vali) {
            _ErrorList.Clear();
            _Validation = vali;

            if (vali.Precondition != null && vali.Precondition.Formula != null && vali.Precondition.Formula.Length > 0 && !IsFormulaOK(vali.Precondition.Formula))
                return new ValidationErrorEntry[] { };

            if (vali.ConditionSet == null)
                return new ValidationErrorEntry[] { };

            foreach (var condition in vali.ConditionSet.Condition)
                if (!IsFormulaOK(condition.Formula))
                    _ErrorList.Add(new ValidationErrorEntry(_Element, condition.Message));

            return (ValidationErrorEntry[])_ErrorList.ToArray(typeof(ValidationErrorEntry));
        }

        /// <summary>
        /// Evaluation errors are logged with the rule ID and the formula and reported as false, so
        /// a condition that throws yields an error entry. FormulaException goes to the debug log
        /// and any other exception to the error log.
        /// </summary>
        private bool IsFormulaOK(string formula) {
            try {
                return _Interpreter.ComputeExpression(formula);
            }
            catch (FormulaException e) {
                NorsaVex.Compass.ErrorHandler.GetInstance().Debug(String.Format("FormulaException in {0} for '{1}'", _Validation.ID, formula), e);
            }
            catch (Exception e) {
                NorsaVex.Compass.ErrorHandler.GetInstance().Error(String.Format("Exception in {0} for '{1}'", _Validation.ID, formula), e);
            }
            return false;
        }

        /// <summary>
        /// When the name has a non-empty part before the last dot, that part is parsed as a
        /// navigation path from the element, and the rest selects what to read from the parameter
        /// found there. A name like ".Active" reads the element's own property. Anything left
        /// unresolved is logged and answered with "0".
        /// </summary>
        private string OnFormulaUnknownParameter(string unknownParameter) {
            string parameter = null, property = null;
            string result = null;

            ESplitResult er = SplitVariable(unknownParameter, out parameter, out property);
            if ((er & ESplitResult.Parameter) == ESplitResult.Parameter) {
                // Navigation that ends on something other than a parameter gives null here, which
                // still lets the "Exists" property answer "False".
                CLParameterBase parameterBase = _Element.Navigate(CLNavigationPath.Parse(_Element, parameter)) as CLParameterBase;
                result = GetParameterValue(parameterBase, property);
            }
            else if ((er & ESplitResult.Property) == ESplitResult.Property) {
                result = GetElementValue(_Element, property);
            }
            if (result == null) {
                _log.Warn(String.Format("Unknown Property '{0}' in '{1}' for '{2}'", unknownParameter, (_Validation != null) ? _Validation.ID : "<unknown>", _Element.FullName));
                return "0";
            }
            return result;
        }

        /// <summary>
        /// Returns flags for the non-empty parts. "Motor.Unit" sets both, ".Active" sets only
        /// Property, and "Motor." sets only Parameter with an empty property. A name with no dot
        /// becomes the whole parameter, with the property left null.
        /// </summary>
        private ESplitResult SplitVariable(string variable, out string parameter, out string property) {
            ESplitResult result = 0;
            property = null;
            Match m = _SplittRegex.Match(variable);
            if (m.Success && m.Groups.Count == 3) {
                parameter = m.Groups[1].ToString();
                if (parameter != null && parameter.Length != 0)
                    result |= ESplitResult.Parameter;
                property = m.Groups[2].ToString();
                if (property != null && property.Length != 0)
                    result |= ESplitResult.Property;
            }
            else {
                parameter = variable;
                result = ESplitResult.Parameter;
            }
            return result;
        }

        /// <summary>
        /// Values are rendered with ToString, so booleans come back as "True" or "False". Names
        /// tied to a subtype answer null for other element types, and an unknown name is logged as
        /// an error and answers null.
        /// </summary>
        private string GetElementValue(CLElementBase element, string propName) {
            if (element == null)
                return null;

            switch (propName) {
                case "Active":
                    return element.Active.ToString();
                case "Visible":
                    return (element is CLChannel) ? ((CLChannel)element).Visible.ToString() : null;
                case "ChannelType":
                    return (element is CLChannel) ? ((CLChannel)element).ChannelType.ToString() : null;
                case "MeasurementType":
                    return
                        (element is CLPrimaryMeasurement) ? ((CLPrimaryMeasurement)element).MeasurementType.ToString() :
                        (element is CLAdaptedMeasurement) ? ((CLAdaptedMeasurement)element).MeasurementType.ToString() : null;
                case "HierVisible":
                    return (element is CLPrimaryMeasurement) ? ((CLPrimaryMeasurement)element).HierVisible.ToString() : null;
                case "ResVisible":
                    return (element is CLPrimaryMeasurement) ? ((CLPrimaryMeasurement)element).ResVisible.ToString() : null;
                case "MachinePartVisible":
                    return GetMachinePartVisible(element);
                case "IsDefault":
                    return element.IsDefault.ToString();
            }
            _log.Error("Unknown property name: " + propName);
            return null;
        }

        /// <summary>
        /// Takes the channel itself, or the channel that owns a primary measurement, and reports
        /// whether that channel has a machine assigned.
        /// </summary>
        private string GetMachinePartVisible(CLElementBase element) {
            CLChannel channel = null;
            if (element is CLPrimaryMeasurement)
                channel = ((CLPrimaryMeasurement)element).Owner as CLChannel;
            else if (element is CLChannel)
                channel = element as CLChannel;
            if (channel == null) {
                _log.Error("'MachinePartVisible' is only used for channels or primary measurements");
                return null;
            }
            return (channel.Machine != null).ToString();
        }

        /// <summary>
        /// "Exists" is answered before the null check, so it works for paths that found no
        /// parameter. Any other name outside the switch, including the empty or null one
        /// SplitVariable gives for "Speed." or "Speed", falls back to LookupId for lookup
        /// parameters, with a warning, and to Val for all others.
        /// </summary>
        private string GetParameterValue(CLParameterBase parameter, string propName) {
            if (propName == "Exists")
                return (parameter != null) ? "True" : "False";

            if (parameter == null)
                return null;

            switch (propName) {
                case "Val":
                    return parameter.Val;
                case "Unit":
                    return parameter.Unit;
                case "LookupName":
                    return (parameter is CLLookupParameter) ? (parameter as CLLookupParameter).LookupName : null;
                case "LookupId":
                    if (parameter is CLLookupParameter)
                        return (parameter as CLLookupParameter).LookupId;
                    if (parameter is CLChannelTaskReferenceParameter)
                        return (parameter as CLChannelTaskReferenceParameter).LookupId;
                    return null;
                case "Min":
                    return parameter.Min;
                case "Max":
                    return parameter.Max;
                case "Enabled":
                    return parameter.IsEnabled.ToString();
                case "ErrorCode":
                    return parameter.ErrorCode.ToString();
                case "BlockName":
                    return parameter.BlockName;
                case "Supported":
                    return parameter.IsTransferred.ToString();
            }
            if (parameter is CLLookupParameter) {
                _log.Warn(String.Format("Using default Property for '{0}' in '{1}' for '{2}'", parameter.Name, (_Validation != null) ? _Validation.ID : "<unknown>", _Element.FullName));
                return (parameter as CLLookupParameter).LookupId;
            }
            return parameter.Val;
        }
    }

    internal class ValidationErrorEntry {
        public CLElementBase Element;
        public XLMessage Message;

        public ValidationErrorEntry(CLElementBase element, XLMessage message) {
            Element = element;
            Message = message;
        }
    }
}
