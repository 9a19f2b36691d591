/*
 * Exception type carrying a message, with an optional overload that keeps the causing exception as
 * InnerException.
 */
using System;

namespace Precision.WbdoLauncher;

public class UpdateChromeDriverException : Exception
{
    public UpdateChromeDriverException(string message) : base(message) { }
    public UpdateChromeDriverException(string message, Exception innerException) : base(message, innerException) { }
}
