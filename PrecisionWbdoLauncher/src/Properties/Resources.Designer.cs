namespace Precision.WbdoLauncher.Properties
{
    /// <summary>
    /// Strongly typed access to Resources.resx, in the form the resource designer writes.
    /// </summary>
    internal class Resources
    {
        private static System.Resources.ResourceManager? resourceMan;

        internal static System.Resources.ResourceManager ResourceManager =>
            resourceMan ??= new System.Resources.ResourceManager("Precision.WbdoLauncher.Properties.Resources", typeof(Resources).Assembly);

        internal static System.Globalization.CultureInfo? Culture { get; set; }

        internal static Bitmap WbdoLoginLogo32 => (Bitmap)ResourceManager.GetObject(nameof(WbdoLoginLogo32), Culture)!;

        internal static Bitmap CopyWebsite => (Bitmap)ResourceManager.GetObject(nameof(CopyWebsite), Culture)!;

        internal static Bitmap RemoveNoColor => (Bitmap)ResourceManager.GetObject(nameof(RemoveNoColor), Culture)!;

        internal static Bitmap Refresh => (Bitmap)ResourceManager.GetObject(nameof(Refresh), Culture)!;
    }
}
