/*
 * Chooses a vehicle in the order tab's vehicle dropdown. PerformAction passes its argument on as
 * the vehicle name. NavigateToVehicle reads candidate model line IDs and a brand from the local
 * database. It switches division by brand, opens the dropdown and clicks the first listed ID that
 * is present. Each failure throws BrowserActionException.
 */
using Microsoft.EntityFrameworkCore;
using OpenQA.Selenium;
using Precision.WbdoLauncher.Data;
using Serilog;
using System.Diagnostics.CodeAnalysis;

namespace Precision.WbdoLauncher
{
    [SuppressMessage("ReSharper", "UnusedMember.Local")]
    internal class NavigateToVehicleAction:IBrowserAction
    {
        private const string WBDO_TAB = "tab-order";
        private readonly ILogger log;
        /// <summary>
        /// Each navigation builds its own LocalDataContext from these options and disposes it when
        /// the method ends.
        /// </summary>
        private readonly DbContextOptions<LocalDataContext> _options;

        public NavigateToVehicleAction(DbContextOptions<LocalDataContext> options)
        {
            log = Log.ForContext<NavigateToVehicleAction>();
            _options = options;
        }

        public string PerformAction(IWebDriver driver, string arguments)
        {
            
            NavigateToVehicle(driver, arguments);
            // The result carries no data; success is signalled by not throwing.
            return string.Empty;
        }


        private void NavigateToVehicle(IWebDriver driver, string vehicleName)
        {
            driver.SelectTab(WBDO_TAB);
            if (driver.IsElementPresent(By.CssSelector("div[id='vehicleLineId']")))
            {
                using var dataContext = new LocalDataContext(_options);
                // The brand comes back as an out value and feeds the division check below.
                var modelLineIds = dataContext.GetModelLineIDs(vehicleName, out string brand);
                // Runs before the dropdown is opened, so any division switch for the brand
                // happens first.
                driver.IfCanadaNavigateToDivision(brand);
                driver.FindElement(By.CssSelector("div[id='vehicleLineId']")).Click();
                // IDs are tried in the order returned; if the first is absent and the second
                // present, the second is clicked and the loop stops.
                foreach (var modelLineId in modelLineIds)
                {
                    if (driver.IsElementPresent(By.CssSelector($"li[id='{modelLineId}']")))
                    {
                        driver.FindElement(By.CssSelector($"li[id='{modelLineId}']")).Click();
                        return;
                    }
                }
                
                // Reached when no ID matched, including when the lookup returned none.
                throw new BrowserActionException($"Cannot find and select vehicle {vehicleName} in Wbdo",
                    false, nameof(NavigateToVehicle));
            }
            else
            {
                throw new BrowserActionException("Cannot find and select the vehicle dropdown in Wbdo",
                    false, nameof(NavigateToVehicle));
            }
        }
       
    }
}
