/*
 * Exception for parse errors, holding the file, message, line, character and the source line where
 * the error occurred. Message returns the ToString text, for example "[main] unexpected token at
 * (3, 5)" followed by a newline and that source line.
 */
using System;

namespace Upsilon.Exceptions
{
    public class ParseException : Exception
    {
        public ParseException(string fileName, string errorMessage, int line, int character, string errorLine)
        {
            FileName = fileName;
            ErrorMessage = errorMessage;
            Line = line;
            Character = character;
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
