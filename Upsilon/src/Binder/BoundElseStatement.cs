/*
 * Runs the else branch of an if statement by handing both the plain and the coroutine evaluation
 * straight to its block, with the caller's scope and state.
 */
using System.Collections.Generic;
using Upsilon.Evaluator;
using Upsilon.Text;

namespace Upsilon.Binder
{
    public class BoundElseStatement : BoundStatement
    {
        public BoundBlockStatement Block { get; }

        public BoundElseStatement(BoundBlockStatement block, TextSpan span) : base(span)
        {
            Block = block;
        }

        public override BoundKind Kind => BoundKind.BoundElseStatement;

        public override IEnumerable<BoundNode> GetChildren()
        {
            yield return Block;
        }

        /// <summary>
        /// The block runs in the same scope and state the if statement received, so return and
        /// break flags set inside reach the enclosing code unchanged.
        /// </summary>
        internal override void Evaluate(EvaluationScope scope, Diagnostics diagnostics, ref EvaluationState state)
        {
            Block.Evaluate(scope, diagnostics, ref state);
        }

        internal override System.Collections.IEnumerator EvaluateCoroutine(EvaluationScope scope, Diagnostics diagnostics, EvaluationState state)
        {
            return Block.EvaluateCoroutine(scope, diagnostics, state);
        }
    }
}
