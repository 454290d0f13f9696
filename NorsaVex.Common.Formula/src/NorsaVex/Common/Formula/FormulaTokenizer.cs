/*
 * Turns a formula string into a flat list of typed tokens that always ends with an End token. Each
 * token holds its exact source slice and the 1-based line and column where it starts. Tokenize
 * walks the text once with a cursor kept in fields, picks the token kind from the first character
 * and advances with the small scanning helpers. The decimal separator comes from the owning
 * parser's NumberFormat. Errors go to the parser's HandleError, and Tokenize then returns null.
 * The cursor fields are reset at each call, so one instance can be reused in turn but not by two
 * callers at once.
 */
using System.Collections.Generic;

namespace NorsaVex.Common.Formula
{
    internal enum TokenType
    {
        Number,
        String,
        Variable,
        Boolean,
        In,
        Operator,
        OpeningParenthesis,
        ClosingParenthesis,
        Comma,
        End
    }

    /// <summary>
    /// Text is the exact slice of the formula, so strings and quoted variables keep their quote
    /// characters. Position is where the token's first character stands.
    /// </summary>
    internal class Token
    {
        public TokenType Type;
        public string Text;
        public Position Position;
    }

    /// <summary>
    /// Splits a formula into tokens: numbers in the parser's number format, "texts", variables
    /// (names of letters, digits, '_', '.' and '\', or any text in single quotes), TRUE and FALSE,
    /// the keyword in, operators, parentheses and commas. The list always ends with an End token.
    /// </summary>
    internal class FormulaTokenizer
    {
        /// <summary>
        /// Longer operators first, so "&lt;=" is not read as "&lt;" and "=".
        /// </summary>
        private static readonly string[] operators =
        {
            "&&", "||", "<=", ">=", "==", "!=", "^", "*", "/", "%", "+", "-", "<", ">", "!", "&", "|"
        };

        private readonly FormulaParser parser;
        private string text;
        private int index;
        private int line;
        private int lineStart;

        public FormulaTokenizer(FormulaParser parser)
        {
            this.parser = parser;
        }

        /// <summary>
        /// Returns null after reporting an unclosed quote or a character no token starts with.
        /// </summary>
        public List<Token> Tokenize(string formula)
        {
            text = formula;
            index = 0;
            line = 1;
            lineStart = 0;
            List<Token> tokens = new List<Token>();
            // The separator may be longer than one character, so it is matched as a string with
            // IsAt rather than compared as a char.
            string separator = parser.NumberFormat.NumberDecimalSeparator;
            while (true)
            {
                SkipWhiteSpace();
                // Taken after skipping white space, so it points at the token's first character;
                // for End it lies just past the last character.
                Position position = new Position(line, index - lineStart + 1);
                if (index >= text.Length)
                {
                    tokens.Add(new Token { Type = TokenType.End, Text = string.Empty, Position = position });
                    return tokens;
                }
                int start = index;
                char c = text[index];
                TokenType type;
                // A number may begin with the separator when a digit follows it, such as .5 when
                // the separator is a point.
                if (char.IsDigit(c) || (IsAt(separator) && IsDigitAt(index + separator.Length)))
                {
                    ReadNumber(separator);
                    type = TokenType.Number;
                }
                else if (c == '"' || c == '\'')
                {
                    // The text runs to the next identical quote character. There is no escape, so
                    // a text cannot contain its own quote character.
                    int end = text.IndexOf(c, index + 1);
                    if (end < 0)
                    {
                        parser.HandleError(position, ParserErrorFlags.QuoteMismatch, text.Substring(index));
                        return null;
                    }
                    index = end + 1;
                    // Single quotes make a variable, so 'my var' becomes one Variable token whose
                    // Text still holds both quotes.
                    type = c == '"' ? TokenType.String : TokenType.Variable;
                }
                else if (char.IsLetter(c) || c == '_' || c == '\\' || (c == '.' && !IsDigitAt(index + 1)))
                {
                    while (index < text.Length && IsNameChar(text[index]))
                    {
                        index++;
                    }
                    string name = text.Substring(start, index - start);
                    // Keywords match case-insensitively, so TRUE, True and true all give Boolean,
                    // and IN gives In.
                    if (string.Equals(name, "true", System.StringComparison.OrdinalIgnoreCase)
                        || string.Equals(name, "false", System.StringComparison.OrdinalIgnoreCase))
                    {
                        type = TokenType.Boolean;
                    }
                    else if (string.Equals(name, "in", System.StringComparison.OrdinalIgnoreCase))
                    {
                        type = TokenType.In;
                    }
                    else
                    {
                        type = TokenType.Variable;
                    }
                }
                else if (c == '(' || c == ')' || c == ',')
                {
                    index++;
                    type = c == '(' ? TokenType.OpeningParenthesis : c == ')' ? TokenType.ClosingParenthesis : TokenType.Comma;
                }
                else
                {
                    string op = null;
                    foreach (string candidate in operators)
                    {
                        if (IsAt(candidate))
                        {
                            op = candidate;
                            break;
                        }
                    }
                    // No operator starts here either, for example at # or @, so the whole formula
                    // is rejected.
                    if (op == null)
                    {
                        parser.HandleError(position, ParserErrorFlags.InvalidToken, c.ToString());
                        return null;
                    }
                    index += op.Length;
                    type = TokenType.Operator;
                }
                tokens.Add(new Token { Type = type, Text = text.Substring(start, index - start), Position = position });
            }
        }

        /// <summary>
        /// Only '\n' advances the line count, so a \r\n pair counts as one line break.
        /// </summary>
        private void SkipWhiteSpace()
        {
            while (index < text.Length && char.IsWhiteSpace(text[index]))
            {
                if (text[index] == '\n')
                {
                    line++;
                    lineStart = index + 1;
                }
                index++;
            }
        }

        /// <summary>
        /// Digits, an optional fraction after the decimal separator, an optional exponent.
        /// </summary>
        private void ReadNumber(string separator)
        {
            SkipDigits();
            // The separator joins a fraction only when a digit follows it.
            if (IsAt(separator) && IsDigitAt(index + separator.Length))
            {
                index += separator.Length;
                SkipDigits();
            }
            // An exponent is consumed only when digits follow the e and its optional sign. So 2e5
            // and 2E-5 are single numbers, while in 2e the number ends at 2 and e is read next as
            // a variable.
            if (index < text.Length && (text[index] == 'e' || text[index] == 'E'))
            {
                int exponent = index + 1;
                if (exponent < text.Length && (text[exponent] == '+' || text[exponent] == '-'))
                {
                    exponent++;
                }
                if (IsDigitAt(exponent))
                {
                    index = exponent;
                    SkipDigits();
                }
            }
        }

        private void SkipDigits()
        {
            while (IsDigitAt(index))
            {
                index++;
            }
        }

        private bool IsDigitAt(int at)
        {
            return at < text.Length && char.IsDigit(text[at]);
        }

        private bool IsAt(string value)
        {
            return string.CompareOrdinal(text, index, value, 0, value.Length) == 0 && index + value.Length <= text.Length;
        }

        private static bool IsNameChar(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_' || c == '.' || c == '\\';
        }
    }
}
