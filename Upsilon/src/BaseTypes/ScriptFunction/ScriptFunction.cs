/*
 * Base for callable script values. Each subclass supplies a plain Run and an IEnumerator-producing
 * RunCoroutine, and IsCoroutine, fixed at construction, tells callers which of the two applies.
 */
using System.Collections;
using Upsilon.Evaluator;
using Upsilon.Text;

namespace Upsilon.BaseTypes.ScriptFunction
{
    public abstract class ScriptFunction : ScriptType
    {

        protected ScriptFunction(bool isCoroutine)
        {
            IsCoroutine = isCoroutine;
        }
        public override TypeContainer Type => TypeContainer.Function;

        public abstract ScriptType Run(Diagnostics diagnostics, ScriptType[] variables, Script script,
            EvaluationScope scope, TextSpan span);

        public abstract IEnumerator RunCoroutine(Diagnostics diagnostics, ScriptType[] variables, Script script,
            EvaluationScope scope, TextSpan span);

        public override object ToCSharpObject()
        {
            // The host form is the function object itself, not a converted delegate.
            return this;
        }

        public override System.Type? GetCSharpType()
        {
            // No fixed host type is reported for a function.
            return null;
        }
        
        public bool IsCoroutine { get; }
    }
}
