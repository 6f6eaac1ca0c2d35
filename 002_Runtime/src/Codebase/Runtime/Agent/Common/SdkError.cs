/*
 * Error value carried by login-fail callbacks: an error code with an optional message and
 * exception. The three-argument constructor chains to the two-argument one, and fields not passed
 * stay null.
 */
using System;

namespace CoreKit.Agent
{
    public class SdkError
    {
        public string errorCode;
        public string message;
        public Exception exception;

        public SdkError(string errorCode)
        {
            this.errorCode = errorCode;
        }

        public SdkError(string errorCode, string message)
        {
            this.errorCode = errorCode;
            this.message = message;
        }

        public SdkError(string errorCode, string message, Exception exception) : this(errorCode, message)
        {
            this.exception = exception;
        }
    }
}
