/*
 * Owns one Chrome window for the WBDO site. OpenWbdoSessionAsync checks that the driver file
 * exists, starts the driver service and browser with the configured arguments and window
 * placement, records the driver's process id in the shared Chrome.OwnedDrivers map, and navigates
 * to the site. Dispose quits the browser, removes that map entry and stops the service. Both a
 * missing driver and a driver that fails to start raise UpdateChromeDriverException, so callers
 * can tell this failure apart from others.
 */
using System.Text.RegularExpressions;
using Microsoft.Extensions.Configuration;
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using Serilog;

namespace Precision.WbdoLauncher;

/// <summary>
/// One Chrome window driven through the chromedriver that ChromeUpdater installs in the driver
/// folder, opened on the WBDO site, which sends it to the login page that LoginAction knows.
/// </summary>
public sealed class WbdoController : IDisposable
{
    public const string WbdoUrl = "https://wbdo.dealerconnection.com/";

    private readonly ILogger log = Log.ForContext<WbdoController>();
    private readonly ChromeWindowLocation _windowLocation;
    private readonly string _chromeArguments;
    private ChromeDriverService? _service;
    private int _driverProcessId;

    public WbdoController(IConfiguration configuration, ChromeWindowLocation windowLocation)
    {
        _windowLocation = windowLocation;
        // Extra Chrome command-line arguments, such as the host mapping for the stand-in site.
        _chromeArguments = configuration["Chrome:Arguments"] ?? string.Empty;
    }

    /// <summary>
    /// Null until a session opens; IsChromeActive and CloseWbdoSession allow for that.
    /// </summary>
    public IWebDriver WebDriver { get; private set; } = null!;

    public bool IsDisposed { get; private set; }

    public async Task OpenWbdoSessionAsync()
    {
        // The Selenium calls block, so they run on the thread pool.
        await Task.Run(() =>
        {
            var driverDirectory = Chrome.GetDriverDirectory();
            if (!File.Exists(Path.Combine(driverDirectory, Chrome.DriverFileName)))
                throw new UpdateChromeDriverException($"Chrome driver is missing from {driverDirectory}");

            var options = new ChromeOptions();
            // Splits on whitespace but keeps a quoted run inside one argument, then drops the
            // quotes. For example, --a=1 --b="x y" gives --a=1 and --b=x y. An empty setting adds
            // nothing.
            foreach (Match argument in Regex.Matches(_chromeArguments, @"(?:[^\s""]+|""[^""]*"")+"))
                options.AddArgument(argument.Value.Replace("\"", string.Empty));
            // A width of zero or less leaves position and size to Chrome.
            if (_windowLocation.Width > 0)
            {
                options.AddArgument($"--window-position={_windowLocation.X},{_windowLocation.Y}");
                options.AddArgument($"--window-size={_windowLocation.Width},{_windowLocation.Height}");
            }

            _service = ChromeDriverService.CreateDefaultService(driverDirectory, Chrome.DriverFileName);
            _service.HideCommandPromptWindow = true;
            try
            {
                WebDriver = new ChromeDriver(_service, options);
            }
            catch (Exception ex) when (ex is WebDriverException or InvalidOperationException)
            {
                // Stops the service that the failed start may have launched, so no driver process
                // is left behind.
                _service.Dispose();
                throw new UpdateChromeDriverException("Chrome driver doesn't fit the installed Chrome", ex);
            }
            // Reset so that a controller reopened after Dispose can be disposed again.
            IsDisposed = false;
            // Kept so that Dispose can remove this entry even after the service is gone.
            _driverProcessId = _service.ProcessId;
            Chrome.OwnedDrivers[_driverProcessId] = this;
            WindowOps.MinimizeChromeDriver();

            log.Information("Opening {url}", WbdoUrl);
            WebDriver.Navigate().GoToUrl(WbdoUrl);
        });
    }

    /// <summary>
    /// False once the user has closed the browser's window.
    /// </summary>
    public bool IsChromeActive()
    {
        try
        {
            // Asking for window handles throws once the session has ended, and any such failure
            // counts as inactive.
            return WebDriver is not null && WebDriver.WindowHandles.Count > 0;
        }
        catch (Exception)
        {
            return false;
        }
    }

    public void CloseWbdoSession()
    {
        WebDriver?.Quit();
    }

    public void Dispose()
    {
        // Set before the work, so a second call returns at once.
        if (IsDisposed)
            return;
        IsDisposed = true;
        try
        {
            CloseWbdoSession();
        }
        catch (Exception ex)
        {
            // The failure is only logged, so the map entry and the service are still cleaned up.
            log.Warning("Closing Chrome failed: {message}", ex.Message);
        }
        // If no session was opened, the id is zero and nothing is removed.
        Chrome.OwnedDrivers.TryRemove(_driverProcessId, out _);
        _service?.Dispose();
    }
}
