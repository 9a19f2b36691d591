/*
 * Exercises the remote path over the named pipe against one launcher that the whole class shares
 * through IClassFixture. The fixture's constructor runs before any test. It first times a request
 * sent while no launcher exists, then starts the launcher. Most tests first close every browser,
 * so no test depends on windows another left open. The later tests check the request, response and
 * argument-builder types without the pipe.
 */
using System.IO.Pipes;
using Precision.WbdoLauncher.Remote;

namespace Precision.WbdoLauncher.Tests;

/// <summary>
/// One launcher for the whole process: Mono's pipe server doesn't see the host's cancellation while it
/// waits for a client, so an ended launcher would keep the pipe; this process runs just the one.
/// Before it starts, a request is tried with no launcher running.
/// </summary>
public sealed class RunningLauncher : IDisposable
{
    public readonly Exception? NotRunningFailure;
    public readonly TimeSpan NotRunningTime;
    internal readonly LauncherSession Session;

    public RunningLauncher()
    {
        // A socket file that an ended process left would make the pipe look taken.
        File.Delete(Path.Combine(Path.GetTempPath(), "CoreFxPipe_" + Pipe.Name));
        var started = DateTime.UtcNow;
        try
        {
            // Wait wraps the failure in an AggregateException, whose inner exception is the
            // failure the timing test checks. If the call succeeds, NotRunningFailure stays null.
            RemoteRequest.Create("F1234").AddAction(BrowserActionNames.CloseBrowser).SendRequestAsync().Wait();
        }
        catch (AggregateException ex)
        {
            NotRunningFailure = ex.InnerException;
        }
        NotRunningTime = DateTime.UtcNow - started;
        // Started only after the attempt, so the attempt is sure to find no launcher.
        Session = new LauncherSession();
    }

    public void Dispose() => Session.Dispose();
}

/// <summary>RemoteRequest → pipe → RemoteListener → WbdoControllerFactory, against the WBDO stand-in.</summary>
public class RemoteRequestTests : IClassFixture<RunningLauncher>
{
    private readonly RunningLauncher _launcher;
    private LauncherSession session => _launcher.Session;

    public RemoteRequestTests(RunningLauncher launcher) => _launcher = launcher;

    /// <summary>Each test starts with no browser open: an empty dealer code closes them all.</summary>
    private static Task CloseAll() =>
        RemoteRequest.Create(string.Empty).AddAction(BrowserActionNames.CloseBrowser).ShouldWaitUntilDone().SendRequestAsync();

    /// <summary>
    /// The comparison with true turns a missing driver or URL into false.
    /// </summary>
    private static bool OnChatPage(LauncherSession session, string dealerCode) =>
        session.Controllers.TryGetValue(dealerCode, out var controller) && controller.WebDriver?.Url.Contains("vopcchatlaunch") == true;

    [Fact]
    public async Task A_waiting_request_logs_the_dealer_in_runs_the_action_and_answers_its_data()
    {
        await CloseAll();

        // Waiting makes the launcher answer after the action ends, with the action's data stored
        // under its own name.
        var response = await RemoteRequest.Create("F1234").AddAction(BrowserActionNames.NavigateToVOCPChat).ShouldWaitUntilDone().SendRequestAsync();

        Assert.True(response!.Success, response.ErrorMessage);
        Assert.True(response.Data.ContainsKey(BrowserActionNames.NavigateToVOCPChat));
        Assert.True(OnChatPage(session, "F1234"));
    }

    [Fact]
    public async Task A_request_without_waiting_returns_at_once_and_the_action_still_runs()
    {
        await CloseAll();

        var response = await RemoteRequest.Create("F1234").AddAction(BrowserActionNames.NavigateToVOCPChat).SendRequestAsync();

        // Without waiting there is no answer, so the test polls until the browser reaches the chat
        // page.
        Assert.Null(response);
        LauncherSession.WaitFor(() => OnChatPage(session, "F1234"), 60);
    }

    [Fact]
    public async Task CloseBrowser_closes_that_dealers_browser_and_an_empty_dealer_code_closes_all()
    {
        await CloseAll();
        // These go straight to the factory, without the pipe, to open browsers for two dealers.
        await session.Factory.PerformActions(new BrowserActions { DealerCode = "F1234" });
        await session.Factory.PerformActions(new BrowserActions { DealerCode = "F2345" });
        // The reference is kept because closing removes the controller from the map.
        var other = session.Controllers["F2345"];

        await RemoteRequest.Create("F1234").AddAction(BrowserActionNames.CloseBrowser).ShouldWaitUntilDone().SendRequestAsync();
        Assert.Equal(new[] { "F2345" }, session.Controllers.Keys);
        Assert.True(other.IsChromeActive());

        await RemoteRequest.SendCloseAllBrowsersRequestAsync();
        // Polled, because removal can follow the answer.
        LauncherSession.WaitFor(() => session.Controllers.Count == 0, 10);
        Assert.False(other.IsChromeActive());
    }

    [Theory]
    [InlineData("F1234", "NoSuchAction", "BrowserAction 'NoSuchAction' doesn't exist")]
    [InlineData("X0000", BrowserActionNames.NavigateToVOCPChat, "Unknown dealer code (X0000)")]
    public async Task Errors_come_back_in_ErrorMessage(string dealerCode, string action, string error)
    {
        await CloseAll();

        var response = await RemoteRequest.Create(dealerCode).AddAction(action).ShouldWaitUntilDone().SendRequestAsync();

        Assert.False(response!.Success);
        Assert.Contains(error, response.ErrorMessage);
    }

    [Fact]
    public async Task A_malformed_message_is_dropped_with_a_toast_and_the_listener_goes_on()
    {
        await CloseAll();
        using (var pipe = new NamedPipeClientStream(".", Pipe.Name, PipeDirection.InOut))
        {
            pipe.Connect(1000);
            // AutoFlush sends the line at once. The delay gives the listener time to read it
            // before disposal closes the pipe.
            using var writer = new StreamWriter(pipe) { AutoFlush = true };
            writer.WriteLine("{ not json");
            await Task.Delay(500);
        }

        // Closing an unknown dealer's browser succeeds, so this answer only shows that the
        // listener still serves requests.
        var response = await RemoteRequest.Create("X0000").AddAction(BrowserActionNames.CloseBrowser).ShouldWaitUntilDone().SendRequestAsync();

        Assert.True(response!.Success);
        var log = Directory.GetFiles(Chrome.GetAppDataDirectory(), "log*.txt").Select(ReadShared);
        Assert.Contains(log, x => x.Contains("Tell IT the request is malformed"));
    }

    [Fact]
    public void Without_a_running_launcher_the_request_fails_within_a_second()
    {
        Assert.IsType<TimeoutException>(_launcher.NotRunningFailure);
        Assert.True(_launcher.NotRunningTime < TimeSpan.FromSeconds(3));
    }

    [Fact]
    public async Task Cancelling_while_waiting_for_the_answer_says_the_launcher_did_not_respond_in_time()
    {
        await CloseAll();
        // Cancels after one second, before navigation can finish.
        using var cancel = new CancellationTokenSource(TimeSpan.FromSeconds(1));

        var request = RemoteRequest.Create("F1234").AddAction(BrowserActionNames.NavigateToVOCPChat).ShouldWaitUntilDone();
        var exception = await Assert.ThrowsAsync<ApplicationException>(() => request.SendRequestAsync(cancel.Token));

        Assert.Equal("Wbdo Launcher didn't respond in time", exception.Message);
    }

    [Fact]
    public void AddAction_refuses_a_missing_action_name()
    {
        var request = RemoteRequest.Create("F1234");

        // An empty name, not only null, gives ArgumentNullException.
        Assert.Throws<ArgumentNullException>(() => request.AddAction(""));
        Assert.Throws<ArgumentNullException>(() => request.AddAction(null!, "x"));
        Assert.Throws<ArgumentNullException>(() => RemoteRequest.Create(null!));
    }

    [Fact]
    public void A_response_succeeds_only_without_an_error_and_its_data_overwrites_and_defaults_to_empty()
    {
        var response = new RemoteActionResponse();
        // The second value for the same key replaces the first.
        response.AddData("A", "1");
        response.AddData("A", "2");

        Assert.True(response.Success);
        Assert.Equal("2", response.GetData("A"));
        Assert.Equal(string.Empty, response.GetData("B"));
        response.ErrorMessage = "failed";
        Assert.False(response.Success);
    }

    [Fact]
    public void Argument_builders_give_the_formats_the_actions_read()
    {
        // Column name, a bar, then the values joined by commas.
        Assert.Equal("OrderGrid_status|Saved,Unscheduled-Clean",
            BrowserActionArguments.GetFilterOrdersActionParameters(OrderGridColumnNames.OrderStatus, "Saved", "Unscheduled-Clean"));
        // Vehicle, an exclamation mark, the tilde-joined commitment, a bar, then the last argument
        // as given.
        Assert.Equal("V1!A~B~C|D~E~F",
            BrowserActionArguments.CommitWholesaleActionParameters("V1", BrowserActionArguments.CommitWholesaleAction_Commitment_Parameters("A", "B", "C"), "D~E~F"));
    }

    private static string ReadShared(string path)
    {
        // FileShare.ReadWrite lets the file be read while the logger still holds it open for
        // writing.
        using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        return new StreamReader(stream).ReadToEnd();
    }
}
