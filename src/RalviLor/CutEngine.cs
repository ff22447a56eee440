/*
 * Exposes a rectangle and linear cutting optimizer to COM by forwarding calls to a LayoutManager
 * and a settings store named StockTask. Callers add parts and sheets, adjust settings through the
 * properties, then call one calculation method, which stores a cutting-method code in StockTask
 * and runs Manager.Calculate. Results are then read through index-based getters with out
 * parameters. Linear parts and stock are modeled as parts and sheets of height 1.0, so the linear
 * methods reuse the two-dimensional ones and read width as length. Part indices seen by callers
 * are in input order and are mapped to and from Manager's result order.
 */
namespace RalviLor;

using System;
using System.Runtime.InteropServices;
using LordeMex;

/// <summary>
/// With no class interface generated, COM clients see only the _CutEngine members, so the public
/// Manager field, MaxPartSizes and MaxSizeSizes are reachable only from .NET.
/// </summary>
[ClassInterface(ClassInterfaceType.None)]
[Guid("3382B522-490C-11DB-8AC6-B622A1E65492")]
[ProgId("RalviLorx.CutEngine")]
public class CutEngine : _CutEngine
{
	/// <summary>
	/// Holds the calculation settings that every setting property reads and writes, and is also
	/// where GetSourcePart and LinearStockCount read the input parts and stocks.
	/// </summary>
	private XmlTextStore StockTask;

	public LayoutManager Manager;

	/// <summary>
	/// The part and sheet limits come from LicenseManager's major and minor values, the same pair
	/// SetUserID refreshes, and StockTask is then handed to Manager as its settings.
	/// </summary>
	public CutEngine()
	{
		StockTask = new XmlTextStore();
		Manager = new LayoutManager();
		Manager.SetMaxPartSizes(LicenseManager.GetMajor());
		Manager.SetMaxSheetSizes(LicenseManager.GetMinor());
		Manager.SetSettings(StockTask);
	}

	/// <summary>
	/// Every calculation method ends here and gets back the string from Manager.Calculate, unless
	/// PartIntersection reports true, in which case the fixed license message is returned without
	/// calculating.
	/// </summary>
	private string InternalCalculate()
	{
		if (PartIntersection())
		{
			return "The license has expired";
		}
		return Manager.Calculate();
	}

	/// <summary>
	/// Maps a caller's input-order part index to Manager's result order; the part and part-cut
	/// getters go through it, and Res2InpPartIndex is the reverse used by GetPartIndexOnStock.
	/// </summary>
	private int Inp2ResPartIndex(int aInputIndex)
	{
		return Manager.GetInputToResultMap().Get(aInputIndex);
	}

	private int Res2InpPartIndex(int aResultIndex)
	{
		return Manager.GetResultToInputMap().Get(aResultIndex);
	}

	private bool PartIntersection()
	{
		return false;
	}

	public void Clear()
	{
		Manager.Clear();
	}

	public string EngineID()
	{
		return LicenseManager.GetVendorName();
	}

	/// <summary>
	/// Validate runs first so that the limits re-read just after it reflect the new user ID.
	/// </summary>
	public void SetUserID(string aUserID)
	{
		LicenseManager.Validate(aUserID);
		Manager.SetMaxPartSizes(LicenseManager.GetMajor());
		Manager.SetMaxSheetSizes(LicenseManager.GetMinor());
	}

	/// <summary>
	/// Parts are added with an empty text label; the shorter overloads below default the count to 1
	/// and rotatable to true.
	/// </summary>
	public bool AddPart(double AWidth, double AHeight, int aCount, bool ARotatable)
	{
		return Manager.AddPart(AWidth, AHeight, aCount, string.Empty, ARotatable);
	}

	public bool AddPart(double AWidth, double AHeight, bool ARotatable)
	{
		return AddPart(AWidth, AHeight, 1, ARotatable);
	}

	public bool AddPart(double AWidth, double AHeight, int aCount)
	{
		return AddPart(AWidth, AHeight, aCount, true);
	}

	public bool AddPart(double AWidth, double AHeight)
	{
		return AddPart(AWidth, AHeight, 1, true);
	}

	/// <summary>
	/// Sheets are added with an empty label; the shorter overloads default the count to 1 and the
	/// priority to 0.
	/// </summary>
	public bool AddSheet(double AWidth, double AHeight, int aCount)
	{
		return AddSheet(AWidth, AHeight, aCount, 0);
	}

	public bool AddSheet(double AWidth, double AHeight)
	{
		return AddSheet(AWidth, AHeight, 1, 0);
	}

	public bool AddSheet(double AWidth, double AHeight, int aCount, int aPriority)
	{
		return Manager.AddSheet(AWidth, AHeight, aCount, string.Empty, aPriority);
	}

	/// <summary>
	/// A linear part becomes a non-rotatable part ALength wide and 1.0 high, and the linear getters
	/// read its length back from the width.
	/// </summary>
	public bool AddLinearPart(double ALength, int aCount)
	{
		return AddPart(ALength, 1.0, aCount, false);
	}

	public bool AddLinearPart(double ALength)
	{
		return AddPart(ALength, 1.0, 1, false);
	}

	public bool AddLinearStock(double ALength, int aCount)
	{
		return AddLinearStock(ALength, aCount, 0);
	}

	public bool AddLinearStock(double ALength)
	{
		return AddLinearStock(ALength, 1, 0);
	}

	/// <summary>
	/// Linear stock is a sheet ALength wide and 1.0 high, so it shares the sheet list, sheet
	/// numbering and sheet getters.
	/// </summary>
	public bool AddLinearStock(double ALength, int aCount, int aPriority)
	{
		return AddSheet(ALength, 1.0, aCount, aPriority);
	}

	/// <summary>
	/// Orientation is only stored in StockTask; no calculation runs here.
	/// </summary>
	public void SetVerticalCutDirection()
	{
		StockTask.SetOrientation(CutDirection.Vertical);
	}

	public void SetHorizontalCutDirection()
	{
		StockTask.SetOrientation(CutDirection.Horizontal);
	}

	public void SetAutoCutDirection()
	{
		StockTask.SetOrientation(CutDirection.Auto);
	}

	/// <summary>
	/// Each calculation method writes a numeric cutting-method code into StockTask and then
	/// calculates; the code stays set for later calls, and GuillotineSheet_Z and LinearStock store
	/// the same code.
	/// </summary>
	public string GuillotineSheet()
	{
		StockTask.SetCuttingMethod(3);
		return InternalCalculate();
	}

	public string GuillotineSheetTwoStage()
	{
		StockTask.SetCuttingMethod(5);
		return InternalCalculate();
	}

	public string GuillotineSheetSimple()
	{
		StockTask.SetCuttingMethod(7);
		return InternalCalculate();
	}

	public string NestingSheet()
	{
		StockTask.SetCuttingMethod(1);
		return InternalCalculate();
	}

	/// <summary>
	/// Besides the method code, this forces Auto orientation and a fill ratio minimum of 0.96,
	/// overwriting earlier values; both stay in StockTask, so a GuillotineSheet call made
	/// afterwards also runs with Auto orientation unless a direction is set again.
	/// </summary>
	public string LinearStock()
	{
		StockTask.SetOrientation(CutDirection.Auto);
		StockTask.SetCuttingMethod(11);
		StockTask.SetMultiSheetFillRatioMin(0.96);
		return InternalCalculate();
	}

	public string GuillotineSheet_Z()
	{
		StockTask.SetCuttingMethod(11);
		return InternalCalculate();
	}

	public string GuillotineSheet_ZW()
	{
		StockTask.SetCuttingMethod(12);
		return InternalCalculate();
	}

	/// <summary>
	/// Index is in input order and is read from StockTask's parts; the outputs are zeroed first, so
	/// a false return leaves both sizes at 0.
	/// </summary>
	public bool GetSourcePart(int Index, out double Width, out double Height)
	{
		Height = 0.0;
		Width = 0.0;
		if (Index >= StockTask.GetParts().GetCount())
		{
			return false;
		}
		Height = StockTask.GetParts().GetItem(Index).GetHeight();
		Width = StockTask.GetParts().GetItem(Index).GetWidth();
		return true;
	}

	/// <summary>
	/// The length is the stored width, since linear parts are stored with height 1.0.
	/// </summary>
	public bool GetSourceLinearPart(int Index, out double Length)
	{
		Length = 0.0;
		if (Index >= StockTask.GetParts().GetCount())
		{
			return false;
		}
		Length = StockTask.GetParts().GetItem(Index).GetWidth();
		return true;
	}

	/// <summary>
	/// aIndex is in input order and is mapped to result order before the lookup; the part's text
	/// label is discarded.
	/// </summary>
	public bool GetResultPart(int aIndex, out int SheetNo, out double Width, out double Height, out double X, out double Y, out bool Rotated)
	{
		string aText;
		return Manager.GetResultPart(Inp2ResPartIndex(aIndex), out SheetNo, out Width, out Height, out X, out Y, out Rotated, out aText);
	}

	/// <summary>
	/// Length receives the width slot and X the horizontal position; the height, Y, rotation flag
	/// and label are discarded.
	/// </summary>
	public bool GetResultLinearPart(int aIndex, out int StockNo, out double Length, out double X)
	{
		string aText;
		double RotCenterY;
		double Width;
		bool Rotated;
		return Manager.GetResultPart(Inp2ResPartIndex(aIndex), out StockNo, out Length, out Width, out X, out RotCenterY, out Rotated, out aText);
	}

	/// <summary>
	/// Unlike the result-part getters, aIndex goes to Manager unmapped, indexing the remaining
	/// parts directly.
	/// </summary>
	public bool GetRemainingPart(int aIndex, out int SheetNo, out double Width, out double Height, out double X, out double Y)
	{
		string aText;
		return Manager.GetRemainingPart(aIndex, out SheetNo, out Width, out Height, out X, out Y, out aText);
	}

	public bool GetRemainingLinearPart(int aIndex, out int StockNo, out double Length, out double X)
	{
		string aText;
		double RotCenterY;
		double Height;
		return Manager.GetRemainingPart(aIndex, out StockNo, out Length, out Height, out X, out RotCenterY, out aText);
	}

	/// <summary>
	/// Returns -1 when Manager has no per-part cut data or the mapped index falls outside it,
	/// otherwise the number of cuts recorded for that part.
	/// </summary>
	public int GetResultPartCutsCount(int aIndex)
	{
		int resultIndex = Inp2ResPartIndex(aIndex);
		if (Manager.GetPartCuts() != null && resultIndex >= 0 && resultIndex < Manager.GetPartCuts().GetCount())
		{
			return Manager.GetPartCuts().GetValue(resultIndex);
		}
		return -1;
	}

	/// <summary>
	/// Outputs start as SheetNo -1 and zero coordinates. For example, if input part 2 maps to
	/// result part 5 with 3 cuts, CutIndex 0 to 2 fill the sheet from GetOffset and the endpoints
	/// from Combine, and CutIndex 3 returns false.
	/// </summary>
	public bool GetResultPartCut(int aIndex, int CutIndex, out int SheetNo, out double Start_X, out double Start_Y, out double End_X, out double End_Y)
	{
		SheetNo = -1;
		Start_X = 0.0;
		Start_Y = 0.0;
		End_X = 0.0;
		End_Y = 0.0;
		int resultIndex = Inp2ResPartIndex(aIndex);
		if (Manager.GetPartCuts() == null || resultIndex < 0 || resultIndex >= Manager.GetPartCuts().GetCount())
		{
			return false;
		}
		if (CutIndex >= GetResultPartCutsCount(aIndex))
		{
			return false;
		}
		SheetNo = Manager.GetPartCuts().GetOffset(resultIndex);
		DoublePoint start = new DoublePoint(0.0, 0.0);
		DoublePoint end = new DoublePoint(0.0, 0.0);
		Manager.GetPartCuts().Combine(resultIndex, CutIndex, ref start, ref end);
		Start_X = start.X;
		Start_Y = start.Y;
		End_X = end.X;
		End_Y = end.Y;
		return true;
	}

	/// <summary>
	/// Guillotine and linear cut counts both read the total of cut series A.
	/// </summary>
	public int GetGuillotineCutsCount()
	{
		return Manager.GetCuts().GetSeriesA().GetTotalCount();
	}

	public bool GetGuillotineCut(int CutIndex, out int SheetNo, out double Start_X, out double Start_Y, out double End_X, out double End_Y)
	{
		return Manager.GetCuts().GetSeriesA().GetLineAt(CutIndex, out SheetNo, out Start_X, out Start_Y, out End_X, out End_Y);
	}

	public int GetLinearCutsCount()
	{
		return Manager.GetCuts().GetSeriesA().GetTotalCount();
	}

	/// <summary>
	/// The cut's position is its start X; the other three coordinates are discarded.
	/// </summary>
	public bool GetLinearCut(int CutIndex, out int StockNo, out double X)
	{
		double End_Y;
		double End_X;
		double Start_Y;
		return Manager.GetCuts().GetSeriesA().GetLineAt(CutIndex, out StockNo, out X, out Start_Y, out End_X, out End_Y);
	}

	/// <summary>
	/// Returns false until Manager has a result; aActive carries the sheet's GetCanRotate value.
	/// </summary>
	public bool GetSheetInfo(int Index, out double Width, out double Height, out bool aActive)
	{
		Width = 0.0;
		Height = 0.0;
		aActive = false;
		if (!Manager.HasResult() || Index >= Manager.GetSheets().GetCount())
		{
			return false;
		}
		RouteGroup sheet = Manager.GetSheets().GetItem(Index);
		Width = sheet.GetWidth();
		Height = sheet.GetHeight();
		aActive = sheet.GetCanRotate();
		return true;
	}

	/// <summary>
	/// The stock length is the sheet width; the height is discarded.
	/// </summary>
	public bool GetLinearStockInfo(int Index, out double Length, out bool aActive)
	{
		double height;
		return GetSheetInfo(Index, out Length, out height, out aActive);
	}

	/// <summary>
	/// Returns 0 when Manager has no part list for StockNo.
	/// </summary>
	public int GetPartCountOnStock(int StockNo)
	{
		IntList parts = Manager.GetPartsOnSheet(StockNo);
		if (parts != null)
		{
			return parts.GetCount();
		}
		return 0;
	}

	/// <summary>
	/// aPartNo is a position within that stock's part list; the stored result index is mapped back
	/// to input order so it matches the indices of GetSourcePart and GetResultPart, and -1 means no
	/// list or a position out of range.
	/// </summary>
	public int GetPartIndexOnStock(int StockNo, int aPartNo)
	{
		IntList parts = Manager.GetPartsOnSheet(StockNo);
		if (parts != null)
		{
			if (aPartNo >= 0 && aPartNo < parts.GetCount())
			{
				return Res2InpPartIndex(parts.Get(aPartNo));
			}
			return -1;
		}
		return -1;
	}

	public int GetWastePartCountOnStock(int StockNo)
	{
		IntList wasteParts = Manager.GetWastePartsOnSheet(StockNo);
		if (wasteParts != null)
		{
			return wasteParts.GetCount();
		}
		return 0;
	}

	/// <summary>
	/// Same bounds rules as GetPartIndexOnStock, but the stored index is returned without mapping
	/// to input order.
	/// </summary>
	public int GetWastePartIndexOnStock(int StockNo, int aPartNo)
	{
		IntList wasteParts = Manager.GetWastePartsOnSheet(StockNo);
		if (wasteParts != null)
		{
			if (aPartNo >= 0 && aPartNo < wasteParts.GetCount())
			{
				return wasteParts.Get(aPartNo);
			}
			return -1;
		}
		return -1;
	}

	/// <summary>
	/// Each layout is a Coordinate whose X gives the sheet number and Y the sheet count; indices
	/// outside 0..LayoutCount-1 return false with zeros.
	/// </summary>
	public bool GetLayoutInfo(int Index, out int SheetNo, out int SheetCount)
	{
		if (Index >= Manager.GetLayouts().Count || Index < 0)
		{
			SheetNo = 0;
			SheetCount = 0;
			return false;
		}
		Coordinate layout = Manager.GetLayouts()[Index];
		SheetNo = layout.X;
		SheetCount = layout.Y;
		return true;
	}

	/// <summary>
	/// Sheet cuts come from series A per sheet, and the pre-cut pair below reads series B.
	/// </summary>
	public int GetSheetCutCount(int SheetNo)
	{
		return Manager.GetCuts().GetSeriesA().GetLineCount(SheetNo);
	}

	public bool GetSheetCut(int SheetNo, int CutIndex, out double Start_X, out double Start_Y, out double End_X, out double End_Y)
	{
		return Manager.GetCuts().GetSeriesA().GetLine(SheetNo, CutIndex, out Start_X, out Start_Y, out End_X, out End_Y);
	}

	public int GetSheetPreCutCount(int SheetNo)
	{
		return Manager.GetCuts().GetSeriesB().GetLineCount(SheetNo);
	}

	public bool GetSheetPreCut(int SheetNo, int CutIndex, out double Start_X, out double Start_Y, out double End_X, out double End_Y)
	{
		return Manager.GetCuts().GetSeriesB().GetLine(SheetNo, CutIndex, out Start_X, out Start_Y, out End_X, out End_Y);
	}

	/// <summary>
	/// Returns 0 when SheetNo is beyond the profile list; the two getters below index that list
	/// without this check, so callers use this count to learn the valid range.
	/// </summary>
	public int GetSheetPreCutTrimPrecutCount(int SheetNo)
	{
		if (Manager.GetCuts().GetProfiles().GetCount() > SheetNo)
		{
			return Manager.GetCuts().GetProfiles().GetItem(SheetNo).GetSheetCount();
		}
		return 0;
	}

	public int GetSheetPreCutTrimCount(int SheetNo, int PreCutIndex)
	{
		return Manager.GetCuts().GetProfiles().GetItem(SheetNo).GetLineCount(PreCutIndex);
	}

	public bool GetSheetPreCutTrimCut(int SheetNo, int PreCutIndex, int TrimCutIndex, out double Start_X, out double Start_Y, out double End_X, out double End_Y)
	{
		return Manager.GetCuts().GetProfiles().GetItem(SheetNo).GetLine(PreCutIndex, TrimCutIndex, out Start_X, out Start_Y, out End_X, out End_Y);
	}

	/// <summary>
	/// Trim cuts come from Manager's separate trim-cut list rather than the series used above.
	/// </summary>
	public int GetSheetTrimCutCount(int SheetNo)
	{
		return Manager.GetTrimCuts().GetLineCount(SheetNo);
	}

	public bool GetSheetTrimCut(int SheetNo, int CutIndex, out double Start_X, out double Start_Y, out double End_X, out double End_Y)
	{
		return Manager.GetTrimCuts().GetLine(SheetNo, CutIndex, out Start_X, out Start_Y, out End_X, out End_Y);
	}

	/// <summary>
	/// The setting properties from here on pass values straight to StockTask, apart from the casts
	/// in WastePartMode and the rule in UseLayoutMinimization.
	/// </summary>
	public double SawWidth
	{
		get
		{
			return StockTask.GetSawWidth();
		}
		set
		{
			StockTask.SetSawWidth(value);
		}
	}

	public double TrimLeft
	{
		get
		{
			return StockTask.GetTrimLeft();
		}
		set
		{
			StockTask.SetTrimLeft(value);
		}
	}

	public double TrimTop
	{
		get
		{
			return StockTask.GetTrimTop();
		}
		set
		{
			StockTask.SetTrimTop(value);
		}
	}

	public double TrimRight
	{
		get
		{
			return StockTask.GetTrimRight();
		}
		set
		{
			StockTask.SetTrimRight(value);
		}
	}

	public double TrimBottom
	{
		get
		{
			return StockTask.GetTrimBottom();
		}
		set
		{
			StockTask.SetTrimBottom(value);
		}
	}

	public double PrecutMin
	{
		get
		{
			return StockTask.GetPrecutMin();
		}
		set
		{
			StockTask.SetPrecutMin(value);
		}
	}

	public double PrecutMax
	{
		get
		{
			return StockTask.GetPrecutMax();
		}
		set
		{
			StockTask.SetPrecutMax(value);
		}
	}

	public int PrecutMaxCount
	{
		get
		{
			return StockTask.GetPrecutMaxCount();
		}
		set
		{
			StockTask.SetPrecutMaxCount(value);
		}
	}

	public double PrecutGap
	{
		get
		{
			return StockTask.GetPrecutGap();
		}
		set
		{
			StockTask.SetPrecutGap(value);
		}
	}

	public double PrecutMinCutoff
	{
		get
		{
			return StockTask.GetPrecutMinCutoff();
		}
		set
		{
			StockTask.SetPrecutMinCutoff(value);
		}
	}

	public bool CompleteMode
	{
		get
		{
			return StockTask.GetCompleteMode();
		}
		set
		{
			StockTask.SetCompleteMode(value);
		}
	}

	/// <summary>
	/// The int is cast to ObjectiveKind and back as given.
	/// </summary>
	public int WastePartMode
	{
		get
		{
			return (int)StockTask.GetWastePartControl();
		}
		set
		{
			StockTask.SetWastePartControl((ObjectiveKind)value);
		}
	}

	public double WasteSizeMin
	{
		get
		{
			return StockTask.GetWasteSizeMin();
		}
		set
		{
			StockTask.SetWasteSizeMin(value);
		}
	}

	public double MultiSheetFillRatioMin
	{
		get
		{
			return StockTask.GetMultiSheetFillRatioMin();
		}
		set
		{
			StockTask.SetMultiSheetFillRatioMin(value);
		}
	}

	/// <summary>
	/// Reads true when the pattern scale is above 0. Setting true stores 100 only when
	/// LicenseManager.GetBuild exceeds 1; with build 1 it stores 0, so the property then reads
	/// false.
	/// </summary>
	public bool UseLayoutMinimization
	{
		get
		{
			return StockTask.GetPatternScale() > 0.0;
		}
		set
		{
			if (value)
			{
				if (LicenseManager.GetBuild() > 1)
				{
					StockTask.SetPatternScale(100.0);
				}
				else
				{
					StockTask.SetPatternScale(0.0);
				}
			}
			else
			{
				StockTask.SetPatternScale(0.0);
			}
		}
	}

	/// <summary>
	/// With no result parts yet, this falls back to the input count, so 4 parts added before any
	/// calculation report 4.
	/// </summary>
	public int PartCount
	{
		get
		{
			if (Manager.GetResultParts().GetCount() == 0)
			{
				return StockTask.GetParts().GetCount();
			}
			return Manager.GetResultParts().GetCount();
		}
	}

	public int RemainingPartCount => Manager.GetRemainingParts().GetCount();

	public int SheetCount => Manager.GetSheets().GetCount();

	public int UsedSheetCount => Manager.GetUsedSheetCount();

	/// <summary>
	/// Same value as UsedSheetCount, because linear stock is stored as sheets.
	/// </summary>
	public int UsedLinearStockCount => UsedSheetCount;

	public int LayoutCount => Manager.GetLayouts().Count;

	/// <summary>
	/// Counts the stocks held in StockTask, while SheetCount asks Manager.
	/// </summary>
	public int LinearStockCount => StockTask.GetStocks().GetCount();

	public double MaxCutLength
	{
		get
		{
			return StockTask.GetMaxCutLength();
		}
		set
		{
			StockTask.SetMaxCutLength(value);
		}
	}

	public bool UseMaxCutLength
	{
		get
		{
			return StockTask.GetUseMaxCutLength();
		}
		set
		{
			StockTask.SetUseMaxCutLength(value);
		}
	}

	public int MaxPartSizes => Manager.GetMaxPartSizes();

	/// <summary>
	/// Manager's sheet-size limit, set from LicenseManager.GetMinor.
	/// </summary>
	public int MaxSizeSizes => Manager.GetMaxSheetSizes();

	public double ElapsedTime => Manager.GetElapsedTime();

	public int PlacedPartCount => Manager.GetPlacedPartCount();

	public string Version => "4.2.9";
}
