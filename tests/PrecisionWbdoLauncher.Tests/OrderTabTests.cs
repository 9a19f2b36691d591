/*
 * Runs the order-grid browser actions end to end for a dealer code. Each test builds a
 * BrowserActions batch, hands it to the session's factory, and inspects the resulting page through
 * the controller's WebDriver, using Selenium lookups or JavaScript run in the page. Tests that act
 * on orders first select the Stock order type. Several tests set page state by script beforehand,
 * such as checking a row or toggling Select all, so the assertions show that the action itself set
 * or cleared that state. Every test opens its own LauncherSession and disposes it with using.
 */
using OpenQA.Selenium;
using Precision.WbdoLauncher.OrderGrid;
using Precision.WbdoLauncher.Remote;

namespace Precision.WbdoLauncher.Tests;

/// <summary>The order tab's actions through WbdoControllerFactory, against the WBDO stand-in.</summary>
public class OrderTabTests
{
    /// <summary>
    /// Sends one action and returns the response along with the dealer's driver. The driver is read
    /// from Controllers after the await, so it is the one the action ran in.
    /// </summary>
    private static async Task<(RemoteActionResponse Response, IWebDriver Driver)> Run(LauncherSession session, string dealerCode, string action, string arguments)
    {
        var actions = new BrowserActions { DealerCode = dealerCode };
        actions.AddAction(action, arguments);
        var response = await session.Factory.PerformActions(actions);
        return (response, session.Controllers[dealerCode].WebDriver);
    }

    /// <summary>
    /// ExecuteScript returns whatever the script returns. A JavaScript array comes back as a
    /// collection of objects, which callers cast to IEnumerable&lt;object&gt; and then to string.
    /// </summary>
    private static object Script(IWebDriver driver, string script) => ((IJavaScriptExecutor)driver).ExecuteScript(script);

    [Fact]
    public async Task SelectOrderTypeAction_chooses_the_type_and_reloads_the_grid_once()
    {
        using var session = new LauncherSession();

        var (_, driver) = await Run(session, "F1234", BrowserActionNames.SelectOrderTypeAction, "Retail");
        Assert.True(driver.IsElementPresent(By.CssSelector("span#Retail.selectedValue")));
        // Records the grid's load counter after the first selection. Choosing Retail again must
        // leave the counter unchanged, which shows that re-selecting the current type does not
        // reload the grid.
        var loads = driver.FindElement(By.Id("gridLoads")).Text;

        await Run(session, "F1234", BrowserActionNames.SelectOrderTypeAction, "Retail");
        Assert.Equal(loads, driver.FindElement(By.Id("gridLoads")).Text);
    }

    [Theory]
    [InlineData("F1234", "F-150", "ML-F150", "fordDeal")]
    [InlineData("F6789", "NAUTILUS", "ML-NAU", "linDeal")] // Canada: the division is switched first
    public async Task NavigateToVehicleAction_chooses_the_vehicle_line_the_database_gives(string dealerCode, string vehicle, string modelLineId, string division)
    {
        using var session = new LauncherSession();

        var (_, driver) = await Run(session, dealerCode, BrowserActionNames.NavigateToVehicleAction, vehicle);

        // Polls until the model line's span carries selectedValue, because the selection may
        // finish after PerformActions returns.
        LauncherSession.WaitFor(() => driver.IsElementPresent(By.CssSelector($"span#{modelLineId}.selectedValue")));
        // Only the second data row switches division, so the division tab's class is checked only
        // for F6789.
        if (dealerCode == "F6789")
            Assert.Equal("on", driver.FindElement(By.Id(division)).GetDomAttribute("class"));
    }

    [Fact]
    public async Task NavigateToVehicleAction_fails_for_a_vehicle_with_no_line_in_the_division()
    {
        using var session = new LauncherSession();

        // NAUTILUS succeeds for F6789 above but has no line in F1234's division, so the action
        // must throw instead of selecting another line.
        var error = await Assert.ThrowsAsync<BrowserActionException>(() => Run(session, "F1234", BrowserActionNames.NavigateToVehicleAction, "NAUTILUS"));

        Assert.Equal("Cannot find and select vehicle NAUTILUS in Wbdo", error.Message);
    }

    [Fact]
    public async Task FilterOrdersAction_shows_only_the_given_statuses_sorted_ascending()
    {
        using var session = new LauncherSession();
        // Builds the column-and-options argument with the library helper. The test below shows
        // that a bare column name without options is refused.
        var arguments = BrowserActionArguments.GetFilterOrdersActionParameters(OrderGridColumnNames.OrderStatus, "Saved", OrderGridColumnNames.StatusOption_UnScheduled);
        await Run(session, "F1234", BrowserActionNames.SelectOrderTypeAction, "Stock");

        var (_, driver) = await Run(session, "F1234", BrowserActionNames.FilterOrdersAction, arguments);

        // Polls until the grid holds 20 rows. Returning null keeps WaitFor waiting, so a partly
        // reloaded grid is never asserted on.
        var statuses = LauncherSession.WaitFor(() =>
        {
            var shown = ((IEnumerable<object>)Script(driver, "return grid.data.map(o => o.status)")).Cast<string>().ToArray();
            return shown.Length == 20 ? shown : null;
        });
        // Comparing the list with its own ordinal sort proves ascending order. Distinct then shows
        // that only the two requested statuses remain, in that order.
        Assert.Equal(statuses.OrderBy(x => x, StringComparer.Ordinal), statuses);
        Assert.Equal(new[] { "Saved", "Unscheduled-Clean" }, statuses.Distinct());
    }

    [Fact]
    public async Task FilterOrdersAction_refuses_an_argument_that_is_not_column_and_options()
    {
        using var session = new LauncherSession();

        var error = await Assert.ThrowsAsync<BrowserActionException>(() => Run(session, "F1234", BrowserActionNames.FilterOrdersAction, "OrderGrid_status"));

        Assert.StartsWith("Invalid argument format", error.Message);
    }

    [Fact]
    public async Task SelectOrdersAction_leaves_exactly_the_given_orders_checked_and_answers_their_count()
    {
        using var session = new LauncherSession();
        await Run(session, "F1234", BrowserActionNames.SelectOrderTypeAction, "Stock");
        var driver = session.Controllers["F1234"].WebDriver;
        // Checks row2 by hand before the action, so the assertion below proves the action also
        // unchecks orders missing from its list.
        Script(driver, "document.querySelector('#row2 .cbox').classList.add('checked')");

        var (response, _) = await Run(session, "F1234", BrowserActionNames.SelectOrdersAction, "CV5001,CV5003");

        // The action reports how many orders it checked as a string, stored in the response under
        // the action's own name.
        Assert.Equal("2", response.GetData(BrowserActionNames.SelectOrdersAction));
        var checkedRows = ((IEnumerable<object>)Script(driver, "return [...document.querySelectorAll('#OrderGrid .cbox.checked')].map(c => c.closest('tr').id)")).Cast<string>();
        Assert.Equal(new[] { "row1", "row3" }, checkedRows);
    }

    [Fact]
    public async Task ClickOrderAction_goes_to_the_orders_page_and_opens_it_and_fails_for_an_unknown_order()
    {
        using var session = new LauncherSession();
        await Run(session, "F1234", BrowserActionNames.SelectOrderTypeAction, "Stock");

        // CV5035 is expected on page 2, so the action must change page before opening the order.
        // The opened order's text is polled because opening can finish later.
        var (_, driver) = await Run(session, "F1234", BrowserActionNames.ClickOrderAction, "CV5035");

        Assert.Equal("2", driver.FindElement(By.CssSelector(".order-pg-pages span.selected")).Text);
        LauncherSession.WaitFor(() => driver.FindElement(By.Id("openedOrder")).Text == "N1035");
        // An order found on no page fails with its CvosId in the message.
        var error = await Assert.ThrowsAsync<BrowserActionException>(() => Run(session, "F1234", BrowserActionNames.ClickOrderAction, "CV9999"));
        Assert.Equal("Can't find order (CvosId: CV9999)", error.Message);
    }

    [Fact]
    public async Task The_sorting_panel_leaves_Select_all_unchecked_whichever_state_it_was_in()
    {
        using var session = new LauncherSession();
        var (_, driver) = await Run(session, "F1234", BrowserActionNames.SelectOrderTypeAction, "Stock");
        var selectAll = By.CssSelector("#sortingPanel .headerDiv .checkbtn");

        // Runs once with Select all forced on and once forced off. This shows ClearAllSelections
        // ends unchecked from either state, rather than simply toggling the box.
        foreach (var startChecked in new[] { true, false })
        {
            var panel = new SortingPopupController(driver).OpenSortingPanel(OrderGridColumnNames.OrderStatus);
            // The second argument to classList.toggle forces the class on or off instead of
            // flipping it.
            Script(driver, $"document.querySelector('#sortingPanel .headerDiv .checkbtn').classList.toggle('checkBoxChecked', {(startChecked ? "true" : "false")})");
            panel.ClearAllSelections();
            Assert.DoesNotContain("checkBoxChecked", driver.FindElement(selectAll).GetDomAttribute("class"));
        }
    }

    [Fact]
    public async Task Changing_the_page_clears_the_selection_and_moves_only_when_needed()
    {
        using var session = new LauncherSession();
        var (_, driver) = await Run(session, "F1234", BrowserActionNames.SelectOrderTypeAction, "Stock");
        // Checks row1 so the first call shows that even staying on page 1 clears the selection.
        Script(driver, "document.querySelector('#row1 .cbox').classList.add('checked')");

        OrderGridHelpers.ChangePageNumber(driver, 1);
        Assert.False(driver.IsElementPresent(By.CssSelector("#OrderGrid .cbox.checked")));
        Assert.True(driver.IsElementPresent(By.Id("row1")));

        OrderGridHelpers.ChangePageNumber(driver, 2);
        Assert.True(driver.IsElementPresent(By.Id("row26")));
        // Page numbers start at 1, so page 0 is rejected with ArgumentOutOfRangeException.
        Assert.Throws<ArgumentOutOfRangeException>(() => OrderGridHelpers.ChangePageNumber(driver, 0));
    }
}
