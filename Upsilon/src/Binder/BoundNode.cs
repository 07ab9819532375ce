/*
 * Base class of every bound tree node, holding its kind, source span and children, and finding the
 * nodes under a source position.
 */
using System.Collections.Generic;
using UText = Upsilon.Text;
using Upsilon.BaseTypes;
using Upsilon.Evaluator;

namespace Upsilon.Binder
{
	public abstract class BoundNode
	{
		public abstract BoundKind Kind { get; }
		public abstract IEnumerable<BoundNode> GetChildren();

		protected BoundNode(UText.TextSpan span)
		{
			Span = span;
		}

		public UText.TextSpan Span { get; }

		/// <summary>
		/// Yields every node whose span contains the position, deepest first. Matching children are
		/// searched recursively before this node is yielded, so the first result is the innermost
		/// match. Null children are skipped.
		/// </summary>
		public virtual IEnumerable<BoundNode> GetNodeAtPosition(int linePosition, int characterPosition)
		{
			foreach (var child in GetChildren())
			{
				if (child == null) continue;
				if (child.Span.Contains(linePosition, characterPosition))
				{
					foreach (var subChild in child.GetNodeAtPosition(linePosition, characterPosition))
					{
						yield return subChild;
					}
				}
			}

			if (Span.Contains(linePosition, characterPosition)) yield return this;
		}
	}
}
