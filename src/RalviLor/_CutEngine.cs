/*
 * Defines the dispatch-only COM interface that CutEngine implements, and because CutEngine exports
 * no class interface it is the only surface COM clients see. Late-bound callers reach each member
 * by its DispId, so the ids and the interface Guid must stay stable, since renumbering or reusing
 * one would send existing callers to a different member. The ids are grouped: 1xx for setup
 * methods and settings, 2xx for the calculation entry points, 3xx for result queries, and 4xx for
 * read-only counts and information.
 */
namespace RalviLor;

using System.Runtime.InteropServices;

/// <summary>
/// As an IDispatch interface, calls arrive through Invoke by DispId rather than by vtable slot.
/// </summary>
[Guid("D97CC4BC-490C-11DB-8AF6-B622A1EF5492")]
[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
public interface _CutEngine
{
	[DispId(101)]
	void Clear();

	[DispId(102)]
	string EngineID();

	[DispId(178)]
	void SetUserID(string aUserID);

	/// <summary>
	/// Each AddPart overload carries its own DispId, so a caller selects one variant by its id; the
	/// class supplies the defaults.
	/// </summary>
	[DispId(103)]
	bool AddPart(double AWidth, double AHeight, int aCount, bool ARotatable);

	[DispId(117)]
	bool AddPart(double AWidth, double AHeight, bool ARotatable);

	[DispId(104)]
	bool AddPart(double AWidth, double AHeight, int aCount);

	[DispId(113)]
	bool AddPart(double AWidth, double AHeight);

	[DispId(105)]
	void SetVerticalCutDirection();

	[DispId(106)]
	void SetHorizontalCutDirection();

	[DispId(107)]
	void SetAutoCutDirection();

	[DispId(108)]
	bool AddSheet(double AWidth, double AHeight, int aCount);

	[DispId(114)]
	bool AddSheet(double AWidth, double AHeight);

	[DispId(111)]
	bool AddSheet(double AWidth, double AHeight, int aCount, int aPriority);

	[DispId(109)]
	bool AddLinearPart(double ALength, int aCount);

	[DispId(115)]
	bool AddLinearPart(double ALength);

	[DispId(110)]
	bool AddLinearStock(double ALength, int aCount);

	[DispId(116)]
	bool AddLinearStock(double ALength);

	[DispId(112)]
	bool AddLinearStock(double ALength, int aCount, int aPriority);

	/// <summary>
	/// Each of these runs a full calculation and returns Manager's result string.
	/// </summary>
	[DispId(205)]
	string GuillotineSheet();

	[DispId(206)]
	string GuillotineSheetTwoStage();

	[DispId(208)]
	string GuillotineSheetSimple();

	[DispId(209)]
	string LinearStock();

	[DispId(211)]
	string GuillotineSheet_Z();

	[DispId(213)]
	string GuillotineSheet_ZW();

	[DispId(214)]
	string NestingSheet();

	[DispId(301)]
	bool GetSourcePart(int Index, out double Width, out double Height);

	/// <summary>
	/// Despite the name ResIndex, the class treats this value as an input-order index and maps it
	/// to result order.
	/// </summary>
	[DispId(302)]
	bool GetResultPart(int ResIndex, out int SheetNo, out double Width, out double Height, out double X, out double Y, out bool Rotated);

	[DispId(303)]
	bool GetRemainingPart(int Index, out int SheetNo, out double Width, out double Height, out double X, out double Y);

	[DispId(305)]
	int GetResultPartCutsCount(int ResIndex);

	[DispId(306)]
	bool GetResultPartCut(int ResIndex, int CutIndex, out int SheetNo, out double Start_X, out double Start_Y, out double End_X, out double End_Y);

	[DispId(307)]
	int GetGuillotineCutsCount();

	[DispId(308)]
	bool GetGuillotineCut(int CutIndex, out int SheetNo, out double Start_X, out double Start_Y, out double End_X, out double End_Y);

	[DispId(313)]
	bool GetSourceLinearPart(int Index, out double Length);

	/// <summary>
	/// The value returned in Y is the horizontal position that the class fills from the result
	/// layout's X slot.
	/// </summary>
	[DispId(314)]
	bool GetResultLinearPart(int ResIndex, out int StockNo, out double Length, out double Y);

	[DispId(315)]
	bool GetRemainingLinearPart(int Index, out int StockNo, out double Length, out double Y);

	[DispId(316)]
	int GetLinearCutsCount();

	/// <summary>
	/// Y here carries the cut's start X, as GetLinearCut fills it.
	/// </summary>
	[DispId(317)]
	bool GetLinearCut(int CutIndex, out int StockNo, out double Y);

	[DispId(322)]
	bool GetLayoutInfo(int Index, out int SheetNo, out int SheetCount);

	[DispId(323)]
	int GetSheetCutCount(int SheetNo);

	[DispId(324)]
	bool GetSheetCut(int SheetNo, int CutIndex, out double Start_X, out double Start_Y, out double End_X, out double End_Y);

	[DispId(325)]
	int GetSheetPreCutCount(int SheetNo);

	[DispId(326)]
	bool GetSheetPreCut(int SheetNo, int CutIndex, out double Start_X, out double Start_Y, out double End_X, out double End_Y);

	/// <summary>
	/// Call this first: the two following members index per-sheet profiles without their own bounds
	/// check.
	/// </summary>
	[DispId(329)]
	int GetSheetPreCutTrimPrecutCount(int SheetNo);

	[DispId(330)]
	int GetSheetPreCutTrimCount(int SheetNo, int PreCutIndex);

	[DispId(331)]
	bool GetSheetPreCutTrimCut(int SheetNo, int PreCutIndex, int TrimCutIndex, out double Start_X, out double Start_Y, out double End_X, out double End_Y);

	[DispId(327)]
	int GetSheetTrimCutCount(int SheetNo);

	[DispId(328)]
	bool GetSheetTrimCut(int SheetNo, int CutIndex, out double Start_X, out double Start_Y, out double End_X, out double End_Y);

	[DispId(332)]
	bool GetSheetInfo(int Index, out double Width, out double Height, out bool aActive);

	[DispId(333)]
	bool GetLinearStockInfo(int Index, out double Length, out bool aActive);

	[DispId(334)]
	int GetPartCountOnStock(int StockNo);

	[DispId(335)]
	int GetPartIndexOnStock(int StockNo, int aPartNo);

	[DispId(336)]
	int GetWastePartCountOnStock(int StockNo);

	[DispId(337)]
	int GetWastePartIndexOnStock(int StockNo, int aPartNo);

	[DispId(154)]
	double SawWidth { get; set; }

	[DispId(155)]
	double MaxCutLength { get; set; }

	[DispId(156)]
	bool UseMaxCutLength { get; set; }

	[DispId(158)]
	double TrimLeft { get; set; }

	[DispId(159)]
	double TrimTop { get; set; }

	[DispId(160)]
	double TrimRight { get; set; }

	[DispId(161)]
	double TrimBottom { get; set; }

	[DispId(162)]
	double PrecutMin { get; set; }

	[DispId(163)]
	double PrecutMax { get; set; }

	[DispId(164)]
	int PrecutMaxCount { get; set; }

	[DispId(167)]
	double PrecutMinCutoff { get; set; }

	[DispId(169)]
	double PrecutGap { get; set; }

	[DispId(170)]
	bool CompleteMode { get; set; }

	[DispId(171)]
	int WastePartMode { get; set; }

	[DispId(172)]
	double WasteSizeMin { get; set; }

	[DispId(175)]
	double MultiSheetFillRatioMin { get; set; }

	/// <summary>
	/// Setting true can read back false when the license build is 1 or less.
	/// </summary>
	[DispId(176)]
	bool UseLayoutMinimization { get; set; }

	/// <summary>
	/// Before a calculation this reports the input part count, afterwards the result part count.
	/// </summary>
	[DispId(401)]
	int PartCount { get; }

	[DispId(402)]
	int RemainingPartCount { get; }

	[DispId(403)]
	int SheetCount { get; }

	[DispId(404)]
	string Version { get; }

	[DispId(405)]
	int LinearStockCount { get; }

	[DispId(406)]
	int LayoutCount { get; }

	[DispId(407)]
	double ElapsedTime { get; }

	[DispId(408)]
	int UsedSheetCount { get; }

	[DispId(410)]
	int PlacedPartCount { get; }

	/// <summary>
	/// Reports the same value as UsedSheetCount.
	/// </summary>
	[DispId(411)]
	int UsedLinearStockCount { get; }
}
