/*
 * Mutable flags and values passed by reference through bound-tree evaluation, recording return,
 * break and the last computed value.
 */
using Upsilon.BaseTypes;
using Upsilon.Binder;

namespace Upsilon.Evaluator
{
    internal class EvaluationState
    {
        public Script Script;
        public bool Returned;
        public bool HasBroken;
        public ScriptType ReturnValue;
        public ScriptType LastValue;
    }
}
