/*
 * Builds a BrowserActions message through a chain of calls (Create, AddAction, and optionally
 * ShouldWaitUntilDone), serializes it as one JSON line, and writes it to the local pipe named
 * Pipe.Name. If ShouldWaitUntilDone has set a reply pipe name, the sender then becomes a pipe
 * server under that name and reads one JSON line back as a RemoteActionResponse. Otherwise the
 * send returns null. The reply name is read only when the request is sent, so ShouldWaitUntilDone
 * has to come before the send call.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Precision.Common;

namespace Precision.WbdoLauncher.Remote
{
    public class RemoteRequest
    {
        /// <summary>
        /// Only null is rejected. An empty dealer code is accepted, and the close helpers use one.
        /// </summary>
        public static RemoteRequest Create(string dealerCode)
        {
            if (dealerCode == null)
            {
                throw new ArgumentNullException(nameof(dealerCode));
            }
            return new RemoteRequest(dealerCode);
        }

        public static async Task SendCloseAllBrowsersRequestAsync()
        {
            await new RemoteRequest(string.Empty).AddAction(BrowserActionNames.CloseBrowser).SendRequestAsync();
        }

        public static void SendCloseAllBrowsersRequest()
        {
            // No reply pipe is set here, so the returned task finishes with null without waiting
            // for any reply.
            new RemoteRequest(string.Empty).AddAction(BrowserActionNames.CloseBrowser).SendRequest();
        }

        private readonly BrowserActions _request = new BrowserActions();

        /// <summary>
        /// Replaces the instance created by the field initializer with one that carries the dealer
        /// code. The constructor is private, so instances come only from Create or the static
        /// helpers.
        /// </summary>
        private RemoteRequest(string dealerCode)
        {
            _request = new BrowserActions() {DealerCode = dealerCode};
        }

        public RemoteRequest AddAction(string browserActionName)
        {
            // Passes an empty string rather than null, so the JSON holds "" for Arguments.
            return AddAction(browserActionName, string.Empty);
        }

        public RemoteRequest AddAction(string browserActionName, string arguments)
        {
            if (browserActionName.IsNullOrEmpty())
            {
                throw new ArgumentNullException(nameof(browserActionName));
            }
            _request.Actions.Add(new BrowserActions.Action {ActionName = browserActionName, Arguments = arguments});
            return this;
        }

        public RemoteRequest ShouldWaitUntilDone()
        {
            // Next(1, 101) returns a number from 1 to 100. For example, 37 gives the pipe name
            // "LauncherResponse-37".
            var randomId = new Random().Next(1, 101);

            _request.ResponsePipeName = $"{Pipe.ResponseName}-{randomId}";
            return this;
        }
        
        public async Task<RemoteActionResponse?> SendRequestAsync(CancellationToken cancellationToken=default)
        {
            using var pipeClient = new NamedPipeClientStream(".", Pipe.Name, PipeDirection.InOut);
            // Waits at most 1000 ms for the launcher pipe and throws a TimeoutException if it is
            // not reached.
            await pipeClient.ConnectAsync(1000);
            // Disposing the writer at the end of this block also closes the pipe, so the
            // connection is gone before any reply is awaited.
            using (var writer = new StreamWriter(pipeClient))
            {
                writer.AutoFlush = true;
                var serialised = JsonSerializer.Serialize(_request) ?? throw new JsonException("Failed to serialize message.");
                await writer.WriteLineAsync(serialised);
                // Keeps the connection open for half a second after the line is written, before
                // disposal closes it.
                await Task.Delay(500);
                    
            }
            if (_request.ResponsePipeName.IsNotNullOrEmpty())
            {
                return await WaitForRequestToRespond(cancellationToken);
            }
            return null;
        }

        public async Task<RemoteActionResponse?> SendRequest(CancellationToken cancellationToken=default)
        {
            using var pipeClient = new NamedPipeClientStream(".", Pipe.Name, PipeDirection.InOut);

            // This is a blocking connect with the same 1000 ms limit, so the method runs
            // synchronously until it reaches the reply wait.
            pipeClient.Connect(1000);
            // The writer and pipe are disposed by using declarations, so here, unlike
            // SendRequestAsync, the request pipe stays open while the reply is awaited.
            using var writer = new StreamWriter(pipeClient);
            writer.AutoFlush = true;
            var serialised = JsonSerializer.Serialize(_request) ?? throw new JsonException("Failed to serialize message.");
            writer.WriteLine(serialised);
            
            if (_request.ResponsePipeName.IsNotNullOrEmpty())
            {
                return await WaitForRequestToRespond(cancellationToken);
            }
            
            return null;
        }

        public async Task<RemoteActionResponse?> WaitForRequestToRespond(CancellationToken cancellationToken)
        {
            try
            {
                // Acts as the server under the name sent in the request. The launcher is expected
                // to connect to it as a client.
                using var pipeServer = new NamedPipeServerStream(_request.ResponsePipeName, PipeDirection.InOut);
                // If the token is cancelled while waiting, an OperationCanceledException is
                // raised, which the catch below handles. With the default token, the wait has no
                // limit.
                await pipeServer.WaitForConnectionAsync(cancellationToken).WaitAsync(cancellationToken);
                using (var reader = new StreamReader(pipeServer))
                {
                    var response = await reader.ReadLineAsync().WaitAsync(cancellationToken);
                    // Returns null if the other side closes without writing a line.
                    return response != null ? JsonSerializer.Deserialize<RemoteActionResponse?>(response) : null;
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation reaches callers as an ApplicationException, not an
                // OperationCanceledException.
                throw new ApplicationException("Wbdo Launcher didn't respond in time");
            }
        }
    }
}
