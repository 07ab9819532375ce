/*
 * Exception type that carries only a message, with no inner exception.
 */
using System;

namespace Upsilon.Evaluator
{
    public class EvaluationException : Exception
    {
        public EvaluationException(string message)
            : base(message)
        {
        }
    }
}
