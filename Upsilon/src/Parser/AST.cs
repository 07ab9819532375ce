/*
 * Defines the expression nodes of the syntax tree that the parser builds. Each node takes its
 * tokens and sub-expressions in its constructor and stores them in read-only properties. Most
 * nodes also compute their Span there with TextSpan.Between, from their first child to their last,
 * so the span covers the node's whole source text. ChildNodes yields the children in source order,
 * tokens included, so a caller can walk any node without knowing its kind. Kind identifies the
 * node type for switches over SyntaxKind.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using Upsilon.Text;

namespace Upsilon.Parser
{
	/// <summary>
	/// Placeholder node for input that could not be parsed as an expression; it has no children,
	/// and its span is only what the caller passes in.
	/// </summary>
	public class BadExpressionSyntax : ExpressionSyntax
	{
		public BadExpressionSyntax(TextSpan span)
		{
			Span = span;
		}

		public override SyntaxKind Kind => SyntaxKind.BadExpression;

		public override IEnumerable<SyntaxNode> ChildNodes()
		{
			yield break;
		}
	}

	public sealed class BinaryExpressionSyntax : ExpressionSyntax
	{
		public BinaryExpressionSyntax(ExpressionSyntax left, SyntaxToken @operator, ExpressionSyntax right)
		{
			Left = left;
			Operator = @operator;
			Right = right;

			// The span runs from the start of the left operand to the end of the right one, and
			// the operator lies between them, so it needs no part in the computation.
			Span = TextSpan.Between(left.Span, right.Span);
		}

		public override SyntaxKind Kind => SyntaxKind.BinaryExpression;
		public ExpressionSyntax Left { get; }
		public SyntaxToken Operator { get; }
		public ExpressionSyntax Right { get; }

		/// <summary>
		/// Yields left operand, operator and right operand in the order they appear in the text.
		/// </summary>
		public override IEnumerable<SyntaxNode> ChildNodes()
		{
			yield return Left;
			yield return Operator;
			yield return Right;
		}
	}

	/// <summary>
	/// Generic expression statement.
	/// </summary>
	public abstract class ExpressionSyntax : SyntaxNode
	{
	}

	public class FunctionCallExpressionSyntax : ExpressionSyntax
	{
		/// <summary>
		/// The callee is any expression, not only a name, so a call on an index result or on
		/// another call's result is represented by nesting.
		/// </summary>
		public ExpressionSyntax Identifier { get; }
		public SyntaxToken OpenParenthesis { get; }
		/// <summary>
		/// Holds only the argument expressions; the separating commas are not kept, so ChildNodes
		/// cannot reproduce them.
		/// </summary>
		public ImmutableArray<ExpressionSyntax> Parameters { get; }
		public SyntaxToken CloseParenthesis { get; }

		public FunctionCallExpressionSyntax(ExpressionSyntax identifier, SyntaxToken openParenthesis, ImmutableArray<ExpressionSyntax> parameters, SyntaxToken closeParenthesis)
		{
			Identifier = identifier;
			OpenParenthesis = openParenthesis;
			Parameters = parameters;
			CloseParenthesis = closeParenthesis;

			// The span starts at the callee and ends at the closing parenthesis, so for a nested
			// callee it grows to include the callee's whole text.
			Span = TextSpan.Between(Identifier.Span, CloseParenthesis.Span);
		}

		public override SyntaxKind Kind => SyntaxKind.FunctionCallExpression;

		public override IEnumerable<SyntaxNode> ChildNodes()
		{
			yield return Identifier;
			yield return OpenParenthesis;
			foreach (ExpressionSyntax parameter in Parameters)
				yield return parameter;
			yield return CloseParenthesis;
		}
	}

	public class FunctionExpressionSyntax : ExpressionSyntax
	{
		public SyntaxToken FunctionToken { get; }
		public SyntaxToken OpenParenthesis { get; }
		/// <summary>
		/// Each parameter is a ParameterToken node carrying an optional type name and the
		/// identifier.
		/// </summary>
		public ImmutableArray<ParameterToken> Parameters { get; }
		public SyntaxToken CloseParenthesis { get; }
		public BlockStatementSyntax Block { get; }
		public SyntaxToken EndToken { get; }
		/// <summary>
		/// Stored as a flag only; it is not a child node and does not affect Span or ChildNodes.
		/// </summary>
		public bool IsCoroutine { get; }

		public FunctionExpressionSyntax(SyntaxToken functionToken
			, SyntaxToken openParenthesis
			, ImmutableArray<ParameterToken> parameters
			, SyntaxToken closeParenthesis
			, BlockStatementSyntax block
			, SyntaxToken endToken
			, bool isCoroutine)
		{
			FunctionToken = functionToken;
			OpenParenthesis = openParenthesis;
			Parameters = parameters;
			CloseParenthesis = closeParenthesis;
			Block = block;
			EndToken = endToken;
			IsCoroutine = isCoroutine;

			// The span runs from the function keyword through the end token, covering the
			// parameter list and the body.
			Span = TextSpan.Between(FunctionToken.Span, endToken.Span);
		}

		public override SyntaxKind Kind => SyntaxKind.FunctionExpression;

		/// <summary>
		/// The body is yielded as a single BlockStatementSyntax child, not as its individual
		/// statements.
		/// </summary>
		public override IEnumerable<SyntaxNode> ChildNodes()
		{
			yield return FunctionToken;
			yield return OpenParenthesis;

			foreach (ParameterToken identifierToken in Parameters)
				yield return identifierToken;

			yield return CloseParenthesis;
			yield return Block;
			yield return EndToken;
		}
	}

	/// <summary>
	/// Represents an index operation
	/// </summary>
	public class IndexExpressionSyntax : ExpressionSyntax
	{
		public ExpressionSyntax Expression { get; }
		public SyntaxToken OpenBracket { get; }
		/// <summary>
		/// The index is a full expression, unlike FullStopIndexExpressionSyntax, whose index is a
		/// bare identifier.
		/// </summary>
		public ExpressionSyntax Index { get; }
		public SyntaxToken CloseBracket { get; }

		public IndexExpressionSyntax(ExpressionSyntax expression, SyntaxToken openBracket, ExpressionSyntax index, SyntaxToken closeBracket)
		{
			Expression = expression;
			OpenBracket = openBracket;
			Index = index;
			CloseBracket = closeBracket;

			Span = TextSpan.Between(expression.Span, closeBracket.Span);
		}

		public override SyntaxKind Kind => SyntaxKind.IndexExpression;

		public override IEnumerable<SyntaxNode> ChildNodes()
		{
			yield return Expression;
			yield return OpenBracket;
			yield return Index;
			yield return CloseBracket;
		}
	}

	/// <summary>
	/// Represents an index operation
	/// </summary>
	public class FullStopIndexExpressionSyntax : ExpressionSyntax
	{
		public ExpressionSyntax Expression { get; }
		public SyntaxToken FullStop { get; }
		/// <summary>
		/// Only an identifier may follow the full stop, so in a.b the b is kept as an
		/// IdentifierToken rather than wrapped in an expression node.
		/// </summary>
		public IdentifierToken Index { get; }

		public FullStopIndexExpressionSyntax(ExpressionSyntax expression, SyntaxToken fullStop, IdentifierToken index)
		{
			Expression = expression;
			FullStop = fullStop;
			Index = index;

			// The span ends where the identifier ends, because this form has no closing token.
			Span = TextSpan.Between(expression.Span, Index.Span);
		}

		public override SyntaxKind Kind => SyntaxKind.FullStopIndexExpression;

		public override IEnumerable<SyntaxNode> ChildNodes()
		{
			yield return Expression;
			yield return FullStop;
			yield return Index;
		}
	}

	public sealed class LiteralExpressionSyntax : ExpressionSyntax
	{
		/// <summary>
		/// Value is supplied separately from the token and is not derived from it here; Span is
		/// simply the token's own span.
		/// </summary>
		public LiteralExpressionSyntax(SyntaxToken literal, object value)
		{
			Literal = literal;
			Value = value;
			Span = literal.Span;
		}

		public override SyntaxKind Kind => SyntaxKind.LiteralExpression;
		public SyntaxToken Literal { get; }
		public object Value { get; }

		public override IEnumerable<SyntaxNode> ChildNodes()
		{
			yield return Literal;
		}
	}

	public class ParenthesizedExpressionSyntax : ExpressionSyntax
	{
		public ParenthesizedExpressionSyntax(SyntaxToken openParenthesis, ExpressionSyntax expression, SyntaxToken closeParenthesis)
		{
			OpenParenthesis = openParenthesis;
			Expression = expression;
			CloseParenthesis = closeParenthesis;
			// The span includes both parentheses, so it is wider than the inner expression's span.
			Span = TextSpan.Between(OpenParenthesis.Span, CloseParenthesis.Span);
		}

		public override SyntaxKind Kind => SyntaxKind.ParenthesizedExpression;
		public SyntaxToken OpenParenthesis { get; }
		public ExpressionSyntax Expression { get; }
		public SyntaxToken CloseParenthesis { get; }

		public override IEnumerable<SyntaxNode> ChildNodes()
		{
			yield return OpenParenthesis;
			yield return Expression;
			yield return CloseParenthesis;
		}
	}

	public sealed class TableExpressionSyntax : ExpressionSyntax
	{
		/// <summary>
		/// Entries are typed as SyntaxNode rather than ExpressionSyntax, so a table may hold nodes
		/// that are not expressions; separators between entries are not stored.
		/// </summary>
		public TableExpressionSyntax(SyntaxToken openBrace, ImmutableArray<SyntaxNode> expressions, SyntaxToken closeBrace)
		{
			Expressions = expressions;
			OpenBrace = openBrace;
			CloseBrace = closeBrace;

			Span = TextSpan.Between(OpenBrace.Span, CloseBrace.Span);
		}

		public override SyntaxKind Kind => SyntaxKind.TableExpression;
		public SyntaxToken OpenBrace { get; }
		public ImmutableArray<SyntaxNode> Expressions { get; }
		public SyntaxToken CloseBrace { get; }

		public override IEnumerable<SyntaxNode> ChildNodes()
		{
			yield return OpenBrace;

			// An empty table yields only the two braces.
			foreach (SyntaxNode e in Expressions)
				yield return e;

			yield return CloseBrace;
		}
	}

	public class UnaryExpressionSyntax : ExpressionSyntax
	{
		public UnaryExpressionSyntax(SyntaxToken @operator, ExpressionSyntax expression)
		{
			Operator = @operator;
			Expression = expression;

			// The operator comes before its operand, so the span runs from the operator to the end
			// of the expression.
			Span = TextSpan.Between(Operator.Span, expression.Span);
		}

		public override SyntaxKind Kind => SyntaxKind.UnaryExpression;
		public SyntaxToken Operator { get; }
		public ExpressionSyntax Expression { get; }

		public override IEnumerable<SyntaxNode> ChildNodes()
		{
			yield return Operator;
			yield return Expression;
		}
	}

	public class VariableExpressionSyntax : ExpressionSyntax
	{
		public IdentifierToken Identifier { get; }

		public VariableExpressionSyntax(IdentifierToken identifier)
		{
			Identifier = identifier;

			// The span is the identifier's own span, because the node wraps a single token.
			Span = Identifier.Span;
		}

		public override SyntaxKind Kind => SyntaxKind.VariableExpression;


		public override IEnumerable<SyntaxNode> ChildNodes()
		{
			yield return Identifier;
		}
	}
}
