/*
 * Base for script tables that keeps every entry as a named variable in its own EvaluationScope.
 * Indexes of any type are turned into strings, so two indexes with the same ToString text address
 * the same entry. Reading a missing key gives ScriptNull, storing nil deletes the key, and Length
 * counts the scope's variables.
 */
using System.Collections.Generic;
using Upsilon.BaseTypes.Number;
using Upsilon.BaseTypes.ScriptTypeInterfaces;
using Upsilon.Binder.VariableSymbols;
using Upsilon.Evaluator;
using Upsilon.Text;

namespace Upsilon.BaseTypes.ScriptTable
{
    public abstract class ScriptTable : ScriptType, IIndexable, IScopeOwner, IIterable, ILengthType
    {
        public ScriptTable(EvaluationScope scope)
        {
            EvaluationScope = scope;
        }

        public override TypeContainer Type => TypeContainer.Table;

        public EvaluationScope EvaluationScope { get; }

        public abstract IEnumerator<ScriptType> GetScriptEnumerator();

        public ScriptType Get(Diagnostics diagnostics, TextSpan span, ScriptType index, EvaluationScope scope)
        {
            var tableString = index.ToString();
            if (EvaluationScope.TryGet(tableString, out ScriptType value))
            {
                return value;
            }

            // A missing key is not an error; it reads as nil.
            return new ScriptNull();
        }

        public void Set(Diagnostics diagnostics, TextSpan span, ScriptType index, ScriptType value)
        {
            var tableString = index.ToString();
            // Assigning nil removes the entry instead of storing a nil value; any other value is
            // stored under a new local symbol typed from that value.
            if (value.Type == TypeContainer.Nil)
            {
                EvaluationScope.Delete(tableString);
            }
            else
                EvaluationScope.CreateLocal(new VariableSymbol(tableString, value.Type, false), value);
        }

        public ScriptType GetValueFromIndex(ScriptType index)
        {
            if (EvaluationScope.TryGet(index.ToString(), out ScriptType val))
            {
                return val;
            }

            return new ScriptNull();
        }

        /// <summary>
        /// Counts all entries whatever their keys; for example keys "1", "2" and "x" give 3.
        /// </summary>
        public ScriptNumberLong Length()
        {
            return new ScriptNumberLong(EvaluationScope.Variables.Count);
        }
    }
}
