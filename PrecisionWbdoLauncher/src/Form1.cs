/*
 * Runs the launcher's borderless main window. It loads active dealers from the local database into
 * a list box and filters them as the user types. On Enter or double-click it asks the controller
 * factory to open a browser session for the selected dealer's code. The search box, clear button,
 * refresh button and list box pass focus and keystrokes among themselves, so the user can type,
 * arrow and launch without the mouse. The loaded dealer array and the saved filter text are shared
 * state, and every reload re-applies that filter. With no border, the form is moved through its
 * title strip and resized through a hit-test override.
 */
using System.Diagnostics;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using OpenQA.Selenium;
using Precision.Common;
using Precision.WbdoLauncher.Data;
using ILogger = Serilog.ILogger;
using Log = Serilog.Log;
using Precision.WbdoLauncher.Remote;
using Microsoft.Data.SqlClient;
using Parallel = System.Threading.Tasks.Parallel;
using Thread = System.Threading.Thread;
using Microsoft.Extensions.Hosting;
using Precision.WbdoLauncher.Properties;
using System.Linq;
using Precision.WbdoLauncher.Wholesale;


namespace Precision.WbdoLauncher
{
    internal partial class Form1 : Form
    {
        #region Fields

        private readonly ILogger log;
        private readonly WbdoControllerFactory _controllerFactory;
        private readonly DbContextOptions<LocalDataContext> _dbOptions;
        private readonly IHostApplicationLifetime _applicationLifetime;
        private Button _btnClearSearch;
        /// <summary>
        /// Also used by the designer code for the title label, the tray icon tooltip and the window
        /// text.
        /// </summary>
        public const string AppTextName = "Wbdo Launcher";
        #endregion


        #region Constructors

        public Form1(DbContextOptions<LocalDataContext> dbContextOptions, WbdoControllerFactory factory,
            IHostApplicationLifetime applicationLifetime)
        {
            log = Log.ForContext<Form1>();

            _dbOptions = dbContextOptions;
            _controllerFactory = factory;
            _applicationLifetime = applicationLifetime;

            InitializeComponent();

            // The clear button lives inside the text box's own control collection, so it sits over
            // the right end of the typed text rather than beside the box.
            _btnClearSearch = new Button
            {
                FlatStyle = FlatStyle.Flat,
                Size = new Size(25, 21),
                Cursor = Cursors.Hand,
                Text = "×",
                Font = new Font("Arial", 12, FontStyle.Bold),
                ForeColor = Color.Gray,
                Visible = false,
                Padding = new Padding(0),
                Margin = new Padding(0),
                AutoSize = false,
                TextAlign = ContentAlignment.TopCenter
            };
            _btnClearSearch.FlatAppearance.BorderSize = 0;
            _btnClearSearch.Click += (s, e) =>
            {
                tbSearch.Clear();
                tbSearch.Focus();
            };
            _btnClearSearch.KeyDown += ButtonKeyDown;

            tbSearch.Controls.Add(_btnClearSearch);
            // Placed once here and again on every size change of the search box, because its
            // position depends on the box's client width.
            PositionClearButton();

            tbSearch.SizeChanged += (s, e) => PositionClearButton();
            btnRefresh.KeyDown += ButtonKeyDown;
            tsMenu.AutoToolTip = false;
            panelTitleBar.Renderer = new NoBorderToolStripRenderer();

            Text = AppTextName;
        }

        private void PositionClearButton()
        {
            // Anchors the 25-pixel button to the right edge; a client width of 200, for example,
            // puts it at x 175, one pixel below the top.
            _btnClearSearch.Location =
                new Point(tbSearch.ClientSize.Width - 25, 1);
        }

        /// <summary>
        /// Shared by the clear and refresh buttons: letters, space and backspace typed while a
        /// button has focus go back to the search box, so typing is not lost.
        /// </summary>
        private void ButtonKeyDown(object? sender, KeyEventArgs e)
        {
            if (e.KeyCode is >= Keys.A and <= Keys.Z or Keys.Space or Keys.Back)
            {
                tbSearch.Focus();
                if (e.KeyCode is not Keys.Back)
                {
                    // KeyValue for a letter key is its uppercase code, so pressing k sends "K";
                    // the filter ignores case, so the result is the same. Backspace only moves
                    // focus and is not replayed.
                    SendKeys.Send(((char)e.KeyValue).ToString());
                }
                e.Handled = true;
            }
        }
        #endregion


        #region Private Members

        /// <summary>
        /// Starts empty; the designer's "Loading Dealers" placeholder stays visible until the first
        /// load replaces the list contents.
        /// </summary>
        private Dealer[] _dealers = Array.Empty<Dealer>();

        /// <summary>
        /// Kept so that a reload can re-apply whatever the user had typed.
        /// </summary>
        private string _currentFilter = string.Empty;

        #endregion


        #region Events

        private async void Form1_Load(object sender, EventArgs e)
        {
            var version = Assembly.GetEntryAssembly()?.GetName().Version;
            lblVersion.Text = $"ver {version?.ToString(version.Revision == 0 ? 3 : 4)}";

            PrecisionAutoUpdaterService.StartAutoUpdater();

            // The list is loaded before the extra key handlers are attached and before focus goes
            // to the search box.
            await LoadDealerListAsync();

            Chrome.KillOrphanChromeDrivers();

            notify.Text = AppTextName;

            // Added on top of the designer's Dealers_KeyDown, so the list has two KeyDown
            // handlers: that one launches on Enter, and this one handles backspace, up-arrow and
            // typing.
            lbDealers.KeyDown += lbDealers_KeyDown;

            tbSearch.KeyDown += tbSearch_KeyDown;

            tbSearch.Focus();
        }


        private void Form1_FormClosing(object? sender, FormClosingEventArgs e)
        {
            // Open browser controllers are released before the host is told to stop.
            _controllerFactory.Dispose();
            _applicationLifetime.StopApplication();
        }

        private async void Dealers_DoubleClick(object? sender, EventArgs e)
        {
            await LaunchWbdoAndLogin();
        }

        private async void Dealers_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                await LaunchWbdoAndLogin();
            }
        }

        private void tbSearch_KeyDown(object? sender, KeyEventArgs e)
        {
            //handle down key right away, prob just a bug with winforms
            if (e.KeyCode == Keys.Down && lbDealers.Items.Count > 0)
            {
                // Down from the search box jumps into the list. A filter of three or more
                // characters already selects the first match, so Down moves on to the second, as
                // it would inside the list; with nothing selected it picks the first item.
                lbDealers.Focus();

                if (lbDealers.SelectedIndex == 0)
                {
                    if (lbDealers.Items.Count > 1)
                    {
                        lbDealers.SelectedIndex = 1; //skip first item,
                    }
                }
                else if (lbDealers.SelectedIndex == -1)
                {
                    lbDealers.SelectedIndex = 0;
                }

                e.Handled = true;
            }
        }

        private void tbSearch_KeyPress(object? sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == (char)Keys.Escape)
            {
                tbSearch.Clear();
                e.Handled = true;
                return;
            }

            // Enter in the search box launches the item highlighted by the filter without moving
            // focus to the list.
            if (e.KeyChar == '\r' && lbDealers.SelectedItem != null)
            {
                e.Handled = true;
                LaunchWbdoAndLogin();
            }
        }

        private void lbDealers_KeyDown(object? sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Back:
                    // Backspace in the list removes the last character of the search text and puts
                    // the caret at its end; with an empty search it does nothing.
                    if (!string.IsNullOrEmpty(tbSearch.Text))
                    {
                        tbSearch.Focus();
                        tbSearch.Text = tbSearch.Text.Substring(0, tbSearch.Text.Length - 1);
                        tbSearch.SelectionStart = tbSearch.Text.Length;
                        e.Handled = true;
                    }
                    return;
                case Keys.Up:
                    // Up on the first item, or with nothing selected, returns focus to the search
                    // box instead of staying put.
                    if (lbDealers.SelectedIndex <= 0)
                    {
                        tbSearch.Focus();
                        e.Handled = true;
                    }
                    break;
                default:
                    // Letters and space typed in the list are moved into the search box, so typing
                    // keeps narrowing the filter.
                    if (e.KeyCode is >= Keys.A and <= Keys.Z or Keys.Space)
                    {
                        tbSearch.Focus();
                        SendKeys.Send(((char)e.KeyValue).ToString());
                        e.Handled = true;
                    }

                    break;
            }
        }


        private async void btnRefresh_Click(object sender, EventArgs e)
        {
            // Clearing first raises TextChanged, which resets the saved filter, so the reload
            // shows the full list.
            tbSearch.Clear();
            await LoadDealerListAsync();
        }

        private void tbSearch_TextChanged(object? sender, EventArgs e)
        {
            // The clear button is shown only while there is text, and every change re-runs the
            // filter.
            _btnClearSearch.Visible = !string.IsNullOrEmpty(tbSearch.Text);
            FilterListBox(tbSearch.Text);
        }

        private void tsMin_Click(object? sender, EventArgs e)
        {
            // The tray icon stays visible, and double-clicking it brings the window back.
            Hide();
        }

        private void exitToolStripMenuItem_Click(object? sender, EventArgs e)
        {
            notify.BalloonTipIcon = ToolTipIcon.Info;
            notify.BalloonTipTitle = "Closing Application";
            notify.BalloonTipText = "Warning: WbdoLogin feature will not work if WbdoLauncher is not running.";
            // The balloon is shown just before Close, which goes through Form1_FormClosing and
            // stops the host.
            notify.ShowBalloonTip(1500);

            Close();
        }

        private async void notify_DoubleClick(object? sender, EventArgs e)
        {
            // The dealer list is refreshed before the hidden window is shown again.
            await LoadDealerListAsync();
            Show();
            tbSearch.Focus();
        }

        private void quitToolStripMenuItem_Click(object? sender, EventArgs e)
        {
            this.Close();
        }


        private void showLogsToolStripMenuItem_Click(object? sender, EventArgs e)
        {
            Process.Start("explorer.exe", Chrome.GetAppDataDirectory());
        }

        #endregion

        #region Methods

        private async Task LoadDealerListAsync()
        {
            try
            {
                // A new context is made for each load and disposed when the method returns.
                using var db = new LocalDataContext(_dbOptions);
                _dealers = await db.LoadActiveDealers();
                // The wholesale vehicles go into a static on Helpers, where other code can read
                // them.
                Helpers.WholesaleVehicles = await db.LoadWholesaleVehicles();

                // Populate the dealers list box
                FilterListBox(_currentFilter);
            }
            #region Exceptions
            catch (SqlException ex) when (ex.Message.Contains("The server was not found", StringComparison.OrdinalIgnoreCase))
            {
                log.Warning("Bitvise not running?");
                
                // Choosing Retry calls this method again, so each retry nests inside the last
                // until it succeeds or the user cancels.
                if(MessageBox.Show("Can't load dealers\r\n Log into bitvise and try again", "Fail", MessageBoxButtons.RetryCancel, MessageBoxIcon.Error) == DialogResult.Retry)
                {
                    await LoadDealerListAsync();
                }
            }
            catch (Exception ex)
            {
                log.Error(ex, "Failed to load active dealers");
                MessageBox.Show($@"Load Dealers failed. {Environment.NewLine} {ex.GetErrorMessages()}", "Fail", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            #endregion
        }

        private void FilterListBox(string? textFilter)
        {
            // The filter is saved even when it is too short to apply, so a later reload uses it.
            _currentFilter = textFilter ?? string.Empty;
            lbDealers.BeginUpdate();

            try
            {
                object[] items;
                // An empty filter shows every dealer with nothing selected. A filter of one or two
                // characters leaves the list as it was: typing "ab" changes nothing, and "abc"
                // filters by a case-insensitive substring of the dealer name.
                if (_currentFilter.IsNullOrEmpty())
                {
                    lbDealers.Items.Clear();
                    lbDealers.Items.AddRange(_dealers);
                    lbDealers.SelectedIndex = -1; //select none instead of the first
                }
                else if (_currentFilter.Length >= 3)
                {
                    items = _dealers.Where(x => x.DealerName.Contains(_currentFilter, StringComparison.OrdinalIgnoreCase)).ToArray();
                    lbDealers.Items.Clear();
                    lbDealers.Items.AddRange(items);

                    // The first match is selected so that Enter in the search box can launch it at
                    // once.
                    if (lbDealers.Items.Count > 0)
                    {
                        lbDealers.SelectedIndex = 0; //select first item
                    }
                }
            }
            finally
            {
                // Resume drawing
                lbDealers.EndUpdate();
            }
        }


        private async Task LaunchWbdoAndLogin()
        {
            try
            {
                // With no dealer selected, or a non-dealer item such as the loading placeholder,
                // nothing happens.
                var dealer = lbDealers.SelectedItem as Dealer;

                if (dealer != null)
                {
                    // The checked button (tooltip "Allow Multiple Windows") keeps earlier browser
                    // controllers open; unchecked, they are closed before the new launch.
                    if (!tsCloseOnChange.Checked)
                    {
                        _controllerFactory.CloseControllers();
                    }

                    await _controllerFactory.PerformActions(new BrowserActions
                    {
                        DealerCode = dealer.DealerCode
                    });

                }
            }
            #region Exceptions
            catch (BrowserActionException bex)
            {
                log.Error(bex, "LaunchWbdoAndLogin failed");
                // Every failure is logged, but a message box is shown only when the exception asks
                // for it.
                if (bex.NotifyUser)
                {
                    MessageBox.Show($@"Launch Wbdo Failed {Environment.NewLine} {bex.Message}", "Fail", MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex, "Launch Wbdo Failed");
                MessageBox.Show($@"Launch Wbdo Failed {Environment.NewLine} {ex.GetErrorMessages()}", "Fail", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            #endregion
        }

        #endregion



        #region Form Dragging

        private bool dragging;
        private Point dragCursorPoint;
        private Point dragFormPoint;

        private void panelTitleBar_MouseDown(object? sender, MouseEventArgs e)
        {
            // The title strip and its label share these three handlers, so a drag can start on
            // either one.
            dragging = true; // Enable dragging when the mouse is down
            dragCursorPoint = Cursor.Position; // Store the initial cursor position
            dragFormPoint = this.Location; // Store the initial form position
        }

        private void panelTitleBar_MouseMove(object? sender, MouseEventArgs e)
        {
            if (dragging)
            {
                // The form moves by the cursor's distance from the press point. If the form is at
                // (50,50) and the cursor goes from (100,100) to (130,90), the form moves to
                // (80,40).
                Point dif = Point.Subtract(Cursor.Position, new Size(dragCursorPoint));
                Location = Point.Add(dragFormPoint, new Size(dif)); // Update form position based on movement
            }
        }

        private void panelTitleBar_MouseUp(object? sender, MouseEventArgs e)
        {
            dragging = false; // Disable dragging when the mouse is up
        }


        protected override void WndProc(ref Message m)
        {
            // The base result is kept except within 5 pixels of an edge, where a resize code
            // replaces it; without this the borderless form could not be resized.
            base.WndProc(ref m);

            const int WM_NCHITTEST = 0x0084;

            if (m.Msg == WM_NCHITTEST)
            {
                // The form's 5-pixel padding leaves this band free of child controls, so hit tests
                // there reach the form itself.
                Point point = PointToClient(Cursor.Position);

                // Corners are checked before plain edges. On the 250 by 729 form, the point
                // (248,727) meets both the bottom and right tests, so it returns bottom-right.
                if (point.Y <= 5)
                {
                    if (point.X <= 5)
                    {
                        m.Result = (IntPtr)HTTOPLEFT;
                    }
                    else if (point.X >= Width - 5)
                    {
                        m.Result = (IntPtr)HTTOPRIGHT;
                    }
                    else
                    {
                        m.Result = (IntPtr)HTTOP;
                    }
                }
                else if (point.Y >= Height - 5)
                {
                    if (point.X <= 5)
                    {
                        m.Result = (IntPtr)HTBOTTOMLEFT;
                    }
                    else if (point.X >= Width - 5)
                    {
                        m.Result = (IntPtr)HTBOTTOMRIGHT;
                    }
                    else
                    {
                        m.Result = (IntPtr)HTBOTTOM;
                    }
                }
                else if (point.X <= 5)
                {
                    m.Result = (IntPtr)HTLEFT;
                }
                else if (point.X >= Width - 5)
                {
                    m.Result = (IntPtr)HTRIGHT;
                }
            }
        }

        // Constants for hit testing
        private const int HTLEFT = 10;
        private const int HTRIGHT = 11;
        private const int HTTOP = 12;
        private const int HTTOPLEFT = 13;
        private const int HTTOPRIGHT = 14;
        private const int HTBOTTOM = 15;
        private const int HTBOTTOMLEFT = 16;
        private const int HTBOTTOMRIGHT = 17;

        #endregion
    }
}
