/*
 * Holds one nesting job: the cutting options, the default stock sheet, the parts, holes and stock
 * lists, and their XML load and save through the serializer base. The base is expected to call
 * ReadHeader and ReadBody, or WriteHeader and WriteBody. BuildLayout and CollectPartLines turn the
 * job into sheets and part rectangles in a trimmed space: sheets lose their trims and gain one saw
 * width, and parts gain one saw width. ApplyTrimOffset and OffsetLayout map the results back to
 * real sheet coordinates. ExpandWasteSizes and ShrinkWasteSizes are meant to bracket a run in the
 * same way.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml;

[ComVisible(false)]
public class NestingSettings : XmlDocumentSerializer
{
	/// <summary>
	/// Cleared by LoadFromFile after a successful read and set by SetUnits when the unit code
	/// changes, besides direct SetModified calls.
	/// </summary>
	private bool modified;

	private int cuttingMethod;

	private int units;

	private string title;

	private double zoomLevel;

	private int precutMaxCount;

	private int maxReferenceCount;

	/// <summary>
	/// Recomputed on every BuildLayout call and neither read from nor written to the XML.
	/// </summary>
	private bool unlimitedStock;

	private int maxPatternSize;

	private bool useMaxCutLength;

	private PriorityItem stockSheet = new PriorityItem();

	private DoubleSetting sawWidth = new DoubleSetting();

	private ItemList parts = new ItemList();

	private HoleList holes = new HoleList();

	private ItemList stocks = new StockList();

	private DoubleSetting trimLeft = new DoubleSetting();

	private DoubleSetting trimTop = new DoubleSetting();

	private DoubleSetting trimRight = new DoubleSetting();

	private DoubleSetting trimBottom = new DoubleSetting();

	private DoubleSetting precutMin = new DoubleSetting();

	private DoubleSetting precutMax = new DoubleSetting();

	private DoubleSetting precutMinCutoff = new DoubleSetting();

	public DoubleSetting PrecutGap = new DoubleSetting();

	private DoubleSetting sheetThickness = new DoubleSetting();

	private DoubleSetting maxThickness = new DoubleSetting();

	/// <summary>
	/// Derived from units by SetUnits; a SetUnitName value lasts only until the next SetUnits call.
	/// </summary>
	private string unitName = "cm";

	private ObjectiveKind wastePartControl = ObjectiveKind.Default;

	private DoubleSetting wasteSizeMin = new DoubleSetting();

	private DoubleSetting wasteSizeMax = new DoubleSetting();

	private DoubleSetting maxCutLength = new DoubleSetting();

	private DoubleSetting multiSheetFillRatioMin = new DoubleSetting();

	private DoubleSetting patternScale = new DoubleSetting();

	private bool completeMode = true;

	private CutDirection orientation = CutDirection.Both;

	/// <summary>
	/// Decimal places used by the length setters and when part and sheet sizes are rounded for the
	/// layout.
	/// </summary>
	public int PrecisionDigits = 3;

	/// <summary>
	/// Number of sheets AddStockSheets adds when it is asked for zero or fewer.
	/// </summary>
	public int DefaultStockCount = 1000;

	public NestingSettings()
	{
		// The field initializers create every setting object before this runs, so ResetDefaults
		// can write into them.
		ResetDefaults();
	}

	/// <summary>
	/// Missing attributes fall back only where an OrDefault helper is used; the other fields take
	/// whatever ReadInt and SetText give for an absent attribute.
	/// </summary>
	protected override void ReadHeader()
	{
		sawWidth.SetText(GetAttributeValue("SawWidth"));
		cuttingMethod = ReadInt("Method");
		// Going through SetUnits keeps unitName in step with the code, but it can also raise the
		// modified flag, which LoadFromFile clears afterwards.
		SetUnits(ReadInt("Units"));
		title = GetAttributeValue("Title");
		trimLeft.SetText(GetAttributeValue("TrimLeft"));
		trimTop.SetText(GetAttributeValue("TrimTop"));
		trimRight.SetText(GetAttributeValue("TrimRight"));
		trimBottom.SetText(GetAttributeValue("TrimBottom"));
		precutMin.SetText(GetAttributeValue("PrecutMin"));
		precutMax.SetText(GetAttributeValue("PrecutMax"));
		precutMaxCount = ReadInt("PrecutMaxCount");
		precutMinCutoff.SetText(GetAttributeValue("PrecutMinCutoff"));
		sheetThickness.SetText(GetAttributeValue("SheetThickness"));
		maxThickness.SetText(GetAttributeValue("MaxThickness"));
		PrecutGap.SetText(GetAttributeValue("PrecutGap"));
		maxReferenceCount = ReadInt("MaxReferenceCount");
		// When the attribute is absent the value 1 is cast to the enum, and 3 is cast to
		// CutDirection below.
		wastePartControl = (ObjectiveKind)ReadIntOrDefault("WastePartControl", 1);
		wasteSizeMin.SetText(GetAttributeValue("WasteSizeMin"));
		wasteSizeMax.SetText(GetAttributeValue("WasteSizeMax"));
		maxCutLength.SetText(GetAttributeValue("MaxCutLength"));
		multiSheetFillRatioMin.SetText(GetAttributeValue("MultiSheetFillRatioMin"));
		maxPatternSize = ReadInt("MaxPatternSize");
		patternScale.SetText(GetAttributeValue("PatternScale"));
		useMaxCutLength = ReadBoolOrDefault("UseMaxCutLength", false);
		completeMode = ReadBoolOrDefault("CompleteMode", true);
		orientation = (CutDirection)ReadIntOrDefault("Orientation", 3);
	}

	protected override void ReadBody()
	{
		// The four child lists are read as Stock, Parts, Holes, Stocks; WriteBody writes them in
		// this same order.
		stockSheet.ReadFrom(reader, "Stock");
		parts.ReadFrom(reader, "Parts");
		holes.ReadFrom(reader, "Holes");
		stocks.ReadFrom(reader, "Stocks");
	}

	protected override void WriteHeader()
	{
		WriteAttribute("SawWidth", sawWidth.GetText());
		WriteInt("Method", cuttingMethod);
		// Only the numeric unit code is stored; the unit name is rebuilt from it by SetUnits on
		// read.
		WriteInt("Units", units);
		WriteAttribute("Title", title);
		WriteAttribute("TrimLeft", trimLeft.GetText());
		WriteAttribute("TrimTop", trimTop.GetText());
		WriteAttribute("TrimRight", trimRight.GetText());
		WriteAttribute("TrimBottom", trimBottom.GetText());
		WriteAttribute("PrecutMin", precutMin.GetText());
		WriteAttribute("PrecutMax", precutMax.GetText());
		WriteAttribute("PrecutMinCutoff", precutMinCutoff.GetText());
		WriteInt("PrecutMaxCount", precutMaxCount);
		WriteAttribute("SheetThickness", sheetThickness.GetText());
		WriteAttribute("MaxThickness", maxThickness.GetText());
		WriteAttribute("PrecutGap", PrecutGap.GetText());
		WriteInt("MaxReferenceCount", maxReferenceCount);
		WriteInt("WastePartControl", (int)wastePartControl);
		WriteAttribute("WasteSizeMin", wasteSizeMin.GetText());
		WriteAttribute("WasteSizeMax", wasteSizeMax.GetText());
		WriteAttribute("MaxCutLength", maxCutLength.GetText());
		WriteAttribute("MultiSheetFillRatioMin", multiSheetFillRatioMin.GetText());
		WriteAttribute("PatternScale", patternScale.GetText());
		WriteInt("MaxPatternSize", maxPatternSize);
		WriteBool("UseMaxCutLength", useMaxCutLength);
		WriteBool("CompleteMode", completeMode);
		WriteInt("Orientation", (int)orientation);
	}

	protected override void WriteBody()
	{
		stockSheet.WriteTo(writer, "Stock");
		parts.WriteTo(writer, "Parts");
		holes.WriteTo(writer, "Holes");
		stocks.WriteTo(writer, "Stocks");
	}

	/// <summary>
	/// Title, units, unit name, zoom level and the modified flag keep their values; every other
	/// setting returns to its start value and the three lists are emptied.
	/// </summary>
	public void ResetDefaults()
	{
		stockSheet.SetWidth(0.0);
		stockSheet.SetHeight(0.0);
		sawWidth.SetValue(0.0);
		trimLeft.SetValue(0.0);
		trimTop.SetValue(0.0);
		trimRight.SetValue(0.0);
		trimBottom.SetValue(0.0);
		precutMin.SetValue(0.0);
		precutMax.SetValue(0.0);
		PrecutGap.SetValue(0.0);
		precutMinCutoff.SetValue(0.0);
		precutMaxCount = 0;
		sheetThickness.SetValue(0.0);
		maxThickness.SetValue(0.0);
		wastePartControl = ObjectiveKind.Default;
		wasteSizeMin.SetValue(0.0);
		wasteSizeMax.SetValue(0.0);
		multiSheetFillRatioMin.SetValue(0.85);
		patternScale.SetValue(0.0);
		completeMode = true;
		maxCutLength.SetValue(0.0);
		useMaxCutLength = false;
		maxReferenceCount = 0;
		maxPatternSize = 0;
		orientation = CutDirection.Both;
		cuttingMethod = 3;
		parts.Clear();
		holes.Clear();
		stocks.Clear();
	}

	/// <summary>
	/// The base returns null, so LoadFromFile does nothing unless a subclass supplies a reader for
	/// the path.
	/// </summary>
	protected virtual XmlReader OpenReader(string path)
	{
		return null;
	}

	public void LoadFromFile(string path)
	{
		XmlReader xmlReader = OpenReader(path);
		if (xmlReader != null)
		{
			try
			{
				ReadFrom(xmlReader, "Root");
				// Reached only if ReadFrom completes; an exception skips this and leaves the flag
				// as it was.
				SetModified(false);
				return;
			}
			finally
			{
				// Runs on both success and exception, so the reader is always closed once it was
				// opened.
				xmlReader.Close();
			}
		}
	}

	/// <summary>
	/// The base returns null, so SaveToFile writes nothing unless a subclass supplies a writer.
	/// </summary>
	protected virtual XmlWriter OpenWriter(string path)
	{
		return null;
	}

	public void SaveToFile(string path)
	{
		XmlWriter xmlWriter = OpenWriter(path);
		if (xmlWriter != null)
		{
			try
			{
				// Unlike LoadFromFile, saving leaves the modified flag unchanged.
				WriteTo(xmlWriter, "Root");
			}
			finally
			{
				xmlWriter.Close();
			}
		}
	}

	/// <summary>
	/// Clears lines and then adds one rectangle per unit of quantity for each active item. An
	/// inactive item, or a quantity of zero or less, adds nothing, and name, tag and fixed
	/// orientation are copied onto every copy.
	/// </summary>
	public void CollectPartLines(ItemList items, CapacityRule lines)
	{
		lines.Clear();
		double saw = GetSawWidth();
		for (int i = 0; i < items.GetCount(); i++)
		{
			ItemBase item = items.GetItem(i);
			if (item.GetActive())
			{
				for (int j = 0; j < item.GetQuantity(); j++)
				{
					// Each side is rounded first and then grown by one saw width, e.g. width
					// 12.3456 with 3 digits and saw 0.4 gives 12.346 + 0.4 = 12.746;
					// ApplyTrimOffset takes the saw back off.
					CutLine line = new CutLine(Math.Round(item.GetWidth(), PrecisionDigits) + saw, Math.Round(item.GetHeight(), PrecisionDigits) + saw);
					line.SetName(item.GetName());
					line.SetFixedOrientation(item.GetFixedOrientation());
					line.SetTag(item.GetTag());
					lines.Add(line);
				}
			}
		}
	}

	public void CollectAllPartLines(CapacityRule lines)
	{
		CollectPartLines(GetParts(), lines);
	}

	/// <summary>
	/// Adds one sheet sized to its usable area and attaches the holes whose sheet number matches
	/// this sheet's position in the layout.
	/// </summary>
	private void AddSheetWithHoles(SeriesList layout, double width, double height, int priority, string name)
	{
		// Usable width is width + saw - trimLeft - trimRight, e.g. 2440 + 4 - 10 - 10 = 2424;
		// OffsetLayout adds the same amount back.
		RouteGroup sheet = layout.AddItemDetailed(width + GetSawWidth() - GetTrimLeft() - GetTrimRight(), height + GetSawWidth() - GetTrimTop() - GetTrimBottom(), false, priority, name);
		// The index of the sheet just added, so hole sheet numbers count sheets in the order
		// BuildLayout adds them, starting at 0 after ClearItems.
		int sheetIndex = layout.GetCount() - 1;
		for (int i = 0; i < GetHoles().GetCount(); i++)
		{
			SheetPlacement hole = GetHoles().GetHole(i);
			if (hole.GetSheetNumber() == sheetIndex)
			{
				// Hole positions are given in full-sheet coordinates and are moved into the
				// trimmed space by subtracting the left and top trims.
				sheet.AddItem(hole.GetPositionX() - GetTrimLeft(), hole.GetPositionY() - GetTrimTop(), hole.GetWidth(), hole.GetHeight());
			}
		}
	}

	/// <summary>
	/// Rebuilds the layout from scratch, choosing one of three sources: a single strip sheet when
	/// IsPartlessMode is true, every active stock entry repeated by its quantity, or 500 copies of
	/// the default stock sheet when the stock list is empty.
	/// </summary>
	public void BuildLayout(SeriesList layout)
	{
		layout.ClearItems();
		unlimitedStock = false;
		if (!IsPartlessMode())
		{
			if (GetStocks().GetCount() > 0)
			{
				unlimitedStock = GetStocks().GetUnlimited();
				for (int i = 0; i < GetStocks().GetCount(); i++)
				{
					ItemBase item = GetStocks().GetItem(i);
					// The cast assumes every entry in the stock list is a PriorityItem; any other
					// item type throws InvalidCastException here.
					PriorityItem stock = (PriorityItem)item;
					if (stock.GetActive())
					{
						for (int j = 0; j < stock.GetQuantity(); j++)
						{
							AddSheetWithHoles(layout, Math.Round(stock.GetWidth(), PrecisionDigits), Math.Round(stock.GetHeight(), PrecisionDigits), stock.GetPriority(), stock.GetName());
						}
					}
				}
			}
			else
			{
				unlimitedStock = true;
				// With no stock entries, 500 identical default sheets named "0" to "499" are
				// offered and the stock is flagged unlimited.
				for (int k = 0; k < 500; k++)
				{
					AddSheetWithHoles(layout, Math.Round(GetStockSheet().GetWidth(), PrecisionDigits), Math.Round(GetStockSheet().GetHeight(), PrecisionDigits), 0, k.ToString());
				}
			}
		}
		else
		{
			// Height 1 + trimTop + trimBottom leaves, after AddSheetWithHoles removes both trims,
			// a usable height of 1 + saw width, so only the width limits the layout.
			AddSheetWithHoles(layout, Math.Round(GetStockSheet().GetWidth(), PrecisionDigits), 1.0 + GetTrimTop() + GetTrimBottom(), 0, string.Empty);
		}
	}

	/// <summary>
	/// Adds count stock entries of quantity 1 each. A count of zero or less adds DefaultStockCount
	/// entries instead and marks the whole stock list unlimited.
	/// </summary>
	public void AddStockSheets(double width, double height, int count, string name, int priority)
	{
		if (count <= 0)
		{
			count = DefaultStockCount;
			GetStocks().SetUnlimited(true);
		}
		for (int i = 0; i < count; i++)
		{
			PriorityItem stock = new PriorityItem();
			if (name == string.Empty)
			{
				// An empty name is replaced with the list count before the add, so successive
				// unnamed entries get the names "5", "6" and so on.
				stock.SetName(GetStocks().GetCount().ToString());
			}
			else
			{
				stock.SetName(name);
			}
			stock.SetWidth(width);
			stock.SetHeight(height);
			stock.SetQuantity(1);
			stock.SetActive(true);
			stock.SetFixedOrientation(false);
			stock.SetPriority(priority);
			GetStocks().Add(stock);
		}
	}

	/// <summary>
	/// Adds count separate parts of quantity 1; a count of zero or less adds nothing.
	/// </summary>
	public void AddPartItems(double width, double height, int count, string name, bool fixedOrientation)
	{
		for (int i = 0; i < count; i++)
		{
			ItemBase part = new ItemBase();
			part.SetName(name);
			// The tag is the parts count before this add, so parts added here carry increasing
			// numbers that CollectPartLines passes on to their lines.
			part.SetTag(GetParts().GetCount());
			part.SetWidth(width);
			part.SetHeight(height);
			part.SetQuantity(1);
			part.SetActive(true);
			part.SetFixedOrientation(fixedOrientation);
			GetParts().Add(part);
		}
	}

	/// <summary>
	/// Draws one guide line per positive trim on each sheet whose CanRotate flag is set; other
	/// sheets, and the whole layout in partless mode, get none.
	/// </summary>
	public void AddGuideLines(SeriesList layout, GuideLines guides, double cutWidth, bool verticalFirst)
	{
		guides.Clear();
		if (!IsPartlessMode())
		{
			guides.SetSheetCount(layout.GetCount());
			// Lines sit half a cut outside the trimmed edge, e.g. trimLeft 10 and cutWidth 4 put
			// the left line at x = 8.
			double halfCut = cutWidth * 0.5;
			for (int i = 0; i < layout.GetCount(); i++)
			{
				Piece sheet = layout.GetItem(i);
				if (!sheet.GetCanRotate())
				{
					continue;
				}
				double left = GetTrimLeft();
				double top = GetTrimTop();
				double right = sheet.GetRight() - GetTrimRight();
				double bottom = sheet.GetBottom() - GetTrimBottom();
				// The first pair of lines spans the full sheet and the second pair spans only
				// between the first, so verticalFirst decides which cuts run edge to edge.
				if (verticalFirst)
				{
					if (GetTrimLeft() > 0.0)
					{
						guides.AddLine(i, left - halfCut, 0.0, left - halfCut, sheet.GetBottom());
					}
					if (GetTrimRight() > 0.0)
					{
						guides.AddLine(i, right + halfCut, 0.0, right + halfCut, sheet.GetBottom());
					}
					if (GetTrimTop() > 0.0)
					{
						guides.AddLine(i, left, top - halfCut, right, top - halfCut);
					}
					if (GetTrimBottom() > 0.0)
					{
						guides.AddLine(i, left, bottom + halfCut, right, bottom + halfCut);
					}
				}
				else
				{
					if (GetTrimTop() > 0.0)
					{
						guides.AddLine(i, 0.0, top - halfCut, sheet.GetRight(), top - halfCut);
					}
					if (GetTrimBottom() > 0.0)
					{
						guides.AddLine(i, 0.0, bottom + halfCut, sheet.GetRight(), bottom + halfCut);
					}
					if (GetTrimLeft() > 0.0)
					{
						guides.AddLine(i, left - halfCut, top, left - halfCut, bottom);
					}
					if (GetTrimRight() > 0.0)
					{
						guides.AddLine(i, right + halfCut, top, right + halfCut, bottom);
					}
				}
			}
		}
	}

	/// <summary>
	/// Reverses CollectPartLines on the placed pieces: it removes the saw width from each size and
	/// moves each piece by the left and top trims into sheet coordinates.
	/// </summary>
	public void ApplyTrimOffset(CapacityRule lines)
	{
		// Walks backwards so that RemoveAt does not shift pieces that are still to be visited.
		for (int i = lines.GetCount() - 1; i >= 0; i--)
		{
			Piece piece = lines.GetItem(i);
			piece.SetWidth(piece.GetWidth() - GetSawWidth());
			piece.SetHeight(piece.GetHeight() - GetSawWidth());
			piece.SetX(piece.GetX() + GetTrimLeft());
			piece.SetY(piece.GetY() + GetTrimTop());
			// A piece whose size drops to zero or below once the saw width is removed is dropped
			// from the result.
			if (piece.GetWidth() <= 0.0 || piece.GetHeight() <= 0.0)
			{
				lines.RemoveAt(i);
			}
		}
	}

	/// <summary>
	/// Only positive limits are grown, so zero still means unset; ShrinkWasteSizes takes back only
	/// what was grown.
	/// </summary>
	public void ExpandWasteSizes()
	{
		if (GetWasteSizeMin() > 0.0)
		{
			SetWasteSizeMin(GetWasteSizeMin() + GetSawWidth());
		}
		if (GetWasteSizeMax() > 0.0)
		{
			SetWasteSizeMax(GetWasteSizeMax() + GetSawWidth());
		}
	}

	/// <summary>
	/// Under the same positive-only rule, a min of 10 with saw 3 becomes 13 after ExpandWasteSizes
	/// and 10 again here, provided the saw width has not changed in between.
	/// </summary>
	public void ShrinkWasteSizes()
	{
		if (GetWasteSizeMin() > 0.0)
		{
			SetWasteSizeMin(GetWasteSizeMin() - GetSawWidth());
		}
		if (GetWasteSizeMax() > 0.0)
		{
			SetWasteSizeMax(GetWasteSizeMax() - GetSawWidth());
		}
	}

	/// <summary>
	/// Reverses the sheet shrinking done in AddSheetWithHoles, moves every placed piece by the left
	/// and top trims, and sets the layout extent to the largest resized sheet whose CanRotate flag
	/// is set.
	/// </summary>
	public void OffsetLayout(SeriesList layout)
	{
		// The offset is the exact inverse of the AddSheetWithHoles sizing, e.g. 2424 + 10 + 10 - 4
		// = 2440.
		double widthOffset = GetTrimLeft() + GetTrimRight() - GetSawWidth();
		double heightOffset = GetTrimTop() + GetTrimBottom() - GetSawWidth();
		double maxHeight = 0.0;
		double maxWidth = 0.0;
		for (int i = 0; i < layout.GetCount(); i++)
		{
			RouteGroup sheet = layout.GetItem(i);
			sheet.SetWidth(sheet.GetWidth() + widthOffset);
			sheet.SetHeight(sheet.GetHeight() + heightOffset);
			// Only sheets whose CanRotate flag is set count toward the layout size; if there are
			// none, the width and height stay 0.
			if (sheet.GetCanRotate())
			{
				maxHeight = Math.Max(maxHeight, sheet.GetHeight());
				maxWidth = Math.Max(maxWidth, sheet.GetWidth());
			}
			for (int j = 0; j < sheet.GetItemCount(); j++)
			{
				Piece piece = sheet.GetItem(j);
				piece.SetX(piece.GetX() + GetTrimLeft());
				piece.SetY(piece.GetY() + GetTrimTop());
			}
		}
		layout.SetWidth(maxWidth);
		layout.SetHeight(maxHeight);
	}

	public ItemList GetParts()
	{
		return parts;
	}

	public HoleList GetHoles()
	{
		return holes;
	}

	public ItemList GetStocks()
	{
		return stocks;
	}

	public double GetSawWidth()
	{
		return sawWidth.GetValue();
	}

	/// <summary>
	/// Rounded to PrecisionDigits, as are the other length setters below.
	/// </summary>
	public void SetSawWidth(double value)
	{
		sawWidth.SetValue(Math.Round(value, PrecisionDigits));
	}

	public DoubleSetting GetSawWidthSetting()
	{
		return sawWidth;
	}

	public PriorityItem GetStockSheet()
	{
		return stockSheet;
	}

	public bool IsModified()
	{
		return modified;
	}

	public void SetModified(bool value)
	{
		modified = value;
	}

	public int GetCuttingMethod()
	{
		return cuttingMethod;
	}

	public void SetCuttingMethod(int value)
	{
		cuttingMethod = value;
	}

	/// <summary>
	/// True only for method codes 0, 2, 4, 6, 9 and 10.
	/// </summary>
	public bool IsPartlessMode()
	{
		if (GetCuttingMethod() != 2 && GetCuttingMethod() != 0 && GetCuttingMethod() != 4 && GetCuttingMethod() != 9 && GetCuttingMethod() != 10)
		{
			return GetCuttingMethod() == 6;
		}
		return true;
	}

	/// <summary>
	/// True only for method codes 2, 3, 4, 5, 6, 7, 9, 10, 11 and 12.
	/// </summary>
	public bool IsMultiSheetMethod()
	{
		if (GetCuttingMethod() != 5 && GetCuttingMethod() != 4 && GetCuttingMethod() != 2 && GetCuttingMethod() != 3 && GetCuttingMethod() != 6 && GetCuttingMethod() != 9 && GetCuttingMethod() != 10 && GetCuttingMethod() != 11 && GetCuttingMethod() != 12)
		{
			return GetCuttingMethod() == 7;
		}
		return true;
	}

	public double GetTrimLeft()
	{
		return trimLeft.GetValue();
	}

	public void SetTrimLeft(double value)
	{
		trimLeft.SetValue(Math.Round(value, PrecisionDigits));
	}

	public DoubleSetting GetTrimLeftSetting()
	{
		return trimLeft;
	}

	public double GetTrimTop()
	{
		return trimTop.GetValue();
	}

	public void SetTrimTop(double value)
	{
		trimTop.SetValue(Math.Round(value, PrecisionDigits));
	}

	public DoubleSetting GetTrimTopSetting()
	{
		return trimTop;
	}

	public double GetTrimRight()
	{
		return trimRight.GetValue();
	}

	public void SetTrimRight(double value)
	{
		trimRight.SetValue(Math.Round(value, PrecisionDigits));
	}

	public DoubleSetting GetTrimRightSetting()
	{
		return trimRight;
	}

	public double GetTrimBottom()
	{
		return trimBottom.GetValue();
	}

	public void SetTrimBottom(double value)
	{
		trimBottom.SetValue(Math.Round(value, PrecisionDigits));
	}

	public DoubleSetting GetTrimBottomSetting()
	{
		return trimBottom;
	}

	public double GetPrecutMin()
	{
		return precutMin.GetValue();
	}

	public void SetPrecutMin(double value)
	{
		precutMin.SetValue(Math.Round(value, PrecisionDigits));
	}

	public DoubleSetting GetPrecutMinSetting()
	{
		return precutMin;
	}

	public double GetPrecutMax()
	{
		return precutMax.GetValue();
	}

	public void SetPrecutMax(double value)
	{
		precutMax.SetValue(Math.Round(value, PrecisionDigits));
	}

	public DoubleSetting GetPrecutMaxSetting()
	{
		return precutMax;
	}

	public double GetPrecutMinCutoff()
	{
		return precutMinCutoff.GetValue();
	}

	public void SetPrecutMinCutoff(double value)
	{
		precutMinCutoff.SetValue(Math.Round(value, PrecisionDigits));
	}

	public DoubleSetting GetPrecutMinCutoffSetting()
	{
		return precutMinCutoff;
	}

	public int GetPrecutMaxCount()
	{
		return precutMaxCount;
	}

	public void SetPrecutMaxCount(int value)
	{
		precutMaxCount = value;
	}

	public double GetPrecutGap()
	{
		return PrecutGap.GetValue();
	}

	public void SetPrecutGap(double value)
	{
		PrecutGap.SetValue(Math.Round(value, PrecisionDigits));
	}

	public DoubleSetting GetPrecutGapSetting()
	{
		return PrecutGap;
	}

	public double GetSheetThickness()
	{
		return sheetThickness.GetValue();
	}

	public void SetSheetThickness(double value)
	{
		sheetThickness.SetValue(Math.Round(value, PrecisionDigits));
	}

	public DoubleSetting GetSheetThicknessSetting()
	{
		return sheetThickness;
	}

	public double GetMaxThickness()
	{
		return maxThickness.GetValue();
	}

	public void SetMaxThickness(double value)
	{
		maxThickness.SetValue(Math.Round(value, PrecisionDigits));
	}

	public DoubleSetting GetMaxThicknessSetting()
	{
		return maxThickness;
	}

	/// <summary>
	/// Needs all three of a positive maximum count, a positive minimum and a positive maximum; a
	/// zero in any of them turns precutting off.
	/// </summary>
	public bool CanPrecut()
	{
		if (precutMaxCount > 0 && GetPrecutMin() > 0.0)
		{
			return GetPrecutMax() > 0.0;
		}
		return false;
	}

	/// <summary>
	/// True if the saw width or any of the four trims is positive.
	/// </summary>
	public bool HasAnyTrim()
	{
		if (!(GetSawWidth() > 0.0) && !(GetTrimLeft() > 0.0) && !(GetTrimTop() > 0.0) && !(GetTrimRight() > 0.0))
		{
			return GetTrimBottom() > 0.0;
		}
		return true;
	}

	/// <summary>
	/// True when either the maximum or the sheet thickness is positive.
	/// </summary>
	public bool HasThicknessLimit()
	{
		if (!(GetMaxThickness() > 0.0))
		{
			return GetSheetThickness() > 0.0;
		}
		return true;
	}

	public double GetZoomLevel()
	{
		return zoomLevel;
	}

	public void SetZoomLevel(double value)
	{
		zoomLevel = value;
	}

	public string GetTitle()
	{
		return title;
	}

	public void SetTitle(string value)
	{
		title = value;
	}

	public int GetUnits()
	{
		return units;
	}

	/// <summary>
	/// The flag is raised only on a real change; code 2 selects "inch" and every other code,
	/// including unknown ones, selects "cm".
	/// </summary>
	public void SetUnits(int value)
	{
		if (units != value)
		{
			SetModified(true);
		}
		units = value;
		switch (units)
		{
		case 2:
			unitName = "inch";
			break;
		case 1:
			unitName = "cm";
			break;
		default:
			unitName = "cm";
			break;
		}
	}

	public string GetUnitName()
	{
		return unitName;
	}

	public void SetUnitName(string value)
	{
		unitName = value;
	}

	public int GetMaxReferenceCount()
	{
		return maxReferenceCount;
	}

	public void SetMaxReferenceCount(int value)
	{
		maxReferenceCount = value;
	}

	public int GetMaxPatternSize()
	{
		return maxPatternSize;
	}

	public void SetMaxPatternSize(int value)
	{
		maxPatternSize = value;
	}

	public ObjectiveKind GetWastePartControl()
	{
		return wastePartControl;
	}

	public void SetWastePartControl(ObjectiveKind value)
	{
		wastePartControl = value;
	}

	public double GetWasteSizeMin()
	{
		return wasteSizeMin.GetValue();
	}

	public void SetWasteSizeMin(double value)
	{
		wasteSizeMin.SetValue(Math.Round(value, PrecisionDigits));
	}

	public DoubleSetting GetWasteSizeMinSetting()
	{
		return wasteSizeMin;
	}

	public double GetWasteSizeMax()
	{
		return wasteSizeMax.GetValue();
	}

	public void SetWasteSizeMax(double value)
	{
		wasteSizeMax.SetValue(Math.Round(value, PrecisionDigits));
	}

	public DoubleSetting GetWasteSizeMaxSetting()
	{
		return wasteSizeMax;
	}

	public double GetMultiSheetFillRatioMin()
	{
		return multiSheetFillRatioMin.GetValue();
	}

	public void SetMultiSheetFillRatioMin(double value)
	{
		multiSheetFillRatioMin.SetValue(Math.Round(value, PrecisionDigits));
	}

	public DoubleSetting GetMultiSheetFillRatioMinSetting()
	{
		return multiSheetFillRatioMin;
	}

	public double GetPatternScale()
	{
		return patternScale.GetValue();
	}

	/// <summary>
	/// Stored as given, without the PrecisionDigits rounding the other length setters apply.
	/// </summary>
	public void SetPatternScale(double value)
	{
		patternScale.SetValue(value);
	}

	public DoubleSetting GetPatternScaleSetting()
	{
		return patternScale;
	}

	public bool GetCompleteMode()
	{
		return completeMode;
	}

	public void SetCompleteMode(bool value)
	{
		completeMode = value;
	}

	public double GetMaxCutLength()
	{
		return maxCutLength.GetValue();
	}

	public void SetMaxCutLength(double value)
	{
		maxCutLength.SetValue(Math.Round(value, PrecisionDigits));
	}

	public DoubleSetting GetMaxCutLengthSetting()
	{
		return maxCutLength;
	}

	public bool GetUseMaxCutLength()
	{
		return useMaxCutLength;
	}

	public void SetUseMaxCutLength(bool value)
	{
		useMaxCutLength = value;
	}

	public CutDirection GetOrientation()
	{
		return orientation;
	}

	public void SetOrientation(CutDirection value)
	{
		orientation = value;
	}
}
