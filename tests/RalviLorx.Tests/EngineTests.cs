/*
 * Runs whole cutting jobs through CutEngine and checks what it reports. Parts and sheets go in
 * through AddPart and AddSheet, or their linear counterparts. One calculation method runs and
 * returns an empty string on success or a message otherwise. Placed parts, sheets, cuts, remnants
 * and layouts are then read back by index through out-parameter getters. Read gathers this state
 * into a Result, which LayoutAssert checks for parts inside their sheets without overlap and for
 * cuts that run between parts. Shared job builders feed the same input to several methods.
 */
using System.Collections.Generic;
using RalviLor;
using Xunit;

// The cut tree keeps per-sheet limits in static fields, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One test a job of the engine, run as a caller runs it: parts and sheets in, one calculation,
/// results read back through the engine's calls.
/// </summary>
public class EngineTests
{
    /// <summary>
    /// Result holds the engine's output in the library's own containers, so LayoutAssert can check
    /// it without calling the engine again.
    /// </summary>
    private sealed class Result
    {
        public CapacityRule Parts = new CapacityRule();
        public SeriesList Sheets = new SeriesList(0, 0);
        public GuideLines Cuts = new GuideLines();
    }

    /// <summary>
    /// Reads the placed parts, the sheets and the cuts back through the engine's calls.
    /// </summary>
    private static Result Read(CutEngine engine)
    {
        Result result = new Result();
        for (int i = 0; i < engine.PartCount; i++)
        {
            int sheet;
            double width, height, x, y;
            bool rotated;
            // Only parts that GetResultPart reports as placed are collected, so the count of Parts
            // equals the number of placed parts.
            if (engine.GetResultPart(i, out sheet, out width, out height, out x, out y, out rotated))
            {
                CutLine part = new CutLine(width, height);
                part.SetX(x);
                part.SetY(y);
                part.SetSheetIndex(sheet);
                part.SetPlaced(true);
                result.Parts.Add(part);
            }
        }
        // The cut lists are sized to the sheet count before AddLine files a line under sheet s.
        // Every sheet index below SheetCount must return its info.
        result.Cuts.SetSheetCount(engine.SheetCount);
        for (int s = 0; s < engine.SheetCount; s++)
        {
            double width, height;
            bool active;
            Assert.True(engine.GetSheetInfo(s, out width, out height, out active));
            result.Sheets.AddItemDetailed(width, height, active, 0, string.Empty);
            for (int c = 0; c < engine.GetSheetCutCount(s); c++)
            {
                double x1, y1, x2, y2;
                Assert.True(engine.GetSheetCut(s, c, out x1, out y1, out x2, out y2));
                result.Cuts.AddLine(s, x1, y1, x2, y2);
            }
        }
        return result;
    }

    private static CutEngine SheetJob()
    {
        CutEngine engine = new CutEngine();
        engine.SawWidth = 4;
        // 5 + 6 + 3 gives 14 parts: indexes 0 to 4 are 700x400, 5 to 10 are 300x250 and 11 to 13
        // are 1200x150, cut from five 2000x1000 sheets with a saw width of 4.
        engine.AddPart(700, 400, 5, true);
        engine.AddPart(300, 250, 6);
        engine.AddPart(1200, 150, 3, false);
        engine.AddSheet(2000, 1000, 5);
        return engine;
    }

    /// <summary>
    /// Parts that fill four 2000x1000 sheets, the fewest their area allows.
    /// </summary>
    private static CutEngine FourSheetJob()
    {
        CutEngine engine = new CutEngine();
        engine.UseLayoutMinimization = true;
        // The areas total 2,767,500 + 235,000 + 2,246,400 + 1,176,000 = 6,424,900. Three sheets
        // give only 6,000,000, so four sheets is the lower bound that the tests expect to be
        // reached.
        engine.AddPart(750, 410, 9, false);
        engine.AddPart(100, 470, 5, true);
        engine.AddPart(540, 520, 8, true);
        engine.AddPart(420, 560, 5, true);
        engine.AddSheet(2000, 1000, 8);
        return engine;
    }

    private static Result AssertAllPlaced(CutEngine engine, string message)
    {
        // An empty message means the run succeeded. The engine's part count must then match both
        // the parts read back and PlacedPartCount.
        Assert.Equal(string.Empty, message);
        Result result = Read(engine);
        Assert.Equal(engine.PartCount, result.Parts.GetCount());
        Assert.Equal(engine.PartCount, engine.PlacedPartCount);
        LayoutAssert.InsideWithoutOverlap(result.Parts, result.Sheets);
        return result;
    }

    [Fact]
    public void PartsAndSheetsAreEnteredAndCleared()
    {
        CutEngine engine = new CutEngine();
        Assert.True(engine.AddPart(500, 300));
        Assert.True(engine.AddPart(400, 200, 2));
        Assert.True(engine.AddPart(100, 900, false));
        Assert.True(engine.AddPart(250, 250, 3, true));
        Assert.True(engine.AddSheet(2000, 1000));
        Assert.True(engine.AddSheet(1500, 1000, 2));
        Assert.True(engine.AddSheet(3000, 1500, 1, 2));
        // The quantities 1 + 2 + 1 + 3 make 7 parts. Index 3 is the first part after the two
        // 400x200 copies, the 100x900 part.
        Assert.Equal(7, engine.PartCount);
        double width, height;
        Assert.True(engine.GetSourcePart(3, out width, out height));
        Assert.Equal(100, width);
        Assert.Equal(900, height);
        // Index 7 is one past the last part, so the lookup fails.
        Assert.False(engine.GetSourcePart(7, out width, out height));
        Assert.Equal(string.Empty, engine.GuillotineSheet());
        // Sheet quantities 1 + 2 + 1 give four sheets, which shows that the fourth AddSheet
        // argument is not a quantity.
        Assert.Equal(4, engine.SheetCount);

        engine.Clear();
        Assert.Equal(0, engine.PartCount);
        Assert.Equal(0, engine.SheetCount);
        // Clear removes every part and sheet, so a new calculation reports a message.
        Assert.NotEqual(string.Empty, engine.GuillotineSheet());
    }

    [Fact]
    public void GuillotineSheetPlacesEveryPartOnUsedSheets()
    {
        CutEngine engine = SheetJob();
        Result result = AssertAllPlaced(engine, engine.GuillotineSheet());
        // The part areas total 2,390,000, more than one 2,000,000 sheet holds, so two sheets is
        // the least possible.
        Assert.Equal(2, engine.UsedSheetCount);
        int onSheets = 0;
        for (int s = 0; s < engine.SheetCount; s++)
        {
            for (int k = 0; k < engine.GetPartCountOnStock(s); k++)
            {
                int sheet;
                double width, height, x, y;
                bool rotated;
                // Each index listed under sheet s must resolve to a part placed on s, and across
                // all sheets the lists must cover all 14 parts.
                Assert.True(engine.GetResultPart(engine.GetPartIndexOnStock(s, k), out sheet, out width, out height, out x, out y, out rotated));
                Assert.Equal(s, sheet);
                onSheets++;
            }
        }
        Assert.Equal(14, onSheets);
        // Only parts entered as rotatable turn.
        for (int i = 11; i < 14; i++)
        {
            int sheet;
            double width, height, x, y;
            bool rotated;
            engine.GetResultPart(i, out sheet, out width, out height, out x, out y, out rotated);
            Assert.False(rotated);
            Assert.Equal(1200, width);
        }

        CutEngine roomy = new CutEngine();
        roomy.AddPart(600, 400, 12);
        roomy.AddPart(500, 300, 9);
        roomy.AddSheet(2000, 1000, 10);
        AssertAllPlaced(roomy, roomy.GuillotineSheet());

        CutEngine full = FourSheetJob();
        AssertAllPlaced(full, full.GuillotineSheet());
        Assert.Equal(4, full.UsedSheetCount);

        CutEngine tooLarge = SheetJob();
        // A 2500x1200 part that may not turn fits no 2000x1000 sheet. The run then reports a
        // message, and part 0 is not reported as placed.
        tooLarge.AddPart(2500, 1200, false);
        Assert.NotEqual(string.Empty, tooLarge.GuillotineSheet());
        int ignored;
        double w, h, px, py;
        bool r;
        Assert.False(tooLarge.GetResultPart(0, out ignored, out w, out h, out px, out py, out r));
    }

    [Theory]
    [InlineData(5)]
    [InlineData(7)]
    [InlineData(11)]
    [InlineData(12)]
    public void GuillotineVariantsGiveValidLayouts(int method)
    {
        // The numbers select the methods: 5 is the two-stage method, 7 the simple one, 11 the Z
        // variant and 12 the ZW variant.
        System.Func<CutEngine, string> run = engine => method == 5 ? engine.GuillotineSheetTwoStage() : method == 7 ? engine.GuillotineSheetSimple() : method == 11 ? engine.GuillotineSheet_Z() : engine.GuillotineSheet_ZW();
        CutEngine job = SheetJob();
        Result result = AssertAllPlaced(job, run(job));
        LayoutAssert.CutsSeparate(result.Cuts, result.Parts);

        CutEngine roomy = new CutEngine();
        roomy.AddPart(900, 400, 7);
        roomy.AddPart(900, 800, 8);
        roomy.AddPart(700, 700, 3);
        roomy.AddSheet(2000, 1000, 10);
        result = AssertAllPlaced(roomy, run(roomy));
        LayoutAssert.CutsSeparate(result.Cuts, result.Parts);

        CutEngine full = FourSheetJob();
        AssertAllPlaced(full, run(full));
        Assert.Equal(4, full.UsedSheetCount);
    }

    [Fact]
    public void EmptyJobIsReported()
    {
        CutEngine engine = new CutEngine();
        engine.AddSheet(2000, 1000);
        // A job with a sheet but no parts returns this exact message and places nothing.
        Assert.Equal("There are no parts to calculate.", engine.NestingSheet());
        Assert.Equal(0, engine.PlacedPartCount);
    }

    [Fact]
    public void NestingSheetPacksStrips()
    {
        CutEngine engine = SheetJob();
        AssertAllPlaced(engine, engine.NestingSheet());
        Assert.Equal(2, engine.UsedSheetCount);
    }

    [Fact]
    public void LinearStockCutsBars()
    {
        CutEngine engine = new CutEngine();
        engine.SawWidth = 2;
        Assert.True(engine.AddLinearPart(1200, 3));
        Assert.True(engine.AddLinearPart(700, 4));
        Assert.True(engine.AddLinearPart(450));
        Assert.True(engine.AddLinearStock(3000, 4));
        Assert.True(engine.AddLinearStock(2000));
        // Stock quantities 4 + 1 give five bars. Parts 3 + 4 + 1 give eight pieces, so index 7 is
        // the 450 piece and index 8 is out of range.
        Assert.Equal(5, engine.LinearStockCount);
        double length;
        Assert.True(engine.GetSourceLinearPart(7, out length));
        Assert.Equal(450, length);
        Assert.False(engine.GetSourceLinearPart(8, out length));
        Assert.Equal(string.Empty, engine.LinearStock());

        // Pieces on one bar follow one another at least a saw width apart.
        Dictionary<int, List<double[]>> bars = new Dictionary<int, List<double[]>>();
        for (int i = 0; i < 8; i++)
        {
            int stock;
            double x;
            Assert.True(engine.GetResultLinearPart(i, out stock, out length, out x));
            if (!bars.ContainsKey(stock))
            {
                bars[stock] = new List<double[]>();
            }
            // Pieces are grouped by bar as start and end pairs. The number of bars used must match
            // UsedLinearStockCount.
            bars[stock].Add(new[] { x, x + length });
        }
        Assert.Equal(bars.Count, engine.UsedLinearStockCount);
        foreach (KeyValuePair<int, List<double[]>> bar in bars)
        {
            double barLength;
            bool active;
            Assert.True(engine.GetLinearStockInfo(bar.Key, out barLength, out active));
            Assert.True(active);
            bar.Value.Sort((a, b) => a[0].CompareTo(b[0]));
            for (int k = 0; k < bar.Value.Count; k++)
            {
                Assert.True(bar.Value[k][1] <= barLength + 1E-6);
                // With a saw width of 2, each piece must start at least 2 after the previous one
                // ends and must end within its bar, allowing 1E-6 for rounding.
                Assert.True(k == 0 || bar.Value[k][0] >= bar.Value[k - 1][1] + 2 - 1E-6);
            }
        }
        // Each cut lies on its bar, in the saw gap that follows a piece.
        Assert.True(engine.GetLinearCutsCount() > 0);
        for (int c = 0; c < engine.GetLinearCutsCount(); c++)
        {
            int cutStock;
            double cutX;
            Assert.True(engine.GetLinearCut(c, out cutStock, out cutX));
            // A cut must sit between the end of a piece on its bar and that end plus the saw width
            // of 2.
            Assert.Contains(bars[cutStock], piece => piece[1] - 1E-6 <= cutX && cutX <= piece[1] + 2 + 1E-6);
        }
        for (int i = 0; i < engine.RemainingPartCount; i++)
        {
            int stock;
            double x;
            Assert.True(engine.GetRemainingLinearPart(i, out stock, out length, out x));
            Assert.True(length > 0);
        }
    }

    [Fact]
    public void CutListsSeparateThePartsAndTrimEachPart()
    {
        CutEngine engine = SheetJob();
        Result result = AssertAllPlaced(engine, engine.GuillotineSheet());
        LayoutAssert.CutsSeparate(result.Cuts, result.Parts);
        int total = 0;
        for (int s = 0; s < engine.SheetCount; s++)
        {
            total += engine.GetSheetCutCount(s);
        }
        // The per-sheet cut counts must add up to the global cut count. The last global index is
        // valid and one past it is not.
        Assert.Equal(total, engine.GetGuillotineCutsCount());
        int sheet;
        double x1, y1, x2, y2;
        Assert.True(engine.GetGuillotineCut(total - 1, out sheet, out x1, out y1, out x2, out y2));
        Assert.False(engine.GetGuillotineCut(total, out sheet, out x1, out y1, out x2, out y2));

        // The cuts around one part run along its edges.
        int cutSheet;
        Assert.True(engine.GetResultPartCutsCount(0) > 0);
        Assert.True(engine.GetResultPartCut(0, 0, out cutSheet, out x1, out y1, out x2, out y2));
        int partSheet;
        double width, height, x, y;
        bool rotated;
        engine.GetResultPart(0, out partSheet, out width, out height, out x, out y, out rotated);
        Assert.Equal(partSheet, cutSheet);
        // A cut with equal x values is vertical and must lie within 2, half of SheetJob's saw
        // width of 4, of the part's left or right edge. Any other cut is checked against the top
        // and bottom edges.
        bool onEdge = System.Math.Abs(x1 - x2) < 1E-6
            ? System.Math.Abs(x1 - x) <= 2 + 1E-6 || System.Math.Abs(x1 - x - width) <= 2 + 1E-6
            : System.Math.Abs(y1 - y) <= 2 + 1E-6 || System.Math.Abs(y1 - y - height) <= 2 + 1E-6;
        Assert.True(onEdge);
    }

    [Fact]
    public void TrimsKeepPartsOffTheSheetEdges()
    {
        CutEngine engine = SheetJob();
        engine.TrimLeft = 10;
        engine.TrimTop = 20;
        engine.TrimRight = 15;
        engine.TrimBottom = 5;
        Result result = AssertAllPlaced(engine, engine.GuillotineSheet());
        for (int i = 0; i < result.Parts.GetCount(); i++)
        {
            Piece part = result.Parts.GetItem(i);
            // The usable area runs from x 10 to 2000 - 15 = 1985 and from y 20 to 1000 - 5 = 995.
            Assert.True(part.GetX() >= 10 && part.GetY() >= 20 && part.GetRight() <= 1985 + 1E-6 && part.GetBottom() <= 995 + 1E-6);
        }
        // One trim line per trimmed side of each used sheet, half a saw width into the trim.
        Assert.Equal(4, engine.GetSheetTrimCutCount(0));
        List<double> lines = new List<double>();
        for (int c = 0; c < 4; c++)
        {
            double x1, y1, x2, y2;
            Assert.True(engine.GetSheetTrimCut(0, c, out x1, out y1, out x2, out y2));
            lines.Add(x1 == x2 ? x1 : y1);
        }
        // Each trim line sits 2 beyond the usable edge: top 20 - 2 = 18, bottom 995 + 2 = 997,
        // left 10 - 2 = 8 and right 1985 + 2 = 1987, in that order.
        Assert.Equal(new List<double> { 18, 997, 8, 1987 }, lines);
        // Only two of the five sheets are used, so the last sheet gets no trim lines.
        Assert.Equal(0, engine.GetSheetTrimCutCount(engine.SheetCount - 1));
    }

    [Fact]
    public void PrecutsSplitSheetsIntoPanels()
    {
        CutEngine engine = new CutEngine();
        engine.SawWidth = 4;
        engine.AddPart(500, 300, 8, false);
        engine.AddPart(250, 150, 6, false);
        engine.AddSheet(2000, 1000, 4);
        engine.PrecutMin = 200;
        engine.PrecutMax = 400;
        engine.PrecutMaxCount = 2;
        engine.PrecutGap = 10;
        engine.PrecutMinCutoff = 50;
        Result result = AssertAllPlaced(engine, engine.GuillotineSheet());
        int precuts = 0;
        for (int s = 0; s < engine.SheetCount; s++)
        {
            int count = engine.GetSheetPreCutCount(s);
            Assert.InRange(count, 0, 2);
            Assert.Equal(count, engine.GetSheetPreCutTrimPrecutCount(s));
            double start = 0;
            for (int c = 0; c < count; c++)
            {
                double x1, y1, x2, y2;
                Assert.True(engine.GetSheetPreCut(s, c, out x1, out y1, out x2, out y2));
                // A precut crosses the sheet and no part, across its width or its height.
                bool vertical = x1 == x2;
                Assert.True(vertical || y1 == y2);
                double position = vertical ? x1 : y1;
                // A panel runs from the previous panel's start, 0 for the first, to the precut. It
                // must be at least PrecutMin 200 and at most PrecutMax 400 plus the saw width of
                // 4.
                Assert.InRange(position - start, 200 - 1E-6, 404 + 1E-6);
                for (int i = 0; i < result.Parts.GetCount(); i++)
                {
                    Piece part = result.Parts.GetItem(i);
                    bool crossed = vertical ? part.GetX() < position && part.GetRight() > position : part.GetY() < position && part.GetBottom() > position;
                    Assert.False(((CutLine)part).GetSheetIndex() == s && crossed);
                }
                Assert.Equal(1, engine.GetSheetPreCutTrimCount(s, c));
                double tx1, ty1, tx2, ty2;
                Assert.True(engine.GetSheetPreCutTrimCut(s, c, 0, out tx1, out ty1, out tx2, out ty2));
                start = vertical ? tx1 : ty1;
                // Each precut has one trim cut, PrecutGap 10 past it, and the next panel is
                // measured from that trim.
                Assert.Equal(position + 10, start, 6);
                precuts++;
            }
        }
        Assert.True(precuts > 0);
        // An index equal to SheetCount is past the last sheet and reports no precuts.
        Assert.Equal(0, engine.GetSheetPreCutTrimPrecutCount(engine.SheetCount));

        // With the saw, rows are 300 and the sheet 616 high, so two one-row panels and their gaps
        // of 4 leave 8 behind the second gap: enough for a second precut with a PrecutMinCutoff of
        // 6, too little with 10.
        foreach (double cutoff in new[] { 6.0, 10.0 })
        {
            CutEngine rest = new CutEngine();
            rest.SawWidth = 4;
            // 296 plus the saw width of 4 gives the 300 rows. With PrecutMax 300, each panel holds
            // one row.
            rest.AddPart(396, 296, 6, false);
            rest.AddSheet(812, 612, 4);
            rest.PrecutMin = 200;
            rest.PrecutMax = 300;
            rest.PrecutMaxCount = 2;
            rest.PrecutGap = 4;
            rest.PrecutMinCutoff = cutoff;
            Assert.Equal(string.Empty, rest.GuillotineSheet());
            Assert.Equal(cutoff < 8 ? 2 : 1, rest.GetSheetPreCutCount(0));
        }
    }

    /// <summary>
    /// Reads the remnants sheet by sheet, checks that they lie off the parts and returns their
    /// smallest side.
    /// </summary>
    private static double ReadRemnants(CutEngine engine, Result result)
    {
        CapacityRule waste = new CapacityRule();
        double smallest = double.MaxValue;
        for (int s = 0; s < engine.SheetCount; s++)
        {
            for (int k = 0; k < engine.GetWastePartCountOnStock(s); k++)
            {
                int sheet;
                double width, height, x, y;
                Assert.True(engine.GetRemainingPart(engine.GetWastePartIndexOnStock(s, k), out sheet, out width, out height, out x, out y));
                Assert.Equal(s, sheet);
                CutLine piece = new CutLine(width, height);
                piece.SetX(x);
                piece.SetY(y);
                piece.SetSheetIndex(sheet);
                waste.Add(piece);
                smallest = System.Math.Min(smallest, System.Math.Min(width, height));
            }
        }
        Assert.True(waste.GetCount() > 0);
        // Remnants are found through each sheet's waste list. Each must report its own sheet, the
        // total must match RemainingPartCount, and WasteInsideAndFree checks that they lie inside
        // the sheets and off the parts.
        Assert.Equal(engine.RemainingPartCount, waste.GetCount());
        LayoutAssert.WasteInsideAndFree(waste, result.Parts, result.Sheets);
        return smallest;
    }

    [Fact]
    public void RemnantsAreKeptOffThePartsAndWasteSizesStay()
    {
        // Without a limit, a remnant is narrower than 100.
        CutEngine engine = SheetJob();
        Result result = AssertAllPlaced(engine, engine.GuillotineSheet());
        Assert.True(ReadRemnants(engine, result) < 100);
        Assert.Equal(0, engine.WasteSizeMin);

        // Mode 1, the default, keeps no remnant under WasteSizeMin; mode 0 checks no size.
        engine.WasteSizeMin = 100;
        result = AssertAllPlaced(engine, engine.GuillotineSheet());
        Assert.True(ReadRemnants(engine, result) >= 100);
        Assert.Equal(100, engine.WasteSizeMin);
        engine.WastePartMode = 0;
        result = AssertAllPlaced(engine, engine.GuillotineSheet());
        Assert.True(ReadRemnants(engine, result) < 100);

        // Parts that fill a sheet exactly leave no remnant to keep, so one sheet holds them all.
        CutEngine exact = new CutEngine();
        exact.SawWidth = 4;
        exact.WasteSizeMin = 50;
        // Four columns of 497 with three saw gaps of 4 make 2000, and four rows of 247 with three
        // gaps make 1000. The 16 parts fill one sheet exactly.
        exact.AddPart(497, 247, 16, false);
        exact.AddSheet(2000, 1000, 4);
        AssertAllPlaced(exact, exact.GuillotineSheet());
        Assert.Equal(1, exact.UsedSheetCount);
    }

    [Fact]
    public void LayoutsGroupIdenticalSheets()
    {
        // On the same four sheets, layout minimization cuts three sheets alike; without it no
        // layout covers more than two. The layouts cover the used sheets in order.
        int first, count;
        foreach (bool minimize in new[] { false, true })
        {
            CutEngine engine = new CutEngine();
            engine.AddPart(400, 600, 9);
            engine.AddPart(900, 600, 7);
            engine.AddPart(500, 700, 2);
            engine.AddSheet(2000, 1000, 20);
            engine.UseLayoutMinimization = minimize;
            engine.MultiSheetFillRatioMin = 0.9;
            Assert.Equal(minimize, engine.UseLayoutMinimization);
            AssertAllPlaced(engine, engine.GuillotineSheet());
            Assert.Equal(4, engine.UsedSheetCount);
            // With minimization the four used sheets form two layouts, three alike plus one.
            // Without it they form three layouts of 2, 1 and 1.
            Assert.Equal(minimize ? 2 : 3, engine.LayoutCount);
            int covered = 0, widest = 0;
            for (int i = 0; i < engine.LayoutCount; i++)
            {
                Assert.True(engine.GetLayoutInfo(i, out first, out count));
                // Layouts must follow one another: each starts where the sheets counted so far
                // end, and together they cover all four used sheets.
                Assert.Equal(covered, first);
                covered += count;
                if (count > widest)
                {
                    widest = count;
                }
            }
            Assert.Equal(4, covered);
            Assert.Equal(minimize ? 3 : 2, widest);
            Assert.False(engine.GetLayoutInfo(engine.LayoutCount, out first, out count));
        }
    }

    [Fact]
    public void SettingsShapeTheRun()
    {
        // The first cut of sheet 0 runs in the direction set.
        CutEngine engine = SheetJob();
        engine.SetVerticalCutDirection();
        AssertAllPlaced(engine, engine.GuillotineSheet());
        Assert.True(engine.ElapsedTime > 0);
        double x1, y1, x2, y2;
        Assert.True(engine.GetSheetCut(0, 0, out x1, out y1, out x2, out y2));
        // With the vertical direction set, the first cut of sheet 0 has equal x values. With the
        // horizontal direction, it has equal y values.
        Assert.Equal(x1, x2);
        engine.SetHorizontalCutDirection();
        AssertAllPlaced(engine, engine.GuillotineSheet());
        Assert.True(engine.GetSheetCut(0, 0, out x1, out y1, out x2, out y2));
        Assert.Equal(y1, y2);
        engine.SetAutoCutDirection();
        AssertAllPlaced(engine, engine.GuillotineSheet());

        // Neighbouring parts stand at least a saw width apart.
        engine.SawWidth = 10;
        Result wide = AssertAllPlaced(engine, engine.GuillotineSheet());
        // After SawWidth becomes 10, the overlap check uses a 10 gap between neighbouring parts.
        LayoutAssert.InsideWithoutOverlap(wide.Parts, wide.Sheets, 10);
        LayoutAssert.CutsSeparate(wide.Cuts, wide.Parts);

        // With CompleteMode off, a run that cannot place every part keeps what fits.
        CutEngine partial = new CutEngine();
        partial.AddPart(900, 900, 5);
        partial.AddSheet(1000, 1000, 2);
        partial.CompleteMode = false;
        Assert.Equal(string.Empty, partial.GuillotineSheet());
        // A 900x900 part leaves no room for a second one on a 1000x1000 sheet, so two sheets hold
        // two of the five parts.
        Assert.Equal(2, partial.PlacedPartCount);
        partial.CompleteMode = true;
        Assert.NotEqual(string.Empty, partial.GuillotineSheet());

        engine.UseMaxCutLength = true;
        engine.MaxCutLength = 500;
        // With cuts limited to 500, shorter than either side of a 2000x1000 sheet, the run is
        // expected to report a message.
        Assert.NotEqual(string.Empty, engine.GuillotineSheet());
    }

    [Fact]
    public void LicenceNumbersLimitTheInput()
    {
        CutEngine engine = new CutEngine();
        engine.SetUserID("not-a-key");
        // A user ID that is not a valid key leaves the limits at 1000 part sizes and 100 sheet
        // sizes.
        Assert.Equal(1000, engine.MaxPartSizes);
        Assert.Equal(100, engine.MaxSizeSizes);
        for (int i = 1; i <= 1000; i++)
        {
            // Widths 101 to 1100 and 1001 to 1100 make every size distinct, which fills both
            // limits exactly.
            Assert.True(engine.AddPart(100 + i, 100));
        }
        for (int i = 1; i <= 100; i++)
        {
            Assert.True(engine.AddSheet(1000 + i, 1000));
        }
        // A size already there still goes in; a new one past the limit does not.
        Assert.True(engine.AddPart(101, 100));
        Assert.False(engine.AddPart(5000, 100));
        Assert.True(engine.AddSheet(1001, 1000));
        Assert.False(engine.AddSheet(5000, 1000));
    }
}
