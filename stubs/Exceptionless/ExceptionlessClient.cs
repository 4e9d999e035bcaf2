// Stand-in for the Exceptionless client (error-reporting service), which is not served here.
// It reports nothing to a server: each submitted exception is written to standard error.
using System;

namespace Exceptionless
{
    public class ExceptionlessClient
    {
        public static ExceptionlessClient Default { get; } = new ExceptionlessClient();

        public void SubmitException(Exception exception)
        {
            Console.Error.WriteLine("Exceptionless: {0}", exception);
        }
    }

    public class EventBuilder
    {
        private readonly Exception _exception;

        public EventBuilder(Exception exception)
        {
            _exception = exception;
        }

        public void Submit()
        {
            ExceptionlessClient.Default.SubmitException(_exception);
        }
    }

    public static class ExceptionlessExtensions
    {
        public static EventBuilder ToExceptionless(this Exception exception)
        {
            return new EventBuilder(exception);
        }
    }
}
