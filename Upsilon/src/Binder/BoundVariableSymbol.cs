/*
 * Reads a variable as an expression. It takes its static type from the symbol's TypeContainer and,
 * at run time, looks the symbol up through the evaluation scope chain.
 */
using Upsilon.BaseTypes;
using Upsilon.Binder.VariableSymbols;
using Upsilon.Evaluator;
using Upsilon.Exceptions;
using Upsilon.Parser;
using Upsilon.Text;
using System.Collections.Generic;

namespace Upsilon.Binder
{
    public class BoundVariableSymbol : BoundExpression
    {
        public BoundVariableSymbol(VariableSymbol variableSymbol, bool isCreation, TextSpan span) : base(span)
        {
            VariableSymbol = variableSymbol;
            IsCreation = isCreation;
        }

        public VariableSymbol VariableSymbol { get; }
        /// <summary>
        /// Records whether this reference is where the variable is created; evaluation does not
        /// read it.
        /// </summary>
        public bool IsCreation { get; }

        public override BoundKind Kind => BoundKind.BoundVariableSymbol;

        /// <summary>
        /// As a leaf with no children, a position lookup that reaches this node returns the node
        /// itself.
        /// </summary>
        public override IEnumerable<BoundNode> GetNodeAtPosition(int linePosition, int characterPosition)
        {
            yield return this;
        }

        public override IEnumerable<BoundNode> GetChildren()
        {
            yield break;
        }

        public override TypeContainer ValueType
        {
            get => VariableSymbol.TypeContainer;
        }

        /// <summary>
        /// A symbol with no binding in any reachable scope raises an EvaluationException that
        /// carries the script's file name, instead of yielding a null value.
        /// </summary>
        internal override ScriptType Evaluate(EvaluationScope scope, Diagnostics diagnostics, ref EvaluationState state)
        {
            if (scope.TryGet(VariableSymbol, out ScriptType scriptResult))
            {
                return scriptResult;
            }

            throw new EvaluationException(state.Script.FileName, "Cannot find variable: '" + VariableSymbol.Name + "'", Span);
        }
    }
}
