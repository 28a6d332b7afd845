/*
 * A Windows Forms user control that works as a text console. Text appended through AppendText
 * collects in a RichTextBox that starts read-only. Old text is cut from the front to keep the box
 * under its character limit, and after each append the status bar shows the time, the buffer size
 * and the zoom. An optional top link panel and a context menu on the text box both route into the
 * same save, clear, font, color and word-wrap helpers.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using log4net;

namespace AldeVex.Tools
{
	/// <summary>
	/// Virtual text console, suitable for redirecting Console.Out to.
	/// </summary>
	public class TextConsole : System.Windows.Forms.UserControl, IBufferedTextConsole, ITextConsole
	{
        #region Members

        private System.Windows.Forms.Splitter splitter1;
        private System.Windows.Forms.RichTextBox richTextBox1;
		private System.Windows.Forms.LinkLabel saveTextLink;
		private System.Windows.Forms.LinkLabel clearTextLink;
		private System.Windows.Forms.LinkLabel fontLink;
		private System.Windows.Forms.FontDialog fontDialog1;
		private System.Windows.Forms.Panel controlsPanel;
		private System.Windows.Forms.SaveFileDialog saveFileDialog1;
		private System.Windows.Forms.StatusBar statusBar;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.StatusBarPanel statusBarPanel1;
		private System.Windows.Forms.StatusBarPanel statusBarPanel2;
		private System.Windows.Forms.StatusBarPanel statusBarPanel3;
		private System.Windows.Forms.ContextMenu contextMenu1;
		private System.Windows.Forms.MenuItem saveMenu;
		private System.Windows.Forms.MenuItem fontMenu;
		private System.Windows.Forms.MenuItem clearMenu;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem foregroundColorMenu;
		private System.Windows.Forms.MenuItem backgroundColorMenu;
		private System.Windows.Forms.ColorDialog colorDialog1;
		private System.Windows.Forms.MenuItem wordWrapMenu;
        private System.Windows.Forms.MenuItem menuItem2;
        /// <summary>
        /// Multiplier used to size the room AppendText reserves for new text. At 2.0, a
        /// 10-character string reserves 21 characters.
        /// </summary>
        private double loadFactor = 2.0;

        #endregion

        // Show/hide the control panel

        #region Properties

        public bool ShowControls
        {
            get { return controlsPanel.Visible; }
            // The splitter is hidden together with the panel so no bare divider is left above the
            // text.
            set { controlsPanel.Visible = value; splitter1.Visible = value; }
        }

        /// <summary>
        /// The constructor sets this to 65535 (UInt16.MaxValue), and AppendText trims against this
        /// limit.
        /// </summary>
        public int MaxChars
        {
            get { return richTextBox1.MaxLength; }
            set { richTextBox1.MaxLength = value; }
        }

        /// <summary>
        /// True lets the user type in the box; false makes it read-only.
        /// </summary>
        public bool Interactive
        {
            // Because the designer sets ReadOnly to true, this starts out false.
            get { return !richTextBox1.ReadOnly; }
            set { richTextBox1.ReadOnly = !value; }
        }
        #endregion

        /// <summary>
        /// Builds three strings in the order of the three status bar panels: time, buffer size
        /// against MaxChars, and zoom. The time is UTC in the default DateTime format.
        /// </summary>
        private void OnAppend() {
            // Update status bar
            Status("Last update: " + DateTime.UtcNow.ToString() + " UTC",
                String.Format("Buffer size: {0}/{1}",
                richTextBox1.TextLength, MaxChars),
                String.Format("Zoom: {0}", richTextBox1.ZoomFactor));
        }
        #region Methods
        // ITextConsole implementation

        /// <summary>
        /// Append text to buffer.
        /// </summary>
        public void AppendText(string text)
		{
            // Example: with a 10-character text this is 21. With TextLength at 65520 and MaxLength
            // at 65535, 65520 + 21 >= 65535, so the first 21 characters are cut (leaving 65499)
            // and the append brings the box to 65509.
            int expectedSize = (int) (text.Length * loadFactor) + 1;

            // When text gets too long, chop some off the front
            if (richTextBox1.TextLength + expectedSize >= richTextBox1.MaxLength)
            {
                // Only expectedSize characters (or all there is) come off the front, not the whole
                // overflow. If the box is already well past MaxLength, a single call may still
                // leave it over. This assigns plain text, so any existing formatting is lost.
                richTextBox1.Text = richTextBox1.Text.Substring(Math.Min(expectedSize, richTextBox1.Text.Length));
            }

    		// The append comes after the trim so the new text is never what gets cut. OnAppend
    		// then refreshes the status bar.
    		richTextBox1.AppendText(text);
            OnAppend();
		}

        /// <summary>
        /// Clear text buffer.
        /// </summary>
        public void Clear() {
            // The status bar is not refreshed here, so the buffer size it shows stays stale until
            // the next append.
            richTextBox1.Text = string.Empty;
        }

        /// <summary>
        /// Save the entire buffer to a file.
        /// </summary>
        public void SaveText(string filename) {
            // PlainText writes only the characters, without RTF formatting.
            richTextBox1.SaveFile(filename, RichTextBoxStreamType.PlainText);
        }

        /// <summary>
        /// Save the entire buffer to an open stream.
        /// </summary>
        public void SaveText(System.IO.Stream stream) {
            // This method leaves the stream open; Save closes it with its using block.
            richTextBox1.SaveFile(stream, RichTextBoxStreamType.PlainText);
        }

        /// <summary>
        /// Change the background color.
        /// </summary>
        public Color TextBackColor {
            set { richTextBox1.BackColor = value; }
            get { return richTextBox1.BackColor; }
        }

        /// <summary>
        /// Change the text color.
        /// </summary>
        public Color TextForeColor {
            set { richTextBox1.ForeColor = value; }
            get { return richTextBox1.ForeColor; }
        }

        /// <summary>
        /// Change the text status bar.
        /// </summary>
        public void Status(params string[] panelText) {
            // No panels?
            if (panelText.Length == 1) {
                // A single string goes to the status bar's own Text, not to the first panel.
                statusBar.Text = panelText[0];
                return;
            }

            // Update panel text
            int i = 0;
            // Panels are filled in order. If there are fewer strings than panels, the remaining
            // panels keep their old text; extra strings are ignored.
            foreach (StatusBarPanel panel in statusBar.Panels) {
                panel.Text = panelText[i++];
                if (i == panelText.Length) {
                    break;
                }
            }
        }

        #endregion

        #region Construction and disposal
        /// <summary>
        /// Only assigned null in this class; Dispose checks for null before disposing it.
        /// </summary>
        private System.ComponentModel.Container components = null;

		/// <summary>
		/// InitializeComponent must run first because the line after it uses richTextBox1, which
		/// that method creates.
		/// </summary>
		public TextConsole()
		{
            // This call is required by Windows.Forms Designer.
			InitializeComponent();

            // Initialize
            richTextBox1.MaxLength = UInt16.MaxValue;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The standard dispose pattern; base.Dispose then disposes the child controls.
			if( disposing && (components != null) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Designer generated code ("Component Designer generated code")
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
            this.controlsPanel = new System.Windows.Forms.Panel();
            this.fontLink = new System.Windows.Forms.LinkLabel();
            this.clearTextLink = new System.Windows.Forms.LinkLabel();
            this.saveTextLink = new System.Windows.Forms.LinkLabel();
            this.richTextBox1 = new System.Windows.Forms.RichTextBox();
            this.contextMenu1 = new System.Windows.Forms.ContextMenu();
            this.saveMenu = new System.Windows.Forms.MenuItem();
            this.clearMenu = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.fontMenu = new System.Windows.Forms.MenuItem();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.foregroundColorMenu = new System.Windows.Forms.MenuItem();
            this.backgroundColorMenu = new System.Windows.Forms.MenuItem();
            this.wordWrapMenu = new System.Windows.Forms.MenuItem();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.fontDialog1 = new System.Windows.Forms.FontDialog();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.statusBar = new System.Windows.Forms.StatusBar();
            this.statusBarPanel1 = new System.Windows.Forms.StatusBarPanel();
            this.statusBarPanel2 = new System.Windows.Forms.StatusBarPanel();
            this.statusBarPanel3 = new System.Windows.Forms.StatusBarPanel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.colorDialog1 = new System.Windows.Forms.ColorDialog();
            this.controlsPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel3)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // controlsPanel
            // 
            this.controlsPanel.Controls.Add(this.fontLink);
            this.controlsPanel.Controls.Add(this.clearTextLink);
            this.controlsPanel.Controls.Add(this.saveTextLink);
            this.controlsPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.controlsPanel.Location = new System.Drawing.Point(0, 0);
            this.controlsPanel.Name = "controlsPanel";
            this.controlsPanel.Size = new System.Drawing.Size(440, 24);
            this.controlsPanel.TabIndex = 0;
            this.controlsPanel.Visible = false;
            // 
            // fontLink
            // 
            this.fontLink.Location = new System.Drawing.Point(120, 8);
            this.fontLink.Name = "fontLink";
            this.fontLink.Size = new System.Drawing.Size(48, 23);
            this.fontLink.TabIndex = 2;
            this.fontLink.TabStop = true;
            this.fontLink.Text = "&Font...";
            this.fontLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.fontLink_LinkClicked);
            // 
            // clearTextLink
            // 
            this.clearTextLink.Location = new System.Drawing.Point(64, 8);
            this.clearTextLink.Name = "clearTextLink";
            this.clearTextLink.Size = new System.Drawing.Size(48, 23);
            this.clearTextLink.TabIndex = 1;
            this.clearTextLink.TabStop = true;
            this.clearTextLink.Text = "&Clear";
            this.clearTextLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.clearTextLink_LinkClicked);
            // 
            // saveTextLink
            // 
            this.saveTextLink.Location = new System.Drawing.Point(8, 8);
            this.saveTextLink.Name = "saveTextLink";
            this.saveTextLink.Size = new System.Drawing.Size(48, 23);
            this.saveTextLink.TabIndex = 0;
            this.saveTextLink.TabStop = true;
            this.saveTextLink.Text = "&Save...";
            this.saveTextLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.saveTextLink_LinkClicked);
            // 
            // richTextBox1
            // 
            this.richTextBox1.ContextMenu = this.contextMenu1;
            this.richTextBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.richTextBox1.Font = new System.Drawing.Font("Lucida Console", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.richTextBox1.HideSelection = false;
            this.richTextBox1.Location = new System.Drawing.Point(0, 0);
            this.richTextBox1.Name = "richTextBox1";
            this.richTextBox1.ReadOnly = true;
            this.richTextBox1.Size = new System.Drawing.Size(440, 269);
            this.richTextBox1.TabIndex = 0;
            this.richTextBox1.Text = "";
            this.richTextBox1.WordWrap = false;
            // 
            // contextMenu1
            // 
            this.contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.saveMenu,
            this.clearMenu,
            this.menuItem2,
            this.fontMenu,
            this.menuItem1,
            this.wordWrapMenu});
            // 
            // saveMenu
            // 
            this.saveMenu.Index = 0;
            this.saveMenu.Text = "&Save...";
            this.saveMenu.Click += new System.EventHandler(this.saveMenu_Click);
            // 
            // clearMenu
            // 
            this.clearMenu.Index = 1;
            this.clearMenu.Text = "&Clear";
            this.clearMenu.Click += new System.EventHandler(this.clearMenu_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.Index = 2;
            this.menuItem2.Text = "-";
            // 
            // fontMenu
            // 
            this.fontMenu.Index = 3;
            this.fontMenu.Text = "&Font...";
            this.fontMenu.Click += new System.EventHandler(this.fontMenu_Click);
            // 
            // menuItem1
            // 
            this.menuItem1.Index = 4;
            this.menuItem1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.foregroundColorMenu,
            this.backgroundColorMenu});
            this.menuItem1.Text = "C&olor";
            // 
            // foregroundColorMenu
            // 
            this.foregroundColorMenu.Index = 0;
            this.foregroundColorMenu.Text = "&Foreground...";
            this.foregroundColorMenu.Click += new System.EventHandler(this.foregroundColorMenu_Click);
            // 
            // backgroundColorMenu
            // 
            this.backgroundColorMenu.Index = 1;
            this.backgroundColorMenu.Text = "&Background...";
            this.backgroundColorMenu.Click += new System.EventHandler(this.backgroundColorMenu_Click);
            // 
            // wordWrapMenu
            // 
            this.wordWrapMenu.Checked = false;
            this.wordWrapMenu.Index = 5;
            this.wordWrapMenu.Text = "&Word wrap";
            this.wordWrapMenu.Click += new System.EventHandler(this.wordWrapMenu_Click);
            // 
            // splitter1
            // 
            this.splitter1.Dock = System.Windows.Forms.DockStyle.Top;
            this.splitter1.Location = new System.Drawing.Point(0, 24);
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new System.Drawing.Size(440, 3);
            this.splitter1.TabIndex = 1;
            this.splitter1.TabStop = false;
            this.splitter1.Visible = false;
            // 
            // statusBar
            // 
            this.statusBar.Location = new System.Drawing.Point(0, 296);
            this.statusBar.Name = "statusBar";
            this.statusBar.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
            this.statusBarPanel1,
            this.statusBarPanel2,
            this.statusBarPanel3});
            this.statusBar.ShowPanels = true;
            this.statusBar.Size = new System.Drawing.Size(440, 16);
            this.statusBar.TabIndex = 2;
            this.statusBar.Text = "Ready.";
            // 
            // statusBarPanel1
            // 
            this.statusBarPanel1.Text = "Ready.";
            this.statusBarPanel1.Width = 225;
            // 
            // statusBarPanel2
            // 
            this.statusBarPanel2.Width = 150;
            // 
            // statusBarPanel3
            // 
            this.statusBarPanel3.Width = 80;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.richTextBox1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 27);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(440, 269);
            this.panel1.TabIndex = 3;
            // 
            // TextConsole
            // 
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.statusBar);
            this.Controls.Add(this.splitter1);
            this.Controls.Add(this.controlsPanel);
            this.Name = "TextConsole";
            this.Size = new System.Drawing.Size(440, 312);
            this.controlsPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel3)).EndInit();
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
        #endregion

        // Link events (user requests)

        #region UI events

        private void fontLink_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e) {
            // The link and the Font menu item share ChooseFont so both behave the same.
            ChooseFont();
        }

        /// <summary>
        /// Private wrapper that only wordWrapMenu_Click uses, keeping the check mark and the box in
        /// step.
        /// </summary>
        private bool WordWrap {
            set { richTextBox1.WordWrap = value; }
            get { return richTextBox1.WordWrap; }
        }

        private void ChooseFont()
        {
            // The dialog is modal and owned by this control; cancelling leaves the font unchanged.
            if (DialogResult.OK == fontDialog1.ShowDialog(this))
            {
                richTextBox1.SelectAll();
                richTextBox1.Font = fontDialog1.Font;
            }
        }

        // Save to file
        public void Save() {
            // OpenFile creates the file the user picked, and the using block closes it after
            // SaveText writes to it.
            if (DialogResult.OK == saveFileDialog1.ShowDialog(this)) {
                using (System.IO.Stream s = saveFileDialog1.OpenFile()) {
                    SaveText(s);
                }
            }
        }

        private void saveTextLink_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e) {
            // Save is shared with the Save menu item.
            Save();
        }

        private void saveMenu_Click(object sender, System.EventArgs e) {
            Save();
        }

        private void clearMenu_Click(object sender, System.EventArgs e) {
            // Clear is shared with the Clear link.
            Clear();
        }

        private void clearTextLink_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e) {
            Clear();
        }

        private void fontMenu_Click(object sender, System.EventArgs e) {
            ChooseFont();
        }

        private void foregroundColorMenu_Click(object sender, System.EventArgs e) {
            // Change color?
            if (DialogResult.OK == colorDialog1.ShowDialog()) {
                // Both color menus share one ColorDialog, which keeps its Color, so it opens on
                // the last color picked from either.
                TextForeColor = colorDialog1.Color;
            }
        }

        private void backgroundColorMenu_Click(object sender, System.EventArgs e) {
            // Change color?
            if (DialogResult.OK == colorDialog1.ShowDialog()) {
                TextBackColor = colorDialog1.Color;
            }
        }

        #endregion

        private void wordWrapMenu_Click(object sender, System.EventArgs e) {
            // The menu check mark is the only state kept, and WordWrap mirrors it; both start off.
            wordWrapMenu.Checked = !wordWrapMenu.Checked;
            // The box's word wrap follows the toggled check mark.
            WordWrap = wordWrapMenu.Checked;
        }
    }
}
