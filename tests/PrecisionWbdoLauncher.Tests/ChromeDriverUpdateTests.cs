/*
 * Covers the factory's driver update: when the driver file is missing, or is a script that fails
 * the way a mismatched driver does, launching a dealer must install a real driver and still log
 * in. A login that fails after the update must leave no controller behind. FindDriverUrl's choice
 * of download is checked on a small listing.
 */
using OpenQA.Selenium;
using Precision.WbdoLauncher.Models;
using Precision.WbdoLauncher.Remote;

namespace Precision.WbdoLauncher.Tests;

/// <summary>Keeping Chrome's driver: the factory's update branch against the stand-in's listing.</summary>
public class ChromeDriverUpdateTests
{
    [Theory]
    [InlineData(false)] // the driver folder is empty
    [InlineData(true)]  // the driver there doesn't start the installed browser
    public async Task Launching_installs_the_driver_from_the_listing_when_it_is_missing_or_does_not_fit(bool unfitDriver)
    {
        using var session = new LauncherSession();
        var driver = Path.Combine(Chrome.GetDriverDirectory(), Chrome.DriverFileName);
        File.Delete(driver);
        if (unfitDriver)
        {
            // The script exits with 1 after printing a version-mismatch message. It runs through
            // /bin/sh and needs the chmod that follows.
            File.WriteAllText(driver, "#!/bin/sh\necho 'This version of ChromeDriver only supports Chrome version 1'\nexit 1\n");
            System.Diagnostics.Process.Start("chmod", $"+x \"{driver}\"")!.WaitForExit();
        }

        await session.Factory.PerformActions(new BrowserActions { DealerCode = "F1234" });

        // A real driver is well over a megabyte, so the script has been replaced.
        Assert.True(new FileInfo(driver).Length > 1_000_000);
        Assert.Equal("F1234", session.Controllers["F1234"].WebDriver.FindElement(By.Id("salesCode")).Text);
    }

    [Fact]
    public async Task A_login_that_fails_after_the_update_leaves_no_browser_for_the_next_request()
    {
        using var session = new LauncherSession();
        File.Delete(Path.Combine(Chrome.GetDriverDirectory(), Chrome.DriverFileName));
        // A wrong site password makes the login fail after the driver is installed.
        session.Execute("UPDATE Dealer SET Password = 'not-the-site-password' WHERE UserName = 'bayside'");

        await Assert.ThrowsAsync<BrowserActionException>(() => session.Factory.PerformActions(new BrowserActions { DealerCode = "F1234" }));

        Assert.Empty(session.Controllers);
    }

    [Fact]
    public void The_driver_of_the_installed_version_is_chosen_for_this_platform_else_the_newest_of_its_build()
    {
        Models.Version Listed(string version) => new()
        {
            version = version,
            downloads = new Downloads
            {
                chromedriver = new[] { "linux64", "win64" }.Select(p => new Chromedriver { platform = p, url = $"{p}/{version}" }).ToList()
            }
        };
        var remotes = new ChromeRemotes { versions = new[] { "120.0.6099.109", "156.0.8078.100", "156.0.8078.149", "156.0.8078.120" }.Select(Listed).ToList() };

        // Exact match: 120 wins although 149 is newer.
        Assert.Equal("linux64/156.0.8078.120", ChromeUpdater.FindDriverUrl(remotes, "156.0.8078.120", "linux64"));
        // 200 is not listed, so the newest of build 156.0.8078, which is 149, is chosen. The
        // 120.0.6099 version never matches.
        Assert.Equal("win64/156.0.8078.149", ChromeUpdater.FindDriverUrl(remotes, "156.0.8078.200", "win64"));
        // No listed version starts with "157.0.8103.".
        Assert.Null(ChromeUpdater.FindDriverUrl(remotes, "157.0.8103.15", "linux64"));
        // Listed, but without a download for this platform.
        Assert.Null(ChromeUpdater.FindDriverUrl(remotes, "156.0.8078.149", "mac-arm64"));
    }
}
