/*
 * A script string that wraps a C# string. It concatenates with strings, booleans and both number
 * kinds, and each concatenation produces a new ScriptString. It reports its length as a script
 * integer and can be read by one-based index, which returns a single-character string. Writing by
 * index is not supported. Equality and hashing follow the wrapped text, and a raw C# string with
 * the same text counts as equal.
 */
using System;
using Upsilon.BaseTypes.Number;
using Upsilon.BaseTypes.ScriptTypeInterfaces;
using Upsilon.Evaluator;
using Upsilon.Text;

namespace Upsilon.BaseTypes
{
    class ScriptString : ScriptType, IIndexable, ILengthType
    {
        public ScriptString(string value)
        {
            Value = value;
        }

        public string Value { get; }

        public override TypeContainer Type => BaseTypes.Type.String;
        public override object ToCSharpObject()
        {
            return Value;
        }

        public override System.Type GetCSharpType()
        {
            return typeof(string);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (obj is string s)
            {
                return string.Equals(s, Value);
            }
            if (!(obj is ScriptString other)) return false;
            return Equals(other);
        }

        public override int GetHashCode()
        {
            return Value != null ? Value.GetHashCode() : 0;
        }

        public static implicit operator string(ScriptString s)
        {
            return s.Value;
        }

        private bool Equals(ScriptString s)
        {
            return s != null && string.Equals(s.Value, Value);
        }

        /// <summary>
        /// Dispatches on the runtime type of the right operand to the typed overloads below. Any
        /// other type, nil included, throws an ArgumentException that names that type.
        /// </summary>
        public static ScriptString operator +(ScriptString a, ScriptType b)
        {
            switch (b)
            {
                case ScriptString bs:
                    return a + bs;
                case ScriptBoolean bb:
                    return a + bb;
                case ScriptNumberLong bl:
                    return a + bl;
                case ScriptNumberDouble bd:
                    return a + bd;
            }

            throw new ArgumentException($"Adding Type '{b.Type}' to a LuaString is not supported.");
        }

        public static ScriptString operator +(ScriptString a, ScriptString b)
        {
            return new ScriptString(a.Value + b.Value);
        }

        /// <summary>
        /// The bool is appended in its .NET text form, so appending true adds "True".
        /// </summary>
        public static ScriptString operator +(ScriptString a, ScriptBoolean b)
        {
            return new ScriptString(a.Value + b.Value);
        }

        public static ScriptString operator +(ScriptString a, ScriptNumberLong b)
        {
            return new ScriptString(a.Value + b.Value);
        }

        public static ScriptString operator +(ScriptString a, ScriptNumberDouble b)
        {
            return new ScriptString(a.Value + b.Value);
        }

        public override string ToString()
        {
            return Value;
        }

        public ScriptNumberLong Length()
        {
            return new ScriptNumberLong(Value.Length);
        }

        /// <summary>
        /// Indices are one-based: for "abc", index 2 gives "b", and 0 or any index past the length
        /// throws. A string index is parsed as an integer, and non-numeric text throws a
        /// FormatException. A number index is converted to int. Any other index type returns null
        /// instead of a value.
        /// </summary>
        public ScriptType Get(Diagnostics diagnostics, TextSpan span, ScriptType index, EvaluationScope scope)
        {
            int i;

            if (index.Type == BaseTypes.Type.String) 
            {
                var str = (ScriptString)index;
                i = int.Parse(str.Value);
            }
            else if (index.Type == BaseTypes.Type.Number)
            {
                i = System.Convert.ToInt32(index.ToCSharpObject());
            }
            else
            {
                return null;
            }

            return new ScriptString(Value[i-1].ToString());
        }

        public void Set(Diagnostics diagnostics, TextSpan span, ScriptType index, ScriptType value)
        {
            throw new NotSupportedException();
        }
    }
}
