/*
 * Collects the errors and warnings for one script's source text. When ThrowsOnError is set, it
 * instead throws a ParseException at the first error. Every LogX helper formats a message and
 * passes it through LogError or LogWarning into Log. Log wraps the message in a DiagnosticsMessage
 * that keeps a reference back to this object, so the message can later cut its source text out of
 * ScriptString.
 */
using System.Collections.Generic;
using Upsilon.BaseTypes;
using Upsilon.Binder;
using Upsilon.Exceptions;
using Upsilon.Parser;
using Upsilon.Text;

namespace Upsilon
{
    public class Diagnostics
    {
        /// <summary>
        /// Readonly fixes only the reference: callers can still add to or clear these lists, and
        /// entries pile up in the order they were logged.
        /// </summary>
        public readonly List<DiagnosticsMessage> Errors = new List<DiagnosticsMessage>();
        public readonly List<DiagnosticsMessage> Warnings = new List<DiagnosticsMessage>();

        public string FileName { get; }
        public SourceText ScriptString { get; }
        public bool ThrowsOnError { get; }

        public Diagnostics(SourceText scriptString, bool throwsOnError, string fileName)
        {
            ScriptString = scriptString;
            ThrowsOnError = throwsOnError;
            FileName = fileName;
        }

        /// <summary>
        /// Only the Error and Warning levels are stored; any other DiagnosticLevel is dropped
        /// without notice. This path never throws, even when ThrowsOnError is set, because that
        /// check is made only in LogError.
        /// </summary>
        public void Log(DiagnosticLevel level, string message, TextSpan location)
        {
            if (level == DiagnosticLevel.Error)
                Errors.Add(new DiagnosticsMessage(this, level, message, location));
            else if (level == DiagnosticLevel.Warning)
                Warnings.Add(new DiagnosticsMessage(this, level, message, location));
        }

        public void LogError(string message, TextSpan location)
        {
            // In throwing mode the error is never added to Errors. The exception carries the file
            // name, the span's start line and column, and the offending source text instead, and
            // the Log call after this block does not run.
            if (ThrowsOnError)
            {
                string errorText = ScriptString.GetSpan(location);
                throw new ParseException(FileName, message, location.StartLine, location.StartPosition, errorText);
            }

            Log(DiagnosticLevel.Error, message, location);
        }

        public void LogWarning(string message, TextSpan location)
        {
            Log(DiagnosticLevel.Warning, message, location);
        }

        /// <summary>
        /// Every LogBadCharacter overload ends in LogError, so each of them may throw instead of
        /// recording.
        /// </summary>
        public void LogBadCharacter(TextSpan location, SyntaxKind expectedToken, SyntaxKind currentKind)
        {
            LogError($"Invalid character found. Expected: '{expectedToken}', Got: '{currentKind}'", location);
        }

        public void LogBadCharacter(TextSpan location, SyntaxKind expectedToken)
        {
            LogError($"Invalid character found. Expected: '{expectedToken}'", location);
        }

        public void LogBadCharacter(TextSpan location, char expected, char actual)
        {
            LogError($"Invalid character found. Expected: '{expected}', Got: '{actual}'", location);
        }

        public void LogBadCharacter(TextSpan location)
        {
            LogError("Invalid character found.", location);
        }

        public void LogUnknownVariable(TextSpan span, string variable)
        {
            LogError("Unknown variable '" + variable + "'", span);
        }

        public void LogNullReferenceError(TextSpan span)
        {
            LogError("Null Reference Encountered", span);
        }

        public void LogUnknownType(TextSpan span)
        {
            LogError("Unknown Type found", span);
        }

        public void LogUnknownBinaryOperator(TextSpan span, SyntaxKind operatorKind, Type leftType, Type rightType)
        {
            LogError($"No binary operator {operatorKind} found for types '{leftType}' and '{rightType}'", span);
        }

        public void LogUnknownUnaryOperator(TextSpan span, SyntaxKind operatorKind, Type inType)
        {
            LogError($"No unary operator {operatorKind} found for type '{inType}'", span);
        }

        public void LogCannotConvert(Type actualType, Type expectedType, TextSpan span)
        {
            LogError($"Cannot convert type '{actualType}' to '{expectedType}'", span);
        }

        public void LogInvalidIndexExpression(Type expressionType, Type indexType, TextSpan span)
        {
            LogError($"Cannot index type '{expressionType}' with type '{indexType}'", span);
        }

        /// <summary>
        /// This is the only helper here that logs a warning, so it never throws, whatever
        /// ThrowsOnError is set to.
        /// </summary>
        public void LogUnknownVariableType(string variableName, TextSpan span)
        {
            LogWarning(
                "Variable '" + variableName +
                "' has an unknown variable type, and as such errors won't be visible before evaluation.", span);
        }
    }
}
