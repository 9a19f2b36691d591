/*
 * Extension and static helpers that drive the Wbdo order grid page through Selenium. They switch
 * to the order tab, wait for the spinner overlay to vanish, read the selected-order count, refresh
 * the grid and toggle select-all. They also read row keys from the jqGrid client data and change
 * pages. Some helpers chain others: RefreshGrid waits via WaitWhileOrderGridIsBusy after clicking,
 * and ChangePageNumber deselects all rows before it navigates.
 */
using System.Text.Json;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.Extensions;
using OpenQA.Selenium.Support.UI;
using Precision.Common;
using Serilog;
using SeleniumExtras.WaitHelpers;

namespace Precision.WbdoLauncher.OrderGrid;

internal static class OrderGridHelpers
{
    private const string WBDO_TAB = "tab-order";

    /// <summary>
    /// Page is 1-based and is computed in the browser from each row's index in the grid data and
    /// the grid's page size.
    /// </summary>
    public record RowKey(string CvosOrderReference, string OrderNo, string RowId, int Page);

    public static void SelectWbdoTab(this IWebDriver driver)
    {
        driver.SelectTab(WBDO_TAB);
    }

    public static bool WaitWhileOrderGridIsBusy(this IWebDriver driver)
    {
        // The fixed pause runs before the wait, so every call costs at least 300 ms.
        Thread.Sleep(300);
        Log.Information("Waiting for orders to be ready");
        // Polls for up to 30 seconds; an overlay missing from the DOM also counts as invisible,
        // and on timeout WebDriverWait throws rather than returning.
        var gridIsReady = new WebDriverWait(driver, TimeSpan.FromSeconds(30)).Until(
            ExpectedConditions.InvisibilityOfElementLocated(By.ClassName("spinnerOverlay"))
        );

        if (gridIsReady)
        {
            Log.Information("order grid is ready");
            return gridIsReady;
        }

        Log.Warning("order grid is not ready yet");

        return gridIsReady;
    }

    /// <summary>
    /// Returns 0 when the caption label is missing, blank or not a whole number, and logs a warning
    /// in the first and last cases.
    /// </summary>
    public static int GetSelectionCount(IWebDriver driver)
    {
        var log = Log.ForContext("SourceContext", nameof(GetSelectionCount));

        var cnt = 0;

        if (
            driver.TryGetElement(
                By.CssSelector("div.wbdo-ord-rbn-selected-order-caption .orderNoLabelCSS"),
                out var orderCountEl
            )
        )
        {
            var captionText = orderCountEl.Text.Trim();
            if (captionText.IsNullOrEmpty())
            {
                return 0;
            }

            // A caption of "12" yields 12, while "12 orders" fails to parse and leaves cnt at 0.
            if (int.TryParse(captionText, out cnt))
            {
                log.Information("Wbdo says we have {x} orders selected", cnt);
            }
            else
            {
                log.Warning(
                    "Couldn't parse the label 'selected-order-caption' text '{text}' as a number",
                    captionText
                );
            }
        }
        else
        {
            log.Warning("Couldn't find the label 'selected-order-caption'.");
        }

        return cnt;
    }

    /// <summary>
    /// A missing refresh button only logs a warning; no click or wait happens.
    /// </summary>
    public static void RefreshGrid(IWebDriver driver)
    {
        if (driver.TryGetElement(By.ClassName("refreshBtn"), out var refreshBtn))
        {
            Log.Information("Refreshing the order grid...");
            refreshBtn.Click();
            WaitWhileOrderGridIsBusy(driver);
        }
        else
        {
            Log.Warning("Could not find the refresh button");
        }
    }

    public static void ToggleSelectAll(IWebDriver driver, bool shouldSelectAll)
    {
        // Selecting all hides the selAllTab image and reveals and clicks the deSelAllTab image;
        // deselecting does the reverse.
        var hideTargetClass = shouldSelectAll ? "img.selAllTab" : "img.deSelAllTab";
        var showTargetClass = shouldSelectAll ? "img.deSelAllTab" : "img.selAllTab";

        var script = @"
            var toShowClassName = arguments[0];
            var toHideClassName = arguments[1];
            
            var toHide = document.querySelector(toHideClassName);
            if (toHide) {
                toHide.classList.add('hide');
            }

            var toShow = document.querySelector(toShowClassName);
            if (toShow) {
                toShow.classList.remove('hide');
                toShow.click();
            }";

        // The show selector is passed first and the hide selector second, matching arguments[0]
        // and arguments[1] in the script; an image that isn't found is skipped.
        driver.ExecuteJavaScript(script, showTargetClass, hideTargetClass);
    }

    /// <summary>
    /// Reads the whole client-side data array of the grid, not just rendered rows, in data order.
    /// RowId falls back from rowId to _id_ to id. With the default page size of 25, indexes 0 to 24
    /// get page 1 and index 25 gets page 2. The script returns a JSON string, which is cast and
    /// then deserialized into RowKey records by matching property names.
    /// </summary>
    public static RowKey[] GetOrderKeys(IWebDriver driver)
    {
        return JsonSerializer.Deserialize<RowKey[]>(
            (string)
            (
                (IJavaScriptExecutor)driver
            ).ExecuteScript(
                """

                   return JSON.stringify((() => {
                    const data = $('#OrderGrid').jqGrid('getGridParam','data') || [];
                    const size = +($('#OrderGrid').jqGrid('getGridParam','rowNum') || 25);
                    return data.map((r, i) => ({
                      CvosOrderReference: r.cvosOrderReference,
                      OrderNo: r.orderNo,
                      RowId: r.rowId || r._id_ || r.id,
                      Page: Math.floor(i / size) + 1
                    }));
                  })());

                """
            )
        );
    }

    public static void ChangePageNumber(IWebDriver driver, int pageNumber)
    {
        var logger = Log.ForContext("SourceContext", nameof(ChangePageNumber));

        if (pageNumber < 1)
        {
            throw new ArgumentOutOfRangeException(
                nameof(pageNumber),
                "Page number must be greater than zero"
            );
        }

        // Selections are cleared even when the requested page is already showing.
        ToggleSelectAll(driver, false);

        var currentPage = driver
            .FindElement(By.CssSelector(".order-pg-pages span.selected"))
            .Text;

        // Compares text, so a label of "2" with pageNumber 2 skips navigation.
        if (currentPage != pageNumber.ToString())
        {
            logger.Information(
                "Navigating from page {current} to {pageNumber}",
                currentPage,
                pageNumber
            );

            driver.ExecuteJavaScript($"navigateTo({pageNumber})");
            // Only a 100 ms pause follows; there is no busy wait here.
            Thread.Sleep(100);
        }
    }
}
