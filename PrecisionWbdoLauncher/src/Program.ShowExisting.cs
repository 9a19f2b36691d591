namespace Precision.WbdoLauncher;

internal static partial class Program
{
    /// <summary>
    /// Brings the running launcher's window to the front instead of starting a second copy.
    /// </summary>
    private static void ShowExistingApplication()
    {
        var handle = WindowOps.FindWindow(null!, Form1.AppTextName);
        if (handle == IntPtr.Zero)
            return;
        WindowOps.ShowWindowAsync(handle, WindowOps.SW_RESTORE);
        WindowOps.SetForegroundWindow(handle);
    }
}
