/*
 * Implements script arithmetic and comparison over the two number kinds through the DoubleValue
 * and LongValue views that each subclass supplies. Every binary operator checks BothWhole first
 * and computes on longs, and otherwise on doubles, so a single float operand makes the result a
 * float. Comparisons always use the double view and yield a ScriptBoolean. Equality and hashing
 * also go through the double view, so a whole number and a float of equal value compare and hash
 * alike.
 */
using System;

namespace Upsilon.BaseTypes.Number
{
    /// <summary>
    /// A script number: a whole number (ScriptNumberLong) or a float (ScriptNumberDouble). Operations on two
    /// whole numbers stay whole where the result is whole; otherwise they give a float.
    /// </summary>
    public abstract class ScriptNumber : ScriptType
    {
        /// <summary>
        /// Every operator reads this flag to choose between the long view and the double view.
        /// </summary>
        public abstract bool IsFloat { get; }

        public override TypeContainer Type => BaseTypes.Type.Number;

        protected abstract double DoubleValue { get; }
        protected abstract long LongValue { get; }

        /// <summary>
        /// For example, 2 + 3 has both operands whole and gives long 5, while 2 + 0.5 gives double
        /// 2.5.
        /// </summary>
        private static bool BothWhole(ScriptNumber a, ScriptNumber b) => !a.IsFloat && !b.IsFloat;

        public static ScriptNumber operator +(ScriptNumber a, ScriptNumber b)
        {
            if (BothWhole(a, b)) return new ScriptNumberLong(a.LongValue + b.LongValue);
            return new ScriptNumberDouble(a.DoubleValue + b.DoubleValue);
        }

        public static ScriptNumber operator -(ScriptNumber a, ScriptNumber b)
        {
            if (BothWhole(a, b)) return new ScriptNumberLong(a.LongValue - b.LongValue);
            return new ScriptNumberDouble(a.DoubleValue - b.DoubleValue);
        }

        public static ScriptNumber operator *(ScriptNumber a, ScriptNumber b)
        {
            if (BothWhole(a, b)) return new ScriptNumberLong(a.LongValue * b.LongValue);
            return new ScriptNumberDouble(a.DoubleValue * b.DoubleValue);
        }

        public static ScriptNumber operator /(ScriptNumber a, ScriptNumber b)
        {
            // The result stays whole only when the divisor is nonzero and divides exactly. 6 / 3
            // gives long 2 and 7 / 2 gives double 3.5. 1 / 0 falls through to double division,
            // which yields infinity instead of throwing.
            if (BothWhole(a, b) && b.LongValue != 0 && a.LongValue % b.LongValue == 0)
                return new ScriptNumberLong(a.LongValue / b.LongValue);
            return new ScriptNumberDouble(a.DoubleValue / b.DoubleValue);
        }

        public static ScriptNumber operator %(ScriptNumber a, ScriptNumber b)
        {
            // The C# % operator keeps the sign of the dividend, so -7 % 3 gives long -1.
            if (BothWhole(a, b)) return new ScriptNumberLong(a.LongValue % b.LongValue);
            return new ScriptNumberDouble(a.DoubleValue % b.DoubleValue);
        }

        public static ScriptNumber operator -(ScriptNumber a)
        {
            // Negation keeps the operand's kind: -2 stays long and -2.5 stays double.
            if (a.IsFloat) return new ScriptNumberDouble(-a.DoubleValue);
            return new ScriptNumberLong(-a.LongValue);
        }

        /// <summary>
        /// A long and a float compare by value, so 2 &lt; 2.5 is true.
        /// </summary>
        public static ScriptBoolean operator <(ScriptNumber a, ScriptNumber b) => a.DoubleValue < b.DoubleValue;
        public static ScriptBoolean operator >(ScriptNumber a, ScriptNumber b) => a.DoubleValue > b.DoubleValue;
        public static ScriptBoolean operator <=(ScriptNumber a, ScriptNumber b) => a.DoubleValue <= b.DoubleValue;
        public static ScriptBoolean operator >=(ScriptNumber a, ScriptNumber b) => a.DoubleValue >= b.DoubleValue;

        public static ScriptNumber Exponent(ScriptNumber a, ScriptNumber b)
        {
            // 2 ^ 10 is computed by Math.Pow as 1024.0 and cast to long 1024. A negative exponent
            // such as 2 ^ -1 takes the float path and gives 0.5.
            if (BothWhole(a, b) && b.LongValue >= 0) return new ScriptNumberLong((long) Math.Pow(a.LongValue, b.LongValue));
            return new ScriptNumberDouble(Math.Pow(a.DoubleValue, b.DoubleValue));
        }

        /// <summary>
        /// A whole number and a float of the same value are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            // Long 2 equals double 2.0; any object that is not a ScriptNumber is unequal.
            return obj is ScriptNumber n && n.DoubleValue.Equals(DoubleValue);
        }

        public override int GetHashCode()
        {
            // Hashing the double view keeps equal values of either kind in the same bucket, which
            // matches Equals.
            return DoubleValue.GetHashCode();
        }
    }
}
