/*
 * Drives each job of the main window end to end: every test opens a fresh form with Ui.Open, fills
 * controls by their field names, presses buttons by their Urdu captions and reads private state
 * through Ui.Get, Ui.Call and Ui.Set. Dialogs a job raises are answered in advance with Ui.Answer,
 * and the list it returns records the titles of the dialogs met, so a test can check which prompts
 * appeared and in what order. The drawn page is checked by sampling pixels with the Page helpers
 * at row and column positions, after Ui.Wait lets the delayed preview redraw run.
 */
using System.Drawing.Printing;
using Xunit;

namespace ShajraWirasat.Tests;

/// <summary>One test a job of the program, each through MainForm as Program.Main creates it.</summary>
public class JobTests
{
    /// <summary>
    /// Each call gives a new path in the temp folder, so the file tests never share a file.
    /// </summary>
    private static string TempFile(string ext) => Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ext);
    /// <summary>
    /// The print test watches this folder for the printer's PDF output, counting the files in it
    /// before and after printing.
    /// </summary>
    private static string PdfFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");

    [Fact]
    public void Start_PassesCreditCheckAndRendersPage()
    {
        using var form = Ui.Open();
        // VerifyCredit passes on an untouched form; the credit test at the end shows it returns
        // false once the label text changes, even by one character.
        Assert.True((bool)Ui.Call(form, "VerifyCredit")!);
        Assert.Equal("Developed by Example Developer", Ui.Get<ToolStripStatusLabel>(form, "creditLabel").Text);
        Assert.Equal(430, Ui.All(form).OfType<SplitContainer>().Single().SplitterDistance); // the form fields' width
        var page = Ui.Preview(form);
        // A4 is 210 mm, about 8.268 inches, and 8.268 × 140 ≈ 1157.5, taken down to 1157 pixels.
        Assert.Equal(1157, page.Width); // A4 at 140 dpi
        Assert.True(Ui.Ink(page, Page.Left(0), Page.Top(0) + 5)); // an empty box of row 1
    }

    [Fact]
    public void LivePreview_RedrawsAfterTyping()
    {
        using var form = Ui.Open();
        var before = Ui.Preview(form);
        Ui.Get<TextBox>(form, "txtDadi").Text = "زینب";
        // Right after typing, the preview is still the same bitmap, so the redraw is delayed
        // rather than done on each keystroke. Only after the wait is there a new bitmap, with an
        // oval in the first box of row 0.
        Assert.Same(before, Ui.Preview(form));
        Ui.Wait(1000);
        Assert.NotSame(before, Ui.Preview(form));
        Assert.True(Page.Oval(Ui.Preview(form), 0, 0));
    }

    [Fact]
    public void NameList_AddsByButtonAndEnter_Removes()
    {
        using var form = Ui.Open();
        Ui.Get<TextBox>(form, "txtDada").Text = "احمد";
        var sons = Ui.Get<MultiNameControl>(form, "mcBhai");
        // Counts NamesChanged events: one for the button add, one for the Enter add and one for
        // the removal give the 3 checked below.
        int changed = 0;
        sons.NamesChanged += (s, e) => changed++;
        // The padded input is stored trimmed, as the list contents below show.
        Ui.Add(sons, "  احمد ");
        var box = Ui.Get<TextBox>(sons, "txtName");
        box.Text = "علی";
        // OnKeyDown is invoked directly with Enter, the second way to add a name besides the
        // button.
        Ui.Call(box, "OnKeyDown", new KeyEventArgs(Keys.Enter));
        Assert.Equal(new[] { "احمد", "علی" }, sons.GetNames());
        Ui.Get<ListBox>(sons, "lstNames").SelectedIndex = 0;
        Ui.Press(sons, "حذف کریں");
        Assert.Equal(new[] { "علی" }, sons.GetNames());
        Assert.Equal(3, changed);
        Ui.Wait(600);
        // txtDada was filled first, so row 2 is not the first named row and gets a connector from
        // above.
        Assert.True(Page.Connector(Ui.Preview(form), 2, 0));
    }

    [Fact]
    public void DeceasedChild_GetsOffspringListsAndRowFour()
    {
        using var form = Ui.Open();
        Ui.Add(Ui.Get<MultiNameControl>(form, "mcFautBeta"), "اکرم");
        // Adding a deceased son builds a pair of lists in pnlFautSonsKids for his sons and
        // daughters, titled with his name.
        var kids = Ui.Get<Panel>(form, "pnlFautSonsKids").Controls.Cast<MultiNameControl>().ToList();
        Assert.Equal(new[] { "اکرم کے بیٹے", "اکرم کی بیٹیاں" }, kids.Select(k => k.Title));
        Ui.Add(kids[0], "ساجد");
        // CollectFautGroups turns those lists into one FautOffspring per deceased parent, holding
        // the names entered for him.
        var group = Assert.Single((List<FautOffspring>)Ui.Call(form, "CollectFautGroups")!);
        Assert.Equal("اکرم", group.ParentName);
        Assert.Equal(new[] { "ساجد" }, group.Sons);
        Ui.Wait(600);
        // Row index 3 is the page's fourth row, where the deceased son's own children hang from
        // him.
        Assert.True(Page.Connector(Ui.Preview(form), 3, 0));
    }

    [Fact]
    public void Gender_ChangesLabelsRowTwoOrderAndOvals()
    {
        using var form = Ui.Open();
        Ui.Get<TextBox>(form, "txtDada").Text = "احمد";
        Ui.Get<TextBox>(form, "txtWalid").Text = "بشیر";
        Ui.Get<TextBox>(form, "txtWalida").Text = "نسیم";
        Ui.Get<TextBox>(form, "txtWalida2").Text = "سلمیٰ";
        Ui.Wait(600);
        var page = Ui.Preview(form); // wife, deceased, second wife: the line goes to the deceased
        Assert.True(Page.Connector(page, 1, 1) && !Page.Connector(page, 1, 0));
        // The ovals mark the two wives, at columns 0 and 2.
        Assert.True(Page.Oval(page, 1, 0) && Page.Oval(page, 1, 2));

        // Switching to female relabels the form at once, while the page needs the wait below
        // before it changes.
        Ui.Get<RadioButton>(form, "rdoFemale").Checked = true;
        Assert.Equal("مرحومہ", Ui.Get<Label>(form, "lblWalid").Text);
        Assert.Equal("متوفیہ کا بیٹا", Ui.Get<MultiNameControl>(form, "mcBhai").Title);
        Ui.Wait(600);
        page = Ui.Preview(form); // deceased, husband, second: the oval moves to the deceased
        Assert.True(Page.Connector(page, 1, 0) && !Page.Connector(page, 1, 1));
        Assert.True(Page.Oval(page, 1, 0) && !Page.Oval(page, 1, 2));
    }

    [Fact]
    public void Unmarried_HidesSpouseAndChildren_MovesSiblingsUp()
    {
        using var form = Ui.Open();
        Ui.Get<TextBox>(form, "txtDada").Text = "احمد";
        Ui.Get<TextBox>(form, "txtWalid").Text = "بشیر";
        Ui.Get<TextBox>(form, "txtWalida").Text = "نسیم";
        var siblings = Ui.Get<MultiNameControl>(form, "mcBhai");
        Ui.Add(siblings, "کامران");
        // Checking unmarried hides the spouse box and the children lists and retitles the sibling
        // list. The preview read just after it already shows the change, with no wait.
        Ui.Get<CheckBox>(form, "chkUnmarried").Checked = true;
        Assert.False(Ui.Get<TextBox>(form, "txtWalida").Visible);
        Assert.False(Ui.Get<MultiNameControl>(form, "mcBeta").Visible);
        Assert.Equal("متوفی کا بھائی", siblings.Title);
        var page = Ui.Preview(form);
        Assert.True(Page.Connector(page, 1, 1)); // the brother beside the deceased
        Assert.False(Page.Oval(page, 1, 0) || Page.Oval(page, 1, 1)); // no wife
        // No children are drawn, so row 2 has no connector.
        Assert.False(Page.Connector(page, 2, 0));
    }

    [Fact]
    public void Font_ChoiceAndScaleReachTheData()
    {
        using var form = Ui.Open();
        var fonts = Ui.Get<ComboBox>(form, "cmbFont");
        // Picks any listed font other than the current one, so the change can be seen.
        string other = fonts.Items.Cast<string>().First(n => n != Ui.Get<FontFamily>(form, "urduFont").Name);
        fonts.SelectedItem = other;
        Assert.Equal(other, Ui.Get<FontFamily>(form, "urduFont").Name);
        var size = Ui.Get<Label>(form, "lblFontSize");
        // One + raises the scale from 100% to 110%; the ↻ press after it leaves both the scale and
        // the chosen font as they were.
        Ui.Press(size.Parent, "+");
        Ui.Press(size.Parent, "↻");
        Assert.Equal("110%", size.Text);
        Assert.Equal(other, fonts.SelectedItem);
        var data = (ShajraData)Ui.Call(form, "CollectData")!;
        Assert.Equal(other, data.FontName);
        // CollectData holds the scale as a fraction, so 110% becomes 1.1, compared to three
        // decimals.
        Assert.Equal(1.1f, data.FontScale, 3);
    }

    [Fact]
    public void Zoom_InAndFit()
    {
        using var form = Ui.Open();
        var pic = Ui.Get<PictureBox>(form, "picPreview");
        var zoom = Ui.Get<Label>(form, "lblZoom");
        int width = pic.Width;
        Ui.Press(zoom.Parent, "+");
        Assert.Equal("125%", zoom.Text);
        // The picture box grows with the zoom; one pixel of slack allows for rounding the scaled
        // width.
        Assert.InRange(pic.Width, width * 1.25 - 1, width * 1.25 + 1);
        Ui.Press(zoom.Parent, "فٹ");
        Assert.Equal("100%", zoom.Text);
        Assert.Equal(width, pic.Width);
    }

    [Fact]
    public void New_AsksThenClearsFormAndPath()
    {
        using var form = Ui.Open();
        Ui.Get<TextBox>(form, "txtDada").Text = "احمد";
        // A stored path is set so the test can check that New also forgets it.
        Ui.Set(form, "currentFilePath", TempFile(".shajra"));
        // The confirmation is answered Yes, and its title is recorded.
        var titles = Ui.Answer(Ui.Click("Yes"));
        Ui.Press(form, "نیا شجرہ");
        Assert.Equal(new[] { "نیا شجرہ" }, titles);
        Assert.Equal("", Ui.Get<TextBox>(form, "txtDada").Text);
        Assert.Equal("", Ui.Get<string>(form, "currentFilePath"));
    }

    [Fact]
    public void Clear_EmptiesInputsAndLists()
    {
        using var form = Ui.Open();
        Ui.Get<TextBox>(form, "txtMohal").Text = "چک 12";
        Ui.Get<TextBox>(form, "txtWalida2").Text = "سلمیٰ";
        Ui.Add(Ui.Get<MultiNameControl>(form, "mcBeti"), "فاطمہ");
        // Female is chosen before clearing, to show that clearing also returns the gender to male.
        Ui.Get<RadioButton>(form, "rdoFemale").Checked = true;
        Ui.Press(form, "صاف کریں");
        var data = (ShajraData)Ui.Call(form, "CollectData")!;
        Assert.True(data.IsEmpty());
        Assert.Equal("", data.Walida2);
        Assert.False(data.IsFemale);
    }

    [Fact]
    public void Save_AsksForPathOnceThenOverwrites()
    {
        string path = TempFile(".shajra");
        using var form = Ui.Open();
        var dada = Ui.Get<TextBox>(form, "txtDada");
        dada.Text = "احمد";
        // The first save has no path yet, so it meets two dialogs: the file chooser and then a
        // confirmation.
        var titles = Ui.Answer(Ui.File(path), Ui.Click("OK"));
        Ui.Press(form, "محفوظ کریں");
        Assert.Equal(2, titles.Count);
        Assert.Equal("احمد", ShajraData.LoadFromFile(path).Dada);

        dada.Text = "محمود";
        // currentFilePath is now set, so the save writes straight to it and only the confirmation
        // appears, titled with the button's caption.
        titles = Ui.Answer(Ui.Click("OK"));
        Ui.Press(form, "محفوظ کریں");
        Assert.Equal(new[] { "محفوظ کریں" }, titles);
        Assert.Equal("محمود", ShajraData.LoadFromFile(path).Dada);
    }

    [Fact]
    public void Open_FillsFormAndMergesGrandchildrenIntoFirstGroup()
    {
        string path = TempFile(".shajra");
        // The file has the loose grandchild lists filled as well as a group, to check how opening
        // folds them in.
        new ShajraData
        {
            Dada = "احمد", FautBeta = { "اکرم" },
            FautGroups = { new FautOffspring { ParentName = "اکرم", Sons = { "ساجد" } } },
            Pota = { "پوتا" }, Poti = { "پوتی" }, Dota = { "نواسہ" }, Doti = { "نواسی" }
        }.SaveToFile(path);
        using var form = Ui.Open();
        Ui.Answer(Ui.File(path));
        Ui.Press(form, "محفوظ شدہ شجرہ کھولیں");
        Assert.Equal("احمد", Ui.Get<TextBox>(form, "txtDada").Text);
        Assert.Equal(path, Ui.Get<string>(form, "currentFilePath"));
        var kids = Ui.Get<Dictionary<string, MultiNameControl>>(form, "fautSonsControls");
        // Opening merges the loose grandchildren into the first deceased son's lists, which are
        // keyed S| or D| plus his name. His group's son comes first, then Pota and Dota; Poti and
        // Doti go to his daughters' list.
        Assert.Equal(new[] { "ساجد", "پوتا", "نواسہ" }, kids["S|اکرم"].GetNames());
        Assert.Equal(new[] { "پوتی", "نواسی" }, kids["D|اکرم"].GetNames());
    }

    [Fact]
    public void PrintPreview_RendersThePage()
    {
        using var form = Ui.Open();
        Ui.Get<TextBox>(form, "txtDadi").Text = "زینب";
        int pages = 0;
        bool oval = false;
        // The handler runs while the modal preview dialog is open. It records what it sees and
        // closes the dialog, so the results are asserted after Press returns.
        Ui.Answer(f =>
        {
            Ui.Wait(500);
            var shown = Ui.PreviewPages(f);
            pages = shown.Length;
            var page = new Bitmap(shown[0].Image); // drawn in hundredths of an inch
            // Setting 100 dpi makes the bitmap's resolution match those units for the Page check.
            page.SetResolution(100, 100);
            oval = Page.Oval(page, 0, 0);
            f.Close();
        });
        Ui.Press(form, "پرنٹ پری ویو");
        Assert.Equal(1, pages);
        Assert.True(oval);
    }

    [Fact]
    public void Print_SendsOnePageToThePrinter()
    {
        // Counts the PDFs already present, so a new one can be told apart.
        int before = Directory.Exists(PdfFolder) ? Directory.GetFiles(PdfFolder, "*.pdf").Length : 0;
        using var form = Ui.Open();
        var titles = Ui.Answer(Ui.Click("OK"));
        Ui.Press(form, "پرنٹ");
        Assert.Single(titles);
        // Polls up to 300 times at 100 ms, about 30 seconds, until the folder exists and holds
        // more PDFs than before.
        for (int i = 0; i < 300 && (!Directory.Exists(PdfFolder) || Directory.GetFiles(PdfFolder, "*.pdf").Length == before); i++)
            Ui.Wait(100);
        var newest = new DirectoryInfo(PdfFolder).GetFiles("*.pdf").OrderBy(f => f.LastWriteTime).Last();
        Assert.Equal(before + 1, Directory.GetFiles(PdfFolder, "*.pdf").Length);
        // A PDF file begins with the %PDF header, so its first four characters show that the
        // printer wrote a PDF.
        Assert.StartsWith("%PDF", System.IO.File.ReadAllText(newest.FullName).Substring(0, 4));
    }

    [Fact]
    public void ExportPdf_AsksForFileThenReportsTheMissingWindowsPrinter()
    {
        using var form = Ui.Open();
        var titles = Ui.Answer(Ui.File(TempFile(".pdf")), Ui.Click("OK"));
        Ui.Press(form, "پی ڈی ایف بنائیں");
        // After the path is chosen, the job reports an error in a dialog titled خرابی instead of
        // producing the file.
        Assert.Equal(new[] { "پی ڈی ایف کہاں محفوظ کریں", "خرابی" }, titles);
    }

    [Fact]
    public void Exit_ClosesTheWindow()
    {
        // There is no using here, because the exit button must already have disposed the form,
        // which the assertion checks.
        var form = Ui.Open();
        Ui.Press(form, "خروج");
        Assert.True(form.IsDisposed);
    }

    [Fact]
    public void CreditCheck_FailsOnChangedText_AndPrintRefuses()
    {
        using var form = Ui.Open();
        var credit = Ui.Get<ToolStripStatusLabel>(form, "creditLabel");
        // Same length with one character changed still fails, so VerifyCredit compares more than
        // the length.
        credit.Text = "Developed by Example Develop3r"; // same length
        Assert.False((bool)Ui.Call(form, "VerifyCredit")!);
        credit.Text = "Developed by someone";
        Assert.False((bool)Ui.Call(form, "VerifyCredit")!);
        int printed = 0;
        // Counts PrintPage events to prove that printing never starts.
        Ui.Get<PrintDocument>(form, "printDoc").PrintPage += (s, e) => printed++;
        var titles = Ui.Answer(Ui.Click("OK"), Ui.Click("OK"));
        Ui.Press(form, "پرنٹ");
        // Print is refused with a dialog titled تحفظ, and no page is printed.
        Assert.Equal("تحفظ", titles.Last());
        Assert.Equal(0, printed);
    }
}
