/*
 * The script nil value. It maps to a C# null and has no C# type, it prints as "null", and every
 * ScriptNull equals every other ScriptNull.
 */
using System;

namespace Upsilon.BaseTypes
{
    class ScriptNull : ScriptType
    {

        public override TypeContainer Type => BaseTypes.Type.Nil;

        public override object ToCSharpObject()
        {
            return null;
        }

        public override System.Type GetCSharpType()
        {
            return null;
        }

        public override string ToString()
        {
            return "null";
        }

        protected bool Equals(ScriptNull other)
        {
            return true;
        }

        public override bool Equals(object obj)
        {
            // A C# null also counts as equal, so nil compares equal both to null and to any
            // ScriptNull.
            if (obj == null) return true;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((ScriptNull)obj);
        }
    }
}
