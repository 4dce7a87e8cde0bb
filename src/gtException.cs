using System;

/// <summary>
/// An exception thrown by the framework, carrying the gtErrorCode that describes the failure.
/// </summary>
public class gtException : Exception
{
    public gtException(string message, gtErrorCode errorCode) : base(message)
    {
        ErrorCode = errorCode;
    }

    public gtErrorCode ErrorCode { get; private set; }
}
