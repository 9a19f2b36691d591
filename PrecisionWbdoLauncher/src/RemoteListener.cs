/*
 * Receives browser-action requests from other local processes over a named pipe and runs them one
 * at a time. StartListening accepts one client per server stream, reads a single JSON line,
 * deserializes it into BrowserActions and puts it on a shared queue. ProcessQueue drains that
 * queue every 100 ms and hands each request to WbdoControllerFactory.PerformActions. It turns
 * failures into an error message and toast notifications. When the request names a response pipe,
 * it writes the RemoteActionResponse back there as one JSON line. The queue lets the pipe accept
 * the next request while slow browser work runs.
 */
using Microsoft.Extensions.Hosting;
using Precision.Common;
using Precision.WbdoLauncher.Remote;
using Serilog;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.IO.Pipes;
using System.Text.Json;

namespace Precision.WbdoLauncher;
public class RemoteListener : BackgroundService
{
    private readonly ILogger log;
    private readonly WbdoControllerFactory _controllerFactory;
    private IHostApplicationLifetime _applicationLifetime;


    /// <summary>
    /// Concurrent because the listener loop enqueues while the queue loop dequeues, possibly on
    /// different thread-pool threads.
    /// </summary>
    public readonly ConcurrentQueue<BrowserActions> messages = new();
    private Task pipeListenerTask = Task.CompletedTask;
    private Task requestTask = Task.CompletedTask;

    public RemoteListener(WbdoControllerFactory wbdoControllerFactory, IHostApplicationLifetime applicationLifetime)
    {
        log = Log.ForContext<RemoteListener>();
        _controllerFactory = wbdoControllerFactory;
        _applicationLifetime = applicationLifetime;
    }

    /// <summary>
    /// The host's service task completes only when both loops have ended.
    /// </summary>
    protected override Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // Run both tasks in parallel
        pipeListenerTask = StartListening(stoppingToken);
        requestTask = ProcessQueue(stoppingToken);

        return Task.WhenAll(pipeListenerTask, requestTask);
    }

    public async Task StartListening(CancellationToken stoppingToken)
    {

        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                using NamedPipeServerStream pipeServer = new(Pipe.Name, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                log.Information("Waiting for client connection...");
                // A fresh single-instance server stream is made per client and disposed after its
                // message, so clients are served one after another. Cancellation here throws
                // OperationCanceledException, which the IOException handler does not catch, so it
                // ends the loop.
                await pipeServer.WaitForConnectionAsync(stoppingToken);

                await ReadPipeMessage(pipeServer);
            }
            catch (IOException ex)
            {
                log.Warning("{message}", ex.GetErrorMessages());
                // Pause before making a new server stream, so a repeating IOException does not
                // spin.
                await Task.Delay(500, stoppingToken);
            }
        }
        log.Information("pipe is closed");
    }
    private async Task ReadPipeMessage(NamedPipeServerStream pipeServer)
    {
        try
        {

            using StreamReader reader = new(pipeServer);
            using CancellationTokenSource cancellation = new(TimeSpan.FromSeconds(3));
            // One newline-terminated line is read; the token bounds only the wait, so the client
            // has 3 seconds to send it.
            string? message = await reader.ReadLineAsync().WaitAsync(cancellation.Token);

            // A client that connects and closes without writing gives null here.
            if (message.IsNullOrEmpty())
            {
                log.Warning("Received empty message from pipe.");
                return;
            }

            Log.Information("Received: " + message);
            // A malformed message is dropped after the toast; no reply is possible because the
            // response pipe name lives inside the message.
            if (TryDeserializeMessage(message, out var action))
                messages.Enqueue(action);
        }
        catch (OperationCanceledException)
        {
            log.Warning("No request received within 1 second.");
            await Task.Delay(300);
        }
        catch (Exception ex)
        {
            log.Error(ex, "Exception in StartListening");
            await Task.Delay(300);
        }
    }

    public bool TryDeserializeMessage(string json, [MaybeNullWhen(false)] out BrowserActions message)
    {
        message = null;
        try
        {
            // JSON "null" deserializes to null; throwing sends it down the same failure path as
            // invalid JSON.
            message = JsonSerializer.Deserialize<BrowserActions>(json) ?? throw new JsonException("Failed to deserialize message from pipe.");
            return true;
        }
        catch (Exception ex)
        {
            log.Error(ex, "Failed to deserialize message from pipe. Message: {json}", json);
            new Microsoft.Toolkit.Uwp.Notifications.ToastContentBuilder()
               .AddText("BrowserAction Request Failed")
               .AddText("Tell IT the request is malformed")
               .Show(toast =>
               {
                   // Today plus one day is the next midnight: a toast raised at 14:00 expires at
                   // 00:00 that night.
                   toast.ExpirationTime = DateTime.Today.AddDays(1);
               });
            return false;
        }
    }
    public async Task ProcessQueue(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            // Polling interval; cancellation during the delay throws and ends the loop.
            await Task.Delay(100, stoppingToken);
            while (messages.TryDequeue(out var message))
            {
                // Created before the try so error paths fill ErrorMessage on it; on success it is
                // replaced by the factory's response.
                RemoteActionResponse response = new();
                try
                {
                    // Requests without a dealer code are rejected before any browser work.
                    if (message.DealerCode == null)
                        throw new BrowserActionException("DealerCode is null", true, "Malformed Message");

                    response = await _controllerFactory.PerformActions(message);
                }
                catch (BrowserActionException ex)
                {
                    response.ErrorMessage = ex.GetErrorMessages();
                    // Only exceptions flagged NotifyUser are logged and toasted; the rest just
                    // carry their message back in the response.
                    if (ex.NotifyUser)
                    {
                        log.Error(ex, "BrowserAction Failed");
                        new Microsoft.Toolkit.Uwp.Notifications.ToastContentBuilder()
                            .AddText("BrowserAction Request Failed")
                            .AddText(response.ErrorMessage)
                            .Show(toast =>
                            {
                                toast.ExpirationTime = DateTime.Today.AddDays(1);
                            });
                    }
                }
                catch (Exception ex)
                {
                    log.Error(ex, "Failed to perform action for dealer {code}", message.DealerCode);
                    response.ErrorMessage = ex.GetErrorMessages();
                    new Microsoft.Toolkit.Uwp.Notifications.ToastContentBuilder()
                       .AddText("BrowserAction Request Failed: Please tell IT")
                       .AddText(ex.GetErrorMessages())
                       .Show(toast =>
                       {
                           toast.ExpirationTime = DateTime.Today.AddDays(1);
                       });
                }

                // Sent on success and failure alike, but only when the requester supplied a pipe
                // name.
                if (message.ResponsePipeName.IsNotNullOrEmpty())
                    await SendCompletedResponse(message.ResponsePipeName, response);

            }
        }

    }

    /// <summary>
    /// Sends the action result back to the requesting app over its named pipe
    /// </summary>
    public async Task SendCompletedResponse(string pipeName, RemoteActionResponse response)
    {
        var json = JsonSerializer.Serialize(response);

        try
        {
            using NamedPipeClientStream pipeClient = new(".", pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
            // Waits at most 1000 ms for the requester's pipe; any failure only produces a toast,
            // with no retry.
            await pipeClient.ConnectAsync(timeout: 1000);

            using StreamWriter writer = new(pipeClient);
            writer.AutoFlush = true;

            await writer.WriteLineAsync(json);

            // Keeps the connection open 500 ms after writing before it is disposed.
            await Task.Delay(500);//give user time to see it worked
        }
        catch (Exception ex)
        {
            new Microsoft.Toolkit.Uwp.Notifications.ToastContentBuilder()
                   .AddText("Failed to tell your app i am done")
                   .AddText(ex.GetErrorMessages())
                   .Show(toast =>
                   {
                       toast.ExpirationTime = DateTime.Today.AddDays(1);
                   });
        }
    }
}
