using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;

/// <summary>
/// The engine's back end: it takes the parts and sheets into the task, runs the calculation the
/// task's method code names, and keeps the results in sheet coordinates: the placed parts, the
/// remnants, the sheets, the cuts, the trim lines, the layouts and the index maps between input
/// and result order.
/// </summary>
[ComVisible(false)]
public sealed class LayoutManager
{
	private NestingSettings settings;

	private int maxPartSizes;

	private int maxSheetSizes;

	private CapacityRule resultParts = new CapacityRule();

	private CapacityRule remainingParts = new CapacityRule();

	private SeriesList sheets = new SeriesList(0.0, 0.0);

	private RouteSet cuts = new RouteSet();

	private GuideLines trimCuts = new GuideLines();

	private List<Coordinate> layouts = new List<Coordinate>();

	private ItemEvaluatorBase partCuts;

	private double elapsedTime;

	private IntList inputToResult = new IntList();

	private IntList resultToInput = new IntList();

	private bool hasResult;

	public LayoutManager()
	{
	}

	/// <summary>
	/// Runs the calculation for the task's method code. Returns "" on success, else the reason.
	/// </summary>
	public string Calculate()
	{
		ClearResults();
		NestingSettings task = settings;
		task.CollectAllPartLines(resultParts);
		task.BuildLayout(sheets);
		// The waste limits grow by the saw, as the parts do, for the run only.
		task.ExpandWasteSizes();
		double saw = task.GetSawWidth();
		int repeatCount = task.CanPrecut() ? task.GetPrecutMaxCount() : 0;
		CuttingOptimizerBase optimizer = OptimizerFactory.Create(task.GetCuttingMethod(), repeatCount, task.GetPrecutMin(), task.GetPrecutMax(), task.GetPrecutGap(), task.GetPrecutMinCutoff(), cuts, remainingParts, layouts, task.GetMaxReferenceCount(), 0.0, 0.0, 0.0, 0.0, task.GetWastePartControl(), task.GetWasteSizeMin(), task.GetWasteSizeMax(), task.GetMultiSheetFillRatioMin(), task.GetPatternScale(), task.GetMaxPatternSize(), task.PrecisionDigits);
		optimizer.SetParts(resultParts);
		optimizer.SetStocks(sheets);
		optimizer.SetCutMode(task.GetOrientation());
		optimizer.SetEnforceMinWidth(task.GetCompleteMode());
		if (task.GetUseMaxCutLength())
		{
			optimizer.SetMaxCutLength(task.GetMaxCutLength() + saw);
		}
		Stopwatch timer = Stopwatch.StartNew();
		bool ok = optimizer.Optimize();
		elapsedTime = timer.Elapsed.TotalSeconds;
		task.ShrinkWasteSizes();
		if (!ok)
		{
			ClearResults();
			string message = optimizer.GetErrorMessage();
			return message != string.Empty ? message : "Could not calculate the layout";
		}
		partCuts = optimizer.GetPattern();
		partCuts.Configure(task.GetTrimLeft(), task.GetTrimTop(), saw);
		// Back from solver sizes, which hold one saw width, to sheet coordinates.
		task.ApplyTrimOffset(resultParts);
		task.ApplyTrimOffset(remainingParts);
		task.OffsetLayout(sheets);
		task.AddGuideLines(sheets, trimCuts, saw, task.GetOrientation() == CutDirection.Vertical);
		cuts.Layout(task.GetTrimLeft(), task.GetTrimRight(), task.GetTrimTop(), task.GetTrimBottom(), saw, sheets);
		for (int i = 0; i < resultParts.GetCount(); i++)
		{
			int input = (int)resultParts.GetItem(i).GetTag();
			resultToInput.Add(input);
			inputToResult.Set(input, i);
		}
		hasResult = true;
		return string.Empty;
	}

	/// <summary>
	/// Drops the results; the input-to-result map keeps one -1 entry per input part.
	/// </summary>
	private void ClearResults()
	{
		hasResult = false;
		resultParts.Clear();
		remainingParts.Clear();
		sheets.ClearItems();
		cuts.ClearAll();
		trimCuts.Clear();
		layouts.Clear();
		partCuts = null;
		resultToInput.SetCount(0);
		inputToResult.SetCount(0);
		for (int i = 0; i < settings.GetParts().GetCount(); i++)
		{
			inputToResult.Add(-1);
		}
	}

	/// <summary>
	/// Empties the parts, the sheets and the results; the settings stay.
	/// </summary>
	public void Clear()
	{
		settings.GetParts().Clear();
		settings.GetStocks().Clear();
		ClearResults();
	}

	/// <summary>
	/// Counts the distinct sizes in the list, with the given one too.
	/// </summary>
	private static int CountSizes(ItemList items, double width, double height)
	{
		List<KeyValuePair<double, double>> sizes = new List<KeyValuePair<double, double>>();
		sizes.Add(new KeyValuePair<double, double>(width, height));
		for (int i = 0; i < items.GetCount(); i++)
		{
			KeyValuePair<double, double> size = new KeyValuePair<double, double>(items.GetItem(i).GetWidth(), items.GetItem(i).GetHeight());
			if (!sizes.Contains(size))
			{
				sizes.Add(size);
			}
		}
		return sizes.Count;
	}

	/// <summary>
	/// Adds count parts; false when there are none to add or the part would take the number of
	/// distinct part sizes past the licence's limit.
	/// </summary>
	public bool AddPart(double width, double height, int count, string name, bool rotatable)
	{
		if (count <= 0 || CountSizes(settings.GetParts(), width, height) > maxPartSizes)
		{
			return false;
		}
		settings.AddPartItems(width, height, count, name, !rotatable);
		for (int i = 0; i < count; i++)
		{
			inputToResult.Add(-1);
		}
		return true;
	}

	/// <summary>
	/// Adds count sheets, or an unlimited supply when count is 0 or less; false when the sheet
	/// would take the number of distinct sheet sizes past the licence's limit.
	/// </summary>
	public bool AddSheet(double width, double height, int count, string name, int priority)
	{
		if (CountSizes(settings.GetStocks(), width, height) > maxSheetSizes)
		{
			return false;
		}
		settings.AddStockSheets(width, height, count, name, priority);
		return true;
	}

	/// <summary>
	/// False, with the sheet -1, for an index outside the result or a part left unplaced.
	/// </summary>
	public bool GetResultPart(int resultIndex, out int sheetNo, out double width, out double height, out double x, out double y, out bool rotated, out string name)
	{
		sheetNo = -1;
		width = height = x = y = 0.0;
		rotated = false;
		name = string.Empty;
		if (resultIndex < 0 || resultIndex >= resultParts.GetCount())
		{
			return false;
		}
		CutLine part = (CutLine)resultParts.GetItem(resultIndex);
		width = part.GetWidth();
		height = part.GetHeight();
		x = part.GetX();
		y = part.GetY();
		rotated = part.IsRotated();
		name = part.GetName();
		if (!part.IsPlaced())
		{
			return false;
		}
		sheetNo = part.GetSheetIndex();
		return true;
	}

	public bool GetRemainingPart(int wasteIndex, out int sheetNo, out double width, out double height, out double x, out double y, out string name)
	{
		sheetNo = -1;
		width = height = x = y = 0.0;
		name = string.Empty;
		if (wasteIndex < 0 || wasteIndex >= remainingParts.GetCount())
		{
			return false;
		}
		CutLine piece = (CutLine)remainingParts.GetItem(wasteIndex);
		sheetNo = piece.GetSheetIndex();
		width = piece.GetWidth();
		height = piece.GetHeight();
		x = piece.GetX();
		y = piece.GetY();
		name = piece.GetName();
		return true;
	}

	/// <summary>
	/// Indexes of the listed pieces on the sheet; placed ones only when onlyPlaced is set. Null
	/// without a result or for a sheet that does not exist.
	/// </summary>
	private IntList GetPiecesOnSheet(CapacityRule pieces, int sheetNo, bool onlyPlaced)
	{
		if (!hasResult || sheetNo < 0 || sheetNo >= sheets.GetCount())
		{
			return null;
		}
		IntList indexes = new IntList();
		for (int i = 0; i < pieces.GetCount(); i++)
		{
			CutLine piece = (CutLine)pieces.GetItem(i);
			if (piece.GetSheetIndex() == sheetNo && (!onlyPlaced || piece.IsPlaced()))
			{
				indexes.Add(i);
			}
		}
		return indexes;
	}

	public IntList GetPartsOnSheet(int sheetNo)
	{
		return GetPiecesOnSheet(resultParts, sheetNo, true);
	}

	public IntList GetWastePartsOnSheet(int sheetNo)
	{
		return GetPiecesOnSheet(remainingParts, sheetNo, false);
	}

	public int GetPlacedPartCount()
	{
		int count = 0;
		for (int i = 0; i < resultParts.GetCount(); i++)
		{
			if (((CutLine)resultParts.GetItem(i)).IsPlaced())
			{
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// Sheets that hold a part are marked active.
	/// </summary>
	public int GetUsedSheetCount()
	{
		return sheets.GetActiveCount();
	}

	public RouteSet GetCuts()
	{
		return cuts;
	}

	public GuideLines GetTrimCuts()
	{
		return trimCuts;
	}

	public CapacityRule GetResultParts()
	{
		return resultParts;
	}

	public CapacityRule GetRemainingParts()
	{
		return remainingParts;
	}

	public SeriesList GetSheets()
	{
		return sheets;
	}

	/// <summary>
	/// One (first sheet, sheet count) entry for each run of sheets laid out alike.
	/// </summary>
	public List<Coordinate> GetLayouts()
	{
		return layouts;
	}

	public void SetSettings(NestingSettings value)
	{
		settings = value;
		ClearResults();
	}

	/// <summary>
	/// The cuts around each part, or null without a result.
	/// </summary>
	public ItemEvaluatorBase GetPartCuts()
	{
		return partCuts;
	}

	/// <summary>
	/// Seconds the last calculation took.
	/// </summary>
	public double GetElapsedTime()
	{
		return elapsedTime;
	}

	public IntList GetInputToResultMap()
	{
		return inputToResult;
	}

	public IntList GetResultToInputMap()
	{
		return resultToInput;
	}

	public int GetMaxPartSizes()
	{
		return maxPartSizes;
	}

	public void SetMaxPartSizes(int value)
	{
		maxPartSizes = value;
	}

	public int GetMaxSheetSizes()
	{
		return maxSheetSizes;
	}

	public void SetMaxSheetSizes(int value)
	{
		maxSheetSizes = value;
	}

	public bool HasResult()
	{
		return hasResult;
	}
}
