/*
 * An exception caught from the log, as handed to the ExceptionCallback: the log line (type name
 * and message) and its stack trace.
 */
namespace Alvario.Modules.ExceptionHandler
{
    public class ExceptionMessage
    {
        public ExceptionMessage(string message, string stackTrace)
        {
            Message = message;
            StackTrace = stackTrace;
        }

        public string Message { get; private set; }

        public string StackTrace { get; private set; }
    }
}
