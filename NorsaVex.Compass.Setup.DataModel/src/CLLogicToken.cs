using System;
using NorsaVex.Compass.Setup.DataModel.Validation;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.DataModel
{
	/// <summary>
	/// This class contains a logic element token from user interface
	/// </summary>
    public class CLLogicToken : IVerifiable, IRefer
	{

		#region Standards

		/// <summary>
		/// The owner of the token list
		/// </summary>
		protected CLParameterBase _Owner;

		/// <summary>
		/// For input operators, the relative channel number (LogicIndex)
		/// </summary>
		protected int _LogicIndex;

		/// <summary>
		/// The logic token type
		/// </summary>
		protected ELogicToken _TokenType;

		#endregion


		#region Construction

		/// <summary>
		/// the standard constructor
		/// </summary>
		public CLLogicToken()
		{
			// Used as the bottom-of-stack marker in PrefixList: type NONE, priority 0 and no
			// owner.
			_Owner			= null;
			_LogicIndex		= 0;
			_TokenType		= ELogicToken.NONE;
		}

		/// <summary>
		/// the LogicIndex constructor
		/// </summary>
		/// <param name="logicIndex"></param>
		public CLLogicToken(CLParameterBase owner, int id)
		{
			_Owner			= owner;
			_LogicIndex		= id;
			_TokenType		= ELogicToken.INPUT;

            if (_Owner != null)
            {
                // This runs only for a token created with an owner. The string constructor never
                // calls it, so tokens parsed from text register no references here.
                CreateReferences();
            }
		}

		/// <summary>
		/// The token type constructor
		/// </summary>
		/// <param name="tokentype"></param>
		public CLLogicToken(CLParameterBase owner, ELogicToken tokentype)
		{
			_Owner			= owner;
			_LogicIndex		= 0;
			_TokenType		= tokentype;
		}

		/// <summary>
		/// The string constructor
		/// </summary>
		/// <param name="tokenString"></param>
		public CLLogicToken(CLParameterBase owner, string tokenString)
		{
			_Owner			= owner;
			_LogicIndex		= 0;
			// Only the first character decides the type, so "*x" is read as AND, and an unknown
			// character gives NONE.
			_TokenType		= this.FromChar(tokenString);

			if (_TokenType == ELogicToken.INPUT)
			{
				// remove '#'
				tokenString = tokenString.Substring(1);

				// "#12" gives index 12. Text after "#" that is not a whole number makes
				// Convert.ToInt32 throw, which propagates out of the TokenString setter.
				_LogicIndex = Convert.ToInt32(tokenString);
			}
		}


		#endregion


		#region Token types

		/// <summary>
		/// Return a string from internal representation
		/// </summary>
		public string TokenString
		{
			get
			{
				string result = ToChar();

				if (_TokenType == ELogicToken.INPUT)
				{
					// Only inputs carry their index in the text; operators are a single character,
					// which the string constructor relies on.
					result = result + _LogicIndex.ToString();
				}

				return result;
			}
		}

		/// <summary>
		/// Retrieve the LogicIndex
		/// </summary>
		public int LogicIndex
		{
			get { return _LogicIndex; }
		}
		
		/// <summary>
		/// Retrieve the token type
		/// </summary>
		public ELogicToken TokenType
		{
			get { return _TokenType; }
		}

		/// <summary>
		/// Retrieve the computed priority value
		/// </summary>
		public int Priority
		{
			get
			{
				switch (_TokenType)
				{
					// a not operator (!)
					case ELogicToken.NOT:
					{
						// Higher binds tighter: NOT over AND over OR. NONE returns 0, which keeps
						// the stack marker below every operator.
						return 3;
					}


					// an and operator (*(
					case ELogicToken.AND:
					{
						return 2;
					}


					// an or operator (+)
					case ELogicToken.OR:
					{
						return 1;
					}


					// an input operator (#..)
					case ELogicToken.INPUT:
					{
						return 5;
					}


					// an left bracket operator (()
					case ELogicToken.LB:
					{
						// Bracket and input priorities are above every operator.
						return 8;
					}


					// an right bracket operator ())
					case ELogicToken.RB:
					{
						return 9;
					}


					default:
					{
						return 0;
					}
				}
			}
		}


		#endregion


		#region String and Char conversions

		/// <summary>
		/// Convert a string into a TOKENTYPE
		/// </summary>
		/// <param name="str"></param>
		/// <returns></returns>
		public ELogicToken FromChar(string str)
		{
			if (str.Length < 1)
			{
				return ELogicToken.NONE;
			}

			string s = str.Substring(0, 1);

			// channel
			if (s == "#")
			{
				return ELogicToken.INPUT;
			}

			// not operator
			else if (s == "!")
			{
				return ELogicToken.NOT;
			}

			// and operator
			else if (s == "*")
			{
				return ELogicToken.AND;
			}

			// or operator
			else if (s == "+")
			{
				return ELogicToken.OR;
			}

			// left bracket operator
			else if (s == "(")
			{
				return ELogicToken.LB;
			}

			// right bracket operator
			else if (s == ")")
			{
				return ELogicToken.RB;
			}

			return ELogicToken.NONE;
		}

		/// <summary>
		/// Convert a token type to a string (for technical purposes)
		/// </summary>
		/// <returns></returns>
		private string ToChar()
		{
			switch (_TokenType)
			{
				case ELogicToken.INPUT:
				{
					return "#";
				}


				case ELogicToken.NOT:
				{
					return "!";
				}

				case ELogicToken.AND:
				{
					// The internal AND is "*" while the display form is "&"; likewise OR is "+"
					// internally and "|" on screen.
					return "*";
				}


				case ELogicToken.OR:
				{
					return "+";
				}


				case ELogicToken.LB:
				{
					return "(";
				}


				case ELogicToken.RB:
				{
					return ")";
				}


				default:
				{
					return null;
				}

			}
		}

		
		/// <summary>
		/// Convert a token type to a string (for user interface)
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			switch (_TokenType)
			{
				case ELogicToken.INPUT:
				{
                    // search for the parameter with the correct LogicIndex
                    CLParameterBase p = FindSourceParameter();
                    if (p != null)
                    {
                        // A resolved input shows the parameter's full name. An unresolved one
                        // falls back to the internal "#n" form, so the text stays readable.
                        return p.FullName;
                    }


                    return "#" + _LogicIndex.ToString();
				}

				case ELogicToken.NOT:
				{
					return "!";
				}

				case ELogicToken.AND:
				{
					return "&";
				}

				case ELogicToken.OR:
				{
					return "|";
				}

				case ELogicToken.LB:
				{
					return "(";
				}

				case ELogicToken.RB:
				{
					return ")";
				}

				default:
				{
					return null;
				}

			}
		}

        /// <summary>
        /// Create a reference from source parameter to expression parameter
        /// </summary>
        public virtual void CreateReferences()
        {

        }

        /// <summary>
        /// Release a reference from source parameter to expression parameter
        /// </summary>
        public virtual void ReleaseReferences()
        {

        }


		/// <summary>
		/// Search for the correct signal object using the logicindex as reference.
		/// Use simply the SMM channel ConnectionTab value + LogicIndex for the list search.
		/// </summary>
		/// <returns>the correct global signal</returns>
		public CLParameterBase FindSourceParameter()
		{
			// look for the SMM
			CLSMM smm = null;

			// look in the list of the parent controls
			CLParameterBase res = null;

			// Requires a non-null owner whose Owner is the start of the search. Tokens built with
			// the default constructor must never reach this method.
			CLElementBase control = (_Owner.Owner as CLElementBase);
			
			// Walks up the Owner chain and stops at the nearest CLSMM. If none is found, the
			// result is null.
			while (control != null && smm == null)
			{
				if (control is CLSMM)
				{
					smm = control as CLSMM;
				}
				else
				{
					// step one level upwards
					control = (control.Owner as CLElementBase);
				}
			}


			// found the SMM? Search for the parameter now.
			if (smm != null)
			{
				// The owner must be a CLExpressionParameter; the lookup combines its NodeTab with
				// this token's relative index.
				res = smm.FindParameterByLogicIndex((_Owner as CLExpressionParameter).NodeTab, _LogicIndex);
			}


			// null if never found
			return res;
		}

		#endregion


        #region IVerifiable members


        /// <summary>
        /// For one token, this method will:
        /// - search for the relative signal
        /// - check if the signal is transferred
        /// - check if the measurement is loaded
        /// - check if the channel is enabled
        /// - check if the measurement is enabled
        /// - check if the measurement alarm is enabled (if alarm signal)
        /// - check if the measurement alarm is not already in use (if alamr signal)
        /// </summary>
        /// <returns></returns>
        public XLMessage[] Verify()
        {
            // verify only for channels and SMMs, for which the logic element is defined
            // => exclude global parameters, etc.
            if (_Owner == null || (!(_Owner.Owner is CLChannel) && !(_Owner.Owner is CLSMM)))
            {
                return null;
            }

            // verify only channels, which are visible and active
            if (_Owner.Owner is CLChannel)
            {
                if (!(_Owner.Owner as CLChannel).Active || !(_Owner.Owner as CLChannel).Visible)
                {
                    return null;
                }
            }

            // only verify INPUT tokens
            if (this.TokenType != ELogicToken.INPUT)
            {
                return null;
            }


            // search for the parameter with the correct LogicIndex
            CLParameterBase p = FindSourceParameter();
            if (p == null)
            {
                XLMessage[] notFoundMessage = new XLMessage[]
                {
                    new XLMessage(XTMessageType.Error, String.Format("The signal for Index #{0} can't be found. Please check expression.", this.LogicIndex))
                };

                return notFoundMessage;
            }


            // verify if measurement is transferred
            if (!p.IsTransferred)
            {
                XLMessage[] parameterMissing = new XLMessage[]
                {
                    new XLMessage(XTMessageType.Warning, CLTextRepository.Instance.GetTextFormatString("Validate.Reference.ParameterNotSupported", p.FullName))
                };

                return parameterMissing;
            }


            // first verify the CLChannel extended access (direct signal)
            CLChannel c = (p.Owner.Owner as CLChannel);
            if (c == null)
            {
                // A signal whose owner's owner is not a channel passes without the channel,
                // measurement and alarm checks.
                return null;
            }


            // verify if measurement is loaded
            if (c.ChannelFlags(EChannelFlags.EXTNOTLOADED))
            {
                XLMessage[] measurementNotLoaded = new XLMessage[]
                {
                    new XLMessage(XTMessageType.Warning, CLTextRepository.Instance.GetTextFormatString("Validate.Reference.MeasurementNotLoaded", p.FullName))
                };

                return measurementNotLoaded;
            }


            // verify if source channel is enabled
            if (!c.Active || !c.Visible)
            {
                XLMessage[] sourceChannelDisabled = new XLMessage[]
                {
                    new XLMessage(XTMessageType.Warning, CLTextRepository.Instance.GetTextFormatString("Validate.Reference.ChannelDisabled", p.FullName))
                };

                return sourceChannelDisabled;
            }


            // verify if source measurement is enabled
            if (!(p.Owner as CLPrimaryMeasurement).Active || !(p.Owner as CLPrimaryMeasurement).ResVisible)
            {
                XLMessage[] sourceChannelDisabled = new XLMessage[]
                {
                    new XLMessage(XTMessageType.Warning, CLTextRepository.Instance.GetTextFormatString("Validate.Reference.AlarmSourceDisabled", p.FullName))
                };

                return sourceChannelDisabled;
            }






            CLParameterBase enable = null;

            // which alarm enable parameter to use
            EMeasurementParameterNames id	= EMeasurementParameterNames.AlarmType;
            // The parameter name must be at least 3 characters long, or Substring throws. For
            // example, "AH_2" selects AH_Enable.
            switch (p.Name.Substring(0, 3)) 
            { 
                case "DH_": id		= EMeasurementParameterNames.DH_Enable; break; 
                case "AH_": id		= EMeasurementParameterNames.AH_Enable; break; 
                case "DL_": id		= EMeasurementParameterNames.DL_Enable; break; 
                case "AL_": id		= EMeasurementParameterNames.AL_Enable; break;

                case "TM1": id		= EMeasurementParameterNames.TM1_Enable; break; 
                case "TM2": id		= EMeasurementParameterNames.TM2_Enable; break; 
                case "TM3": id		= EMeasurementParameterNames.TM3_Enable; break; 
                case "TM4": id		= EMeasurementParameterNames.TM4_Enable; break;
                case "TM5": id		= EMeasurementParameterNames.TM5_Enable; break;
            }


            // search for the alarm enable parameter (only if alarm)
            if (id != EMeasurementParameterNames.AlarmType)
            {
                enable = (p.Owner as CLElementBase).ParameterList[id];
            }
                       
            // A switched-off alarm enable is reported with the same text as a disabled
            // measurement.
            if (enable != null && !enable.B)
            {
                XLMessage[] alarmParameterDisabled = new XLMessage[]
                {
                    new XLMessage(XTMessageType.Warning, CLTextRepository.Instance.GetTextFormatString("Validate.Reference.AlarmSourceDisabled", p.FullName))
                };

                return alarmParameterDisabled;
            }


            // verify if 'LogicalExpression' isn't already in use
            if (enable != null && !enable.PropertyLayout.ValueEnabled)
            {
                XLMessage[] alarmParameterAlreadyInUse = new XLMessage[]
                {
                    new XLMessage(XTMessageType.Warning, CLTextRepository.Instance.GetTextFormatString("Validate.Reference.AlarmSourceAlreadyInUse", p.FullName))
                };

                return alarmParameterAlreadyInUse;
            }

            return null;
        }







        #endregion


        #region IRefer Members

        /// <summary>
        /// Check the tokens
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public XLMessage[] ListReferrer(CLElementBase target)
        {
            if (this.TokenType != ELogicToken.INPUT)
            {
                return null;
            }


            // search for the parameter with the correct LogicIndex
            CLParameterBase p = FindSourceParameter();
            if (p == null)
            {
                return null;
            }


            CLElementBase elementbase = (p.Owner as CLElementBase);
            if (elementbase == null)
            {
                return null;
            }


            string information = null;


            // verify if selected element is already in use
            if (elementbase == target)
            {
                information	= "Selected element is used here. Please change formula.";
            }


            // verify if selected element is already in use
            else if ((elementbase.Owner != null) && (elementbase.Owner == target))
            {

                information	= "Selected element is used here. Please change formula.";
            }


            if (information != null && information.Length != 0)
            {
                XLMessage[] alreadyInUse = new XLMessage[]
                {
                    new XLMessage(XTMessageType.Warning, information)
                };

                return alreadyInUse;
            }


            // return the array
            return null;
        }

        /// <summary>
        /// Drop a reference
        /// </summary>
        /// <param name="Target"></param>
        /// <returns></returns>
        public bool DropReference(CLElementBase Target)
        {
            return false;
        }

        #endregion IRefer Members




    }
}
