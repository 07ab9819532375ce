/*
 * Table helpers for scripts: a membership test over any iterable, and removal by value from either
 * a host list or a numbered script table.
 */
using System.Collections.Generic;
using Upsilon.BaseTypes;
using Upsilon.BaseTypes.ScriptTable;
using Upsilon.BaseTypes.ScriptTypeInterfaces;
using Upsilon.BaseTypes.UserData;

namespace Upsilon.StandardLibraries
{
    class ListLibrary
    {
        [ScriptFunction("contains", "Returns a boolean that defines whether a table contains a value")]
        public ScriptBoolean Contains(IIterable table, ScriptType obj)
        {
            IEnumerator<ScriptType> enumerator = table.GetScriptEnumerator();
            while (enumerator.MoveNext())
            {
                // The enumerator gives the keys; the values are compared by their Equals.
                ScriptType current = table.GetValueFromIndex(enumerator.Current);
                // Returns at the first match, so any later duplicates are never visited.
                if (current.Equals(obj))
                    return true;
            }

            return false;
        }

        [ScriptFunction("remove", "Removes an object from a table.")]
        public void Remove(ListUserData userList, ScriptType obj)
        {
            // The host list holds host values, so the script value is unwrapped first.
            userList.List.Remove(obj.ToCSharpObject());
        }

        [ScriptFunction("remove", "Removes an object from a table.")]
        public void Remove(NumeratedScriptTable scriptTable, ScriptType obj)
        {
            var enumerator = scriptTable.GetEnumerator();
            // Matching positions are gathered first and written only after enumeration ends, so
            // the table is not changed while its enumerator is live. Positions count from 1 in
            // enumeration order: for the values a, b, a and obj a, positions 1 and 3 receive
            // ScriptNull.
            List<int> indexList = new List<int>();
            int i = 1;
            while (enumerator.MoveNext())
            {
                ScriptType current = enumerator.Current;
                if (current.Equals(obj))
                    indexList.Add(i);
                i++;
            }
            enumerator.Dispose();
            foreach (int index in indexList)
            {
                scriptTable.Set(null, default, index.ToScriptType(), new ScriptNull());
            }
        }
    }
}
