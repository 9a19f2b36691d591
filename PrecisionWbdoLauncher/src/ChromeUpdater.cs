/*
 * Brings the chromedriver in the driver folder into line with the installed Chrome. Update reads
 * the installed version, fetches the listing through ChromeHttpClient, and picks a download with
 * FindDriverUrl. It then unpacks only the driver file over any old one. Each missing piece
 * (browser, listed driver, file inside the zip) stops the update with a BrowserActionException.
 */
using System.Diagnostics;
using System.IO.Compression;
using Precision.WbdoLauncher.Models;
using Serilog;

namespace Precision.WbdoLauncher;

/// <summary>
/// Installs in the driver folder the chromedriver that matches the installed browser.
/// </summary>
public class ChromeUpdater
{
    private readonly ILogger log = Log.ForContext<ChromeUpdater>();
    private readonly ChromeHttpClient _client;

    public ChromeUpdater(ChromeHttpClient client)
    {
        _client = client;
    }

    public async Task Update()
    {
        var installed = Chrome.GetInstalledVersion() ?? throw new BrowserActionException("Chrome is not installed", true, nameof(Update));
        var remotes = await _client.GetChromeRemotesAsync();
        // Returns null when no listed version of the same build carries a driver for this
        // platform.
        var url = FindDriverUrl(remotes, installed, Chrome.GetPlatform())
                  ?? throw new BrowserActionException($"No chrome driver is listed for Chrome {installed}", true, nameof(Update));

        log.Information("Installing chrome driver for Chrome {version} from {url}", installed, url);
        // Entries are matched on Name, the file name without its folder, so the driver is found
        // wherever it sits inside the zip.
        using var zip = new ZipArchive(new MemoryStream(await _client.DownloadAsync(url)));
        var entry = zip.Entries.FirstOrDefault(x => x.Name == Chrome.DriverFileName)
                    ?? throw new BrowserActionException($"{url} holds no {Chrome.DriverFileName}", true, nameof(Update));
        var driverPath = Path.Combine(Chrome.GetDriverDirectory(), Chrome.DriverFileName);
        // Overwriting replaces a driver that no longer fits the browser.
        entry.ExtractToFile(driverPath, overwrite: true);
        // Off Windows the extracted file is made executable, and the update waits for chmod, so
        // the driver can be started as soon as Update returns.
        if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            Process.Start("chmod", $"+x \"{driverPath}\"")!.WaitForExit();
    }

    /// <summary>
    /// The driver of exactly the installed version, else of the newest listed version of the same
    /// major.minor.build, for the given platform; null when none is listed.
    /// </summary>
    public static string? FindDriverUrl(ChromeRemotes remotes, string installedVersion, string platform)
    {
        // Keeps everything up to and including the last dot. For example, "156.0.8078.200" becomes
        // "156.0.8078.", and the trailing dot stops "156.0.80781.x" from matching. An exact
        // version sorts first. The rest sort numerically, newest first, through System.Version. A
        // candidate without a download for the platform yields null and is skipped, so the next
        // one is tried.
        var build = installedVersion.Substring(0, installedVersion.LastIndexOf('.') + 1);
        return remotes.versions
            .Where(x => x.version == installedVersion || x.version.StartsWith(build))
            .OrderByDescending(x => x.version == installedVersion)
            .ThenByDescending(x => System.Version.Parse(x.version))
            .Select(x => x.downloads?.chromedriver?.FirstOrDefault(d => d.platform == platform)?.url)
            .FirstOrDefault(x => x != null);
    }
}
