/*
 * Wraps a CLLogicExpression as a parameter whose value is the expression's token string. The
 * device side uses postfix text encoded as hex: GetOPCValue builds it from Val, and SetOPCValue
 * decodes it back to infix and flags DEVICEDIFF when the postfix differs from the local postfix.
 * TransferOPCValue then accepts or discards the decoded value and empties it. References, referrer
 * listing and verification are delegated to the expression.
 */
using System;
using System.Xml.Serialization;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.DataModel.Validation;
using NorsaVex.Compass.Setup.XmlTransmitter;


namespace NorsaVex.Compass.Setup.DataModel
{
    [CLXmlNodeName("ExpressionParameter")]
    public class CLExpressionParameter : CLParameterBase, IValues, IVerifiable, IRefer
    {
        /// <summary>
        /// Created in Initialize together with its ListChanged subscription. Val, the database
        /// values, CopyFrom and the XML paths all read or write its token string.
        /// </summary>
        protected CLLogicExpression _Expression;

        /// <summary>
        /// Constructor 
        /// </summary>
        public CLExpressionParameter()
            : base()
        {
            Initialize();
        }

        public CLExpressionParameter(string name)
            : base(name)
        {
            Initialize();
        }

        public CLExpressionParameter(System.Enum name)
            : base(name)
        {
            Initialize();
        }

        private void Initialize()
        {
            // The expression is given this parameter as its owner, and every list change clears
            // the error code and raises the value-changed notification.
            _Expression = new CLLogicExpression(this);
            _Expression.ListChanged += new EventHandler(Expression_ListChanged);
        }

        protected override string DefaultComparerName
        {
            get { return "CLExpressionParameter+" + typeof(ExpressionDeviceComparer).Name; }
        }

        public override string GetXmlName()
        {
            return "ExpressionParameter";
        }

        public CLLogicExpression Expression
        {
            get { return _Expression; }
        }

        public override string ToString()
        {
            return this.Expression.ToString();
        }

        /// <summary>
        /// Replaces each token string found in errMessage with that token's ToString text. An empty
        /// expression returns the message unchanged. Tokens are replaced in order, so text inserted
        /// for one token can be matched by a later one.
        /// </summary>
        public string ConvertErrorMessage(string errMessage)
        {        
            if (this.Expression == null || this.Expression.Count == 0)
                return errMessage;
            for (int i = 0; i < this.Expression.Count; i++)
            {
                if (errMessage.IndexOf(Expression[i].TokenString) >= 0) 
                    errMessage = errMessage.Replace(Expression[i].TokenString, Expression[i].ToString());
            }
            return errMessage;
        }

        //
        // IValues implementation
        //
        public override string Val
        {
            get
            {
                return _Expression.TokenString;
            }
            set
            {
                _Expression.TokenString = value;
                // A new value clears any earlier error, including a device difference.
                this.ErrorCode = EParameterErrors.XMLERR_NONE;
            }
        }

        /// <summary>
        /// Stored exactly as given; SetOPCValue fills it with the infix text decoded from the
        /// device.
        /// </summary>
        public override string OPCVal
        {
            get
            {
                return _OPCVal;
            }
            set
            {
                _OPCVal = value;
            }
        }

        public override string GetOPCValue()
        {
            try
            {
                // We transmit only the postfix expression to OPC (to reduce transmission volume & avoid bracket detection on OPC server)
                return CLConvertPostfix.PostfixToHex(CLConvertPostfix.InfixToPostfix(this.Val));
            }
            catch (BaseException e)
            {
                // On a conversion failure the exception code becomes the error code and nothing is
                // sent.
                ErrorCode = (EParameterErrors)e.Code;
                return string.Empty;
            }
        }

        public override void SetOPCValue(string opcUrl, string opcValue)
        {      
            // Now perform the extraction from OPC HEX value conveniently
            try
            {
                string postfix = CLConvertPostfix.HexToPostfix(opcValue);
                string infix = CLConvertPostfix.PostfixToInfix(postfix);
                this.OPCVal = infix;
                // Comparison is made on postfix forms, so the local infix is converted too. A
                // match clears only a DEVICEDIFF error and leaves other errors in place.
                if (this.OPCCompare)
                {
                    string valuePostfix = CLConvertPostfix.InfixToPostfix(this.Val); ;
                    if (postfix != valuePostfix)
                        this._ErrorCode = EParameterErrors.DEVICEDIFF;
                    else
                    {
                        if (_ErrorCode == EParameterErrors.DEVICEDIFF)
                            _ErrorCode = EParameterErrors.XMLERR_NONE;
                    }
                }
            }
            catch (BaseException e)
            {
                // When decoding fails, the stale device value is emptied and the exception code
                // becomes the error.
                this.OPCVal = string.Empty;
                ErrorCode = (EParameterErrors)e.Code;
            }
        }

        public override void TransferOPCValue(bool accept)
        {
            // "<null>" replaces null only for the log text.
            string oldVal = this.Val ?? "<null>";
            string oldOpc = this._OPCVal ?? "<null>";
            // A device difference is cleared before the decision. Accepting copies the decoded
            // infix into Val, which clears the error again; rejecting keeps Val and clears the
            // error. Either way the device value is emptied afterwards.
            if (_ErrorCode == EParameterErrors.DEVICEDIFF)
                _ErrorCode = EParameterErrors.XMLERR_NONE;
            //
            if (accept)
            {
                // Update Compass with new setting
                this.Val = _OPCVal;
                ShowParameterInfo("TransferOPCValue: old Val '{1}', OPCVal '{2}', new Val '{3}', ErrorCode {4}",
                                  ToString(), oldVal, oldOpc, this.Val, ErrorCode.ToString());
            }
            else
            {
                // Reject the new setting on this one
                ShowParameterInfo("TransferOPCValue: old Val '{1}', OPCVal '{2}' was discarded, ErrorCode {3}",
                                  ToString(), oldVal, oldOpc, ErrorCode.ToString());
                _ErrorCode = EParameterErrors.XMLERR_NONE;
            }

            _OPCVal = "";
        }

        //
        // Database values
        //
        public override string GetDBValue()
        {
            // The database holds the same token string that Val returns.
            return (Expression != null) ? Expression.TokenString : null;
        }
        public override void SetDBValue(string dbValue)
        {
            if (Expression != null)
                Expression.TokenString = dbValue;
        }

        //
        // Commons
        //

        public override void CreateReferences()
        {
            base.CreateReferences();
            _Expression.CreateReferences();
        }
        public override void ReleaseReferences()
        {
            // Released in reverse of CreateReferences: the expression before the base.
            _Expression.ReleaseReferences();
            base.ReleaseReferences();
        }

        public override void ReadCheckedValue(XTCheckedValue xmlElement)
        {
            if (xmlElement == null)
                return;
            base.ReadCheckedValue(xmlElement);
            if (xmlElement.Value != null)
            {
                // Writes the Value attribute straight into the expression, bypassing the Val
                // setter.
                _Expression.TokenString = xmlElement.Value.Value;
            }
        }

        public override void SaveToXml(CLXmlElement element)
        {
            CLXmlElement myNode = null;
            // A new node is appended unless the given element already is a …Parameter node, which
            // prevents nesting one parameter node inside another.
            if (!element.LocalName.EndsWith("Parameter"))
                myNode = element.AppendChild(GetXmlName());
            else
                myNode = element;
            base.SaveToXml(myNode);
        }

        public override void SaveCheckedValue(CLXmlElement myvalue)
        {
            CLXmlElement numeric = myvalue.AppendChild("Value");
            numeric.AppendAttribute("Value", this.Expression.TokenString);
            base.SaveCheckedValueFlags(myvalue);
        }

        public override void CopyFrom(CLMemberBase source)
        {
            // Does nothing when DontCopy is set. A source of another type receives only the base
            // copy.
            if (DontCopy) return;

            CLExpressionParameter right = source as CLExpressionParameter;
            if (right != null)
            {
                this.Expression.TokenString = right.Expression.TokenString;
            }
            base.CopyFrom(source);
        }

        /// <summary>
        /// Returns an error code if the expression is empty.
        /// </summary>
        /// <param name="str">String</param>
        protected override EParameterErrors CheckValue(string str)
        {
            // Only emptiness is tested; str itself is not examined.
            EParameterErrors err = EParameterErrors.XMLERR_NONE;
            if (this.IsEmpty)
            {
                err = EParameterErrors.PARAMERR_EMPTY;
            }
            return err;
        }

        public override XLMessage[] ListReferrer(CLElementBase target)
        {
            return Expression.ListReferrer(target);
        }
        public override bool DropReference(CLElementBase Target)
        {
            // Always reports that no reference was dropped.
            return false;
        }

        /// <summary>
        /// event triggered when the list changed.
        /// </summary>
        private void Expression_ListChanged(object sender, EventArgs e)
        {
            _ErrorCode = EParameterErrors.XMLERR_NONE;
            OnValueChanged();
        }

        public XLMessage[] Verify()
        {
            return Expression.Verify();
        }

        private class ExpressionDeviceComparer : BaseDeviceComparer
        {
            public override ComparisonResult[] GetOpcDifferences(CLParameterBase parameter)
            {
                // Both sides are rendered through CLLogicExpression.ToString, the device text
                // through a temporary expression owned by the same parameter. Each is wrapped in
                // double quotes for the message.
                string capValue = (parameter as CLExpressionParameter).Expression.ToString();
                string opcvalue = parameter.OPCVal;
                capValue = "\"" + capValue + "\"";
                opcvalue = new CLLogicExpression(parameter){TokenString = opcvalue}.ToString();
                opcvalue = "\"" + opcvalue + "\"";
                return new ComparisonResult[] { new ComparisonResult(parameter, GetDefaultMessage(capValue, opcvalue)) };
            }
        }
    }
}
