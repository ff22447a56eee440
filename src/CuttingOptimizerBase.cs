/*
 * Runs one optimization over a shared parts list and stock list. Optimize validates the input,
 * makes the widest stock the current sheet, checks part sizes, cut length and waste limits against
 * it, then calls the subclass's PlaceParts. After placement succeeds it checks pairwise overlaps,
 * computes the waste ratio, sorts the parts, calls BuildResult, checks nesting regions and groups
 * stocks into segments. Any failing step stops the run and leaves its reason in ErrorMessage.
 * SaveState and RestoreState let a subclass snapshot and roll back parts, stocks and selection.
 */
using System;
using System.Collections.Generic;

[System.Runtime.InteropServices.ComVisible(false)]
public abstract class CuttingOptimizerBase
{
	/// <summary>
	/// Orders placed parts first, then by sheet index, then Y, then X. Every Piece is cast to
	/// CutLine, so the list must hold only CutLine objects for sorting to work.
	/// </summary>
	private sealed class PartComparer : IComparer<Piece>
	{
		public int Compare(Piece x, Piece y)
		{
			CutLine first = (CutLine)x;
			CutLine second = (CutLine)y;
			if (first.IsPlaced() != second.IsPlaced())
			{
				if (first.IsPlaced())
				{
					return -1;
				}
				return 1;
			}
			int order = first.GetSheetIndex() - second.GetSheetIndex();
			if (order == 0)
			{
				// Math.Sign turns the double difference into -1, 0 or 1; a plain int cast would
				// truncate a gap of 0.4 to 0 and treat the parts as equal.
				order = Math.Sign(first.GetY() - second.GetY());
				if (order == 0)
				{
					order = Math.Sign(first.GetX() - second.GetX());
				}
			}
			return order;
		}
	}

	private double wasteRatio;

	private int currentStockIndex;

	private int sheetLimit;

	private int placedCount;

	private CapacityRule parts;

	private SeriesList stocks;

	private GuideLines options;

	private List<Coordinate> segments;

	/// <summary>
	/// At 1E+20 the default exceeds any practical sheet or part size, so cut length checks pass
	/// until a smaller limit is set.
	/// </summary>
	private double maxCutLength = 1E+20;

	private double minimalWaste;

	private double maximalWaste;

	private bool enforceMinWidth = true;

	private CutDirection cutMode = CutDirection.Both;

	private ObjectiveKind wasteMode = ObjectiveKind.Any;

	protected RouteGroup CurrentSheet;

	protected string ErrorMessage;

	protected ItemEvaluatorBase Evaluator;

	protected int SelectedIndex = 1;

	protected int StepCount;

	protected int RemainingCount;

	protected int SavedSelectedIndex;

	/// <summary>
	/// Preallocated targets for SaveState; data goes into them through CopyFrom instead of storing
	/// references to the live lists.
	/// </summary>
	protected CapacityRule SavedParts = new CapacityRule();

	protected SeriesList SavedStocks = new SeriesList(0.0, 0.0);

	protected abstract bool PlaceParts();

	protected abstract void BuildResult();

	protected int GetCurrentStockIndex()
	{
		return this.currentStockIndex;
	}

	/// <summary>
	/// There must be a stock, and every stock needs a positive width and height. Otherwise waste
	/// and fit checks would divide by zero or accept nothing.
	/// </summary>
	protected virtual bool ValidateInput()
	{
		// A missing part list fails without setting ErrorMessage, so the caller sees the empty
		// message Optimize set.
		if (this.GetParts() == null || this.GetStocks() == null || this.GetStocks().GetCount() == 0)
		{
			return false;
		}
		for (int i = 0; i < this.GetStocks().GetCount(); i++)
		{
			if (this.GetStocks().GetItem(i).GetWidth() <= 0.0 || this.GetStocks().GetItem(i).GetHeight() <= 0.0)
			{
				this.ErrorMessage = $"Size of stock sheet {i} is incorrect.";
				return false;
			}
		}
		return true;
	}

	protected void ComputeWaste()
	{
		// Total starts at 1.0 so there is a denominator even with no active stocks and no current
		// sheet. With active stocks it is their total value, otherwise the current sheet's area.
		// Example: total 200 and active total 150 give 1 - 150/200 = 0.25.
		double total = 1.0;
		if (this.GetStocks().GetActiveCount() == 0)
		{
			if (this.CurrentSheet != null)
			{
				total = this.CurrentSheet.GetArea();
			}
		}
		else
		{
			total = this.GetStocks().GetTotalValue();
		}
		double activeTotal = this.GetStocks().GetActiveTotal();
		this.wasteRatio = 1.0 - activeTotal / total;
	}

	protected void SelectLargestStock()
	{
		// Chooses by width only, and the strict comparison keeps the first of equal widths. It
		// neither sets currentStockIndex nor calls OnStockSelected, so the index may disagree with
		// CurrentSheet until SelectFirstStock or SelectStock runs.
		double maxWidth = 0.0;
		for (int i = 0; i < this.stocks.GetCount(); i++)
		{
			if (this.stocks.GetItem(i).GetWidth() > maxWidth)
			{
				this.CurrentSheet = this.stocks.GetItem(i);
				maxWidth = this.CurrentSheet.GetWidth();
			}
		}
	}

	protected void SelectFirstStock()
	{
		this.currentStockIndex = 0;
		this.CurrentSheet = this.stocks.GetItem(this.currentStockIndex);
		this.OnStockSelected();
	}

	protected void SelectStock(int index)
	{
		// The index is read back from the list after SelectItem, so currentStockIndex follows
		// whatever index the list accepted.
		this.stocks.SelectItem(index);
		this.currentStockIndex = this.stocks.GetSelectedIndex();
		this.CurrentSheet = this.stocks.GetItem(this.currentStockIndex);
		this.OnStockSelected();
	}

	protected virtual void OnStockSelected()
	{
	}

	protected virtual bool TryNextStock()
	{
		// Past the last stock the index stays one beyond the end and CurrentSheet becomes null;
		// callers must not use GetCurrentSheet after a false result.
		this.currentStockIndex++;
		if (this.currentStockIndex < this.stocks.GetCount())
		{
			this.SelectStock(this.currentStockIndex);
			return true;
		}
		this.CurrentSheet = null;
		return false;
	}

	protected virtual bool IsCoil()
	{
		return false;
	}

	protected virtual void SaveState()
	{
		// Copies into the saved objects rather than swapping references; RestoreState copies back
		// into the live instances, so objects returned earlier by GetParts and GetStocks remain
		// the ones in use.
		this.SavedParts.CopyFrom(this.GetParts());
		this.SavedStocks.CopyFrom(this.GetStocks());
		this.SavedSelectedIndex = this.GetSelectedIndex();
	}

	protected virtual void RestoreState()
	{
		this.GetParts().CopyFrom(this.SavedParts);
		this.GetStocks().CopyFrom(this.SavedStocks);
		this.SelectedIndex = this.SavedSelectedIndex;
	}

	protected virtual void OnBeforePlace()
	{
	}

	protected virtual void OnBeforeLayout()
	{
	}

	/// <summary>
	/// Transposes each piece by swapping X with Y and width with height, so running it twice
	/// restores the geometry. A null rule is ignored.
	/// </summary>
	protected void SwapPartDimensions(CapacityRule rule)
	{
		if (rule != null)
		{
			for (int i = 0; i < rule.GetCount(); i++)
			{
				Piece piece = rule.GetItem(i);
				double swap = piece.GetX();
				piece.SetX(piece.GetY());
				piece.SetY(swap);
				swap = piece.GetWidth();
				piece.SetWidth(piece.GetHeight());
				piece.SetHeight(swap);
			}
		}
	}

	protected void RotateParts()
	{
		this.SwapPartDimensions(this.GetParts());
		this.GetStocks().SwapDimensions();
	}

	/// <summary>
	/// A fixed-orientation part fails when its width exceeds the limit; a rotatable part fails only
	/// when both sides exceed it. Example with limit 100: a rotatable 120 by 80 part passes, a
	/// non-rotatable one fails. The first failing part sets ErrorMessage with the reason appended.
	/// </summary>
	protected bool CheckPartsFit(double limit, string reason)
	{
		for (int i = 0; i < this.GetParts().GetCount(); i++)
		{
			CutLine part = (CutLine)this.GetParts().GetItem(i);
			if ((!part.IsRotatable() && part.GetWidth() > limit) || (part.IsRotatable() && part.GetWidth() > limit && part.GetHeight() > limit))
			{
				this.ErrorMessage = $"Part {part.GetName()} cannot be placed {reason}";
				return false;
			}
		}
		return true;
	}

	protected virtual bool CheckStockWidth()
	{
		return this.CheckPartsFit(this.GetCurrentSheet().GetWidth(), "because stock has a small width.");
	}

	private bool CheckWasteLimits()
	{
		// Any skips all checks. MinimalWaste needs both sides of every part to be at least the
		// minimal size. WasteRange rejects a part if either side lies strictly between the minimal
		// and maximal sizes. Example with 10 and 50: a 30 by 60 part fails on its width, a 60 by 5
		// part passes.
		if (this.GetWasteMode() == ObjectiveKind.Any)
		{
			return true;
		}
		for (int i = 0; i < this.GetParts().GetCount(); i++)
		{
			CutLine part = (CutLine)this.GetParts().GetItem(i);
			if (this.GetWasteMode() == ObjectiveKind.MinimalWaste)
			{
				if (part.GetWidth() < this.GetMinimalWaste())
				{
					string name = ((!(part.GetName() == string.Empty)) ? part.GetName() : i.ToString());
					this.ErrorMessage = $"Part {name} size={part.GetWidth()} is less than minimal waste size ({this.GetMinimalWaste()})";
					return false;
				}
				if (part.GetHeight() < this.GetMinimalWaste())
				{
					string name = ((!(part.GetName() == string.Empty)) ? part.GetName() : i.ToString());
					this.ErrorMessage = $"Part {name} (heigth={part.GetHeight()}) is less than minimal waste size ({this.GetMinimalWaste()})";
					return false;
				}
				continue;
			}
			if (this.GetWasteMode() != ObjectiveKind.WasteRange || ((!(part.GetWidth() > this.GetMinimalWaste()) || !(part.GetWidth() < this.GetMaximalWaste())) && (!(part.GetHeight() > this.GetMinimalWaste()) || !(part.GetHeight() < this.GetMaximalWaste()))))
			{
				continue;
			}
			string displayName;
			if (part.GetName() == string.Empty)
			{
				displayName = i.ToString();
			}
			else
			{
				displayName = part.GetName();
			}
			this.ErrorMessage = $"Part {displayName} is bigger than minimal and smaller than maximal waste sizes";
			return false;
		}
		return true;
	}

	protected bool CheckMaxCutLength(double limit)
	{
		for (int i = 0; i < this.GetParts().GetCount(); i++)
		{
			CutLine part = (CutLine)this.GetParts().GetItem(i);
			// Unlike CheckPartsFit, rotation is ignored: either side above the limit fails the
			// part.
			if (!(part.GetWidth() > limit) && !(part.GetHeight() > limit))
			{
				continue;
			}
			string name = ((!(part.GetName() == string.Empty)) ? part.GetName() : i.ToString());
			this.ErrorMessage = $"Part {name} is bigger than maximum cut length.";
			return false;
		}
		return true;
	}

	/// <summary>
	/// For coil stocks an overlong side does not fail alone: an overlong height switches the cut
	/// mode to Horizontal, an overlong width to Vertical, and only both together fail. Otherwise an
	/// overlong width fails outright, and then every part side is checked against the limit.
	/// </summary>
	protected bool CheckCutLength()
	{
		bool widthTooLong = this.GetMaxCutLength() < this.GetCurrentSheet().GetWidth();
		if (this.IsCoil())
		{
			if (this.GetMaxCutLength() < this.GetCurrentSheet().GetHeight())
			{
				if (widthTooLong)
				{
					this.ErrorMessage = "Maximum cut length is smaller then sheet width or height.";
					return false;
				}
				this.SetCutMode(CutDirection.Horizontal);
			}
			else if (widthTooLong)
			{
				this.SetCutMode(CutDirection.Vertical);
			}
		}
		else
		{
			if (widthTooLong)
			{
				this.ErrorMessage = "Maximum cut length is smaller then coil width.";
				return false;
			}
			return this.CheckMaxCutLength(this.GetMaxCutLength());
		}
		return true;
	}

	/// <summary>
	/// Parts overlap only when both are placed on the same sheet and intersect by more than 0.0001
	/// on both axes, so touching edges do not count. Example: x 0 width 10 against x 10 gives 0 +
	/// 10 &lt;= 10 + 0.0001, no overlap.
	/// </summary>
	private bool PartsOverlap(int firstIndex, int secondIndex)
	{
		CutLine first = (CutLine)this.GetParts().GetItem(firstIndex);
		CutLine second = (CutLine)this.GetParts().GetItem(secondIndex);
		if (!first.IsPlaced() || !second.IsPlaced() || first.GetSheetIndex() != second.GetSheetIndex())
		{
			return false;
		}
		if (first.GetX() + 0.0001 >= second.GetX() + second.GetWidth() || first.GetX() + first.GetWidth() <= second.GetX() + 0.0001 || first.GetY() + first.GetHeight() <= second.GetY() + 0.0001 || first.GetY() + 0.0001 >= second.GetY() + second.GetHeight())
		{
			return false;
		}
		return true;
	}

	protected bool OverlapsPartRegion(int partIndex, int sheetIndex, double left, double top, double right, double bottom)
	{
		return this.OverlapsRegion((CutLine)this.GetParts().GetItem(partIndex), sheetIndex, left, top, right, bottom);
	}

	protected bool OverlapsRegion(CutLine part, int sheetIndex, double left, double top, double right, double bottom)
	{
		if (!part.IsPlaced() || part.GetSheetIndex() != sheetIndex)
		{
			return false;
		}
		if (part.GetX() + 0.0001 >= right || part.GetX() + part.GetWidth() <= left + 0.0001 || part.GetY() + part.GetHeight() <= top + 0.0001 || part.GetY() + 0.0001 >= bottom)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Compares each pair once, quadratic in the part count, and stops at the first overlap.
	/// Unnamed parts in that pair are given their index as name, so this check can change part
	/// names.
	/// </summary>
	protected virtual bool CheckIntersections()
	{
		for (int i = 0; i < this.GetParts().GetCount(); i++)
		{
			for (int j = i + 1; j < this.GetParts().GetCount(); j++)
			{
				if (!this.PartsOverlap(i, j))
				{
					continue;
				}
				CutLine first = (CutLine)this.GetParts().GetItem(i);
				CutLine second = (CutLine)this.GetParts().GetItem(j);
				if (first.GetName() == null || first.GetName() == string.Empty)
				{
					first.SetName(i.ToString());
				}
				if (second.GetName() == null || second.GetName() == string.Empty)
				{
					second.SetName(j.ToString());
				}
				this.ErrorMessage = $"Internal intersection error on sheet {first.GetSheetIndex()} ({first.GetName()}:{second.GetName()}). Please contact the vender.";
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Without an evaluator there is nothing to check. For each placed part the evaluator gives a
	/// region count and an offset passed as the sheet index; each region, filled in by Combine,
	/// must not overlap any placed part on that sheet.
	/// </summary>
	protected virtual bool CheckNestingIntersections()
	{
		if (this.GetPattern() == null)
		{
			return true;
		}
		DoublePoint start = new DoublePoint(0.0, 0.0);
		DoublePoint end = new DoublePoint(0.0, 0.0);
		for (int i = 0; i < this.GetParts().GetCount(); i++)
		{
			if (!((CutLine)this.GetParts().GetItem(i)).IsPlaced())
			{
				continue;
			}
			int count = this.GetPattern().GetValue(i);
			int offset = this.GetPattern().GetOffset(i);
			for (int j = 0; j < count; j++)
			{
				this.GetPattern().Combine(i, j, ref start, ref end);
				for (int k = 0; k < this.GetParts().GetCount(); k++)
				{
					if (this.OverlapsPartRegion(k, offset, start.X, start.Y, end.X, end.Y))
					{
						this.ErrorMessage = string.Format("Nesting intersection error ({0}.{1}:{2}). Please contact the vender.", i, j, ((CutLine)this.GetParts().GetItem(k)).GetName());
						return false;
					}
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Nesting is allowed in Vertical and Both modes, cutting in Horizontal and Both, so Both
	/// enables each.
	/// </summary>
	protected bool IsNestingEnabled()
	{
		if (this.GetCutMode() != CutDirection.Vertical)
		{
			return this.GetCutMode() == CutDirection.Both;
		}
		return true;
	}

	protected bool IsCuttingEnabled()
	{
		if (this.GetCutMode() != CutDirection.Horizontal)
		{
			return this.GetCutMode() == CutDirection.Both;
		}
		return true;
	}

	protected virtual int GetMaxSegmentSize()
	{
		return 1000000000;
	}

	/// <summary>
	/// Groups consecutive rotatable stocks with the same label into runs stored as (start, length);
	/// a non-rotatable stock ends the run and is left out, and a run is split when it reaches
	/// GetMaxSegmentSize stocks. Example: rotatable a, rotatable a, fixed, rotatable b give (0, 2)
	/// and (3, 1); with a maximum of 1 they give (0, 1), (1, 1) and (3, 1).
	/// </summary>
	protected virtual void BuildSegments()
	{
		int maxSize = this.GetMaxSegmentSize();
		this.segments.Clear();
		string label = string.Empty;
		int runStart = -1;
		for (int i = 0; i < this.GetStocks().GetCount(); i++)
		{
			RouteGroup sheet = this.GetStocks().GetItem(i);
			if (!sheet.GetCanRotate())
			{
				label = string.Empty;
				if (runStart != -1)
				{
					this.segments.Add(new Coordinate(runStart, i - runStart));
				}
				runStart = -1;
			}
			else if (runStart == -1 || sheet.GetLabel() != label || i - runStart == maxSize)
			{
				label = sheet.GetLabel();
				if (runStart != -1)
				{
					this.segments.Add(new Coordinate(runStart, i - runStart));
				}
				runStart = i;
			}
		}
		if (runStart != -1)
		{
			this.segments.Add(new Coordinate(runStart, this.GetStocks().GetCount() - runStart));
		}
	}

	public bool Optimize()
	{
		// Cleared first so a failure that sets no message leaves an empty string rather than text
		// from an earlier run.
		this.ErrorMessage = string.Empty;
		if (!this.ValidateInput())
		{
			return false;
		}
		// Must precede CheckStockWidth and CheckCutLength, which both read CurrentSheet.
		this.SelectLargestStock();
		if (this.IsMinWidthEnforced() && !this.CheckStockWidth())
		{
			return false;
		}
		if (!this.CheckCutLength())
		{
			return false;
		}
		if (!this.CheckWasteLimits())
		{
			return false;
		}
		this.OnBeforePlace();
		bool success = false;
		// An exception from the subclass becomes ErrorMessage and a false result instead of
		// propagating.
		try
		{
			success = this.PlaceParts();
		}
		catch (Exception ex)
		{
			this.ErrorMessage = "Internal error: " + ex.Message;
		}
		if (success)
		{
			this.OnBeforeLayout();
			success = this.CheckIntersections();
			if (success)
			{
				this.ComputeWaste();
				// Sorting precedes BuildResult so the result sees parts in sheet, Y, X order with
				// unplaced parts last.
				this.GetParts().Sort(new PartComparer());
				this.BuildResult();
				success = this.CheckNestingIntersections();
				if (success && this.GetSegments() != null)
				{
					this.BuildSegments();
				}
				// Updated only when placement and the overlap check succeeded, even if the nesting
				// check then failed; otherwise the previous count remains. RemainingCount comes
				// from the subclass.
				this.placedCount = this.GetParts().GetCount() - this.RemainingCount;
			}
		}
		return success;
	}

	public RouteGroup GetCurrentSheet()
	{
		return this.CurrentSheet;
	}

	public CapacityRule GetParts()
	{
		return this.parts;
	}

	public void SetParts(CapacityRule value)
	{
		this.parts = value;
	}

	public SeriesList GetStocks()
	{
		return this.stocks;
	}

	public void SetStocks(SeriesList value)
	{
		this.stocks = value;
	}

	public string GetErrorMessage()
	{
		return this.ErrorMessage;
	}

	public int GetSelectedIndex()
	{
		return this.SelectedIndex;
	}

	public double GetWasteRatio()
	{
		return this.wasteRatio;
	}

	public ItemEvaluatorBase GetPattern()
	{
		return this.Evaluator;
	}

	public CutDirection GetCutMode()
	{
		return this.cutMode;
	}

	public void SetCutMode(CutDirection value)
	{
		this.cutMode = value;
	}

	public ObjectiveKind GetWasteMode()
	{
		return this.wasteMode;
	}

	public void SetWasteMode(ObjectiveKind value)
	{
		this.wasteMode = value;
	}

	public double GetMinimalWaste()
	{
		return this.minimalWaste;
	}

	public void SetMinimalWaste(double value)
	{
		this.minimalWaste = value;
	}

	public double GetMaximalWaste()
	{
		return this.maximalWaste;
	}

	public void SetMaximalWaste(double value)
	{
		this.maximalWaste = value;
	}

	public double GetMaxCutLength()
	{
		return this.maxCutLength;
	}

	public void SetMaxCutLength(double value)
	{
		this.maxCutLength = value;
	}

	public List<Coordinate> GetSegments()
	{
		return this.segments;
	}

	public void SetSegments(List<Coordinate> value)
	{
		this.segments = value;
	}

	public GuideLines GetOptions()
	{
		return this.options;
	}

	public void SetOptions(GuideLines value)
	{
		this.options = value;
	}

	public int GetSheetLimit()
	{
		return this.sheetLimit;
	}

	public void SetSheetLimit(int value)
	{
		this.sheetLimit = value;
	}

	public bool IsMinWidthEnforced()
	{
		return this.enforceMinWidth;
	}

	public void SetEnforceMinWidth(bool value)
	{
		this.enforceMinWidth = value;
	}

	public int GetPlacedCount()
	{
		return this.placedCount;
	}
}
