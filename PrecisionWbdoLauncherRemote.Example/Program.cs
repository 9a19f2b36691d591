/*
 * Builds one remote request from the command line, sends it and turns the reply into an exit code:
 * 0 when sent or successful, 1 when the launcher reports failure, 2 when no dealer code is given.
 * "--close-all" anywhere ends the run before any other argument is read.
 */
using Precision.WbdoLauncher.Remote;

// Sends one request to the running launcher and prints its answer.
//   PrecisionWbdoLauncherRemote.Example.exe [--wait] DEALERCODE [ACTION[=ARGUMENTS] ...]
//   PrecisionWbdoLauncherRemote.Example.exe --close-all
// e.g. --wait F1234 "SelectOrderTypeAction=Stock" "FilterOrdersAction=OrderGrid_status|Saved,Unscheduled-Clean"
if (args.Contains("--close-all"))
{
    await RemoteRequest.SendCloseAllBrowsersRequestAsync();
    Console.WriteLine("Sent: close all browsers");
    return 0;
}

var wait = args.Contains("--wait");
// "--wait" may stand anywhere, so it is removed before rest[0] is taken as the dealer code.
var rest = args.Where(x => x != "--wait").ToArray();
if (rest.Length == 0)
{
    Console.Error.WriteLine("usage: [--wait] DEALERCODE [ACTION[=ARGUMENTS] ...] | --close-all");
    return 2;
}

var request = RemoteRequest.Create(rest[0]);
foreach (var action in rest.Skip(1))
{
    // Only the first '=' splits, so "A=x=y" gives action "A" with arguments "x=y".
    var split = action.IndexOf('=');
    if (split < 0)
        request.AddAction(action);
    else
        request.AddAction(action.Substring(0, split), action.Substring(split + 1));
}
if (wait)
    request.ShouldWaitUntilDone();

var response = await request.SendRequestAsync();
if (response is null)
{
    Console.WriteLine("Sent (not waiting for the result)");
    return 0;
}

Console.WriteLine($"Success: {response.Success}");
Console.WriteLine($"ErrorMessage: {response.ErrorMessage}");
foreach (var data in response.Data)
    Console.WriteLine($"Data[{data.Key}]: {data.Value}");
return response.Success ? 0 : 1;
