/*
 * Checks that XmlTextStore saves a task to a file and loads it back. MakeTask sets parts, stocks,
 * a hole, saw width, trims, precut limits and options. Several of these differ from the defaults
 * that the second test shows, so the round trip proves they are stored and not just defaulted. The
 * second test loads a hand-written file that carries only a few attributes and checks which values
 * fall back to defaults. Each test writes to a temporary file that is deleted in finally.
 */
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

            // Item counts add up per entry, two doors and one shelf, which puts the shelf at index
            // 2.
            Assert.Equal(3, loaded.GetParts().GetCount());
            ItemBase shelf = loaded.GetParts().GetItem(2);
            Assert.Equal("shelf", shelf.GetName());
            Assert.Equal(120.5, shelf.GetWidth());
            Assert.Equal(80.25, shelf.GetHeight());
            Assert.True(shelf.GetFixedOrientation());
            Assert.True(shelf.GetActive());
            // Three stock entries: the two "board" sheets and the one added with an empty name.
            Assert.Equal(3, loaded.GetStocks().GetCount());
            PriorityItem last = (PriorityItem)loaded.GetStocks().GetItem(2);
            Assert.Equal(5, last.GetPriority());
            // The sheet added with an empty name comes back named "2", which is its index in the
            // stock list.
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
            // The file holds only the SawWidth and Method attributes and empty sections, so every
            // other checked setting must come from defaults.
            File.WriteAllText(path, "<Root SawWidth=\"3\" Method=\"5\"><Stock/><Parts Count=\"0\"/><Holes Count=\"0\"/><Stocks Count=\"0\"/></Root>");
            XmlTextStore loaded = new XmlTextStore();
            // These are set to values other than the defaults before loading, so the assertions
            // show that loading resets them rather than keeping the earlier values.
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
}
