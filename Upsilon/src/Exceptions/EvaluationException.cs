/*
 * Exception for errors while running a script, carrying the file name, message and source span;
 * Message is replaced by a formatted line of the form [file] (line,position) message.
 */
using System;
using Upsilon.Text;

namespace Upsilon.Exceptions
{
    public class EvaluationException : Exception
    {
        public EvaluationException(string fileName, string message, TextSpan span)
        {
            FileName = fileName;
            ErrorMessage = message;
            Span = span;
        }

        public string FileName { get; }
        public string ErrorMessage { get; }
        public TextSpan Span { get; }

        public override string ToString()
        {
            return $"[{FileName}] ({Span.StartLine},{Span.StartPosition}) {ErrorMessage}";
        }

        public override string Message => ToString();
    }
}
