/*
 * Makes the checkboxes of the rendered order grid rows match a comma-separated list of Cvos order
 * references, and returns the count of rows confirmed checked as a string. References are mapped
 * to RowKeys via OrderGridHelpers.GetOrderKeys. The rendered rows are then walked, checking
 * matched rows and unchecking all others. Any failure is rethrown as a BrowserActionException
 * wrapping the original, with NotifyUser true only when the inner exception was a
 * BrowserActionException with NotifyUser set.
 */
using OpenQA.Selenium;
using OpenQA.Selenium.Support.Extensions;
using OpenQA.Selenium.Support.UI;
using Precision.Common;
using Serilog;
using Serilog.Context;
using SeleniumExtras.WaitHelpers;

namespace Precision.WbdoLauncher.OrderGrid;

internal class SelectOrdersAction : IBrowserAction
{
    private readonly ILogger log;

    public SelectOrdersAction()
    {
        log = Log.ForContext<SelectOrdersAction>();
    }

    public string PerformAction(IWebDriver driver, string arguments)
    {
        try
        {
            // Every exception, including this one, is wrapped by the catch below, which keeps a
            // BrowserActionException's NotifyUser.
            if (arguments.IsNullOrEmpty())
            {
                throw new BrowserActionException(
                    "No orders provided to select",
                    true,
                    nameof(PerformAction)
                );
            }

            // Parts are not trimmed, so "A, B" yields " B", which matches no reference.
            var commissionArray = arguments.Split(',');
            log.Information("Starting SelectOrders process");

            return SelectOrderRows(driver, commissionArray).ToString();
        }
        catch (Exception ex)
        {
            log.Error(ex, "Error in SelectAndSubmitSavedOrders");
            throw new BrowserActionException(
                "Failed to select orders",
                ex,
                ex is BrowserActionException { NotifyUser: true },
                nameof(PerformAction)
            );
        }
    }

    private int SelectOrderRows(IWebDriver driver, string[] cvosIdsToSelect)
    {
        log.Information("Ensuring {count} orders are selected", cvosIdsToSelect.Length);

        var countSelected = 0;

        // Keeps at most 25 keys, in grid data order; a reference repeated in the input does not
        // add keys.
        var ordersToSelect = OrderGridHelpers
            .GetOrderKeys(driver)
            .Where(x => cvosIdsToSelect.Contains(x.CvosOrderReference))
            .Take(25)
            .ToHashSet();

        // First throws when no reference matched; PerformAction wraps that with NotifyUser false.
        var pageNumber = ordersToSelect.First().Page;
        // All matches must share one page, and the page is not changed here, so only the rows
        // currently rendered are compared.
        if (ordersToSelect.Any(x => x.Page != pageNumber))
        {
            throw new NotImplementedException(
                "Selecting orders across multiple pages is not yet implemented"
            );
        }

        // The jqgfirstrow row is excluded, so only data rows are walked.
        var visibleOrderRows = driver
            .FindElements(By.CssSelector("#OrderGrid tbody tr:not(.jqgfirstrow)"))
            .ToArray();

        log.Information("{cnt} orders visible in the grid", visibleOrderRows.Length);

        if (visibleOrderRows.Length == 0)
        {
            throw new BrowserActionException(
                "WHOPS! Couldn't find any order rows.",
                false,
                nameof(SelectOrderRows)
            );
        }

        foreach (var currRow in visibleOrderRows)
        {
            // A row without an id gets "unknown" and is treated as one to uncheck.
            var rowId = currRow.GetDomAttribute("id") ?? "unknown";
            // Attaches RowId to every log event written during this iteration.
            using var logRowIdCtx = LogContext.PushProperty("RowId", rowId);

            var shouldBeChecked = ordersToSelect.Any(x => x.RowId == rowId);
            // Only rows that should be checked and were verified checked raise the count; a failed
            // row is logged and the loop continues.
            if (TryEnsureOrderCheckedState(currRow, shouldBeChecked))
            {
                if (shouldBeChecked)
                {
                    countSelected += 1;
                }

                continue;
            }

            log.Error("Order row checkbox state did not update as expected!");
        }

        return countSelected;
    }

    /// <summary>
    /// Treats a checkbox span as checked when its class attribute contains "checked". Returns true
    /// when the state already matched or matched after one click, and false when no checkbox span
    /// exists.
    /// </summary>
    private bool TryEnsureOrderCheckedState(IWebElement orderRow, bool shouldBeChecked)
    {
        if (
            orderRow.TryGetElement(
                By.CssSelector("td[aria-describedby='OrderGrid_checkCol'] span.cbox"),
                out var orderCbox
            )
        )
        {
            var isChecked = (orderCbox.GetDomAttribute("class") ?? string.Empty).Contains("checked");

            if (isChecked != shouldBeChecked)
            {
                log.Information(
                    "{state} order row",
                    shouldBeChecked ? "selecting" : "unselecting"
                );
                orderCbox.Click();
            }

            // The class is read again after the click so the click's effect is verified rather
            // than assumed.
            return (orderCbox.GetDomAttribute("class") ?? string.Empty).Contains("checked") == shouldBeChecked;
        }

        log.Warning("Could not find checkbox span for order row");
        return false;
    }
}
