/*
 * Error raised with message text read from a report page.
 */
using System;

namespace Day2Checking.Exceptions
{
    public class SQMException : Exception
    {
        public SQMException(string message):base(message)
        {
            
        }
    }
}
