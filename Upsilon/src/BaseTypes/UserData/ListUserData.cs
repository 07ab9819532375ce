/*
 * Exposes a host IList, including arrays, to scripts. Reads and writes take a number or numeric
 * string index, and a write one past the end appends. Length is the element count, iteration
 * yields the index keys, and GetValueFromIndex reads the element for one of them. The script type
 * is a composite of Number and the element type, fixed when the wrapper is built.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Upsilon.BaseTypes.Number;
using Upsilon.BaseTypes.ScriptTypeInterfaces;
using Upsilon.Evaluator;
using Upsilon.Exceptions;
using Upsilon.Text;
using static Upsilon.BoundTypes.BoundTypeHandler;

namespace Upsilon.BaseTypes.UserData
{
    /// <summary>
    /// Script indices are 1-based, and every read and write subtracts one. Iteration yields the
    /// same 1-based keys.
    /// </summary>
    internal class ListUserData : ScriptType, IUserData, IIndexable, IIterable, ILengthType
    {
        public IList List { get; }

        public string TypeName { get; }

        /// <summary>
        /// For an array, the element type comes from GetElementType; otherwise it is the first
        /// generic argument. When the element type has no bound name, it gets an undefined
        /// container instead.
        /// </summary>
        public ListUserData(IList list)
        {
            List = list;

            System.Type listType = list.GetType();
            System.Type innerType;

            if (listType.IsArray)
            {
                innerType = listType.GetElementType();
                TypeName = GetTypeName(innerType);
            }
            else
            {
                // A list type without a generic argument of its own holds objects.
                innerType = listType.GetGenericArguments().FirstOrDefault() ?? typeof(object);
                TypeName = GetTypeName(innerType);
            }

            if (TypeName is null)
            {
                Type = new CompositeTypeContainer(new TypeContainer[] {Upsilon.BaseTypes.Type.Number, new UndefinedUserDataTypeContainer(innerType)}.ToImmutableArray());
                return;
            }

            Type = new CompositeTypeContainer(new TypeContainer[] {Upsilon.BaseTypes.Type.Number, new TypeContainer(TypeName)}.ToImmutableArray());
        }

        /// <summary>
        /// Example: the string "3" and the number 3 both read List[2]. An index of any other script
        /// type returns null rather than ScriptNull, and an out-of-range index is left to the
        /// list's indexer.
        /// </summary>
        public ScriptType Get(Diagnostics diagnostics, TextSpan span, ScriptType index, EvaluationScope scope)
        {
            int ind;
            if (index.Type == Upsilon.BaseTypes.Type.String)
            {
                var stringIndex = (ScriptString)index;
                ind = int.Parse(stringIndex.Value) - 1;
            }
            else if (index.Type == Upsilon.BaseTypes.Type.Number)
            {
                ind = System.Convert.ToInt32(index.ToCSharpObject()) - 1;
            }
            else
            {
                return null;
            }

            return List[ind].ToScriptType();
        }

        /// <summary>
        /// Unknown-typed indices are read as numbers; any type other than number, unknown or string
        /// throws a script runtime exception.
        /// </summary>
        public void Set(Diagnostics diagnostics, TextSpan span, ScriptType scriptIndex, ScriptType value)
        {
            int ind = -1;
            if (scriptIndex.Type == Upsilon.BaseTypes.Type.Number
                || scriptIndex.Type == Upsilon.BaseTypes.Type.Unknown)
            {
                ind = System.Convert.ToInt32(scriptIndex.ToCSharpObject());
            }
            else if (scriptIndex.Type == Upsilon.BaseTypes.Type.String)
            {
                ind = int.Parse(((ScriptString)scriptIndex).Value);
            }
            else
            {
                throw new ScriptRuntimeException(null, $"Tried indexing a CSharp list with a value that's not an integer. Value: {scriptIndex.ToCSharpObject()}", span, diagnostics.ScriptString.GetSpan(span));
            }

            ind--;

            // Example with three items: script index 4 becomes 3, which equals Count and appends;
            // script index 6 becomes 5 and throws here.
            if (ind > List.Count)
            {
                throw new System.Exception($"Tried adding an item to a list at position {ind}, but list is only of length {List.Count}");
            }

            if (ind == List.Count)
            {
                List.Add(value.ToCSharpObject());
            }
            else
            {
                List[ind] = value.ToCSharpObject();
            }
        }
        
        public override TypeContainer Type { get; }

        public override object ToCSharpObject()
        {
            return List;
        }

        public override System.Type GetCSharpType()
        {
            return List.GetType();
        }

        /// <summary>
        /// The cast assumes keys from GetScriptEnumerator, which are always ScriptNumberLong
        /// values.
        /// </summary>
        public ScriptType GetValueFromIndex(ScriptType index)
        {
            var numberIndex = (ScriptNumberLong) index;
            // Keys start at 1, like the indices Get takes.
            return List[(int) numberIndex.Value - 1].ToScriptType();
        }

        public IEnumerator<ScriptType> GetScriptEnumerator()
        {
            // Yields 1 to Count. Count is read on each step, so items added during iteration are
            // also visited.
            for (int i = 0; i < List.Count; i++)
            {
                yield return new ScriptNumberLong(i + 1);
            }
        }

        public ScriptNumberLong Length()
        {
            return new ScriptNumberLong(List.Count);
        }
        
        protected bool Equals(ListUserData other)
        {
            return List.Equals(other.List);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // A raw list of the wrapped runtime type compares with List.Equals, so the wrapper can
            // equal its own host list.
            if (obj.GetType() == List.GetType())
            {
                return List.Equals(obj);
            }

            if (obj.GetType() != GetType()) return false;
            return Equals((ListUserData) obj);
        }

        public override string ToString()
        {
            // Example: a list of 1, 2 and 3 prints as "1, 2, 3".
            return string.Join(", ", List.Cast<object>());
        }
    }
}
