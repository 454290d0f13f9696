/*
 * Holds a formula as an ordered list of tokens, keeps it in step with its string forms and raises
 * ListChanged after each edit. The TokenString and PathString setters split text on spaces into
 * new tokens, and the getters join the token texts back with single spaces. Validation first
 * checks every token. It then swaps each distinct input or path token for a random capital-letter
 * variable with a random value and has the formula parser evaluate the result. Parser error text
 * is mapped back to the original token text. Both lookup tables are filled during one validation
 * pass and emptied at its end.
 */
using System;
using System.Collections;
using System.Text;
using NorsaVex.Common.Formula;
using NorsaVex.Compass.Setup.DataModel.Validation;

namespace NorsaVex.Compass.Setup.DataModel
{
	/// <summary>
	/// This class is a token list for formula
	/// </summary>
	public class CLFormulaExpression : System.ICloneable, IVerifiable
	{
		//--------------------------------
		// Member Vairiables and Methods
		//--------------------------------

		private bool ignoreEventsWhileLoop;
		private readonly NorsaVex.Common.Formula.FormulaParser parser;
		protected ArrayList _TokenList;
		protected CLParameterBase _Owner;

		/// <summary>
		/// Maps a token's display text to its generated variable name, so a repeated input reuses
		/// one variable.
		/// </summary>
		private readonly Hashtable inputMap = new Hashtable();
		/// <summary>
		/// Maps each generated variable name to the original token text and the numeric value
		/// handed to the parser.
		/// </summary>
		private readonly Hashtable variableMap = new Hashtable();

		private readonly Random rand = new Random();

		public delegate void FormulaValidationError(int line, int col, string msg);

		public event FormulaValidationError OnValidationResult;
		public event EventHandler ListChanged;

		public CLFormulaExpression(CLParameterBase owner)
		{
			_Owner = owner;
			_TokenList = new ArrayList();
			// The parser reads numbers in the UI format, asks ResolveVariable for names it does
			// not know and reports errors through ProvideValidationResult, which is why both
			// tables must be filled before EvaluateToNumeric runs.
			parser = new NorsaVex.Common.Formula.FormulaParser();
			parser.NumberFormat = CLNumberFormatter.UINumberFormat;
			parser.FormulaUnknownVariable = ResolveVariable;
			parser.ErrorOccured += ProvideValidationResult;
		}

		private void OnListChanged()
		{
			if (!ignoreEventsWhileLoop)
			{
				if (ListChanged != null)
				{
					ListChanged(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Returns the random value stored for a generated name, or null when the name was not
		/// generated in the current pass.
		/// </summary>
		private string ResolveVariable(string variable)
		{
			if (variableMap.Contains(variable))
			{
				VariableValuePair variableValuePair = (VariableValuePair)variableMap[variable];
				return variableValuePair.Value;
			}
			return null;
		}

		private void ProvideValidationResult(object sender, ParserErrorEventArgs e)
		{
			FormulaValidationError handler = OnValidationResult;
			if (handler != null)
			{
				string message = e.Error.Message;
				// The error text names the generated variables; each one found is replaced by the
				// token text it stands for, e.g. "QKZD" back to "Temp".
				foreach (string variable in variableMap.Keys)
				{
					if (e.Error.Message.Contains(variable))
					{
						VariableValuePair variableValuePair = (VariableValuePair)variableMap[variable];
						message = message.Replace(variable, variableValuePair.Variable);
					}
				}
				handler(e.Error.Position.Line, e.Error.Position.Column, message);
			}
		}

		public virtual void CreateReferences()
		{
			foreach (object o in _TokenList)
			{
				if (o is CLFormulaToken)
				{
					(o as CLFormulaToken).CreateReferences();
				}
			}
		}

		public virtual void ReleaseReferences()
		{
			foreach (object o in _TokenList)
			{
				if (o is CLFormulaToken)
				{
					(o as CLFormulaToken).ReleaseReferences();
				}
			}
		}

		public void Add(CLFormulaToken token)
		{
			_TokenList.Add(token);
			OnListChanged();
		}

		/// <summary>
		/// An index outside the list, negative or at or beyond Count, appends the token at the end
		/// instead of failing.
		/// </summary>
		public void Insert(int index, CLFormulaToken token)
		{
			if ((index >= 0) && (index < _TokenList.Count))
			{
				_TokenList.Insert(index, token);
			}
			else
			{
				_TokenList.Add(token);
			}

			OnListChanged();
		}

		/// <summary>
		/// Out-of-range indexes are ignored, and then no ListChanged event is raised.
		/// </summary>
		public void Remove(int index)
		{
			if ((index >= 0) && (index < _TokenList.Count))
			{
				_TokenList.RemoveAt(index);
				OnListChanged();
			}
		}

		public void Remove(int startIndex, int length)
		{
			// The whole range must lie inside the list; a zero length at a valid start removes
			// nothing yet still raises ListChanged.
			if ((startIndex >= 0) &&
				(startIndex < _TokenList.Count) &&
				(length + startIndex <= _TokenList.Count) &&
				(length >= 0))
			{
				_TokenList.RemoveRange(startIndex, length);
				OnListChanged();
			}
		}

		public void Replace(int index, CLFormulaToken token)
		{
			if ((index >= 0) && (index < _TokenList.Count))
			{
				_TokenList[index] = token;
				OnListChanged();
			}
		}

		public bool IsTokenType(int index, EFormulaToken type)
		{
			if ((index >= 0) && (index < _TokenList.Count))
			{
				object test = _TokenList[index];
				// Items that are not formula tokens count as a mismatch.
				return (test is CLFormulaToken && (test as CLFormulaToken).TokenType == type);
			}
			return false;
		}

		public CLFormulaToken this[int index]
		{
			get { return _TokenList[index] as CLFormulaToken; }
		}

		public int Count
		{
			get { return _TokenList.Count; }
		}

		public void Clear()
		{
			_TokenList.Clear();
			OnListChanged();
		}

		public ArrayList TokenList
		{
			get { return _TokenList; }
		}

		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();
			foreach (object o in _TokenList)
			{
				if (o is CLFormulaToken)
				{
					if (builder.Length > 0)
					{
						builder.Append(" ");
					}
					builder.Append((o as CLFormulaToken).ToString());
				}
			}
			return builder.ToString();
		}

		public string TokenString
		{
			get
			{
				StringBuilder builder = new StringBuilder();
				foreach (object o in _TokenList)
				{
					if (o is CLFormulaToken)
					{
						if (builder.Length > 0)
						{
							builder.Append(" ");
						}
						builder.Append((o as CLFormulaToken).TokenString);
					}
				}
				return builder.ToString();
			}
			set
			{
				// The flag keeps Clear and the rebuild from raising events, so exactly one
				// ListChanged follows; a null value leaves the list empty and still raises that
				// event.
				ignoreEventsWhileLoop = true;
				Clear();
				if (value != null)
				{
					_TokenList.AddRange(ParseString(value));
				}

				ignoreEventsWhileLoop = false;
				OnListChanged();
			}
		}

		public string PathString
		{
			get
			{
				StringBuilder builder = new StringBuilder();
				foreach (object o in _TokenList)
				{
					if (o is CLFormulaToken)
					{
						if (builder.Length > 0)
						{
							builder.Append(" ");
						}
						builder.Append((o as CLFormulaToken).PathString);
					}
				}
				return builder.ToString();
			}
			// Parsing is shared with TokenString, so path text read from XML goes through the same
			// space-split token construction.
			set { TokenString = value; }
		}

		public CLFormulaToken[] ParseString(string tokenString)
		{
			ArrayList tokens = new ArrayList();
			if ((tokenString != null) && tokenString.Length > 0)
			{
				// Consecutive spaces yield empty parts, which are skipped, so "a  + b" gives three
				// tokens.
				string[] parts = tokenString.Split(" ".ToCharArray());
				foreach (string part in parts)
				{
					if (part.Length > 0)
					{
						CLFormulaToken token = new CLFormulaToken(_Owner, part);
						if (token != null)
							tokens.Add(token);
					}
				}
			}

			return (CLFormulaToken[])tokens.ToArray(typeof(CLFormulaToken));
		}

		/// <summary>
		/// Reorders tokens with an operator stack so operands come before the operators that use
		/// them. Inputs and paths go straight to the output, and a right bracket pops operators
		/// back to its left bracket. Any other token first pops operators of equal or higher
		/// priority. If * has the higher priority, a + b * c becomes a b c * +.
		/// </summary>
		public ArrayList PrefixList
		{
			get
			{
				Stack stack = new Stack();
				// A default token marks the stack bottom; the final drain stops when it reaches a
				// token of type NONE.
				stack.Push(new CLFormulaToken());

				ArrayList result = new ArrayList();
				CLFormulaToken token;
				foreach (CLFormulaToken curr in _TokenList)
				{
					if (curr.TokenType == EFormulaToken.INPUT ||
						curr.TokenType == EFormulaToken.PATH)
					{
						result.Add(curr);
						continue;
					}
					if (curr.TokenType == EFormulaToken.LB)
					{
						stack.Push(curr);
						continue;
					}
					if (curr.TokenType == EFormulaToken.RB)
					{
						token = stack.Pop() as CLFormulaToken;
						while (token.TokenType != EFormulaToken.LB)
						{
							result.Add(token);
							token = stack.Pop() as CLFormulaToken;
						}
						continue;
					}

					while (curr.Priority <= (stack.Peek() as CLFormulaToken).Priority)
					{
						token = stack.Pop() as CLFormulaToken;
						result.Add(token);
					}
					stack.Push(curr);
				}

				while ((stack.Peek() as CLFormulaToken).TokenType != EFormulaToken.NONE)
				{
					token = stack.Pop() as CLFormulaToken;
					result.Add(token);
				}
				return result;
			}
		}

		public object Clone()
		{
			CLFormulaExpression cloneExpression = new CLFormulaExpression(_Owner);
			// ArrayList.Clone copies the list but not the tokens, so both expressions share token
			// objects; event subscribers are not copied.
			cloneExpression._TokenList = _TokenList.Clone() as ArrayList;
			return cloneExpression;
		}

		public string GetValidationError()
		{
			XLMessage[] messages = Verify();

			if (messages == null || messages.Length == 0)
			{
				return null;
			}

			// Messages are joined with blank lines between them, and Trim drops the trailing pair.
			string resultError = string.Empty;
			foreach (XLMessage message in messages)
			{
				resultError += message.MessageString;
				resultError += "\n\n";
			}

			return resultError.Trim();
		}

		#region IVerifiable Members

		public XLMessage[] Verify()
		{
			ArrayList arrayList = new ArrayList();
			ValidateFormula(arrayList);

			if (arrayList.Count > 0)
			{
				return (XLMessage[])arrayList.ToArray(typeof(XLMessage));
			}
			return null;
		}

		/// <summary>
		/// Collects token-level messages, a message when no input or path token exists, and parser
		/// messages; it also raises OnValidationResult for the no-input and runtime cases.
		/// </summary>
		private void ValidateFormula(ArrayList messages)
		{
			if (_TokenList == null || _TokenList.Count == 0)
				return;

			bool hasInput = false;
			bool isFirst = true;
			string formula = string.Empty;
			foreach (object o in _TokenList)
			{
				CLFormulaToken token = o as CLFormulaToken;
				if (token == null)
				{
					continue;
				}

				// Each token is spaced by GetTokenText, so the tokens Temp, + and 3 become "QKZD
				// +  3 " before trimming, with QKZD standing for Temp.
				string formulaToken = PrepareTokenForFormula(token);
				formula += GetTokenText(formulaToken, isFirst);
				isFirst = false;

				if ((token.TokenType == EFormulaToken.INPUT) || (token.TokenType == EFormulaToken.PATH))
				{
					hasInput = true;
				}

				XLMessage[] results = token.Verify();
				if (results != null && results.Length > 0)
				{
					messages.AddRange(results);
				}
			}

			if (!hasInput)
			{
				// The owner's owner must be a CLElementBase, since its FullName is read here.
				string noInputsMessage =
					CLTextRepository.Instance.GetTextFormatString(
						"Validate.Reference.NoInputs", ((_Owner.Owner as CLElementBase).FullName));

				messages.Add(new XLMessage(XTMessageType.Error, noInputsMessage));
				ProvideValidationResult(this,
					new ParserErrorEventArgs(new ParserError {Level = SeverityLevel.Error,
						Position = new Position(0, 0),
						Message = noInputsMessage}));
			}

			formula = formula.Trim();

			if (formula != string.Empty)
			{

				try
				{
					// Only the parse and evaluation matter; the numeric result is discarded, and
					// the random values let the parser evaluate without real input values.
					parser.EvaluateToNumeric(formula);
				}
				catch (FormulaParserRuntimeException e)
				{
					ProvideValidationResult(this,
						new ParserErrorEventArgs(new ParserError {Level = SeverityLevel.Error,
							Position = e.Position,
							Message = e.Description}));

					messages.Add(new XLMessage(XTMessageType.Error, e.Message));
				}
				catch (FormulaParserException e)
				{
					// Other parser errors only add a message and raise no OnValidationResult
					// event.
					messages.Add(new XLMessage(XTMessageType.Error, e.Message));
				}
				catch (Exception e)
				{
					// Any other exception is logged and adds no message.
					ErrorHandler.GetInstance().Error("FormulaExpression.ValidateFormula", e);
				}
				finally
				{
					// Clearing here means each pass generates fresh names and values.
					inputMap.Clear();
					variableMap.Clear();
				}
			}
		}

		private struct VariableValuePair
		{
			public string Variable;
			public string Value;
		}

		public static string GetTokenText(CLFormulaToken token, bool isFirst)
		{
			return GetTokenText(token.ToString(), isFirst);
		}

		/// <summary>
		/// Every token text gets a trailing space and, unless it is first, a leading one, so
		/// neighbours end up two spaces apart.
		/// </summary>
		private static string GetTokenText(string tokenUiString, bool isFirst)
		{
			string result = string.Empty;

			if (!isFirst)
			{
				result += " ";
			}

			result = result + tokenUiString + " ";
			return result;
		}

		private string PrepareTokenForFormula(CLFormulaToken token)
		{
			string result = token.ToString();
			if (token.TokenType == EFormulaToken.INPUT || token.TokenType == EFormulaToken.PATH)
			{
				// Only the first occurrence of a given text creates a variable; the do-while
				// retries until the name is unused in this pass.
				if (!inputMap.Contains(result))
				{
					string variable;
					do
					{
						variable = GetRandomCapitals(result.Length);
					} while (variableMap.Contains(variable));
					VariableValuePair variableValuePair = new VariableValuePair
					{
						Variable = result,
						Value = GenerateRandomVariableValue()
					};
					variableMap.Add(variable, variableValuePair);
					inputMap.Add(result, variable);

					result = variable;
				}
				else
				{
					result = (string)inputMap[result];
				}
			}

			return result;
		}


		private string GetRandomCapitals(int orgLength)
		{
			var sb = new StringBuilder(orgLength);
			for (int i = 0; i < orgLength; i++)
			{
				// NextDouble times 25 stays below 25, so each character lies between A and Y; the
				// name keeps the token text's length.
				char ch = (char)((rand.NextDouble() * 25) + 65);
				sb.Append(ch);
			}
			return sb.ToString();
		}

		private string GenerateRandomVariableValue()
		{
			// The value lies from 0 up to but not including 2 and is written in the parser's own
			// number format so that it reads back consistently.
			return Convert.ToString((rand.NextDouble() * 2), parser.NumberFormat);
		}

		public XLMessage[] ListReferrer(CLElementBase target)
		{
			ArrayList msgs = new ArrayList();

			foreach (object curr in _TokenList)
			{
				CLFormulaToken token = curr as CLFormulaToken;
				if (token == null)
				{
					continue;
				}

				// Only input and path tokens are asked; null is returned when none reports
				// anything.
				if (token.TokenType == EFormulaToken.INPUT || token.TokenType == EFormulaToken.PATH)
				{
					XLMessage[] messages = token.ListReferrer(target);
					if ((messages != null) && (messages.Length > 0))
					{
						msgs.AddRange(messages);
					}
				}
			}

			if (msgs.Count > 0)
			{
				return (XLMessage[])msgs.ToArray(typeof(XLMessage));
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
