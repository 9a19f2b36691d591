/*
 * Covers dealer launch and login through LauncherSession. A dealer is started either by
 * double-clicking it in the launcher's list or by sending an empty BrowserActions batch for its
 * dealer code. The test then waits until the page shows that dealer's sales code. LoggedIn is the
 * shared readiness check and polls the session's controller table. The tests also cover reusing an
 * open browser, login errors, window placement saved between launches, and ending driver processes
 * when a session is disposed and at the next start.
 */
using OpenQA.Selenium;
using Precision.WbdoLauncher.Remote;

namespace Precision.WbdoLauncher.Tests;

/// <summary>Against the WBDO stand-in (stubs/start.sh) with Chromium on the X display.</summary>
public class WbdoLoginTests
{
    /// <summary>
    /// The null-conditionals make a controller with no driver, or a page without the salesCode
    /// element, yield null instead of throwing, so polling simply continues.
    /// </summary>
    private static string? SalesCode(WbdoController controller) =>
        controller.WebDriver?.FindElements(By.Id("salesCode")).FirstOrDefault()?.Text;

    /// <summary>
    /// Returns the controller once its page shows the expected sales code. The lambda returns null
    /// until then, which WaitFor treats as not ready, for up to 90 seconds.
    /// </summary>
    private static WbdoController LoggedIn(LauncherSession session, string dealerCode) =>
        LauncherSession.WaitFor(() =>
            session.Controllers.TryGetValue(dealerCode, out var controller) && SalesCode(controller) == dealerCode ? controller : null, 90);

    /// <summary>
    /// A batch holding only a dealer code opens and logs in that dealer's browser without running
    /// any action.
    /// </summary>
    private static Task<RemoteActionResponse> Launch(LauncherSession session, string dealerCode) =>
        session.Factory.PerformActions(new BrowserActions { DealerCode = dealerCode });

    [Fact]
    public void Double_clicking_a_dealer_opens_WBDO_logged_in_with_its_sales_code_active()
    {
        using var session = new LauncherSession();

        session.DoubleClickDealer("Riverside Ford Lincoln");

        // Riverside's WBDO session starts on L5678 and is switched to the list's F5678.
        LoggedIn(session, "F5678");
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void Another_dealer_closes_the_first_browser_unless_multiple_windows_are_allowed(bool allowMultiple)
    {
        using var session = new LauncherSession();
        session.DoubleClickDealer("Bayside Ford");
        var first = LoggedIn(session, "F1234");

        // The toolbar button is changed inside session.Ui, so its Checked state is set on the UI
        // thread before the next double-click reads it.
        session.Ui(() => session.Field<ToolStripButton>("tsCloseOnChange").Checked = allowMultiple);
        session.DoubleClickDealer("Hilltop Ford");
        LoggedIn(session, "F2345");

        // With multiple windows allowed, the first browser must still be running; otherwise the
        // second launch must have closed it.
        Assert.Equal(allowMultiple, first.IsChromeActive());
    }

    [Fact]
    public async Task The_same_dealer_reuses_its_open_browser_and_logs_in_afresh_once_the_user_closed_it()
    {
        using var session = new LauncherSession();
        await Launch(session, "F1234");
        var first = LoggedIn(session, "F1234");

        await Launch(session, "F1234");
        Assert.Same(first, LoggedIn(session, "F1234"));

        // Closing the window through the driver acts like the user closing it, so the next launch
        // must build a new controller instead of reusing this one.
        first.WebDriver.Close();
        await Launch(session, "F1234");
        Assert.NotSame(first, LoggedIn(session, "F1234"));
    }

    [Theory]
    [InlineData("X0000", "Unknown dealer code (X0000)")]
    [InlineData("C4567", "Dealer's password has expired.")]
    [InlineData("F1234", "Login failed: Invalid user ID or password.")]
    public async Task Unknown_dealer_expired_password_and_wrong_password_each_fail_with_their_error(string dealerCode, string error)
    {
        using var session = new LauncherSession();
        // Changes the stored password of the bayside user, so the F1234 row fails with the site's
        // wrong-password message.
        session.Execute("UPDATE Dealer SET Password = 'not-the-site-password' WHERE UserName = 'bayside'");

        var exception = await Assert.ThrowsAsync<BrowserActionException>(() => Launch(session, dealerCode));

        Assert.Contains(error, exception.Message);
        // Every failure must be flagged for the user and must leave no controller behind.
        Assert.True(exception.NotifyUser);
        Assert.Empty(session.Controllers);
    }

    [Theory]
    [InlineData("F2345", "sts", null)] // the "password expires soon" page is continued
    [InlineData("F1234", "fsn", null)] // the FSN login page
    [InlineData("F1234", "maintenance", "Login failed: the WBDO landing page did not appear")] // no login page
    public async Task Login_goes_through_the_page_the_site_shows_and_fails_when_no_landing_page_follows(string dealerCode, string loginPage, string? error)
    {
        // Selects which login page the site shows. The finally block sets it back to sts even when
        // an assertion fails.
        using var client = new System.Net.WebClient();
        client.DownloadString("http://127.0.0.1:8080/_standin/login-page?kind=" + loginPage);
        try
        {
            using var session = new LauncherSession();
            // A null error means the login must succeed and reach the dealer's sales code.
            if (error is null)
            {
                await Launch(session, dealerCode);
                LoggedIn(session, dealerCode);
            }
            else
                Assert.Equal(error, (await Assert.ThrowsAsync<BrowserActionException>(() => Launch(session, dealerCode))).Message);
        }
        finally
        {
            client.DownloadString("http://127.0.0.1:8080/_standin/login-page?kind=sts");
        }
    }

    [Fact]
    public async Task A_new_window_opens_where_the_last_one_was_saved()
    {
        using var session = new LauncherSession();
        await Launch(session, "F1234");
        var window = LoggedIn(session, "F1234").WebDriver.Manage().Window;
        window.Position = new System.Drawing.Point(210, 140);
        window.Size = new System.Drawing.Size(900, 700);

        // The factory's timer saves the active window's place every 15 seconds.
        var saved = Path.Combine(Chrome.GetAppDataDirectory(), "ChromeWindowLocation.json");
        // Waits up to 40 seconds until the saved file holds the new x coordinate. Only then is the
        // browser closed, so the reopened window can take its place from that file.
        LauncherSession.WaitFor(() => File.Exists(saved) && File.ReadAllText(saved).Contains("210"), 40);
        session.Factory.CloseControllers();
        await Launch(session, "F1234");

        var reopened = LoggedIn(session, "F1234").WebDriver.Manage().Window;
        Assert.Equal(new System.Drawing.Point(210, 140), reopened.Position);
    }

    [Fact]
    public async Task Quitting_ends_every_browser_and_its_driver()
    {
        var session = new LauncherSession();
        await Launch(session, "F1234");
        await Launch(session, "F2345");
        // Maps each controller to its driver process id through OwnedDrivers. Single fails the
        // test if a controller has no owned driver or more than one.
        var drivers = session.Controllers.Values.Select(x => Chrome.OwnedDrivers.Single(d => d.Value == x).Key).ToArray();
        Assert.Equal(2, drivers.Length);

        // The session is disposed explicitly rather than with using, so the driver processes can
        // be checked afterwards.
        session.Dispose();

        Assert.All(drivers, pid => Assert.True(Exited(pid)));
    }

    [Fact]
    public void A_driver_left_by_a_killed_launcher_is_ended_at_the_next_start()
    {
        var driver = Path.Combine(Chrome.GetDriverDirectory(), Chrome.DriverFileName);
        using (var session = new LauncherSession())
            session.Factory.PerformActions(new BrowserActions { DealerCode = "F1234" }).Wait(); // makes sure the driver is installed
        // Starts a driver process that no session owns, as if a killed launcher had left it
        // behind. A new session must end it within 10 seconds.
        using var orphan = System.Diagnostics.Process.Start(driver, "--port=0")!;

        using var next = new LauncherSession();

        Assert.True(orphan.WaitForExit(10000));
    }

    private static bool Exited(int pid)
    {
        try
        {
            // GetProcessById throws ArgumentException when no process has that id, and that case
            // counts as exited.
            return System.Diagnostics.Process.GetProcessById(pid).HasExited;
        }
        catch (ArgumentException)
        {
            return true;
        }
    }
}
