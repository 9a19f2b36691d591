namespace Precision.WbdoLauncher
{
    partial class Form1
    {
        /// <summary>
        ///  Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        ///  Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        ///  Required method for Designer support - do not modify
        ///  the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            lbDealers = new ListBox();
            panelTitleBar = new ToolStrip();
            tsMenu = new ToolStripDropDownButton();
            lblVersion = new ToolStripLabel();
            toolStripSeparator1 = new ToolStripSeparator();
            showLogsToolStripMenuItem = new ToolStripMenuItem();
            quitToolStripMenuItem = new ToolStripMenuItem();
            lblTitle = new ToolStripLabel();
            tsCloseOnChange = new ToolStripButton();
            tsMin = new ToolStripButton();
            notify = new NotifyIcon(components);
            contextMenuStrip = new ContextMenuStrip(components);
            exitToolStripMenuItem = new ToolStripMenuItem();
            miniToolStrip = new MenuStrip();
            tbSearch = new TextBox();
            btnRefresh = new Button();
            panelSearch = new Panel();
            timer1 = new System.Windows.Forms.Timer(components);
            panelTitleBar.SuspendLayout();
            contextMenuStrip.SuspendLayout();
            panelSearch.SuspendLayout();
            SuspendLayout();
            // 
            // lbDealers
            // 
            lbDealers.BackColor = Color.LightCyan;
            lbDealers.DisplayMember = "DealerName";
            lbDealers.Dock = DockStyle.Fill;
            lbDealers.FormattingEnabled = true;
            lbDealers.ItemHeight = 15;
            lbDealers.Items.AddRange(new object[] { "Loading Dealers" });
            lbDealers.Location = new Point(5, 69);
            lbDealers.Name = "lbDealers";
            lbDealers.Size = new Size(240, 655);
            lbDealers.TabIndex = 0;
            lbDealers.DoubleClick += Dealers_DoubleClick;
            lbDealers.KeyDown += Dealers_KeyDown;
            // 
            // panelTitleBar
            // 
            panelTitleBar.BackColor = SystemColors.ActiveCaption;
            panelTitleBar.CanOverflow = false;
            panelTitleBar.GripStyle = ToolStripGripStyle.Hidden;
            panelTitleBar.Items.AddRange(new ToolStripItem[] { tsMenu, lblTitle, tsCloseOnChange, tsMin });
            panelTitleBar.Location = new Point(5, 5);
            panelTitleBar.Name = "panelTitleBar";
            panelTitleBar.Padding = new Padding(0);
            panelTitleBar.RenderMode = ToolStripRenderMode.System;
            panelTitleBar.Size = new Size(240, 39);
            panelTitleBar.TabIndex = 1;
            panelTitleBar.MouseDown += panelTitleBar_MouseDown;
            panelTitleBar.MouseMove += panelTitleBar_MouseMove;
            panelTitleBar.MouseUp += panelTitleBar_MouseUp;
            // 
            // tsMenu
            // 
            tsMenu.AutoSize = false;
            tsMenu.AutoToolTip = false;
            tsMenu.DisplayStyle = ToolStripItemDisplayStyle.Image;
            tsMenu.DropDownItems.AddRange(new ToolStripItem[] { lblVersion, toolStripSeparator1, showLogsToolStripMenuItem, quitToolStripMenuItem });
            tsMenu.Image = Properties.Resources.WbdoLoginLogo32;
            tsMenu.ImageAlign = ContentAlignment.MiddleRight;
            tsMenu.ImageScaling = ToolStripItemImageScaling.None;
            tsMenu.ImageTransparentColor = Color.White;
            tsMenu.Name = "tsMenu";
            tsMenu.ShowDropDownArrow = false;
            tsMenu.Size = new Size(45, 36);
            // 
            // lblVersion
            // 
            lblVersion.Enabled = false;
            lblVersion.Name = "lblVersion";
            lblVersion.Size = new Size(37, 15);
            lblVersion.Text = "v1.0.0";
            // 
            // toolStripSeparator1
            // 
            toolStripSeparator1.Name = "toolStripSeparator1";
            toolStripSeparator1.Size = new Size(128, 6);
            // 
            // showLogsToolStripMenuItem
            // 
            showLogsToolStripMenuItem.Name = "showLogsToolStripMenuItem";
            showLogsToolStripMenuItem.Size = new Size(131, 22);
            showLogsToolStripMenuItem.Text = "Show Logs";
            showLogsToolStripMenuItem.Click += showLogsToolStripMenuItem_Click;
            // 
            // quitToolStripMenuItem
            // 
            quitToolStripMenuItem.Name = "quitToolStripMenuItem";
            quitToolStripMenuItem.Size = new Size(131, 22);
            quitToolStripMenuItem.Text = "Quit";
            quitToolStripMenuItem.Click += quitToolStripMenuItem_Click;
            // 
            // lblTitle
            // 
            lblTitle.Name = "lblTitle";
            lblTitle.Size = new Size(91, 36);
            lblTitle.Text = AppTextName;
            lblTitle.MouseDown += panelTitleBar_MouseDown;
            lblTitle.MouseMove += panelTitleBar_MouseMove;
            lblTitle.MouseUp += panelTitleBar_MouseUp;
            // 
            // tsCloseOnChange
            // 
            tsCloseOnChange.AutoSize = false;
            tsCloseOnChange.BackgroundImageLayout = ImageLayout.Center;
            tsCloseOnChange.CheckOnClick = true;
            tsCloseOnChange.DisplayStyle = ToolStripItemDisplayStyle.Image;
            tsCloseOnChange.Image = Properties.Resources.CopyWebsite;
            tsCloseOnChange.ImageScaling = ToolStripItemImageScaling.None;
            tsCloseOnChange.ImageTransparentColor = Color.Magenta;
            tsCloseOnChange.Margin = new Padding(15, 1, 5, 2);
            tsCloseOnChange.Name = "tsCloseOnChange";
            tsCloseOnChange.Size = new Size(36, 36);
            tsCloseOnChange.ToolTipText = "Allow Multiple Windows";
            // 
            // tsMin
            // 
            tsMin.Alignment = ToolStripItemAlignment.Right;
            tsMin.BackgroundImageLayout = ImageLayout.Center;
            tsMin.DisplayStyle = ToolStripItemDisplayStyle.Image;
            tsMin.Image = Properties.Resources.RemoveNoColor;
            tsMin.ImageScaling = ToolStripItemImageScaling.None;
            tsMin.ImageTransparentColor = Color.Magenta;
            tsMin.Name = "tsMin";
            tsMin.Size = new Size(23, 36);
            tsMin.ToolTipText = "Minimize to tray";
            tsMin.Click += tsMin_Click;
            // 
            // notify
            // 
            notify.ContextMenuStrip = contextMenuStrip;
            notify.Icon = (Icon)resources.GetObject("notify.Icon");
            notify.Text = AppTextName;
            notify.Visible = true;
            notify.DoubleClick += notify_DoubleClick;
            // 
            // contextMenuStrip
            // 
            contextMenuStrip.Items.AddRange(new ToolStripItem[] { exitToolStripMenuItem });
            contextMenuStrip.Name = "contextMenuStrip";
            contextMenuStrip.Size = new Size(93, 26);
            // 
            // exitToolStripMenuItem
            // 
            exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            exitToolStripMenuItem.Size = new Size(92, 22);
            exitToolStripMenuItem.Text = "Exit";
            exitToolStripMenuItem.Click += exitToolStripMenuItem_Click;
            // 
            // miniToolStrip
            // 
            miniToolStrip.AccessibleName = "New item selection";
            miniToolStrip.AccessibleRole = AccessibleRole.ComboBox;
            miniToolStrip.AutoSize = false;
            miniToolStrip.Dock = DockStyle.None;
            miniToolStrip.Location = new Point(6, 2);
            miniToolStrip.Name = "miniToolStrip";
            miniToolStrip.Size = new Size(304, 24);
            miniToolStrip.TabIndex = 1;
            // 
            // tbSearch
            // 
            tbSearch.BorderStyle = BorderStyle.FixedSingle;
            tbSearch.Dock = DockStyle.Fill;
            tbSearch.Location = new Point(0, 0);
            tbSearch.Margin = new Padding(0);
            tbSearch.Name = "tbSearch";
            // tbSearch.PlaceholderText = "Search"; (.NET Framework's TextBox has no placeholder)
            tbSearch.Size = new Size(210, 23);
            tbSearch.TabIndex = 2;
            tbSearch.WordWrap = false;
            tbSearch.TextChanged += tbSearch_TextChanged;
            tbSearch.KeyPress += tbSearch_KeyPress;
            // 
            // btnRefresh
            // 
            btnRefresh.AutoSize = true;
            btnRefresh.Dock = DockStyle.Right;
            btnRefresh.FlatAppearance.BorderSize = 0;
            btnRefresh.FlatStyle = FlatStyle.Flat;
            btnRefresh.Image = global::Precision.WbdoLauncher.Properties.Resources.Refresh;
            btnRefresh.Location = new Point(210, 0);
            btnRefresh.Margin = new Padding(0);
            btnRefresh.Name = "btnRefresh";
            btnRefresh.Size = new Size(30, 25);
            btnRefresh.TabIndex = 3;
            btnRefresh.UseVisualStyleBackColor = true;
            btnRefresh.Click += btnRefresh_Click;
            // 
            // panelSearch
            // 
            panelSearch.Controls.Add(tbSearch);
            panelSearch.Controls.Add(btnRefresh);
            panelSearch.Dock = DockStyle.Top;
            panelSearch.Location = new Point(5, 44);
            panelSearch.Margin = new Padding(0);
            panelSearch.Name = "panelSearch";
            panelSearch.Size = new Size(240, 25);
            panelSearch.TabIndex = 3;
            // 
            // Form1
            // 
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = SystemColors.ActiveCaption;
            ClientSize = new Size(250, 729);
            ControlBox = false;
            Controls.Add(lbDealers);
            Controls.Add(panelSearch);
            Controls.Add(panelTitleBar);
            FormBorderStyle = FormBorderStyle.None;
            Icon = (Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            MinimizeBox = false;
            MinimumSize = new Size(250, 200);
            Name = "Form1";
            Padding = new Padding(5);
            Text = AppTextName;
            FormClosing += Form1_FormClosing;
            Load += Form1_Load;
            panelTitleBar.ResumeLayout(false);
            panelTitleBar.PerformLayout();
            contextMenuStrip.ResumeLayout(false);
            panelSearch.ResumeLayout(false);
            panelSearch.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private ListBox lbDealers;
        private ToolStrip panelTitleBar;
        private ToolStripButton tsCloseOnChange;
        private NotifyIcon notify;
        private ToolStripLabel toolStripLabel1;
        private ToolStripButton tsMin;
        private ContextMenuStrip contextMenuStrip;
        private ToolStripMenuItem exitToolStripMenuItem;
        private MenuStrip miniToolStrip;
        private ToolStripMenuItem toolStripMenuItem1;
        private ToolStripLabel lblTitle;
        private TextBox tbSearch;
        private Panel panelSearch;
        private Button btnRefresh;
        private ToolStripDropDownButton tsMenu;
        private ToolStripLabel lblVersion;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem showLogsToolStripMenuItem;
        private ToolStripMenuItem quitToolStripMenuItem;
        private System.Windows.Forms.Timer timer1;
    }
}
