/*
 * Wraps a C# bool as a script value of the Boolean type, with implicit conversions in both
 * directions so that host code can treat it as a plain bool. Negation builds a new instance
 * instead of changing this one, because Value is read-only.
 */
namespace Upsilon.BaseTypes
{
    using System;

    public class ScriptBoolean : ScriptType
    {
        public ScriptBoolean(bool value)
        {
            Value = value;
        }

        public override TypeContainer Type => BaseTypes.Type.Boolean;

        public override object ToCSharpObject()
        {
            return Value;
        }

        public override System.Type GetCSharpType()
        {
            return typeof(bool);
        }

        public bool Value { get; }

        public static implicit operator bool(ScriptBoolean b)
        {
            return b.Value;
        }

        public static implicit operator ScriptBoolean(bool b)
        {
            return new ScriptBoolean(b);
        }

        public static ScriptBoolean operator !(ScriptBoolean n)
        {
            return new ScriptBoolean(!n.Value);
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        protected bool Equals(ScriptBoolean other)
        {
            return other.Value == Value;
        }

        /// <summary>
        /// A raw bool with the same value counts as equal, and so does another ScriptBoolean. Any
        /// other type, including a subclass, is unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj is bool b) return (b == Value);
            if (obj.GetType() != GetType()) return false;
            return Equals((ScriptBoolean)obj);
        }
    }
}
