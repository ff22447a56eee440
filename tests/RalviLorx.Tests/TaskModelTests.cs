using System.IO;
using LordeMex;
using Xunit;

public class TaskModelTests
{
    private static XmlTextStore MakeTask()
    {
        XmlTextStore task = new XmlTextStore();
        task.AddPartItems(300, 200, 2, "door", false);
        task.AddPartItems(120.5, 80.25, 1, "shelf", true);
        task.AddStockSheets(2800, 2070, 2, "board", 1);
        task.AddStockSheets(1500, 1000, 1, string.Empty, 5);
        SheetPlacement hole = new SheetPlacement();
        hole.SetSheetNumber(1);
        hole.SetPositionX(100);
        hole.SetPositionY(150);
        hole.SetWidth(40);
        hole.SetHeight(30);
        task.GetHoles().Add(hole);
        task.SetSawWidth(4);
        task.SetTrimLeft(10);
        task.SetTrimTop(12);
        task.SetTrimRight(8);
        task.SetTrimBottom(6);
        task.SetPrecutMax(600);
        task.SetPrecutMaxCount(2);
        task.SetWastePartControl(ObjectiveKind.WasteRange);
        task.SetWasteSizeMin(50);
        task.SetOrientation(CutDirection.Vertical);
        task.SetCompleteMode(false);
        task.SetCuttingMethod(11);
        return task;
    }

    [Fact]
    public void SavedTaskLoadsBackTheSame()
    {
        string path = Path.GetTempFileName();
        try
        {
            MakeTask().SaveToFile(path);
            XmlTextStore loaded = new XmlTextStore();
            loaded.LoadFromFile(path);

            Assert.Equal(3, loaded.GetParts().GetCount());
            ItemBase shelf = loaded.GetParts().GetItem(2);
            Assert.Equal("shelf", shelf.GetName());
            Assert.Equal(120.5, shelf.GetWidth());
            Assert.Equal(80.25, shelf.GetHeight());
            Assert.True(shelf.GetFixedOrientation());
            Assert.True(shelf.GetActive());
            Assert.Equal(3, loaded.GetStocks().GetCount());
            PriorityItem last = (PriorityItem)loaded.GetStocks().GetItem(2);
            Assert.Equal(5, last.GetPriority());
            Assert.Equal("2", last.GetName());
            Assert.Equal(1500, last.GetWidth());
            Assert.Equal(1, ((PriorityItem)loaded.GetStocks().GetItem(0)).GetPriority());
            Assert.Equal(1, loaded.GetHoles().GetCount());
            SheetPlacement hole = loaded.GetHoles().GetHole(0);
            Assert.Equal(1, hole.GetSheetNumber());
            Assert.Equal(150, hole.GetPositionY());
            Assert.Equal(40, hole.GetWidth());
            Assert.Equal(4, loaded.GetSawWidth());
            Assert.Equal(12, loaded.GetTrimTop());
            Assert.Equal(6, loaded.GetTrimBottom());
            Assert.Equal(600, loaded.GetPrecutMax());
            Assert.Equal(2, loaded.GetPrecutMaxCount());
            Assert.Equal(ObjectiveKind.WasteRange, loaded.GetWastePartControl());
            Assert.Equal(50, loaded.GetWasteSizeMin());
            Assert.Equal(CutDirection.Vertical, loaded.GetOrientation());
            Assert.False(loaded.GetCompleteMode());
            Assert.Equal(11, loaded.GetCuttingMethod());
            Assert.False(loaded.IsModified());
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void OlderFileLoadsWithTheStatedDefaults()
    {
        string path = Path.GetTempFileName();
        try
        {
            File.WriteAllText(path, "<Root SawWidth=\"3\" Method=\"5\"><Stock/><Parts Count=\"0\"/><Holes Count=\"0\"/><Stocks Count=\"0\"/></Root>");
            XmlTextStore loaded = new XmlTextStore();
            loaded.SetCompleteMode(false);
            loaded.SetOrientation(CutDirection.Horizontal);
            loaded.LoadFromFile(path);
            Assert.Equal(3, loaded.GetSawWidth());
            Assert.Equal(5, loaded.GetCuttingMethod());
            Assert.Equal(ObjectiveKind.Default, loaded.GetWastePartControl());
            Assert.True(loaded.GetCompleteMode());
            Assert.Equal(CutDirection.Both, loaded.GetOrientation());
            Assert.False(loaded.GetUseMaxCutLength());
            Assert.Equal(0, loaded.GetTrimLeft());
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void PipelineHelpersAddAndRemoveSawAndTrims()
    {
        XmlTextStore task = MakeTask();
        CapacityRule lines = new CapacityRule();
        task.CollectAllPartLines(lines);
        Assert.Equal(3, lines.GetCount());
        CutLine shelf = (CutLine)lines.GetItem(2);
        Assert.Equal(124.5, shelf.GetWidth());
        Assert.Equal(84.25, shelf.GetHeight());
        Assert.False(shelf.IsRotatable());
        Assert.Equal(2, shelf.GetTag());

        SeriesList layout = new SeriesList(0, 0);
        task.BuildLayout(layout);
        Assert.Equal(3, layout.GetCount());
        // Stock plus saw minus both trims.
        Assert.Equal(2800 + 4 - 10 - 8, layout.GetItem(0).GetWidth());
        Assert.Equal(2070 + 4 - 12 - 6, layout.GetItem(0).GetHeight());
        Assert.Equal(5, layout.GetItem(2).GetRank());
        // The hole reaches its sheet, shifted into trimmed coordinates.
        Assert.Equal(0, layout.GetItem(0).GetItemCount());
        Assert.Equal(1, layout.GetItem(1).GetItemCount());
        Assert.Equal(90, layout.GetItem(1).GetItem(0).GetX());
        Assert.Equal(138, layout.GetItem(1).GetItem(0).GetY());

        shelf.SetX(20);
        shelf.SetY(30);
        CutLine sliver = new CutLine(4, 50);
        lines.Add(sliver);
        task.ApplyTrimOffset(lines);
        Assert.Equal(3, lines.GetCount());
        Assert.Equal(120.5, shelf.GetWidth());
        Assert.Equal(30, shelf.GetX());
        Assert.Equal(42, shelf.GetY());

        layout.GetItem(0).SetCanRotate(true);
        task.OffsetLayout(layout);
        Assert.Equal(2800, layout.GetItem(0).GetWidth());
        Assert.Equal(2070, layout.GetItem(0).GetHeight());
        Assert.Equal(100, layout.GetItem(1).GetItem(0).GetX());
        Assert.Equal(150, layout.GetItem(1).GetItem(0).GetY());
        Assert.Equal(2800, layout.GetWidth());
    }
}
