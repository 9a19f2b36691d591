namespace Precision.WbdoLauncher;

/// <summary>
/// What the .NET 6+ template generates, written out for .NET Framework.
/// </summary>
internal static class ApplicationConfiguration
{
    public static void Initialize()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
    }
}
