using System;
using System.Runtime.InteropServices;

[ComVisible(false)]
public class NestingSolver : LineSolver
{
    private int maxPlacedRight;
    protected int stepIndex;
    protected int stripPartCount;
    protected int stripLimit;
    protected int stripOffset;
    protected int bestExtent;
    protected double LeadInLength;
    protected double LeadOutLength;
    protected double PierceLength;
    protected int RepeatCount;
    protected int LeadInSteps;
    protected int LeadOutSteps;
    protected int PierceSteps;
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
    protected IntList partSheets = new IntList();

    /// <summary>
    /// The strip height in grid units is the sheet height divided by GridStep, rounded; for example
    /// a 1220 sheet with GridStep 10 gives 122 rows.
    /// </summary>
    protected void RecalculateStrip()
    {
        this.stripPartCount = (int) System.Math.Round(this.GetCurrentSheet().GetHeight() / this.GridStep);
        this.StripCapacity = (double) this.stripPartCount * (double) this.StripWidth;
    }

    /// <summary>
    /// Recomputes strip size first so callers get current values even when validation fails on an
    /// empty part list.
    /// </summary>
    private bool ValidateParts()
    {
        this.RecalculateStrip();
        if (this.Parts.Length == 0)
        {
            this.ErrorMessage = "There are no parts to calculate.";
            return false;
        }
        return true;
    }

    protected override bool IsStripLayoutAllowed()
    {
        return true;
    }

    /// <summary>
    /// Converts a cut tree from absolute strip coordinates to sheet-local ones by subtracting
    /// stripOffset from every node, recursing into both children.
    /// </summary>
    private void ShiftNode(RouteNode node)
    {
        node.Start.Y -= (double) this.stripOffset;
        node.End.Y -= (double) this.stripOffset;
        if (node.GetFirstChild() != null)
            this.ShiftNode(node.GetFirstChild());
        if (node.GetSecondChild() == null)
            return;
        this.ShiftNode(node.GetSecondChild());
    }

    /// <summary>
    /// Copies solved grid positions back onto the pieces for the current sheet, converting grid
    /// units to real units and removing the strip offset.
    /// </summary>
    protected override void ApplyPlacements()
    {
        this.PlacedIndexes.SetCount(0);
        this.maxPlacedRight = 0;
        double offsetY = (double) this.stripOffset * this.GridStep;
        // Parts and pieces share indexes, so Parts must hold at least as many entries as the piece
        // list.
        for (int index = 0; index < this.GetPieces().Count(); ++index)
        {
            NestPart part = this.Parts[index];
            if (part.Placed & this.AcceptsPart(part))
            {
                if (part.GetRight() > this.maxPlacedRight)
                    this.maxPlacedRight = part.GetRight();
                CutLine line = (CutLine) this.GetPieces().GetItem(index);
                // First brings the line to its requested orientation, then rotates again if the
                // solver rotated the part, so both rotations are applied in this order.
                if (this.RotationFlags[index] != line.IsRotated())
                    line.Rotate();
                line.SetX((double) part.X * this.GridStep);
                line.SetY((double) part.Y * this.GridStep - offsetY);
                line.SetSheetIndex(this.GetSheetCount());
                if (part.IsRotated())
                    line.Rotate();
                this.PlacedIndexes.Add(index);
                PartRegion region = this.CreateRegion(part.X, part.Y - this.stripOffset, part.Width, part.Height);
                line.SetRegion(region);
                // Remembers which sheet each placed part landed on; entries stay -1 for parts
                // never placed.
                this.partSheets.Set(index, line.GetSheetIndex());
            }
        }
        this.UpdateUsedArea();
        this.UpdateWaste();
        this.UpdateCounters();
    }

    /// <summary>
    /// Records the unused band between level and the strip top as a waste piece; it is skipped when
    /// no waste list is kept.
    /// </summary>
    protected void AddRemainderPiece(int level)
    {
        if (this.GetWastePieces() == null)
            return;
        // Height is stripLimit minus level, so a level at the strip top would yield a zero-height
        // piece; the caller only calls this when the level is below the limit.
        CutLine line = new CutLine((double) this.StripWidth * this.GridStep, (double) (this.stripLimit - level) * this.GridStep);
        line.SetX((double) this.GetLeftEdge() * this.GridStep);
        line.SetY((double) (level - this.stripOffset) * this.GridStep);
        line.SetSheetIndex(this.GetSheetCount());
        line.SetIsWaste(true);
        this.GetWastePieces().Add(line);
        // The name is the 1-based position in the waste list, so names follow insertion order.
        line.SetName(this.GetWastePieces().Count().ToString());
    }

    /// <summary>
    /// Yields one tool setting per call, in the fixed order lead-in, lead-out, pierce, dwell, ramp,
    /// kerf, overtravel, retract, scaled to steps; returns false after the eighth value or when
    /// RepeatCount is zero.
    /// </summary>
    protected override bool TryGetNextStep(double scale, ref int steps)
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
        // stepIndex is never reset here, so a new sequence needs it cleared elsewhere.
        ++this.stepIndex;
        return this.stepIndex <= 7;
    }

    protected override void ComputeStepCounts()
    {
        base.ComputeStepCounts();
        this.LeadInSteps = (int) System.Math.Round(this.GetLeadInLength() / this.GridStep);
        this.LeadOutSteps = (int) System.Math.Round(this.GetLeadOutLength() / this.GridStep);
        this.PierceSteps = (int) System.Math.Round(this.GetPierceLength() / this.GridStep);
        this.RampSteps = (int) System.Math.Round(this.GetRampLength() / this.GridStep);
        this.OvertravelSteps = (int) System.Math.Round(this.GetOvertravelLength() / this.GridStep);
        this.KerfSteps = (int) System.Math.Round(this.GetKerfOffset() / this.GridStep);
        this.DwellSteps = (int) System.Math.Round(this.GetDwellTime() / this.GridStep);
        this.RetractSteps = (int) System.Math.Round(this.GetRetractLength() / this.GridStep);
        // Retract is raised so that RetractSteps plus RampSteps is never negative; for example
        // ramp 3 and retract -5 becomes retract -3.
        if (this.RetractSteps + this.RampSteps >= 0)
            return;
        this.RetractSteps = -this.RampSteps;
    }

    /// <summary>
    /// Fills one strip row by row, building the cut tree as a chain: each finished row adds a
    /// horizontal cut and continues in the second child.
    /// </summary>
    protected virtual void LayoutStrip(int remaining)
    {
        RouteNode node = base.RootNode;
        this.bestExtent = this.GetLeftEdge();
        int partsBefore = this.RemainingParts;
        this.InitializeArea(this.StripWidth, remaining);
        this.RowCount = 0;
        while (this.RemainingParts > 0 && remaining > 0)
        {
            this.CurrentNode = new RouteNode();
            node.SetFirstChild(this.CurrentNode);
            this.RowScore = 0.0;
            this.RowFinished = false;
            this.BaseLevel = this.Skyline[this.GetLeftEdge()];
            // LevelLimit is twice the strip limit, giving a row room to look past the strip top.
            this.LevelLimit = this.stripLimit * 2;
            bool flag = this.PlaceRow(remaining);
            ++this.RowCount;
            // A failed row ends the strip at once; the sheet rotation flag records only whether
            // any part was placed.
            if (!flag)
            {
                node.CopyFrom(this.CurrentNode);
                this.GetCurrentSheet().SetCanRotate(partsBefore > this.RemainingParts);
                return;
            }
            this.CommitRow();
            if (this.maxPlacedRight > this.bestExtent)
                this.bestExtent = this.maxPlacedRight;
            this.RecordRowPieces(this.GetSheetCount(), (double) this.stripOffset * this.GridStep);
            this.UpdateSkyline();
            this.CloseRow();
            this.SetBaseLevel(this.CurrentLevel);
            remaining = this.stripLimit - this.CurrentLevel;
            if (this.RemainingParts > 0 && remaining > 0)
            {
                node.Start.X = this.GetLeftEdge();
                node.Start.Y = (double) this.CurrentLevel;
                node.End.X = this.GetRightEdge();
                node.End.Y = (double) this.CurrentLevel;
                node.SetSecondChild(new RouteNode());
                node = node.GetSecondChild();
            }
        }
        node.CopyFrom(this.CurrentNode);
        this.UsedLength = this.CurrentLevel;
        // SetCanRotate is reused as the flag telling the caller that the strip placed at least one
        // part.
        this.GetCurrentSheet().SetCanRotate(partsBefore > this.RemainingParts);
    }

    protected virtual void RecordStripResult()
    {
        this.GetCurrentSheet().SetLabel(this.GetStripLabel(this.StripIndex));
        this.GetCurrentSheet().SetTotalLength(this.GetStripLength(this.StripIndex));
    }

    /// <summary>
    /// Lays out strips one after another until every part is placed or no new strip can start.
    /// </summary>
    protected override bool RunStripNesting()
    {
        if (!this.ValidateParts())
            return false;
        this.stripOffset = 0;
        this.stripLimit = 0;
        this.StripIndex = 0;
        this.ResetParts();
        this.ResetSkyline();
        this.SelectSheet(this.SheetIndex);
        if (this.GetWastePieces() != null)
            this.GetWastePieces().Clear();
        this.GetCutTree().Clear();
        this.ScratchNode = new RouteNode();
        while (this.RemainingParts > 0)
        {
            this.RecalculateStrip();
            this.RootNode = new RouteNode();
            this.ScratchNode.Reset();
            this.stripLimit = this.stripOffset + this.stripPartCount;
            this.SetBaseLevel(this.stripOffset);
            this.LayoutStrip(this.stripPartCount);
            // Only strips that placed a part are kept; an empty strip leaves stripOffset and
            // StripIndex unchanged.
            if (this.GetCurrentSheet().GetCanRotate())
            {
                this.GetCutTree().AddNode(this.RootNode);
                if (this.CurrentLevel < this.stripLimit)
                {
                    this.GetCutTree().AddCut(this.RootNode, SegmentKind.Horizontal, this.GetLeftEdge(), this.CurrentLevel, this.GetRightEdge(), this.CurrentLevel);
                    this.AddRemainderPiece(this.CurrentLevel);
                }
                this.ShiftNode(this.RootNode);
                this.RecordStripResult();
                ++this.StripIndex;
                this.stripOffset += this.stripPartCount;
            }
            // When no further strip can start, leftover parts are an error only if every part is
            // required.
            if (!this.CanStartStrip())
            {
                if (this.RemainingParts > 0 && this.RequiresAllParts())
                {
                    this.ErrorMessage = this.GetObjective() != ObjectiveKind.MinimizeSheets ? "Could not place all parts. Try to relax the waste part sizes restrictions and run agian." : "Could not place all parts";
                    return false;
                }
                break;
            }
        }
        this.GetCutTree().Finish();
        // The tree is built in grid units and scaled to real units only once, at the end.
        this.GetCutTree().Scale(this.GridStep);
        return true;
    }

    protected override bool CheckBaseValidity()
    {
        if (!base.CheckBaseValidity())
            return false;
        return true;
    }

    /// <summary>
    /// Returns the sheet area minus the area of pieces on the highest sheet index, or 0 when there
    /// are no sheets.
    /// </summary>
    private double GetLastSheetFreeArea()
    {
        double emptyArea = 0.0;
        int index = this.GetSheetCount() - 1;
        if (index < 0)
            return emptyArea;
        double freeArea = this.GetSheets().GetSheet(index).GetArea();
        for (int index1 = 0; index1 < this.GetPieces().Count(); ++index1)
        {
            CutLine line = (CutLine) this.GetPieces().GetItem(index1);
            if (line.GetSheetIndex() == index)
                freeArea -= line.GetArea();
        }
        return freeArea;
    }

    /// <summary>
    /// Runs up to two passes with the given sheet and keeps the better: fewer sheets first, then
    /// more free area on the last sheet.
    /// </summary>
    protected bool TryNestWithSheet(int sheetIndex)
    {
        bool flag = false;
        // A very large saved count makes any real second-pass result count as better when the
        // first pass saved nothing.
        this.SavedSheetCount = 2000000000;
        this.SheetIndex = sheetIndex;
        double firstFreeArea = 0.0;
        if (this.UseFirstPass())
        {
            this.RestoreParts();
            if (!this.InitializeRun())
                return false;
            if (this.RunStripNesting())
            {
                flag = true;
                this.UpdateTotals();
            }
            this.RestoreParts();
            this.GetCutTree().Reset();
            this.SetWastePieces(this.GetWastePieces());
            if (flag && this.UseSecondPass())
            {
                this.SaveResult();
                firstFreeArea = this.GetLastSheetFreeArea();
            }
        }
        if (this.UseSecondPass())
        {
            if (!this.InitializeRun())
                return false;
            if (this.RunStripNesting())
            {
                flag = true;
                if (this.SavedSheetCount < this.GetSheetCount())
                    this.RestoreResult();
                else if (this.SavedSheetCount == this.GetSheetCount() && firstFreeArea > this.GetLastSheetFreeArea())
                    this.RestoreResult();
            }
            else if (flag)
                this.RestoreResult();
        }
        return flag;
    }

    /// <summary>
    /// Fails on the first piece that fits no sheet either as it is or, when rotatable, turned by 90
    /// degrees.
    /// </summary>
    protected override bool CheckPartsFitSheets()
    {
        for (int index = 0; index < this.GetPieces().Count(); ++index)
        {
            CutLine line = (CutLine) this.GetPieces().GetItem(index);
            bool flag = false;
            for (int index1 = 0; index1 < this.GetSheets().Count(); ++index1)
            {
                RouteGroup sheet = this.GetSheets().GetSheet(index1);
                if (line.GetWidth() <= sheet.GetWidth() && line.GetHeight() <= sheet.GetHeight())
                {
                    flag = true;
                    break;
                }
                if (line.IsRotatable() && line.GetWidth() <= sheet.GetHeight() && line.GetHeight() <= sheet.GetWidth())
                {
                    flag = true;
                    break;
                }
            }
            if (!flag)
            {
                this.ErrorMessage = string.Format("Part {0} cannot be placed because it exceeds the sheet size", (object) line.GetName());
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
        this.partSheets.SetCount(this.GetPieces().Count());
        for (int index = 0; index < this.partSheets.GetCount(); ++index)
            this.partSheets.Set(index, -1);
    }

    /// <summary>
    /// Tries each sheet as the starting sheet and reruns the cheapest one so its layout is the
    /// final state; the search is skipped for one sheet or when sheets times right edge reaches
    /// 1000000.
    /// </summary>
    protected override bool NestAllSheets()
    {
        bool flag = false;
        int bestIndex = -1;
        double bestCost = 1E+10;
        this.GetSheets().SetAvailable(true);
        this.ResetPartSheets();
        IntList sheetOrder = this.GetSheetOrder();
        int remainingBefore = this.GetPieces().Count();
        if (this.AllowSheetSearch() && this.GetSheets().Count() > 1 && (this.GetSheets().Count() * this.GetRightEdge() < 1000000 && sheetOrder.GetCount() > 1))
        {
            int sheetIndex = 0;
            while (sheetIndex < this.GetSheets().Count())
            {
                // A result is considered only if it leaves no more parts unplaced than the best
                // run so far.
                if (this.TryNestWithSheet(sheetIndex) && this.RemainingParts <= remainingBefore)
                {
                    this.UpdateTotals();
                    this.EvaluateResult();
                    if ((double) this.GetResultCost() < bestCost)
                    {
                        bestIndex = sheetIndex;
                        bestCost = this.GetResultCost();
                        flag = true;
                    }
                    remainingBefore = this.RemainingParts;
                }
                if (!this.NextSheet(ref sheetIndex, sheetOrder))
                    break;
            }
            if (flag)
                this.TryNestWithSheet(bestIndex);
        }
        else
            flag = this.TryNestWithSheet(0);
        return flag;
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
