/*
 * Ranks diagnostics by severity, from information through warning to error.
 */
namespace Upsilon
{
    public enum DiagnosticLevel
    {
        Information,
        Warning,
        Error
    }
}
