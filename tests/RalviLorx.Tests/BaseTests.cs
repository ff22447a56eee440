using System.Text;
using Xunit;

public class BaseTests
{
    [Fact]
    public void SortOrdersValuesAndPermutesIndexes()
    {
        DoubleList values = new DoubleList();
        IntList indexes = new IntList();
        double[] input = { 5.0, 1.0, 4.0, 2.0 };
        for (int i = 0; i < input.Length; i++)
        {
            values.Add(input[i]);
            indexes.Add(i);
        }
        // Sorting through an index list orders the indexes by their values and leaves the values.
        values.SortByIndexCount(indexes, true);
        Assert.Equal(new[] { 1, 3, 2, 0 }, new[] { indexes.Get(0), indexes.Get(1), indexes.Get(2), indexes.Get(3) });
        Assert.Equal(5.0, values.Get(0));

        values.Sort();
        Assert.Equal(new[] { 1.0, 2.0, 4.0, 5.0 }, new[] { values.Get(0), values.Get(1), values.Get(2), values.Get(3) });
        values.SortWithDirection(false);
        Assert.Equal(5.0, values.Get(0));
        Assert.Equal(1.0, values.Get(3));
    }

    [Fact]
    public void RouteNodeScalesAndOffsetsItsTree()
    {
        RouteNode root = new RouteNode(0, 10, 100, 10, SegmentKind.Line);
        RouteNode removed = new RouteNode(-1, 2, 3, 4, SegmentKind.Line);
        root.SetFirstChild(removed);
        root.Scale(0.5);
        Assert.Equal(50.0, root.End.X);
        Assert.Equal(5.0, root.Start.Y);
        // A removed segment keeps its coordinates.
        Assert.Equal(3.0, removed.End.X);

        RouteNode.CurrentIndex = -1;
        root.Offset(2, 3, 1);
        Assert.Equal(3.0, root.Start.X);
        Assert.Equal(53.0, root.End.X);
        Assert.Equal(9.0, root.Start.Y);
        root.SortAndClearOverflow();
    }

    [Fact]
    public void Crc32GivesTheComplementOfTheStandardCheckValue()
    {
        Crc32 crc = new Crc32();
        Assert.Equal(~0xCBF43926u, crc.ComputeHash(Encoding.ASCII.GetBytes("123456789")));
        Assert.Equal(~0xCBF43926u, crc.ComputeHashFromString("123456789"));
    }

    [Fact]
    public void SortedIntTreeAnswersOrderedLookups()
    {
        SortedIntTree tree = new SortedIntTree();
        foreach (int key in new[] { 40, 10, 30, 20, 50, 70, 60 })
        {
            tree.AddPair(key, key + 1);
        }
        Assert.Equal(30, tree.FindFloor(35));
        Assert.Equal(30, tree.FindFloor(30));
        Assert.Equal(40, tree.FindCeiling(31));
        Assert.Equal(int.MinValue, tree.FindFloor(5));
        Assert.Equal(int.MinValue, tree.FindCeiling(71));
        int value;
        Assert.Equal(70, tree.GetMax(out value));
        Assert.Equal(71, value);
        Assert.Equal(10, tree.GetMin(out value));
        tree.RemoveKey(10);
        Assert.Equal(20, tree.GetMin(out value));
        Assert.False(tree.ContainsKey(10));
    }
}
