/*
 * Places parts over the StockCutter profile by filling its lowest run, trying many option settings
 * and keeping a result only when it comes out below the sheet height. For each setting,
 * BuildLayout repeatedly fills the lowest run with a chosen part or levels it. ImproveByRotation
 * then lays the highest-ending part on its side while that does not raise the extent, and
 * RunWithMode applies the result if it fits. PlaceParts runs twelve settings, then twelve more
 * with allowMirror off when widths are not uniform and there are at most 200 parts.
 */
using System.Runtime.InteropServices;

[ComVisible(false)]
public sealed class ScheduleBuilder : StockCutter
{
  /// <summary>
  /// Chooses a part for a run of length runLength from unplaced parts at or after changeMarker. A
  /// part too wide for the run is usable only rotated: an exact height match to the run
  /// (allowMirror) or to the end bound (otherwise) wins at once. A rotatable part shorter than the
  /// run becomes the candidate if it is the tallest seen, with earlier parts winning ties. The
  /// first part that fits by width is taken unless a candidate exists and the width is not exact;
  /// then the flags decide. SelectSegment gets the final say.
  /// </summary>
  protected override bool IsSegmentAllowed(int runLength)
  {
    int chosen = -1;
    int rotatedCandidate = -1;
    int candidateHeight = -1;
    bool rotate = false;
    for (int index = this.changeMarker; index < this.nestParts.Length; ++index)
    {
      NestPart part = this.nestParts[index];
      if (part.Placed)
        continue;
      if (part.Width > runLength)
      {
        if (part.CanRotate())
        {
          if (this.allowMirror && part.Height == runLength || !this.allowMirror && part.Height == this.GetEndBound())
          {
            chosen = index;
            rotate = true;
            break;
          }
          if (part.Height < runLength)
          {
            if (rotatedCandidate != -1)
            {
              if (candidateHeight < part.Height)
                rotatedCandidate = index;
            }
            else
              rotatedCandidate = index;
            candidateHeight = this.nestParts[rotatedCandidate].Height;
          }
        }
      }
      else
      {
        if (rotatedCandidate == -1 || part.Width == runLength)
        {
          chosen = index;
          break;
        }
        // Without isFinished, the candidate is preferred when this part is no wider than the
        // candidate's height; with isFinished, when this part's area does not exceed the
        // candidate's.
        bool preferCandidate = !this.isFinished && part.Width <= this.nestParts[rotatedCandidate].Height || this.isFinished && !(part.GetArea() > this.nestParts[rotatedCandidate].GetArea());
        // ^ binds tighter than &&, so allowRotation inverts the preference, and the rotated
        // candidate is taken only if this part can rotate.
        if (this.allowRotation ^ preferCandidate && part.CanRotate())
        {
          chosen = rotatedCandidate;
          rotate = true;
          break;
        }
        chosen = index;
        break;
      }
    }
    return this.SelectSegment(rotatedCandidate, chosen, rotate);
  }

  /// <summary>
  /// Runs until no parts remain. Each outer pass finds the lowest run, and the inner loop places
  /// parts there until minRunLength reaches 0; a refused run is levelled and forced to 0 to start a
  /// new pass.
  /// </summary>
  private void BuildLayout()
  {
    this.InitializeProfile();
    this.ResetSegments();
    while (this.RemainingCount > 0)
    {
      this.FindLowestRunCount();
      while (this.minRunLength > 0)
      {
        if (this.IsSegmentAllowed(this.minRunLength))
        {
          if (this.preferredMode != StockCutter.CutMode.None)
            this.PlaceSegmentByDirection((sbyte) this.preferredMode);
          else
            this.PlaceSegmentAtStart();
        }
        else
        {
          this.FillRunWithLowest();
          this.minRunLength = 0;
        }
      }
    }
  }

  /// <summary>
  /// Repeatedly lifts the part that ends highest and lays it down again rotated at the first run
  /// wide enough, levelling narrower runs on the way. It stops at once if no part is selected or if
  /// that part is not taller than wide, too tall for the end bound, or not rotatable. When a move
  /// raises the extent above its previous value, the loop ends and that last part's extent,
  /// position and orientation are restored.
  /// </summary>
  private void ImproveByRotation()
  {
    int scratch = 0;
    int savedExtent;
    int savedY;
    int savedX;
    do
    {
      this.FindLastSelectedEnd(ref this.lastIndex, ref this.maxExtent);
      if (this.lastIndex == -1)
        return;
      this.currentPart = this.nestParts[this.lastIndex];
      if (this.currentPart.Height <= this.currentPart.Width || this.currentPart.Height > this.GetEndBound() || !this.currentPart.CanRotate())
        return;
      this.RebuildProfile();
      savedExtent = this.maxExtent;
      savedY = this.currentPart.Y;
      savedX = this.currentPart.X;
      this.RemoveSegment(ref this.currentPart);
      // Recomputes the extent without the removed part, so the re-placement is measured against
      // the rest of the layout.
      this.FindLastSelectedEnd(ref scratch, ref this.maxExtent);
      this.currentPart.Rotate();
      while (true)
      {
        this.FindLowestRun();
        if (this.minRunLength >= this.currentPart.Width)
        {
          if (this.preferredMode != StockCutter.CutMode.None)
            this.PlaceSegmentByDirection((sbyte) this.preferredMode);
          else
            this.PlaceSegmentAtStart();
          break;
        }
        this.FillRunWithLowest();
      }
    }
    while (this.maxExtent <= savedExtent);
    this.maxExtent = savedExtent;
    this.currentPart.Y = savedY;
    this.currentPart.X = savedX;
    this.currentPart.Rotate();
  }

  private void RunWithMode(StockCutter.CutMode mode)
  {
    this.preferredMode = mode;
    this.BuildLayout();
    this.ImproveByRotation();
    // A scaled extent at or above the current sheet height is discarded.
    if (this.maxExtent * this.precisionScale >= this.GetCurrentSheet().GetHeight())
      return;
    this.ApplyResults();
  }

  /// <summary>
  /// Twelve runs: each of the three cut modes under every combination of allowRotation and
  /// isFinished.
  /// </summary>
  private void RunAllModes()
  {
    this.allowRotation = false;
    this.isFinished = false;
    this.RunWithMode(StockCutter.CutMode.None);
    this.RunWithMode(StockCutter.CutMode.Left);
    this.RunWithMode(StockCutter.CutMode.Right);
    this.isFinished = true;
    this.RunWithMode(StockCutter.CutMode.None);
    this.RunWithMode(StockCutter.CutMode.Left);
    this.RunWithMode(StockCutter.CutMode.Right);
    this.allowRotation = true;
    this.isFinished = false;
    this.RunWithMode(StockCutter.CutMode.None);
    this.RunWithMode(StockCutter.CutMode.Left);
    this.RunWithMode(StockCutter.CutMode.Right);
    this.isFinished = true;
    this.RunWithMode(StockCutter.CutMode.None);
    this.RunWithMode(StockCutter.CutMode.Left);
    this.RunWithMode(StockCutter.CutMode.Right);
  }

  protected override bool PlaceParts()
  {
    base.PlaceParts();
    // A huge starting height lets the first run that fits be applied.
    this.GetCurrentSheet().SetHeight(1E+12);
    this.allowMirror = true;
    this.RunAllModes();
    if (!this.uniformWidth && this.GetParts().GetCount() <= 200)
    {
      this.allowMirror = false;
      this.RunAllModes();
    }
    return true;
  }
}
