/*
 * Drives the launcher's main window through LauncherSession, which runs calls on the UI thread,
 * reads private fields and invokes private handlers by name. Each test starts a fresh launcher
 * over a SQLite dealer database. Tests cover loading and ordering the list, the errors and Retry
 * prompt when loading fails, search filtering and keyboard moves, reloading, exiting, opening the
 * log folder, and handing a second start to the running launcher. AddDealer writes rows straight
 * into the database so that a reload has something new to show.
 */
using System.Reflection;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Hosting;

namespace Precision.WbdoLauncher.Tests;

public class LauncherWindowTests
{
    /// <summary>
    /// The expected display order for the seeded database.
    /// </summary>
    private static readonly string[] AllDealers =
    {
        "Anchor Fleet Services", "Bayside Ford", "Hilltop Ford", "Maple Leaf Ford", "Riverside Ford Lincoln",
        "Lakeview Lincoln", "Metro Commercial Trucks"
    };

    [Fact]
    public void Start_lists_each_dealer_once_other_divisions_first_then_F_L_C_by_name_and_writes_the_log()
    {
        using var session = new LauncherSession();

        // Each name appears once although Riverside has two codes.
        Assert.Equal(AllDealers, session.DealerNames);
        // Riverside stands under F5678 and L5678: the lowest division code's row is the one kept.
        Assert.Equal("F5678", session.Ui(() => session.Dealers.OfType<Dealer>().Single(x => x.DealerID == 5).DealerCode));
        // Starting the launcher already writes a log file.
        Assert.NotEmpty(Directory.GetFiles(Chrome.GetAppDataDirectory(), "log*.txt"));
        // The thread that Windows starts the program on is an STA thread only if the entry point says so.
        Assert.NotNull(typeof(Form1).Assembly.EntryPoint!.GetCustomAttribute<STAThreadAttribute>());
    }

    [Fact]
    public void Unreachable_database_prompts_and_Retry_loads_the_dealers_once_it_is_there()
    {
        // No database and no waiting, so start-up hits the unreachable-database prompt.
        using var session = new LauncherSession(withDatabase: false, waitForDealers: false);

        var (box, text) = LauncherSession.WaitForMessageBox();
        Assert.Contains("Can't load dealers", text);
        // The database is created before Retry, so the second load succeeds.
        session.BuildDatabase();
        LauncherSession.Click(box, "Retry");

        LauncherSession.WaitFor(() => session.DealerNames.Length == AllDealers.Length);
    }

    [Fact]
    public void Any_other_database_error_shows_Load_Dealers_failed()
    {
        using var session = new LauncherSession();
        // Dropping the view causes a failure other than an unreachable database, so the generic
        // message shows.
        session.Execute("DROP VIEW vwActiveDealerCodes");

        // BeginInvoke queues the click instead of running it inside the call, so the modal box it
        // raises can't keep the test from answering it.
        session.Ui(() => session.Form.BeginInvoke(new Action(session.Field<Button>("btnRefresh").PerformClick)));

        var (box, text) = LauncherSession.WaitForMessageBox();
        Assert.Contains("Load Dealers failed", text);
        LauncherSession.Click(box, "OK");
    }

    [Fact]
    public void Search_filters_from_three_letters_ignoring_case_and_clears_with_the_button_and_Escape()
    {
        using var session = new LauncherSession();
        var search = session.Field<TextBox>("tbSearch");
        var list = session.Field<ListBox>("lbDealers");

        session.Ui(() => search.Text = "FORD");
        // Uppercase matches names in any case, and the first match is selected.
        Assert.Equal(new[] { "Bayside Ford", "Hilltop Ford", "Maple Leaf Ford", "Riverside Ford Lincoln" }, session.DealerNames);
        Assert.Equal(0, session.Ui(() => list.SelectedIndex));

        session.Ui(() => search.Text = "li");
        // Two letters don't refilter. The four names from the previous search stay, where a real
        // "li" filter would leave two.
        Assert.Equal(4, session.DealerNames.Length);

        session.Ui(() => search.Text = string.Empty);
        Assert.Equal(AllDealers, session.DealerNames);
        // Emptying the search restores every name and clears the selection.
        Assert.Equal(-1, session.Ui(() => list.SelectedIndex));

        session.Ui(() => search.Text = "hil");
        session.Ui(() => session.Field<Button>("_btnClearSearch").PerformClick());
        Assert.Equal(string.Empty, session.Ui(() => search.Text));

        session.Ui(() => search.Text = "hil");
        // Character 27 is Escape. The handler is called directly rather than through a key press.
        session.Call("tbSearch_KeyPress", search, new KeyPressEventArgs((char)27));
        Assert.Equal(AllDealers, session.DealerNames);
    }

    [Fact]
    public void Keys_move_between_search_box_and_list_and_typing_in_the_list_edits_the_search()
    {
        using var session = new LauncherSession();
        var search = session.Field<TextBox>("tbSearch");
        var list = session.Field<ListBox>("lbDealers");

        // Down in the search box moves focus to the list and selects its first row.
        session.Call("tbSearch_KeyDown", search, new KeyEventArgs(Keys.Down));
        Assert.Same(list, session.Ui(() => session.Form.ActiveControl));
        Assert.Equal(0, session.Ui(() => list.SelectedIndex));

        session.Call("lbDealers_KeyDown", list, new KeyEventArgs(Keys.Up));
        Assert.Same(search, session.Ui(() => session.Form.ActiveControl));

        session.Ui(() => search.Text = "hilt");
        // Backspace in the list edits the search: "hilt" becomes "hil".
        session.Call("lbDealers_KeyDown", list, new KeyEventArgs(Keys.Back));
        Assert.Equal("hil", session.Ui(() => search.Text));

        session.Ui(() => list.Focus());
        // A letter typed in the list sends focus back to the search box.
        session.Call("lbDealers_KeyDown", list, new KeyEventArgs(Keys.L));
        Assert.Same(search, session.Ui(() => session.Form.ActiveControl));
    }

    [Fact]
    public void Refresh_and_showing_the_window_from_the_tray_reload_the_list()
    {
        using var session = new LauncherSession();
        AddDealer(session, "Zephyr Ford");

        // A dealer added after start-up appears only once the list reloads.
        session.Ui(() => session.Field<Button>("btnRefresh").PerformClick());
        LauncherSession.WaitFor(() => session.DealerNames.Contains("Zephyr Ford"));

        // Minimizing hides the window. A dealer added meanwhile must appear when the tray icon's
        // double-click shows it again.
        session.Ui(() => session.Field<ToolStripButton>("tsMin").PerformClick());
        Assert.False(session.Ui(() => session.Form.Visible));
        AddDealer(session, "Yardley Ford");
        session.Call("notify_DoubleClick", null, EventArgs.Empty);
        LauncherSession.WaitFor(() => session.Ui(() => session.Form.Visible) && session.DealerNames.Contains("Yardley Ford"));
    }

    [Theory]
    [InlineData("exitToolStripMenuItem")]
    [InlineData("quitToolStripMenuItem")]
    public void Exit_and_Quit_close_the_launcher_and_stop_its_host(string menuItem)
    {
        using var session = new LauncherSession();
        // Read before the click, since the window is gone afterwards.
        var lifetime = session.Field<IHostApplicationLifetime>("_applicationLifetime");

        session.Ui(() => session.Field<ToolStripMenuItem>(menuItem).PerformClick());

        Assert.True(session.Closed());
        Assert.True(lifetime.ApplicationStopping.IsCancellationRequested);
    }

    [Fact]
    public void Show_Logs_opens_the_app_data_folder_in_explorer()
    {
        var record = Path.GetTempFileName();
        // Set before the session starts, so processes the launcher starts inherit the file name.
        // The test then waits until the file mentions the app data folder.
        Environment.SetEnvironmentVariable("EXPLORER_STANDIN_LOG", record);
        using var session = new LauncherSession();

        session.Ui(() => session.Field<ToolStripMenuItem>("showLogsToolStripMenuItem").PerformClick());

        LauncherSession.WaitFor(() => File.ReadAllText(record).Contains(Chrome.GetAppDataDirectory()));
    }

    [Fact]
    public void A_second_start_hands_off_to_the_running_launcher()
    {
        using var session = new LauncherSession();

        var second = new Thread(LauncherSession.RunMain);
        // WinForms needs a single-threaded apartment. The second Main must return within ten
        // seconds and leave one main window.
        second.SetApartmentState(ApartmentState.STA);
        second.Start();

        Assert.True(second.Join(TimeSpan.FromSeconds(10)));
        Assert.Single(Application.OpenForms.Cast<Form>(), x => x.Text == Form1.AppTextName);
    }

    private static void AddDealer(LauncherSession session, string name)
    {
        using var connection = new SqliteConnection($"Data Source={session.DatabaseFile}");
        connection.Open();
        using var command = connection.CreateCommand();
        // The new id is one above the highest. The code is F9 plus the name's length in three
        // digits: "Zephyr Ford" gives F9011 and "Yardley Ford" gives F9012, so the two codes
        // differ.
        command.CommandText = "INSERT INTO Dealers VALUES ((SELECT MAX(DealerID) + 1 FROM Dealers), @code, @name, 'F', 'USA')";
        command.Parameters.AddWithValue("@code", "F9" + name.Length.ToString("000"));
        command.Parameters.AddWithValue("@name", name);
        command.ExecuteNonQuery();
    }
}
