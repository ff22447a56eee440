/*
 * Packs parts onto stock in horizontal strips that are one sheet high, keeping for each strip the
 * layout with the largest placed area. PlaceParts may try several starting stocks and keep the one
 * with the lowest waste ratio; each try goes through TryStockSize into PackAllStrips, which
 * validates and then packs one strip after another. For each strip, PackStrip runs
 * EvaluateAllModes, which calls EvaluateMode for every cut mode and flag combination; each run
 * alternates FillStrip and RotateLastParts, and the best run is stored by StoreBestLayout.
 * ApplyBestLayout then marks the stored parts placed. stripStart, stripLimit, placedArea and
 * bestIndexes are shared across these steps, together with the base class's profile and nestParts.
 */
using System;
using System.Runtime.InteropServices;
namespace LordeMex
{
  [ComVisible(false)]
  public sealed class SheetPacker : StockCutter
  {
    /// <summary>
    /// Part indexes of the best layout found for the current strip; StoreBestLayout rebuilds it and
    /// ApplyBestLayout reads it.
    /// </summary>
    private IntList bestIndexes = new IntList();
    /// <summary>
    /// Sheet height in the integer units of nestParts, recomputed by UpdateStripHeight.
    /// </summary>
    private int stripHeight;
    /// <summary>
    /// Upper Y bound of the strip being packed, stripStart + stripHeight; IsSegmentAllowed rejects
    /// any part whose top would pass it.
    /// </summary>
    private int stripLimit;
    /// <summary>
    /// Y where the current strip begins; it moves up by stripHeight after each strip that received
    /// parts.
    /// </summary>
    private int stripStart;
    private long stripArea;
    /// <summary>
    /// Total area placed in the strip under evaluation, kept in step by OnSegmentPlaced and
    /// OnSegmentRemoved; EvaluateMode compares it across runs.
    /// </summary>
    private long placedArea;

    public SheetPacker()
    {
    }

    private void UpdateStripHeight()
    {
      // Sheet height is in real units and is divided by precisionScale to match part coordinates,
      // e.g. height 2500 with scale 0.5 gives 5000.
      this.stripHeight = (int) Math.Round(this.GetCurrentSheet().GetHeight() / this.precisionScale);
      // Casting one factor to long makes the product 64-bit, so a large height times end bound
      // does not wrap.
      this.stripArea = this.stripHeight * (long) this.GetEndBound();
    }

    private bool ValidateParts()
    {
      // stripHeight is refreshed first because every size check below compares against it.
      this.UpdateStripHeight();
      if (this.nestParts.Length <= 0)
      {
        this.ErrorMessage = "There are no parts to calculate.";
        return false;
      }
      for (int index = 0; index < this.nestParts.Length; ++index)
      {
        int width = this.nestParts[index].Width;
        int height = this.nestParts[index].Height;
        // & binds tighter than |, so a part fails when its height exceeds the strip height, or
        // when its width exceeds both the strip height and the end bound.
        if (width > this.stripHeight & width > (long) this.GetEndBound() | height > this.stripHeight)
        {
          // The name comes from the CutLine at the same index, which relies on nestParts and
          // GetParts() having the same order.
          this.ErrorMessage = string.Format("The part {0} exceeds the stock sizes.", ((CutLine) this.GetParts().GetItem(index)).GetName());
          return false;
        }
      }
      return true;
    }

    protected override bool IsCoil()
    {
      return true;
    }

    /// <summary>
    /// Picks a part for a free run of runLength at height minHeight, scanning unplaced parts that
    /// fit below stripLimit. A part too wide for the run is tried turned: an exact fit wins at
    /// once, and otherwise the tallest turned part that is still narrower than the run becomes the
    /// fallback. The first part that fits unturned ends the scan, either by itself or by yielding
    /// to the turned fallback. SelectSegment gets both candidates, where -1 means none.
    /// </summary>
    protected override bool IsSegmentAllowed(int runLength)
    {
      int bestIndex = -1;
      int fallbackIndex = -1;
      int fallbackHeight = -1;
      bool rotate = false;
      for (int index = 0; index < this.nestParts.Length; ++index)
      {
        NestPart part = this.nestParts[index];
        if (!part.Placed && this.minHeight + part.Height <= this.stripLimit)
        {
          if (part.Width > runLength)
          {
            if (part.CanRotate() && this.minHeight + part.Width <= this.stripLimit)
            {
              // Reads as (allowMirror and height equals the run) or (not allowMirror and height
              // equals the end bound).
              if (this.allowMirror && part.Height == runLength || !this.allowMirror && part.Height == this.GetEndBound())
              {
                bestIndex = index;
                rotate = true;
                break;
              }
              // Keeps the tallest candidate: with runLength 50, a part of height 30 and then one
              // of height 45 leave the fallback on the 45.
              if (part.Height < runLength)
              {
                if (fallbackIndex != -1)
                {
                  if (fallbackHeight < part.Height)
                    fallbackIndex = index;
                }
                else
                  fallbackIndex = index;
                fallbackHeight = this.nestParts[fallbackIndex].Height;
              }
            }
          }
          else
          {
            // A part matching the run exactly, or one found before any fallback exists, is taken
            // unturned.
            if (part.Width == runLength | fallbackIndex == -1)
            {
              bestIndex = index;
              break;
            }
            // Before isFinished, the part's width is compared with the fallback's height; after
            // it, the areas are compared. For example, width 40 against fallback height 45 gives
            // true.
            bool preferFallback = !this.isFinished & part.Width <= this.nestParts[fallbackIndex].Height | this.isFinished & part.GetArea() <= this.nestParts[fallbackIndex].GetArea();
            // XOR flips the choice when allowRotation is set: with allowRotation false, a true
            // preferFallback takes the turned fallback; with it true, a false preferFallback does.
            if (this.allowRotation ^ preferFallback && part.CanRotate())
            {
              bestIndex = fallbackIndex;
              rotate = true;
              break;
            }
            bestIndex = index;
            break;
          }
        }
      }
      return this.SelectSegment(fallbackIndex, bestIndex, rotate);
    }

    protected override void OnSegmentPlaced()
    {
      base.OnSegmentPlaced();
      // currentPart is the part the base class just placed, so its area is added here.
      this.placedArea += this.currentPart.GetArea();
    }

    protected override void OnSegmentRemoved()
    {
      base.OnSegmentRemoved();
      // Mirrors OnSegmentPlaced so that placedArea stays equal to the area of the parts currently
      // placed.
      this.placedArea -= this.currentPart.GetArea();
    }

    /// <summary>
    /// Fills the strip by placing parts on the lowest run until none remain or a whole-width run
    /// accepts nothing. A run that takes no part is handed to FillRunWithLowest, and minRunLength
    /// is zeroed to leave the inner loop and search again.
    /// </summary>
    private void FillStrip()
    {
      while (this.RemainingCount > 0)
      {
        bool placedAny = false;
        this.FindLowestRunCount();
        while (this.minRunLength > 0)
        {
          if (this.IsSegmentAllowed(this.minRunLength))
          {
            placedAny = true;
            // A preferred mode other than None places by direction, passing the enum's value as
            // sbyte.
            if (this.preferredMode != StockCutter.CutMode.None)
              this.PlaceSegmentByDirection((sbyte) this.preferredMode);
            else
              this.PlaceSegmentAtStart();
          }
          else
          {
            // placedAny is reset on each outer pass, so an empty full-width run with nothing
            // placed in this pass means the strip can take no more parts.
            if (!placedAny && this.minRunLength == this.GetEndBound())
              return;
            this.FillRunWithLowest();
            this.minRunLength = 0;
          }
        }
      }
    }

    /// <summary>
    /// Turns the last placed part flat when it is taller than wide, re-places it on the lowest
    /// wide-enough run, and repeats while maxExtent does not grow. Once a turn raises maxExtent,
    /// the loop stops and maxExtent, the part's position and its orientation are set back to the
    /// saved values.
    /// </summary>
    private void RotateLastParts()
    {
      int previousExtent;
      int previousY;
      int previousX;
      int nextIndex = 0;
      do
      {
        this.FindLastSelectedEnd(ref this.lastIndex, ref this.maxExtent);
        if (this.lastIndex == -1)
          return;
        this.currentPart = this.nestParts[this.lastIndex];
        // Stops when there is no gain from turning (not taller than wide), when the turned width
        // would exceed the end bound, or when the part cannot rotate.
        if (this.currentPart.Height <= this.currentPart.Width || this.currentPart.Height > this.GetEndBound() || !this.currentPart.CanRotate())
          return;
        this.RebuildProfile();
        // These values are saved before removal so the closing lines can restore them.
        previousExtent = this.maxExtent;
        previousY = this.currentPart.Y;
        previousX = this.currentPart.X;
        this.RemoveSegment(ref this.currentPart);
        // nextIndex is only a receiver here; the call refreshes maxExtent now that the part is
        // gone.
        this.FindLastSelectedEnd(ref nextIndex, ref this.maxExtent);
        this.currentPart.Rotate();
        while (true)
        {
          // Narrower runs are raised by FillRunWithLowest until a run as wide as the turned part
          // exists.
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
      while (this.maxExtent <= previousExtent);
      this.maxExtent = previousExtent;
      this.currentPart.Y = previousY;
      this.currentPart.X = previousX;
      this.currentPart.Rotate();
    }

    /// <summary>
    /// Unplaces every part at or above stripStart and adds it back to RemainingCount, so parts of
    /// earlier strips stay placed.
    /// </summary>
    private void ResetStripParts()
    {
      for (int index = 0; index < this.GetParts().GetCount(); ++index)
      {
        NestPart part = this.nestParts[index];
        if (part.Placed && part.Y >= this.stripStart)
        {
          part.Reset();
          ++this.RemainingCount;
        }
      }
    }

    /// <summary>
    /// Writes the strip's placed parts into their CutLine items in real units, with Y measured from
    /// the strip start and the current stock index as the sheet. It also records each part's index
    /// in bestIndexes.
    /// </summary>
    private void StoreBestLayout()
    {
      this.bestIndexes.SetCount(0);
      double stripOffset = this.stripStart * this.precisionScale;
      for (int index = 0; index < this.GetParts().GetCount(); ++index)
      {
        NestPart part = this.nestParts[index];
        if (part.Placed && part.Y >= this.stripStart)
        {
          CutLine cutLine = (CutLine) this.GetParts().GetItem(index);
          // First brings the CutLine back to its initial orientation; the rotation below then
          // applies only the part's own turn.
          if (this.initialStates[index] != cutLine.IsRotated())
            cutLine.Rotate();
          cutLine.SetX(part.X * this.precisionScale);
          // Example: part Y 6000, stripStart 5000, scale 0.5 gives 3000 - 2500 = 500.
          cutLine.SetY(part.Y * this.precisionScale - stripOffset);
          cutLine.SetSheetIndex(this.GetCurrentStockIndex());
          if (part.IsRotated())
            cutLine.Rotate();
          this.bestIndexes.Add(index);
          // The region key uses integer coordinates relative to the strip.
          cutLine.SetRegion(this.BuildKey(part.X, part.Y - this.stripStart, part.Width, part.Height));
        }
      }
    }

    /// <summary>
    /// Runs one packing attempt from an empty strip in the given mode. It alternates FillStrip and
    /// RotateLastParts until a round adds no area. Only a strictly larger area replaces the stored
    /// layout, so ties keep the earlier mode.
    /// </summary>
    private void EvaluateMode(StockCutter.CutMode mode, ref long bestArea)
    {
      this.preferredMode = mode;
      this.ResetProfile();
      this.ResetStripParts();
      this.placedArea = 0L;
      // Starting at -1 forces at least one round even when nothing gets placed.
      long previousArea = -1L;
      while (previousArea < this.placedArea)
      {
        previousArea = this.placedArea;
        this.FillStrip();
        this.RotateLastParts();
      }
      if (this.placedArea <= bestArea)
        return;
      bestArea = this.placedArea;
      this.StoreBestLayout();
    }

    private void ResetProfile()
    {
      // Sets a flat floor at stripStart across the columns from start bound to end bound.
      for (int index = this.GetStartBound(); index < this.GetEndBound(); ++index)
        this.profile[index] = this.stripStart;
    }

    /// <summary>
    /// The last evaluated mode leaves its own parts placed, so these are unplaced first and then
    /// only the best indexes are marked. Coordinates are not set here; they are in the CutLine
    /// items written by StoreBestLayout.
    /// </summary>
    private void ApplyBestLayout()
    {
      this.ResetStripParts();
      for (int index = 0; index < this.bestIndexes.GetCount(); ++index)
        this.nestParts[this.bestIndexes.Values[index]].Placed = true;
      this.RemainingCount -= this.bestIndexes.GetCount();
    }

    /// <summary>
    /// Twelve runs: None, Left and Right for each pair of allowRotation and isFinished
    /// (false/false, false/true, true/false, true/true). bestArea carries across all of them.
    /// </summary>
    private void EvaluateAllModes(ref long bestArea)
    {
      this.allowRotation = false;
      this.isFinished = false;
      this.EvaluateMode(StockCutter.CutMode.None, ref bestArea);
      this.EvaluateMode(StockCutter.CutMode.Left, ref bestArea);
      this.EvaluateMode(StockCutter.CutMode.Right, ref bestArea);
      this.isFinished = true;
      this.EvaluateMode(StockCutter.CutMode.None, ref bestArea);
      this.EvaluateMode(StockCutter.CutMode.Left, ref bestArea);
      this.EvaluateMode(StockCutter.CutMode.Right, ref bestArea);
      this.allowRotation = true;
      this.isFinished = false;
      this.EvaluateMode(StockCutter.CutMode.None, ref bestArea);
      this.EvaluateMode(StockCutter.CutMode.Left, ref bestArea);
      this.EvaluateMode(StockCutter.CutMode.Right, ref bestArea);
      this.isFinished = true;
      this.EvaluateMode(StockCutter.CutMode.None, ref bestArea);
      this.EvaluateMode(StockCutter.CutMode.Left, ref bestArea);
      this.EvaluateMode(StockCutter.CutMode.Right, ref bestArea);
    }

    private void PackStrip()
    {
      int partsBefore = this.RemainingCount;
      // Starting at 0 means a strip where nothing fits stores no layout, leaving bestIndexes
      // empty.
      long bestArea = 0;
      this.bestIndexes.SetCount(0);
      this.allowMirror = true;
      this.EvaluateAllModes(ref bestArea);
      // A second, non-mirror pass runs only when part widths differ and there are at most 200
      // parts.
      if (!this.uniformWidth && this.GetParts().GetCount() <= 200)
      {
        this.allowMirror = false;
        this.EvaluateAllModes(ref bestArea);
      }
      this.ApplyBestLayout();
      // The sheet's CanRotate flag is set only when this strip placed at least one part;
      // PackAllStrips reads it to decide whether to label the sheet and advance.
      this.GetCurrentSheet().SetCanRotate(partsBefore > this.RemainingCount);
    }

    /// <summary>
    /// Validates the parts, resets counters and the profile, selects stock StepCount, then packs
    /// strips until every part is placed. A strip that received parts labels its sheet and moves
    /// stripStart up. When TryNextStock fails, the method succeeds if all parts are placed or the
    /// minimum width is not enforced, and otherwise fails with an error.
    /// </summary>
    private bool PackAllStrips()
    {
      base.PlaceParts();
      if (!this.ValidateParts())
        return false;
      this.SelectedIndex = 0;
      this.stripStart = 0;
      this.stripLimit = 0;
      this.RemainingCount = this.nestParts.Length;
      this.InitializeProfile();
      this.SelectStock(this.StepCount);
      while (this.RemainingCount > 0)
      {
        // Recomputed on each pass so stripLimit follows whichever sheet is current.
        this.UpdateStripHeight();
        this.stripLimit = this.stripStart + this.stripHeight;
        this.PackStrip();
        if (this.GetCurrentSheet().GetCanRotate())
        {
          this.GetCurrentSheet().SetLabel(this.BuildIdSequence(this.GetCurrentStockIndex()));
          this.GetCurrentSheet().SetTotalLength(this.SumLengthAtLevel(this.GetCurrentStockIndex()));
          ++this.SelectedIndex;
          this.stripStart += this.stripHeight;
        }
        if (!this.TryNextStock())
        {
          if (this.RemainingCount <= 0 || !this.IsMinWidthEnforced())
            break;
          this.ErrorMessage = "Could not place all parts";
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Packs starting from stock stockIndex in up to two ways: with parts turned by RotateParts
    /// (nesting) and as they stand (cutting). RotateParts is called around the nesting run to turn
    /// the parts and then turn them back. When both runs succeed, the saved nesting state is
    /// restored if its saved index is below the cutting run's selected index. If only the nesting
    /// run succeeded, its state is restored.
    /// </summary>
    protected bool TryStockSize(int stockIndex)
    {
      bool packed = false;
      // Unless SaveState changes it, this large value keeps the comparison below false.
      this.SavedSelectedIndex = 2000000000;
      this.StepCount = stockIndex;
      if (this.IsNestingEnabled())
      {
        this.RotateParts();
        base.PlaceParts();
        if (this.PackAllStrips())
          packed = true;
        this.RotateParts();
        if (packed && this.IsCuttingEnabled())
        {
          // The placed flags go onto the parts first, so RestoreState brings them back.
          this.ApplySegmentSelection();
          this.SaveState();
        }
      }
      if (this.IsCuttingEnabled())
      {
        base.PlaceParts();
        if (this.PackAllStrips())
        {
          packed = true;
          if ((double) this.SavedSelectedIndex < this.GetSelectedIndex())
            this.RestoreState();
        }
        else if (packed)
          this.RestoreState();
      }
      return packed;
    }

    /// <summary>
    /// Marks every stock and collects strip breaks. It searches over starting stocks only when
    /// there is more than one stock, the stock count times the end bound is below 10,000,000 (e.g.
    /// 3 × 4000 = 12000 passes), and there is more than one break; otherwise it makes one try from
    /// stock 0. Each try that succeeds without leaving more parts than the last accepted try is
    /// scored by waste ratio.
    /// </summary>
    protected override bool PlaceParts()
    {
      bool found = false;
      int bestIndex = -1;
      // A very large start, so the first real ratio wins.
      double bestWaste = 1E+10;
      this.GetStocks().SetItemsFlag(true);
      this.TryResizeBuffer();
      IntList breaks = this.CollectStripBreaks();
      // Starts at the total part count so the first successful try passes the check.
      int remainingBefore = this.GetParts().GetCount();
      if (this.GetStocks().GetCount() > 1 && this.GetStocks().GetCount() * (long) this.GetEndBound() < 10000000L && breaks.GetCount() > 1)
      {
        int stockIndex = 0;
        while (stockIndex < this.GetStocks().GetCount())
        {
          if (this.TryStockSize(stockIndex) && this.RemainingCount <= remainingBefore)
          {
            this.ComputeWaste();
            if (this.GetWasteRatio() < bestWaste)
            {
              bestIndex = stockIndex;
              bestWaste = this.GetWasteRatio();
              found = true;
            }
            remainingBefore = this.RemainingCount;
          }
          if (!this.TryFindNextPosition(ref stockIndex, breaks))
            break;
        }
        // Rerunning the best index makes its layout the final state, since every try rewrites the
        // parts.
        if (found)
          this.TryStockSize(bestIndex);
      }
      else
        found = this.TryStockSize(0);
      return found;
    }
  }
}
