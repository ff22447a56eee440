/*
 * Nests parts on stock strip by strip. Each strip's height in grid rows comes from the current
 * sheet height and precisionScale, and rows of parts are placed inside it. Placed parts are
 * written back to their CutLine items in real units, relative to their strip. PlaceParts may try
 * several starting sheets and keeps the one with the lowest waste ratio. TryNestWithSheet may nest
 * twice, with parts rotated and not, and uses SaveState and RestoreState to keep the better run.
 * Tool lengths are held in real units and turned into grid steps before placement.
 */
using System;
using System.Runtime.InteropServices;

[ComVisible(false)]
public class NestingSolver : LineSolver
{
    /// <summary>
    /// Largest right edge, in grid units, among the parts placed by the last ApplyPlacements;
    /// LayoutStrip widens bestExtent with it.
    /// </summary>
    private int maxPlacedRight;
    /// <summary>
    /// Position in the sequence of eight tool lengths that HasNextCut walks through; nothing in
    /// this class resets it.
    /// </summary>
    protected int stepIndex;
    /// <summary>
    /// Height of one strip in grid rows, set by RecalculateStrip.
    /// </summary>
    protected int stripPartCount;
    /// <summary>
    /// Grid row where the current strip ends; it is stripOffset plus stripPartCount.
    /// </summary>
    protected int stripLimit;
    /// <summary>
    /// Grid row where the current strip starts. It grows by one strip height each time a strip is
    /// kept, so strips stack one after another.
    /// </summary>
    protected int stripOffset;
    protected int bestExtent;
    protected double LeadInLength;
    protected double LeadOutLength;
    protected double PierceLength;
    protected int RepeatCount;
    protected int LeadInSteps;
    protected int LeadOutSteps;
    protected int PierceSteps;
    /// <summary>
    /// Defaults to 0.5 and is only stored and read here.
    /// </summary>
    protected double ToolSpacing = 0.5;
    protected double RampLength;
    protected double OvertravelLength;
    protected double KerfOffset;
    protected double DwellTime;
    protected double RetractLength;
    protected int RampSteps;
    protected int OvertravelSteps;
    protected int KerfSteps;
    protected int DwellSteps;
    protected int RetractSteps;
    /// <summary>
    /// Sheet index on which each part was placed, by part index; ResetPartSheets fills it with -1.
    /// </summary>
    protected IntList partSheets = new IntList();

    /// <summary>
    /// The strip height in grid units is the sheet height divided by precisionScale, rounded; for
    /// example a 1220 sheet with precisionScale 10 gives 122 rows.
    /// </summary>
    protected void RecalculateStrip()
    {
        this.stripPartCount = (int) System.Math.Round(this.GetCurrentSheet().GetHeight() / this.precisionScale);
        // StripCapacity is the strip height times span, the number of grid cells in one strip.
        this.StripCapacity = this.stripPartCount * (double) this.span;
    }

    /// <summary>
    /// The strip size is recalculated before the empty check, so it is set even when validation
    /// fails.
    /// </summary>
    private bool ValidateParts()
    {
        this.RecalculateStrip();
        if (this.nestParts.Length == 0)
        {
            this.ErrorMessage = "There are no parts to calculate.";
            return false;
        }
        return true;
    }

    protected override bool IsCoil()
    {
        return true;
    }

    /// <summary>
    /// Converts a route tree from absolute grid rows to rows relative to the strip. It subtracts
    /// stripOffset from the start and end of every node, recursing into both children.
    /// </summary>
    private void ShiftNode(RouteNode node)
    {
        node.Start.Y -= this.stripOffset;
        node.End.Y -= this.stripOffset;
        if (node.GetFirstChild() != null)
            this.ShiftNode(node.GetFirstChild());
        if (node.GetSecondChild() == null)
            return;
        this.ShiftNode(node.GetSecondChild());
    }

    protected override void ApplyPlacements()
    {
        this.PlacedIndexes.SetCount(0);
        this.maxPlacedRight = 0;
        // Real-unit offset of the strip start. For example, part.Y 130, stripOffset 122 and scale
        // 10 give a line Y of 1300 − 1220 = 80.
        double offsetY = this.stripOffset * this.precisionScale;
        for (int index = 0; index < this.GetParts().GetCount(); ++index)
        {
            NestPart part = this.nestParts[index];
            // The & operator evaluates AcceptsPart for every part, placed or not.
            if (part.Placed & this.AcceptsPart(part))
            {
                if (part.GetRight() > this.maxPlacedRight)
                    this.maxPlacedRight = part.GetRight();
                CutLine line = (CutLine) this.GetParts().GetItem(index);
                // The line is first brought back to its initial rotation state, then positioned,
                // then turned again if the nest part is rotated. Its final orientation therefore
                // matches the part.
                if (this.initialStates[index] != line.IsRotated())
                    line.Rotate();
                line.SetX(part.X * this.precisionScale);
                line.SetY(part.Y * this.precisionScale - offsetY);
                line.SetSheetIndex(this.GetCurrentStockIndex());
                if (part.IsRotated())
                    line.Rotate();
                this.PlacedIndexes.Add(index);
                // The region key uses grid coordinates relative to the strip, not real units.
                string region = this.BuildKey(part.X, part.Y - this.stripOffset, part.Width, part.Height);
                line.SetRegion(region);
                this.partSheets.Set(index, line.GetSheetIndex());
            }
        }
        // Used area, waste and boundary counts are refreshed only after every part has been
        // written.
        this.UpdateUsedArea();
        this.ComputeWaste();
        this.CountUnselectedPerBoundary();
    }

    /// <summary>
    /// Records the unused band from level up to stripLimit as a waste CutLine across the full span.
    /// For example, level 100, stripLimit 122 and scale 10 give a height of 220. Without a waste
    /// list this does nothing. The name is the list count after adding, so the first piece is named
    /// "1".
    /// </summary>
    protected void AddRemainderPiece(int level)
    {
        if (this.GetWastePieces() == null)
            return;
        CutLine line = new CutLine(this.span * this.precisionScale, (this.stripLimit - level) * this.precisionScale);
        line.SetX(this.GetStartBound() * this.precisionScale);
        line.SetY((level - this.stripOffset) * this.precisionScale);
        line.SetSheetIndex(this.GetCurrentStockIndex());
        line.SetIsWaste(true);
        this.GetWastePieces().Add(line);
        line.SetName(this.GetWastePieces().GetCount().ToString());
    }

    /// <summary>
    /// With RepeatCount 0, steps is set to 0 and the result is false. Otherwise each call scales
    /// the next length, in order lead-in, lead-out, pierce, dwell, ramp, kerf offset, overtravel,
    /// retract, and returns true for those eight calls. The ninth call leaves steps as passed in
    /// and returns false.
    /// </summary>
    protected override bool HasNextCut(double scale, ref int steps)
    {
        if (this.GetRepeatCount() == 0)
        {
            steps = 0;
            return false;
        }
        if (this.stepIndex == 0)
            steps = (int) System.Math.Round(this.GetLeadInLength() * scale);
        else if (this.stepIndex == 1)
            steps = (int) System.Math.Round(this.GetLeadOutLength() * scale);
        else if (this.stepIndex == 2)
            steps = (int) System.Math.Round(this.GetPierceLength() * scale);
        else if (this.stepIndex == 3)
            steps = (int) System.Math.Round(this.GetDwellTime() * scale);
        else if (this.stepIndex == 4)
            steps = (int) System.Math.Round(this.GetRampLength() * scale);
        else if (this.stepIndex == 5)
            steps = (int) System.Math.Round(this.GetKerfOffset() * scale);
        else if (this.stepIndex == 6)
            steps = (int) System.Math.Round(this.GetOvertravelLength() * scale);
        else if (this.stepIndex == 7)
            steps = (int) System.Math.Round(this.GetRetractLength() * scale);
        ++this.stepIndex;
        return this.stepIndex <= 8;
    }

    protected override void OnBeforePlace()
    {
        base.OnBeforePlace();
        // Each length is divided by precisionScale and rounded to grid steps; for example, 25 with
        // scale 10 gives 3 (Math.Round uses banker's rounding, so 2.5 rounds to the even 2).
        this.LeadInSteps = (int) System.Math.Round(this.GetLeadInLength() / this.precisionScale);
        this.LeadOutSteps = (int) System.Math.Round(this.GetLeadOutLength() / this.precisionScale);
        this.PierceSteps = (int) System.Math.Round(this.GetPierceLength() / this.precisionScale);
        this.RampSteps = (int) System.Math.Round(this.GetRampLength() / this.precisionScale);
        this.OvertravelSteps = (int) System.Math.Round(this.GetOvertravelLength() / this.precisionScale);
        this.KerfSteps = (int) System.Math.Round(this.GetKerfOffset() / this.precisionScale);
        this.DwellSteps = (int) System.Math.Round(this.GetDwellTime() / this.precisionScale);
        this.RetractSteps = (int) System.Math.Round(this.GetRetractLength() / this.precisionScale);
        // When RetractSteps plus RampSteps is negative, RetractSteps is raised so the sum is zero.
        // For example, Ramp 5 and Retract −8 become Retract −5.
        if (this.RetractSteps + this.RampSteps >= 0)
            return;
        this.RetractSteps = -this.RampSteps;
    }

    /// <summary>
    /// Fills one strip row by row from the start bound. Each row gets a new RouteNode as the first
    /// child of the current node. After a committed row, the current node is set to a line across
    /// the bounds at the new level, and a new second child becomes current. Work stops when parts
    /// run out, no rows remain or PlaceRow fails.
    /// </summary>
    protected virtual void LayoutStrip(int remaining)
    {
        RouteNode node = base.RootNode;
        this.bestExtent = this.GetStartBound();
        int partsBefore = this.RemainingCount;
        this.InitializeArea(this.span, remaining);
        this.RowCount = 0;
        while (this.RemainingCount > 0 && remaining > 0)
        {
            this.CurrentNode = new RouteNode();
            node.SetFirstChild(this.CurrentNode);
            this.RowScore = 0.0;
            this.RowFinished = false;
            this.BaseLevel = this.profile[this.GetStartBound()];
            this.LevelLimit = this.stripLimit * 2;
            bool placed = this.PlaceRow(remaining);
            ++this.RowCount;
            if (!placed)
            {
                node.CopyFrom(this.CurrentNode);
                // The sheet's SetCanRotate flag records whether this strip placed any part.
                // RunStripNesting reads it to decide whether to keep the strip.
                this.GetCurrentSheet().SetCanRotate(partsBefore > this.RemainingCount);
                return;
            }
            this.CommitRow();
            if (this.maxPlacedRight > this.bestExtent)
                this.bestExtent = this.maxPlacedRight;
            this.RecordRowPieces(this.GetCurrentStockIndex(), this.stripOffset * this.precisionScale);
            this.RebuildProfile();
            this.CloseRow();
            this.FillProfile(this.CurrentLevel);
            // Rows left in the strip; for example, stripLimit 122 and CurrentLevel 90 leave 32.
            remaining = this.stripLimit - this.CurrentLevel;
            if (this.RemainingCount > 0 && remaining > 0)
            {
                node.Start.X = this.GetStartBound();
                node.Start.Y = this.CurrentLevel;
                node.End.X = this.GetEndBound();
                node.End.Y = this.CurrentLevel;
                node.SetSecondChild(new RouteNode());
                node = node.GetSecondChild();
            }
        }
        node.CopyFrom(this.CurrentNode);
        this.UsedLength = this.CurrentLevel;
        this.GetCurrentSheet().SetCanRotate(partsBefore > this.RemainingCount);
    }

    protected virtual void RecordStripResult()
    {
        // Labels the current sheet with its id sequence and the summed length for the current
        // stock.
        this.GetCurrentSheet().SetLabel(this.BuildIdSequence(this.GetCurrentStockIndex()));
        this.GetCurrentSheet().SetTotalLength(this.SumLengthAtLevel(this.GetCurrentStockIndex()));
    }

    /// <summary>
    /// Resets segments, profile, waste and cut tree, then lays out strips while parts remain. Each
    /// strip's height is recalculated from the current sheet, so strips on different stocks can
    /// differ. A strip is kept only if it placed something. Keeping it stores its tree, records any
    /// unused band as waste, shifts the tree to strip-relative rows, and advances stripOffset and
    /// SelectedIndex.
    /// </summary>
    protected override bool RunStripNesting()
    {
        if (!this.ValidateParts())
            return false;
        this.stripOffset = 0;
        this.stripLimit = 0;
        this.SelectedIndex = 0;
        this.ResetSegments();
        this.InitializeProfile();
        // StepCount is set by TryNestWithSheet, so nesting begins at the chosen stock.
        this.SelectStock(this.StepCount);
        if (this.GetWastePieces() != null)
            this.GetWastePieces().Clear();
        this.GetCutTree().ClearAll();
        // The cut tree gets one node slot per stock.
        this.GetCutTree().SetNodeCount(this.GetStocks().GetCount());
        this.ScratchNode = new RouteNode();
        while (this.RemainingCount > 0)
        {
            this.RecalculateStrip();
            this.RootNode = new RouteNode();
            this.ScratchNode.Reset();
            this.stripLimit = this.stripOffset + this.stripPartCount;
            this.FillProfile(this.stripOffset);
            this.LayoutStrip(this.stripPartCount);
            // Only strips that placed a part are kept; an empty strip leaves stripOffset and
            // SelectedIndex unchanged.
            if (this.GetCurrentSheet().GetCanRotate())
            {
                this.GetCutTree().SetNode(this.GetCurrentStockIndex(), this.RootNode);
                if (this.CurrentLevel < this.stripLimit)
                {
                    // When the strip was not filled to stripLimit, the root becomes a line segment
                    // at the reached level, and the band above is added as a remainder piece.
                    this.GetCutTree().ReplaceNodeWithSegment(this.RootNode, SegmentKind.Line, this.GetStartBound(), this.CurrentLevel, this.GetEndBound(), this.CurrentLevel);
                    this.AddRemainderPiece(this.CurrentLevel);
                }
                this.ShiftNode(this.RootNode);
                this.RecordStripResult();
                ++this.SelectedIndex;
                this.stripOffset += this.stripPartCount;
            }
            // When no further stock is available, parts left over cause failure only if the
            // minimum width is enforced. Otherwise the loop ends and the run still returns true.
            if (!this.TryNextStock())
            {
                if (this.RemainingCount > 0 && this.IsMinWidthEnforced())
                {
                    this.ErrorMessage = this.GetWasteMode() != ObjectiveKind.MinimizeSheets ? "Could not place all parts. Try to relax the waste part sizes restrictions and run agian." : "Could not place all parts";
                    return false;
                }
                break;
            }
        }
        // Duplicates are removed before the tree is scaled from grid units to real units.
        this.GetCutTree().RemoveDuplicates();
        this.GetCutTree().ScaleAll(this.precisionScale);
        return true;
    }

    protected override bool ValidateInput()
    {
        if (!base.ValidateInput())
            return false;
        return true;
    }

    /// <summary>
    /// Finds the highest sheet index on which a placed part sits. It returns that stock's area
    /// minus the area of every CutLine with that index, or 0 when nothing is placed.
    /// </summary>
    private double GetLastSheetFreeArea()
    {
        double emptyArea = 0.0;
        // Sheet indexes are stock indexes, so the last sheet is the highest one a part is on.
        int index = -1;
        for (int partIndex = 0; partIndex < this.GetParts().GetCount(); ++partIndex)
        {
            if (this.nestParts[partIndex].Placed)
                index = Math.Max(index, ((CutLine) this.GetParts().GetItem(partIndex)).GetSheetIndex());
        }
        if (index < 0)
            return emptyArea;
        double freeArea = this.GetStocks().GetItem(index).GetArea();
        for (int partIndex = 0; partIndex < this.GetParts().GetCount(); ++partIndex)
        {
            CutLine line = (CutLine) this.GetParts().GetItem(partIndex);
            if (line.GetSheetIndex() == index)
                freeArea -= line.GetArea();
        }
        return freeArea;
    }

    /// <summary>
    /// Runs up to two nestings. If nesting is enabled, parts are rotated, nested and rotated back,
    /// since two RotateParts calls restore them; that result is saved when cutting is also enabled.
    /// The cutting run is then kept, unless the saved run used fewer strips, or the same number
    /// with more free area on its last sheet. A failed cutting run after a successful first run
    /// also restores the saved state. The result is true if either run succeeded.
    /// </summary>
    protected bool TryNestWithSheet(int sheetIndex)
    {
        bool nested = false;
        // Starts at a large value, so the comparison with GetSelectedIndex below favours a restore
        // only after it has been set lower.
        this.SavedSelectedIndex = 2000000000;
        this.StepCount = sheetIndex;
        double firstFreeArea = 0.0;
        if (this.IsNestingEnabled())
        {
            this.RotateParts();
            if (!this.InitializeRun())
                return false;
            if (this.RunStripNesting())
            {
                nested = true;
                this.ApplySegmentSelection();
            }
            this.RotateParts();
            this.GetCutTree().ResetAllNodes();
            this.SwapPartDimensions(this.GetWastePieces());
            if (nested && this.IsCuttingEnabled())
            {
                this.SaveState();
                firstFreeArea = this.GetLastSheetFreeArea();
            }
        }
        if (this.IsCuttingEnabled())
        {
            if (!this.InitializeRun())
                return false;
            if (this.RunStripNesting())
            {
                nested = true;
                if (this.SavedSelectedIndex < this.GetSelectedIndex())
                    this.RestoreState();
                else if (this.SavedSelectedIndex == this.GetSelectedIndex() && firstFreeArea > this.GetLastSheetFreeArea())
                    this.RestoreState();
            }
            else if (nested)
                this.RestoreState();
        }
        return nested;
    }

    /// <summary>
    /// Each part must fit at least one stock, either upright or, if rotatable, turned. The first
    /// part that fits no stock sets ErrorMessage and gives false.
    /// </summary>
    protected override bool CheckStockWidth()
    {
        for (int index = 0; index < this.GetParts().GetCount(); ++index)
        {
            CutLine line = (CutLine) this.GetParts().GetItem(index);
            bool fits = false;
            for (int stockIndex = 0; stockIndex < this.GetStocks().GetCount(); ++stockIndex)
            {
                RouteGroup sheet = this.GetStocks().GetItem(stockIndex);
                if (line.GetWidth() <= sheet.GetWidth() && line.GetHeight() <= sheet.GetHeight())
                {
                    fits = true;
                    break;
                }
                if (line.IsRotatable() && line.GetWidth() <= sheet.GetHeight() && line.GetHeight() <= sheet.GetWidth())
                {
                    fits = true;
                    break;
                }
            }
            if (!fits)
            {
                this.ErrorMessage = string.Format("Part {0} cannot be placed because it exceeds the sheet size", line.GetName());
                return false;
            }
        }
        return true;
    }

    protected virtual bool AllowSheetSearch()
    {
        return true;
    }

    protected void ResetPartSheets()
    {
        this.partSheets.SetCount(this.GetParts().GetCount());
        for (int index = 0; index < this.partSheets.GetCount(); ++index)
            this.partSheets.Set(index, -1);
    }

    /// <summary>
    /// When search is allowed, stocks number more than one, stock count times end bound is under
    /// one million, and sheetOrder has more than one entry, starting sheets are tried in turn. The
    /// one with the lowest waste ratio is kept. Otherwise a single nesting from sheet 0 decides the
    /// result.
    /// </summary>
    protected override bool PlaceParts()
    {
        bool found = false;
        int bestIndex = -1;
        double bestCost = 1E+10;
        this.GetStocks().SetItemsFlag(true);
        this.ResetPartSheets();
        IntList sheetOrder = this.CollectStripBreaks();
        int remainingBefore = this.GetParts().GetCount();
        if (this.AllowSheetSearch() && this.GetStocks().GetCount() > 1 && (this.GetStocks().GetCount() * this.GetEndBound() < 1000000 && sheetOrder.GetCount() > 1))
        {
            int sheetIndex = 0;
            while (sheetIndex < this.GetStocks().GetCount())
            {
                // A trial counts only if it leaves no more parts unplaced than the last trial that
                // counted; the first is compared against the full part count.
                if (this.TryNestWithSheet(sheetIndex) && this.RemainingCount <= remainingBefore)
                {
                    this.ApplySegmentSelection();
                    this.ComputeWaste();
                    if (this.GetWasteRatio() < bestCost)
                    {
                        bestIndex = sheetIndex;
                        bestCost = this.GetWasteRatio();
                        found = true;
                    }
                    remainingBefore = this.RemainingCount;
                }
                // TryFindNextPosition advances sheetIndex using sheetOrder; false ends the search.
                if (!this.TryFindNextPosition(ref sheetIndex, sheetOrder))
                    break;
            }
            if (found)
                this.TryNestWithSheet(bestIndex);
        }
        else
            found = this.TryNestWithSheet(0);
        return found;
    }

    public double GetLeadInLength()
    {
        return this.LeadInLength;
    }

    public void SetLeadInLength(double value)
    {
        this.LeadInLength = value;
    }

    public double GetLeadOutLength()
    {
        return this.LeadOutLength;
    }

    public void SetLeadOutLength(double value)
    {
        this.LeadOutLength = value;
    }

    public int GetRepeatCount()
    {
        return this.RepeatCount;
    }

    public void SetRepeatCount(int value)
    {
        this.RepeatCount = value;
    }

    public double GetPierceLength()
    {
        return this.PierceLength;
    }

    public void SetPierceLength(double value)
    {
        this.PierceLength = value;
    }

    public double GetRampLength()
    {
        return this.RampLength;
    }

    public void SetRampLength(double value)
    {
        this.RampLength = value;
    }

    public double GetOvertravelLength()
    {
        return this.OvertravelLength;
    }

    public void SetOvertravelLength(double value)
    {
        this.OvertravelLength = value;
    }

    public double GetKerfOffset()
    {
        return this.KerfOffset;
    }

    public void SetKerfOffset(double value)
    {
        this.KerfOffset = value;
    }

    public double GetDwellTime()
    {
        return this.DwellTime;
    }

    public void SetDwellTime(double value)
    {
        this.DwellTime = value;
    }

    public double GetRetractLength()
    {
        return this.RetractLength;
    }

    public void SetRetractLength(double value)
    {
        this.RetractLength = value;
    }

    public double GetToolSpacing()
    {
        return this.ToolSpacing;
    }

    public void SetToolSpacing(double value)
    {
        this.ToolSpacing = value;
    }
}
