/*
 * Picks an order type in the Wbdo tab's order type dropdown unless a span with that id already
 * carries the selectedValue class. The static method returns true only when the option was clicked
 * and the grid wait ran, and false when it was already selected or could not be found.
 * PerformAction discards that result.
 */
using OpenQA.Selenium;
using Serilog;

namespace Precision.WbdoLauncher.OrderGrid;

internal class SelectOrderTypeAction : IBrowserAction
{
    public string PerformAction(IWebDriver driver, string arguments)
    {
        SelectOrderTypeIfNotSelected(driver, arguments);
        return string.Empty;
    }

    public static bool SelectOrderTypeIfNotSelected(IWebDriver driver, string orderTypeName)
    {
        var logger = Log.ForContext<SelectOrderTypeAction>();

        driver.SelectWbdoTab();

        logger.Information("SelectOrderTypeFilter:{orderType}", orderTypeName);
        // The dropdown is looked up before the already-selected check, so a missing dropdown
        // throws even if the type is already selected.
        IWebElement selectOrderType = driver.FindElement(
            By.CssSelector("div[id='orderTypeId']")
        );

        if (
            driver.IsElementPresent(
                By.CssSelector($"span#{orderTypeName}.selectedValue")
            )
        )
        {
            logger.Information("FilterType '{type}' already selected", orderTypeName);
            return false;
        }

        selectOrderType.Click();
        // A short pause after opening the dropdown comes before the option lookup.
        Thread.Sleep(100);

        if (driver.IsElementPresent(By.CssSelector($"li[id='{orderTypeName}']")))
        {
            driver.FindElement(By.CssSelector($"li[id='{orderTypeName}']")).Click();
            driver.WaitWhileOrderGridIsBusy();
            return true;
        }

        // A missing option only logs; no exception is raised.
        logger.Warning("Could not find order type:{orderType}", orderTypeName);

        return false;
    }
}
