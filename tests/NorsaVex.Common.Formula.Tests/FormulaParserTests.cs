/*
 * Checks the formula parser's operator precedence, its variable lookup, its boolean
 * short-circuiting, its string and boolean comparisons and how it reports errors. Each parser is
 * built by a helper that uses the invariant number format, records every variable name the parser
 * asks for and collects every reported error. A second class covers the interpreter's two passes:
 * it first collects the names used in a formula, then evaluates the formula with the real values.
 */
using System.Collections.Generic;
using System.Globalization;
using NorsaVex.Common.Formula;
using Xunit;

public class FormulaParserTests
{
    /// <summary>
    /// xUnit creates a new instance for each test case, so these lists start empty every time.
    /// </summary>
    private readonly List<string> asked = new List<string>();
    private readonly List<ParserError> errors = new List<ParserError>();

    private FormulaParser Parser(Dictionary<string, object> values)
    {
        var parser = new FormulaParser { NumberFormat = CultureInfo.InvariantCulture.NumberFormat };
        // Every name the parser asks for is recorded, and a name missing from the dictionary
        // resolves to null, which ends in the "Unknown variable" error.
        parser.FormulaUnknownVariable = name => { asked.Add(name); object v; return values.TryGetValue(name, out v) ? v : null; };
        parser.ErrorOccured += (s, e) => errors.Add(e.Error);
        return parser;
    }

    /// <summary>
    /// Traced: 1 + 2 * 9 - 3 = 16, so ^ binds tighter than * and %; 3 * -(2 ^ 2) = -12, so unary
    /// minus binds looser than ^; 2 ^ 9 / 8 - 1 = 63, so ^ groups to the right (grouping to the
    /// left would give 7).
    /// </summary>
    [Theory]
    [InlineData("1 + 2 * 3 ^ 2 - 7 % 4", 16)]
    [InlineData("(1 + 2) * -2 ^ 2", -12)]
    [InlineData("2 ^ 3 ^ 2 / 8 - 1", 63)]
    public void Precedence(string formula, double expected)
    {
        Assert.Equal(expected, Parser(new Dictionary<string, object>()).EvaluateToNumeric(formula));
    }

    [Fact]
    public void VariablesComeFromTheResolverOncePerNameInTheParserNumberFormat()
    {
        var parser = Parser(new Dictionary<string, object> { { "Pump.Level", "2,5" }, { "odd name", 4 } });
        // Under de-DE the string "2,5" and the literal 1,5 both read as decimals.
        parser.NumberFormat = new CultureInfo("de-DE").NumberFormat;
        // Traced: 2.5 * 2 + 4 * 1.5 - 2.5 * 2 = 5 + 6 - 5 = 6.
        Assert.Equal(6.0, parser.EvaluateToNumeric("Pump.Level * 2 + 'odd name' * 1,5 - Pump.Level * 2"));
        // Pump.Level is used twice but asked for once, and the quoted name is passed to the
        // resolver without its quotes.
        Assert.Equal(new[] { "Pump.Level", "odd name" }, asked);
    }

    /// <summary>
    /// With BooleanShortcut false, a left operand that already decides the result leaves X
    /// unresolved, while TRUE &amp; X still needs X. With BooleanShortcut true, X is resolved even
    /// after FALSE.
    /// </summary>
    [Theory]
    [InlineData(false, "FALSE & X", new string[0])]
    [InlineData(false, "TRUE | X", new string[0])]
    [InlineData(false, "TRUE & X", new[] { "X" })]
    [InlineData(true, "FALSE & X", new[] { "X" })]
    public void BooleanShortcutSkipsTheRightOperandOnlyWhenFalse(bool booleanShortcut, string formula, string[] resolved)
    {
        var parser = Parser(new Dictionary<string, object> { { "X", "True" } });
        parser.BooleanShortcut = booleanShortcut;
        parser.EvaluateToBoolean(formula);
        Assert.Equal(resolved, asked);
    }

    [Fact]
    public void StringAndBooleanResultsAndComparisons()
    {
        var parser = Parser(new Dictionary<string, object> { { "Name", "Pump" }, { "Id", "7" }, { "On", "True" } });
        Assert.Equal("Pump", parser.Evaluate("Name"));
        // The string Id "7" compares against the number 7 with >=, and in (...) matches it against
        // a list of strings.
        Assert.Equal(true, parser.Evaluate("Name == \"Pump\" & Id == \"7\" & Id >= 7 & On == TRUE & Id in (\"3\", \"7\")"));
        // Comparing the string Name with the number 7 is false rather than an error, which the
        // empty error list confirms.
        Assert.Equal(false, parser.Evaluate("Name != \"Pump\" | !(Id < 8) | Name == 7"));
        Assert.Empty(errors);
    }

    /// <summary>
    /// Positions are 1-based and counted within the line. "Nope" starts at column 7 of the second
    /// line, and a missing parenthesis is reported one column past the end of "(1 + 2".
    /// </summary>
    [Theory]
    [InlineData("1 + * 2", 1, 5, "Missing left operand for operator '*'.")]
    [InlineData("1 +\n (2 - Nope)", 2, 7, "Unknown variable 'Nope'.")]
    [InlineData("(1 + 2", 1, 7, "Missing closing parenthesis.")]
    [InlineData("TRUE + 1", 1, 1, "Illegal left operand of type boolean for operator '+'.")]
    public void ErrorsAreReportedThroughErrorOccured(string formula, int line, int column, string message)
    {
        var parser = Parser(new Dictionary<string, object>());
        Assert.Throws<FormulaParserException>(() => parser.EvaluateToNumeric(formula));
        // A failure both throws and raises ErrorOccured exactly once.
        var error = Assert.Single(errors);
        Assert.Equal(new object[] { line, column, message }, new object[] { error.Position.Line, error.Position.Column, error.Message });
    }
}

public class FormulaInterpreterTests
{
    /// <summary>
    /// As 003 XLCondition uses it: collect every name with ComputeExpression(formula, true) and
    /// "0" for each, then evaluate with the real values.
    /// </summary>
    [Fact]
    public void CollectsEveryNameThenEvaluatesTheCondition()
    {
        const string formula = "A.Exists & B.Level > 3.5";
        var interpreter = new FormulaInterpreter { CurrentNumberFormat = CultureInfo.InvariantCulture.NumberFormat };
        var collected = new List<string>();
        FormulaUnknownParameterHandler collect = name => { collected.Add(name); return "0"; };
        interpreter.FormulaUnknownParameter += collect;
        // Every name resolves to "0" in the collecting pass, so the condition is false, and the
        // names are gathered in the order they appear.
        Assert.False(interpreter.ComputeExpression(formula, true));
        // The collector is removed before the real resolver is added, so only one handler answers
        // in the second pass.
        interpreter.FormulaUnknownParameter -= collect;
        Assert.Equal(new[] { "A.Exists", "B.Level" }, collected);

        var values = new Dictionary<string, string> { { "A.Exists", "True" }, { "B.Level", "4.5" } };
        interpreter.FormulaUnknownParameter += name => values[name];
        Assert.True(interpreter.ComputeExpression(formula));
        // A formula that ends in an operator throws instead of returning false.
        Assert.Throws<FormulaParserException>(() => interpreter.ComputeExpression("A.Exists &"));
    }
}
