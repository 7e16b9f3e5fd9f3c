/*
 * A right-to-left control for building a list of names. Typed text is trimmed and appended to a
 * list box by the add button or the Enter key, and the remove button deletes the selected entry.
 * Each add or removal raises NamesChanged, but SetNames and ClearAll replace or empty the list
 * without raising it.
 */
namespace ShajraWirasat;

public class MultiNameControl : UserControl
{
    private TextBox txtName;
    private Button  btnAdd;
    private Button  btnRemove;
    private ListBox lstNames;
    private Label   lblTitle;

    public event EventHandler? NamesChanged;
    public string Title { get => lblTitle.Text; set => lblTitle.Text = value; }

    public MultiNameControl()
    {
        this.RightToLeft = RightToLeft.Yes;
        this.Height      = 118;
        this.Dock        = DockStyle.Top;
        this.Padding     = new Padding(4);
        BuildUi();
    }

    private void BuildUi()
    {
        lblTitle = new Label
        {
            Dock = DockStyle.Top, Height = 24,
            Font = new Font("Jameel Noori Nastaleeq", 12f, FontStyle.Bold),
            TextAlign = ContentAlignment.MiddleRight
        };
        // If the Urdu font lookup or the font creation throws, the exception is swallowed and the
        // font set in the initializer above stays; the text box and list repeat this pattern.
        try { lblTitle.Font = new Font(ShajraRenderer.GetUrduFontFamily(), 12f, FontStyle.Bold); } catch { }

        var entryPanel = new Panel { Dock = DockStyle.Top, Height = 32 };
        txtName = new TextBox
        {
            Dock = DockStyle.Fill, RightToLeft = RightToLeft.Yes,
            Font = new Font("Arial", 12f)
        };
        try { txtName.Font = new Font(ShajraRenderer.GetUrduFontFamily(), 12f); } catch { }
        // Setting SuppressKeyPress keeps the Enter key from being passed on to the text box after
        // the name is added.
        txtName.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter) { AddCurrent(); e.SuppressKeyPress = true; } };

        btnAdd = new Button { Text = "شامل کریں", Dock = DockStyle.Left, Width = 90 };
        btnAdd.Click += (s, e) => AddCurrent();
        entryPanel.Controls.Add(txtName);
        entryPanel.Controls.Add(btnAdd);

        var nameFrame = new Panel { Dock = DockStyle.Fill };
        lstNames = new ListBox
        {
            Dock = DockStyle.Fill, RightToLeft = RightToLeft.Yes,
            Font = new Font("Arial", 11f)
        };
        try { lstNames.Font = new Font(ShajraRenderer.GetUrduFontFamily(), 11f); } catch { }

        btnRemove = new Button { Text = "حذف کریں", Dock = DockStyle.Left, Width = 90 };
        btnRemove.Click += (s, e) => RemoveSelected();

        nameFrame.Controls.Add(lstNames);
        nameFrame.Controls.Add(btnRemove);

        // Docked controls are laid out from the last added to the first, so the title sits topmost
        // and the entry row sits below it. The fill frame, added first, takes the remaining
        // height. The same order in each panel places the button at the left edge before its fill
        // control.
        Controls.Add(nameFrame);
        Controls.Add(entryPanel);
        Controls.Add(lblTitle);
    }

    private void AddCurrent()
    {
        string txt = txtName.Text.Trim();
        // Input that is empty or only whitespace is ignored: the box keeps its text and no event
        // fires.
        if (txt.Length == 0) return;
        lstNames.Items.Add(txt);
        txtName.Clear();
        txtName.Focus();
        NamesChanged?.Invoke(this, EventArgs.Empty);
    }

    private void RemoveSelected()
    {
        if (lstNames.SelectedIndex >= 0)
        {
            lstNames.Items.RemoveAt(lstNames.SelectedIndex);
            NamesChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// The result is a new list, so changing it does not change the list box.
    /// </summary>
    public List<string> GetNames() => lstNames.Items.Cast<object>().Select(o => o.ToString()!).ToList();

    public void SetNames(IEnumerable<string> names)
    {
        lstNames.Items.Clear();
        foreach (var n in names) if (!string.IsNullOrWhiteSpace(n)) lstNames.Items.Add(n.Trim());
    }

    public void ClearAll() { lstNames.Items.Clear(); txtName.Clear(); }
}
