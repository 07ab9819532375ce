/*
 * A function parameter node: an identifier with an optional type name in front of it.
 */
using System;
using System.Collections.Generic;
using Upsilon.Text;

namespace Upsilon.Parser
{
	public class ParameterToken : SyntaxNode
	{
		public ParameterToken(IdentifierToken typeName, IdentifierToken identifierName)
		{
			TypeName = typeName;
			IdentifierName = identifierName;

			TextSpan spanStart = identifierName.Span;

			// Without a type name the span is just the identifier's; ChildNodes still yields the
			// null TypeName.
			if (typeName != null)
				spanStart = typeName.Span;

			Span = TextSpan.Between(spanStart, identifierName.Span);
		}

		public IdentifierToken TypeName { get; }
		public IdentifierToken IdentifierName { get; }

		public override SyntaxKind Kind => SyntaxKind.Parameter;

		public override IEnumerable<SyntaxNode> ChildNodes()
		{
			yield return TypeName;
			yield return IdentifierName;
		}
	}
}
