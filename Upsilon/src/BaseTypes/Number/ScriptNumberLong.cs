/*
 * Holds a whole script number and exposes it to the shared operators as both views, and to hosts
 * as a C# long.
 */
using System.Globalization;

namespace Upsilon.BaseTypes.Number
{
    public class ScriptNumberLong : ScriptNumber
    {
        public ScriptNumberLong(long value)
        {
            Value = value;
        }

        /// <summary>
        /// Settable: the numeric for loop counts its variable up in place.
        /// </summary>
        public long Value { get; set; }

        public override bool IsFloat => false;
        /// <summary>
        /// The long widens to double here, so comparisons and Equals against floats use the same
        /// value.
        /// </summary>
        protected override double DoubleValue => Value;
        protected override long LongValue => Value;

        public override object ToCSharpObject()
        {
            return Value;
        }

        public override System.Type GetCSharpType()
        {
            return typeof(long);
        }

        public override string ToString()
        {
            // The invariant culture keeps the output free of locale-specific formatting.
            return Value.ToString(CultureInfo.InvariantCulture);
        }

        public static implicit operator long(ScriptNumberLong n)
        {
            return n.Value;
        }
    }
}
