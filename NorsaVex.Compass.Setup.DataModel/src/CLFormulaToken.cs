/*
 * Represents one token of a stored formula as a token type plus a payload string. A serialized
 * token is parsed with its first character selecting the type ('#' input, '@' path, '$' constant,
 * '&' function, arithmetic operators or brackets) and the rest becoming the payload, and
 * TokenString rebuilds that form. Input tokens hold the local key of a referenced element, which
 * is looked up in the plant reached through the owning parameter. Path tokens are resolved by
 * navigation and, once resolved, rewrite themselves in place into input tokens. Verify and
 * ListReferrer build on that lookup to report broken or affected references.
 */
using System;
using System.Windows.Forms;

namespace NorsaVex.Compass.Setup.DataModel
{
	public class CLFormulaToken : IVerifiable, IRefer
	{
		/// <summary>
		/// Payload without the leading type character: the target's local key for input tokens, and
		/// the number in local format for constants.
		/// </summary>
		private string _TokenString;
		protected CLParameterBase _Owner;
		protected EFormulaToken _TokenType;

		public CLFormulaToken()
		{
			_Owner = null;
			_TokenType = EFormulaToken.NONE;
		}

		public CLFormulaToken(CLParameterBase owner, EFormulaToken tokentype)
		{
			_Owner = owner;
			_TokenType = tokentype;
		}

		/// <summary>
		/// Expects the serialized form, e.g. "$1.5" gives a CONST token whose payload "1.5" is
		/// stored in local number format. An empty string makes Substring(1) throw, so at least the
		/// type character must be present.
		/// </summary>
		public CLFormulaToken(CLParameterBase owner, string tokenString)
		{
			_Owner = owner;
			_TokenType = FromChar(tokenString);
			_TokenString = tokenString.Substring(1);
			if (_TokenType == EFormulaToken.CONST)
				_TokenString = CLNumberFormatter.NeutralToLocal(_TokenString);
		}

		/// <summary>
		/// Builds an input token that points at the target through its local key.
		/// </summary>
		public CLFormulaToken(CLParameterBase owner, CLElementBase target)
		{
			_Owner = owner;
			_TokenType = EFormulaToken.INPUT;
			_TokenString = target.LocalKey;
		}

		/// <summary>
		/// Display text: references show the resolved element's full name, then a dummy
		/// measurement's name from a formula parameter, then the raw serialized form. Constants
		/// show the local-format number without '$', functions keep the '&amp;' prefix, operators
		/// show their symbol and NONE gives null.
		/// </summary>
		public override string ToString()
		{
			string str = ToChar();

			if (TokenType == EFormulaToken.INPUT || TokenType == EFormulaToken.PATH)
			{
				// FindTarget may turn a PATH token into an INPUT token as a side effect.
				CLElementBase target = FindTarget();
				if (target == null && (_Owner is CLFormulaParameter))
				{
					target = (_Owner as CLFormulaParameter).GetDummyMeasurement(_TokenString);
				}
				if (target != null)
				{
					str = target.FullName;
				}
				else
				{
					str = TokenString;
				}
			}
			else if (_TokenType == EFormulaToken.FUNC)
			{
				str = TokenString;
			}
			else if (_TokenType == EFormulaToken.CONST)
			{
				str = _TokenString;
			}
			return str;
		}

		/// <summary>
		/// Serialized form, the inverse of the string constructor: type character plus payload,
		/// with constants turned back into neutral number format. For NONE, ToChar gives null and
		/// only the payload remains.
		/// </summary>
		public string TokenString
		{
			get
			{
				string str = ToChar();

				if (_TokenType == EFormulaToken.CONST)
					str += CLNumberFormatter.LocalToNeutral(_TokenString);
				else
					str += _TokenString;
				return str;
			}
		}

		/// <summary>
		/// Input tokens give a channel-relative path from GetReferencePath; path tokens that could
		/// not be converted keep their serialized form.
		/// </summary>
		public string PathString
		{
			get
			{
				if (_TokenType == EFormulaToken.INPUT)
				{
					return GetReferencePath();
				}
				return TokenString;
			}
		}

		public EFormulaToken TokenType
		{
			get { return _TokenType; }
		}

		/// <summary>
		/// Higher values bind tighter: multiplicative operators and POW 2, ADD and SUB 1,
		/// references 5, brackets 8 and 9. CONST, FUNC and NONE fall through to 0.
		/// </summary>
		public int Priority
		{
			get
			{
				switch (_TokenType)
				{
					case EFormulaToken.MULT:
					case EFormulaToken.DIV:
					case EFormulaToken.MOD:
					case EFormulaToken.POW:
						return 2;

					case EFormulaToken.ADD:
					case EFormulaToken.SUB:
						return 1;

					case EFormulaToken.INPUT:
					case EFormulaToken.PATH:
						return 5;

					case EFormulaToken.LB:
						return 8;

					case EFormulaToken.RB:
						return 9;

					default:
						return 0;
				}
			}
		}

		/// <summary>
		/// Only the first character is examined; an empty string or an unlisted character gives
		/// NONE.
		/// </summary>
		private EFormulaToken FromChar(string str)
		{
			if (str.Length < 1)
				return EFormulaToken.NONE;

			string token = str.Substring(0, 1);
			if (token == "#")
				return EFormulaToken.INPUT;
			if (token == "@")
				return EFormulaToken.PATH;
			if (token == "$")
				return EFormulaToken.CONST;
			if (token == "&")
				return EFormulaToken.FUNC;
			if (token == "+")
				return EFormulaToken.ADD;
			if (token == "-")
				return EFormulaToken.SUB;
			if (token == "*")
				return EFormulaToken.MULT;
			if (token == "/")
				return EFormulaToken.DIV;
			if (token == "%")
				return EFormulaToken.MOD;
			if (token == "^")
				return EFormulaToken.POW;
			if (token == "(")
				return EFormulaToken.LB;
			if (token == ")")
				return EFormulaToken.RB;

			return EFormulaToken.NONE;
		}

		/// <summary>
		/// Inverse of FromChar; NONE and any other unlisted type give null.
		/// </summary>
		private string ToChar()
		{
			switch (_TokenType)
			{
				case EFormulaToken.INPUT:
					return "#";

				case EFormulaToken.PATH:
					return "@";

				case EFormulaToken.CONST:
					return "$";

				case EFormulaToken.FUNC:
					return "&";

				case EFormulaToken.ADD:
					return "+";

				case EFormulaToken.SUB:
					return "-";

				case EFormulaToken.MULT:
					return "*";

				case EFormulaToken.DIV:
					return "/";

				case EFormulaToken.MOD:
					return "%";

				case EFormulaToken.POW:
					return "^";

				case EFormulaToken.LB:
					return "(";

				case EFormulaToken.RB:
					return ")";

				default:
					return null;
			}
		}

		#region IReference Members

		/// <summary>
		/// Resolves path tokens up front so later lookups work on the local key.
		/// </summary>
		public virtual void CreateReferences()
		{
			if (_TokenType == EFormulaToken.PATH)
			{
				TryConvertPath();
			}
		}

		public virtual void ReleaseReferences()
		{
		}

		/// <summary>
		/// Only INPUT tokens, including ones just converted from PATH, resolve to an element. The
		/// result is null when the token has no owner, the owner has no owner, no plant is found,
		/// or no node carries the local key.
		/// </summary>
		public CLElementBase FindTarget()
		{
			if (_TokenType == EFormulaToken.PATH)
			{
				TryConvertPath();
			}

			if (_TokenType != EFormulaToken.INPUT)
				return null;

			CLPlant plant = null;
			CLElementBase target = null;

			if (_Owner != null && _Owner.Owner != null)
			{
				plant = (_Owner.Owner as CLElementBase).Plant;
			}
			if (plant != null)
			{
				target = plant.FindNodeByLocalKey(_TokenString);
			}

			return target;
		}

		protected string GetReferencePath()
		{
			if (TokenType != EFormulaToken.INPUT && TokenType != EFormulaToken.PATH)
				return null;

			CLElementBase target = FindTarget();

			string pathstring = string.Empty;
			// The formula's own channel is expected four owners up: parameter, measurement,
			// machine state, channel, the same chain Verify walks. If any link is missing, this
			// line throws before the explicit exception is reached.
			CLChannel mychn = _Owner.Owner.Owner.Owner as CLChannel;
			if (mychn == null)
				throw new Exception("FormulaToken.GetReferencePath(): No Channel in AdaptedMeasurement");
			while (target != null)
			{
				if (target is CLChannel)
				{
					if (target == mychn)
					{
						pathstring = @"@C" + pathstring;
						break;
					}
					else
					{
						CLMachine mach = (target as CLChannel).Machine;
						// A channel without a machine is written with index 0; otherwise the
						// 1-based position comes from ChannelIndex.
						pathstring = string.Format(@"@M\={0}{1}", mach != null ? mach.ChannelIndex(target) + 1 : 0, pathstring);
						break;
					}
				}
				else if (target is CLPrimaryMeasurement)
				{
					pathstring = string.Format(@"\=8\={0}{1}", target.Index + 1, pathstring);
				}
				else if (target is CLMachineState)
				{
					pathstring = string.Format(@"\.{0}", pathstring);
				}
				else
					pathstring = string.Format(@"\={0}{1}", target.Index + 1, pathstring);
				target = target.Owner as CLElementBase;
			}
			return pathstring;
		}

		/// <summary>
		/// Navigates from the owner using the full serialized string, including '@'. On success
		/// with a non-empty local key, the token becomes INPUT for good, so later calls skip
		/// navigation. Otherwise it stays PATH and FindTarget returns null.
		/// </summary>
		private void TryConvertPath()
		{
			if (_TokenType != EFormulaToken.PATH)
				return;
			CLElementBase target = null;
			if (_Owner != null)
			{
				target = _Owner.Navigate(CLNavigationPath.Parse(_Owner, TokenString)) as CLElementBase;
			}
			if (target != null && !string.IsNullOrEmpty(target.LocalKey))
			{
				_TokenType = EFormulaToken.INPUT;
				_TokenString = target.LocalKey;
			}
		}

		private string GetRelPath(CLParameterBase owner, CLElementBase target)
		{
			if (owner == null || owner.Owner == null || owner.Owner.Owner == null || !(owner.Owner.Owner.Owner is CLChannel) || (owner.Owner.Owner.Owner as CLChannel).Machine == null)
				return null;
			CLMachine mach = (owner.Owner.Owner.Owner as CLChannel).Machine;

			for (int i = 0; i < mach.ElementList.Count; i++)
			{
				CLChannel chn = mach.ElementList[i] as CLChannel;
				if (chn != null)
				{
					foreach (CLPrimaryMeasurement mea in chn.ElementList)
					{
						if (mea != null && mea == target)
						{
							return string.Format(@"M\={0}\={1}", i + 1, mea.Index + 1);
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Returns null when there is nothing to report. That includes non-reference tokens and
		/// formulas whose measurement, channel or machine is inactive or hidden, which are not
		/// checked. Otherwise it returns one error, the first failing check in the order below.
		/// </summary>
		public Validation.XLMessage[] Verify()
		{
			if (TokenType != EFormulaToken.INPUT && TokenType != EFormulaToken.PATH)
				return null;

			if (_Owner == null)
				return null;
			CLMeasurement meas = _Owner.Owner as CLMeasurement;
			if (meas == null || !meas.Active)
				return null;
			CLMachineState state = meas.Owner as CLMachineState;
			if (state == null)
				return null;
			CLChannel chn = state.Owner as CLChannel;
			if (chn == null || !chn.Active || !chn.Visible)
				return null;
			CLMachine mach = chn.Machine;
			if (mach == null || !mach.Active)
				return null;

			CLElementBase target = null;

			target = FindTarget();
			if (target == null || target.Plant == null)
				return new[] { new Validation.XLMessage(Validation.XTMessageType.Error, CLTextRepository.Instance.GetTextFormatString("Validate.Reference.NonexistingMeasurement", ToString())) };

			CLChannel targetchn = null;
			if (target is CLPrimaryMeasurement)
			{
				targetchn = target.Owner as CLChannel;
			}
			else if (target is CLAdaptedMeasurement)
			{
				// An adapted measurement sits under a machine state, so its channel is two owners
				// up.
				targetchn = target.Owner.Owner as CLChannel;
			}
			if (targetchn == null)
				return new[] { new Validation.XLMessage(Validation.XTMessageType.Error, CLTextRepository.Instance.GetTextFormatString("Validate.Reference.NonexistingChannel", ToString())) };
			if (targetchn.ChannelFlags(XmlTransmitter.EChannelFlags.NOTLOADED))
				return new[] { new Validation.XLMessage(Validation.XTMessageType.Error, CLTextRepository.Instance.GetTextFormatString("Validate.Reference.MeasurementNotLoaded", ToString())) };
			if (targetchn.Machine == null || chn.Machine != targetchn.Machine)
				return new[] { new Validation.XLMessage(Validation.XTMessageType.Error, CLTextRepository.Instance.GetTextFormatString("Validate.Reference.DifferentMachine", "Source Channel", ToString())) };
			if (!targetchn.Active || !targetchn.Visible)
				return new[] { new Validation.XLMessage(Validation.XTMessageType.Error, CLTextRepository.Instance.GetTextFormatString("Validate.Reference.ChannelDisabled", ToString())) };

			if (target is CLPrimaryMeasurement)
			{
				CLPrimaryMeasurement targetpm = target as CLPrimaryMeasurement;
				if (!targetpm.Active || !targetpm.ResVisible || !targetpm.HierVisible)
					return new[] { new Validation.XLMessage(Validation.XTMessageType.Error, CLTextRepository.Instance.GetTextFormatString("Validate.Reference.MeasurementDisabled", "primary measurement", targetpm.FullName)) };
			}

			if (target is CLAdaptedMeasurement)
			{
				CLAdaptedMeasurement targetam = target as CLAdaptedMeasurement;
				// The referenced adapted measurement must belong to a machine state with the same
				// index as the formula's own.
				if ((targetam.Owner as CLMachineState).MachineStateIndex != state.MachineStateIndex)
					return new[] { new Validation.XLMessage(Validation.XTMessageType.Error, CLTextRepository.Instance.GetTextFormatString("Validate.Reference.DifferentMachineState", "adapted measurement", targetam.FullName)) };
				if (!targetam.Active || !targetam.Visible)
					return new[] { new Validation.XLMessage(Validation.XTMessageType.Error, CLTextRepository.Instance.GetTextFormatString("Validate.Reference.MeasurementDisabled", "adapted measurement", targetam.FullName)) };
				// Only quantity, counter and peak-deviation adapted measurements may be
				// referenced.
				if (targetam.MeasurementKind != XmlTransmitter.EMeasurementKind.QUANTITY &&
					targetam.MeasurementKind != XmlTransmitter.EMeasurementKind.COUNTER &&
					targetam.MeasurementKind != XmlTransmitter.EMeasurementKind.PEAKDEVIATION)
					return new[] { new Validation.XLMessage(Validation.XTMessageType.Error, CLTextRepository.Instance.GetTextFormatString("Validate.Reference.InvalidKind", "measurement", targetam.FullName)) };
			}

			return null;
		}

		/// <summary>
		/// Warns when the given element is this token's target or the target's direct owner, e.g.
		/// the channel holding a referenced primary measurement. In every other case it returns
		/// null.
		/// </summary>
		public Validation.XLMessage[] ListReferrer(CLElementBase target)
		{
			if (TokenType != EFormulaToken.INPUT && TokenType != EFormulaToken.PATH)
				return null;

			CLElementBase myTarget = FindTarget();
			if (myTarget == null || myTarget.Plant == null)
				return null;

			string warning = null;

			if (myTarget == target)
			{
				warning = "Selected Element is used here. Please change Formula.";
			}
			else if (myTarget.Owner != null && myTarget.Owner == target)
			{
				warning = "Selected Element is used here. Please change Formula.";
			}

			if (warning != null && warning.Length > 0)
			{
				return new[] { new Validation.XLMessage(Validation.XTMessageType.Warning, warning) };
			}
			return null;
		}

		public bool DropReference(CLElementBase Target)
		{
			return false;
		}
		#endregion
	}
}
