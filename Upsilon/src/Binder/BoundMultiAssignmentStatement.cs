/*
 * Unpacks one evaluated value into several variables by reading its elements in order, starting at
 * position 1. Each variable is then created as a local or assigned to the nearest existing
 * binding. The coroutine form runs the whole assignment in one step and yields nothing.
 */
using Upsilon.BaseTypes;
using Upsilon.BaseTypes.Number;
using Upsilon.BaseTypes.ScriptTypeInterfaces;
using Upsilon.Binder.VariableSymbols;
using Upsilon.Evaluator;
using Upsilon.Text;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Upsilon.Binder
{
    public class BoundMultiAssignmentStatement : BoundStatement
    {
        public ImmutableArray<VariableSymbol> Variables { get; }
        public BoundExpression Assignment { get; }

        public BoundMultiAssignmentStatement(ImmutableArray<VariableSymbol> variables, BoundExpression assignment, TextSpan span) : base(span)
        {
            Variables = variables;
            Assignment = assignment;
        }

        public override BoundKind Kind => BoundKind.BoundMultiAssignmentStatement;

        /// <summary>
        /// Only the assigned expression is reported as a child; the target variables are symbols,
        /// not bound nodes.
        /// </summary>
        public override IEnumerable<BoundNode> GetChildren()
        {
            yield return Assignment;
        }

        internal override void Evaluate(EvaluationScope scope, Diagnostics diagnostics, ref EvaluationState state)
        {
            // The right side is evaluated once; it must come out as an IIndexable, or no variable
            // is touched.
            var scriptType = Assignment.Evaluate(scope, diagnostics, ref state);
            if (scriptType is IIndexable indexable)
            {
                for (int i = 0; i < Variables.Length; i++)
                {
                    var variable = Variables[i];
                    // Null and `_` entries are skipped, but the loop index still advances, so
                    // later variables keep their positions.
                    if (variable == null)
                        continue;
                    //When we name it `_`, it's a unused/throwaway variable, e.g. when we iterate and we don't need the index.
                    if (variable.Name == "_")
                        continue;
                    // Positions are 1-based: for `a, _, c = t`, a gets t[1], the throwaway skips
                    // t[2], and c gets t[3].
                    var item = indexable.Get(diagnostics, Span, new ScriptNumberLong(i + 1), scope);

                    // Local targets get a new binding in the current scope; any other target
                    // overwrites the nearest scope that already holds it.
                    if (variable.Local)
                        scope.CreateLocal(variable, item);
                    else
                        scope.AssignToNearest(variable, item);

                }
            }
            else
            {
                // A value that is not indexable is reported as an error and nothing is assigned.
                diagnostics.LogError($"Can't assign type '{scriptType.Type}' to multiple variables.", Span);
            }
        }

        internal override System.Collections.IEnumerator EvaluateCoroutine(EvaluationScope scope, Diagnostics diagnostics, EvaluationState state)
        {
            Evaluate(scope, diagnostics, ref state);
            yield break;
        }
    }
}
