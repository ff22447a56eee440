using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

/// <summary>
/// Guillotine cutting in rows: each row stands on a flat level, its first part sets its height,
/// and the parts follow one another across the strip. On a roll the rows go on until no part is
/// left, and the length used becomes the sheet height. NestingSolver stacks the same rows into
/// strips, one per sheet.
/// </summary>
[ComVisible(false)]
public class LineSolver : StockCutter {
	/// <summary>The cut tree, one node per sheet.</summary>
	protected RouteSet cutTree;

	private CapacityRule wastePieces;

	private SearchMode searchMode = SearchMode.Fast;

	private int placementOption;

	private RouteSet savedCutTree = new RouteSet();

	private CapacityRule savedWastePieces = new CapacityRule();

	/// <summary>Width and height of the working area of the current strip, in grid units.</summary>
	private int areaWidth;

	private int areaHeight;

	/// <summary>Height of the current row.</summary>
	private int rowHeight;

	/// <summary>Unused rectangles of the current row: X1, Y1, width, height.</summary>
	private List<IntRect> rowGaps = new List<IntRect>();

	protected RouteNode RootNode;

	protected RouteNode CurrentNode;

	protected RouteNode ScratchNode;

	/// <summary>Indexes of the parts written by the last ApplyPlacements.</summary>
	protected IntList PlacedIndexes = new IntList();

	protected double StripCapacity;

	protected double RowScore;

	protected bool RowFinished;

	protected int RowCount;

	protected int LevelLimit;

	protected int BaseLevel;

	protected int CurrentLevel;

	protected int UsedLength;

	/// <summary>The minimal waste size in grid units; a gap must be 0 or at least this.</summary>
	protected int minWasteSteps;

	public LineSolver() : base() {
	}

	/// <summary>
	/// Prepares the parts, the largest stock and the profile, as StockCutter does before any
	/// layout.
	/// </summary>
	protected bool InitializeRun() {
		return base.PlaceParts();
	}

	protected override bool PlaceParts() {
		if (!InitializeRun()) {
			return false;
		}
		return RunStripNesting();
	}

	/// <summary>A roll: its width enters the precision grid with the parts.</summary>
	protected override bool IsCoil() {
		return true;
	}

	/// <summary>Converts the minimal waste size to grid units once the grid is known.</summary>
	protected override void OnBeforePlace() {
		base.OnBeforePlace();
		this.minWasteSteps = (int)Math.Round(GetMinimalWaste() / this.precisionScale);
	}

	/// <summary>
	/// Lays the rows out on the roll until no part is left; the length used becomes the height of
	/// the sheet.
	/// </summary>
	protected virtual bool RunStripNesting() {
		ResetSegments();
		InitializeProfile();
		if (GetWastePieces() != null) {
			GetWastePieces().Clear();
		}
		GetCutTree().ClearAll();
		GetCutTree().SetNodeCount(GetStocks().GetCount());
		this.RootNode = new RouteNode();
		RouteNode node = this.RootNode;
		InitializeArea(this.span, int.MaxValue);
		this.CurrentLevel = 0;
		while (this.RemainingCount > 0) {
			this.CurrentNode = new RouteNode();
			node.SetFirstChild(this.CurrentNode);
			this.RowScore = 0.0;
			this.RowFinished = false;
			this.BaseLevel = this.profile[GetStartBound()];
			this.LevelLimit = int.MaxValue;
			if (!PlaceRow(int.MaxValue - this.BaseLevel)) {
				this.ErrorMessage = "Could not place all parts";
				return false;
			}
			CommitRow();
			RecordRowPieces(GetCurrentStockIndex(), 0.0);
			RebuildProfile();
			CloseRow();
			FillProfile(this.CurrentLevel);
			if (this.RemainingCount > 0) {
				node.Start.X = GetStartBound();
				node.Start.Y = this.CurrentLevel;
				node.End.X = GetEndBound();
				node.End.Y = this.CurrentLevel;
				node.SetSecondChild(new RouteNode());
				node = node.GetSecondChild();
			}
		}
		node.CopyFrom(this.CurrentNode);
		this.UsedLength = this.CurrentLevel;
		GetCurrentSheet().SetHeight(this.UsedLength * this.precisionScale);
		GetCurrentSheet().SetCanRotate(true);
		GetCutTree().SetNode(GetCurrentStockIndex(), this.RootNode);
		GetCutTree().ScaleAll(this.precisionScale);
		return true;
	}

	/// <summary>
	/// Writes the parts of the row just placed onto their lines, on the roll's only sheet.
	/// </summary>
	protected virtual void ApplyPlacements() {
		this.PlacedIndexes.SetCount(0);
		for (int i = 0; i < GetParts().GetCount(); i++) {
			NestPart part = this.nestParts[i];
			if (part.Placed && AcceptsPart(part)) {
				CutLine line = (CutLine)GetParts().GetItem(i);
				if (this.initialStates[i] != line.IsRotated()) {
					line.Rotate();
				}
				line.SetX(part.X * this.precisionScale);
				line.SetY(part.Y * this.precisionScale);
				line.SetSheetIndex(GetCurrentStockIndex());
				if (part.IsRotated()) {
					line.Rotate();
				}
				line.SetRegion(BuildKey(part.X, part.Y, part.Width, part.Height));
				this.PlacedIndexes.Add(i);
			}
		}
		UpdateUsedArea();
	}

	/// <summary>The used area of the current sheet so far.</summary>
	protected void UpdateUsedArea() {
		GetCurrentSheet().SetTotalLength(SumLengthAtLevel(GetSelectedIndex()));
	}

	protected void InitializeArea(int width, int height) {
		this.areaWidth = width;
		this.areaHeight = height;
		this.StripCapacity = (double)width * height;
	}

	/// <summary>
	/// A gap is usable when it is empty or at least the minimal waste size; without a waste
	/// restriction every gap is.
	/// </summary>
	private bool IsUsableGap(int gap) {
		return gap == 0 || GetWasteMode() == ObjectiveKind.Any || gap >= this.minWasteSteps;
	}

	/// <summary>
	/// The unplaced part, upright or turned, that best fits the room: for the first part of a
	/// row the one whose shorter side is longest, lying on its longer side where it fits; the
	/// largest afterwards. Returns -1 when none fits.
	/// </summary>
	private int SelectRowPart(int width, int height, bool first, ref bool rotate) {
		int best = -1;
		long bestKey = -1;
		for (int i = 0; i < this.nestParts.Length; i++) {
			NestPart part = this.nestParts[i];
			if (part.Placed) {
				continue;
			}
			for (int turn = 0; turn < 2; turn++) {
				if (turn == 1 && !part.CanRotate()) {
					break;
				}
				int w = turn == 0 ? part.Width : part.Height;
				int h = turn == 0 ? part.Height : part.Width;
				if (w > width || h > height || !IsUsableGap(width - w) || (!first && !IsUsableGap(height - h))) {
					continue;
				}
				long key = first ? (long)Math.Min(w, h) * this.areaWidth * 2 + (w >= h ? this.areaWidth : 0) + w : (long)w * h;
				if (key > bestKey) {
					bestKey = key;
					best = i;
					rotate = turn == 1;
				}
			}
		}
		return best;
	}

	/// <summary>
	/// Builds one row on the flat level BaseLevel within remaining height: the parts stand side by
	/// side, each in a slot cut off by a vertical cut, with a horizontal cut over a part lower than
	/// the row. Returns false when no part fits.
	/// </summary>
	protected bool PlaceRow(int remaining) {
		this.rowGaps.Clear();
		int left = GetStartBound();
		int right = left + this.areaWidth;
		int height = Math.Min(remaining, this.LevelLimit - this.BaseLevel);
		bool rotate = false;
		int index = SelectRowPart(this.areaWidth, height, true, ref rotate);
		if (index == -1) {
			return false;
		}
		this.rowHeight = rotate ? this.nestParts[index].Width : this.nestParts[index].Height;
		RouteNode node = this.CurrentNode;
		int x = left;
		while (index != -1) {
			NestPart part = this.nestParts[index];
			if (rotate) {
				part.Rotate();
			}
			part.X = x;
			part.Y = this.BaseLevel;
			part.Placed = true;
			this.RemainingCount--;
			this.RowScore += (double)part.Width * part.Height;
			RouteNode slot = node;
			if (x + part.Width < right) {
				node.Start.X = x + part.Width;
				node.Start.Y = this.BaseLevel;
				node.End.X = x + part.Width;
				node.End.Y = this.BaseLevel + this.rowHeight;
				slot = new RouteNode();
				node.SetFirstChild(slot);
				node.SetSecondChild(new RouteNode());
				node = node.GetSecondChild();
			}
			if (part.Height < this.rowHeight) {
				slot.Start.X = x;
				slot.Start.Y = this.BaseLevel + part.Height;
				slot.End.X = x + part.Width;
				slot.End.Y = this.BaseLevel + part.Height;
				slot.SetFirstChild(new RouteNode());
				slot.SetSecondChild(new RouteNode());
				this.rowGaps.Add(new IntRect(x, this.BaseLevel + part.Height, part.Width, this.rowHeight - part.Height));
			}
			x += part.Width;
			rotate = false;
			index = this.RemainingCount > 0 ? SelectRowPart(right - x, this.rowHeight, false, ref rotate) : -1;
		}
		if (x < right) {
			this.rowGaps.Add(new IntRect(x, this.BaseLevel, right - x, this.rowHeight));
		}
		return true;
	}

	protected void CommitRow() {
		ApplyPlacements();
	}

	/// <summary>Only the parts of the current row, which stand on its level or above.</summary>
	protected bool AcceptsPart(NestPart part) {
		return part.Y >= this.BaseLevel;
	}

	/// <summary>
	/// Adds the unused rectangles of the row to the waste pieces, in real units on the given sheet.
	/// </summary>
	protected void RecordRowPieces(int sheetIndex, double offsetY) {
		if (GetWastePieces() == null) {
			return;
		}
		for (int i = 0; i < this.rowGaps.Count; i++) {
			IntRect gap = this.rowGaps[i];
			CutLine line = new CutLine(gap.X2 * this.precisionScale, gap.Y2 * this.precisionScale);
			line.SetX(gap.X1 * this.precisionScale);
			line.SetY(gap.Y1 * this.precisionScale - offsetY);
			line.SetSheetIndex(sheetIndex);
			line.SetIsWaste(true);
			GetWastePieces().Add(line);
			line.SetName(GetWastePieces().GetCount().ToString());
		}
	}

	/// <summary>Closes the row: its top becomes the current level.</summary>
	protected void CloseRow() {
		this.CurrentLevel = this.BaseLevel + this.rowHeight;
		this.RowFinished = true;
	}

	/// <summary>The cut tree and the waste pieces are kept with the parts.</summary>
	protected override void SaveState() {
		base.SaveState();
		this.savedCutTree.CopyFrom(GetCutTree());
		if (GetWastePieces() != null) {
			this.savedWastePieces.CopyFrom(GetWastePieces());
		}
	}

	protected override void RestoreState() {
		base.RestoreState();
		GetCutTree().CopyFrom(this.savedCutTree);
		if (GetWastePieces() != null) {
			GetWastePieces().CopyFrom(this.savedWastePieces);
		}
	}

	public RouteSet GetCutTree() {
		return this.cutTree;
	}

	public void SetCutTree(RouteSet value) {
		this.cutTree = value;
	}

	public CapacityRule GetWastePieces() {
		return this.wastePieces;
	}

	public void SetWastePieces(CapacityRule value) {
		this.wastePieces = value;
	}

	public SearchMode GetSearchMode() {
		return this.searchMode;
	}

	public void SetSearchMode(SearchMode value) {
		this.searchMode = value;
	}

	public int GetPlacementOption() {
		return this.placementOption;
	}

	public void SetPlacementOption(int value) {
		this.placementOption = value;
	}
}
