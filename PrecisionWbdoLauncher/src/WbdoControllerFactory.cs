/*
 * Keeps one browser controller per dealer code, creates and logs in controllers on demand, and
 * runs named browser actions against them. PerformActions first handles close requests, then
 * either reuses a live controller from TryGetController or reads the dealer's login from the local
 * database and calls CreateControllerAndLogin, and finally resolves each action name to a
 * registered type and runs the actions in order. The controller dictionary is shared by these
 * request paths and by a timer that saves the last active window's position every 15 seconds. When
 * login reports that the driver must be updated, all controllers are closed, the updater runs, and
 * the open-and-login step is retried once.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.DependencyInjection;
using OpenQA.Selenium;
using Precision.Common;
using Precision.WbdoLauncher.Data;
using Precision.WbdoLauncher.Remote;
using Serilog;
using Serilog.Context;
using System.Threading;
using System.Threading.Tasks;
using Timer = System.Threading.Timer;

namespace Precision.WbdoLauncher;

public sealed class WbdoControllerFactory : IDisposable
{ 
    private readonly IServiceProvider _serviceProvider;
    private readonly ILogger log;
    // The timer reads it on a thread-pool thread while requests add and remove controllers.
    private readonly IDictionary<string, WbdoController> _wbdoControllers = new ConcurrentDictionary<string, WbdoController>();
    private readonly Dictionary<string, Type> _actionTypes;
    private readonly Timer timer;
    private readonly ChromeWindowLocation windowLocation;
    /// <summary>
    /// Action types are keyed by their simple class name, so two types with the same Name make
    /// ToDictionary throw. The timer's first callback comes 15 seconds after construction and then
    /// repeats every 15 seconds.
    /// </summary>
    public WbdoControllerFactory(IServiceProvider provider, Type[] actionTypes, ChromeWindowLocation windowLocation)
    {
        _actionTypes = actionTypes.ToDictionary(x => x.Name, x => x);
        _serviceProvider = provider;
        log = Log.ForContext<WbdoControllerFactory>();
        timer = new Timer(SaveWindowPosition);
        timer.Change(TimeSpan.FromSeconds(15), TimeSpan.FromSeconds(15));
        this.windowLocation = windowLocation;
    }

    /// <summary>
    /// Returns true only for a controller that is not disposed and whose Chrome is still active. A
    /// stale entry is disposed and removed here, so a later create for the same dealer code starts
    /// from an empty slot.
    /// </summary>
    public bool TryGetController(string dealerCode, [NotNullWhen(true)] out WbdoController? controller)
    {
        using var _ = LogContext.PushProperty("DealerCode", dealerCode);
        controller = null;
        if (_wbdoControllers.ContainsKey(dealerCode))
        {
            if (_wbdoControllers[dealerCode].IsDisposed is false && _wbdoControllers[dealerCode].IsChromeActive())
            {
                log.Information("Found chrome browser.");
                controller = _wbdoControllers[dealerCode];
                return true;
            }
            log.Information("Chrome browser was closed.");
            _wbdoControllers[dealerCode].Dispose();
            _wbdoControllers.Remove(dealerCode);
        }
        return false;
    }

    /// <summary>
    /// TryGetController has already removed any stale entry, so Add does not meet an existing key
    /// unless another call is creating a controller for the same dealer code at the same time.
    /// </summary>
    public async Task<WbdoController> CreateControllerAndLogin(string dealerCode, string userName, string password)
    {
        using var _ = LogContext.PushProperty("DealerCode", dealerCode);
        log.Information("-------------------\t\t\t New Wbdo Session \t\t\t-------------------");
        if (TryGetController(dealerCode, out WbdoController? controller) is false)
        {
            controller = _serviceProvider.GetRequiredService<WbdoController>();
            _wbdoControllers.Add(dealerCode, controller);
        }
        // The update exception is only recorded here; recovery runs after the try block, where it
        // can close every controller and retry the login.
        UpdateChromeDriverException? updateProblem = null;
        try
        {
            await controller.OpenWbdoSessionAsync();
            await LoginAction.LoginAsync(controller.WebDriver, dealerCode, userName, password);
        }
        catch (UpdateChromeDriverException exception)
        {
            updateProblem = exception;
        }
        catch (Exception ex) when (ex is BrowserActionException or WebDriverException)
        {
            _wbdoControllers.Remove(dealerCode);
            controller?.Dispose();
            throw;
        }
        catch (NoSuchWindowException e)
        {
            log.Warning("User closed the window");
        }
        catch (Exception e)
        {
            _wbdoControllers.Remove(dealerCode);
            controller?.Dispose();
            throw new BrowserActionException(e.Message, e, isCritical: true, "Launch Wbdo");
        }

        if (updateProblem is not null)
        {
            log.Warning("Chrome driver needs to be updated. {reason}", updateProblem.GetErrorMessages());
            // CloseControllers disposes and removes every entry, including this dealer's, so the
            // next line puts this controller back before the retry.
            CloseControllers();
            _wbdoControllers[dealerCode] = controller;
            var chromeUpdater = _serviceProvider.GetRequiredService<ChromeUpdater>();
            try
            {
                await chromeUpdater.Update();
                await controller.OpenWbdoSessionAsync();
                await LoginAction.LoginAsync(controller.WebDriver, dealerCode, userName, password);
            }
            catch (Exception)
            {
                // As above: a browser that isn't logged in is not kept for the next request.
                _wbdoControllers.Remove(dealerCode);
                controller.Dispose();
                throw;
            }
        }
        return controller;
    }

    /// <summary>
    /// Returns an empty response when the batch is a close request or no controller is available.
    /// Actions run one at a time in list order: each runs on a thread-pool thread and is awaited
    /// before the next starts, and its string result is stored under the action's name. The scope
    /// is disposed at the end, along with any scoped action services.
    /// </summary>
    public async Task<RemoteActionResponse> PerformActions(BrowserActions actions)
    {
        using var _dc = LogContext.PushProperty("DealerCode", actions.DealerCode);
        var response = new RemoteActionResponse();
        if (ClosedBrowserIfRequested(actions)) return response;

        using var scope = _serviceProvider.CreateScope();

        if (TryGetController(actions.DealerCode, out var controller) is false)
        {
            using (var db = scope.ServiceProvider.GetRequiredService<LocalDataContext>())
            {
                var login = await db.GetDealerLoginAsync(actions.DealerCode) ?? throw new BrowserActionException(
                    $"Please let IT know: Unknown dealer code ({actions.DealerCode})", isCritical: true,
                    "PerformActions");
                // An expired password stops the request before any browser is opened.
                if (login.PasswordExpired)
                    throw new BrowserActionException("Dealer's password has expired.", isCritical: true,
                        "Login Wbdo");

                controller = await CreateControllerAndLogin(actions.DealerCode, login.UserName, login.Password);
            }
        }

        if (controller is null) return response;
        
        foreach (var action in actions.Actions)
        {
            if (_actionTypes.TryGetValue(action.ActionName, out var type) is false)
                throw new BrowserActionException(
                    $"BrowserAction '{action.ActionName}' doesn't exist. You may need to update Wbdo Launcher.", true,
                    nameof(PerformActions));

            var requiredService = scope.ServiceProvider.GetRequiredService(type);
            if (requiredService is not IBrowserAction iAction)
                throw new BrowserActionException(
                    $"Please let IT know: BrowserAction '{action.ActionName}' isn't registered.", true,
                    nameof(PerformActions));

            log.Information("Performing Action {name} {args}", action.ActionName, action.Arguments);
            await Task.Run(() =>
            {
                var stringResponse = iAction.PerformAction(controller.WebDriver, action.Arguments ?? string.Empty);
                response.AddData(action.ActionName, stringResponse);
            });
        }
        
        return response;
    }

    /// <summary>
    /// If any action in the batch is CloseBrowser, this returns true and PerformActions skips every
    /// other action in that batch. An empty dealer code closes all browsers; otherwise only that
    /// dealer's live browser is closed.
    /// </summary>
    public bool ClosedBrowserIfRequested(BrowserActions actions)
    {
        using var dc = LogContext.PushProperty("DealerCode", actions.DealerCode);
        
        if (actions.Actions.Any(x => x.ActionName == BrowserActionNames.CloseBrowser) is false) return false;
        if (actions.DealerCode.IsNullOrEmpty())
        {
            CloseControllers();
        }
        else
        {
            if (TryGetController(actions.DealerCode, out var controller))
            {
                log.Information("Closing one browser window.");
                controller.Dispose();
                _wbdoControllers.Remove(actions.DealerCode);
            }
        }
        return true;
    }

    public void CloseControllers()
    {
        log.Information("Closing all chrome drivers...");
        // The loop works on a snapshot, so removing entries during iteration is allowed. If
        // Dispose throws, that entry stays in the dictionary.
        foreach (var entry in _wbdoControllers.ToArray())
        {
            try
            {
                entry.Value.Dispose();
                _wbdoControllers.Remove(entry.Key);
            }
            catch (Exception)
            {
                //ignored
            }
        }

        Chrome.KillOrphanChromeDrivers();
    }

    private void SaveWindowPosition(object? state)
    {
        // Takes the last active controller in the dictionary's enumeration order, which is not
        // guaranteed to be insertion order.
        var active = _wbdoControllers.Values.Where(x => x.IsChromeActive()).LastOrDefault()?.WebDriver;
        ChromeWindowLocation? previous;
        try
        {
            previous = active is null ? null : Chrome.GetWindowPosition(active);
        }
        catch (WebDriverException)
        {
            // The window was closed while it was read; an exception here would end the process.
            return;
        }
        // Saves only when the position differs from the stored location, so an unchanged window
        // causes no write every 15 seconds.
        if (previous is not null && previous.Equals(windowLocation) is false)
        {
            windowLocation.UpdateAndSave(previous);
        }
    }

    public void Dispose()
    {
        // The timer is disposed first so no new position saves are scheduled. Controllers get
        // CloseWbdoSession rather than Dispose, and the dictionary is not cleared.
        timer.Dispose();
        foreach (var controller in _wbdoControllers.Values)
        {
            try
            {
                controller.CloseWbdoSession();
            }
            catch (Exception)
            {
                //ignored
            }
        }
    }
}
