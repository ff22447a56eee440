/*
 * Tests for the helper structures under the engine jobs: a sorted integer tree, rounding helpers,
 * integer lists and an index sorter, a snapshotting index set, a sortable size list, the cut-line
 * route set and an XML store for integer series. Each test builds its object directly, makes a few
 * calls and checks the result through the object's own getters. The nested store class exists only
 * so that the serializer's write-then-read round trip can be run on one integer series.
 */
using System.IO;
using System.Xml;
using Xunit;

/// <summary>
/// The collections, maths and storage classes that the jobs rest on.
/// </summary>
public class CollectionTests
{
    /// <summary>
    /// Writes and reads one integer series, as the task files store their lists.
    /// </summary>
    private sealed class IntSeriesStore : XmlDocumentSerializer
    {
        public IntList Values = new IntList();

        /// <summary>
        /// Both bodies use the same element name, "Values", so ReadBody finds exactly the series
        /// that WriteBody wrote.
        /// </summary>
        protected override void WriteBody()
        {
            this.WriteIntSeries("Values", this.Values);
        }

        protected override void ReadBody()
        {
            this.ReadIntSeries("Values", this.Values);
        }
    }

    [Fact]
    public void SortedIntTreeAnswersWhenEmptyAndTakesValuesForAKeyAddedWithout()
    {
        SortedIntTree tree = new SortedIntTree();
        IntList keys = new IntList();
        // An empty tree must answer false for any key and export nothing in either direction of
        // ExportKeys, which leaves keys at count 0.
        Assert.False(tree.ContainsKey(5));
        tree.ExportKeys(keys, true);
        tree.ExportKeys(keys, false);
        Assert.Equal(0, keys.GetCount());
        tree.AddKey(5);
        // AddPair on a key created by AddKey stores the value, and RemovePair is expected to
        // return the 7 it removes.
        tree.AddPair(5, 7);
        Assert.True(tree.ContainsKey(5));
        Assert.Equal(7, tree.RemovePair(5, 7));
    }

    [Fact]
    public void RoundingFindsTheNearestNiceValueAndTheHalfStepOnItsSide()
    {
        // Half steps run 2.0, 2.5, 3.0: flooring takes 2.1 to 2.0 and 2.7 to 2.5, ceiling takes
        // 2.3 to 2.5 and 2.7 to 3.0, and 2.5 already lies on a step and stays. The 9 compares to
        // nine decimal places.
        Assert.Equal(2.0, MathUtils.NearestNiceValue(2.1), 9);
        Assert.Equal(2.0, MathUtils.FloorToHalfStep(2.1, 0), 9);
        Assert.Equal(2.5, MathUtils.FloorToHalfStep(2.7, 0), 9);
        Assert.Equal(2.5, MathUtils.CeilingToHalfStep(2.3, 0), 9);
        Assert.Equal(2.5, MathUtils.CeilingToHalfStep(2.5, 0), 9);
        Assert.Equal(3.0, MathUtils.CeilingToHalfStep(2.7, 0), 9);
    }

    [Fact]
    public void ListsFindTheirExtremesAndSortEmptyKeys()
    {
        IntList list = new IntList();
        list.Add(4);
        list.Add(9);
        list.Add(1);
        // In 4, 9, 1 the maximum 9 is at index 1 and the minimum 1 at index 2.
        Assert.Equal(1, list.IndexOfMax());
        Assert.Equal(2, list.IndexOfMin());
        IndexQuickSorter sorter = new IndexQuickSorter();
        sorter.SetPrimaryKeys(new IntList());
        sorter.SetSecondaryKeys(new IntList());
        // Sorting with empty primary and secondary keys must not fail, and the range total stays
        // 0.
        sorter.Sort();
        Assert.Equal(0, sorter.GetRangeTotal());
    }

    [Fact]
    public void SnapshotRestoresFreeAndDisabledItems()
    {
        OrderedIndexSet set = new OrderedIndexSet(10);
        set.Append(6);
        set.Append(3);
        set.Append(5);
        int bin = set.TakeFirst();
        // Items 6, 3 and 5 get indexes 0, 1 and 2. Item 0 goes into the bin TakeFirst opened, item
        // 1 stays free and item 2 is disabled. After the round trip the reads give that bin, -1
        // for free and -2 for disabled, and item 1 is the only active item.
        set.Assign(0, bin);
        set.Disable(2);
        set.SaveSnapshot();
        set.RestoreSnapshot();
        Assert.Equal(bin, set.GetAssignedAt(0));
        Assert.Equal(-1, set.GetAssignedAt(1));
        Assert.Equal(-2, set.GetAssignedAt(2));
        Assert.Equal(1, set.GetActiveCount());
    }

    [Fact]
    public void SeriesSortByAreaCopyWithTheirSizesAndSortItemsWithoutArea()
    {
        SeriesList list = new SeriesList(0, 0);
        list.AddItem(100, 50);
        list.AddItem(300, 200);
        list.AddItem(200, 100);
        // The areas are 5000, 60000 and 20000, so descending puts 300x200 first and ascending puts
        // 100x50 first.
        list.SortByArea(true);
        Assert.Equal(300, list.GetItem(0).GetWidth());
        list.SortByArea(false);
        Assert.Equal(100, list.GetItem(0).GetWidth());
        SeriesList copy = new SeriesList(0, 0);
        // The copy is expected to report 300 by 200, the largest width and height among the items.
        copy.CopyFrom(list);
        Assert.Equal(300, copy.GetWidth());
        Assert.Equal(200, copy.GetHeight());
        list.AddItem(0, 0);
        list.AddItem(0, 0);
        list.ResetItems();
        // Two zero-sized items are added, and after ResetItems and SortByPriority all five items
        // must still be there.
        list.SortByPriority();
        Assert.Equal(5, list.GetCount());
    }

    [Fact]
    public void CutTreeDropsRepeatedLinesUnderRemovedNodesAndRereadsAfterTransposing()
    {
        RouteSet routes = new RouteSet();
        routes.ClearAll();
        // Root holds two children with the same line from (20,5) to (20,40), each with an empty
        // first child. RemoveDuplicates must leave one line at index 0 of series A.
        RouteNode root = new RouteNode(-1, 0, 0, 0, SegmentKind.Line);
        RouteNode first = new RouteNode(20, 5, 20, 40, SegmentKind.Line);
        RouteNode second = new RouteNode(20, 5, 20, 40, SegmentKind.Line);
        first.SetFirstChild(new RouteNode());
        second.SetFirstChild(new RouteNode());
        root.SetFirstChild(first);
        root.SetSecondChild(second);
        routes.AddNode(root);
        routes.RemoveDuplicates();
        double x1, y1, x2, y2;
        Assert.Equal(1, routes.GetSeriesA().GetLineCount(0));
        Assert.True(routes.GetSeriesA().GetLine(0, 0, out x1, out y1, out x2, out y2));
        Assert.Equal(20, x1);
        routes.ResetAllNodes();
        Assert.True(routes.GetSeriesA().GetLine(0, 0, out x1, out y1, out x2, out y2));
        // After ResetAllNodes the same line is read as x 5 and y 20, with its coordinates swapped.
        Assert.Equal(5, x1);
        Assert.Equal(20, y1);
        routes.ClearAll();
    }

    [Fact]
    public void IntegerSeriesKeepValuesOfTenAndElevenCharacters()
    {
        IntSeriesStore store = new IntSeriesStore();
        // 1234567890 is ten characters long and -2000000000 is eleven with its sign. Both must
        // survive the write and the read together with the short values around them.
        store.Values.Add(7);
        store.Values.Add(1234567890);
        store.Values.Add(-2000000000);
        store.Values.Add(42);
        StringWriter text = new StringWriter();
        using (XmlWriter writer = XmlWriter.Create(text))
        {
            store.WriteTo(writer, "Series");
        }
        IntSeriesStore loaded = new IntSeriesStore();
        using (XmlReader reader = XmlReader.Create(new StringReader(text.ToString())))
        {
            loaded.ReadFrom(reader, "Series");
        }
        Assert.Equal(4, loaded.Values.GetCount());
        Assert.Equal(1234567890, loaded.Values.Get(1));
        Assert.Equal(-2000000000, loaded.Values.Get(2));
        Assert.Equal(42, loaded.Values.Get(3));
    }
}
