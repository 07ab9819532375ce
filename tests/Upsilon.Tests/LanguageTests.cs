/*
 * Runs small scripts through Executor and checks their results, the parse and bind errors with
 * their zero-based line and character spans, the printed syntax tree, and comments saved onto
 * symbols. Most tests evaluate source text in one call. A few parse first with ParseInput, then
 * evaluate, bind or inspect the script object that comes back.
 */
using System.Linq;
using Upsilon;
using Upsilon.Exceptions;
using Xunit;

namespace UpsilonTests
{
    public class LanguageTests
    {
        [Fact]
        public void ScriptUsingEveryStatementKindReturnsItsValue()
        {
            // Traced: sum adds 1 through 10 for 55; nested counts 3 times 2 for 6; count stops at
            // 5; kind becomes 'two'; t ends as {10, 25, name = 'y'}; and #'abc' plus #{1, 2} is 5.
            // The bracket adds 55 + 6 + 5 + 10 + 25 + 5 = 106, the leading 'r' turns it into text,
            // and 'two' and 'y' are joined after it.
            const string input = @"
local sum = 0
for i = 1, 10 do
    sum = sum + i
end
local nested = 0
for i = 1, 3 do
    for j = 1, 2 do
        nested = nested + 1
    end
end
local count = 0
while true do
    count = count + 1
    if count == 5 then
        break
    end
end
local kind = ''
local v = 2
if v == 1 then
    kind = 'one'
elseif v == 2 then
    kind = 'two'
else
    kind = 'many'
end
local t = {10, 20, name = 'x'}
t[2] = 25
t.name = 'y'
local first, second = {7, 8}
return 'r' + (sum + nested + count + t[1] + t[2] + #'abc' + #{1, 2}) + kind + t.name
";
            var script = Executor.ParseInput(input);
            Assert.Equal("r106twoy", script.Evaluate<string>());
            // Binding the parsed script again and evaluating the bound tree gives the same text as
            // Evaluate.
            Assert.Equal("r106twoy", Executor.EvaluateScript(script.Bind()));
            // Assigning one table to two names unpacks its positional entries, so second holds 8.
            Assert.Equal(8L, script.GetVariable<long>("second"));
        }

        [Fact]
        public void OperatorsFollowTheirPrecedence()
        {
            // Multiplication binds before addition (7), unary minus binds before addition (-1),
            // and dividing two integers gives a double (2.5).
            Assert.Equal(7L, Executor.EvaluateScript<long>("return 1 + 2 * 3"));
            Assert.Equal(-1L, Executor.EvaluateScript<long>("return -3 + 2"));
            Assert.Equal(2.5, Executor.EvaluateScript<double>("return 5 / 2"));
            Assert.True(Executor.EvaluateScript<bool>("return 1 < 2 and not (2 < 1) or false"));
            // The member call returns {2, 3}; indexes start at one, so [2] reads 3.
            Assert.Equal(3L, Executor.EvaluateScript<long>("local t = {f = function(x) return {x, x + 1} end} return t.f(2)[2]"));
        }

        [Fact]
        public void TableMembersCanBeAssignedAgain()
        {
            Assert.Equal(1L, Executor.EvaluateScript<long>("local t = {x = 0} t.x = 1 return t.x"));
            Assert.Equal(7L, Executor.EvaluateScript<long>("local t = {1, 2} t[1] = 5 t[1] = 7 return t[1]"));
        }

        [Fact]
        public void IndexingTakesWholeFloatsAndTablesAssignedToANil()
        {
            // A float index with no fraction works like the integer, and strings are indexed from
            // one, so 2.0 picks 'b'.
            Assert.Equal("b", Executor.EvaluateScript<string>("local s = 'abc' return s[2.0]"));
            // A local that starts as nil can later take a table; both dot access and a string key
            // then read its member.
            Assert.Equal(1L, Executor.EvaluateScript<long>("local t = nil\nt = {a = 1}\nreturn t.a"));
            Assert.Equal(1L, Executor.EvaluateScript<long>("local t = nil\nt = {a = 1}\nreturn t['a']"));
        }

        [Fact]
        public void LexerReadsCrLfReturnsEscapedQuotesAndTooLargeNumbers()
        {
            // The expected 1 means the bare return ends at the CRLF, so `a = 2` is a separate
            // statement after it that never runs.
            Assert.Equal(1L, Executor.EvaluateScript<long>("local a = 1\r\nfunction f()\r\n  return\r\n  a = 2\r\nend\r\nf()\r\nreturn a"));
            // The C# escapes leave backslash-quote pairs in the script; each pair becomes one
            // quote.
            Assert.Equal("a''b", Executor.EvaluateScript<string>("return 'a\\'\\'b'"));
            // Twenty digits are more than a long can hold, so parsing fails and names the literal
            // as too large.
            var exception = Assert.Throws<ParseException>(() => Executor.EvaluateScript("return 99999999999999999999"));
            Assert.Contains("too large", exception.ErrorMessage);
        }

        [Fact]
        public void PositionalEntriesCountOnlyPositionalOnes()
        {
            // The named entry takes no index, so 2 is the first positional value.
            Assert.Equal(2L, Executor.EvaluateScript<long>("local t = {a = 1, 2} return t[1]"));
        }

        [Fact]
        public void LoopWithLiteralStartRunsFullyEachTime()
        {
            const string input = @"
function count()
    local n = 0
    for i = 1, 3 do n = n + 1 end
    return n
end
return count() + count()";
            // Each call starts the loop again at 1, so each call returns 3 and the sum is 6.
            Assert.Equal(6L, Executor.EvaluateScript<long>(input));
        }

        [Fact]
        public void FunctionMayReturnNilOnAnotherPath()
        {
            const string input = @"
function f(number a)
    if a > 1 then return a end
    return nil
end
return f(2)";
            // One path returns a number and the other returns nil; binding accepts both, and f(2)
            // takes the number path.
            Assert.Equal(2L, Executor.EvaluateScript<long>(input));
        }

        [Fact]
        public void SyntaxErrorThrowsWithItsPosition()
        {
            var exception = Assert.Throws<ParseException>(() => Executor.ParseInput("local a = 1\nlocal b = )"));
            Assert.Equal(1, exception.Line);
            Assert.Equal(10, exception.Character);
        }

        [Fact]
        public void EveryErrorOfABrokenFileIsCollected()
        {
            var script = Executor.ParseInput("local a = 1 +\nlocal b = )", new ScriptOptions {ThrowExceptionOnError = false});
            Assert.Equal(2, script.Diagnostics.Errors.Count);
            Assert.Equal(1, script.Diagnostics.Errors[0].Span.StartLine);
            Assert.Equal(0, script.Diagnostics.Errors[0].Span.StartPosition);
            Assert.Equal(10, script.Diagnostics.Errors[1].Span.StartPosition);
        }

        [Fact]
        public void AssigningAnotherTypeIsABindError()
        {
            // a is bound as a number, so assigning a string fails at binding, before anything
            // runs.
            var exception = Assert.Throws<ParseException>(() => Executor.EvaluateScript("local a = 1  a = \"x\""));
            Assert.Contains("Cannot convert type", exception.ErrorMessage);
        }

        [Fact]
        public void IndexingNilIsARuntimeErrorWithItsPosition()
        {
            var exception = Assert.Throws<EvaluationException>(() => Executor.EvaluateScript("local t = nil\nlocal x = t[1]"));
            Assert.Equal(1, exception.Span.StartLine);
            Assert.Equal(10, exception.Span.StartPosition);
        }

        [Fact]
        public void SyntaxTreePrintsWithUntypedParameters()
        {
            // Parameters without a type still print as Parameter nodes, and each child line starts
            // with '|-- ' after a newline.
            var script = Executor.ParseInput("function f(a) return end");
            var printed = script.PrettyPrintSyntaxTree();
            Assert.StartsWith("BlockStatement\n|-- FunctionAssignmentStatement", printed);
            Assert.Contains("|-- Parameter", printed);
            Assert.Contains("ReturnStatement", printed);
        }

        [Fact]
        public void CommentsAboveAFunctionBecomeItsComment()
        {
            // SaveDataComments keeps the '--' lines directly above the function. Each line becomes
            // one entry, with the marker and the space after it removed.
            var script = Executor.ParseInput("-- Adds one.\n-- Really.\nfunction f(number a) return a + 1 end",
                new ScriptOptions {SaveDataComments = true});
            var symbol = script.Bind().Scope.Variables["f"];
            Assert.Equal(new[] {"Adds one.", "Really."}, symbol.CommentValue);
        }
    }
}
