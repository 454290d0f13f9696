using System;
using System.Collections.Generic;
using System.Collections;
using NorsaVex.Compass.Setup.DataModel.Validation;

namespace NorsaVex.Compass.Setup.DataModel
{
	/// <summary>
	/// This class contains a logic expression (typed with the numeric keypad)
	/// saved as a postfix list.
	/// </summary>
    public class CLLogicExpression : ICloneable, IVerifiable, IRefer
	{
		/// <summary>
		/// Constants used to verify if the expression conforms to the Txxxxx structure
		/// </summary>
		private const int LogicCharCount	= 114;
		/// <summary>
		/// Worked example for the limits: "#3 * ! #5" counts 4 characters (each input, NOT, AND and
		/// OR counts one) and 6 items (an input counts two, an operator one), so at most 140 / 2 =
		/// 70 inputs fit the item limit. Brackets count toward neither.
		/// </summary>
		private const int LogicItemCount	= 140;

		/// <summary>
		/// The token list itself
		/// </summary>
		protected ArrayList _TokenList;

		/// <summary>
		/// The owner of the parameter
		/// </summary>
		protected CLParameterBase _Owner;


		#region Standard properties

		/// <summary>
		/// Retrieve the token list
		/// </summary>
		public ArrayList TokenList
		{
			get { return _TokenList; }
		}

		/// <summary>
		/// Cosntructor
		/// </summary>
		/// <param name="owner"></param>
		public CLLogicExpression(CLParameterBase owner)
		{
			_Owner = owner;
			// The list starts empty; every member is expected to be a CLLogicToken, which the
			// typed accessors and PrefixList rely on.
			_TokenList = new ArrayList();
		}


        /// <summary>
        /// Create the references (channel -> signal)
        /// </summary>
        public virtual void CreateReferences()
        {
            // Only token members are forwarded, so a list that also held other objects would not
            // fail here.
            foreach (object i in _TokenList)
            {
                if (i is CLLogicToken)
                {
                    (i as CLLogicToken).CreateReferences();
                }
            }
        }


        /// <summary>
        /// Release the references (channel -> signal)
        /// </summary>
        public virtual void ReleaseReferences()
        {
            foreach (object i in _TokenList)
            {
                if (i is CLLogicToken)
                {
                    (i as CLLogicToken).ReleaseReferences();
                }
            }
        }






        #endregion


        #region ArrayList like methods

        /// <summary>
		/// Add a token to the token list
		/// </summary>
		/// <param name="token"></param>
		public void Add(CLLogicToken token)
		{
			// add token
			_TokenList.Add(token);

			// fire event
			OnListChanged();
		}

		/// <summary>
		/// Insert a token
		/// </summary>
		/// <param name="index"></param>
		/// <param name="token"></param>
		public void Insert(int index, CLLogicToken token)
		{
			// insert token
			if (index >= 0 && index < _TokenList.Count)
			{
				// An index equal to Count, a negative one or one past the end does not throw; the
				// token is appended instead.
				_TokenList.Insert(index, token);
			}
			else
			{
				_TokenList.Add(token);
			}

			// fire event
			OnListChanged();
		}

		/// <summary>
		/// Remove a token
		/// </summary>
		/// <param name="index"></param>
		public void Remove(int index)
		{
			// An out-of-range index is ignored silently and raises no ListChanged event.
			if (index >= 0 && index < _TokenList.Count)
			{
				_TokenList.RemoveAt(index);

				// fire event
				OnListChanged();
			}
		}

		/// <summary>
		/// Count the number of members in the token list
		/// </summary>
		public int Count
		{
			get { return _TokenList.Count; }
		}

		/// <summary>
		/// Clear the token list
		/// </summary>
		public void Clear()
		{
			_TokenList.Clear();

			// fire event
			OnListChanged();
		}

		#endregion


		#region Return the string representations of the token list

		/// <summary>
		/// Return a readable representation of the logic expression
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// Display form joins the user-facing token texts with single spaces, e.g. "Pump.AH_1 &
			// ! Pump.DL_1". It is not meant to be parsed back.
			string result = "";

			foreach (object o in _TokenList)
			{
				if (o is CLLogicToken)
				{
					result = result + (o as CLLogicToken).ToString() + " ";
				}
			}

			result = result.Trim();

			return result;
		}


		/// <summary>
		/// While true, OnListChanged raises nothing. The TokenString setter uses it so that
		/// rebuilding the list raises at most one event.
		/// </summary>
		private bool ignoreEventsWhileLoop;

		/// <summary>
		/// Return a internal representation of the logic expression
		/// </summary>
		/// <returns></returns>
		public string TokenString
		{
			get
			{
				// Internal form is space separated, e.g. "#3 * ( #5 + #7 )". The setter parses
				// exactly this format.
				string result = "";

				foreach (object o in _TokenList)
				{
					if (o is CLLogicToken)
					{
						result = result + (o as CLLogicToken).TokenString + " ";
					}
				}

				result = result.Trim();
				return result;
			}
			set
			{
				// The comparison has to happen before Clear, because afterwards the getter would
				// return an empty string.
				bool changed = TokenString != value;

				// Without this flag, Clear and every Add would each raise ListChanged while the
				// list is half rebuilt.
				ignoreEventsWhileLoop = true;

				// clear the token list
				Clear();


				// split string
				if (value != null)
				{
					// Repeated spaces give empty pieces, which are skipped. A null value just
					// leaves the list empty.
					foreach (string s in value.Split(" ".ToCharArray()))
					{
						if (s.Length > 0)
						{
							// convert typed string back into token element
							CLLogicToken token = new CLLogicToken(_Owner, s);

							// add token
							if (token != null)
							{
								Add(token);
							}
						}
					}
				}

				// The flag must be reset before the final event, or OnListChanged would drop it.
				ignoreEventsWhileLoop = false;

				// fire event
				if (changed)
				{
					// Setting the same text again raises no event, even though the token objects
					// were replaced.
					OnListChanged();
				}
			}
		}

		#endregion


		/// <summary>
		/// On implicit conversion to array list.
		/// Convert the infix to a postfix command. Return the postfix list
		/// as an array list.
		/// </summary>
		public ArrayList PrefixList
		{
			get
			{

				// Infix to postfix conversion with an operator stack. For example, "#3 + #5 * #7"
				// gives "#3 #5 #7 * +".
				Stack stack = new Stack();

				// push first element on
				stack.Push(new CLLogicToken());

				// result list
				ArrayList result = new ArrayList();

				// help structure for right bracket
				CLLogicToken rb_token = null;





				// iterate through the list
				foreach (CLLogicToken token in _TokenList)
				{
					// handle digits
					if (token.TokenType == ELogicToken.INPUT)
					{
						// add token to the result list
						result.Add(token);
					}

					// handle left bracket
					else if (token.TokenType == ELogicToken.LB)
					{
						// a left bracket is always prepended
						stack.Push(token);
					}

					// handle right bracket
					else if (token.TokenType == ELogicToken.RB)
					{
						// pop left bracket
						rb_token = stack.Pop() as CLLogicToken;

						// first move the lbracket to the output list
						while (rb_token.TokenType != ELogicToken.LB)
						{
							// add token to the list
							result.Add(rb_token);

							// get the next item
							rb_token = stack.Pop() as CLLogicToken;
						}
					}

					// handle bools and operators
					else
					{

						// adjust all elements with higher or equal priority
						while (token.Priority <= (stack.Peek() as CLLogicToken).Priority)
						{
							// move the item to the output list
							rb_token = stack.Pop() as CLLogicToken;

							result.Add(rb_token);
						}

						// put current token on stack
						stack.Push(token);
					}
				}

				// put remaining tokens to output
				while ((stack.Peek() as CLLogicToken).TokenType != ELogicToken.NONE)
				{

					// move the token to the output list
					rb_token = stack.Pop() as CLLogicToken;

					// Operators left on the stack are emitted from the top down, so
					// higher-priority operators come before lower ones.
					result.Add(rb_token);
				}


				return result;
			}
		}



		/// <summary>
		/// Typed indexing
		/// </summary>
		public CLLogicToken this[int index]
		{
			get
			{
				// Throws for an out-of-range index, unlike Remove and Insert, which tolerate one.
				return (_TokenList[index] as CLLogicToken);
			}
		}

		/// <summary>
		/// An OnListChanged event
		/// </summary>
		public event EventHandler ListChanged;

		/// <summary>
		/// Fire the OnListChanged event
		/// </summary>
		private void OnListChanged()
		{
			if (!ignoreEventsWhileLoop && ListChanged != null)
			{
				// The event is raised synchronously on the caller's thread.
				ListChanged(this, EventArgs.Empty);
			}
		}


		/// <summary>
		/// Methods that helps cloning this object
		/// </summary>
		/// <returns></returns>
		public object Clone()
		{

			// create new logic object
            CLLogicExpression expression = new CLLogicExpression(_Owner);


			// copy the token list
			expression._TokenList = _TokenList.Clone() as ArrayList;


			// return the copy
			return expression;
		}

		/// <summary>
		/// Verify object
		/// </summary>
		/// <returns></returns>
		public XLMessage[] Verify()
		{
			ArrayList list = new ArrayList();


			// verify only for channels and SMMs, for which the logic element is defined
			// => exclude global parameters, etc.
			if (_Owner == null || (!(_Owner.Owner is CLChannel) && !(_Owner.Owner is CLSMM)))
			{
				// Null means "nothing to report"; callers have to treat null and an empty array
				// alike.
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

			// verify infix to postfix expression
			try
			{
				// Syntax is checked first. On failure, only this single error is returned and the
				// later length and signal checks are skipped.
				CLConvertPostfix.InfixToPostfix(this.TokenString);
			}
			catch (Exception ex)
			{
				// get help
				string msg = ex.Message;


				// forward UI relevant information and pass it along
				foreach (object nextObject in _TokenList)
				{
					CLLogicToken token = nextObject as CLLogicToken;

					// Internal texts such as "#12" inside the error message are replaced by the
					// signal's display name before it reaches the user.
					if (token != null && msg.IndexOf(token.TokenString) >= 0)
					{
						// internal to external representation
						msg = msg.Replace(token.TokenString, token.ToString());
					}
				}


				XLMessage[] infixMessage = new XLMessage[]
                {
                    new XLMessage(XTMessageType.Error, msg)
                };

				// return XLMessages
				return infixMessage;
			}


			// about the logic expression content
			int logicCharLength		= 0;
			int logicItemLength		= 0;

			foreach (object o in _TokenList)
			{
				CLLogicToken token = o as CLLogicToken;

				if (token != null)
				{
					switch (token.TokenType)
					{
						case ELogicToken.NOT:
						case ELogicToken.AND:
						case ELogicToken.OR:
						{
							logicCharLength++;
							logicItemLength++;
						}
						break;

						case ELogicToken.INPUT:
						{
							logicCharLength++;
							logicItemLength += 2;
						}
						break;
					}
				}
			}


			// Limits are checked only after the syntax check has passed, and a length error hides
			// any per-signal problems.
			if (logicCharLength > LogicCharCount || logicItemLength > LogicItemCount)
			{
				XLMessage[] lengthMessage = new XLMessage[]
                {
                    new XLMessage(XTMessageType.Error, CLTextRepository.Instance.GetText("Validate.Expression.Length"))
                };

				return lengthMessage;
			}


			// About the logic element as a whole (self coyherence)
			foreach (object o in _TokenList)
			{
				CLLogicToken token = o as CLLogicToken;

				if (token != null)
				{
					// Each input is verified on its own, and all their messages are collected,
					// unlike the early returns above.
					if (token.TokenType == ELogicToken.INPUT)
					{
						XLMessage[] res = token.Verify();

						if (res != null && res.Length != 0)
						{
							list.AddRange(res);
						}
					}
				}
			}


			if (list.Count > 0)
			{
				return (XLMessage[])list.ToArray(typeof(XLMessage));
			}

			return null;
		}



        #region IRefer Members
        /// <summary>
        /// Check the tokens
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public XLMessage[] ListReferrer(CLElementBase target)
        {
            ArrayList list = new ArrayList();


            foreach (object o in _TokenList)
            {
                CLLogicToken token = o as CLLogicToken;

                if (token != null)
                {
                    if (token.TokenType == ELogicToken.INPUT)
                    {
                        // Only input tokens can refer to another element; operators and brackets
                        // never produce a message.
                        XLMessage[] res = token.ListReferrer(target);

                        if (res != null && res.Length != 0)
                        {
                            list.AddRange(res);
                        }
                    }
                }
            }


            if (list.Count != 0)
            {
                return (XLMessage[])list.ToArray(typeof(XLMessage));
            }

            return null;
        }

        /// <summary>
        /// Drop a reference
        /// </summary>
        /// <param name="Target"></param>
        /// <returns></returns>
        public bool DropReference(CLElementBase Target)
        {
            // Nothing is ever removed here; false tells the caller that the reference was not
            // dropped.
            return false;
        }

        #endregion IRefer Members



    }
}
