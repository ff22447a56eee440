/*
 * Drives SheetPacker end to end. Each test fills a task through XmlTextStore, lets Prepare pass
 * its parts and sheets to the packer, then runs Optimize and checks the result. Success cases
 * check placed counts, layout geometry or the list given to SetSegments, and failure cases check
 * that Optimize returns false with a message.
 */
using System.Collections.Generic;
using LordeMex;
using Xunit;

public class StripOptimizerTests
{
    private static SheetPacker Prepare(XmlTextStore task, CapacityRule parts, SeriesList sheets)
    {
        // The task writes its parts and sheets into the passed collections before the packer gets
        // them, so the packer and the later assertions see the same objects.
        task.CollectAllPartLines(parts);
        task.BuildLayout(sheets);
        SheetPacker packer = new SheetPacker();
        packer.SetParts(parts);
        packer.SetStocks(sheets);
        packer.SetCutMode(CutDirection.Both);
        return packer;
    }

    [Fact]
    public void TransposedPassKeepsItsPlacedParts()
    {
        // Here the transposed (nesting) pass needs fewer strips, so its saved layout is restored.
        XmlTextStore task = new XmlTextStore();
        task.SetCuttingMethod(1);
        task.AddPartItems(650, 600, 2, "a", false);
        task.AddPartItems(900, 800, 4, "b", false);
        task.AddStockSheets(1600, 1300, 20, "sheet", 0);
        CapacityRule parts = new CapacityRule();
        SeriesList sheets = new SeriesList(0, 0);
        SheetPacker packer = Prepare(task, parts, sheets);

        Assert.True(packer.Optimize(), packer.GetErrorMessage());
        // Two parts plus four parts, so all six must be placed.
        Assert.Equal(6, LayoutAssert.PlacedCount(parts));
        LayoutAssert.InsideWithoutOverlap(parts, sheets);
    }

    [Fact]
    public void IdenticalSheetsFormOneLayout()
    {
        XmlTextStore task = new XmlTextStore();
        task.SetCuttingMethod(1);
        task.AddPartItems(1000, 1000, 6, "a", false);
        task.AddStockSheets(2000, 1000, 5, "sheet", 0);
        CapacityRule parts = new CapacityRule();
        SheetPacker packer = Prepare(task, parts, new SeriesList(0, 0));
        List<Coordinate> layouts = new List<Coordinate>();
        packer.SetSegments(layouts);

        Assert.True(packer.Optimize(), packer.GetErrorMessage());
        // A 2000x1000 sheet holds two 1000x1000 parts, so six parts need three sheets that share
        // one layout, and Y must equal that count of 3.
        Assert.Single(layouts);
        Assert.Equal(0, layouts[0].X);
        Assert.Equal(3, layouts[0].Y);
    }

    [Fact]
    public void PartLargerThanEverySheetOrNoSheetIsReported()
    {
        XmlTextStore task = new XmlTextStore();
        task.SetCuttingMethod(1);
        // 3000 is larger than both sides of the 2000x1000 sheet, so no rotation can fit it, and
        // the error message must name it.
        task.AddPartItems(3000, 400, 1, "huge", true);
        task.AddPartItems(300, 400, 2, "small", true);
        task.AddStockSheets(2000, 1000, 2, "sheet", 0);
        SheetPacker packer = Prepare(task, new CapacityRule(), new SeriesList(0, 0));

        Assert.False(packer.Optimize());
        Assert.Contains("huge", packer.GetErrorMessage());

        SheetPacker noSheet = Prepare(task, new CapacityRule(), new SeriesList(0, 0));
        // Replacing the stocks after Prepare leaves this packer with no sheets at all.
        noSheet.SetStocks(new SeriesList(0, 0));
        Assert.False(noSheet.Optimize());
    }
}
