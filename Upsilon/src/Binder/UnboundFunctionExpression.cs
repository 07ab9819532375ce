/*
 * Stands in for a function whose body has not been bound yet. It keeps the parsed block and the
 * name, and passes no bound block and an Unknown type to the base function expression.
 */
using System.Collections.Immutable;

using Upsilon.BaseTypes;
using Upsilon.Binder.VariableSymbols;
using Upsilon.Evaluator;
using Upsilon.Parser;
using Upsilon.Text;

namespace Upsilon.Binder
{
    public class UnboundFunctionExpression : BoundFunctionExpression
    {
        public UnboundFunctionExpression(ImmutableArray<BoundVariableSymbol> parameters, BlockStatementSyntax unboundBlock, TextSpan span, BoundScope scope, string name, bool isCoroutine) : base(parameters, null, span, scope, Type.Unknown, isCoroutine)
        {
            UnboundBlock = unboundBlock;
            Name = name;
        }

        public string Name { get; }
        public BlockStatementSyntax UnboundBlock { get; }

        /// <summary>
        /// Its kind is BoundPromise rather than a function kind, so code that switches on Kind can
        /// tell it apart from a bound function.
        /// </summary>
        public override BoundKind Kind => BoundKind.BoundPromise;
    }
}
