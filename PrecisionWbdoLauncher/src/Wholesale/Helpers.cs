/*
 * Looks up wholesale vehicles in a static list and uses Selenium to drive the vehicle-line
 * dropdown on the wholesale page. GetWholesaleVehicle maps a name to an entry by either of its
 * names. SelectWholesaleVehicle uses that entry's wholesale name to find and click the matching
 * list item, while GetVehicleNamesFromDropDown reads the dropdown's options and caches them. Both
 * the vehicle list and the option cache are static and shared by all callers, and
 * WholesaleVehicles must be filled before any lookup can succeed.
 */
using System.Threading;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using Precision.Common;
using Precision.WbdoLauncher.Data;
using SeleniumExtras.WaitHelpers;
using Serilog;

namespace Precision.WbdoLauncher.Wholesale;

internal static class Helpers
{
    public static WholesaleVehicle[] WholesaleVehicles { get; set; } = Array.Empty<WholesaleVehicle>();

    /// <summary>
    /// Matches case-insensitively against either name, so several entries can match. For "ESCAPE"
    /// the last match is returned and for any other name the first; for example, if two entries
    /// match "escape", the second one wins. No match throws a non-critical error.
    /// </summary>
    public static WholesaleVehicle GetWholesaleVehicle(string vehicle)
    {
        var matches = WholesaleVehicles
            .Where(x => x.VehicleName.Equals(vehicle, StringComparison.OrdinalIgnoreCase) ||
                        x.WholesaleVehicleName.Equals(vehicle, StringComparison.OrdinalIgnoreCase))
            .ToArray();
        if (matches.Any())
        {
            if (vehicle.Equals("ESCAPE", StringComparison.OrdinalIgnoreCase)) return matches.Last();
            return matches.First();
        }

        throw new BrowserActionException($"'{vehicle}' doesn't exist. Refresh your list. If this persists, please let IT know.", false, nameof(GetWholesaleVehicle));
    }
    
    /// <summary>
    /// Filled from the page on the first read and never cleared here, so the page is read again
    /// only when no cached line contains the requested name.
    /// </summary>
    private static string[] AvailableWholesaleVehicleLines = Array.Empty<string>();

    /// <summary>
    /// Matching is by substring: "RAM" returns every cached line containing it, such as "RAM 1500"
    /// and "RAM 2500".
    /// </summary>
    public static string[] GetVehicleNamesFromDropDown(IWebDriver driver, string standardizedVehicleName)
    {
        var result = AvailableWholesaleVehicleLines
            .Where(x => x.Contains(standardizedVehicleName, StringComparison.OrdinalIgnoreCase)).ToArray();
        if (result.Any())
        {
            return result;
        }
        // The dropdown is clicked open so its items render, then clicked again below to close it
        // after they are read.
        var vehicleLineDropdown = new WebDriverWait(driver, TimeSpan.FromSeconds(10))
            .Until(ExpectedConditions.ElementIsVisible(By.Id("vehicle-line-dropdown")));
        
        //<span class="p-inputtext p-placeholder p-unselectable-text" id="_content">WRANGLER</span>
        vehicleLineDropdown.Click();
        
        // Any non-null array ends this wait, including an empty one; with an empty list the lookup
        // below throws.
        AvailableWholesaleVehicleLines = new WebDriverWait(driver, TimeSpan.FromSeconds(10))
            .Until(drv =>
            {
                //'vehicle-line-row' is the Id of the div that contains the ul that contains the li's
                return drv.FindElement(By.Id("vehicle-line-row"))
                    .FindElements(By.XPath(".//ul[@role='listbox']//li"))
                    .Where(x => x.Displayed && string.IsNullOrWhiteSpace(x.Text) is false).Select(x=>x.Text).ToArray();
            });
        
        vehicleLineDropdown.Click();
        
        result = AvailableWholesaleVehicleLines
            .Where(x => x.Contains(standardizedVehicleName, StringComparison.OrdinalIgnoreCase)).ToArray();
        if (result.Any() is false)
            throw new BrowserActionException($"Cannot find Vehicle Line: '{standardizedVehicleName}' in dropdown", false, nameof(GetVehicleNamesFromDropDown));
        
        return result;
    }

    public static void SelectWholesaleVehicle(IWebDriver driver, string vehicleName, bool retry = true, bool ignoreErrors = false)
    {
        var wholesaleVehicleName = GetWholesaleVehicle(vehicleName).WholesaleVehicleName;
        try
        {
            // Stale or missing elements during polling are retried until the 10-second timeout
            // instead of failing at once.
            var wait = new DefaultWait<IWebDriver>(driver)
            {
                Timeout = TimeSpan.FromSeconds(10)
            };
            wait.IgnoreExceptionTypes(typeof(StaleElementReferenceException), typeof(NoSuchElementException));
            //'vehicle-line-dropdown' is the Id of the span that looks like a text box
            var vehicleLineDropdown = wait.Until(ExpectedConditions.ElementIsVisible(By.Id("vehicle-line-dropdown")));
            if (vehicleLineDropdown!.Text.Equals(wholesaleVehicleName, StringComparison.OrdinalIgnoreCase))
            {
                Log.Information("Vehicle Line: '{v}' is already selected", wholesaleVehicleName);
                return;
            }
        
            //<span class="p-inputtext p-placeholder p-unselectable-text" id="_content">WRANGLER</span>
            if(vehicleLineDropdown.IsElementPresent(By.XPath(".//ul[@role='listbox']//li")) is false)
                vehicleLineDropdown.Click();
        
            // FirstOrDefault returns null until a visible item with the exact wholesale name
            // appears, which keeps the wait polling; if it never appears, the wait times out with
            // an exception.
            var anchorElement = wait
                .Until(drv =>
                {
                    return drv.FindElements(By.XPath(".//ul[@role='listbox']//li"))
                        .Where(x => x.Displayed && string.IsNullOrWhiteSpace(x.Text) is false)
                        .FirstOrDefault(x => x.Text.Equals(wholesaleVehicleName, StringComparison.OrdinalIgnoreCase));
                });
        
            if (anchorElement is null)
                throw new BrowserActionException($"Cannot find Vehicle Line: '{wholesaleVehicleName}' in dropdown",
                    false, nameof(SelectWholesaleVehicle));
        
            anchorElement.Debug(Log.Debug, "Clicking on Vehicle: {v}", anchorElement.Text);
            anchorElement.Click();
        }
        catch (StaleElementReferenceException) when (retry)
        {
            Log.Warning("StaleElementReferenceException occurred. Retrying to select vehicle: {v}", wholesaleVehicleName);
            // The retry passes the wholesale name, which GetWholesaleVehicle also matches. It does
            // not pass ignoreErrors, so a failure during the retry propagates.
            SelectWholesaleVehicle(driver, wholesaleVehicleName, retry: false);
        }
        catch (Exception ex) when (ignoreErrors)
        {
            Log.Warning("Couldn't select Vehicle Line: '{v}': {message}", wholesaleVehicleName, ex.Message);
        }
    }
    public static bool WaitWhileWholesaleIsBusy(IWebDriver driver)
    {
        //'p-progressbar' is the tag name of the element that appears when wholesale is busy
        Thread.Sleep(100);
        Log.Information("Waiting for wholesale to be ready");
        // Waits up to 30 seconds for the progress bar to be gone. On timeout, Until throws
        // WebDriverTimeoutException instead of returning false.
        var result = new WebDriverWait(driver, TimeSpan.FromSeconds(30))
            .Until(ExpectedConditions.InvisibilityOfElementLocated(By.TagName("p-progressbar")));
        if (result)
        {
            Log.Information("Wholesale is ready");
            return result;
        }
        Log.Warning("Wholesale is not ready yet");
        return result;
    }
}
