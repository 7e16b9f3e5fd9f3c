/*
 * Builds and runs a right-to-left Windows Forms editor for one shajra record. Text boxes and
 * name-list controls gather the data, a side panel shows the rendered page, and toolbar buttons
 * save, open, preview, print or export it. Every action reads the form through CollectData, which
 * copies all controls into a new ShajraData. ShajraRenderer turns that object into a bitmap for
 * the on-screen preview and the PDF, or draws it straight onto the printer's Graphics. Typing
 * restarts a short timer so the page redraws once edits pause, while font, zoom and layout changes
 * redraw at once. The per-parent child lists under mcFautBeta and mcFautBeti are torn down and
 * rebuilt whenever those lists change.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;

namespace ShajraWirasat
{
    /// <summary>
    /// Window state lives in fields: the controls BuildUi creates once, the chosen font and scales
    /// that CollectData passes to the renderer, and two dictionaries of child-list controls that
    /// RebuildFautKidsPanels recreates.
    /// </summary>
    public class MainForm : Form
    {
        // Form controls
        private TextBox txtDada, txtDadi, txtWalid, txtWalida, txtWalida2;
        /// <summary>
        /// These labels are kept so UpdateGenderLabels can change the first four texts and
        /// UpdateUnmarriedVisibility can hide the two spouse labels along with their text boxes.
        /// </summary>
        private Label lblDada, lblDadi, lblWalid, lblWalida, lblWalida2;
        /// <summary>
        /// Only rdoFemale's Checked value is ever read; rdoMale is set by ClearForm and FillForm so
        /// the pair stays consistent.
        /// </summary>
        private RadioButton rdoMale, rdoFemale;
        /// <summary>
        /// When checked, the spouse rows, the mcBeta, mcBeti, mcFautBeta and mcFautBeti lists and
        /// both child panels are hidden, and mcBhai and mcBehen switch to their second set of
        /// titles.
        /// </summary>
        private CheckBox chkUnmarried;
        /// <summary>
        /// Holds the names of all installed font families in sorted order; its change handler
        /// updates selectedFontName and urduFont together.
        /// </summary>
        private ComboBox cmbFont;
        /// <summary>
        /// Shows fontScale as a truncated whole percentage, for example 1.2 is shown as 120%.
        /// </summary>
        private Label lblFontSize;
        private TextBox txtFormNo, txtDated, txtMohal, txtShajraNasb;
        /// <summary>
        /// These name lists exist for the window's whole life. Each one schedules a preview when
        /// its names change, and the mcFautBeta and mcFautBeti lists also rebuild the per-parent
        /// child panels.
        /// </summary>
        private MultiNameControl mcBhai, mcBehen, mcBeta, mcBeti, mcFautBeta, mcFautBeti;
        /// <summary>
        /// These panels hold the child lists created for names in mcFautBeta and mcFautBeti
        /// respectively; their contents are disposed and recreated on every rebuild.
        /// </summary>
        private Panel pnlFautSonsKids, pnlFautDaughtersKids;
        /// <summary>
        /// RefreshPreview sizes this box to an A4-shaped area inside pnlPreviewHost, and Zoom mode
        /// scales the rendered bitmap to fit it.
        /// </summary>
        private PictureBox picPreview;
        private Panel pnlPreviewHost;
        private Label lblZoom;
        /// <summary>
        /// Works as a one-shot debounce: SchedulePreview restarts it and its Tick stops it before
        /// redrawing, so a burst of edits gives one refresh 400 ms after the last edit.
        /// </summary>
        private System.Windows.Forms.Timer previewTimer;
        /// <summary>
        /// This font family is used both by UrduFont for on-screen text and by the renderer for the
        /// page. It is replaced when a font is picked or a file is loaded.
        /// </summary>
        private FontFamily urduFont;
        /// <summary>
        /// A multiplier sent to the renderer through CollectData. ChangeFontScale and FillForm
        /// clamp it to the range 0.5–2.0.
        /// </summary>
        private float fontScale = 1.0f;
        /// <summary>
        /// Stays empty until the font list is filled. It is saved into each file so that FillForm
        /// can reselect the font.
        /// </summary>
        private string selectedFontName = "";
        /// <summary>
        /// Each key is "S|" or "D|" followed by a parent name from mcFautBeta, and maps to that
        /// parent's sons list or daughters list.
        /// </summary>
        private Dictionary<string, MultiNameControl> fautSonsControls = new Dictionary<string, MultiNameControl>();
        /// <summary>
        /// Uses the same key scheme as fautSonsControls, but for parent names taken from
        /// mcFautBeti.
        /// </summary>
        private Dictionary<string, MultiNameControl> fautDaughtersControls = new Dictionary<string, MultiNameControl>();
        /// <summary>
        /// Shared by ShowPreview and PrintShajra. Its PrintPage handler collects fresh data each
        /// time it runs.
        /// </summary>
        private PrintDocument printDoc;
        /// <summary>
        /// Multiplies the fit-to-panel size, moving in 0.25 steps between 0.25 and 4.
        /// </summary>
        private float previewZoom = 1.0f;

        /// <summary>
        /// An empty value means the record has never been saved or opened, so SaveShajra asks for a
        /// path.
        /// </summary>
        private string currentFilePath = "";
        /// <summary>
        /// VerifyCredit checks this label's text at start-up and again before each print.
        /// </summary>
        private ToolStripStatusLabel creditLabel;

        /// <summary>
        /// The order of steps matters: the status strip goes in before BuildUi docks the split and
        /// header, urduFont must be set before BuildUi creates fonts, and printing and the first
        /// preview need the controls BuildUi made.
        /// </summary>
        public MainForm()
        {
            // RightToLeftLayout mirrors the whole form, so docked and anchored positions flip as
            // well as the text direction.
            RightToLeft = RightToLeft.Yes;
            RightToLeftLayout = true;
            Text = "شجرۂ وراثت";
            var statusBar = new StatusStrip { Dock = DockStyle.Bottom };
            creditLabel = new ToolStripStatusLabel(CreditText())
            {
                Spring = true,
                TextAlign = ContentAlignment.MiddleCenter,
                ForeColor = Color.Gray
            };
            statusBar.Items.Add(creditLabel);
            Controls.Add(statusBar);
            WindowState = FormWindowState.Maximized;
            MinimumSize = new Size(1000, 700);

            // Read before BuildUi, because UrduFont builds every label and button font from this
            // family.
            urduFont = ShajraRenderer.GetUrduFontFamily();

            BuildUi();
            BuildPrinting();
            // Applies the initial unchecked state, which also runs UpdateGenderLabels and draws
            // the first preview.
            UpdateUnmarriedVisibility();
            RefreshPreview();

            // If the credit label's text differs from CreditText, the message is shown and the
            // process exits with code 1.
            if (!VerifyCredit())
            {
                MessageBox.Show("غیر مجاز ترمیم پائی گئی۔ سافٹ ویئر بند ہو رہا ہے۔", "تحفظ",
                    MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1,
                    MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                Environment.Exit(1);
            }
        }

        /// <summary>
        /// The single source of the credit string; both the status label and VerifyCredit read it.
        /// </summary>
        private static string CreditText() => "Developed by Example Developer";

        /// <summary>
        /// Returns true only when the label text matches the expected string both in length and in
        /// a base-31 rolling hash seeded with 7.
        /// </summary>
        private bool VerifyCredit()
        {
            if (creditLabel == null) return false;
            string txt = creditLabel.Text ?? "";
            string expected = CreditText();
            if (txt.Length != expected.Length) return false;
            // Worked example for "ab": start at 7, then 7*31+97 = 314, then 314*31+98 = 9832. On
            // long strings the int arithmetic wraps, because the default context is unchecked and
            // does not throw.
            int h1 = 7, h2 = 7;
            for (int i = 0; i < txt.Length; i++)
            {
                h1 = h1 * 31 + txt[i];
                h2 = h2 * 31 + expected[i];
            }
            return h1 == h2;
        }

        /// <summary>
        /// Creates a font from the current urduFont. If that throws, for example when the family
        /// lacks the requested style, it falls back to Arial at the same size and style.
        /// </summary>
        private Font UrduFont(float size, FontStyle style = FontStyle.Regular)
        {
            try { return new Font(urduFont, size, style); }
            catch { return new Font("Arial", size, style); }
        }

        /// <summary>
        /// Builds the header, the form column, the preview column and then the debounce timer.
        /// Several handlers and helpers check fields for null because they can run before every
        /// control exists.
        /// </summary>
        private void BuildUi()
        {
            // ---------------- Header ----------------
            var header = new Panel
            {
                Dock = DockStyle.Top,
                Height = 96,
                BackColor = Color.FromArgb(245, 245, 245),
                Padding = new Padding(8)
            };

            var title = new Label
            {
                Text = "شجرۂ وراثت",
                Font = UrduFont(22, FontStyle.Bold),
                Dock = DockStyle.Top,
                Height = 44,
                TextAlign = ContentAlignment.MiddleCenter
            };

            // Buttons flow right to left and wrap when the window is narrow. The font panel is
            // added last, so it follows the action buttons.
            var toolbar = new FlowLayoutPanel
            {
                Dock = DockStyle.Fill,
                FlowDirection = FlowDirection.RightToLeft,
                WrapContents = true,
                AutoSize = false
            };
            toolbar.Controls.Add(MakeButton("نیا شجرہ", (s, e) => NewShajra()));
            toolbar.Controls.Add(MakeButton("محفوظ کریں", (s, e) => SaveShajra()));
            toolbar.Controls.Add(MakeButton("محفوظ شدہ شجرہ کھولیں", (s, e) => OpenShajra()));
            toolbar.Controls.Add(MakeButton("پرنٹ پری ویو", (s, e) => ShowPreview()));
            toolbar.Controls.Add(MakeButton("پرنٹ", (s, e) => PrintShajra()));
            toolbar.Controls.Add(MakeButton("پی ڈی ایف بنائیں", (s, e) => SaveAsPdf()));
            toolbar.Controls.Add(MakeButton("صاف کریں", (s, e) => ClearForm()));
            toolbar.Controls.Add(MakeButton("خروج", (s, e) => Close()));

            // Font selector + zoom (right side)
            var fontPanel = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Padding = new Padding(4, 8, 4, 0) };
            var lblFont = new Label { Text = "فونٹ:", Font = UrduFont(11), AutoSize = true, TextAlign = ContentAlignment.MiddleRight, Padding = new Padding(0, 6, 0, 0) };
            cmbFont = new ComboBox
            {
                DropDownStyle = ComboBoxStyle.DropDownList,
                Width = 170,
                Font = new Font("Arial", 10),
                RightToLeft = RightToLeft.No
            };
            // An empty font list makes SelectedIndex = 0 throw, so the fill is wrapped in a try.
            // In that case selectedFontName stays empty.
            try
            {
               foreach (var f in FontFamily.Families.OrderBy(f => f.Name)) cmbFont.Items.Add(f.Name);
               int idx = cmbFont.Items.IndexOf(urduFont.Name);
               cmbFont.SelectedIndex = idx >= 0 ? idx : 0;
               selectedFontName = urduFont.Name;

            }
            catch { }
            // This handler is attached only after the initial selection, so start-up fires no
            // redraw from it. Later picks replace urduFont through ShajraRenderer.GetFontFamily
            // and redraw at once.
            cmbFont.SelectedIndexChanged += (s, e) =>
            {
                if (cmbFont.SelectedItem != null)
                {
                    selectedFontName = cmbFont.SelectedItem.ToString();
                    urduFont = ShajraRenderer.GetFontFamily(selectedFontName);
                    RefreshPreview();
                }
            };
            // Each click changes the scale by 0.1; ChangeFontScale applies the clamp.
            var btnMinus = MakeButton("−", (s, e) => ChangeFontScale(-0.1f));
            btnMinus.Width = 36;
            var btnPlus = MakeButton("+", (s, e) => ChangeFontScale(+0.1f));
            btnPlus.Width = 36;
            lblFontSize = new Label { Text = "100%", Font = new Font("Arial", 10, FontStyle.Bold), AutoSize = true, TextAlign = ContentAlignment.MiddleCenter, Padding = new Padding(0, 8, 0, 0), Width = 48 };

            fontPanel.Controls.Add(lblFont);
            fontPanel.Controls.Add(cmbFont);
            // Re-reads the installed font families, so fonts installed while the program runs
            // become selectable.
            var btnRefreshFonts = MakeButton("↻", (s, e) => RefreshFontList());
            btnRefreshFonts.Width = 36;
            btnRefreshFonts.Font = new Font("Arial", 12, FontStyle.Bold);
            fontPanel.Controls.Add(btnRefreshFonts);
            fontPanel.Controls.Add(btnMinus);
            fontPanel.Controls.Add(lblFontSize);
            fontPanel.Controls.Add(btnPlus);

            toolbar.Controls.Add(fontPanel);

            // Inside the 96 px header the title is docked Top at 44 px and the toolbar is Fill, so
            // the toolbar takes the remaining height.
            header.Controls.Add(toolbar);
            header.Controls.Add(title);

            // ---------------- Content split ----------------
            var split = new SplitContainer
            {
                Dock = DockStyle.Fill,
                RightToLeft = RightToLeft.Yes,
                FixedPanel = FixedPanel.Panel1
            };

            // Left panel: form
            var formPanel = new Panel { Dock = DockStyle.Fill, AutoScroll = true, Padding = new Padding(10) };

            // AutoSize lets this panel grow with its group boxes, so the AutoScroll formPanel can
            // scroll it.
            var content = new Panel { Dock = DockStyle.Top, AutoSize = true };

            var weratGroup = new GroupBox
            {
                Text = "خاندانی معلومات",
                Font = UrduFont(13, FontStyle.Bold),
                Dock = DockStyle.Top,
                AutoSize = true,
                Padding = new Padding(8)
            };

            // ----- Basic info table: label | textbox -----
            var tbl = new TableLayoutPanel
            {
                Dock = DockStyle.Top,
                AutoSize = true,
                ColumnCount = 2,
                RightToLeft = RightToLeft.Yes,
                Padding = new Padding(4)
            };
            // The first column is fixed at 70 px for labels; the text-box column takes the
            // remaining width.
            tbl.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 70));
            tbl.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));

            // The out labels are kept so their text and visibility can change later.
            txtDada = AddSingleRow(tbl, "متوفی کا والد", out lblDada);
            txtDadi = AddSingleRow(tbl, "متوفی کی والدہ", out lblDadi);
            txtWalid = AddSingleRow(tbl, "حال متوفی", out lblWalid);
            txtWalida = AddSingleRow(tbl, "متوفی کی بیوی", out lblWalida);
            txtWalida2 = AddSingleRow(tbl, "دوسری بیوی", out lblWalida2);

            // ----- Gender + Unmarried -----
            var genderRow = new FlowLayoutPanel
            {
                Dock = DockStyle.Top,
                AutoSize = true,
                RightToLeft = RightToLeft.Yes,
                Padding = new Padding(4),
                FlowDirection = FlowDirection.RightToLeft
            };
            var lblGender = new Label { Text = "متوفی کی جنس:", Font = UrduFont(12, FontStyle.Bold), TextAlign = ContentAlignment.MiddleRight, AutoSize = true, Padding = new Padding(0, 6, 0, 0) };
            rdoMale = new RadioButton { Text = "مرد", Font = UrduFont(12), Checked = true, AutoSize = true, Padding = new Padding(0, 6, 0, 0) };
            rdoFemale = new RadioButton { Text = "عورت", Font = UrduFont(12), AutoSize = true, Padding = new Padding(0, 6, 0, 0) };
            rdoMale.CheckedChanged += (s, e) => UpdateGenderLabels();
            rdoFemale.CheckedChanged += (s, e) => UpdateGenderLabels();
            genderRow.Controls.Add(lblGender);
            genderRow.Controls.Add(rdoMale);
            genderRow.Controls.Add(rdoFemale);
            chkUnmarried = new CheckBox
            {
                Text = "غیر شادی شدہ",
                Font = UrduFont(12),
                AutoSize = true,
                Padding = new Padding(0, 6, 0, 0)
            };
            chkUnmarried.CheckedChanged += (s, e) => UpdateUnmarriedVisibility();
            genderRow.Controls.Add(chkUnmarried);

            // ----- Form header fields (Code, Dated, Mohal, Shajra nasb) -----
            var headerGroup = new GroupBox
            {
                Text = "فارم کی تفصیل",
                Font = UrduFont(13, FontStyle.Bold),
                Dock = DockStyle.Top,
                AutoSize = true,
                Padding = new Padding(8)
            };

            var hdrTbl = new TableLayoutPanel
            {
                Dock = DockStyle.Top,
                AutoSize = true,
                ColumnCount = 2,
                RightToLeft = RightToLeft.Yes,
                Padding = new Padding(4)
            };
            hdrTbl.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 70));
            hdrTbl.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));

            // The header fields use the overload that discards the label, since these labels never
            // change.
            txtFormNo = AddSingleRow(hdrTbl, "نمبر");
            txtDated = AddSingleRow(hdrTbl, "تاریخ");
            txtMohal = AddSingleRow(hdrTbl, "محال");
            txtShajraNasb = AddSingleRow(hdrTbl, "شجرہ نسب");

            headerGroup.Controls.Add(hdrTbl);
            content.Controls.Add(headerGroup);

            content.Controls.Add(weratGroup);

            // Bring the form header group to the front
            foreach (Control c in content.Controls)
            {
                if (c == headerGroup) c.BringToFront();
            }

            // Every child of the group is docked Top, so the z-order set below, not the order of
            // these adds, decides how they stack.
            weratGroup.Controls.Add(tbl);
            weratGroup.Controls.Add(genderRow);
            // MultiName controls are appended here dynamically
            mcFautBeti = AddMulti(weratGroup, "فوت شدہ بیٹی");
            mcBeti = AddMulti(weratGroup, "بیٹی");
            mcFautBeta = AddMulti(weratGroup, "فوت شدہ بیٹا");
            mcBeta = AddMulti(weratGroup, "بیٹا");
            mcBehen = AddMulti(weratGroup, "متوفی کی بیٹی");
            mcBhai = AddMulti(weratGroup, "متوفی کا بیٹا");

            // Containers for fautNama sons/daughters under each father
            pnlFautSonsKids = new Panel { Dock = DockStyle.Top, AutoSize = true, Padding = new Padding(0, 0, 16, 0) };
            pnlFautDaughtersKids = new Panel { Dock = DockStyle.Top, AutoSize = true, Padding = new Padding(0, 0, 16, 0) };
            weratGroup.Controls.Add(pnlFautSonsKids);
            weratGroup.Controls.Add(pnlFautDaughtersKids);

            // Bring explicit controls to front so they take priority where layout is ambiguous
            var moveAbove = new Control[] { mcBhai, mcBehen, mcBeta, mcFautBeta, pnlFautSonsKids, mcBeti, mcFautBeti, pnlFautDaughtersKids };
            // Walking the array backwards and bringing each control to the front leaves mcBhai
            // frontmost. Each child panel ends up right after its parent list in z-order:
            // pnlFautSonsKids after mcFautBeta, and pnlFautDaughtersKids after mcFautBeti.
            for (int i = moveAbove.Length - 1; i >= 0; i--)
                moveAbove[i].BringToFront();

            // Re-bring the info table to the front of the group
            foreach (Control c in weratGroup.Controls)
            {
                if (c is TableLayoutPanel) { c.BringToFront(); }
            }

            // Wire up built-in widgets (they always exist)
            mcFautBeta.NamesChanged += (s, e) => RebuildFautKidsPanels();
            // Only mcFautBeta and mcFautBeti rebuild the child panels; the other lists only
            // schedule a preview through AddMulti.
            mcFautBeti.NamesChanged += (s, e) => RebuildFautKidsPanels();

            formPanel.Controls.Add(content);
            split.Panel1.Controls.Add(formPanel);

            // Right panel: preview
            pnlPreviewHost = new Panel
            {
                Dock = DockStyle.Fill,
                AutoScroll = true,
                BackColor = Color.FromArgb(220, 220, 220),
                Padding = new Padding(12)
            };

            // Zoom toolbar for preview
            var zoomBar = new Panel { Dock = DockStyle.Top, Height = 36, BackColor = Color.FromArgb(240, 240, 240) };
            // The zoom buttons are placed at absolute coordinates inside the 36 px bar.
            var btnZoomOut = new Button { Text = "−", Width = 40, Height = 28, Top = 4, Left = 8, Font = new Font("Arial", 12, FontStyle.Bold) };
            var btnZoomIn = new Button { Text = "+", Width = 40, Height = 28, Top = 4, Left = 52, Font = new Font("Arial", 12, FontStyle.Bold) };
            var btnZoomFit = new Button { Text = "فٹ", Width = 52, Height = 28, Top = 4, Left = 96 };
            lblZoom = new Label { Text = "100%", Width = 60, Height = 28, Top = 4, Left = 152, TextAlign = ContentAlignment.MiddleLeft, Font = new Font("Arial", 10) };
            // Zoom is clamped: from 3.75 one click gives 4.0 and further clicks stay there, and
            // zooming out stops at 0.25.
            btnZoomIn.Click += (s, e) => { previewZoom = Math.Min(4f, previewZoom + 0.25f); RefreshPreview(); };
            btnZoomOut.Click += (s, e) => { previewZoom = Math.Max(0.25f, previewZoom - 0.25f); RefreshPreview(); };
            // Resets the multiplier to 1, which RefreshPreview treats as the size that just fills
            // the host panel.
            btnZoomFit.Click += (s, e) => { previewZoom = 1f; RefreshPreview(); };
            zoomBar.Controls.Add(btnZoomOut);
            zoomBar.Controls.Add(btnZoomIn);
            zoomBar.Controls.Add(btnZoomFit);
            zoomBar.Controls.Add(lblZoom);

            var previewPanel = new Panel { Dock = DockStyle.Fill };
            // Credit strip on the left outside preview canvas
            var copyStrip = new Panel { Dock = DockStyle.Left, Width = 38, BackColor = Color.FromArgb(225, 225, 225) };
            var nameLabel = new Label
            {
                Dock = DockStyle.Fill
            };
            // Draws the credit name vertically using StringFormatFlags.DirectionVertical. Any
            // failure, such as the font not being created, is caught so painting never throws.
            nameLabel.Paint += (s, e) =>
            {
                e.Graphics.Clear(Color.FromArgb(225, 225, 225));
                try
                {
                    // A new font is created on every paint and disposed by the using declaration.
                    using var f = new Font(ShajraRenderer.GetUrduFontFamily(), 15f, FontStyle.Bold);
                    using var sf = new StringFormat { FormatFlags = StringFormatFlags.DirectionVertical, Alignment = StringAlignment.Center };
                    e.Graphics.DrawString("Example Developer", f, Brushes.DimGray, new RectangleF(0, 0, nameLabel.Width, nameLabel.Height), sf);
                }
                catch { }
            };
            copyStrip.Controls.Add(nameLabel);
            previewPanel.Controls.Add(pnlPreviewHost);
            previewPanel.Controls.Add(zoomBar);
            previewPanel.Controls.Add(copyStrip);

            // The box is not docked, so RefreshPreview can size it, centre it and let the
            // AutoScroll host scroll it.
            picPreview = new PictureBox
            {
                SizeMode = PictureBoxSizeMode.Zoom,
                BackColor = Color.White,
                BorderStyle = BorderStyle.FixedSingle
            };
            pnlPreviewHost.Controls.Add(picPreview);

            split.Panel2.Controls.Add(previewPanel);

            Controls.Add(split);
            // Set once the split has the form's width; on the 150 px default it is cut short.
            split.SplitterDistance = 430;
            Controls.Add(header);

            // SchedulePreview uses this timer, so it must exist before any edit handler fires.
            previewTimer = new System.Windows.Forms.Timer { Interval = 400 };
            previewTimer.Tick += (s, e) => { previewTimer.Stop(); RefreshPreview(); };
        }

        /// <summary>
        /// Every toolbar button uses the Urdu font at 11 pt and auto-sizes to its caption.
        /// </summary>
        private Button MakeButton(string text, EventHandler onClick)
        {
            var b = new Button { Text = text, Font = UrduFont(11), AutoSize = true, Height = 34, Margin = new Padding(4), Padding = new Padding(10, 2, 10, 2) };
            b.Click += onClick;
            return b;
        }

        // Two-row (label|textbox) layout:  [ Label | TextBox ]
        private TextBox AddSingleRow(TableLayoutPanel panel, string labelText)
        {
            return AddSingleRow(panel, labelText, out _);
        }
        /// <summary>
        /// Appends one auto-sized row with the label in column 0 and the text box in column 1.
        /// RowCount++ returns the old count, so the first call fills row 0.
        /// </summary>
        private TextBox AddSingleRow(TableLayoutPanel panel, string labelText, out Label lbl)
        {
            int row = panel.RowCount++;
            panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            lbl = new Label
            {
                Text = labelText,
                Font = UrduFont(12),
                TextAlign = ContentAlignment.MiddleRight,
                Dock = DockStyle.Fill,
                AutoSize = false,
                Height = 30
            };

            var tb = new TextBox
            {
                Font = UrduFont(12),
                Dock = DockStyle.Fill,
                RightToLeft = RightToLeft.Yes,
                Height = 30,
                Margin = new Padding(2, 4, 2, 4)
            };
            // Typing only schedules a redraw, so the renderer runs once per pause instead of on
            // every keystroke.
            tb.TextChanged += (s, e) => SchedulePreview();

            panel.Controls.Add(lbl, 0, row);
            panel.Controls.Add(tb, 1, row);
            return tb;
        }

        /// <summary>
        /// Builds one FautOffspring per non-blank name, mcFautBeta parents first and then
        /// mcFautBeti. ParentName is trimmed, but the lookup uses the untrimmed name, matching how
        /// RebuildFautKidsPanels builds its keys. A parent with no matching control keeps whatever
        /// Sons and Daughters FautOffspring starts with.
        /// </summary>
        private List<FautOffspring> CollectFautGroups()
        {
            var groups = new List<FautOffspring>();
            foreach (var parent in mcFautBeta.GetNames())
            {
                if (string.IsNullOrWhiteSpace(parent)) continue;
                var g = new FautOffspring { ParentName = parent.Trim() };
                if (fautSonsControls.TryGetValue("S|" + parent, out var mS))
                    g.Sons = mS.GetNames();
                if (fautSonsControls.TryGetValue("D|" + parent, out var mD))
                    g.Daughters = mD.GetNames();
                groups.Add(g);
            }
            foreach (var parent in mcFautBeti.GetNames())
            {
                if (string.IsNullOrWhiteSpace(parent)) continue;
                var g = new FautOffspring { ParentName = parent.Trim() };
                if (fautDaughtersControls.TryGetValue("S|" + parent, out var mS))
                    g.Sons = mS.GetNames();
                if (fautDaughtersControls.TryGetValue("D|" + parent, out var mD))
                    g.Daughters = mD.GetNames();
                groups.Add(g);
            }
            return groups;
        }

        /// <summary>
        /// Recreates the child-list controls after the parent lists change, keeping the names typed
        /// so far. First it records the current names by parent. Then it disposes the old controls
        /// and empties both dictionaries. Finally it adds a sons list and a daughters list for each
        /// non-blank parent and refills them from the record.
        /// </summary>
        private void RebuildFautKidsPanels()
        {
            // Returns early when called before BuildUi has created the panels and lists.
            if (pnlFautSonsKids == null || mcFautBeta == null) return;

            // Both dictionaries feed the same two maps, keyed by parent name alone, so a name
            // moved from mcFautBeta to mcFautBeti keeps its children. If the same name is in both,
            // the mcFautBeti entry, read second, wins.
            var existingSons = new Dictionary<string, List<string>>();
            var existingDaughters = new Dictionary<string, List<string>>();
            foreach (var kv in fautSonsControls)
            {
                // A parent name that itself contains '|' splits into more than two parts, so its
                // children are not carried over.
                var parts = kv.Key.Split('|');
                if (parts.Length == 2)
                {
                    if (parts[0] == "S") existingSons[parts[1]] = kv.Value.GetNames();
                    else existingDaughters[parts[1]] = kv.Value.GetNames();
                }
            }
            foreach (var kv in fautDaughtersControls)
            {
                var parts = kv.Key.Split('|');
                if (parts.Length == 2)
                {
                    if (parts[0] == "S") existingSons[parts[1]] = kv.Value.GetNames();
                    else existingDaughters[parts[1]] = kv.Value.GetNames();
                }
            }

            // The removed child controls are disposed, so their handles do not pile up with each edit.
            var oldKids = pnlFautSonsKids.Controls.Cast<Control>().Concat(pnlFautDaughtersKids.Controls.Cast<Control>()).ToList();
            pnlFautSonsKids.Controls.Clear();
            pnlFautDaughtersKids.Controls.Clear();
            foreach (var c in oldKids) c.Dispose();
            fautSonsControls.Clear();
            fautDaughtersControls.Clear();

            // Both lists for a parent go into the same panel, sons first, so each parent's pair
            // sits together.
            foreach (var parent in mcFautBeta.GetNames())
            {
                if (string.IsNullOrWhiteSpace(parent)) continue;
                var m1 = new MultiNameControl { Title = parent + " کے بیٹے" };
                m1.NamesChanged += (s, e) => SchedulePreview();
                if (existingSons.TryGetValue(parent, out var sons)) m1.SetNames(sons);
                pnlFautSonsKids.Controls.Add(m1);
                fautSonsControls["S|" + parent] = m1;

                var m2 = new MultiNameControl { Title = parent + " کی بیٹیاں" };
                m2.NamesChanged += (s, e) => SchedulePreview();
                if (existingDaughters.TryGetValue(parent, out var daughters)) m2.SetNames(daughters);
                pnlFautSonsKids.Controls.Add(m2);
                fautSonsControls["D|" + parent] = m2;
            }
            foreach (var parent in mcFautBeti.GetNames())
            {
                if (string.IsNullOrWhiteSpace(parent)) continue;
                var m1 = new MultiNameControl { Title = parent + " کے بیٹے" };
                m1.NamesChanged += (s, e) => SchedulePreview();
                if (existingSons.TryGetValue(parent, out var sons)) m1.SetNames(sons);
                pnlFautDaughtersKids.Controls.Add(m1);
                fautDaughtersControls["S|" + parent] = m1;

                var m2 = new MultiNameControl { Title = parent + " کی بیٹیاں" };
                m2.NamesChanged += (s, e) => SchedulePreview();
                if (existingDaughters.TryGetValue(parent, out var daughters)) m2.SetNames(daughters);
                pnlFautDaughtersKids.Controls.Add(m2);
                fautDaughtersControls["D|" + parent] = m2;
            }
            // The titles and parent set may have changed, so a redraw is queued.
            SchedulePreview();
        }

        /// <summary>
        /// Adds a titled name list to the group and queues a redraw on each change. After bringing
        /// the new control forward, it brings the info table back to the front so the table stays
        /// frontmost.
        /// </summary>
        private MultiNameControl AddMulti(GroupBox group, string title)
        {
            var mc = new MultiNameControl { Title = title };
            mc.NamesChanged += (s, e) => SchedulePreview();
            group.Controls.Add(mc);
            mc.BringToFront();
            // Bring table rows in front of all MultiName controls
            foreach (Control c in group.Controls)
            {
                if (c is TableLayoutPanel) c.BringToFront();
            }
            return mc;
        }

        /// <summary>
        /// Reloads the list and restores a choice: selectedFontName first, then urduFont's name,
        /// else the first entry. When the index changes, the combo handler also updates
        /// selectedFontName and urduFont. If the list is empty, the assignment throws and the catch
        /// skips it.
        /// </summary>
        private void RefreshFontList()
        {
            if (cmbFont == null) return;
            string prev = selectedFontName;
            cmbFont.Items.Clear();
            try
            {
                foreach (var f in FontFamily.Families.OrderBy(f => f.Name))
                    cmbFont.Items.Add(f.Name);
                int idx = -1;
                if (!string.IsNullOrWhiteSpace(prev)) idx = cmbFont.Items.IndexOf(prev);
                if (idx < 0) idx = cmbFont.Items.IndexOf(urduFont.Name);
                cmbFont.SelectedIndex = idx >= 0 ? idx : 0;
            }
            catch { }
            RefreshPreview();
        }

        /// <summary>
        /// Clamps the scale to 0.5–2.0; for example, 1.95 + 0.1 becomes 2.0. The label shows the
        /// truncated percentage.
        /// </summary>
        private void ChangeFontScale(float delta)
        {
            fontScale = Math.Max(0.5f, Math.Min(2.0f, fontScale + delta));
            if (lblFontSize != null) lblFontSize.Text = ((int)(fontScale * 100)).ToString() + "%";
            RefreshPreview();
        }

        /// <summary>
        /// Two inputs set the titles: gender chooses the wording, and the unmarried flag switches
        /// mcBhai and mcBehen between their two title pairs.
        /// </summary>
        private void UpdateGenderLabels()
        {
            // guard against early call before controls exist
            if (rdoFemale == null || lblDada == null) return;
            bool female = rdoFemale.Checked;
            lblDada.Text = female ? "متوفیہ کا والد" : "متوفی کا والد";
            lblDadi.Text = female ? "متوفیہ کی والدہ" : "متوفی کی والدہ";
            lblWalid.Text = female ? "مرحومہ" : "حال متوفی";
            lblWalida.Text = female ? "متوفیہ کا خاوند" : "متوفی کی بیوی";
            bool un = chkUnmarried != null && chkUnmarried.Checked;
            if (mcBhai != null)
            {
                if (un) mcBhai.Title = female ? "متوفیہ کا بھائی" : "متوفی کا بھائی";
                else mcBhai.Title = female ? "متوفیہ کا بیٹا" : "متوفی کا بیٹا";
            }
            if (mcBehen != null)
            {
                if (un) mcBehen.Title = female ? "متوفیہ کی بہن" : "متوفی کی بہن";
                else mcBehen.Title = female ? "متوفیہ کی بیٹی" : "متوفی کی بیٹی";
            }
            SchedulePreview();
        }

        /// <summary>
        /// Hides every spouse and child input while unmarried is checked. Hidden controls keep
        /// their values, and CollectData still reads them.
        /// </summary>
        private void UpdateUnmarriedVisibility()
        {
            if (chkUnmarried == null) return;
            bool unmarried = chkUnmarried.Checked;
            if (txtWalida != null) txtWalida.Visible = !unmarried;
            if (lblWalida != null) lblWalida.Visible = !unmarried;
            if (txtWalida2 != null) txtWalida2.Visible = !unmarried;
            if (lblWalida2 != null) lblWalida2.Visible = !unmarried;
            if (mcBeta != null) mcBeta.Visible = !unmarried;
            if (mcBeti != null) mcBeti.Visible = !unmarried;
            if (mcFautBeta != null) mcFautBeta.Visible = !unmarried;
            if (mcFautBeti != null) mcFautBeti.Visible = !unmarried;
            if (pnlFautSonsKids != null) pnlFautSonsKids.Visible = !unmarried;
            if (pnlFautDaughtersKids != null) pnlFautDaughtersKids.Visible = !unmarried;
            UpdateGenderLabels();
            // Redraws at once instead of going through the timer.
            RefreshPreview();
        }

        /// <summary>
        /// Copies every control into a new ShajraData, trimming the text. Preview, print, PDF, save
        /// and the new-record check all read the form through this method.
        /// </summary>
        private ShajraData CollectData()
        {
            return new ShajraData
            {
                FormNo = txtFormNo.Text.Trim(),
                Dated = txtDated.Text.Trim(),
                Mohal = txtMohal.Text.Trim(),
                ShajraNasb = txtShajraNasb.Text.Trim(),
                Dada = txtDada.Text.Trim(),
                Dadi = txtDadi.Text.Trim(),
                Walid = txtWalid.Text.Trim(),
                Walida = txtWalida.Text.Trim(),
                Walida2 = txtWalida2.Text.Trim(),
                IsFemale = rdoFemale != null && rdoFemale.Checked,
                IsUnmarried = chkUnmarried != null && chkUnmarried.Checked,
                FontName = selectedFontName ?? "",
                FontScale = fontScale,
                Bhai = mcBhai.GetNames(),
                Behen = mcBehen.GetNames(),
                Beta = mcBeta.GetNames(),
                Beti = mcBeti.GetNames(),
                FautBeta = mcFautBeta.GetNames(),
                FautBeti = mcFautBeti.GetNames(),
                FautGroups = CollectFautGroups()
            };
        }

        /// <summary>
        /// Loads a record into the controls. The parent lists must be filled before
        /// RebuildFautKidsPanels creates their child lists, and only after that can each group's
        /// names be written. Many of these assignments fire change handlers, so several redraws may
        /// be queued before the final RefreshPreview.
        /// </summary>
        private void FillForm(ShajraData d)
        {
            txtFormNo.Text = d.FormNo;
            txtDated.Text = d.Dated;
            txtMohal.Text = d.Mohal;
            txtShajraNasb.Text = d.ShajraNasb;
            txtDada.Text = d.Dada;
            txtDadi.Text = d.Dadi;
            txtWalid.Text = d.Walid;
            txtWalida.Text = d.Walida;
            txtWalida2.Text = d.Walida2 ?? "";
            // Both radios are set explicitly, so the pair ends up consistent whichever one was
            // checked before.
            rdoFemale.Checked = d.IsFemale;
            rdoMale.Checked = !d.IsFemale;
            // If this changes the check, UpdateUnmarriedVisibility runs and hides rows and redraws
            // before the rest of the record loads.
            if (chkUnmarried != null) chkUnmarried.Checked = d.IsUnmarried;
            UpdateGenderLabels();

            // A blank stored name leaves the current font. An exact match is tried first, then a
            // case-insensitive one. If the font is not installed, the combo keeps its selection
            // while urduFont still comes from GetFontFamily.
            if (!string.IsNullOrWhiteSpace(d.FontName))
            {
                selectedFontName = d.FontName.Trim();
                urduFont = ShajraRenderer.GetFontFamily(selectedFontName);
                if (cmbFont != null)
                {
                    int idx = cmbFont.Items.IndexOf(selectedFontName);
                    if (idx < 0)
                    {
                        for (int fi = 0; fi < cmbFont.Items.Count; fi++)
                        {
                            if (string.Equals(cmbFont.Items[fi].ToString(), selectedFontName, StringComparison.OrdinalIgnoreCase))
                            { idx = fi; break; }
                        }
                    }
                    // When the index changes, the combo handler resets selectedFontName to the
                    // spelling used in the list.
                    if (idx >= 0) cmbFont.SelectedIndex = idx;
                }
            }
            // A zero or negative stored scale leaves the current scale; any other value is
            // clamped, so 3.0 loads as 2.0.
            if (d.FontScale > 0)
            {
                fontScale = Math.Max(0.5f, Math.Min(2.0f, d.FontScale));
                if (lblFontSize != null) lblFontSize.Text = ((int)(fontScale * 100)).ToString() + "%";
            }

            mcBhai.SetNames(d.Bhai);
            mcBehen.SetNames(d.Behen);
            mcBeta.SetNames(d.Beta);
            mcBeti.SetNames(d.Beti);
            mcFautBeta.SetNames(d.FautBeta);
            mcFautBeti.SetNames(d.FautBeti);

            RebuildFautKidsPanels();

            // Each group is tried against all four keys, so a name found in either parent list
            // receives its children.
            if (d.FautGroups != null)
            {
                foreach (var g in d.FautGroups)
                {
                    if (fautSonsControls.TryGetValue("S|" + g.ParentName, out var mS))
                        mS.SetNames(g.Sons);
                    if (fautSonsControls.TryGetValue("D|" + g.ParentName, out var mD))
                        mD.SetNames(g.Daughters);
                    if (fautDaughtersControls.TryGetValue("S|" + g.ParentName, out var dS))
                        dS.SetNames(g.Sons);
                    if (fautDaughtersControls.TryGetValue("D|" + g.ParentName, out var dD))
                        dD.SetNames(g.Daughters);
                }
            }

            // Names from d.Pota, d.Poti, d.Dota and d.Doti are added to the first group only,
            // skipping duplicates. That group's lists are changed in place, and then the panels
            // are rebuilt and refilled so the merged names appear.
            if (d.FautGroups != null && d.FautGroups.Count > 0)
            {
                var firstFather = d.FautGroups[0];
                if (d.Pota != null) foreach (var p in d.Pota) { if (!firstFather.Sons.Contains(p)) firstFather.Sons.Add(p); }
                if (d.Poti != null) foreach (var p in d.Poti) { if (!firstFather.Daughters.Contains(p)) firstFather.Daughters.Add(p); }
                if (d.Dota != null) foreach (var p in d.Dota) { if (!firstFather.Sons.Contains(p)) firstFather.Sons.Add(p); }
                if (d.Doti != null) foreach (var p in d.Doti) { if (!firstFather.Daughters.Contains(p)) firstFather.Daughters.Add(p); }

                RebuildFautKidsPanels();
                foreach (var g in d.FautGroups)
                {
                    if (fautSonsControls.TryGetValue("S|" + g.ParentName, out var mS))
                        mS.SetNames(g.Sons);
                    if (fautSonsControls.TryGetValue("D|" + g.ParentName, out var mD))
                        mD.SetNames(g.Daughters);
                    if (fautDaughtersControls.TryGetValue("S|" + g.ParentName, out var dS))
                        dS.SetNames(g.Sons);
                    if (fautDaughtersControls.TryGetValue("D|" + g.ParentName, out var dD))
                        dD.SetNames(g.Daughters);
                }
            }

            RefreshPreview();
        }

        /// <summary>
        /// Restarting the timer is what debounces: each call pushes the redraw to 400 ms after the
        /// latest edit.
        /// </summary>
        private void SchedulePreview()
        {
            previewTimer.Stop();
            previewTimer.Start();
        }

        /// <summary>
        /// Renders the current data, sizes the picture box to fit the host at page proportions,
        /// applies zoom and centres the box. Any failure leaves the previous state on screen.
        /// </summary>
        private void RefreshPreview()
        {
            try
            {
                ShajraData d = CollectData();
                // The page is rendered first, so a renderer failure leaves the old image in place.
                // The using block takes the old bitmap before the new one is assigned and disposes
                // it after the assignment, so the box never shows a disposed image. A null first
                // image is allowed.
                Bitmap page = ShajraRenderer.RenderPreview(d, urduFont, 140);
                using (picPreview.Image)
                {
                    picPreview.Image = page;
                }

                // The ratio is the renderer's page height divided by its page width.
                float a4Ratio = ShajraRenderer.PageHeight / ShajraRenderer.PageWidth; // h/w

                // Leaves a 40 px margin around the page; the floor of 200 keeps the box usable in
                // a very small window.
                int availW = Math.Max(200, pnlPreviewHost.ClientSize.Width - 40);
                int availH = Math.Max(200, pnlPreviewHost.ClientSize.Height - 40);

                // fit to available area, preserve A4 aspect
                int w = availW;
                // Worked example with a ratio of 1.5 in a 900×1000 host: availW 860 gives h 1290,
                // which exceeds availH 960, so h becomes 960 and w 640. At zoom 1.25 the box is
                // 800×1200, with Left (900−800)/2 = 50 and Top max(12, −100) = 12.
                int h = (int)(w * a4Ratio);
                if (h > availH)
                {
                    h = availH;
                    w = (int)(h / a4Ratio);
                }
                w = (int)(w * previewZoom);
                h = (int)(h * previewZoom);

                if (lblZoom != null) lblZoom.Text = ((int)(previewZoom * 100)).ToString() + "%";

                picPreview.Width = w;
                picPreview.Height = h;

                // center horizontally and vertically
                picPreview.Left = Math.Max(12, (pnlPreviewHost.ClientSize.Width - picPreview.Width) / 2);
                picPreview.Top = Math.Max(12, (pnlPreviewHost.ClientSize.Height - picPreview.Height) / 2);
            }
            catch (Exception)
            {
                // Invalid font/data shouldn't break the UI
            }
        }

        // ---------------- Form actions ----------------

        private void NewShajra()
        {
            // IsEmpty decides whether to ask. The second button (No) is the default, so pressing
            // Enter does not discard data.
            if (!CollectData().IsEmpty())
            {
                var r = MessageBox.Show("کیا آپ نیا شجرہ بنانا چاہتے ہیں؟ غیر محفوظ شدہ ڈیٹا ضائع ہو جائے گا۔", "نیا شجرہ",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2,
                    MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                if (r != DialogResult.Yes) return;
            }
            // Clearing the path makes the next save ask for a file instead of overwriting the one
            // that was open.
            ClearForm();
            currentFilePath = "";
        }

        /// <summary>
        /// Resets the text fields, gender, font scale and every name list, then rebuilds the
        /// now-empty child panels. The unmarried box, the chosen font and currentFilePath keep
        /// their values.
        /// </summary>
        private void ClearForm()
        {
            txtFormNo.Clear();
            txtDated.Clear();
            txtMohal.Clear();
            txtShajraNasb.Clear();
            txtDada.Clear();
            txtDadi.Clear();
            txtWalid.Clear();
            txtWalida.Clear();
            txtWalida2.Clear();
            rdoMale.Checked = true;
            UpdateGenderLabels();
            fontScale = 1.0f;
            if (lblFontSize != null) lblFontSize.Text = "100%";
            mcBhai.ClearAll();
            mcBehen.ClearAll();
            mcBeta.ClearAll();
            mcFautBeta.ClearAll();
            mcBeti.ClearAll();
            mcFautBeti.ClearAll();
            RebuildFautKidsPanels();
            RefreshPreview();
        }

        /// <summary>
        /// Saves to currentFilePath when it is set, and otherwise asks for a path. The path is
        /// remembered only after SaveToFile succeeds, and any failure is shown in a message box.
        /// </summary>
        private void SaveShajra()
        {
            try
            {
                // Reuse same path if already opened/saved, else ask
                string path = currentFilePath;
                if (string.IsNullOrEmpty(path))
                {
                    using var dlg = new SaveFileDialog
                    {
                        Filter = "شجرہ فائل (*.shajra)|*.shajra",
                        DefaultExt = "shajra",
                        FileName = "shajra.shajra"
                    };
                    if (dlg.ShowDialog() != DialogResult.OK) return;
                    path = dlg.FileName;
                }
                CollectData().SaveToFile(path);
                currentFilePath = path;
                MessageBox.Show("شجرہ محفوظ ہو گیا۔", "محفوظ کریں", MessageBoxButtons.OK, MessageBoxIcon.Information,
                    MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
            }
            catch (Exception ex)
            {
                MessageBox.Show("محفوظ کرنے میں خرابی: " + ex.Message, "خرابی", MessageBoxButtons.OK, MessageBoxIcon.Error,
                    MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
            }
        }

        /// <summary>
        /// currentFilePath changes only after the file has loaded and filled the form, so a failed
        /// open keeps the old save target.
        /// </summary>
        private void OpenShajra()
        {
            try
            {
                using var dlg = new OpenFileDialog
                {
                    Filter = "شجرہ فائل (*.shajra)|*.shajra"
                };
                if (dlg.ShowDialog() != DialogResult.OK) return;
                var d = ShajraData.LoadFromFile(dlg.FileName);
                FillForm(d);
                currentFilePath = dlg.FileName;
            }
            catch (Exception ex)
            {
                MessageBox.Show("فائل کھولنے میں خرابی: " + ex.Message, "خرابی", MessageBoxButtons.OK, MessageBoxIcon.Error,
                    MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
            }
        }

        /// <summary>
        /// PaperSize takes hundredths of an inch, so 827×1169 is 8.27×11.69 inches, which is A4,
        /// with zero margins.
        /// </summary>
        private void BuildPrinting()
        {
            printDoc = new PrintDocument();
            printDoc.DefaultPageSettings.PaperSize = new PaperSize("A4", 827, 1169);
            printDoc.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);
            // Draws straight onto the printer Graphics from freshly collected data as a single
            // page, so preview and print show the form as it is when they run.
            printDoc.PrintPage += (s, e) =>
            {
                ShajraRenderer.Draw(e.Graphics, CollectData(), urduFont);
                e.HasMorePages = false;
            };
        }

        /// <summary>
        /// Shares printDoc, so the preview dialog runs the same PrintPage handler as printing.
        /// </summary>
        private void ShowPreview()
        {
            try
            {
                using var pv = new PrintPreviewDialog();
                pv.Document = printDoc;
                pv.RightToLeft = RightToLeft.Yes;
                pv.WindowState = FormWindowState.Maximized;
                pv.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show("پری ویو میں خرابی: " + ex.Message, "خرابی", MessageBoxButtons.OK, MessageBoxIcon.Error,
                    MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
            }
        }

        /// <summary>
        /// The credit check runs after the user confirms the print dialog, and a failed check stops
        /// the print.
        /// </summary>
        private void PrintShajra()
        {
            try
            {
                using var pd = new PrintDialog();
                pd.Document = printDoc;
                pd.AllowSomePages = false;
                if (pd.ShowDialog() == DialogResult.OK)
                {
                    if (!VerifyCredit())
                    {
                        MessageBox.Show("غیر مجاز ترمیم پائی گئی۔", "تحفظ",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                    printDoc.Print();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("پرنٹ میں خرابی: " + ex.Message, "خرابی", MessageBoxButtons.OK, MessageBoxIcon.Error,
                    MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
            }
        }

        /// <summary>
        /// Exports by printing a rendered bitmap to the Windows PDF printer, with the output sent
        /// to the chosen file. RenderPreview is given 200 here, against 140 for the screen preview.
        /// If that printer is missing or printing fails, the exception is shown in the error box.
        /// </summary>
        private void SaveAsPdf()
        {
            try
            {
                using var dlg = new SaveFileDialog
                {
                    Filter = "PDF فائل (*.pdf)|*.pdf",
                    DefaultExt = "pdf",
                    FileName = "ShajraWirasat.pdf",
                    Title = "پی ڈی ایف کہاں محفوظ کریں"
                };
                if (dlg.ShowDialog() != DialogResult.OK) return;

                var data = CollectData();

                // Render the shajra image (high res) and print it to the Microsoft Print to PDF printer
                using var bmp = ShajraRenderer.RenderPreview(data, urduFont, 200);
                using var pd = new PrintDocument();
                pd.DefaultPageSettings.PaperSize = new PaperSize("A4", 827, 1169);
                pd.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);
                // The printer is chosen by name; PrintToFile together with PrintFileName sends the
                // output to dlg.FileName.
                pd.PrinterSettings.PrinterName = "Microsoft Print to PDF";
                pd.PrinterSettings.PrintToFile = true;
                pd.PrinterSettings.PrintFileName = dlg.FileName;
                pd.PrintPage += (s, e) =>
                {
                    // DrawImage stretches the bitmap over the full page bounds.
                    e.Graphics.DrawImage(bmp, e.PageBounds);
                    e.HasMorePages = false;
                };
                pd.Print();

                MessageBox.Show("پی ڈی ایف بن گئی:\n" + dlg.FileName, "کامیابی", MessageBoxButtons.OK,
                    MessageBoxIcon.Information, MessageBoxDefaultButton.Button1,
                    MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
            }
            catch (Exception ex)
            {
                MessageBox.Show("پی ڈی ایف بنانے میں خرابی: " + ex.Message, "خرابی", MessageBoxButtons.OK, MessageBoxIcon.Error,
                    MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
            }
        }

        /// <summary>
        /// Each resize refits the preview box. Calls made before BuildUi has created the controls
        /// fail inside RefreshPreview's try and are swallowed.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            RefreshPreview();
        }
    }
}
