/*
 * Table whose host form is a Dictionary mapping each key to the host form of its value, while
 * script iteration yields the keys converted to script values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Upsilon.Evaluator;

namespace Upsilon.BaseTypes.ScriptTable
{
    public class GenericKeyedScriptTable : ScriptTable
    {
        public GenericKeyedScriptTable(EvaluationScope scope) : base(scope) { }

        public override System.Type GetCSharpType()
        {
            return typeof(Dictionary<string, object>);
        }

        public override object ToCSharpObject()
        {
            return EvaluationScope.Variables.ToDictionary(x => x.Key, x => x.Value.ToCSharpObject());
        }

        public override IEnumerator<ScriptType> GetScriptEnumerator()
        {
            // Yields keys only, in the scope's variable order; values are not part of this
            // enumeration.
            foreach (var variable in EvaluationScope.Variables)
            {
                yield return TypeConversion.ToScriptType(variable.Key);
            }

            yield break;
        }
    }
}
