/*
 * Sets up AutoUpdater.NET once, then uses a dispatcher timer to check the remote version feed five
 * seconds after start and every ten minutes after that.
 */
using AutoUpdaterDotNET;
using Precision.WbdoLauncher;
using Serilog;
using System;
using System.IO.Compression;
using Timer = System.Windows.Threading.DispatcherTimer;

namespace Precision
{
    internal class PrecisionAutoUpdaterService
    {
        public static void StartAutoUpdater()
        {
            AutoUpdater.ShowSkipButton = false;
            AutoUpdater.ReportErrors = false;
            AutoUpdater.TopMost = true;
            AutoUpdater.AppTitle = "Wbdo Launcher";
            // Update choices such as remind-later are saved in update.json in the launcher's app
            // data directory.
            AutoUpdater.PersistenceProvider = new JsonFilePersistenceProvider(System.IO.Path.Combine(Chrome.GetAppDataDirectory(), "update.json"));

            var timer = new Timer { Interval = TimeSpan.FromSeconds(5) };
            timer.Tick += (object d, EventArgs e) =>
            {
                // The first tick comes after five seconds, and widening the interval here spaces
                // every later check ten minutes apart.
                timer.Interval = TimeSpan.FromMinutes(10);
                AutoUpdater.Start("https://updates.example/apps/installers/wbdolauncher-current-version.xml");
            };
            timer.Start();
        }
    }
}
