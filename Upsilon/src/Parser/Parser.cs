/*
 * Recursive-descent parser over one token array with a single cursor, _position. Parse lexes the
 * text, drops BadToken tokens, and runs ParseScript. Each statement method chooses its form from
 * Current and the one-token lookahead Next, then calls ParseExpression. ParseExpression climbs
 * operator precedence and hands each operand to ParsePrimaryExpression and ParsePostfix. When an
 * expected token is missing, Match and MatchIdentifier log it and return an empty token of that
 * kind without advancing. Loops that could stop moving check whether _position moved, or whether
 * they reached EndOfFile, so a broken script still reaches the end.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Upsilon.Text;

namespace Upsilon.Parser
{
    /// <summary>
    /// Turns the lexer's tokens into a syntax tree. An unexpected token is logged and parsing goes on after
    /// it, so that every error of a script is reported.
    /// </summary>
    public class Parser
    {
        /// <summary>
        /// Lexer output with BadToken entries removed; Peek and the loops expect its last element
        /// to be the EndOfFile token.
        /// </summary>
        private readonly ImmutableArray<SyntaxToken> _tokens;
        private readonly Diagnostics _diagnostics;
        /// <summary>
        /// Index of Current. Only NextToken changes it, and NextToken never steps past an EndOfFile
        /// token.
        /// </summary>
        private int _position;

        /// <summary>
        /// _position starts at 0, so parsing begins at the first token.
        /// </summary>
        private Parser(ImmutableArray<SyntaxToken> tokens, Diagnostics diagnostics)
        {
            _tokens = tokens;
            _diagnostics = diagnostics;
        }

        public static BlockStatementSyntax Parse(string text, Diagnostics diagnostics, bool saveComments)
        {
            // The lexer has logged its bad tokens already.
            var tokens = Lexer.Lex(text, diagnostics, saveComments).Where(x => x.Kind != SyntaxKind.BadToken)
                .ToImmutableArray();
            // Each call gets its own Parser, so cursor state is never shared between parses.
            return new Parser(tokens, diagnostics).ParseScript();
        }

        private SyntaxToken Peek(int offset)
        {
            var index = _position + offset;
            // A read past the end gives the last token. With tokens [a, EOF] and _position 1,
            // Peek(1) asks for index 2 and returns EOF, so Next at the end is EndOfFile.
            return index >= _tokens.Length ? _tokens[_tokens.Length - 1] : _tokens[index];
        }

        private SyntaxToken Current => Peek(0);
        private SyntaxToken Next => Peek(1);

        private SyntaxToken NextToken()
        {
            var current = Current;
            // At EndOfFile the cursor stays put, so repeated calls keep returning EndOfFile
            // instead of running off the array.
            if (current.Kind != SyntaxKind.EndOfFile)
                _position++;
            return current;
        }

        private SyntaxToken Match(SyntaxKind kind)
        {
            if (Current.Kind == kind)
                return NextToken();
            // On a mismatch nothing is consumed. The caller gets a token of the expected kind with
            // empty text at the current span, and the wrong token is left for the next rule. In
            // 'if x end', Match(ThenKeyword) logs at 'end', and ParseBlock then stops at that same
            // 'end'.
            _diagnostics.LogBadCharacter(Current.Span, kind, Current.Kind);
            return new SyntaxToken(kind, Current.Span, "", null);
        }

        private IdentifierToken MatchIdentifier()
        {
            if (Current is IdentifierToken identifier)
            {
                NextToken();
                return identifier;
            }
            // The returned identifier has an empty name, which ParseFunctionRest checks to stop
            // its parameter loop.
            _diagnostics.LogBadCharacter(Current.Span, SyntaxKind.Identifier, Current.Kind);
            return new IdentifierToken("", Current.Span);
        }

        private BlockStatementSyntax ParseScript()
        {
            var statements = ParseStatements(SyntaxKind.EndOfFile);
            // After ParseStatements, Current is EndOfFile, so the span runs from the first token
            // to the end of the text.
            return new BlockStatementSyntax(statements, TextSpan.Between(_tokens[0].Span, Current.Span));
        }

        /// <summary>
        /// Stops before EndOfFile or any terminator without consuming it; the caller matches the
        /// terminator itself.
        /// </summary>
        private ImmutableArray<StatementSyntax> ParseStatements(params SyntaxKind[] terminators)
        {
            var statements = ImmutableArray.CreateBuilder<StatementSyntax>();
            while (Current.Kind != SyntaxKind.EndOfFile && !terminators.Contains(Current.Kind))
            {
                var start = _position;
                statements.Add(ParseStatement());
                // A statement that took no token was an error; skip the token so parsing goes on.
                if (_position == start)
                    NextToken();
            }
            return statements.ToImmutable();
        }

        private BlockStatementSyntax ParseBlock()
        {
            var start = Current.Span;
            // Stopping at else and elseif as well as end lets ParseIfStatement decide which branch
            // follows.
            var statements = ParseStatements(SyntaxKind.EndKeyword, SyntaxKind.ElseKeyword, SyntaxKind.ElseIfKeyword);
            // An empty block, as in 'while x do end', gets a zero-width span at the start of the
            // token that ended it.
            var span = statements.Length == 0
                ? new TextSpan(start.StartLine, start.StartPosition, start.StartLine, start.StartPosition)
                : TextSpan.Between(statements[0].Span, statements[statements.Length - 1].Span);
            return new BlockStatementSyntax(statements, span);
        }

        private StatementSyntax ParseStatement()
        {
            // Only a few forms need lookahead. Anything not caught here, including an anonymous
            // 'function (' expression, is parsed as an expression or an assignment.
            switch (Current.Kind)
            {
                case SyntaxKind.LocalKeyword:
                    return ParseLocalStatement();
                case SyntaxKind.FunctionKeyword:
                case SyntaxKind.CoroutineKeyword:
                    // 'function f()' is a named function statement. When no identifier follows,
                    // control breaks out and the function is parsed as an expression.
                    if (Next.Kind == SyntaxKind.Identifier)
                        return ParseFunctionAssignment(null);
                    break;
                case SyntaxKind.IfKeyword:
                    // The 'if' token is consumed here so that ParseIfStatement can also be entered
                    // with an 'elseif' token.
                    return ParseIfStatement(NextToken());
                case SyntaxKind.WhileKeyword:
                    return ParseWhileStatement();
                case SyntaxKind.ForKeyword:
                    return ParseForStatement();
                case SyntaxKind.ReturnKeyword:
                    return ParseReturnStatement();
                case SyntaxKind.BreakKeyword:
                    return new BreakStatementSyntax(NextToken());
                case SyntaxKind.YieldKeyword:
                {
                    var yieldToken = NextToken();
                    var expression = ParseExpression();
                    return new YieldStatementSyntax(yieldToken, expression)
                        {Span = TextSpan.Between(yieldToken.Span, expression.Span)};
                }
                // 'a, b = ...' needs the comma lookahead, because 'a' alone would start an
                // ordinary expression statement.
                case SyntaxKind.Identifier when Next.Kind == SyntaxKind.Comma:
                    return ParseMultiAssignment(null);
            }

            return ParseExpressionOrAssignment();
        }

        private StatementSyntax ParseLocalStatement()
        {
            var localToken = NextToken();
            // Three forms share 'local': 'local function f', 'local a, b = ...' and 'local a =
            // ...'.
            if (Current.Kind == SyntaxKind.FunctionKeyword || Current.Kind == SyntaxKind.CoroutineKeyword)
                return ParseFunctionAssignment(localToken);
            // Current is the first name here, so Next is the token after it.
            if (Next.Kind == SyntaxKind.Comma)
                return ParseMultiAssignment(localToken);
            var identifier = new VariableExpressionSyntax(MatchIdentifier());
            var equalsToken = Match(SyntaxKind.Equals);
            // Without '=', Match logs the gap and whatever follows is parsed as the value.
            return new AssignmentStatementSyntax(localToken, identifier, equalsToken, ParseExpression());
        }

        /// <summary>
        /// localToken is null for the form without 'local'. One expression on the right supplies
        /// the value for every name.
        /// </summary>
        private StatementSyntax ParseMultiAssignment(SyntaxToken localToken)
        {
            var identifiers = new List<IdentifierToken> {MatchIdentifier()};
            while (Current.Kind == SyntaxKind.Comma)
            {
                NextToken();
                identifiers.Add(MatchIdentifier());
            }
            var equalsToken = Match(SyntaxKind.Equals);
            return new MultiAssignmentStatementSyntax(localToken, identifiers, equalsToken, ParseExpression());
        }

        private StatementSyntax ParseFunctionAssignment(SyntaxToken localToken)
        {
            // Consumes the 'function' or 'coroutine' keyword. That token's kind later decides the
            // coroutine flag.
            var functionToken = NextToken();
            var identifier = MatchIdentifier();
            var function = ParseFunctionRest(functionToken);
            return new FunctionAssignmentStatementSyntax(localToken, identifier, function);
        }

        /// <summary>
        /// The parameter list, body and end of a function whose 'function' or 'coroutine' keyword was read.
        /// </summary>
        private FunctionExpressionSyntax ParseFunctionRest(SyntaxToken functionToken)
        {
            var openParenthesis = Match(SyntaxKind.OpenParenthesis);
            var parameters = ImmutableArray.CreateBuilder<ParameterToken>();
            while (Current.Kind != SyntaxKind.CloseParenthesis && Current.Kind != SyntaxKind.EndOfFile)
            {
                // A comma is required between parameters but not before the first one.
                if (parameters.Count > 0)
                    Match(SyntaxKind.Comma);
                // '(number a, b)' gives (type number, name a) and then (no type, name b).
                var first = MatchIdentifier();
                // A type name stands before the parameter's name: 'number a'.
                parameters.Add(Current.Kind == SyntaxKind.Identifier
                    ? new ParameterToken(first, MatchIdentifier())
                    : new ParameterToken(null, first));
                // An empty name means MatchIdentifier did not advance. Without this break the loop
                // would keep logging the same token; Match(CloseParenthesis) below then reports it
                // once more.
                if (first.Name == "")
                    break;
            }
            var closeParenthesis = Match(SyntaxKind.CloseParenthesis);
            var block = ParseBlock();
            var endToken = Match(SyntaxKind.EndKeyword);
            return new FunctionExpressionSyntax(functionToken, openParenthesis, parameters.ToImmutable(),
                closeParenthesis, block, endToken, functionToken.Kind == SyntaxKind.CoroutineKeyword);
        }

        /// <summary>
        /// ifToken is already consumed and is either 'if' or 'elseif'.
        /// </summary>
        private IfStatementSyntax ParseIfStatement(SyntaxToken ifToken)
        {
            var condition = new ExpressionStatementSyntax(ParseExpression());
            var thenToken = Match(SyntaxKind.ThenKeyword);
            var block = ParseBlock();
            switch (Current.Kind)
            {
                // For 'if a then x elseif b then y else z end', the recursive call parses the
                // whole rest, including the single 'end'. The outer if therefore matches no 'end'
                // of its own.
                case SyntaxKind.ElseIfKeyword:
                    var elseIf = new ElseIfStatementSyntax(ParseIfStatement(NextToken()));
                    return new IfStatementSyntax(ifToken, condition, thenToken, block, elseIf);
                case SyntaxKind.ElseKeyword:
                    var elseToken = NextToken();
                    var elseBlock = ParseBlock();
                    var elseStatement = new ElseStatementSyntax(elseToken, elseBlock, Match(SyntaxKind.EndKeyword));
                    return new IfStatementSyntax(ifToken, condition, thenToken, block, elseStatement);
                default:
                    return new IfStatementSyntax(ifToken, condition, thenToken, block, Match(SyntaxKind.EndKeyword));
            }
        }

        private StatementSyntax ParseWhileStatement()
        {
            var whileToken = NextToken();
            var expression = ParseExpression();
            var doToken = Match(SyntaxKind.DoKeyword);
            var block = ParseBlock();
            return new WhileStatementSyntax(whileToken, expression, doToken, block, Match(SyntaxKind.EndKeyword));
        }

        private StatementSyntax ParseForStatement()
        {
            var forToken = NextToken();
            var identifier = MatchIdentifier();
            // An '=' after the loop variable chooses the numeric form 'for i = 1, 10, 2 do';
            // anything else is taken as 'for k, v in e do'.
            if (Current.Kind == SyntaxKind.Equals)
            {
                var equalsToken = NextToken();
                var start = ParseExpression();
                var comma1 = Match(SyntaxKind.Comma);
                var stop = ParseExpression();
                // The step is optional. Without a third expression, comma2 and step stay null.
                SyntaxToken comma2 = null;
                ExpressionSyntax step = null;
                if (Current.Kind == SyntaxKind.Comma)
                {
                    comma2 = NextToken();
                    step = ParseExpression();
                }
                var doToken = Match(SyntaxKind.DoKeyword);
                var block = ParseBlock();
                return new NumericForStatementSyntax(forToken, identifier, equalsToken, start, comma1, stop, comma2,
                    step, doToken, block, Match(SyntaxKind.EndKeyword));
            }

            var variables = ImmutableArray.CreateBuilder<IdentifierToken>();
            variables.Add(identifier);
            while (Current.Kind == SyntaxKind.Comma)
            {
                NextToken();
                variables.Add(MatchIdentifier());
            }
            var inToken = Match(SyntaxKind.InKeyword);
            var enumerable = ParseExpression();
            var forDoToken = Match(SyntaxKind.DoKeyword);
            var forBlock = ParseBlock();
            return new GenericForStatementSyntax(forToken, variables.ToImmutable(), inToken, enumerable, forDoToken,
                forBlock, Match(SyntaxKind.EndKeyword));
        }

        private StatementSyntax ParseReturnStatement()
        {
            var returnToken = NextToken();
            // A return followed by a line break or by the end of its block returns nothing.
            if (returnToken is ReturnSyntaxToken {FollowedByLineBreak: true} || Current.Kind == SyntaxKind.EndKeyword ||
                Current.Kind == SyntaxKind.EndOfFile)
                return new ReturnStatementSyntax(returnToken, null);
            // Only one expression is parsed, so a return gives back a single expression node.
            return new ReturnStatementSyntax(returnToken, ParseExpression());
        }

        private StatementSyntax ParseExpressionOrAssignment()
        {
            // The whole left side is parsed first; only an '=' after it turns it into an
            // assignment.
            var expression = ParseExpression();
            if (Current.Kind != SyntaxKind.Equals)
                return new ExpressionStatementSyntax(expression);

            var equalsToken = NextToken();
            // The value is parsed before the target is checked, so the tokens of an invalid
            // assignment are still consumed.
            var value = ParseExpression();
            switch (expression)
            {
                // 'x = 1' is a plain assignment with no local token. 't[1] = 2' and 't.a = 2'
                // assign into a table, and any other target, such as 'f() = 1', is logged and
                // replaced by a bad expression.
                case VariableExpressionSyntax variable:
                    return new AssignmentStatementSyntax(null, variable, equalsToken, value);
                case IndexExpressionSyntax _:
                case FullStopIndexExpressionSyntax _:
                    return new TableAssigmentStatementSyntax(expression, equalsToken, value);
                default:
                    _diagnostics.LogError("Can't assign to this expression.", expression.Span);
                    return new ExpressionStatementSyntax(new BadExpressionSyntax(expression.Span));
            }
        }

        /// <summary>
        /// Precedence climbing. parentPrecedence is the precedence of the operator whose right
        /// operand is being parsed, and None at the top.
        /// </summary>
        private ExpressionSyntax ParseExpression(SyntaxKindPrecedence.Precedence parentPrecedence =
            SyntaxKindPrecedence.Precedence.None)
        {
            ExpressionSyntax left;
            var unaryPrecedence = Current.Kind.UnaryOperatorPrecedence();
            // A unary operator is taken only if it binds at least as tightly as its parent. Its
            // operand is parsed at the unary precedence, so higher-precedence binary operators
            // stay inside it. Otherwise the token falls through to ParsePrimaryExpression.
            if (unaryPrecedence != SyntaxKindPrecedence.Precedence.None && unaryPrecedence >= parentPrecedence)
            {
                var operatorToken = NextToken();
                left = new UnaryExpressionSyntax(operatorToken, ParseExpression(unaryPrecedence));
            }
            else
            {
                left = ParsePrimaryExpression();
            }

            while (true)
            {
                var precedence = Current.Kind.BinaryOperatorPrecedence();
                // Strict '>' makes equal precedences left-associative. For '1 - 2 - 3', the right
                // operand of the first '-' is parsed with parent '-', stops before the second '-',
                // and the loop then builds ((1 - 2) - 3).
                if (precedence == SyntaxKindPrecedence.Precedence.None || precedence <= parentPrecedence)
                    break;
                var operatorToken = NextToken();
                left = new BinaryExpressionSyntax(left, operatorToken, ParseExpression(precedence));
            }

            return left;
        }

        private ExpressionSyntax ParsePrimaryExpression()
        {
            ExpressionSyntax expression;
            // Every case consumes at least one token unless Current is EndOfFile, which keeps the
            // argument and table loops moving.
            switch (Current.Kind)
            {
                case SyntaxKind.OpenParenthesis:
                    var open = NextToken();
                    var inner = ParseExpression();
                    expression = new ParenthesizedExpressionSyntax(open, inner, Match(SyntaxKind.CloseParenthesis));
                    break;
                case SyntaxKind.TrueKeyword:
                case SyntaxKind.FalseKeyword:
                    var boolToken = NextToken();
                    expression = new LiteralExpressionSyntax(boolToken, boolToken.Kind == SyntaxKind.TrueKeyword);
                    break;
                case SyntaxKind.NilKeyword:
                    expression = new LiteralExpressionSyntax(NextToken(), null);
                    break;
                case SyntaxKind.Number:
                case SyntaxKind.String:
                    var literal = NextToken();
                    expression = new LiteralExpressionSyntax(literal, literal.Value);
                    break;
                case SyntaxKind.Identifier:
                    // The cast relies on tokens of kind Identifier being IdentifierToken
                    // instances; otherwise it throws.
                    expression = new VariableExpressionSyntax((IdentifierToken) NextToken());
                    break;
                case SyntaxKind.OpenBrace:
                    expression = ParseTable();
                    break;
                case SyntaxKind.FunctionKeyword:
                case SyntaxKind.CoroutineKeyword:
                    // An anonymous function: the keyword is consumed here and ParseFunctionRest
                    // reads the parameters, body and 'end'.
                    expression = ParseFunctionRest(NextToken());
                    break;
                default:
                    _diagnostics.LogError($"Unexpected token '{Current.Kind}'.", Current.Span);
                    // The bad token is skipped, and the result gets no postfix operations.
                    return new BadExpressionSyntax(NextToken().Span);
            }

            return ParsePostfix(expression);
        }

        /// <summary>
        /// Calls and index operations after an expression, chained: a.b.c(1)[2].
        /// </summary>
        private ExpressionSyntax ParsePostfix(ExpressionSyntax expression)
        {
            // Each pass wraps the previous result. In 'a.b(1)', a full-stop index on 'a' comes
            // first, then a call with argument 1.
            while (true)
            {
                switch (Current.Kind)
                {
                    case SyntaxKind.OpenParenthesis:
                        var open = NextToken();
                        var parameters = ImmutableArray.CreateBuilder<ExpressionSyntax>();
                        // EndOfFile ends the argument loop, so an unclosed call gives a missing
                        // ')' diagnostic instead of looping.
                        while (Current.Kind != SyntaxKind.CloseParenthesis && Current.Kind != SyntaxKind.EndOfFile)
                        {
                            if (parameters.Count > 0)
                                Match(SyntaxKind.Comma);
                            parameters.Add(ParseExpression());
                        }
                        expression = new FunctionCallExpressionSyntax(expression, open, parameters.ToImmutable(),
                            Match(SyntaxKind.CloseParenthesis));
                        break;
                    case SyntaxKind.OpenBracket:
                        var openBracket = NextToken();
                        var index = ParseExpression();
                        expression = new IndexExpressionSyntax(expression, openBracket, index,
                            Match(SyntaxKind.CloseBracket));
                        break;
                    case SyntaxKind.FullStop:
                        var fullStop = NextToken();
                        // The name after '.' must be an identifier. If it is not, an empty-named
                        // identifier is used and the error is logged.
                        expression = new FullStopIndexExpressionSyntax(expression, fullStop, MatchIdentifier());
                        break;
                    default:
                        return expression;
                }
            }
        }

        /// <summary>
        /// '{1, x = 2, function f() end}': each entry is an expression, an assignment or a function assignment.
        /// </summary>
        private ExpressionSyntax ParseTable()
        {
            var openBrace = NextToken();
            var entries = ImmutableArray.CreateBuilder<SyntaxNode>();
            while (Current.Kind != SyntaxKind.CloseBrace && Current.Kind != SyntaxKind.EndOfFile)
            {
                var start = _position;
                // 'function f' or 'coroutine f' is a named function entry, 'x =' is a keyed entry,
                // and anything else is a positional expression.
                if ((Current.Kind == SyntaxKind.FunctionKeyword || Current.Kind == SyntaxKind.CoroutineKeyword) &&
                    Next.Kind == SyntaxKind.Identifier)
                    entries.Add(ParseFunctionAssignment(null));
                else if (Current.Kind == SyntaxKind.Identifier && Next.Kind == SyntaxKind.Equals)
                {
                    var identifier = new VariableExpressionSyntax((IdentifierToken) NextToken());
                    var equalsToken = NextToken();
                    entries.Add(new AssignmentStatementSyntax(null, identifier, equalsToken, ParseExpression()));
                }
                else
                    entries.Add(new ExpressionStatementSyntax(ParseExpression()));

                // A comma after an entry is consumed, and a trailing one as in '{1,}' is accepted
                // because the loop then stops at '}'.
                if (Current.Kind == SyntaxKind.Comma)
                    NextToken();
                else if (Current.Kind != SyntaxKind.CloseBrace || _position == start)
                    Match(SyntaxKind.CloseBrace);
                // If an entry consumed nothing, one token is skipped so the loop moves on.
                if (_position == start)
                    NextToken();
            }
            // Consumes the closing brace, or logs it when the loop ended at EndOfFile.
            return new TableExpressionSyntax(openBrace, entries.ToImmutable(), Match(SyntaxKind.CloseBrace));
        }
    }
}
