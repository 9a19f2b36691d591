namespace Precision.WbdoLauncher;

/// <summary>
/// A failed browser step. NotifyUser tells Form1 and RemoteListener to show the message to the user
/// rather than only log it or answer it.
/// </summary>
public class BrowserActionException : Exception
{
    public bool NotifyUser { get; }

    public BrowserActionException(string message) : base(message)
    {
        NotifyUser = true;
    }

    public BrowserActionException(string message, bool isCritical, string source) : base(message)
    {
        NotifyUser = isCritical;
        Source = source;
    }

    public BrowserActionException(string message, Exception innerException, bool isCritical, string source)
        : base(message, innerException)
    {
        NotifyUser = isCritical;
        Source = source;
    }
}
