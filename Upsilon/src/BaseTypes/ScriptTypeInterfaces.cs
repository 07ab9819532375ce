/*
 * Declares capabilities that a script value can offer to the evaluator: indexed get and set, a
 * whole-number length, iteration with lookup by index, ownership of an evaluation scope, and a
 * host C# type.
 */
using System.Collections.Generic;
using Upsilon.BaseTypes.Number;
using Upsilon.Evaluator;
using Upsilon.Text;

namespace Upsilon.BaseTypes.ScriptTypeInterfaces
{
    public interface IIndexable
    {
        /// <summary>
        /// Reading takes the current evaluation scope; writing does not.
        /// </summary>
        ScriptType Get(Diagnostics diagnostics, TextSpan span, ScriptType index, EvaluationScope scope);
        void Set(Diagnostics diagnostics, TextSpan span, ScriptType index, ScriptType value);
    }

    public interface ILengthType
    {
        ScriptNumberLong Length();
    }

    public interface IIterable
    {
        IEnumerator<ScriptType> GetScriptEnumerator();
        ScriptType GetValueFromIndex(ScriptType index);
    }

    public interface IScopeOwner
    {
        EvaluationScope EvaluationScope { get; }
    }

    public interface IUserData
    {
        System.Type GetCSharpType();
    }
}
