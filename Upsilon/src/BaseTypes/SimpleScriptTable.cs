/*
 * Wraps a list of script values as a read-only table: scripts read it through Get with 1-based
 * string or number indices, C# callers use the 0-based indexer, and any write through Set throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Upsilon.BaseTypes.Number;
using Upsilon.BaseTypes.ScriptTypeInterfaces;
using Upsilon.Evaluator;
using Upsilon.Text;

namespace Upsilon.BaseTypes
{
    /// <summary>
    /// A fixed, read-only list, indexed from 1 by scripts and from 0 through the C# indexer.
    /// </summary>
    class SimpleScriptTable : ScriptType, IIndexable
    {
        /// <summary>
        /// The list is stored as passed in, without copying, so ToCSharpObject and GetCSharpType
        /// expose this same instance.
        /// </summary>
        private readonly IList<ScriptType> _objects;

        public SimpleScriptTable(IList<ScriptType> objects)
        {
            _objects = objects;
        }

        public ScriptType Get(Diagnostics diagnostics, TextSpan span, ScriptType index, EvaluationScope scope)
        {
            int i;
            switch (index.Type.Type)
            {
                case BaseTypes.Type.String:
                    var str = (ScriptString)index;
                    // Script indices start at 1, so "1" reads _objects[0].
                    i = int.Parse(str.Value)-1;
                    break;
                case BaseTypes.Type.Number:
                    // A number index is converted with Convert.ToInt32 before the shift, so 2.0
                    // reads _objects[1].
                    i = System.Convert.ToInt32(index.ToCSharpObject())-1;
                    break;
                default:
                    return null;
            }
            return _objects[i];
        }

        /// <summary>
        /// No shift here: this[0] returns the element a script reads with index 1.
        /// </summary>
        public ScriptType this[int index] => _objects[index];

        public void Set(Diagnostics diagnostics, TextSpan span, ScriptType index, ScriptType value)
        {
            throw new NotSupportedException();
        }

        public override TypeContainer Type => BaseTypes.Type.Table;
        public override object ToCSharpObject()
        {
            return _objects;
        }

        public override System.Type GetCSharpType()
        {
            return _objects.GetType();
        }

        public override string ToString()
        {
            // The tripled braces emit literal braces around the joined items, so elements 1 and a
            // print as {1, a}.
            return $"{{{string.Join(", ", _objects.Select(x => x.ToString()))}}}";
        }
    }
}
