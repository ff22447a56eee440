using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using LordeMex;

[System.Runtime.InteropServices.ComVisible(false)]
/// <summary>
/// Adds generic (not optimization algorithm dependent) content and methods.
/// </summary>
public partial class StockCutter : CuttingOptimizerBase {
	#region Protected fields
	/// <summary>Gets start of the usable profile range.</summary>
	private int startBound = 0;

	/// <summary>Gets end of the usable profile range.</summary>
	private int endBound = 0;

	/// <summary>Gets length of the usable profile range.</summary>
	protected int span = 0;

	/// <summary>Gets ratio used to convert real dimensions to internal integer ones.</summary>
	protected double precisionScale;

	/// <summary>Gets internal parts in integer dimensions.</summary>
	protected NestPart[] nestParts = null;

	protected int changeMarker = 0;

	/// <summary>Gets highest used profile position.</summary>
	protected int maxExtent = 0;

	/// <summary>
	/// Gets part that is being nested.
	/// </summary>
	protected NestPart currentPart;

	protected bool isFinished = false;

	/// <summary>
	/// Gets profile buffer, one height per position.
	/// </summary>
	protected int[] profile;

	/// <summary>
	/// Gets bit array with the orientation of each part before nesting.
	/// </summary>
	protected BitArray initialStates = null;

	protected StockCutter.CutMode preferredMode;

	/// <summary>Gets minimum height.</summary>
	protected int minHeight = 0;

	/// <summary>Gets width of the area that is on the same level.</summary>
	protected int minRunLength = 0;

	/// <summary>Gets position of the area that is on the same level.</summary>
	protected int minRunStart = 0;

	/// <summary>
	/// Gets whether all part and stock heights are equal.
	/// </summary>
	protected bool uniformWidth = false;

	/// <summary>
	/// Gets list of indexes in nestParts where a new size group starts.
	/// </summary>
	protected IntList groupStarts = new IntList();

	/// <summary>
	/// Gets group index of each part in nestParts.
	/// </summary>
	protected IntList groupIndexByPart = new IntList();

	/// <summary>Gets list of counts of unplaced parts in each group.</summary>
	protected IntList groupUnplacedCounts = new IntList();

	/// <summary>
	/// Gets collections of references to nestParts which have the same size.
	/// Key: size in int.
	/// Value: list of indexes in nestParts, or (-index - 1) for a part that can be rotated.
	/// </summary>
	protected Dictionary<int, IntList> indexByPosition = new Dictionary<int, IntList>();

	/// <summary>Gets index of the current part.</summary>
	protected int lastIndex = -1;

	protected bool allowRotation = true;

	protected bool allowMirror = true;

	/// <summary>
	/// Gets number of decimal digits used for rounding.
	/// </summary>
	public int decimalDigits = 3;
	#endregion

	#region Public constructors
	/// <summary>
	/// Creation.
	/// </summary>
	public StockCutter() : base() {

	}
	#endregion


	#region Protected methods
	/// <summary>Gets start of the usable profile range.</summary>
	protected int GetStartBound() {
		return this.startBound;
	}
	protected void SetStartBound(int value) {
		this.startBound = value;
		this.span = this.endBound - this.startBound;
	}
	/// <summary>Gets end of the usable profile range.</summary>
	protected int GetEndBound() {
		return this.endBound;
	}
	protected void SetEndBound(int value) {
		this.endBound = value;
		this.span = this.endBound - this.startBound;
	}

	/// <summary>
	/// Every part is first unselected. A rotatable part that is taller than it is wide is then
	/// turned. initialStates records each part's orientation after that, so ApplyResults can undo
	/// any later turns.
	/// </summary>
	private void PreparePartOrientation() {
		CutLine line;
		for (int i = 0; i < GetParts().GetCount(); i++) {
			line = (CutLine)(GetParts().GetItem(i));
			line.SetPlaced(false);
			if (line.GetHeight() > line.GetWidth() && line.IsRotatable()) {
				line.Rotate();
			}
		}

		GetParts().SetAutoSort(false);
		this.initialStates = new BitArray(GetParts().GetCount());
		for (int i = 0; i < GetParts().GetCount(); i++) {
			line = (CutLine)(GetParts().GetItem(i));
			this.initialStates.Set(i, line.IsRotated());
		}
	}
	private void SortStocks() {
		GetStocks().SortByArea(true);
	}

	private void ComputePrecisionScale() {
		ResultBuilder stream = new ResultBuilder();

		CutLine line;
		double scale = Math.Pow(10, this.decimalDigits);
		int width = 1;
		int height = 1;
		for (int i = 0; i < GetParts().GetCount(); i++) {
			line = (CutLine)(GetParts().GetItem(i));
			line.RoundDimensions(this.decimalDigits, ref height, ref width);
			stream.Add(height);
			stream.Add(width);
		}

		if (IsCoil()) {
			RouteGroup group;
			Piece piece;
			for (int i = 0; i < GetStocks().GetCount(); i++) {
				group = GetStocks().GetItem(i);

				group.RoundDimensions(this.decimalDigits, ref height, ref width);
				stream.Add(height);
				stream.Add(width);

				for (int k = 0; k < group.GetItemCount(); k++) {
					piece = group.GetItem(k);

					height = (int)Math.Floor(piece.GetX() * scale);
					// A zero trim is skipped and never added to the builder.
					if (height > 0) {
						stream.Add(height);
					}

					height = (int)Math.Floor(piece.GetY() * scale);
					if (height > 0) {
						stream.Add(height);
					}

					piece.RoundDimensions(this.decimalDigits, ref height, ref width);
					stream.Add(height);
					stream.Add(width);
				}
			}
		}

		// Derived classes supply extra cut values through this loop. These values also take part
		// in choosing the precision scale.
		while (HasNextCut(scale, ref height)) {
			stream.Add(height);
		}

		int factor = stream.GetFactor();
		// The value from the builder is a whole multiple of the smallest unit. Example: with
		// decimalDigits 3 and a factor of 5, every real size is divided by 0.005 to get integer
		// units.
		this.precisionScale = factor * Math.Pow(10, -this.decimalDigits);
	}
	/// <summary>Gets the next cut value.</summary>
	/// <param name="scale">Scale for converting real values to integers.</param>
	/// <param name="value">Next cut value in integers.</param>
	/// <returns>True if a value was found, false otherwise.</returns>
	protected virtual bool HasNextCut(double scale, ref int value) {
		value = 0;
		return false;
	}

	/// <summary>
	/// Gets list of indexes of stocks where stock width or height changes.
	/// </summary>
	protected IntList CollectStripBreaks() {
		IntList breaks = new IntList();

		double height = 0;
		double width = 0;
		RouteGroup group;
		for (int i = 0; i < GetStocks().GetCount(); i++) {
			group = GetStocks().GetItem(i);
			// Width is compared to the stored height and height to the stored width, because each
			// local holds the other's value. The first stock is always a break unless its sizes
			// are approximately 0.
			if (!MathUtils.ApproximatelyEquals(group.GetWidth(), height) || !MathUtils.ApproximatelyEquals(group.GetHeight(), width)) {
				height = group.GetWidth();
				width = group.GetHeight();

				breaks.Add(i);
			}
		}

		return breaks;
	}

	/// <summary>Override to produce required size routines.</summary>
	protected override void OnStockSelected() {
		TryResizeBuffer();
	}

	/// <summary>
	/// Gets underscore-separated values of all placed parts of the given group.
	/// </summary>
	protected string BuildIdSequence(int level) {
		CutLine line;
		StringBuilder stringBuilder = new StringBuilder();
		for (int i = 0; i < GetParts().GetCount(); i++) {
			if (this.nestParts[i].Placed) {
				line = (CutLine)(GetParts().GetItem(i));
				if (line.GetSheetIndex() == level) {
					stringBuilder.Append(line.GetRegion());
					stringBuilder.Append('_');
				}
			}
		}

		return stringBuilder.ToString();
	}

	/// <summary>
	/// Gets summed area of all placed parts of the given group.
	/// </summary>
	protected double SumLengthAtLevel(int level) {
		CutLine line;
		double width = 0;
		for (int i = 0; i < GetParts().GetCount(); i++) {
			if (this.nestParts[i].Placed) {
				line = (CutLine)(GetParts().GetItem(i));
				if (line.GetSheetIndex() == level) {
					width += line.GetArea();
				}
			}
		}

		return width;
	}

	/// <summary>
	/// Moves position to the next possible place after it.
	/// </summary>
	protected bool TryFindNextPosition(ref int position, IntList positions) {
		Int32 next = -1;

		int i;
		for (i = 0; i < positions.GetCount(); i++) {
			if (positions.Get(i) > position) {
				next = positions.Get(i);
				break;
			}
		}

		if (next == -1) {
			return false;
		}

		int candidate;
		candidate = next - GetSelectedIndex() + 1;
		if (candidate > position) {
			position = candidate;
		} else {
			position = position + 1;
		}
		return true;
	}

	/// <summary>Sets profile length from the current sheet.</summary>
	protected bool TryResizeBuffer() {
		double size = GetCurrentSheet().GetWidth() / precisionScale;
		// Caps the profile at one million positions. Example: a width of 2500 with a scale of
		// 0.001 gives 2,500,000, so the sheet is rejected instead of allocating that many heights.
		if (size > 1000000) {
			this.ErrorMessage = string.Format("The part sizes, trims or saw kerf are specified with unreasonable high precision.\nAs result the internal buffer grew too big ({0}).\n\nFor example, if you have a part size of 10.025478 you must reduce the precision to 5 digits as 10.025.", size);
			return false;
		}
		// Rounds to the nearest whole unit. The result becomes endBound, and span is recomputed
		// from it against the current startBound.
		SetEndBound((int)Math.Round(size));

		return true;
	}

	private void CreateNestParts() {
		this.nestParts = new NestPart[GetParts().GetCount()];

		NestPart part;
		CutLine line;
		int i;
		for (i = 0; i < GetParts().GetCount(); i++) {
			line = (CutLine)(GetParts().GetItem(i));
			line.SetPlaced(false);

			part = new NestPart((int)System.Math.Round((line.GetWidth() / this.precisionScale)), (int)System.Math.Round((line.GetHeight() / this.precisionScale)));
			part.SetCanRotate(line.IsRotatable());

			this.nestParts[i] = part;
		}

		this.changeMarker = 0;

		BuildSizeGroups();
		BuildPositionIndex();
	}
	/// <summary>
	/// Must be called after rotation algorithm. Updates parts rectangles.
	/// </summary>
	protected void ApplySegmentSelection() {
		CutLine line;
		for (int i = 0; i < GetParts().GetCount(); i++) {
			line = (CutLine)(GetParts().GetItem(i));
			line.SetPlaced(this.nestParts[i].Placed);
		}
	}

	private void BuildSizeGroups() {
		groupStarts.Clear();

		groupIndexByPart.SetCount(this.nestParts.Length);

		int cx = 0;
		int cy = 0;

		for (int i = 0; i < this.nestParts.Length; i++) {
			NestPart rect = this.nestParts[i];
			if (rect.Width != cx || rect.Height != cy) {
				groupStarts.Add(i);

				cx = rect.Width;
				cy = rect.Height;
			}

			// Groups are only contiguous runs of equal sizes. Two equal parts that are not
			// adjacent in nestParts land in different groups.
			groupIndexByPart.Set(i, groupStarts.GetCount() - 1);
		}
	}

	private void BuildPositionIndex() {
		indexByPosition.Clear();

		NestPart rect;
		IntList list;
		for (int i = 0; i < this.nestParts.Length; i++) {
			rect = this.nestParts[i];
			// Keyed by height. A rotatable part is also listed under its width.
			bool notFound = !indexByPosition.TryGetValue(rect.Height, out list);
			if (notFound) {
				list = new IntList();
				indexByPosition.Add(rect.Height, list);
			}
			list.Add(i);

			if (rect.CanRotate()) {
				notFound = !indexByPosition.TryGetValue(rect.Width, out list);
				if (notFound) {
					list = new IntList();
					indexByPosition.Add(rect.Width, list);
				}

				// use negative indexes for rotated parts!
				list.Add(-i - 1);
			}
		}
	}

	protected void CountUnselectedPerBoundary() {
		groupUnplacedCounts.SetCount(groupStarts.GetCount());
		int ny;// next
		int sum;
		for (int i = 0; i < groupStarts.GetCount(); i++) {
			// The last group runs to the end of nestParts.
			if (i == groupStarts.GetCount() - 1) {
				ny = this.nestParts.Length;
			} else {
				ny = groupStarts.Get(i + 1);
			}

			sum = 0;
			for (int j = groupStarts.Get(i); j < ny; j++) {
				if (!this.nestParts[j].Placed) {
					sum++;
				}
			}
			groupUnplacedCounts.Set(i, sum);
		}
	}

	/// <summary>
	/// Selects the part to be placed next. Returns whether a part was selected.
	/// </summary>
	/// <param name="nextIndex">Part to use if index is -1.</param>
	/// <param name="index">Index of the part in nestParts or -1.</param>
	/// <param name="rotate">Whether to rotate the selected part.</param>
	protected virtual bool SelectSegment(int nextIndex, int index, bool rotate) {
		// When no explicit index is given, the fallback part is always rotated. The rotate
		// argument is ignored in that case.
		if (index == -1) {
			index = nextIndex;
			rotate = true;
		}

		if (index != -1) {
			currentPart = this.nestParts[index];
			if (rotate) {
				currentPart.Rotate();
			}
		} else {
			currentPart = null;
		}
		this.lastIndex = index;

		return (this.lastIndex != -1);
	}

	/// <summary>
	/// Adds current part to the profile.
	/// </summary>
	protected virtual void AddSegmentToProfile() {
		// Raises each covered column by the part height. This assumes the part sits on the current
		// profile, so Y equals the old column height.
		for (int i = (currentPart.X + currentPart.Width) - 1; i >= currentPart.X; i--) {
			profile[i] += currentPart.Height;
		}
		if (currentPart.Y + currentPart.Height > maxExtent) {
			maxExtent = currentPart.Y + currentPart.Height;
		}
	}
	private void RemoveSegmentFromProfile() {
		for (int i = (currentPart.X + currentPart.Width) - 1; i >= currentPart.X; i--) {
			profile[i] -= currentPart.Height;
		}
	}

	/// <summary>Unmarks all parts as placed.</summary>
	protected virtual void ResetSegments() {
		for (int i = 0; i < this.nestParts.Length; i++) {
			this.nestParts[i].Reset();
		}
		this.changeMarker = 0;

		// RemainingCount starts at the total and goes down by one with each placement.
		this.RemainingCount = this.nestParts.Length;
	}
	protected void InitializeProfile() {
		// The array is sized to endBound, so positions below startBound exist but are never filled
		// or read by the run searches.
		this.profile = new int[GetEndBound()];
		for (int i = GetStartBound(); i < GetEndBound(); i++) {
			profile[i] = 0;
		}

		// values for optimizing
		this.minHeight = 0;
		this.minRunLength = GetEndBound();
		this.minRunStart = GetStartBound();
		this.maxExtent = 0;
	}
	protected void ApplyResults() {
		NestPart part;
		for (int i = 0; i < GetParts().GetCount(); i++) {
			part = this.nestParts[i];
			if (part.Placed) {
				CutLine rect = (CutLine)(GetParts().GetItem(i));
				// First returns the part to its orientation from before nesting. The turn for the
				// nested rotation is applied after the coordinates are set.
				if (this.initialStates[i] != rect.IsRotated()) {
					rect.Rotate();
				}
				rect.SetX(part.X * precisionScale);
				rect.SetY(part.Y * precisionScale);
				rect.SetSheetIndex(0);

				// restore any part rotation
				if (part.IsRotated()) {
					rect.Rotate();
				}
			}
		}

		GetCurrentSheet().SetHeight(this.maxExtent * this.precisionScale);
	}

	/// <summary>Gets widest run with lowest height.</summary>
	protected void FindLowestRun() {
		// Scans for the longest run at the lowest height. k = -1 marks that a new run starts at
		// the next equal column. Example: with profile 3,1,1,2,1 the result is start 1, length 2.
		this.minHeight = profile[GetStartBound()];
		this.minRunLength = 0;
		this.minRunStart = 0;

		int k = 0;
		int j = 1;
		for (int i = GetStartBound() + 1; i < GetEndBound(); i++) {
			// A new minimum resets the best run, so only runs at the final minimum height are
			// kept.
			if (profile[i] < this.minHeight) {
				this.minHeight = profile[i];
				j = 1;
				k = i;

				this.minRunLength = 0;
			} else if (profile[i] == this.minHeight) {
				j++;
				if (k == -1) {
					k = i;
				}
			} else if (profile[i] > this.minHeight) {
				if (j > this.minRunLength) {
					this.minRunStart = k;
					this.minRunLength = j;
				}
				k = -1;
				j = 0;
			}
		}

		// Closes a run that reaches endBound.
		if (j > this.minRunLength) {
			this.minRunStart = k;
			this.minRunLength = j;
		}
	}

	/// <summary>Gets first run with lowest height.</summary>
	protected void FindLowestRunCount() {
		// Unlike FindLowestRun, this keeps the first run at the minimum height. Later equal
		// columns past a higher one are ignored.
		this.minHeight = profile[GetStartBound()];
		this.minRunLength = 1;
		this.minRunStart = 0;

		bool passed = false;
		for (int i = GetStartBound() + 1; i < GetEndBound(); i++) {
			if (profile[i] < this.minHeight) {
				this.minHeight = profile[i];
				this.minRunLength = 1;
				this.minRunStart = i;

				passed = false;
			} else if (profile[i] == this.minHeight) {
				if (!passed) {
					this.minRunLength++;
				}
			} else if (profile[i] > this.minHeight) {
				passed = true;
			}
		}
	}

	/// <summary>
	/// Gets left datum height.
	/// </summary>
	protected int GetProfileBefore(int col) {
		if (col > GetStartBound()) {
			return profile[col - 1];
		}
		// This sentinel stands for an unbounded wall outside the range, so a run at the edge is
		// never raised to it alone.
		return 2000000000;
	}

	/// <summary>
	/// Gets right datum height.
	/// </summary>
	protected int GetProfileAt(int col) {
		if (col < GetEndBound()) {
			return profile[col];
		}
		return 2000000000;
	}

	protected void GetRunEdges(ref int left, ref int right) {
		left = GetProfileBefore(this.minRunStart);
		right = GetProfileAt(this.minRunStart + this.minRunLength);
	}

	/// <summary>
	/// Gets heights of the left and right bounds of the lowest run.
	/// </summary>
	protected void FindRunBoundaries(ref int left, ref int right) {
		left = 0;
		right = 0;

		int j = this.minRunStart;
		int k = this.minRunStart + this.minRunLength;
		left = GetProfileBefore(j);
		if (left == 2000000000) {
			return;
		}

		right = GetProfileAt(k);
		if (right == 2000000000) {
			return;
		}

		int k1;
		// Walks outward past equal heights to find which side rises first. A sentinel on either
		// side stops the walk with that side still at the sentinel.
		while (left == right) { // move left and right bounds while they are equal
			// move left
			while (left <= right) {
				j--;
				left = GetProfileBefore(j);
				if (left == 2000000000) {
					return;
				}
			}

			k1 = right;
			while (right <= k1) {
				k++;
				right = GetProfileAt(k);
				if (right == 2000000000) {
					return;
				}
			}
		}
	}

	/// <summary>
	/// Raises the lowest run to the lower of its bounds.
	/// </summary>
	protected void FillRunWithLowest() {
		// use the minimum height because it will always make sense to fit the part in between
		int k = 0;
		int j = 0;
		GetRunEdges(ref k, ref j);
		// The run is raised to the lower of its two neighbours, so it merges with that side and no
		// column exceeds either wall.
		if (k > j) {
			k = j;
		}

		for (int i = (this.minRunStart + this.minRunLength) - 1; i >= this.minRunStart; i--) {
			profile[i] = k;
		}
	}

	/// <summary>
	/// Sets all datums to the given height.
	/// </summary>
	protected void FillProfile(int height) {
		for (int i = GetStartBound(); i < GetEndBound(); i++) {
			profile[i] = height;
		}
	}

	/// <summary>Places current part at the start of the lowest run.</summary>
	protected void PlaceSegmentAtStart() {
		this.currentPart.X = this.minRunStart;
		this.currentPart.Y = profile[this.minRunStart];
		this.currentPart.Placed = true;
		// Shrinks the run from its start so that the next part goes right after this one.
		this.minRunStart += this.currentPart.Width;
		this.minRunLength -= this.currentPart.Width;
		OnSegmentPlaced();
	}

	/// <summary>
	/// Places current part in the lowest run, at its end when the direction points to the higher bound, otherwise at its start.
	/// </summary>
	protected void PlaceSegmentByDirection(sbyte direction) {
		int k = 0;
		int j = 0;
		FindRunBoundaries(ref k, ref j);

		this.currentPart.Y = profile[this.minRunStart];

		// A positive product puts the part against the right end of the run. Only in the
		// left-aligned case does the run start move.
		if ((j - k) * direction > 0) {
			this.currentPart.X = this.minRunStart + this.minRunLength - this.currentPart.Width;
		} else {
			this.currentPart.X = this.minRunStart;
			this.minRunStart += this.currentPart.Width;
		}

		this.currentPart.Placed = true;
		this.minRunLength -= this.currentPart.Width;
		OnSegmentPlaced();
	}

	/// <summary>
	/// Updates totals and buffer.
	/// </summary>
	protected virtual void OnSegmentPlaced() {
		this.RemainingCount--;
		AddSegmentToProfile();
	}

	/// <summary>Unsets properties and updates the profile.</summary>
	protected void RemoveSegment(ref NestPart part) {
		part.Placed = false;
		// Keeps changeMarker at or below the lowest index removed so far.
		if (this.changeMarker > this.lastIndex) {
			this.changeMarker = this.lastIndex;
		}
		OnSegmentRemoved();
	}
	/// <summary>Updates totals and removes the current part from the profile.</summary>
	protected virtual void OnSegmentRemoved() {
		this.RemainingCount++;
		RemoveSegmentFromProfile();
	}
	protected virtual bool IsSegmentAllowed(int number) {
		return false;
	}
	/// <summary>
	/// Gets placed part with the largest y + height.
	/// </summary>
	protected void FindLastSelectedEnd(ref int index, ref int maxEnd) {
		maxEnd = 0;
		// Scanning from the end with a strict comparison means that, among ties, the lowest index
		// wins. The index is left unchanged when no part is placed.
		for (int i = this.nestParts.Length - 1; i >= 0; i--) {
			if (this.nestParts[i].Placed) {
				int end = this.nestParts[i].Y + this.nestParts[i].Height;
				if (end > maxEnd) {
					index = i;
					maxEnd = end;
				}
			}
		}
	}

	/// <summary>Rebuilds the profile from the placed parts.</summary>
	protected void RebuildProfile() {
		// clear buffer
		for (int i = GetEndBound() - 1; i >= GetStartBound(); i--) {
			profile[i] = 0;
		}

		for (int i = this.nestParts.Length - 1; i >= 0; i--) {
			int k1;
			int k2;
			int j2;

			NestPart rect = this.nestParts[i];
			if (rect.Placed) {
				j2 = rect.X + rect.Width;
				// Parts reaching past endBound are left out. Each column takes the highest top
				// edge, so overlaps do not add up as they do in AddSegmentToProfile.
				if (j2 <= GetEndBound()) {
					k2 = rect.Y + rect.Height;
					for (k1 = j2 - 1; k1 >= rect.X; k1--) {
						if (k2 > profile[k1]) {
							profile[k1] = k2;
						}
					}
				}
			}
		}
	}

	protected override void RestoreState() {
		base.RestoreState();

		for (int i = 0; i < GetParts().GetCount(); i++) {
			this.nestParts[i].Placed = ((CutLine)(GetParts().GetItem(i))).IsPlaced();
		}
	}

	/// <summary>Computes the precision scale.</summary>
	protected override void OnBeforePlace() {
		ComputePrecisionScale();
	}

	/// <summary>Updates parts after layout.</summary>
	protected override void OnBeforeLayout() {
		ApplySegmentSelection();
	}

	private void DetectUniformWidth() {
		this.uniformWidth = false;

		int k;
		int j = 0;
		for (int i = 0; i < GetStocks().GetCount(); i++) {
			k = (int)Math.Round(GetStocks().GetItem(i).GetHeight() / this.precisionScale);
			// A j of 0 means no stock has been read yet. Any two different stock heights clear the
			// flag.
			if (j > 0 && k != j) {
				return;
			}
			j = k;
		}

		for (int i = 0; i < this.nestParts.Length; i++) {
			// With no stocks, j stays 0, and the flag is only set if every part has height 0.
			if (this.nestParts[i].Height != j) {
				return;
			}
		}

		this.uniformWidth = true;
	}

	/// <summary>
	/// Override to provide additional initializations before packing.
	/// </summary>
	protected override bool PlaceParts() {
		PreparePartOrientation();

		GetStocks().ResetItems();
		SortStocks();
		// Stocks are reset and sorted before the sheet is picked. The buffer is sized from that
		// sheet before any nest parts are built.
		this.CurrentSheet = GetStocks().GetItem(GetStocks().FindLargestItemIndex(false));
		if (!TryResizeBuffer()) {
			return false;
		}

		CreateNestParts();
		DetectUniformWidth();
		return true;
	}

	/// <summary>Gets pattern name.</summary>
	protected string BuildKey(int width, int height, int count, int colorIndex) {
		string widthText = width.ToString();
		string heightText = height.ToString();
		string countText = count.ToString();
		string colorText = colorIndex.ToString();

		// Capacity is the four digit strings plus three underscores.
		StringBuilder builder = new StringBuilder(widthText.Length + heightText.Length + countText.Length + colorText.Length + 1 + 1 + 1);
		builder.Append(widthText);
		builder.Append('_');
		builder.Append(heightText);
		builder.Append('_');
		builder.Append(countText);
		builder.Append('_');
		builder.Append(colorText);

		return builder.ToString();
	}

	/// <summary>Creates the result map.</summary>
	protected override void BuildResult() {
		if (GetCurrentSheet() != null) {
			Evaluator = new StockCutMap(GetParts(), GetStocks(), GetCurrentSheet().GetWidth(), GetCurrentSheet().GetHeight(), this.precisionScale);
		} else {
			// just a preview
			Evaluator = new StockCutMap(GetParts(), GetStocks(), 0, 0, this.precisionScale);
		}
	}

	public int CountUnselected() {
		int result = 0;
		for (int i = 0; i < this.nestParts.Length; i++) {
			if (!this.nestParts[i].Placed) {
				result++;
			}
		}
		return result;
	}

	public double GetPrecisionScale() {
		return this.precisionScale;
	}

	public bool IsUniform() {
		return this.uniformWidth;
	}
	#endregion
}
