/*
 * Starts the desktop launcher: it sets up Serilog, then uses a named mutex so only the first
 * running instance builds the host and shows the form. Later launches call ShowExistingApplication
 * instead. StartApplication builds a generic host whose container holds the browser actions, data
 * context, pipe listener and controller factory, starts it in the background and runs Form1 on the
 * STA UI thread.
 */
using AutoUpdaterDotNET;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Precision.WbdoLauncher.Data;
using Serilog;
using Serilog.Events;
using System.Reflection;

namespace Precision.WbdoLauncher;
/// <summary>
/// The empty override leaves tool strip borders undrawn.
/// </summary>
public class NoBorderToolStripRenderer : ToolStripProfessionalRenderer
{
    protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
    {
        // Do nothing to skip rendering the border
    }
}


internal static partial class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        // DealerCode is not a built-in token; Enrich.FromLogContext supplies it from log context
        // properties when they are set.
        var outputTemplate = "[{Timestamp:HH:mm:ss} {Level:u3}] <{SourceContext:l}> {DealerCode} {Message:lj}      {Properties}{NewLine}      {Exception}";

        // Debug output receives Debug level and above, because the global minimum cuts off
        // Verbose. The file gets Information and above, rolls daily and keeps one file.
        Log.Logger = new LoggerConfiguration()
            .Enrich
            .FromLogContext()
            .MinimumLevel.Debug()
            .MinimumLevel
            .Override("Microsoft", LogEventLevel.Warning)
            .WriteTo.Debug(LogEventLevel.Verbose, outputTemplate)
            .WriteTo.File(Path.Combine(Chrome.GetAppDataDirectory(), "log.txt"),
                LogEventLevel.Information,
                outputTemplate,
                fileSizeLimitBytes: 10000000,
                rollingInterval: RollingInterval.Day,
                retainedFileCountLimit: 1)
                .CreateLogger();

        using Mutex mutex = new(true, "{EFA277C6-93D9-4B89-9B62-A44D0BD55332}", out bool createdNew);
        // The mutex is disposed only when Main returns, so the name stays claimed for the
        // application's lifetime.
        if (createdNew)
            StartApplication();
        else
            ShowExistingApplication();
    }
    private static void StartApplication()
    {
        var host = Host.CreateDefaultBuilder()
            .UseSerilog()
            .ConfigureServices(ConfigureServices)
            .Build();
        try
        {
            ApplicationConfiguration.Initialize();
            using var scope = host.Services.CreateScope();
            // Form1 is scoped and resolved from a scope that lives until the form closes.
            var form = scope.ServiceProvider.GetService<Form1>() ?? throw new ArgumentNullException(nameof(Form1));
            // The host task is not awaited, so RemoteListener runs in the background while
            // Application.Run blocks on the message loop.
            _ = host.RunAsync();
            Application.Run(form);
        }
        finally
        {
            Log.Information("Application Closed, stopping host");
        }
    }

    static void ConfigureServices(HostBuilderContext hostContext, IServiceCollection services)
    {
        var configuration = hostContext.Configuration;

        // Scanned once and shared by the transient registrations and the factory, so both see the
        // same action types.
        var actionTypes = GetAllActions();
        var chromePosition = ChromeWindowLocation.Read();

        _ = services
            .AddBrowserActions(actionTypes)
            .AddDbContext<LocalDataContext>(options =>
                options.UseSqlServer("Server=127.0.0.1,3413;Database=Precision_App_Config;user id='WbdoLauncher';password='<password>';TrustServerCertificate=true;"))
            .AddSingleton(chromePosition)
            .AddHostedService<RemoteListener>()
            .AddScoped<Form1>()
            .AddTransient<WbdoController>()
            .AddTransient<ChromeUpdater>()
            .AddHttpClient()
            .AddSingleton(provider => new WbdoControllerFactory(provider, actionTypes, chromePosition))
            .AddOptions()
            .AddLogging();
        services.AddHttpClient<ChromeHttpClient>();
    }

    static IServiceCollection AddBrowserActions(this IServiceCollection services, Type[] actionTypes)
    {
        foreach (Type implementation in actionTypes)
        {
            // Types already registered are skipped, so each action is registered at most once, as
            // transient.
            if (!services.Any(sd => sd.ServiceType == implementation))
                services.AddTransient(implementation);
        }

        return services;
    }
    /// <summary>
    /// Every concrete class in this assembly that implements IBrowserAction.
    /// </summary>
    private static Type[] GetAllActions() => Assembly.GetExecutingAssembly()
        .GetTypes()
        .Where(t => typeof(IBrowserAction).IsAssignableFrom(t) && !t.IsInterface && !t.IsAbstract)
        .ToArray();
}
