/*
 * Selects a vehicle line in the Wbdo tab's vehicle dropdown, using model line IDs that a local
 * database lookup returns for the vehicle name given as the action's argument. PerformAction
 * passes its argument string straight to NavigateToVehicle and returns an empty string, so results
 * surface only as thrown BrowserActionException instances.
 */
using Microsoft.EntityFrameworkCore;
using OpenQA.Selenium;
using Precision.WbdoLauncher.Data;
using Serilog;

namespace Precision.WbdoLauncher.OrderGrid;

internal class NavigateToVehicleAction : IBrowserAction
{
    private readonly ILogger log;
    private readonly DbContextOptions<LocalDataContext> _options;

    public NavigateToVehicleAction(DbContextOptions<LocalDataContext> options)
    {
        log = Log.ForContext<NavigateToVehicleAction>();
        _options = options;
    }

    public string PerformAction(IWebDriver driver, string arguments)
    {
        NavigateToVehicle(driver, arguments);
        return string.Empty;
    }

    private void NavigateToVehicle(IWebDriver driver, string vehicleName)
    {
        driver.SelectWbdoTab();
        if (driver.IsElementPresent(By.CssSelector("div[id='vehicleLineId']")))
        {
            // A new context is built from the stored options on each call and disposed when the
            // method returns.
            using var ctx = new LocalDataContext(_options);

            // The brand comes from the same lookup and is used for division navigation before the
            // dropdown is opened.
            var modelIds = ctx.GetModelLineIDs(vehicleName, out var brand);

            driver.IfCanadaNavigateToDivision(brand);
            driver.FindElement(By.CssSelector("div[id='vehicleLineId']")).Click();

            // The first model ID whose list item exists wins: with IDs A and B where only B is
            // present, B is clicked.
            foreach (var modelId in modelIds)
            {
                if (driver.IsElementPresent(By.CssSelector($"li[id='{modelId}']")))
                {
                    driver.FindElement(By.CssSelector($"li[id='{modelId}']")).Click();
                    return;
                }
            }

            // Reached when the lookup returned no IDs or none of them appears in the open list.
            throw new BrowserActionException(
                $"Cannot find and select vehicle {vehicleName} in Wbdo",
                false,
                nameof(NavigateToVehicle)
            );
        }

        // Reached only when the dropdown container is missing, since the inner branch either
        // returns or throws.
        throw new BrowserActionException(
            "Cannot find and select the vehicle dropdown in Wbdo",
            false,
            nameof(NavigateToVehicle)
        );
    }
}
