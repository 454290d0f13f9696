/*
 * Converts boolean expressions over numbered operands among three forms: a compact string with one
 * character per token, a space-separated postfix string with operands written as '#n', and a
 * space-separated infix string with parentheses. HexToPostfix and PostfixToHex map tokens one to
 * one in either direction. InfixToPostfix runs an operator-stack conversion driven by the rank
 * constants and checks each pair of adjacent tokens through checkInfixSyntax, which also tracks
 * parenthesis depth. PostfixToInfix reads postfix tokens from right to left into a binary
 * CLTokenNode tree via parsePostfixTree, folding each '!' into the node that follows it, then
 * prints the tree in order with traversePostfixTreeToOutput.
 */
using System.Collections;
using System.Text;

namespace NorsaVex.Compass.Setup.DataModel
{
	/// <summary>
	/// Converts between human and machine readable expressions of a PCL function
	/// </summary>
	public class CLConvertPostfix
	{
		// Interface //////////////////////////////////////////////////////////////////////////////////
		public static string HexToPostfix(string hex)
		{
			// Each character of the input is one token, and an operand is the character's own
			// code; for example the three characters with codes 5, 7 and COpAnd become "#5 #7 *".
			if (hex == null || hex.Length <= 0) return string.Empty;

			int iLen = hex.Length;
			StringBuilder sb = new StringBuilder(200);
			char[] charAr = hex.ToCharArray();
			for (int i=0; i<iLen; i++)
			{
				switch (charAr[i])
				{
				case COpAnd: sb.Append("* "); break;
				case COpOr: sb.Append("+ "); break;
				case COpNot: sb.Append("! "); break;
				default:
					int idxRaw = charAr[i];
					// Any character that is not one of the three operator characters must have a
					// code within IMinOpValue..IMaxOpValue, otherwise the whole conversion throws.
					if (idxRaw < IMinOpValue || idxRaw > IMaxOpValue)
					{
						throw new BaseException(null, (int)ErrorCodes.eParameterOutOfRange, string.Format ("Operand '{0}' out of data domain", idxRaw));
					}

					sb.AppendFormat ("#{0} ", idxRaw);
					break;
				}
			}

			if (sb.Length > 0) sb.Length = sb.Length - 1;  // remove last space
			return sb.ToString();
		}

		/// <summary>
		/// Inverse of HexToPostfix: splits on single spaces, maps "*", "+" and "!" to their
		/// operator characters and turns every other token into the character whose code follows
		/// its first character, so "#5 #7 *" yields the codes 5, 7 and then COpAnd.
		/// </summary>
		public static string PostfixToHex(string postfix)
		{
			if (postfix == null || postfix.Length <= 0) return string.Empty;

			StringBuilder sb = new StringBuilder(200);
			string[] tokenAr = postfix.Split (' ');
			int iLen = tokenAr.Length;
			string token;
			char c;
			for (int i=0; i<iLen; i++)
			{
				token = tokenAr[i];
				switch (token)
				{
				case "*": sb.Append (COpAnd); break;
				case "+": sb.Append (COpOr); break;
				case "!": sb.Append (COpNot); break;
				default:
					// Drops the first character, the '#' that HexToPostfix writes; an empty token,
					// as two adjacent spaces produce, makes Substring throw, and a non-numeric
					// remainder makes int.Parse throw.
					token = token.Substring (1);
					c = (char) int.Parse(token);
					sb.Append (c);
					break;
				}
			}

			token = sb.ToString();
			return token;
		}

		/// <summary>
		/// Terms go straight to the output, while operators wait on a stack until a later operator
		/// of lower or equal rank, a ')' or the end of input flushes them; for example "a * ( b + c
		/// )" becomes "a b c + *" and "! a + b" becomes "a ! b +". Tokens are split on single
		/// spaces, so "a*b" is read as one term.
		/// </summary>
		public static string InfixToPostfix(string infix)
		{
			if (infix == null || infix.Length <= 0) return string.Empty;

			StringBuilder sb = new StringBuilder(200);
			Stack opStack = new Stack();
			// prevOp starts as Begin so checkInfixSyntax can reject an operator or ')' as the
			// first token; nParOpen is the running count of unclosed '('.
			Op prevOp = Op.Begin;
			int nParOpen = 0;

			CLToken tok;
			string[] tokenAr = infix.Split (' ');
			int i, iLen = tokenAr.Length;
			for (i=0; i<iLen; i++)
			{
				string token = tokenAr[i];
				switch (token)
				{
				case "*":
					// Pending '!' are flushed first because they bind tightest, then earlier '*'
					// so that "a * b * c" groups from the left; a '+' or '(' lower on the stack
					// stops the flush.
					nParOpen = checkInfixSyntax (prevOp, Op.And, nParOpen, tokenAr[i]);
					appendAllOperatorsEqual (sb, opStack, IRank4);
					appendAllOperatorsEqual (sb, opStack, IRank2);
					tok = new CLToken (tokenAr[i], Op.And, IRank2);
					opStack.Push (tok);
					prevOp = Op.And;
					continue;
				case "!":
					// '!' is a prefix operator, so it flushes nothing; it is emitted after its
					// operand when a later binary operator, a ')' or the end of input pops it.
					nParOpen = checkInfixSyntax (prevOp, Op.Not, nParOpen, tokenAr[i]);
					tok = new CLToken (tokenAr[i], Op.Not, IRank4);
					opStack.Push (tok);
					prevOp = Op.Not;
					continue;
				case "+":
					// '+' flushes pending '!', then every '*' and '+' down to the nearest '(' or
					// '!'. It is pushed with IRank1, below '*', so a later '*' stacks on top of
					// it, while appendOperatorsNotHigher(IRank2) still pops it on the next '+'.
					nParOpen = checkInfixSyntax (prevOp, Op.Or, nParOpen, tokenAr[i]);
					appendAllOperatorsEqual (sb, opStack, IRank4);
					appendOperatorsNotHigher (sb, opStack, IRank2);
					tok = new CLToken (tokenAr[i], Op.Or, IRank1);
					opStack.Push (tok);
					prevOp = Op.Or;
					continue;
				case "(":
					nParOpen = checkInfixSyntax (prevOp, Op.ParOp, nParOpen, tokenAr[i]);
					// '(' gets IRank3, above '*' and '+', so the rank-2 flushes stop at it and it
					// stays on the stack until its ')'.
					tok = new CLToken (tokenAr[i], Op.ParOp, IRank3);
					opStack.Push (tok);
					prevOp = Op.ParOp;
					continue;
				case ")":
					nParOpen = checkInfixSyntax (prevOp, Op.ParCl, nParOpen, tokenAr[i]);
					// Closes a group: flushes pending '!', then every '*' and '+' inside it, drops
					// the '(' and finally flushes any '!' that stood before the '(', so "! ( a + b
					// )" becomes "a b + !".
					appendAllOperatorsEqual (sb, opStack, IRank4);
					appendOperatorsNotHigher (sb, opStack, IRank2);
					ignoreOperatorParOp (opStack);
					appendAllOperatorsEqual (sb, opStack, IRank4);
					prevOp = Op.ParCl;
					continue;
				}

				// default
				nParOpen = checkInfixSyntax (prevOp, Op.Term, nParOpen, tokenAr[i]);
				sb.AppendFormat("{0} ", tokenAr[i]);
				prevOp = Op.Term;
			}
			// End as the current state accepts only a term or ')' as the last token; i equals iLen
			// here and Split returns at least one element, so tokenAr[i-1] is the last token.
			nParOpen = checkInfixSyntax (Op.End, prevOp, nParOpen, tokenAr[i-1]);
			if (nParOpen != 0)
				throw new BaseException(null, (int)ErrorCodes.eInvalidFormat, "Infix parentheses mismatch");

			// output rest of stack
			appendOperatorsHigher (sb, opStack, IRank0);

			// delete last space
			if (sb.Length > 0) sb.Length = sb.Length - 1;

			return sb.ToString();
		}

		/// <summary>
		/// Tokens are read from the end, so each operator is met before its operands and its right
		/// operand before its left. '!' follows its operand in postfix, so it is met first and
		/// parked on minStack until the operand's node exists. For example "a b c + *" gives the
		/// tree * (a, + (b, c)) and the output "a * ( b + c )".
		/// </summary>
		public static string PostfixToInfix(string postfix)
		{
			if (postfix == null || postfix.Length <= 0) return string.Empty;

			string[] tokenAr = postfix.Split (' ');

			// buildup recursive token tree
			int idx = tokenAr.Length - 1;
			// Only binary operators are counted, and '!' counts as neither operator nor term, so a
			// well-formed input has exactly one more term than operators.
			int nOperators = 0;     // OR + and
			int nTerms = 0;
			CLTokenNode newNode = null;
			CLTokenNode node = null;
			Stack minStack = new Stack();	// for later parsing of '!' to parentheses

			// trivial cases
			if (tokenAr.Length == 0 || tokenAr[0].Length <= 0) return string.Empty;
			// A single token is returned unchanged, without any check.
			if (tokenAr.Length == 1)
				return tokenAr[0];

			CLToken tok;
			while (idx >= 0)
			{
				string token = tokenAr[idx];
				switch (token)
				{
				case "*":
					node = new CLTokenNode (string.Format("{0} ", tokenAr[idx--]), Op.And, IRank2, null);
					// parsePostfixTree consumes this operator's operands, advancing idx and adding
					// nested operators to nOperators; the '!' tokens read before this operator are
					// then applied to it.
					nTerms += parsePostfixTree (node, tokenAr, ref idx, ref nOperators, ref newNode);
					popAllMinus (node, minStack);
					nOperators++;
					break;
				case "+":
					node = new CLTokenNode (string.Format("{0} ", tokenAr[idx--]), Op.Or, IRank1, null);
					nTerms += parsePostfixTree (node, tokenAr, ref idx, ref nOperators, ref newNode);
					popAllMinus (node, minStack);
					nOperators++;
					break;
				case "!":
					tok = new CLToken (tokenAr[idx--], Op.Not, IRank4);
					minStack.Push (tok);
					break;
				default:
					node = new CLTokenNode (string.Format("{0} ", tokenAr[idx--]), Op.Term, IRank0, null);
					popAllMinus (node, minStack);
					nTerms++;
					break;
				}
			}

			// Build infix string using operator precedence and parentheses
			if (nTerms - 1 != nOperators)
				throw new BaseException(null, (int)ErrorCodes.eParameterOutOfRange, "Postfix operators mismatch");

			// node is the last root built; every node text ends in a space, so one trailing
			// character is trimmed after the traversal.
			StringBuilder sb = new StringBuilder ();
			traversePostfixTreeToOutput (node, sb);

			// delete last space
			sb.Length = sb.Length - 1;

			return sb.ToString();
		}


		// Types
		internal enum Op
		{
			/// <summary>
			/// Begin and End stand for the positions before the first and after the last infix
			/// token; checkInfixSyntax uses them to validate those tokens.
			/// </summary>
			Begin,		// ^
			And,		// *
			Not,		// !
			Or,			// +
			Sub,		// -
			Mod,		// %
			Div,		// /
			ParOp,		// (
			ParCl,		// )
			Term,		// Term[iIndex]
			Func,		// function with x parameters [FUNC(x)]
			End			// $
		}
		/// <summary>
		/// Entry on the infix operator stack or a '!' stack: _Token is the printed text, _Type its
		/// kind and _Rank its precedence from the IRank constants.
		/// </summary>
		internal class CLToken
		{
			internal CLToken(string tok, Op type, int rank)
			{
				_Token = tok;
				_Type = type;
				_Rank = rank;
			}


			internal string _Token;
			internal Op _Type;
			internal int _Rank;
			/// <summary>
			/// Number of '!' applied to an operator node; traversePostfixTreeToOutput prints them
			/// before a parenthesised group, whereas terms carry their '!' inside _Token.
			/// </summary>
			internal int _Minus = 0;
		}
		/// <summary>
		/// Binary tree node for PostfixToInfix; parsePostfixTree fills _Right before _Left because
		/// it reads postfix backwards, and terms have no children.
		/// </summary>
		internal class CLTokenNode : CLToken
		{
			internal CLTokenNode (string tok, Op type, int rank, CLTokenNode parent) : base (tok, type, rank)
			{ _Left = _Right = null; _Parent = parent; }


			internal CLTokenNode _Left;
			internal CLTokenNode _Right;
			internal CLTokenNode _Parent;
		}


		// Constants //////////////////////////////////////////////////////////////////////////////////
		// precedence:
		private const int IRank0 = 0;  // term
		/// <summary>
		/// Only the order of ranks matters: '!' is highest so it is flushed first, '(' sits above
		/// '*' and '+' so their flushes stop at it, and the final flush with IRank0 empties the
		/// stack.
		/// </summary>
		private const int IRank1 = 1;  // +
		private const int IRank2 = 2;  // *
		private const int IRank3 = 3;  // (
		private const int IRank4 = 4;  // !

		// operator characters:
		private const string SAnd = "*";
		private const string SNot = "!";
		private const string SOr = "+";
		private const string SParCl = ")";
		private const string SParOp = "(";

		// operator values (converted from chars to int)
		private const int IOpAnd = (int)'y';    // 121
		private const int IOpOr = (int)'z';     // 122
		private const int IOpNot = 124;         // '|'

		// operands: valid range 1-111
		private const char COpAnd = 'y';			// 121
		private const char COpOr = 'z';				// 122
		private const char COpNot = '|';			// 124
		/// <summary>
		/// HexToPostfix throws for an operand character whose code lies outside this inclusive
		/// range.
		/// </summary>
		private const int IMinOpValue = 1;          // range of any channel / group
		private const int IMaxOpValue = 111;

		// Construction
		private CLConvertPostfix()
		{
		}

		// Private members ///////////////////////////////////////////////////////////////

		private static void popAllMinus (CLToken tok, Stack stack)
		{
			// Applies the pending '!' tokens to the node just built: a term gets one "! " prefix
			// per '!', so "a ! !" prints as "! ! a", and an operator node counts them in _Minus.
			switch (tok._Type)
			{
				case Op.Term:
					while (stack.Count > 0)
					{
						if (((CLToken)stack.Peek())._Type == Op.Not)
						{
							stack.Pop();
							tok._Token = string.Format ("! {0}", tok._Token);
						}
					}
					break;
				default:
					while (stack.Count > 0)
					{
						if (((CLToken)stack.Peek())._Type == Op.Not)
						{
							stack.Pop();
							tok._Minus++;
						}
					}
					break;
			}
		}

		/// <summary>
		/// In-order print: left subtree, own token, right subtree. A '+' node under a '*' node is
		/// wrapped in "( ... )", and so is any operator node with _Minus above zero, preceded by
		/// one "! " per negation, e.g. _Minus 1 on a '+' gives "! ( b + c )". A '*' under a '+'
		/// needs no parentheses because '*' binds tighter.
		/// </summary>
		private static void traversePostfixTreeToOutput (CLTokenNode parentNode, StringBuilder sb)
		{
			if (parentNode._Left != null)
			{
				// handle an OR inside a superordinate AND: AND (..., OR(...))
				if (parentNode._Parent != null && parentNode._Parent._Type == Op.And && parentNode._Type == Op.Or)
				{
					for (int i=0; i<parentNode._Minus; i++) sb.Append ("! ");
					sb.Append ("( ");
				}
				else if (parentNode._Type == Op.And || parentNode._Type == Op.Or)
				{
					if (parentNode._Minus > 0)
					{
						for (int i=0; i<parentNode._Minus; i++) sb.Append ("! ");
						sb.Append ("( ");
					}
				}

				traversePostfixTreeToOutput (parentNode._Left, sb);
			}

			sb.Append (parentNode._Token);

			if (parentNode._Right != null)
			{
				traversePostfixTreeToOutput (parentNode._Right, sb);
			}

			if (parentNode._Parent != null && parentNode._Parent._Type == Op.And && parentNode._Type == Op.Or)
			{
				sb.Append (") ");
				return;
			}

			if (parentNode._Type == Op.And || parentNode._Type == Op.Or)
			{
				if (parentNode._Minus > 0)
				{
					sb.Append (") ");
				}
			}
		}

		/// <summary>
		/// Fills parentNode's operands from tokens read right to left at idx: the first operand
		/// becomes _Right, the second _Left, and the call returns once _Left is set. Nested
		/// operators recurse with their own '!' stack, the return value is the number of terms
		/// consumed, and each nested operator increments nOperators. newNode hands an operator node
		/// back to the caller when both slots were already taken.
		/// </summary>
		private static int parsePostfixTree (CLTokenNode parentNode, string[] tokenAr, ref int idx, ref int nOperators, ref CLTokenNode newNode)
		{
			Stack minStack = new Stack();	// for later parsing of '!' to parentheses
			CLTokenNode node = null;
			CLToken tok = null;
			int nTerms = 0;
			newNode = null;

			while (idx >= 0)
			{
				string token = tokenAr[idx];
				switch (token)
				{
				case "*":
					node = new CLTokenNode (string.Format("{0} ", tokenAr[idx--]), Op.And, IRank2, parentNode);
					if (parentNode._Right == null)
						parentNode._Right = node;
					else
					{
						if (parentNode._Left == null)
							parentNode._Left = node;
						else
						{
							newNode = node;
							return nTerms;
						}
					}

					nTerms += parsePostfixTree (node, tokenAr, ref idx, ref nOperators, ref newNode);
					popAllMinus (node, minStack);
					nOperators++;

					if (parentNode._Left != null) return nTerms;

					// A node handed back by the child becomes this parent's left operand, which
					// completes the parent.
					if (newNode != null)
					{
						parentNode._Left = newNode;
						newNode = null;
						return nTerms;
					}
					break;
				case "+":
					node = new CLTokenNode (string.Format("{0} ", tokenAr[idx--]), Op.Or, IRank1, parentNode);
					if (parentNode._Right == null)
						parentNode._Right = node;
					else
					{
						if (parentNode._Left == null)
							parentNode._Left = node;
						else
						{
							newNode = node;
							return nTerms;
						}
					}

					nTerms += parsePostfixTree (node, tokenAr, ref idx, ref nOperators, ref newNode);
					popAllMinus (node, minStack);
					nOperators++;

					if (parentNode._Left != null) return nTerms;

					if (newNode != null)
					{
						parentNode._Left = newNode;
						newNode = null;
						return nTerms;
					}
					break;
				case "!":
					tok = new CLToken (tokenAr[idx--], Op.Not, IRank4);
					minStack.Push (tok);
					break;
				default:
					node = new CLTokenNode (string.Format("{0} ", tokenAr[idx--]), Op.Term, IRank0, parentNode);
					popAllMinus (node, minStack);
					nTerms++;
					// A term in the right slot leaves the parent waiting for its left operand; a
					// term in the left slot completes it.
					if (parentNode._Right == null)
						parentNode._Right = node;
					else if (parentNode._Left == null)
					{
						parentNode._Left = node;
						return nTerms;
					}
					break;
				}
			}

			return nTerms;
		}

		/// <summary>
		/// Called on ')' to drop the matching '(' without writing it to the output.
		/// </summary>
		private static void ignoreOperatorParOp (Stack opStack)
		{
			CLToken tok = (CLToken)opStack.Pop();
		}

		/// <summary>
		/// Pops and prints only the unbroken run of operators of exactly this rank at the top of
		/// the stack, stopping at the first other rank.
		/// </summary>
		private static void appendAllOperatorsEqual (StringBuilder sb, Stack opStack, int rank)
		{
			CLToken tok;
			while (opStack.Count > 0)
			{
				tok = (CLToken)opStack.Peek(); 
				
				if (tok._Rank != rank) return;

				tok = (CLToken)opStack.Pop();
				sb.AppendFormat("{0} " ,tok._Token);
			}
		}

		/// <summary>
		/// Pops and prints while the top rank is above rank; InfixToPostfix calls it with IRank0 to
		/// empty the stack at the end.
		/// </summary>
		private static void appendOperatorsHigher (StringBuilder sb, Stack opStack, int rank)
		{
			CLToken tok;
			while (opStack.Count > 0)
			{
				tok = (CLToken)opStack.Peek(); 
				
				if (tok._Rank <= rank) return;

				tok = (CLToken)opStack.Pop();
				sb.AppendFormat("{0} ", tok._Token);
			}
		}

		/// <summary>
		/// Pops and prints while the top rank is at most rank; with IRank2 it removes '*' and '+'
		/// and stops at '(' or '!'.
		/// </summary>
		private static void appendOperatorsNotHigher (StringBuilder sb, Stack opStack, int rank)
		{
			CLToken tok;
			while (opStack.Count > 0)
			{
				tok = (CLToken)opStack.Peek(); 
				
				if (tok._Rank > rank) return;

				tok = (CLToken)opStack.Pop();
				sb.AppendFormat("{0} ", tok._Token);
			}
		}

		/// <summary>
		/// Checks syntax validness between tokens and maintains the number of open parentheses.
		/// </summary>
		/// <param name="currOp">The operation</param>
		/// <param name="nextOp">The next operation</param>
		/// <param name="parDepth">The input and output parentheses depth</param>
		/// <param name="tok">The current token (already converted to next operation, hence, this is not part of the relationship table)</param>
		/// <returns></returns>
		private static int checkInfixSyntax (Op currOp, Op nextOp, int parDepth, string tok)
		{
			// After Begin, '*', '+', '!' or '(' the next token must be '!', a term or '('; after a
			// term or ')' it must be ')', '*' or '+'. Each accepted '(' raises the depth and each
			// ')' lowers it, throwing as soon as the depth goes below zero; InfixToPostfix checks
			// for zero depth afterwards.
			switch (currOp)
			{
			case Op.Begin:
				switch (nextOp)
				{
				case Op.Not:
				case Op.Term:
				case Op.ParOp:
					if (nextOp == Op.ParOp) parDepth++;
					break;
				default:
					throw new BaseException(null, (int)ErrorCodes.eInvalidFormat, string.Format("Invalid first token '{0}'", tok));
				}
				break;
			case Op.And:
				switch (nextOp)
				{
				case Op.Not:
				case Op.Term:
				case Op.ParOp:
					if (nextOp == Op.ParOp) parDepth++;
					break;
				default:
					throw new BaseException(null, (int)ErrorCodes.eInvalidFormat, string.Format("Token '{0}' not allowed after '*'", tok));
				}
				break;
			case Op.Not:
				switch (nextOp)
				{
				case Op.Not:
				case Op.Term:
				case Op.ParOp:
					if (nextOp == Op.ParOp) parDepth++;
					break;
				default:
					throw new BaseException(null, (int)ErrorCodes.eInvalidFormat, string.Format("Token '{0}' not allowed after '!'", tok));
				}
				break;
			case Op.Or:
				switch (nextOp)
				{
				case Op.Not:
				case Op.Term:
				case Op.ParOp:
					if (nextOp == Op.ParOp) parDepth++;
					break;
				default:
					throw new BaseException(null, (int)ErrorCodes.eInvalidFormat, string.Format("Token '{0}' not allowed after '+'", tok));
				}
				break;
			case Op.ParOp:
				switch (nextOp)
				{
				case Op.Not:
				case Op.Term:
				case Op.ParOp:
					if (nextOp == Op.ParOp) parDepth++;
					break;
				default:
					throw new BaseException(null, (int)ErrorCodes.eInvalidFormat, string.Format("Token '{0}' not allowed after '('", tok));
				}
				break;
			case Op.ParCl:
				switch (nextOp)
				{
				case Op.ParCl:
				case Op.And:
				case Op.Or:
					if (nextOp == Op.ParCl) parDepth--;
					if (parDepth < 0)
						throw new BaseException(null, (int)ErrorCodes.eInvalidFormat, "Too many closing ')'");
					break;
				default:
					throw new BaseException(null, (int)ErrorCodes.eInvalidFormat, string.Format("Token '{0}' not allowed after ')'", tok));
				}
				break;
			case Op.Term:
				switch (nextOp)
				{
				case Op.ParCl:
				case Op.And:
				case Op.Or:
					if (nextOp == Op.ParCl) parDepth--;
					if (parDepth < 0)
						throw new BaseException(null, (int)ErrorCodes.eInvalidFormat, "Too many closing ')'");
					break;
				default:
					throw new BaseException(null, (int)ErrorCodes.eInvalidFormat, string.Format("Missing operator before token '{0}'", tok));
				}
				break;
			case Op.End:
				switch (nextOp)
				{
				case Op.ParCl:
				case Op.Term:
					break;
				default:
					throw new BaseException(null, (int)ErrorCodes.eInvalidFormat, string.Format("Invalid last token '{0}'", tok));
				}
				break;
			}

			return parDepth;
		}
	}
}
