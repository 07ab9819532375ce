/*
 * Runtime error exception that takes a text span but keeps only its start line and position,
 * alongside the file name, message and the text of the source line. Message and ToString give
 * "[file] message at (line, character)" with the line text on the next line.
 */
using System;
using Upsilon.Text;

namespace Upsilon.Exceptions
{
    public class ScriptRuntimeException : Exception
    {
        public ScriptRuntimeException(string fileName, string errorMessage, TextSpan position, string errorLine)
        {
            FileName = fileName;
            ErrorMessage = errorMessage;
            Line = position.StartLine;
            Character = position.StartPosition;
            ErrorLine = errorLine;
        }

        public string FileName { get; }
        public string ErrorMessage { get; }
        public int Line { get; }
        public int Character { get; }
        public string ErrorLine { get; }

        public override string ToString()
        {
            return $"[{FileName}] {ErrorMessage} at ({Line}, {Character})\n{ErrorLine}";
        }

        public override string Message => ToString();
    }
}
