/*
 * Holds a numeric setting as a neutral-format string, with optional Min, Max and Quantity strings.
 * Assigning Val, Min, Max or OPCVal passes the text through QuantifyValue, which snaps it to a
 * multiple of the Quantity current at that moment. CheckValue tests the value against whichever
 * limits are set. For channels of an SM-610-A05 module, device values of the Connected1 and
 * Connected2 parameters decide the channel's ChannelTask lookup and carry its accept or reject
 * along. A nested comparer shows device differences in local number format.
 */
using System;
using System.Xml.Serialization;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using System.Diagnostics;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.DataModel
{
    [CLXmlNodeName("DoubleParameter")]
    public class CLDoubleParameter : CLParameterBase, IValues
    {
        /// <summary>
        /// Constructor 
        /// </summary>
        public CLDoubleParameter()
            : base()
        {
            Initialize();
        }

        public CLDoubleParameter(string name)
            : base(name)
        {
            Initialize();
        }

        public CLDoubleParameter(System.Enum name)
            : base(name)
        {
            Initialize();
        }

        private void Initialize()
        {
        }

        /// <summary>
        /// Joins the outer class name and the comparer type name with '+', the separator .NET uses
        /// in the names of nested types.
        /// </summary>
        protected override string DefaultComparerName
        {
            get { return "CLDoubleParameter+" + typeof(DoubleDeviceComparer).Name; }
        }

        public override string GetXmlName()
        {
            return "DoubleParameter";
        }

        /// <summary>
        /// True as soon as either limit is a non-empty string; whether that text parses as a number
        /// is not checked here.
        /// </summary>
        public override bool IsMinMax
        {
            get { return((Min != null && Min.Length > 0) || (Max != null && Max.Length > 0)); }
        }

        public override void SetOPCValue(string opcUrl, string opcValue)
        {
            base.SetOPCValue(opcUrl, opcValue);
            // Either selector changing can alter the derived task, so both names trigger the
            // derivation, and they do so only after the base has stored the device value.
            if (this.Name == "Connected1" || this.Name == "Connected2")
            {
                determineA05ChannelTask();
            }
        }

        public override void TransferOPCValue(bool accept)
        {
            base.TransferOPCValue(accept);
            // Only Connected1 forwards the decision, so when both selectors are transferred,
            // ChannelTask is transferred once.
            if (this.Name == "Connected1")
            {
                transferA05ChannelTask(accept);
            }
        }

        /// <summary>
        /// Min and Max are assigned before Quantity, so they are snapped with the Quantity held
        /// before this call. Val is assigned afterwards, so it uses the newly read Quantity.
        /// </summary>
        public override void ReadCheckedValue(XTCheckedValue xmlElement)
        {
            if (xmlElement == null)
                return;
            if (xmlElement.Numeric != null)
            {
                this.Min = xmlElement.Numeric.Min;
                this.Max = xmlElement.Numeric.Max;
                this.Quantity = xmlElement.Numeric.Quantity;
            }
            if (xmlElement.Value != null)
            {
                this.Val = xmlElement.Value.Value;
            }
            base.ReadCheckedValueFlags(xmlElement);
        }

        /// <summary>
        /// Limits and Quantity are written from their numeric forms in neutral format. An empty
        /// value still produces a Value element with an empty attribute, so that element is present
        /// either way.
        /// </summary>
        public override void SaveCheckedValue(CLXmlElement myvalue)
        {
            CLXmlElement numeric = myvalue.AppendChild("Numeric");
            numeric.AppendAttribute("Min", CLNumberFormatter.ToNeutralString(this.MinD));
            numeric.AppendAttribute("Max", CLNumberFormatter.ToNeutralString(this.MaxD));
            numeric.AppendAttribute("Quantity", CLNumberFormatter.ToNeutralString(this.QuantityD));
            if (Val != null && Val.Length > 0)
            { 
                CLXmlElement value = myvalue.AppendChild("Value");
                value.AppendAttribute("Value", CLNumberFormatter.ToNeutralString(this.D));
            }
            else
            {
                CLXmlElement value = myvalue.AppendChild("Value");
                value.AppendAttribute("Value", "");
            }
            base.SaveCheckedValueFlags(myvalue);
        }

        /// <summary>
        /// CT-16691 Set valid values quantified to Configured Quantity
        /// </summary>
        /// <param name="value"></param>
        public override string Val
        {
            get
            {
                return _Val;
            }
            set
            {
                // Example: with Quantity "0.5", the value "1.3" gives 1.3 / 0.5 = 2.6, which
                // rounds to 3, and 3 × 0.5 = 1.5.
                string val = CLDoubleParameter.QuantifyValue(this.Quantity, value);
                base.Val = val;
            }
        }
        public override string Min
        {
            get
            {
                return _Min;
            }
            set
            {
                base.Min = CLDoubleParameter.QuantifyValue(this.Quantity, value);
            }
        }
        public override string Max
        {
            get
            {
                return _Max;
            }
            set
            {
                base.Max = CLDoubleParameter.QuantifyValue(this.Quantity, value);
            }
        }
        public override string OPCVal
        {
            get
            {
                return _OPCVal;
            }
            set
            {
                base.OPCVal = CLDoubleParameter.QuantifyValue(this.Quantity, value);
            }
        }

        /// <summary>
        /// Return the PLC-ready encoded string of the contained value.
        /// </summary>
        public override string GetOPCValue()
        {
            return Val;
        }

        /// <summary>
        /// Returns valStr unchanged when the quantity is empty, unparsable or zero, or when the
        /// value is empty or unparsable. Math.Round defaults to banker's rounding, so an exact half
        /// step goes to the even step: 1.25 with quantity 0.5 is 2.5 steps, which becomes 2 steps
        /// and yields 1.
        /// </summary>
        public static string QuantifyValue(string qtyStr, string valStr)
        {
            if (string.IsNullOrEmpty(qtyStr))
            { return valStr; }
            double q = 0;
            try { q = CLNumberFormatter.ToNeutralDouble(qtyStr); }
            catch { return valStr; }
            if (q == 0)
            { return valStr; }
            double v = 0;
            if (valStr == null || valStr.Length == 0)
            { return valStr; }
            try { v = CLNumberFormatter.ToNeutralDouble(valStr); }
            catch { return valStr; }
            v = System.Math.Round((v / q)) * q;
            return CLNumberFormatter.ToNeutralString(v);
        }

        /// <summary>
        /// Returns an XML error code depending on plausiblity of str with a certain restriction on Max.
        /// </summary>
        protected override EParameterErrors CheckValue(string str)
        {
            // Errors are decided in order: an empty value first, then a value that fails to parse,
            // then the limits. A limit that fails to parse counts as 0.
            EParameterErrors err = 0;
            double val = 0.0;
            if (this.IsEmpty)
            {
                err = EParameterErrors.PARAMERR_EMPTY;
            }
            if (err == 0)
            {
                try
                {
                    val = CLNumberFormatter.ToNeutralDouble(str);
                }
                catch
                {
                    err = EParameterErrors.PARAM_ERROR;
                }
            }
            if (err == 0)
            {
                double max = 0.0;
                double min = 0.0;
                if (Max != null && Max.Length > 0)
                {
                    try
                    {
                        max = CLNumberFormatter.ToNeutralDouble(Max);
                    }
                    catch
                    {
                        max = 0;
                    }
                }
                if (Min != null && Min.Length > 0)
                {
                    try
                    {
                        min = CLNumberFormatter.ToNeutralDouble(Min);
                    }
                    catch
                    {
                        min = 0;
                    }
                }
                // When both limits come out as 0, whether unset or unparsable, no range test runs,
                // so a range of exactly 0 to 0 is not enforced. Example: with Min "0" and Max
                // "10", the value -1 gives VALUE_TOO_SMALL.
                if (max != 0 || min != 0)
                {
                    if (Max != null && Max.Length > 0 && max < val)
                    {
                        err = EParameterErrors.VALUE_TOO_LARGE;
                    }
                    // This test runs after the Max test, so when Min exceeds Max and the value
                    // lies beyond both, VALUE_TOO_SMALL is the result.
                    if (Min != null && Min.Length > 0 && min > val)
                    {
                        err = EParameterErrors.VALUE_TOO_SMALL;
                    }
                }
            }
            return err;
        }

        /// <summary>
        /// Maps the two selector readings to a task: Connected1 alone gives Process, Connected2
        /// alone gives AirGap, and both give Combined. When both read 0, ChannelTask is left as it
        /// is. Example: "2" and "0" give Process.
        /// </summary>
        private void determineA05ChannelTask()
        {
            // A05 module
            if (!(this._Owner is CLChannel) || !(this._Owner.Owner is CLSMM))
                return;

            if ((this._Owner.Owner as CLSMM).ApplicationId == "SM-610-A05")
            {
                CLChannel parent = this._Owner as CLChannel;
                int connected1 = readA05Selector(parent.ParameterList["Connected1"]);
                int connected2 = readA05Selector(parent.ParameterList["Connected2"]);
                // A negative reading means a selector has no usable device value yet, so the task
                // is only derived once both have one.
                if (connected1 < 0 || connected2 < 0)
                {
                    // Wait for second connection selector
                    return;
                }

                CLLookupParameter channelPurpose = parent.ParameterList["ChannelTask"] as
                                                   CLLookupParameter;
                if (channelPurpose == null)
                    return;
                // "Process","AirGap","Combined",

                if (connected1 > 0 && connected2 == 0)
                    channelPurpose.SetOPCValue(null, "Process");
                else if (connected1 == 0 && connected2 > 0)
                    channelPurpose.SetOPCValue(null, "AirGap");
                else if (connected1 > 0 && connected2 > 0)
                    channelPurpose.SetOPCValue(null, "Combined");
            }
        }

        /// <summary>
        /// Returns -1 for a null or non-double parameter, an empty device value, or text that
        /// int.TryParse rejects, such as "1.5".
        /// </summary>
        private int readA05Selector(CLParameterBase param)
        {
            if (!(param is CLDoubleParameter))
                return -1;
            var value = param.OPCVal;
            if (string.IsNullOrEmpty(value))
                return -1;
            int val = -1;
            if (int.TryParse(value, out val))
                return val;

            return -1;
        }

        /// <summary>
        /// Applies the same A05 conditions as the derivation, then hands the accept or reject
        /// decision to ChannelTask.
        /// </summary>
        private void transferA05ChannelTask(bool accept)
        {
            // A05 module
            if (!(this._Owner is CLChannel) || !(this._Owner.Owner is CLSMM))
                return;

            if ((this._Owner.Owner as CLSMM).ApplicationId == "SM-610-A05")
            {
                CLChannel parent = this._Owner as CLChannel;
                CLLookupParameter channelPurpose = parent.ParameterList["ChannelTask"] as CLLookupParameter;
                if (channelPurpose == null)
                    return;
                channelPurpose.TransferOPCValue(accept);
            }
        }

        /// <summary>
        /// Values that parse as neutral doubles are converted to local number format so the message
        /// shows them as the user sees them. Any other text passes through unchanged.
        /// </summary>
        private class DoubleDeviceComparer : BaseDeviceComparer
        {
            public override ComparisonResult[] GetOpcDifferences(CLParameterBase parameter)
            {
                string valuePresent = parameter.Val;
                string opcValue = parameter.OPCVal;
                if (CLNumberFormatter.IsNeutralDouble(parameter.Val))
                    valuePresent = CLNumberFormatter.NeutralToLocal(parameter.Val);
                if (CLNumberFormatter.IsNeutralDouble(parameter.OPCVal))
                    opcValue = CLNumberFormatter.NeutralToLocal(parameter.OPCVal);
                return new ComparisonResult[]
                           {
                               new ComparisonResult(parameter, GetDefaultMessage(valuePresent, opcValue))
                           };
            }
        }
    }

}
