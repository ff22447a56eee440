using System.Collections.Generic;
using LordeMex;
using Xunit;

// The cut tree keeps per-sheet limits in static fields, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GuillotineSolverTests
{
    private sealed class Run
    {
        public CapacityRule Parts = new CapacityRule();
        public SeriesList Sheets = new SeriesList(0, 0);
        public RouteSet Cuts = new RouteSet();
        public CapacityRule Waste = new CapacityRule();
        public List<Coordinate> Layouts = new List<Coordinate>();
        public CuttingOptimizerBase Optimizer;
        public bool Ok;
    }

    /// <summary>
    /// Builds the input as the engine does and runs the optimizer the factory gives for the code.
    /// </summary>
    private static Run Solve(XmlTextStore task, int repeatCount = 0, double retract = 0, int sheetLimit = 0, double grouping = 0, bool complete = true)
    {
        Run run = new Run();
        task.CollectAllPartLines(run.Parts);
        task.BuildLayout(run.Sheets);
        run.Optimizer = SolverFactory2.Create(task.GetCuttingMethod(), repeatCount, 0, 0, 0, retract, run.Cuts, run.Waste, run.Layouts, sheetLimit, 0, 0, 0, 0, ObjectiveKind.Any, 0, 0, 0.5, grouping, 0, task.PrecisionDigits);
        run.Optimizer.SetParts(run.Parts);
        run.Optimizer.SetStocks(run.Sheets);
        run.Optimizer.SetCutMode(CutDirection.Both);
        run.Optimizer.SetEnforceMinWidth(complete);
        run.Ok = run.Optimizer.Optimize();
        return run;
    }

    private static void AssertLayout(Run run)
    {
        Assert.True(run.Ok, run.Optimizer.GetErrorMessage());
        Assert.Equal(run.Parts.GetCount(), LayoutAssert.PlacedCount(run.Parts));
        LayoutAssert.InsideWithoutOverlap(run.Parts, run.Sheets);
        // The cut lists are read as the engine reads them, after the layout onto the sheets.
        run.Cuts.Layout(0, 0, 0, 0, 0, run.Sheets);
        LayoutAssert.CutsSeparate(run.Cuts.GetSeriesA(), run.Parts);
        LayoutAssert.WasteInsideAndFree(run.Waste, run.Parts, run.Sheets);
    }

    [Fact]
    public void GuillotineSheetLaysOutPartsWithCutsAndRemnants()
    {
        XmlTextStore task = new XmlTextStore();
        task.SetCuttingMethod(3);
        task.SetSawWidth(4);
        task.AddPartItems(700, 400, 5, "door", false);
        task.AddPartItems(300, 250, 6, "shelf", false);
        task.AddPartItems(1200, 150, 3, "rail", true);
        task.AddStockSheets(2000, 1000, 5, "board", 0);
        Run run = Solve(task);
        Assert.IsType<NestingOptimizer>(run.Optimizer);
        AssertLayout(run);
        Assert.True(run.Waste.GetCount() > 0);
        Assert.NotEmpty(run.Layouts);
    }

    [Fact]
    public void LinearCodeCutsBarsIntoPieces()
    {
        XmlTextStore task = new XmlTextStore();
        task.SetCuttingMethod(11);
        task.SetSawWidth(2);
        task.AddPartItems(1200, 1, 3, "a", true);
        task.AddPartItems(700, 1, 4, "b", true);
        task.AddPartItems(450, 1, 2, "c", true);
        task.AddStockSheets(3000, 1, 4, "bar", 0);
        Run run = Solve(task);
        AssertLayout(run);
        // 6 520 of bar length needs three bars of 3 002.
        int used = 0;
        for (int i = 0; i < run.Sheets.GetCount(); i++)
        {
            used += run.Sheets.GetItem(i).GetCanRotate() ? 1 : 0;
        }
        Assert.Equal(3, used);
    }

    [Fact]
    public void GroupingPutsIdenticalSheetsInOneLayout()
    {
        XmlTextStore task = new XmlTextStore();
        task.SetCuttingMethod(3);
        task.AddPartItems(1000, 1000, 6, "square", false);
        task.AddStockSheets(2000, 1000, 5, "board", 0);
        Run run = Solve(task, grouping: 1);
        Assert.IsType<GroupedSolver>(run.Optimizer);
        AssertLayout(run);
        Assert.Single(run.Layouts);
        Assert.Equal(3, run.Layouts[0].Y);
    }

    [Fact]
    public void LineSolverOnARollGivesItsUsedLength()
    {
        XmlTextStore task = new XmlTextStore();
        task.SetCuttingMethod(4);
        task.GetStockSheet().SetWidth(1000);
        task.AddPartItems(400, 300, 4, "a", false);
        task.AddPartItems(200, 100, 2, "b", false);
        Run run = Solve(task);
        Assert.IsType<LineSolver>(run.Optimizer);
        AssertLayout(run);
        // Rows of 400, 400 and 200 wide: two rows of 300.
        Assert.Equal(600, run.Sheets.GetItem(0).GetHeight(), 6);
    }

    [Fact]
    public void RepeatCountRunsTheRowLayoutWithinTheSheetLimit()
    {
        XmlTextStore task = new XmlTextStore();
        task.SetCuttingMethod(3);
        task.AddPartItems(900, 600, 6, "a", false);
        task.AddStockSheets(1500, 1000, 1, "small", 5);
        task.AddStockSheets(2000, 1300, 6, "board", 0);
        Run run = Solve(task, repeatCount: 1);
        Assert.IsType<ParallelSolver>(run.Optimizer);
        AssertLayout(run);

        Run limited = Solve(task, repeatCount: 1, sheetLimit: 1, complete: false);
        Assert.True(limited.Ok);
        Assert.InRange(LayoutAssert.PlacedCount(limited.Parts), 1, 5);
        LayoutAssert.InsideWithoutOverlap(limited.Parts, limited.Sheets);
    }

    [Fact]
    public void ToolLengthsJoinThePrecisionGrid()
    {
        XmlTextStore task = new XmlTextStore();
        task.SetCuttingMethod(3);
        task.AddPartItems(500, 400, 2, "a", false);
        task.AddStockSheets(2000, 1000, 2, "board", 0);
        // The retract length is the last tool value the solver hands on.
        Run run = Solve(task, repeatCount: 1, retract: 0.25);
        Assert.True(run.Ok, run.Optimizer.GetErrorMessage());
        Assert.Equal(0.25, ((StockCutter)run.Optimizer).GetPrecisionScale(), 9);
    }
}
