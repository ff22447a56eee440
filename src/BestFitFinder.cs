/*
 * Picks, among the usable parts, the one that leaves the smallest leftover along one axis at the
 * current position. Each part is tried upright and, when it may rotate, turned. The chosen index
 * and orientation go into SelectedIndex and Rotated.
 */
using System.Runtime.InteropServices;

[ComVisible(false)]
public sealed class BestFitFinder : SheetSelectorBase
{
    public bool UseWidthAxis = true;

    /// <summary>
    /// A gap of zero is an exact fit and is accepted; any other gap must be at least Kerf wide. For
    /// example, with Kerf 3 a gap of 2 is rejected and a gap of 3 is accepted.
    /// </summary>
    private bool IsAcceptableGap(int gap)
    {
        if (gap != 0)
            return gap >= this.Kerf;
        return true;
    }

    protected override bool Select()
    {
        int bestGap = int.MaxValue;
        this.SelectedIndex = -1;
        for (int index = 0; index < this.Parts.Length; ++index)
        {
            NestPart part = this.Parts[index];
            if (this.IsUsable(index))
            {
                if (part.Width <= this.PositionX && part.Height <= this.PositionY)
                {
                    if (!this.FitsWithKerf(part.Width, part.Height))
                        continue;
                    // With UseWidthAxis the gap is PositionX minus the part width; otherwise it is
                    // PositionY minus the part height. The strict < keeps the earliest part when
                    // gaps tie.
                    int gap = !this.UseWidthAxis ? this.PositionY - part.Height : this.PositionX - part.Width;
                    if (gap < bestGap && this.IsAcceptableGap(gap))
                    {
                        bestGap = gap;
                        this.SelectedIndex = index;
                        this.Rotated = false;
                    }
                }
                // The turned orientation is tried even after an upright fit, but it replaces the
                // upright choice only when its gap is strictly smaller.
                if (part.CanRotate() && part.Height <= this.PositionX && part.Width <= this.PositionY && this.FitsWithKerf(part.Height, part.Width))
                {
                    int gap = !this.UseWidthAxis ? this.PositionY - part.Width : this.PositionX - part.Height;
                    if (gap < bestGap && this.IsAcceptableGap(gap))
                    {
                        bestGap = gap;
                        this.SelectedIndex = index;
                        this.Rotated = true;
                    }
                }
            }
        }
        // When no part fits, SelectedIndex stays -1 and the result is false.
        return this.SelectedIndex >= 0;
    }
}
