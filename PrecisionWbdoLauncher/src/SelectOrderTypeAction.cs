/*
 * Picks an order type in the order tab's dropdown, using the argument directly as the list item's
 * id. A missing item is only logged as a warning, and an empty string is returned either way.
 */
using OpenQA.Selenium;
using Serilog;

namespace Precision.WbdoLauncher
{
    internal class SelectOrderTypeAction : IBrowserAction
    {
        private readonly ILogger log;
        private const string WBDO_TAB = "tab-order";

        public SelectOrderTypeAction()
        {
            log = Log.ForContext<SelectOrderTypeAction>();
        }

        public string PerformAction(IWebDriver driver, string arguments)
        {
            driver.SelectTab(WBDO_TAB);
            log.Information("SelectOrderType:{orderType}", arguments);
            // Opening the dropdown has no presence check, so Selenium's FindElement throws if it
            // is absent.
            driver.FindElement(By.CssSelector("div[id='orderTypeId']")).Click();

            if (driver.IsElementPresent(By.CssSelector($"li[id='{arguments}']")))
            {
                driver.FindElement(By.CssSelector($"li[id='{arguments}']")).Click();
            }
            else
            {
                log.Warning("Could not find order type:{orderType}", arguments);
            }
            return string.Empty;
        }
    }
}
