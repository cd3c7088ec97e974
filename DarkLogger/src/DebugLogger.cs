/*
 * Log, Warning, Error and Exception all pass through Write, which prints one standard error line
 * with a bracketed level and, for verbose calls, an extra [DETAIL] tag. SeparateRegion prints its
 * own banner line with no level.
 */
using System;

namespace DarkLogger
{
    /// <summary>
    /// Writes one line per call to standard error, tagged with its level; detail lines passed with
    /// verbose are marked as such.
    /// </summary>
    public class DebugLogger
    {
        public static readonly DebugLogger Instance = new DebugLogger();

        public void Log(string message, bool verbose = false)
        {
            Write("LOG", message, verbose);
        }

        public void Warning(string message, bool verbose = false)
        {
            Write("WARNING", message, verbose);
        }

        public void Error(string message, bool verbose = false)
        {
            Write("ERROR", message, verbose);
        }

        public void Exception(Exception exception, bool verbose = false)
        {
            // Newlines in the stack trace become spaces so the exception stays on one line. An
            // exception that was never thrown has a null trace, which gives an empty string here.
            string stackTrace = exception.StackTrace == null ? string.Empty : exception.StackTrace.Replace(Environment.NewLine, " ");
            Write("EXCEPTION", exception.GetType().FullName + ": " + exception.Message + " " + stackTrace, verbose);
        }

        public void SeparateRegion(string name)
        {
            Console.Error.WriteLine("---------- " + name + " ----------");
        }

        private void Write(string level, string message, bool verbose)
        {
            Console.Error.WriteLine("[" + level + "]" + (verbose ? "[DETAIL] " : " ") + message);
        }
    }
}
