/*
 * Holds a float script number and exposes it to the shared operators as the double view, and to
 * hosts as a C# double.
 */
using System.Globalization;

namespace Upsilon.BaseTypes.Number
{
    public class ScriptNumberDouble : ScriptNumber
    {
        public ScriptNumberDouble(double value)
        {
            Value = value;
        }

        public double Value { get; }

        public override bool IsFloat => true;
        protected override double DoubleValue => Value;
        /// <summary>
        /// The cast truncates toward zero, so 3.7 becomes 3 and -3.7 becomes -3.
        /// </summary>
        protected override long LongValue => (long) Value;

        public override object ToCSharpObject()
        {
            return Value;
        }

        public override System.Type GetCSharpType()
        {
            return typeof(double);
        }

        public override string ToString()
        {
            // The invariant culture always prints '.' as the decimal separator, whatever the
            // machine's locale is.
            return Value.ToString(CultureInfo.InvariantCulture);
        }

        public static implicit operator double(ScriptNumberDouble n)
        {
            return n.Value;
        }
    }
}
