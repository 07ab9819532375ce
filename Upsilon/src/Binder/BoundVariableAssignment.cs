/*
 * Assigns one evaluated value to a single variable. It either defines a new local in the current
 * scope or updates the nearest scope that already holds the symbol. The coroutine form runs the
 * whole assignment in one step and yields nothing.
 */
using Upsilon.BaseTypes;
using Upsilon.Binder.VariableSymbols;
using Upsilon.Evaluator;
using Upsilon.Text;
using System.Collections.Generic;

namespace Upsilon.Binder
{
    public class BoundVariableAssignment : BoundStatement
    {
        public BoundVariableSymbol Variable { get; }
        public BoundExpression BoundExpression { get; }

        /// <summary>
        /// True for a `local` definition, which always makes a fresh binding even if an outer scope
        /// has the same symbol.
        /// </summary>
        public bool IsLocalDefinition { get; }

        public BoundVariableAssignment(BoundVariableSymbol variable, BoundExpression boundExpression, bool isLocalDefinition, TextSpan span) : base(span)
        {
            Variable = variable;
            BoundExpression = boundExpression;
            IsLocalDefinition = isLocalDefinition;
        }

        public override BoundKind Kind => BoundKind.BoundAssignmentStatement;

        /// <summary>
        /// The target variable is not listed as a child; only the value expression is.
        /// </summary>
        public override IEnumerable<BoundNode> GetChildren()
        {
            yield return BoundExpression;
        }
        
        internal override void Evaluate(EvaluationScope scope, Diagnostics diagnostics, ref EvaluationState state)
        {
            // The value is evaluated before the variable is created or assigned.
            ScriptType value = BoundExpression.Evaluate(scope, diagnostics, ref state);
            if (IsLocalDefinition)
            {
                // Defining a local binds the symbol in the current scope, shadowing any outer
                // binding.
                scope.CreateLocal(Variable.VariableSymbol, value);
            }
            else
            {
                // A plain assignment updates whichever enclosing scope holds the symbol first.
                scope.AssignToNearest(Variable.VariableSymbol, value);
            }
        }

        internal override System.Collections.IEnumerator EvaluateCoroutine(EvaluationScope scope, Diagnostics diagnostics, EvaluationState state)
        {
            Evaluate(scope, diagnostics, ref state);
            yield break;
        }
    }
}
