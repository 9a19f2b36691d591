/*
 * Parses a "Column|Options" argument, clears the order grid's selection through
 * OrderGridHelpers.ToggleSelectAll, then passes the column name and option list to
 * SortingPopupController.FilterOrders.
 */
using OpenQA.Selenium;
using Precision.Common;
using Serilog;

namespace Precision.WbdoLauncher.OrderGrid;

internal class FilterOrdersAction : IBrowserAction
{
    private readonly ILogger log;

    public FilterOrdersAction()
    {
        log = Log.ForContext<FilterOrdersAction>();
    }

    /// <summary>
    /// Arguments look like "Column|Option1, Option2"; anything other than exactly two non-empty
    /// parts is rejected.
    /// </summary>
    public string PerformAction(IWebDriver driver, string arguments)
    {
        if (arguments.IsNullOrEmpty())
        {
            throw new BrowserActionException(
                "No orders provided to select",
                true,
                nameof(PerformAction)
            );
        }

        // Empty parts are dropped before counting, so "Col||A" gives ["Col","A"] and passes, while
        // "Col|" leaves only ["Col"] and fails the check below.
        var filterParts = arguments.Split(
            '|',
            StringSplitOptions.None
        ).Select(x => x.Trim()).Where(x => x.Length > 0).ToArray();
        if (filterParts.Length != 2)
        {
            throw new BrowserActionException(
                "Invalid argument format. expected [ColumnName]|Option, Option ... ",
                false,
                nameof(PerformAction)
            );
        }

        var columnName = filterParts[0];
        // Blank options are dropped, so "A, ,B" gives ["A","B"]; a second part of only commas,
        // such as ",", yields an empty array that is still passed on.
        var desiredFilterOptions = filterParts[1].Split(
            ',',
            StringSplitOptions.None
        ).Select(x => x.Trim()).Where(x => x.Length > 0).ToArray();

        // Deselect all available orders
        OrderGridHelpers.ToggleSelectAll(driver, false);

        log.Information("Starting SelectOrders process");

        SortingPopupController.FilterOrders(driver, columnName, desiredFilterOptions);

        log.Information("Filtered orders completed successfully");

        return string.Empty;
    }
}
