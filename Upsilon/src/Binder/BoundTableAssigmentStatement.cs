/*
 * Assigns to a table element. It works out the target and the key from either a bracket index or a
 * full-stop member access, then evaluates the new value and stores it through IIndexable.Set.
 */
using Upsilon.BaseTypes;
using Upsilon.BaseTypes.ScriptTypeInterfaces;
using Upsilon.Evaluator;
using Upsilon.Text;
using System.Collections.Generic;

namespace Upsilon.Binder
{
    public class BoundTableAssigmentStatement : BoundStatement
    {
        public BoundExpression TableIndexExpression { get; }
        public BoundExpression Value { get; }

        public BoundTableAssigmentStatement(BoundExpression tableIndexExpression, BoundExpression value, TextSpan span) : base(span)
        {
            TableIndexExpression = tableIndexExpression;
            Value = value;
        }

        public override BoundKind Kind => BoundKind.BoundTableAssigmentStatement;

        public override IEnumerable<BoundNode> GetChildren()
        {
            yield return TableIndexExpression;
            yield return Value;
        }

        internal override void Evaluate(EvaluationScope scope, Diagnostics diagnostics, ref EvaluationState state)
        {
            ScriptType table;
            ScriptType index;
            // Any kind other than BoundIndexExpression is cast to a full-stop index, and the cast
            // throws for anything else.
            if (TableIndexExpression.Kind == BoundKind.BoundIndexExpression)
            {
                BoundIndexExpression tableIndex = (BoundIndexExpression)TableIndexExpression;
                // Bracket form: the table expression and then the index expression are evaluated,
                // in that order.
                table = tableIndex.Identifier.Evaluate(scope, diagnostics, ref state);
                index = tableIndex.Index.Evaluate(scope, diagnostics, ref state);
            }
            else
            {
                BoundFullStopIndexExpression tableIndex = (BoundFullStopIndexExpression)TableIndexExpression;
                table = tableIndex.Expression.Evaluate(scope, diagnostics, ref state);
                // Full-stop form: the member name is turned into a script value directly rather
                // than evaluated.
                index = TypeConversion.ToScriptType(tableIndex.Index);
            }
            // The table, the key and the value are all evaluated before the target is checked, so
            // their side effects happen even when the assignment then fails.
            ScriptType value = Value.Evaluate(scope, diagnostics, ref state);

            // A target that is not indexable throws a plain System.Exception instead of logging a
            // diagnostic.
            if (!(table is IIndexable indexable))
                throw new System.Exception("Cant assign to that");

            // The key is passed through its ToString text before Set, so a numeric index 1 arrives
            // as the text "1" converted by TypeConversion.
            indexable.Set(diagnostics, Span, TypeConversion.ToScriptType(index.ToString()), value);
        }

        internal override System.Collections.IEnumerator EvaluateCoroutine(EvaluationScope scope, Diagnostics diagnostics, EvaluationState state)
        {
            Evaluate(scope, diagnostics, ref state);
            yield break;
        }
    }
}
