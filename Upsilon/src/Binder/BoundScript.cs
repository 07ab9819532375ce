/*
 * Holds the root of a bound script: its top-level block, the binder scope built for it, its file
 * name and the owning Script. Both evaluation paths only forward to the top-level block. The
 * binder scope is kept for later use and is not read by evaluation.
 */
using System.Collections.Generic;
using Upsilon.BaseTypes;
using Upsilon.Evaluator;
using Upsilon.Exceptions;
using Upsilon.Text;

namespace Upsilon.Binder
{
    public class BoundScript : BoundStatement
    {
        public Script Script { get; }
        public BoundScript(BoundBlockStatement statement, TextSpan span, BoundScope scope, string fileName, Script script) : base(span)
        {
            Statement = statement;
            Scope = scope;
            FileName = fileName;
            Script = script;
        }

        /// <summary>
        /// FileName is the only member that can be set after construction.
        /// </summary>
        public string FileName { get; set; }

        public override BoundKind Kind => BoundKind.BoundScript;

        public override IEnumerable<BoundNode> GetChildren()
        {
            yield return Statement;
        }

        /// <summary>
        /// This top-level block is the only child reported for tree walks.
        /// </summary>
        public BoundBlockStatement Statement { get; }

        public BoundScope Scope { get; }

        /// <summary>
        /// Running the script runs its top-level block in the scope and state the caller supplies.
        /// </summary>
        internal override void Evaluate(EvaluationScope scope, Diagnostics diagnostics, ref EvaluationState state)
        {
            Statement.Evaluate(scope, diagnostics, ref state);
        }

        internal override System.Collections.IEnumerator EvaluateCoroutine(EvaluationScope scope, Diagnostics diagnostics, EvaluationState state)
        {
            return Statement.EvaluateCoroutine(scope, diagnostics, state);
        }
    }
}
