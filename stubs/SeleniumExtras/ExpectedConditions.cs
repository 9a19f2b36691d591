// Stand-in for the DotNetSeleniumExtras.WaitHelpers package (not served by the registry): only the
// conditions this project calls, each a plain wait condition for WebDriverWait.
using OpenQA.Selenium;

namespace SeleniumExtras.WaitHelpers
{
    public static class ExpectedConditions
    {
        public static Func<IWebDriver, IWebElement?> ElementIsVisible(By locator) => driver =>
        {
            try
            {
                var element = driver.FindElement(locator);
                return element.Displayed ? element : null;
            }
            catch (StaleElementReferenceException)
            {
                return null;
            }
        };

        public static Func<IWebDriver, IWebElement?> ElementToBeClickable(By locator) => driver =>
        {
            var element = ElementIsVisible(locator)(driver);
            return element is { Enabled: true } ? element : null;
        };

        public static Func<IWebDriver, IWebElement?> ElementToBeClickable(IWebElement element) => _ =>
        {
            try
            {
                return element.Displayed && element.Enabled ? element : null;
            }
            catch (StaleElementReferenceException)
            {
                return null;
            }
        };

        /// <summary>
        /// This stub compares case-sensitively, unlike the package's UrlContains, which lowercases
        /// both the URL and the fraction first.
        /// </summary>
        public static Func<IWebDriver, bool> UrlContains(string fraction) =>
            driver => driver.Url.Contains(fraction);

        public static Func<IWebDriver, bool> InvisibilityOfElementLocated(By locator) => driver =>
        {
            try
            {
                return !driver.FindElement(locator).Displayed;
            }
            catch (NoSuchElementException)
            {
                return true;
            }
            catch (StaleElementReferenceException)
            {
                return true;
            }
        };
    }
}
