// Stand-in for the AutoUpdater.NET package (not served by the registry): Start reads the update XML
// (<item><version/><url/></item>), compares its version with the running program's and offers a
// newer one to the user, who may open its download address.
using System.Diagnostics;
using System.Net.Http;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Serilog;

namespace AutoUpdaterDotNET
{
    public interface IPersistenceProvider
    {
    }

    /// <summary>Where the real package keeps remind-later and skip choices; the stand-in offers neither.</summary>
    public class JsonFilePersistenceProvider : IPersistenceProvider
    {
        public JsonFilePersistenceProvider(string filePath)
        {
            FilePath = filePath;
        }

        public string FilePath { get; }
    }

    public static class AutoUpdater
    {
        public static bool ShowSkipButton { get; set; } = true;
        public static bool ReportErrors { get; set; }
        public static bool TopMost { get; set; }
        public static string? AppTitle { get; set; }
        public static IPersistenceProvider? PersistenceProvider { get; set; }

        public static void Start(string appCast)
        {
            Task.Run(() => CheckForUpdateAsync(appCast));
        }

        private static async Task CheckForUpdateAsync(string appCast)
        {
            try
            {
                using var client = new HttpClient();
                var item = XDocument.Parse(await client.GetStringAsync(appCast)).Root!;
                var available = new Version(item.Element("version")!.Value);
                var installed = Assembly.GetEntryAssembly()!.GetName().Version!;
                Log.Information("Update check: {available} available, {installed} installed", available, installed);
                if (available <= installed)
                    return;

                var answer = MessageBox.Show(
                    $"A new version of {AppTitle} is available: {available} (you have {installed}). Download it now?",
                    AppTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Information);
                var download = item.Element("url")?.Value;
                if (answer == DialogResult.Yes && !string.IsNullOrEmpty(download))
                    Process.Start(download);
            }
            catch (Exception ex)
            {
                Log.Warning("Update check failed: {message}", ex.Message);
                if (ReportErrors)
                    MessageBox.Show(ex.Message, AppTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
