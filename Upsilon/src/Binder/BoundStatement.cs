/*
 * Base for every executable bound statement. Each subclass must provide an eager Evaluate and a
 * coroutine form that can yield part of the way through.
 */
using Upsilon.Evaluator;
using Upsilon.Text;

namespace Upsilon.Binder
{
    public abstract class BoundStatement : BoundNode
    {
        internal abstract void Evaluate(EvaluationScope scope, Diagnostics diagnostics, ref EvaluationState state);

        internal abstract System.Collections.IEnumerator EvaluateCoroutine(EvaluationScope scope, Diagnostics diagnostics, EvaluationState state);

        protected BoundStatement(TextSpan span) : base(span)
        {
        }

        /// <summary>
        /// A per-statement flag that the binder assembly can set and clear.
        /// </summary>
        internal bool HasBreakpoint { get; set; }
    }
}
