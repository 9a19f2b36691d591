using OpenQA.Selenium;
using Precision.WbdoLauncher.Remote;

namespace Precision.WbdoLauncher.Tests;

/// <summary>Against the WBDO stand-in (stubs/start.sh) with Chromium on the X display.</summary>
public class WbdoLoginTests
{
    private static string? SalesCode(WbdoController controller) =>
        controller.WebDriver?.FindElements(By.Id("salesCode")).FirstOrDefault()?.Text;

    private static WbdoController LoggedIn(LauncherSession session, string dealerCode) =>
        LauncherSession.WaitFor(() =>
            session.Controllers.TryGetValue(dealerCode, out var controller) && SalesCode(controller) == dealerCode ? controller : null, 90);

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
}
