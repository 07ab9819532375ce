/*
 * Array-like table over the same scope storage as other tables. Script iteration yields keys, C#
 * enumeration yields values, and the host form is an object array of the values' host forms.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Upsilon.Evaluator;

namespace Upsilon.BaseTypes.ScriptTable
{
    public class NumeratedScriptTable : ScriptTable, IEnumerable<ScriptType>
    {
        public NumeratedScriptTable(EvaluationScope scope) : base(scope) { }

        public override IEnumerator<ScriptType> GetScriptEnumerator()
        {
            foreach (var variable in EvaluationScope.Variables)
            {
                // Keys are converted from their stored string form.
                yield return TypeConversion.ToScriptType(variable.Key);
            }

            yield break;
        }

        public override System.Type GetCSharpType()
        {
            return typeof(IEnumerable<object>);
        }

        public override object ToCSharpObject()
        {
            // Keys are dropped: array positions follow the scope's enumeration order, not the
            // keys' numeric values.
            return EvaluationScope.Variables.Select(x => x.Value.ToCSharpObject()).ToArray();
        }

        public IEnumerator<ScriptType> GetEnumerator()
        {
            foreach (var variable in EvaluationScope.Variables)
            {
                // Yields the stored script values themselves, unconverted.
                yield return variable.Value;
            }

            yield break;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
