using System.Reflection;
using Microsoft.Data.Sqlite;
using Precision.WbdoLauncher;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Precision.WbdoLauncher.Tests;

/// <summary>
/// Runs the launcher as its Main does, on an STA thread of its own, against a fresh stand-in
/// database in a folder of the session's; the window's members are reached through reflection.
/// </summary>
internal sealed class LauncherSession : IDisposable
{
    private static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../.."));
    private readonly ManualResetEventSlim _mainDone;
    private Exception? _mainFailure;
    public readonly string DatabaseDirectory = Path.Combine(Path.GetTempPath(), "wbdo-tests-" + Guid.NewGuid().ToString("N"));
    public string DatabaseFile => Path.Combine(DatabaseDirectory, "Precision_App_Config.db");
    public Form Form { get; private set; } = null!;

    public LauncherSession(bool withDatabase = true, bool waitForDealers = true)
    {
        Directory.CreateDirectory(DatabaseDirectory);
        if (withDatabase)
            BuildDatabase();
        Environment.SetEnvironmentVariable("SQLSERVER_STANDIN_DIR", DatabaseDirectory);
        // The WBDO stand-in's Chromium flags and driver listing, as the README's start sets them.
        Environment.SetEnvironmentVariable("Chrome__Arguments", File.ReadAllText(Path.Combine(Root, "stubs/wbdo/chromium-flags")).Trim());
        Environment.SetEnvironmentVariable("Chrome__DriverListingUrl", "http://127.0.0.1:8080/chrome-for-testing/known-good-versions-with-downloads.json");
        var earlier = Application.OpenForms.Cast<Form>().ToArray();
        _mainDone = StartMain();
        Form = WaitFor(() => MainRuns ? Application.OpenForms.Cast<Form>().FirstOrDefault(x => x is Form1 && !earlier.Contains(x)) : null);
        // Mono runs the form's Load while it creates the window, and until then Invoke runs on the
        // calling thread: the dealers count once Load has returned and Invoke goes to the launcher's.
        if (waitForDealers)
            WaitFor(() => MainRuns && Form.InvokeRequired && Ui(() => Dealers.Count > 0 && Dealers[0] is Dealer));
    }

    /// <summary>Fails the session with what Main threw, once it has.</summary>
    private bool MainRuns => _mainFailure is null ? true : throw new Xunit.Sdk.XunitException("The launcher's Main ended with " + _mainFailure);

    /// <summary>The program's entry point.</summary>
    public static void RunMain() => typeof(Form1).Assembly.EntryPoint!.Invoke(null, new object[] { Array.Empty<string>() });

    /// <summary>
    /// Runs Main on a new STA thread. Mono's WinForms context posts await continuations to the first
    /// thread that ever ran a message loop, so each session's thread gets a context of its own.
    /// What Main throws is kept, so the session fails with it rather than waiting for a window.
    /// </summary>
    private ManualResetEventSlim StartMain()
    {
        var done = new ManualResetEventSlim();
        var thread = new Thread(() =>
        {
            try
            {
                WindowsFormsSynchronizationContext.AutoInstall = false;
                var pump = new Control();
                pump.CreateControl();
                SynchronizationContext.SetSynchronizationContext(new ThreadContext(pump));
                RunMain();
            }
            catch (Exception ex)
            {
                _mainFailure = ex is TargetInvocationException { InnerException: { } inner } ? inner : ex;
            }
            finally
            {
                done.Set();
            }
        });
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        return done;
    }

    private sealed class ThreadContext : SynchronizationContext
    {
        private readonly Control _pump;

        public ThreadContext(Control pump) => _pump = pump;

        public override void Post(SendOrPostCallback d, object? state) => _pump.BeginInvoke(d, state);

        public override void Send(SendOrPostCallback d, object? state) => _pump.Invoke(d, state);

        public override SynchronizationContext CreateCopy() => this;
    }

    public void BuildDatabase()
    {
        var files = new[] { "PrecisionWbdoLauncher/src/Data/schema.sql", "stubs/SqlServer/sample-data.sql" };
        foreach (var batch in files.SelectMany(f => File.ReadAllText(Path.Combine(Root, f)).Split(new[] { "\nGO" }, StringSplitOptions.None)))
            Execute(batch);
    }

    public WbdoControllerFactory Factory => Field<WbdoControllerFactory>("_controllerFactory");

    /// <summary>The factory's controllers, read without TryGetController's clean-up.</summary>
    public IDictionary<string, WbdoController> Controllers =>
        (IDictionary<string, WbdoController>)typeof(WbdoControllerFactory).GetField("_wbdoControllers", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(Factory)!;

    /// <summary>Selects the dealer in the list and double-clicks it, as the user does.</summary>
    public void DoubleClickDealer(string dealerName)
    {
        var list = Field<ListBox>("lbDealers");
        Ui(() => list.SelectedItem = list.Items.OfType<Dealer>().Single(x => x.DealerName == dealerName));
        Call("Dealers_DoubleClick", list, EventArgs.Empty);
    }

    public void Execute(string sql)
    {
        using var connection = new SqliteConnection($"Data Source={DatabaseFile}");
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandText = sql;
        command.ExecuteNonQuery();
    }

    public ListBox.ObjectCollection Dealers => Field<ListBox>("lbDealers").Items;

    public string[] DealerNames => Ui(() => Dealers.OfType<Dealer>().Select(x => x.DealerName).ToArray());

    public T Field<T>(string name) => (T)typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(Form)!;

    public void Call(string method, params object?[] args) =>
        Ui(() => typeof(Form1).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(Form, args));

    public T Ui<T>(Func<T> func) => (T)Form.Invoke(func);

    public void Ui(Action action) => Form.Invoke(action);

    public static T WaitFor<T>(Func<T?> probe, int seconds = 30)
    {
        var deadline = DateTime.UtcNow.AddSeconds(seconds);
        while (true)
        {
            Exception? failure = null;
            try
            {
                var value = probe();
                if (value is not null && !Equals(value, false))
                    return value;
            }
            catch (Exception ex) when (ex is not Xunit.Sdk.XunitException)
            {
                // a page in the middle of reloading; look again
                failure = ex;
            }
            if (DateTime.UtcNow > deadline)
                throw new TimeoutException("Condition not met in time", failure);
            Thread.Sleep(100);
        }
    }

    /// <summary>The open message box titled "Fail", its text, and a click on one of its buttons.</summary>
    public static (Form Box, string Text) WaitForMessageBox(string title = "Fail")
    {
        var box = WaitFor(() => Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Text == title && x.Visible && x is not Form1));
        return (box, MessageBoxText(box));
    }

    /// <summary>Mono's message box draws its text itself and keeps it in a field.</summary>
    public static string MessageBoxText(Form box) =>
        string.Join(" ", box.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
            .Where(x => x.FieldType == typeof(string)).Select(x => x.GetValue(box) as string));

    public static void Click(Form box, string button)
    {
        box.Invoke(new Action(() => AllControls(box).OfType<Button>().First(x => x.Text.Replace("&", "") == button).PerformClick()));
        WaitFor(() => !Application.OpenForms.Cast<Form>().Contains(box));
    }

    private static IEnumerable<Control> AllControls(Control control) =>
        control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(AllControls(c)));

    public bool Closed(int seconds = 20) => _mainDone.Wait(TimeSpan.FromSeconds(seconds));

    public void Dispose()
    {
        if (!_mainDone.IsSet)
            Ui(() => Form.Close());
        Closed();
        Environment.SetEnvironmentVariable("SQLSERVER_STANDIN_DIR", null);
    }
}
