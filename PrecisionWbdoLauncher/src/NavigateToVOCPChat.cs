/*
 * Browser action that sends the driver to a fixed chat launch page through ConcepsEngine and
 * returns an empty string, with the same exception mapping as the login action.
 */
using OpenQA.Selenium;
using Precision.Common;
using Precision.WbdoLauncher.Data;
using Serilog;
using System;
using System.Linq;

namespace Precision.WbdoLauncher
{
    internal class NavigateToVOCPChat : IBrowserAction
    {
        #region Fields

        private const int TIMEOUT = 5;
        private const int SLEEP = 500;
        private readonly ILogger log;
        private Dealer[] activeDealers;
        private ConcepsEngine concepsEngine;

        #endregion Fields

        #region Constructors

        public NavigateToVOCPChat()
        {
            log = Log.ForContext<NavigateToVOCPChat>();
        }

        #endregion Constructors

        #region Methods

        public string PerformAction(IWebDriver driver, string arguments)
        {
            try
            {
                // Uses the engine's short constructor, since this navigation needs no URL, macro
                // path or database options.
                ConcepsEngine concepsEngine = new ConcepsEngine(TIMEOUT, SLEEP);

                concepsEngine.NavigateToVOCPChat(driver);
                return string.Empty;
            }
            catch (WebDriverException e) when (e.Message.Contains("unknown error", StringComparison.OrdinalIgnoreCase))
            {
                // A driver error mentioning "unknown error" is logged and rethrown as
                // UpdateChromeDriverException; other WebDriverExceptions pass through unchanged.
                Log.Error("@LoginAsync: Chrome driver is raising execption", e.GetErrorMessages());

                throw new UpdateChromeDriverException("Unknown Error in Chrome Driver", e);
            }
            catch (Exception e) when (e is not BrowserActionException && e is not WebDriverException)
            {
                throw new BrowserActionException("Login failed", e, false, nameof(PerformAction));
            }
        }
        #endregion Methods
    }
}
