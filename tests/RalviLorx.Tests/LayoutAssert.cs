using Xunit;

/// <summary>
/// Checks that placed parts lie inside their sheets and do not overlap.
/// </summary>
public static class LayoutAssert
{
    private const double Tolerance = 1E-6;

    public static void InsideWithoutOverlap(CapacityRule parts, SeriesList sheets)
    {
        for (int i = 0; i < parts.GetCount(); i++)
        {
            CutLine part = (CutLine)parts.GetItem(i);
            if (!part.IsPlaced())
            {
                continue;
            }
            RouteGroup sheet = sheets.GetItem(part.GetSheetIndex());
            Assert.True(sheet.GetCanRotate(), $"sheet {part.GetSheetIndex()} of part {i} is not marked used");
            Assert.True(part.GetX() >= -Tolerance && part.GetY() >= -Tolerance, $"part {i} starts outside its sheet");
            Assert.True(part.GetRight() <= sheet.GetWidth() + Tolerance, $"part {i} ends at {part.GetRight()} past width {sheet.GetWidth()}");
            Assert.True(part.GetBottom() <= sheet.GetHeight() + Tolerance, $"part {i} ends at {part.GetBottom()} past height {sheet.GetHeight()}");
            for (int j = i + 1; j < parts.GetCount(); j++)
            {
                CutLine other = (CutLine)parts.GetItem(j);
                if (!other.IsPlaced() || other.GetSheetIndex() != part.GetSheetIndex())
                {
                    continue;
                }
                bool apart = part.GetRight() <= other.GetX() + Tolerance || other.GetRight() <= part.GetX() + Tolerance
                    || part.GetBottom() <= other.GetY() + Tolerance || other.GetBottom() <= part.GetY() + Tolerance;
                Assert.True(apart, $"parts {i} and {j} overlap");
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
