/*
 * Binder symbol for a table that records the symbols of its named fields. ContentAware is true
 * only when a field dictionary is supplied, and false when the table starts with a fresh empty
 * one.
 */
using Upsilon.BaseTypes;

namespace Upsilon.Binder.VariableSymbols
{
    using System.Collections.Generic;
    using System.Collections.Immutable;

    public class TableVariableSymbol : VariableSymbol
    {
        public Dictionary<string, VariableSymbol> Variables { get; }
        public bool ContentAware { get; }

        public TableVariableSymbol(string name, bool local, Dictionary<string, VariableSymbol> variables, TypeContainer type) : base(name, type, local)
        {
            Variables = variables;
            ContentAware = true;
        }

        public TableVariableSymbol(string name, bool local, TypeContainer type) : base(name, type, local)
        {
            Variables = new Dictionary<string, VariableSymbol>();
            ContentAware = false;
        }
    }
}
