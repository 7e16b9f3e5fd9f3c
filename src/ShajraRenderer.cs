/*
 * Draws a one-page A4 family-tree form (Patwari Form III-B) onto any GDI+ surface, in millimetres,
 * from the names in a ShajraData. DrawScaled stacks a centred header, a meta line, four rows of
 * square name boxes with connector lines, and a signature and seal footer, moving one running y
 * cursor down the page. The box rows are built from the data as trimmed, de-duplicated name lists,
 * and each name is then matched against name sets to choose its strokes, its oval and its
 * connector anchor. RenderPreview wraps Draw for an in-memory A4 bitmap, and GetFontFamily picks
 * the typeface that callers pass in.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
namespace ShajraWirasat;

/// <summary>Renders Shajra-e-Nasab Form III-B using GDI+ at print-ready resolution.</summary>
public static class ShajraRenderer
{
    /// <summary>
    /// A4 page size in millimetres. These values are correct only because DrawScaled sets PageUnit
    /// to Millimeter.
    /// </summary>
    public const float PageWidth = 210f, PageHeight = 297f;
    /// <summary>
    /// Margin, gaps and row spacing in millimetres. With a 12 mm margin on each side, the usable
    /// width is 210 - 24 = 186 mm.
    /// </summary>
    private const float Margin = 12, ColGap = 3.5f, RowGap = 6f;
    /// <summary>
    /// Minimum number of boxes in each row. A row with more names gets more, narrower boxes instead
    /// of wrapping.
    /// </summary>
    private const int Columns = 7;

    /// <summary>
    /// Passes an empty name, so the lookup always skips the requested-name step and returns the
    /// first installed fallback family.
    /// </summary>
    public static FontFamily GetUrduFontFamily()
    {
        return GetFontFamily("");
    }

    /// <summary>Returns the Urdu font by name, or falls back gracefully.</summary>
    public static FontFamily GetFontFamily(string fontName)
    {
        // A blank or whitespace name goes straight to the fallback list. A non-blank name is
        // trimmed and compared without regard to case.
        if (!string.IsNullOrWhiteSpace(fontName))
        {
            try
            {
                // Any exception while listing installed families is swallowed, so the lookup falls
                // through to the fallbacks instead of failing.
                var fam = FontFamily.Families
                    .FirstOrDefault(f => f.Name.Equals(fontName.Trim(), StringComparison.OrdinalIgnoreCase));
                if (fam != null) return fam;
            }
            catch { }
        }
        // fallbacks, first one installed wins
        foreach (var name in new[] { "Jameel Noori Nastaleeq", "Urdu Typesetting", "Noto Nastaliq Urdu", "Noto Nastaliq Urdu Draft", "Arial" })
        {
            // Each fallback is tried in array order, and the first family found installed is
            // returned.
            try
            {
                var f = FontFamily.Families
                    .FirstOrDefault(ff => ff.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
                if (f != null) return f;
            }
            catch { }
        }
        // Used only when no fallback name is installed, so the method never returns null.
        return FontFamily.GenericSansSerif;
    }

    /// <summary>
    /// With DirectionRightToLeft, Near alignment means the right edge. Text that is too long for
    /// its rectangle ends in an ellipsis instead of overflowing.
    /// </summary>
    private static StringFormat RtlCenter() => new() { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center, FormatFlags = StringFormatFlags.DirectionRightToLeft, Trimming = StringTrimming.EllipsisCharacter };
    /// <summary>
    /// Right-aligned, vertically centred right-to-left text, used for labels that must sit against
    /// the right margin.
    /// </summary>
    private static StringFormat RtlRight()  => new() { Alignment = StringAlignment.Near,   LineAlignment   = StringAlignment.Center, FormatFlags = StringFormatFlags.DirectionRightToLeft, Trimming = StringTrimming.EllipsisCharacter };
    private static StringFormat LtrLeft()   => new() { Alignment = StringAlignment.Near,   LineAlignment   = StringAlignment.Center, Trimming = StringTrimming.EllipsisCharacter };

    /// <summary>
    /// Adds a name trimmed. Null, blank and exact duplicates are skipped, and the duplicate check
    /// is case-sensitive.
    /// </summary>
    private static void AddIf(List<string> list, string? name)
    {
        // Because of this check, a name that appears in two source lists takes only one box in a
        // row.
        if (!string.IsNullOrWhiteSpace(name)) { string n = name.Trim(); if (!list.Contains(n)) list.Add(n); }
    }

    /// <summary>
    /// A FontScale of zero or less is treated as 1. The scale changes only font sizes, not box or
    /// line geometry.
    /// </summary>
    public static void Draw(Graphics g, ShajraData data, FontFamily urduFont)
    {
        // For example, a FontScale of 1.2 makes the box names 14.4 pt while each box stays the
        // same size.
        float fs = data.FontScale <= 0 ? 1f : data.FontScale;
        DrawScaled(g, data, urduFont, fs);
    }

    /// <summary>
    /// Draws the whole page in a fixed order: header, meta line, box rows, then footer. Each block
    /// starts at the y left by the block before it.
    /// </summary>
    private static void DrawScaled(Graphics g, ShajraData data, FontFamily urduFont, float fs)
    {
        // Must come before any drawing, because every coordinate below is in millimetres. Font
        // sizes stay in points, so they are not affected.
        g.PageUnit = GraphicsUnit.Millimeter;
        g.Clear(Color.White);

        // Width of the content area: 186 mm.
        float tw = PageWidth-Margin-Margin;
        float left = Margin;

        using var penTh  = new Pen(Color.Black, 0.35f); // thick line
        using var penThin = new Pen(Color.Black, 0.25f); // thin line
        using var fBold = new Font(urduFont, 13f * fs, FontStyle.Bold,    GraphicsUnit.Point);
        using var fMd   = new Font(urduFont, 12f * fs, FontStyle.Regular, GraphicsUnit.Point);
        using var fReg  = new Font(urduFont, 10f * fs, FontStyle.Regular, GraphicsUnit.Point);
        using var fSm   = new Font(urduFont, 9f  * fs, FontStyle.Regular, GraphicsUnit.Point);
        using var sfC   = RtlCenter();
        using var sfR   = RtlRight();
        using var sfL   = LtrLeft();

        // The running vertical cursor. Every block below advances it by a fixed height.
        float y = 10f;

        // ---- Header (centred, RTL) ----
        g.DrawString("دیہی مرکز مال", fBold, Brushes.Black, new RectangleF(left, y, tw, 8), sfC); y += 9f;
        using (var fTitle = new Font(urduFont, 15f * fs, FontStyle.Bold, GraphicsUnit.Point))
            g.DrawString("بورڈ آف ریونیو پنجاب", fTitle, Brushes.Black, new RectangleF(left, y, tw, 9), sfC);
        y += 10f;
        g.DrawString("مورخہ: " + data.Dated, fReg, Brushes.Black, new RectangleF(left, y, tw, 6), sfC); y += 8f;
        // A 70 mm rectangle from x = 128 to 198, right-aligned, so this label hugs the right
        // margin.
        g.DrawString("پٹواری فارم نمبر III-B", fBold, Brushes.Black, new RectangleF(PageWidth - Margin - 70, y - 1, 70, 8), sfR); y += 9f;
        // Double rule 1.4 mm apart under the header.
        g.DrawLine(penTh, left, y, left + tw, y);
        g.DrawLine(penTh, left, y + 1.4f, left + tw, y + 1.4f);
        y += 5;

        // ---- Family meta ----
        using var fMeta = new Font(urduFont, 11f * fs, FontStyle.Regular, GraphicsUnit.Point);
        // ShajraNasb goes in the right 85 mm (x 113 to 198), and Mohal is centred in an 85 mm
        // block starting 8 mm in from the left.
        g.DrawString("شجرہ نسب: " + data.ShajraNasb, fMeta, Brushes.Black, new RectangleF(left + tw - 85, y, 85, 7), sfR);
        g.DrawString("محال: "     + data.Mohal,      fMeta, Brushes.Black, new RectangleF(left + 8,        y, 85, 7), sfC);
        y += 9;
        g.DrawLine(penThin, left, y, left + tw, y);
        y += 6;

        // Trimmed name sets used only for lookups when boxes are decorated. Every box with an
        // equal name gets the same marks, whichever row it is in.
        var behenNames = new HashSet<string>(data.Behen.Where(n => !string.IsNullOrWhiteSpace(n)).Select(n => n.Trim()));
        var betiNames = new HashSet<string>(data.Beti.Where(n => !string.IsNullOrWhiteSpace(n)).Select(n => n.Trim()));
        var potiNames = new HashSet<string>(data.Poti.Where(n => !string.IsNullOrWhiteSpace(n)).Select(n => n.Trim()));
        // Boxes marked with two strokes from the top centre: sisters, daughters, granddaughters
        var femaleKinNames = new HashSet<string>(behenNames);
        // Names from Behen, Beti, Poti, FautBeti and every FautGroup's Daughters get the two top
        // strokes.
        femaleKinNames.UnionWith(betiNames);
        femaleKinNames.UnionWith(potiNames);
        // FautBeti and each group's Daughters may be null here.
        foreach (var n in data.FautBeti ?? new List<string>()) { if (!string.IsNullOrWhiteSpace(n)) femaleKinNames.Add(n.Trim()); }
        if (data.FautGroups != null) foreach (var fg in data.FautGroups) foreach (var n in fg.Daughters ?? new List<string>()) { if (!string.IsNullOrWhiteSpace(n)) femaleKinNames.Add(n.Trim()); }
        // FautBeta + FautBeti: preferred box for the connector leading to the next row
        var fautMemberNames = new HashSet<string>(data.FautBeta.Where(n => !string.IsNullOrWhiteSpace(n)).Select(n => n.Trim()));
        // A box whose name is in this set becomes the anchor for the connector that drops to the
        // next row.
        fautMemberNames.UnionWith(data.FautBeti.Where(n => !string.IsNullOrWhiteSpace(n)).Select(n => n.Trim()));
        // Parent boxes drawn with an oval outline
        var femaleParentNames = new HashSet<string>();
        // Sets which names get an oval. Dadi always qualifies, and the rest depends on IsFemale.
        if (!string.IsNullOrWhiteSpace(data.Dadi)) femaleParentNames.Add(data.Dadi.Trim());
        // When IsFemale is false, Walida and Walida2 get ovals; otherwise only Walid does.
        if (!data.IsFemale) {
            if (!string.IsNullOrWhiteSpace(data.Walida)) femaleParentNames.Add(data.Walida.Trim());
            if (!string.IsNullOrWhiteSpace(data.Walida2)) femaleParentNames.Add(data.Walida2.Trim());
        } else {
            if (!string.IsNullOrWhiteSpace(data.Walid)) femaleParentNames.Add(data.Walid.Trim());
        }
        // Dadi, Walida and second Walida: not used as connector targets
        var parentLineageNames = new HashSet<string>();
        // Names excluded from connector endpoints and from the drop anchor, unless a row contains
        // nothing else.
        if (!string.IsNullOrWhiteSpace(data.Dadi)) parentLineageNames.Add(data.Dadi.Trim());
        if (!string.IsNullOrWhiteSpace(data.Walida)) parentLineageNames.Add(data.Walida.Trim());
        if (!string.IsNullOrWhiteSpace(data.Walida2)) parentLineageNames.Add(data.Walida2.Trim());

        // ================================================================
        // Column table
        // ================================================================
        var rows = new List<List<string>>();

        // Row 1 — Grandparents
        var r1 = new List<string>(); AddIf(r1, data.Dadi); AddIf(r1, data.Dada); rows.Add(r1);

        // Row 2 — Parents (order depends on marital status and gender of the deceased)
        var r2 = new List<string>();
        // When IsUnmarried, the siblings share row 2 with Walid, and row 3 then holds only
        // children.
        if (data.IsUnmarried)
        {
            AddIf(r2, data.Walid);
            foreach (var n in data.Bhai)  AddIf(r2, n);
            foreach (var n in data.Behen) AddIf(r2, n);
        }
        else if (data.IsFemale)
        {
            // Index 0 is drawn in the rightmost box, so this order reads right to left on the
            // page.
            AddIf(r2, data.Walid);  AddIf(r2, data.Walida);  AddIf(r2, data.Walida2);
        }
        else
        {
            // For a male, Walida takes the rightmost box, ahead of Walid.
            AddIf(r2, data.Walida);  AddIf(r2, data.Walid);  AddIf(r2, data.Walida2);
        }
        rows.Add(r2);

        // Row 3 — Siblings (when married) + deceased's direct children
        var r3 = new List<string>();
        // Siblings move to row 3 only when the person is married. Row 3 is then siblings first,
        // followed by sons, FautBeta, Beti and FautBeti.
        if (!data.IsUnmarried)
        {
            foreach (var n in data.Bhai)  AddIf(r3, n);
            foreach (var n in data.Behen) AddIf(r3, n);
        }
        // When IsUnmarried is false, a sibling with the same name as a child is added only once,
        // in the sibling position.
        foreach (var n in data.Beta)    AddIf(r3, n);
        foreach (var n in data.FautBeta) AddIf(r3, n);
        foreach (var n in data.Beti)    AddIf(r3, n);
        foreach (var n in data.FautBeti) AddIf(r3, n);
        rows.Add(r3);

        // Row 4 — Grandchildren
        var r4 = new List<string>();
        // Children of each deceased child, grouped by parent
        var fautFamilies = new List<Tuple<string, List<string>>>();
        // Groups with a blank ParentName, or with no non-blank sons or daughters, are dropped.
        // Each kept family holds its sons followed by its daughters.
        if (data.FautGroups != null)
            foreach (var fg in data.FautGroups)
                if (!string.IsNullOrWhiteSpace(fg.ParentName))
                {
                    var familyChildren = new List<string>();
                    foreach (var n in fg.Sons ?? new List<string>()) AddIf(familyChildren, n);
                    foreach (var n in fg.Daughters ?? new List<string>()) AddIf(familyChildren, n);
                    // The parent name is trimmed so it can match the trimmed box names in row 3.
                    if (familyChildren.Count > 0)
                        fautFamilies.Add(Tuple.Create(fg.ParentName.Trim(), familyChildren));
                }
        foreach (var fc in fautFamilies)
            foreach (var n in fc.Item2) AddIf(r4, n);

        // Pota, Poti, Dota and Doti fill row 4 only when no FautGroup family was kept. Otherwise
        // row 4 shows only those families' children.
        if (fautFamilies.Count == 0)
        {
            foreach (var n in data.Pota) AddIf(r4, n);
            foreach (var n in data.Poti) AddIf(r4, n);
            foreach (var n in data.Dota) AddIf(r4, n);
            foreach (var n in data.Doti) AddIf(r4, n);
        }
        rows.Add(r4);

        // ================================================================
        // Draw
        // ================================================================
        float bottomCenterX = 0f, bottomCenterY = 0f;
        bool firstRow = true;

        List<string>? aboveNames = null;
        List<RectangleF>? aboveRects = null;

        // The connectors for each row use state left by the last row that had names:
        // bottomCenterX/Y, aboveNames and aboveRects.
        foreach (var row in rows)
        {
            // At least 7 boxes are drawn, even for an empty row. Empty boxes are outlined but
            // never listed in drawn.
            int total = Math.Max(row.Count, Columns);
            // With 7 boxes: (186 - 6 × 3.5) / 7 ≈ 23.57 mm wide. With 9 names: (186 - 28) / 9 ≈
            // 17.56 mm. Boxes are square because rh = cw.
            float cw = (tw - (total - 1) * ColGap) / total;
            float rh = cw;
            float rowY = y;

            var drawn = new List<RectangleF>();  // boxes that were actually drawn (non-empty)
            var drawnNames = new List<string>();
            Dictionary<int, string>? displayMap = null;
            for (int i = 0; i < total; i++)
            {
                // Index 0 goes on the right: at 7 boxes, x = 12 + 6 × 27.07 ≈ 174.4, so its right
                // edge meets 198 mm.
                float x = left + (total - 1 - i) * (cw + ColGap);
                var rect = new RectangleF(x, y, cw, rh);
                // The outline is drawn before the text and marks, so those are drawn over it.
                g.DrawRectangle(penTh, rect.X, rect.Y, rect.Width, rect.Height);

                string? name = null;
                if (displayMap != null) displayMap.TryGetValue(i, out name);
                else if (i < row.Count) name = row[i];
                // Only named boxes are recorded in drawn and drawnNames, keeping the two lists
                // index-aligned for later lookups.
                if (!string.IsNullOrEmpty(name))
                {
                    g.DrawString(name, fMd, Brushes.Black, rect, sfC);

                    // Two strokes from the top centre
                    if (femaleKinNames.Contains(name))
                    {
                        // Two lines fan out from 2 mm below the top centre down to 30% of the
                        // height, each 20% of the width to one side. In a 23.57 mm box they end
                        // about 7.07 mm down and 4.71 mm off centre.
                        float strokeX=rect.X+rect.Width/2, strokeTop=rect.Y+2f;
                        float strokeBottom=rect.Y+rect.Height*0.30f;
                        float strokeSpread=rect.Width*0.20f;
                        g.DrawLine(penTh, strokeX, strokeTop, strokeX - strokeSpread, strokeBottom);
                        g.DrawLine(penTh, strokeX, strokeTop, strokeX + strokeSpread, strokeBottom);
                    }

                    // Oval around the parent box
                    if (femaleParentNames.Contains(name))
                    {
                        // The oval reaches 7 mm beyond the left and right sides. Its curve
                        // controls sit 4.5 mm beyond the top and bottom.
                        float cxd=7f, cyd=4.5f;
                        float dx1=rect.X-cxd, dx2=rect.X+rect.Width+cxd;
                        float dcy=rect.Y+rect.Height/2;
                        float dcrv1=rect.Y-cyd, dcrv2=rect.Y+rect.Height+cyd;
                        using var p=new GraphicsPath();
                        // A cubic Bezier's midpoint lies 3/4 of the way toward its control height.
                        // In a 23.57 mm box, the curve peaks only about 0.4 mm beyond the box's
                        // top and bottom edges.
                        p.AddBezier(dx1,dcy, dx1+(dx2-dx1)*0.25f, dcrv1, dx1+(dx2-dx1)*0.75f, dcrv1, dx2,dcy);
                        p.AddBezier(dx2,dcy, dx1+(dx2-dx1)*0.75f, dcrv2, dx1+(dx2-dx1)*0.25f, dcrv2, dx1,dcy);
                        g.DrawPath(penTh, p);
                    }

                    // Rectangles are recorded in drawing order, which runs right to left.
                    // Connectors later use the first and last entries as the horizontal span.
                    drawn.Add(rect);
                    drawnNames.Add(name);
                }
            }
            // rowBottom is the bottom edge of the boxes. With the y += 2 at the end of the loop,
            // the next row starts 8 mm below it.
            y += rh + 6; float rowBottom = y - 6;

            // Row 4 gets connectors only when there is exactly one FautGroup family. With none, or
            // with several, it has no lines from above.
            bool skipConnectors = ReferenceEquals(row, r4) && fautFamilies.Count != 1;
            // A row with no names draws no connectors and does not change the anchor, so the next
            // named row connects to the last named row above it.
            if (!firstRow && drawn.Count > 0 && !skipConnectors)
            {
                // The horizontal bus runs 3 mm above this row's boxes, in the gap between rows.
                float rowTop = rowY - 3;
                // Given the check above, this branch runs only with exactly one family, which
                // links its parent box in row 3 to its children in row 4.
                if (ReferenceEquals(row, r4) && fautFamilies.Count > 0 && aboveRects != null)
                {
                    // Map names of the row above and of this row to their boxes
                    var aboveByName = new Dictionary<string, RectangleF>();
                    // The first box wins for a repeated name, so a later duplicate never becomes
                    // the connector target.
                    for (int i = 0; i < aboveNames!.Count && i < aboveRects.Count; i++)
                        if (!aboveByName.ContainsKey(aboveNames[i]))
                            aboveByName[aboveNames[i]] = aboveRects[i];
                    var rowByName = new Dictionary<string, RectangleF>();
                    for (int i = 0; i < drawnNames.Count && i < drawn.Count; i++)
                        if (!rowByName.ContainsKey(drawnNames[i]))
                            rowByName[drawnNames[i]] = drawn[i];

                    // Child connectors: vertical at parent centerX → horizontal line → verticals at each child
                    int familyIndex = 0;
                    foreach (var family in fautFamilies)
                    {
                        // A family whose parent name has no box in the row above is skipped, but
                        // familyIndex still advances so the spacing of the others stays the same.
                        if (!aboveByName.TryGetValue(family.Item1, out var parentRect)) { familyIndex++; continue; }

                        var childRects = new List<RectangleF>();
                        foreach (var n in family.Item2)
                        {
                            if (rowByName.TryGetValue(n, out var cr)) childRects.Add(cr);
                        }
                        // Also skipped when none of its children have a box in this row.
                        if (childRects.Count == 0) { familyIndex++; continue; }

                        // Each family's horizontal sits at an even fraction of the gap. With one
                        // family and adjacent rows, the 8 mm gap puts it 4 mm below the parent
                        // row.
                        float lineDistY = rowY - bottomCenterY;
                        float horizY = bottomCenterY + (familyIndex + 1) * lineDistY / (fautFamilies.Count + 1);
                        float parentLineX = parentRect.X + parentRect.Width / 2f;
                        float firstChildCX = childRects[0].X + cw / 2f;
                        float lastChildCX = childRects[childRects.Count - 1].X + cw / 2f;
                        float hLeft = Math.Min(parentLineX, Math.Min(firstChildCX, lastChildCX));
                        float hRight = Math.Max(parentLineX, Math.Max(firstChildCX, lastChildCX));

                        // The vertical starts at the parent's own centre. bottomCenterY equals the
                        // shared bottom edge of the row above, so this holds for any parent box in
                        // it.
                        g.DrawLine(penThin, parentLineX, bottomCenterY, parentLineX, horizY);
                        g.DrawLine(penThin, hLeft, horizY, hRight, horizY);
                        foreach (var cr in childRects)
                            g.DrawLine(penThin, cr.X + cw / 2f, horizY, cr.X + cw / 2f, cr.Y);
                        familyIndex++;
                    }
                }
                else
                {
                    // Row connectors: from the box above, then split above each box of this row
                    var termRects = new List<RectangleF>();
                    for (int i = 0; i < drawn.Count && i < drawnNames.Count; i++)
                    {
                        if (!parentLineageNames.Contains(drawnNames[i]))
                            termRects.Add(drawn[i]);
                    }
                    if (termRects.Count == 0) termRects.AddRange(drawn);
                    // termRects follows drawing order, so its first entry is the rightmost box.
                    // The min and max below make the bus cover the anchor and both ends in either
                    // direction.
                    float tlCX = termRects[0].X + cw / 2f;
                    float trCX = termRects[termRects.Count - 1].X + cw / 2f;
                    // Including bottomCenterX means the bus reaches the anchor's drop line even
                    // when the anchor lies outside the span of this row's boxes.
                    float tl = Math.Min(bottomCenterX, Math.Min(tlCX, trCX));
                    float tr = Math.Max(bottomCenterX, Math.Max(tlCX, trCX));
                    // Drop from the anchor box's bottom centre to the bus, then one short vertical
                    // down to the top of each target box.
                    g.DrawLine(penThin, bottomCenterX, bottomCenterY, bottomCenterX, rowTop);
                    g.DrawLine(penThin, tl, rowTop, tr, rowTop);
                    foreach (var cr in termRects)
                        g.DrawLine(penThin, cr.X + cw/2, rowTop, cr.X + cw/2, cr.Y);
                }
            }

            // Anchor for the next row: the first box named in FautBeta or FautBeti, otherwise the
            // first box not in parentLineageNames, otherwise box 0.
            if (drawn.Count > 0)
            {
                // Box the connector to the next row starts from
                int dropIdx = 0;
                bool foundFautMember = false;
                for (int di = 0; di < drawnNames.Count && di < drawn.Count; di++)
                    if (fautMemberNames.Contains(drawnNames[di])) { dropIdx = di; foundFautMember = true; break; }
                // Runs only when no FautBeta or FautBeti name was found in this row.
                if (!foundFautMember)
                    for (int di = 0; di < drawnNames.Count && di < drawn.Count; di++)
                        if (!parentLineageNames.Contains(drawnNames[di])) { dropIdx = di; break; }
                // dropIdx defaults to 0, so a row made only of lineage names still yields a valid
                // anchor.
                var dr = drawn[dropIdx];
                bottomCenterX = dr.X + cw / 2f;
                // All boxes in a row share the same bottom, so only X depends on which box is the
                // anchor.
                bottomCenterY = rowBottom;

                // Remember this row for the next row's connectors
                aboveNames = new List<string>(drawnNames);
                aboveRects = new List<RectangleF>(drawn);
                // Only a row with names counts, so the first named row gets no line from above.
                firstRow = false;
            }

            y += 2;
        }

        // ----- Footer -----
        y += 2;
        // The footer begins 2 mm below the last box row, wherever the rows ended.
        g.DrawLine(penThin, left, y, left + tw, y); y += 3;

        // Signature box (62mm × 15mm)
        float sigW = 62f;
        float sigH = 15f;
        float sigX = left;
        g.DrawRectangle(penTh, sigX, y, sigW, sigH);
        g.DrawString("دستخط / نشان انگوٹھا پتی دار دہندہ", fSm, Brushes.Black, new RectangleF(sigX, y + 1, sigW, 7), sfC);
        y += sigH + 4;

        // Seals
        float sealW = tw;
        float sealSp = 8f;
        // (186 - 16) / 3 ≈ 56.67 mm for each of the three seal boxes, with 8 mm between them.
        float sealBoxW = (sealW - 2 * sealSp) / 3f;
        float sealH = 16f;
        var sealTxt = new[] { "دستخط و مہر نمبردار دیہہ", "دستخط و مہر حلقہ پٹواری", "دستخط و مہر حلقہ گرداور" };
        for (int i = 0; i < 3; i++)
        {
            // Index 0 starts at x ≈ 141.33 (flush right), index 1 at ≈ 76.67, and index 2 at 12
            // (flush left), so the labels read right to left.
            float sx = left + (sealW - (i + 1) * sealBoxW - i * sealSp);
            g.DrawRectangle(penTh, sx, y, sealBoxW, sealH);
            g.DrawString(sealTxt[i], fReg, Brushes.Black, new RectangleF(sx, y + 1, sealBoxW, 7), sfC);
        }
        y += sealH + 2;

        // Legal footer
        using var fRule = new Font("Arial", 5, FontStyle.Bold, GraphicsUnit.Point);
        // Set in a fixed 5 pt bold font family, not the Urdu family passed in, and centred across
        // the full width.
        g.DrawString("UNDER 37-C (10), LAND REVENUE RULES, 1968", fRule, Brushes.Black, new RectangleF(left, y, tw, 5), sfC);
        y += 6;

        // Report heading (right-aligned, RTL)
        g.DrawString("رپورٹ حلقہ ریونیو آفیسر بمطابق شرعی حصص وارثان", fReg, Brushes.Black, new RectangleF(left, y, tw, 7), sfR);
        y += 9;

        // Signature line
        float sw = 50f;
        float gap = 18f;
        g.DrawLine(penTh, left, y, left + sw, y);
        // The label sits in an 18 mm left-to-right box just right of the 50 mm line. Starting it 4
        // mm above centres its 7 mm height almost on the line.
        g.DrawString("دستخط", fReg, Brushes.Black, new RectangleF(left + sw + 2, y - 4, gap, 7), sfL);
        y += 9;

        // Seal line
        g.DrawLine(penTh, left, y, left + sw, y);
        g.DrawString("مہر", fReg, Brushes.Black, new RectangleF(left + sw + 2, y - 4, gap, 7), sfL);
        y += 8;
    }

    /// <summary>Renders the page to an A4 bitmap at <paramref name="dpi"/>.</summary>
    public static Bitmap RenderPreview(ShajraData data, FontFamily urduFont, int dpi = 150)
    {
        // The inch constants are 210 mm and 297 mm divided by 25.4. At the default 150 dpi,
        // truncation gives a 1240 × 1753 px bitmap.
        int pxWidth = (int) (8.267716f * dpi);   // A4 width in px @ dpi
        int pxHeight = (int) (11.692914f * dpi);  // A4 height in px @ dpi
        // The caller owns the returned bitmap and must dispose it. Only the Graphics is disposed
        // here.
        var bmp = new Bitmap(pxWidth, pxHeight);
        // Sets the bitmap's DPI, which the Graphics uses to turn DrawScaled's millimetres into
        // pixels. Without it, a bitmap's default resolution would misplace or mis-size the page.
        bmp.SetResolution(dpi, dpi);
        using var g = Graphics.FromImage(bmp);
        g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
        // Goes through Draw, so a FontScale of zero or less is also treated as 1 here.
        Draw(g, data, urduFont);
        return bmp;
    }
}
