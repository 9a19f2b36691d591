/*
 * Browser step contract: act through a WebDriver with an argument string, returning text.
 */
using OpenQA.Selenium;

namespace Precision.WbdoLauncher;

internal interface IBrowserAction
{
  string PerformAction(IWebDriver driver, string arguments);
}
