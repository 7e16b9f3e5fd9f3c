/*
 * Checks the rules beneath the window: the page layout drawn by ShajraRenderer.RenderPreview,
 * loading and saving of ShajraData, how MultiNameControl adds and sets names, and MainForm's
 * bookkeeping, limits and error paths. The renderer checks sample pixels at Page positions by row
 * and column. The file checks write raw JSON to new temp files and load it back.
 */
using System.Text;
using Xunit;

namespace ShajraWirasat.Tests;

/// <summary>The page's rows, drawn by ShajraRenderer.RenderPreview at 150 dpi.</summary>
public class RendererTests
{
    /// <summary>
    /// Always renders with the default Urdu family, so only the data changes between checks.
    /// </summary>
    private static Bitmap Render(ShajraData data) => ShajraRenderer.RenderPreview(data, ShajraRenderer.GetUrduFontFamily());

    [Fact]
    public void MoreThanSevenNames_ShrinkTheBoxes_AndLinesLeaveFromTheirCentres()
    {
        var data = new ShajraData
        {
            Beta = Enumerable.Range(1, 9).Select(i => "بیٹا " + i).ToList(), FautBeta = { "اکرم" },
            FautGroups = { new FautOffspring { ParentName = "اکرم", Sons = { "ساجد" } } }
        };
        using var page = Render(data);
        // Nine sons and one deceased son make ten names in row 2, so the boxes are sized by
        // Page.Cell(10); the sample point is the vertical middle of that smaller box.
        float middle = Page.Top(2) + Page.Cell(10) / 2;
        Assert.True(Ui.Ink(page, Page.Left(0, 10), middle));
        // The first box position at normal size is blank at that height, which shows that the
        // boxes shrank.
        Assert.False(Ui.Ink(page, Page.Left(0), middle));
        // The deceased son is the leftmost of ten; his line to row 4 drops from his box's centre.
        Assert.True(Ui.Ink(page, Page.Left(9, 10) + Page.Cell(10) / 2, Page.Top(2) + Page.Cell(10) + 2));
    }

    [Fact]
    public void FirstNamedRow_GetsNoLineFromAbove()
    {
        // With no Dada, row 1 is the first named row.
        using var page = Render(new ShajraData { Walid = "بشیر", Beta = { "علی" } });
        Assert.False(Page.Connector(page, 1, 0));
        Assert.True(Page.Connector(page, 2, 0));
    }

    [Fact]
    public void RowFour_ShowsPotaPotiOnlyWithoutGroups_AndConnectsOnlyOneGroup()
    {
        // With no group, Poti is drawn in row 4 but has nothing above to connect to.
        using (var page = Render(new ShajraData { Poti = { "پوتی" } }))
        {
            Assert.True(Page.Strokes(page, 3, 0));
            Assert.False(Page.Connector(page, 3, 0));
        }
        var oneGroup = new ShajraData
        {
            FautBeta = { "اکرم" }, Poti = { "پوتی" },
            FautGroups = { new FautOffspring { ParentName = "اکرم", Sons = { "ساجد" } } }
        };
        // Once a group exists, the first two box positions of row 4 hold no strokes.
        using (var page = Render(oneGroup))
            Assert.False(Page.Strokes(page, 3, 0) || Page.Strokes(page, 3, 1));
        oneGroup.FautBeta.Add("اسلم");
        oneGroup.FautGroups.Add(new FautOffspring { ParentName = "اسلم", Sons = { "راشد" } });
        // With a second group, no connector is drawn at those positions.
        using (var page = Render(oneGroup))
            Assert.False(Page.Connector(page, 3, 0) || Page.Connector(page, 3, 1));
    }

    [Fact]
    public void Fonts_FallBackWhenUnknownOrScaledToZero()
    {
        // An unknown font name falls back to the default Urdu family.
        Assert.Equal(ShajraRenderer.GetUrduFontFamily().Name, ShajraRenderer.GetFontFamily("No Such Font").Name);
        // A scale of zero still draws the boxes.
        using var page = Render(new ShajraData { FontScale = 0 });
        Assert.True(Ui.Ink(page, Page.Left(0), Page.Top(0) + 5));
    }
}

public class ShajraDataTests
{
    private static string Write(string json, bool byteOrderMark = false)
    {
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".shajra");
        // UTF8Encoding(true) writes the EF BB BF byte order mark before the text, and false writes
        // none.
        System.IO.File.WriteAllText(path, json, new UTF8Encoding(byteOrderMark));
        return path;
    }

    [Fact]
    public void Load_ResetsNullsAndNonPositiveScale()
    {
        // Null strings and lists come back empty, and a scale of 0 is reset to 1.
        var data = ShajraData.LoadFromFile(Write("{\"Dada\":null,\"Bhai\":null,\"FontScale\":0}"));
        Assert.Equal("", data.Dada);
        Assert.Empty(data.Bhai);
        Assert.Equal(1f, data.FontScale);
    }

    [Fact]
    public void SaveKeepsUrdu_WithoutByteOrderMark_AndLoadTakesEither()
    {
        // Write("") only creates an empty file to get a path.
        string path = Write("");
        new ShajraData { Dada = "محمد اقبال", Beta = { "علی" } }.SaveToFile(path);
        // 0xEF would be the first byte of a UTF-8 byte order mark, so the save writes no mark.
        Assert.NotEqual(0xEF, System.IO.File.ReadAllBytes(path)[0]);
        // The saved text is written again with a mark, to show that loading accepts that form too.
        var data = ShajraData.LoadFromFile(Write(System.IO.File.ReadAllText(path), byteOrderMark: true));
        Assert.Equal("محمد اقبال", data.Dada);
        Assert.Equal(new[] { "علی" }, data.Beta);
    }

    [Fact]
    public void Load_RejectsNullAndMalformedJson()
    {
        // JSON null yields no object, which LoadFromFile reports as InvalidDataException.
        // Truncated JSON raises JsonException or a subclass of it, hence ThrowsAny.
        Assert.Throws<InvalidDataException>(() => ShajraData.LoadFromFile(Write("null")));
        Assert.ThrowsAny<System.Text.Json.JsonException>(() => ShajraData.LoadFromFile(Write("{\"Dada\":")));
    }
}

public class MultiNameControlTests
{
    [Fact]
    public void Add_IgnoresBlankInput_KeepsDuplicates()
    {
        using var list = new MultiNameControl();
        int changed = 0;
        list.NamesChanged += (s, e) => changed++;
        // Whitespace-only input adds nothing and raises no event, while the repeated name is kept
        // twice, giving 2 events.
        Ui.Add(list, "   ");
        Ui.Add(list, "علی");
        Ui.Add(list, "علی");
        Assert.Equal(new[] { "علی", "علی" }, list.GetNames());
        Assert.Equal(2, changed);
    }

    [Fact]
    public void SetNamesAndClearAll_TrimSkipBlanks_RaiseNothing()
    {
        using var list = new MultiNameControl();
        int changed = 0;
        list.NamesChanged += (s, e) => changed++;
        // Blank and whitespace entries are dropped, and the rest are trimmed.
        list.SetNames(new[] { " احمد ", "", "  ", "علی" });
        Assert.Equal(new[] { "احمد", "علی" }, list.GetNames());
        list.ClearAll();
        Assert.Empty(list.GetNames());
        // Neither SetNames nor ClearAll raises NamesChanged.
        Assert.Equal(0, changed);
    }
}

public class MainFormRuleTests
{
    [Fact]
    public void Rebuild_KeepsNamesUnderEachDeceasedParent()
    {
        using var form = Ui.Open();
        Ui.Add(Ui.Get<MultiNameControl>(form, "mcFautBeta"), "اکرم");
        var sons = Ui.Get<Dictionary<string, MultiNameControl>>(form, "fautSonsControls");
        // Adding a deceased daughter rebuilds the offspring lists, and the son already entered
        // under اکرم must survive the rebuild.
        Ui.Add(sons["S|اکرم"], "ساجد");
        Ui.Add(Ui.Get<MultiNameControl>(form, "mcFautBeti"), "بشریٰ");
        Assert.Equal(new[] { "ساجد" }, sons["S|اکرم"].GetNames());
        // Daughters' lists are keyed D| plus the parent's name, just as the sons' lists use S|.
        Assert.True(Ui.Get<Dictionary<string, MultiNameControl>>(form, "fautDaughtersControls").ContainsKey("D|بشریٰ"));
    }

    [Fact]
    public void FontScaleAndZoom_StayInTheirRanges()
    {
        using var form = Ui.Open();
        var size = Ui.Get<Label>(form, "lblFontSize");
        var zoom = Ui.Get<Label>(form, "lblZoom");
        // Twelve presses go past each upper limit: the font size stops at 200% and the zoom at
        // 400%.
        for (int i = 0; i < 12; i++) { Ui.Press(size.Parent, "+"); Ui.Press(zoom.Parent, "+"); }
        Assert.Equal("200%", size.Text);
        Assert.Equal("400%", zoom.Text);
        // Sixteen presses go past the lower limits, 50% for the font size and 25% for the zoom.
        for (int i = 0; i < 16; i++) { Ui.Press(size.Parent, "−"); Ui.Press(zoom.Parent, "−"); }
        Assert.Equal("50%", size.Text);
        Assert.Equal("25%", zoom.Text);
    }

    [Fact]
    public void New_AsksOnlyWhenThereIsData_AndNoKeepsIt()
    {
        using var form = Ui.Open();
        // An empty form asks nothing, so no title is recorded.
        var titles = Ui.Answer(Ui.Click("No"));
        Ui.Press(form, "نیا شجرہ");
        Assert.Empty(titles);
        Ui.Add(Ui.Get<MultiNameControl>(form, "mcBeta"), "علی");
        Ui.Press(form, "نیا شجرہ");
        // With a name present, one question is asked, and answering No leaves the form as it was.
        Assert.Single(titles);
        Assert.Equal(new[] { "علی" }, Ui.Get<MultiNameControl>(form, "mcBeta").GetNames());
    }

    [Fact]
    public void Open_BadFile_ShowsErrorAndKeepsPath()
    {
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".shajra");
        // Text that is not JSON makes loading fail.
        System.IO.File.WriteAllText(path, "not json");
        using var form = Ui.Open();
        var titles = Ui.Answer(Ui.File(path), Ui.Click("OK"));
        Ui.Press(form, "محفوظ شدہ شجرہ کھولیں");
        Assert.Equal("خرابی", titles.Last());
        // The failed open leaves currentFilePath as it was, empty.
        Assert.Equal("", Ui.Get<string>(form, "currentFilePath"));
    }
}
