/*
 * Opens one order in the web order grid by its CVOS ID. It finds the order's page and row id,
 * switches the grid to that page, clicks the row and waits until the grid is no longer busy.
 */
using OpenQA.Selenium;
using Precision.WbdoLauncher.OrderGrid;
using Serilog;

namespace Precision.WbdoLauncher.Orders;
internal class ClickOrderAction : IBrowserAction
{
  private readonly ILogger log;

  public ClickOrderAction()
  {
    log = Log.ForContext<ClickOrderAction>();
  }

  public string PerformAction(IWebDriver driver, string arguments)
  {
    // A blank ID only logs a warning and leaves the browser untouched.
    if (string.IsNullOrWhiteSpace(arguments))
    {
      this.log.Warning("No CVOS ID provided to open order");
      return string.Empty;
    }

    // Failures surface as exceptions from ClickOrder, and the result is always an empty string.
    _ = ClickOrder(driver, arguments);

    return string.Empty;
  }


  public bool ClickOrder(IWebDriver driver, string cvosId)
  {
    // The first grid entry whose CvosOrderReference equals the ID is used; no match throws a
    // critical error.
    var rowKey = OrderGridHelpers.GetOrderKeys(driver)
        .Where(x => x.CvosOrderReference == cvosId)
        .FirstOrDefault()
        ?? throw new BrowserActionException($"Can't find order (CvosId: {cvosId})", isCritical: true, "ClickOrder");

    // The page is switched before the row is looked up by its id.
    OrderGridHelpers.ChangePageNumber(driver, rowKey.Page);

    // Find order row div in grid (server-side rendered)
    if (!driver.TryGetElement(By.Id(rowKey.RowId), out var orderCell))
    {
      throw new BrowserActionException($"Can't find order (CvosId: {cvosId})", isCritical: true, "ClickOrder");
    }

    log.Information("Found order cell for CVOS ID: {CvosId}", cvosId);
    orderCell.Click();
    HelperExtensions.WaitWhileOrderGridIsBusy(driver);
    return true;
  }

}
