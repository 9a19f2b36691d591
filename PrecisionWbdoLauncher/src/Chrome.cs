using System.Collections.Concurrent;
using System.Diagnostics;
using System.Text.RegularExpressions;
using OpenQA.Selenium;
using Serilog;

namespace Precision.WbdoLauncher;

public static class Chrome
{
    public static string DriverFileName => Environment.OSVersion.Platform == PlatformID.Win32NT ? "chromedriver.exe" : "chromedriver";

    /// <summary>
    /// Process ids of the drivers that live controllers own; KillOrphanChromeDrivers spares them.
    /// </summary>
    internal static readonly ConcurrentDictionary<int, WbdoController> OwnedDrivers = new();

    public static string GetAppDataDirectory()
    {
        var directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GALMEVAN", "WbdoLauncher");
        Directory.CreateDirectory(directory);
        return directory;
    }

    /// <summary>
    /// Where ChromeUpdater installs the driver and WbdoController starts it from.
    /// </summary>
    public static string GetDriverDirectory()
    {
        var directory = Path.Combine(GetAppDataDirectory(), "ChromeDriver");
        Directory.CreateDirectory(directory);
        return directory;
    }

    /// <summary>
    /// Ends the launcher's own chromedriver processes (started from the driver folder) that no live
    /// controller owns, such as those a killed launcher left behind.
    /// </summary>
    public static void KillOrphanChromeDrivers()
    {
        var driverPath = Path.Combine(GetDriverDirectory(), DriverFileName);
        foreach (var process in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(DriverFileName)))
        {
            using (process)
            {
                try
                {
                    if (OwnedDrivers.ContainsKey(process.Id) ||
                        !string.Equals(process.MainModule?.FileName, driverPath, StringComparison.OrdinalIgnoreCase))
                        continue;
                    Log.Information("Ending orphan chrome driver {pid}", process.Id);
                    process.Kill();
                }
                catch (Exception ex)
                {
                    Log.Warning("Couldn't end chrome driver {pid}: {message}", process.Id, ex.Message);
                }
            }
        }
    }

    public static ChromeWindowLocation GetWindowPosition(IWebDriver driver)
    {
        var window = driver.Manage().Window;
        var position = window.Position;
        var size = window.Size;
        return new ChromeWindowLocation { X = position.X, Y = position.Y, Width = size.Width, Height = size.Height };
    }

    /// <summary>
    /// The installed browser's version, such as "139.0.7258.154", read from its file on Windows and
    /// from "--version" elsewhere; null when no browser is found.
    /// </summary>
    public static string? GetInstalledVersion()
    {
        if (Environment.OSVersion.Platform == PlatformID.Win32NT)
        {
            var chrome = new[] { Environment.SpecialFolder.ProgramFiles, Environment.SpecialFolder.ProgramFilesX86, Environment.SpecialFolder.LocalApplicationData }
                .Select(x => Path.Combine(Environment.GetFolderPath(x), "Google", "Chrome", "Application", "chrome.exe"))
                .FirstOrDefault(File.Exists);
            return chrome is null ? null : FileVersionInfo.GetVersionInfo(chrome).FileVersion;
        }

        foreach (var browser in new[] { "google-chrome", "chromium" })
        {
            try
            {
                using var process = Process.Start(new ProcessStartInfo(browser, "--version") { RedirectStandardOutput = true, UseShellExecute = false })!;
                var match = Regex.Match(process.StandardOutput.ReadToEnd(), @"\d+\.\d+\.\d+\.\d+");
                process.WaitForExit();
                if (match.Success)
                    return match.Value;
            }
            catch (Exception)
            {
                // not installed; try the next name
            }
        }
        return null;
    }

    /// <summary>
    /// The Chrome-for-Testing platform name of this machine.
    /// </summary>
    public static string GetPlatform() => Environment.OSVersion.Platform switch
    {
        PlatformID.Win32NT => Environment.Is64BitOperatingSystem ? "win64" : "win32",
        PlatformID.MacOSX => "mac-x64",
        _ => "linux64"
    };
}
