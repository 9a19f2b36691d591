/*
 * Runs the terminal-login and chat actions through WbdoControllerFactory for dealer F1234. The
 * login action writes one macro per requested dealer to a JSON file in the app data folder and
 * imports it in the browser's playback window. A dealer that the settings sheet lacks is reported
 * in a message box, and the action fails when no dealer is left. ParseIDPSheet is tested on its
 * own with in-memory rows.
 */
using Newtonsoft.Json.Linq;
using OpenQA.Selenium;
using Precision.WbdoLauncher.Remote;

namespace Precision.WbdoLauncher.Tests;

/// <summary>The terminal login macros and the support chat, through WbdoControllerFactory, with the stand-ins.</summary>
public class ConcepsTests
{
    /// <summary>
    /// Deleted before each run, so the content checked comes from that run.
    /// </summary>
    private static readonly string MacroFile = Path.Combine(Chrome.GetAppDataDirectory(), "MultipleDealerMacros.json");

    private static Task<RemoteActionResponse> Run(LauncherSession session, string action, string arguments)
    {
        var actions = new BrowserActions { DealerCode = "F1234" };
        actions.AddAction(action, arguments);
        return session.Factory.PerformActions(actions);
    }

    [Theory]
    [InlineData("F1234|F2345")]
    [InlineData("Bayside Ford|Hilltop Ford")]
    public async Task LoginConcepsAction_writes_a_login_macro_per_dealer_and_imports_it_in_the_terminals_playback_window(string dealers)
    {
        using var session = new LauncherSession();
        File.Delete(MacroFile);

        Assert.True((await Run(session, BrowserActionNames.LoginConcepsAction, dealers)).Success);

        var macros = (JArray)JObject.Parse(File.ReadAllText(MacroFile))["macros"]!;
        Assert.Equal(new[] { "T0BAY01", "T0HIL02" }, macros.Select(m => (string)m["steps"]![0]!["value"]!));
        // Each macro alternates text steps with key steps.
        Assert.Equal(new[] { "text", "key", "text", "key" }, macros[0]["steps"]!.Select(s => (string)s["type"]!));
        Assert.Equal("tp-bayside", (string)macros[0]["steps"]![2]!["value"]!);
        var driver = session.Controllers["F1234"].WebDriver;
        // xUnit stops at the first handle that matches, so the driver stays switched to the
        // playback window, which the lookups below rely on.
        Assert.Contains(driver.WindowHandles, handle => driver.SwitchTo().Window(handle).Url.EndsWith("/w2h/playback.html"));
        // The import is asynchronous, so the wait returns null until the list shows at least one
        // macro.
        var imported = LauncherSession.WaitFor(() => driver.FindElements(By.CssSelector("#macros li")).Select(x => x.Text).ToArray() is { Length: > 0 } names ? names : null);
        Assert.Equal(new[] { "F1234 Bayside Ford", "F2345 Hilltop Ford" }, imported);
        Assert.Equal("Imported from " + MacroFile, driver.FindElement(By.Id("status")).Text);
    }

    [Fact]
    public async Task A_dealer_missing_from_the_sheet_is_reported_and_with_none_usable_the_answer_says_so()
    {
        using var session = new LauncherSession();

        var run = Run(session, BrowserActionNames.LoginConcepsAction, "L3456");
        // The box is shown from the action's own thread; answer it until the action ends, within a minute.
        var text = string.Empty;
        // Polls every 200 ms until the action ends or the minute is up.
        for (var deadline = DateTime.UtcNow.AddSeconds(60); !run.IsCompleted && DateTime.UtcNow < deadline; await Task.Delay(200))
        {
            // The message box is the visible form with an empty caption that isn't the main
            // window. The text of every box shown is collected.
            var box = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Text == string.Empty && x.Visible && x is not Form1);
            if (box is null)
                continue;
            text += LauncherSession.MessageBoxText(box);
            try
            {
                // The click is made on the box's own thread through Invoke.
                box.Invoke(new Action(() => box.Controls.OfType<Button>().FirstOrDefault()?.PerformClick()));
            }
            catch (Exception)
            {
                // closed meanwhile
            }
        }
        Assert.Contains("Could not parse IDP for Lakeview Lincoln", text);

        Assert.True(run.IsCompleted);
        // With the only dealer unusable, the completed task holds the failure.
        var error = await Assert.ThrowsAsync<BrowserActionException>(() => run);
        Assert.Equal("No valid dealer found in IDP settings", error.Message);
    }

    [Fact]
    public async Task NavigateToVOCPChat_shows_the_support_chat_page()
    {
        using var session = new LauncherSession();

        await Run(session, BrowserActionNames.NavigateToVOCPChat, string.Empty);

        Assert.True(session.Controllers["F1234"].WebDriver.IsElementPresent(By.Id("chat")));
    }

    [Fact]
    public void ParseIDPSheet_finds_the_dealers_row_by_name_and_its_cells_by_header()
    {
        var settings = new[]
        {
            new IDPSettings { Property = "DealerNameColumn", Value = "Dealer" },
            new IDPSettings { Property = "Column:ConcID", Value = "ID" },
            new IDPSettings { Property = "Column:ConcPW", Value = "PW" },
        };
        // The header row comes first, in any order. The name column and each "Column:" key are
        // looked up by header text.
        IList<IList<object>> sheet = new List<IList<object>>
        {
            new List<object> { "PW", "Dealer", "ID" },
            new List<object> { "secret", "Bayside Ford", "T1" },
            new List<object> { "", "Hilltop Ford", "T2" },
        };

        // The name matches regardless of case. An empty cell, such as the second dealer's
        // password, is left out of the result.
        Assert.Equal(new Dictionary<string, string> { ["ConcID"] = "T1", ["ConcPW"] = "secret" }, GoogleFactory.ParseIDPSheet("bayside ford", sheet, settings));
        Assert.Equal(new Dictionary<string, string> { ["ConcID"] = "T2" }, GoogleFactory.ParseIDPSheet("Hilltop Ford", sheet, settings));
        // A dealer with no row throws instead of returning an empty map.
        Assert.Throws<KeyNotFoundException>(() => GoogleFactory.ParseIDPSheet("Lakeview Lincoln", sheet, settings));
    }
}
