/*
 * Geometric checks on nesting results, each failing with an xUnit assertion that names the
 * offending part, waste piece or cut. Parts and waste are read as rectangles by casting
 * CapacityRule items to CutLine, and each one's sheet is looked up in the SeriesList by its sheet
 * index. CutsSeparate reads cut segments per sheet from GuideLines instead. Every comparison uses
 * one shared tolerance, so coordinates that differ only by floating-point rounding still count as
 * touching or inside.
 */
using System;
using Xunit;

/// <summary>
/// Checks that placed parts lie inside their sheets and do not overlap.
/// </summary>
public static class LayoutAssert
{
    /// <summary>
    /// Slack is added on the permissive side of every comparison, so an edge at 100.0000001 against
    /// a bound of 100 still passes.
    /// </summary>
    private const double Tolerance = 1E-6;

    /// <summary>
    /// Placed parts lie inside their used sheets, and every two on a sheet stand at least gap apart.
    /// </summary>
    public static void InsideWithoutOverlap(CapacityRule parts, SeriesList sheets, double gap = 0)
    {
        for (int i = 0; i < parts.GetCount(); i++)
        {
            CutLine part = (CutLine)parts.GetItem(i);
            // Unplaced parts have no sheet to check, so they are skipped here and also as the
            // second member of a pair below.
            if (!part.IsPlaced())
            {
                continue;
            }
            RouteGroup sheet = sheets.GetItem(part.GetSheetIndex());
            // A sheet holding any placed part must return true from GetCanRotate, which the
            // message calls marked used.
            Assert.True(sheet.GetCanRotate(), $"sheet {part.GetSheetIndex()} of part {i} is not marked used");
            Assert.True(part.GetX() >= -Tolerance && part.GetY() >= -Tolerance, $"part {i} starts outside its sheet");
            Assert.True(part.GetRight() <= sheet.GetWidth() + Tolerance, $"part {i} ends at {part.GetRight()} past width {sheet.GetWidth()}");
            Assert.True(part.GetBottom() <= sheet.GetHeight() + Tolerance, $"part {i} ends at {part.GetBottom()} past height {sheet.GetHeight()}");
            // Starting at i + 1 visits each pair once. Two parts are apart when one lies wholly
            // left of, right of, above or below the other with at least gap between them. For
            // example, with gap 5, a part ending at x = 100 and another starting at x = 105 pass.
            for (int j = i + 1; j < parts.GetCount(); j++)
            {
                CutLine other = (CutLine)parts.GetItem(j);
                if (!other.IsPlaced() || other.GetSheetIndex() != part.GetSheetIndex())
                {
                    continue;
                }
                bool apart = part.GetRight() + gap <= other.GetX() + Tolerance || other.GetRight() + gap <= part.GetX() + Tolerance
                    || part.GetBottom() + gap <= other.GetY() + Tolerance || other.GetBottom() + gap <= part.GetY() + Tolerance;
                Assert.True(apart, $"parts {i} and {j} overlap or stand closer than {gap}");
            }
        }
    }

    /// <summary>
    /// Waste pieces lie inside their sheets and off every placed part.
    /// </summary>
    public static void WasteInsideAndFree(CapacityRule waste, CapacityRule parts, SeriesList sheets)
    {
        // Every waste piece is checked; unlike parts, there is no IsPlaced filter.
        for (int i = 0; i < waste.GetCount(); i++)
        {
            CutLine piece = (CutLine)waste.GetItem(i);
            RouteGroup sheet = sheets.GetItem(piece.GetSheetIndex());
            Assert.True(piece.GetX() >= -Tolerance && piece.GetY() >= -Tolerance && piece.GetRight() <= sheet.GetWidth() + Tolerance && piece.GetBottom() <= sheet.GetHeight() + Tolerance, $"waste {i} leaves sheet {piece.GetSheetIndex()}");
            for (int j = 0; j < parts.GetCount(); j++)
            {
                CutLine part = (CutLine)parts.GetItem(j);
                if (part.IsPlaced() && part.GetSheetIndex() == piece.GetSheetIndex())
                {
                    // No gap applies here: a waste piece may touch a part's edge but may not cover
                    // any of its area.
                    bool apart = part.GetRight() <= piece.GetX() + Tolerance || piece.GetRight() <= part.GetX() + Tolerance
                        || part.GetBottom() <= piece.GetY() + Tolerance || piece.GetBottom() <= part.GetY() + Tolerance;
                    Assert.True(apart, $"waste {i} covers part {j}");
                }
            }
        }
    }

    /// <summary>
    /// No cut runs through a part, and every two parts on a sheet have a cut between them that
    /// spans both, as guillotine cuts do.
    /// </summary>
    public static void CutsSeparate(GuideLines cuts, CapacityRule parts)
    {
        for (int i = 0; i < parts.GetCount(); i++)
        {
            CutLine a = (CutLine)parts.GetItem(i);
            int sheet = a.GetSheetIndex();
            // A sheet index past the last sheet with cuts yields no cuts. No crossing can then
            // fail, but every pair of parts on that sheet fails the separation check below.
            int count = sheet < cuts.GetSheetCount() ? cuts.GetLineCount(sheet) : 0;
            for (int c = 0; c < count; c++)
            {
                double x1, y1, x2, y2;
                cuts.GetLine(sheet, c, out x1, out y1, out x2, out y2);
                // Endpoints with equal x make a vertical cut; every other segment is treated as
                // horizontal at y1.
                bool vertical = Math.Abs(x1 - x2) < Tolerance;
                // A cut counts as crossing only if it lies strictly inside the part's interior, so
                // cuts running along a part's edge are allowed.
                bool crosses = vertical
                    ? x1 > a.GetX() + Tolerance && x1 < a.GetRight() - Tolerance && Math.Max(y1, y2) > a.GetY() + Tolerance && Math.Min(y1, y2) < a.GetBottom() - Tolerance
                    : y1 > a.GetY() + Tolerance && y1 < a.GetBottom() - Tolerance && Math.Max(x1, x2) > a.GetX() + Tolerance && Math.Min(x1, x2) < a.GetRight() - Tolerance;
                Assert.False(crosses, $"cut {c} on sheet {sheet} runs through part {i}");
            }
            for (int j = i + 1; j < parts.GetCount(); j++)
            {
                CutLine b = (CutLine)parts.GetItem(j);
                if (b.GetSheetIndex() != sheet)
                {
                    continue;
                }
                bool separated = false;
                for (int c = 0; c < count && !separated; c++)
                {
                    double x1, y1, x2, y2;
                    cuts.GetLine(sheet, c, out x1, out y1, out x2, out y2);
                    if (Math.Abs(x1 - x2) < Tolerance)
                    {
                        // The cut must fall in the gap between the two parts, and its span must
                        // cover both parts' full extent on the other axis. For example, take a
                        // from x 0 to 100 and b starting at x 100: a vertical cut at x = 100 from
                        // y 0 to 800 separates them when both parts lie within that y range.
                        bool between = (a.GetRight() <= x1 + Tolerance && x1 <= b.GetX() + Tolerance) || (b.GetRight() <= x1 + Tolerance && x1 <= a.GetX() + Tolerance);
                        separated = between && Math.Min(y1, y2) <= Math.Min(a.GetY(), b.GetY()) + Tolerance && Math.Max(y1, y2) >= Math.Max(a.GetBottom(), b.GetBottom()) - Tolerance;
                    }
                    else
                    {
                        bool between = (a.GetBottom() <= y1 + Tolerance && y1 <= b.GetY() + Tolerance) || (b.GetBottom() <= y1 + Tolerance && y1 <= a.GetY() + Tolerance);
                        separated = between && Math.Min(x1, x2) <= Math.Min(a.GetX(), b.GetX()) + Tolerance && Math.Max(x1, x2) >= Math.Max(a.GetRight(), b.GetRight()) - Tolerance;
                    }
                }
                Assert.True(separated, $"no cut on sheet {sheet} separates parts {i} and {j}");
            }
        }
    }

    public static int PlacedCount(CapacityRule parts)
    {
        int count = 0;
        for (int i = 0; i < parts.GetCount(); i++)
        {
            if (((CutLine)parts.GetItem(i)).IsPlaced())
            {
                count++;
            }
        }
        return count;
    }
}
