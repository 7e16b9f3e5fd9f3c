using System.Drawing.Printing;
using System.Reflection;
using Xunit;

// The tests create forms and answer their modal boxes, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ShajraWirasat.Tests;

/// <summary>
/// Drives MainForm as a user would: its private parts by reflection, its modal boxes from a timer.
/// </summary>
internal static class Ui
{
    private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

    public static MainForm Open()
    {
        var form = new MainForm();
        form.Show();
        Wait(100);
        return form;
    }

    public static T Get<T>(object o, string field) => (T)o.GetType().GetField(field, Any)!.GetValue(o)!;
    public static void Set(object o, string field, object value) => o.GetType().GetField(field, Any)!.SetValue(o, value);
    public static object? Call(object o, string method, params object[] args) => o.GetType().GetMethod(method, Any)!.Invoke(o, args);

    public static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(k => new[] { k }.Concat(All(k)));
    public static void Press(Control c, string text) => All(c).OfType<Button>().First(b => b.Text == text).PerformClick();

    /// <summary>Types a name into a name list and presses its add button.</summary>
    public static void Add(MultiNameControl list, string name)
    {
        Get<TextBox>(list, "txtName").Text = name;
        Press(list, "شامل کریں");
    }

    public static void Wait(int ms)
    {
        var end = DateTime.Now.AddMilliseconds(ms);
        while (DateTime.Now < end) { Application.DoEvents(); Thread.Sleep(10); }
    }

    private static System.Windows.Forms.Timer? answering;

    /// <summary>
    /// Answers the modal boxes that the next call opens, one answer each, in order; the list gets
    /// the title of each box. A box beyond the answers is closed, so a test fails and does not hang.
    /// </summary>
    public static List<string> Answer(params Action<Form>[] answers)
    {
        answering?.Dispose();
        var titles = new List<string>();
        var left = new Queue<Action<Form>>(answers);
        Form? last = null;
        answering = new System.Windows.Forms.Timer { Interval = 200 };
        answering.Tick += (s, e) =>
        {
            var top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && !(f is MainForm));
            if (top == null || top == last) return;
            last = top;
            titles.Add(top.Text);
            try { left.Dequeue()(top); }
            catch (InvalidOperationException) { top.Close(); } // no answer left, or no such button
        };
        answering.Start();
        return titles;
    }

    public static Action<Form> Click(string text) => f => Press(f, text);

    /// <summary>Types a path into a file dialog and presses its Save or Open button.</summary>
    public static Action<Form> File(string path) => f =>
    {
        All(f).Where(c => c.GetType() == typeof(ComboBox)).ElementAt(1).Text = path;
        All(f).OfType<Button>().First(b => b.Text is "Save" or "Open").PerformClick();
    };

    /// <summary>The pages the print preview dialog rendered.</summary>
    public static PreviewPageInfo[] PreviewPages(Form dialog) =>
        Get<PreviewPageInfo[]>(((PrintPreviewDialog)dialog).PrintPreviewControl, "page_infos");

    public static Bitmap Preview(MainForm form) => (Bitmap)Get<PictureBox>(form, "picPreview").Image;

    /// <summary>
    /// True where the page has a dark stroke within 0.4 mm of the point given in millimetres.
    /// </summary>
    public static bool Ink(Bitmap page, float xMm, float yMm)
    {
        float px = page.HorizontalResolution / 25.4f;
        int r = (int)Math.Ceiling(0.4f * px);
        for (int x = (int)(xMm * px) - r; x <= (int)(xMm * px) + r; x++)
            for (int y = (int)(yMm * px) - r; y <= (int)(yMm * px) + r; y++)
                if (x >= 0 && y >= 0 && x < page.Width && y < page.Height && page.GetPixel(x, y).GetBrightness() < 0.5f)
                    return true;
        return false;
    }
}

/// <summary>
/// Where ShajraRenderer puts a row's boxes on the page, in millimetres: the rows start 66 mm down,
/// seven slots or more a row across 186 mm with 3.5 mm between them, slot 0 at the right.
/// </summary>
internal static class Page
{
    public static float Cell(int names = 7) => (186f - (Math.Max(names, 7) - 1) * 3.5f) / Math.Max(names, 7);
    /// <summary>Top of a row (0 = grandparents) when the rows above it have seven slots.</summary>
    public static float Top(int row) => 66f + row * (Cell() + 8f);
    public static float Left(int slot, int names = 7) => 12f + (Math.Max(names, 7) - 1 - slot) * (Cell(names) + 3.5f);
    public static float CenterX(int slot) => Left(slot) + Cell() / 2;

    /// <summary>The line that drops onto the box from the bus 3 mm above its row.</summary>
    public static bool Connector(Bitmap page, int row, int slot) => Ui.Ink(page, CenterX(slot), Top(row) - 1.5f);
    /// <summary>The left end of the oval drawn 7 mm outside the box.</summary>
    public static bool Oval(Bitmap page, int row, int slot) => Ui.Ink(page, Left(slot) - 7f, Top(row) + Cell() / 2);
    /// <summary>The middle of the left stroke of the two drawn down from the top centre.</summary>
    public static bool Strokes(Bitmap page, int row, int slot) => Ui.Ink(page, CenterX(slot) - Cell() * 0.1f, Top(row) + 1f + Cell() * 0.15f);
}
