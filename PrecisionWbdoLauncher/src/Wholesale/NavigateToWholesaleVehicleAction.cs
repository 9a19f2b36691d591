/*
 * Opens the Wholesale tab for a vehicle parsed from the argument string and selects that wholesale
 * vehicle inside the wholesale iframe. The driver first returns to the parent frame and navigates
 * by the vehicle's brand. Next it clicks the tab if it is marked unselected, waiting up to 20
 * seconds for the iframe, and switches into it. Last comes a busy wait and a selection with
 * ignoreErrors set. The action returns an empty string.
 */
using Microsoft.EntityFrameworkCore;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using Precision.WbdoLauncher.Data;
using Serilog;
using SeleniumExtras.WaitHelpers;

namespace Precision.WbdoLauncher.Wholesale;
using Wholesale = Precision.WbdoLauncher.Wholesale.Helpers;

internal class NavigateToWholesaleVehicleAction : IBrowserAction
{
    private readonly ILogger log;
    const string WHOLESALE_TAB = "tab-wholesale";

    private readonly DbContextOptions<LocalDataContext> _options;

    public NavigateToWholesaleVehicleAction(DbContextOptions<LocalDataContext> options)
    {
        log = Log.ForContext<NavigateToWholesaleVehicleAction>();
        _options = options;
    }

    public string PerformAction(IWebDriver driver, string arguments)
    {
        // Moves the driver out of a frame it may have been left in, so the tab lookup runs against
        // the outer document.
        driver.SwitchTo().ParentFrame();
        using (var ctx = new LocalDataContext(_options))
        {
            var wholesaleVehicle = Wholesale.GetWholesaleVehicle(arguments);
            driver.IfCanadaNavigateToDivision(wholesaleVehicle.Brand);

            // If the tab is not found, neither the click nor the iframe switch happens, but the
            // busy wait and selection below still run in the current frame.
            if (driver.TryGetElement(By.Id(WHOLESALE_TAB), out var tab))
            {
                // A tab whose class contains "unselected" is clicked; a missing class attribute is
                // treated as empty, so no click.
                if ((tab.GetDomAttribute("class") ?? string.Empty).Contains("unselected"))
                {
                    log.Information("Clicking the Wholesale tab...");
                    tab.Click();
                    var wait = new WebDriverWait(driver, TimeSpan.FromSeconds(20));
                    // Until throws if the iframe is not visible within 20 seconds.
                    wait.Until(
                        ExpectedConditions.ElementIsVisible(
                            By.CssSelector("iframe.wholesalePageIFrame")
                        )
                    );
                }

                if (
                    driver.TryGetElement(
                        By.CssSelector("iframe.wholesalePageIFrame"),
                        out var iframe
                    )
                )
                {
                    log.Information("Switching to the wholesale iframe...");
                    driver.SwitchTo().Frame(iframe);
                }
            }

            Wholesale.WaitWhileWholesaleIsBusy(driver);
            Wholesale.SelectWholesaleVehicle(
                driver,
                wholesaleVehicle.WholesaleVehicleName,
                ignoreErrors: true
            );
            return string.Empty;
        }
    }

    private void NavigateToVehicleWholesale(IWebDriver driver, string vehicleName)
    {
        Wholesale.SelectWholesaleVehicle(driver, vehicleName, ignoreErrors: true);
    }
}
