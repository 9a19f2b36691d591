using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using Serilog;
using System.Diagnostics.CodeAnalysis;
using SeleniumExtras.WaitHelpers;

namespace Precision.WbdoLauncher;
internal static class HelperExtensions
{
    public static void SelectTab(this IWebDriver driver, string tabId)
    {
        // Waits up to 10 seconds for the tab to be visible, then throws WebDriverTimeoutException.
        var tab = new WebDriverWait(driver, new TimeSpan(0, 0, 10)).Until(ExpectedConditions.ElementIsVisible(By.Id(tabId)));
        // Clicks only an unselected tab, so calling this on the active tab leaves it alone.
        if (tab.GetDomAttribute("class").Contains("unselected"))
            tab.Click();
    }
    //Once LandingPage is loaded, this code will check if the division is already correct.  If not--switch!
    public static void IfCanadaNavigateToDivision(this IWebDriver driver, string brand)
    {
        if (driver.TryGetElement(By.CssSelector("span[id='dealSwitch']"), out IWebElement? dealSwitch)
            && dealSwitch.Displayed) //This only shows in Canada
        {
            // Any brand other than exactly "FORD" (case-sensitive) selects the Lincoln division
            // element.
            var brandID = brand == "FORD" ? "fordDeal" : "linDeal";
            if (driver.TryGetElement(By.CssSelector($"span[id='{brandID}']"), out IWebElement? ddBrand))
            {
                var divisionClass = ddBrand.GetDomAttribute("class") ?? string.Empty;
                // "on" in the class marks the active division; a substring check also matches any
                // class name containing "on".
                if (!divisionClass.Contains("on"))
                {
                    Log.Information("Switching to {brand} division", brand.ToUpper());
                    ddBrand.Click();

                    //This will be set to active by JS from wbdo.  Page might not show loaded until active is set
                    new WebDriverWait(driver, TimeSpan.FromSeconds(5)).Until(d =>
                    {
                        var active = d.FindElement(By.CssSelector($"span[id='{brandID}']")).GetDomAttribute("class") ?? string.Empty;
                        return active.Contains("on");
                    });
                }
                // Runs whether or not a switch was made.
                Thread.Sleep(1000);//allow page to update
            }
        }
    }

    //search and other features are disabled;  wait for the busy indicator to close
    public static bool WaitWhileOrderGridIsBusy(this IWebDriver driver)
    {
        // Gives the overlay time to appear before checking that it is gone; checking too early
        // could pass before loading starts.
        Thread.Sleep(300);
        Log.Information("Waiting for orders to be ready");

        // Until throws on timeout after 30 seconds instead of returning false, so the not-ready
        // branch is reached only if the condition itself yields false.
        bool isReady = new WebDriverWait(driver, TimeSpan.FromSeconds(30))
            .Until(ExpectedConditions.InvisibilityOfElementLocated(By.ClassName("spinnerOverlay")));
        if (isReady)
        {
            Log.Information("order grid is ready");
            return isReady;
        }
        else
        {
            Log.Warning("order grid is not ready yet");
            return isReady;
        }
    }

    public static bool TryGetElement(this ISearchContext context, By by, [NotNullWhen(true)] out IWebElement? element)
    {
        element = context.FindElements(by).FirstOrDefault();
        return element is not null;
    }

    public static bool IsElementPresent(this ISearchContext context, By by) => context.FindElements(by).Count > 0;

    /// <summary>
    /// Logs through the given log method and hands the target on.
    /// </summary>
    public static T Debug<T>(this T target, Action<string, object?[]?> log, string messageTemplate, params object?[] propertyValues)
    {
        log(messageTemplate, propertyValues);
        return target;
    }
}
