/*
 * Runs the wholesale browser actions for a dealer. Run packs several named steps into one
 * BrowserActions batch, so navigating to the wholesale vehicle and committing happen in order
 * within a single call. Approvals reads the site's record of approved commitments over HTTP. This
 * lets tests check what a commit submitted, or confirm that a failed commit submitted nothing.
 */
using System.Net;
using OpenQA.Selenium;
using Precision.WbdoLauncher.Remote;

namespace Precision.WbdoLauncher.Tests;

/// <summary>The wholesale actions through WbdoControllerFactory, against the WBDO stand-in.</summary>
public class WholesaleTests
{
    /// <summary>
    /// Steps are added in the order given, and CommitWholesaleAction depends on the navigation
    /// placed before it in the same batch.
    /// </summary>
    private static async Task<IWebDriver> Run(LauncherSession session, string dealerCode, params (string Name, string Arguments)[] steps)
    {
        var actions = new BrowserActions { DealerCode = dealerCode };
        foreach (var (name, arguments) in steps)
            actions.AddAction(name, arguments);
        await session.Factory.PerformActions(actions);
        return session.Controllers[dealerCode].WebDriver;
    }

    /// <summary>
    /// Returns the raw record text. Tests either search it for a vehicle line or compare whole
    /// snapshots taken before and after.
    /// </summary>
    private static string Approvals() => new WebClient().DownloadString("http://127.0.0.1:8080/_standin/approvals");

    [Theory]
    [InlineData("F1234", "ESCAPE", "ESCAPE ICE")] // ESCAPE takes the last of its matches
    [InlineData("F6789", "NAUTILUS AWD", "NAUTILUS AWD")] // Canada: the division is switched first
    public async Task NavigateToWholesaleVehicleAction_opens_the_tab_and_chooses_the_wholesale_line(string dealerCode, string vehicle, string line)
    {
        using var session = new LauncherSession();

        var driver = await Run(session, dealerCode, (BrowserActionNames.NavigateToWholesaleVehicleAction, vehicle));

        Assert.Equal(line, driver.FindElement(By.Id("vehicle-line-dropdown")).Text);
        // The line dropdown is read first. The driver then returns to the top-level document
        // before looking up the wholesale tab and division tab.
        driver.SwitchTo().DefaultContent();
        Assert.DoesNotContain("unselected", driver.FindElement(By.Id("tab-wholesale")).GetDomAttribute("class"));
        if (dealerCode == "F6789")
            Assert.Equal("on", driver.FindElement(By.Id("linDeal")).GetDomAttribute("class"));
    }

    [Fact]
    public async Task A_name_not_in_the_database_fails_and_a_line_the_dropdown_lacks_does_not()
    {
        using var session = new LauncherSession();

        var error = await Assert.ThrowsAsync<BrowserActionException>(() => Run(session, "F1234", (BrowserActionNames.NavigateToWholesaleVehicleAction, "MUSTANG")));
        Assert.StartsWith("'MUSTANG' doesn't exist", error.Message);

        // BRONCO is known to the database, so the action does not throw. The dropdown has no
        // matching line, so BRONCO 2DR is not selected.
        var driver = await Run(session, "F1234", (BrowserActionNames.NavigateToWholesaleVehicleAction, "BRONCO"));
        Assert.NotEqual("BRONCO 2DR", driver.FindElement(By.Id("vehicle-line-dropdown")).Text);
    }

    [Fact]
    public async Task CommitWholesaleAction_enters_each_commitment_and_demand_and_approves()
    {
        using var session = new LauncherSession();
        // The first commitment is built with the helper, and the appended ~12 adds its demand. The
        // other two entries are passed as raw strings.
        var arguments = BrowserActionArguments.CommitWholesaleActionParameters("ESCAPE ICE",
            BrowserActionArguments.CommitWholesaleAction_Commitment_Parameters("F1", "Base", "10") + "~12", "F2~Sport~5~6", "F3~Hybrid~7~8");

        await Run(session, "F1234", (BrowserActionNames.NavigateToWholesaleVehicleAction, "ESCAPE"), (BrowserActionNames.CommitWholesaleAction, arguments));

        // Polls until the approval record mentions ESCAPE ICE, then checks that F1 and F3 carry
        // their commitment and demand values.
        var approval = LauncherSession.WaitFor(() => Approvals().Contains("ESCAPE ICE") ? Approvals() : null);
        Assert.Contains("\"F1\": {\"commitment\": \"10\", \"demand\": \"12\"}", approval);
        Assert.Contains("\"F3\": {\"commitment\": \"7\", \"demand\": \"8\"}", approval);
    }

    [Theory]
    [InlineData("ESCAPE HYBRID!F1~Base~1|F2~Sport~2|F9~Unknown~3", "Some entities could not be found.")]
    [InlineData("ESCAPE HYBRID!F1~Base~1", "The 'Approve' button is disabled")]
    public async Task CommitWholesaleAction_stops_before_approving_an_unknown_feature_or_a_disabled_Approve(string arguments, string error)
    {
        using var session = new LauncherSession();
        // Takes a snapshot before the commit. Equality afterwards proves the failed action never
        // submitted an approval.
        var before = Approvals();

        var exception = await Assert.ThrowsAsync<BrowserActionException>(() =>
            Run(session, "F1234", (BrowserActionNames.NavigateToWholesaleVehicleAction, "ESCAPE HYBRID"), (BrowserActionNames.CommitWholesaleAction, arguments)));

        // The first row fails on the unknown feature F9. The second fails because Approve stays
        // disabled.
        Assert.StartsWith(error, exception.Message);
        Assert.Equal(before, Approvals());
    }
}
