/*
 * Test helpers rebuild each sheet's layout from the solver's chain and tree structure and assert
 * its geometry; the tests then drive NestingFacade over small part sets. MakeFacade configures the
 * LayoutSolver before it is initialized. After a search, AssertSheets walks every chain in the
 * returned SegmentList from the sheet origin and turns nodes into boxes. It then checks sizes,
 * bounds and overlap, and that no part appears twice across sheets. The tests finally check how
 * many boxes there are and which parts appear.
 */
using System.Collections.Generic;
using Xunit;

public partial class LayoutSearchTests
{
    /// <summary>
    /// Integer rectangle of one placed part, with Part as its index into the parts array.
    /// </summary>
    internal struct Box
    {
        public int Part, X, Y, W, H;
    }

    /// <summary>
    /// Lays the sheet chain out as the trees say: strips follow each other along the sheet, a
    /// node's child continues its strip and its sibling fills across it.
    /// </summary>
    private static void Walk(CostModel model, ChainNode chain, int x, int y, List<Box> boxes)
    {
        for (ChainNode strip = chain; strip != null; strip = strip.Next)
        {
            // along is how far the strip's tree reaches in the strip's direction; a Branch chain
            // starts right after it inside the same strip.
            int along = WalkTree(model, strip.Tree, x, y, strip.IsVertical, boxes);
            if (strip.Branch != null)
            {
                Walk(model, strip.Branch, strip.IsVertical ? x : x + along, strip.IsVertical ? y + along : y, boxes);
            }
            // The next strip starts one cost-model strip length further on: across x for vertical
            // strips, down y otherwise.
            if (strip.IsVertical)
            {
                x += model.GetLength(strip);
            }
            else
            {
                y += model.GetLength(strip);
            }
        }
    }

    private static int WalkTree(CostModel model, TreeNode node, int x, int y, bool vertical, List<Box> boxes)
    {
        int length = 0;
        for (; node != null; node = node.GetChild())
        {
            int w = model.GetWidth(node), h = model.GetHeight(node);
            // Flagged nodes take up space and move the position on, but they yield no box.
            if (!node.CheckFlag())
            {
                boxes.Add(new Box { Part = node.GetIndex(), X = x, Y = y, W = w, H = h });
            }
            if (node.GetSibling() != null)
            {
                // The sibling sits beside the node, across the direction of travel, and its
                // subtree runs in the other direction.
                WalkTree(model, node.GetSibling(), vertical ? x + w : x, vertical ? y : y + h, !vertical, boxes);
            }
            if (vertical)
            {
                y += h;
                length += h;
            }
            else
            {
                x += w;
                length += w;
            }
        }
        // Only the child chain counts toward the returned length, since siblings run across it.
        return length;
    }

    private static NestPart[] Parts(params int[] sizes)
    {
        // Sizes come as width, height pairs; an odd trailing value is dropped by the integer
        // division.
        NestPart[] parts = new NestPart[sizes.Length / 2];
        for (int i = 0; i < parts.Length; i++)
        {
            parts[i] = new NestPart(sizes[2 * i], sizes[2 * i + 1]);
        }
        return parts;
    }

    internal static List<Box> AssertSheets(CostModel model, SegmentList sheets, NestPart[] parts, int width, int height)
    {
        List<Box> all = new List<Box>();
        // seen is shared over all sheets, so a part repeated on two sheets fails too.
        HashSet<int> seen = new HashSet<int>();
        for (int s = 0; s < sheets.Count(); s++)
        {
            List<Box> boxes = new List<Box>();
            Walk(model, sheets.GetItem(s), 0, 0, boxes);
            for (int i = 0; i < boxes.Count; i++)
            {
                Box a = boxes[i];
                Assert.True(seen.Add(a.Part), $"part {a.Part} placed twice");
                NestPart part = parts[a.Part];
                // The box must match the part's size, or its swapped size when the part may
                // rotate.
                Assert.True((a.W == part.Width && a.H == part.Height) || (a.W == part.Height && a.H == part.Width && part.CanRotate()));
                Assert.True(a.X >= 0 && a.Y >= 0 && a.X + a.W <= width && a.Y + a.H <= height, $"part {a.Part} at {a.X},{a.Y} {a.W}x{a.H} leaves the sheet");
                for (int j = i + 1; j < boxes.Count; j++)
                {
                    Box b = boxes[j];
                    // Strict comparisons let boxes share an edge.
                    Assert.False(a.X < b.X + b.W && b.X < a.X + a.W && a.Y < b.Y + b.H && b.Y < a.Y + a.H, $"parts {a.Part} and {b.Part} overlap");
                }
            }
            all.AddRange(boxes);
        }
        return all;
    }

    internal static NestingFacade MakeFacade(NestPart[] parts, SearchMode mode)
    {
        NestingFacade facade = new NestingFacade();
        LayoutSolver nester = facade.GetNester();
        nester.parts = parts;
        nester.SetSearchMode(mode);
        nester.Initialize();
        return facade;
    }

    [Theory]
    [InlineData(SearchMode.Fast, true, false)]
    [InlineData(SearchMode.Thorough, false, true)]
    public void CanFitLaysPartsInsideSheetsWithoutOverlap(SearchMode mode, bool vertical, bool horizontal)
    {
        NestPart[] parts = Parts(400, 300, 400, 300, 400, 300, 250, 600, 250, 600, 700, 200, 120, 120, 120, 120, 900, 150);
        NestingFacade facade = MakeFacade(parts, mode);
        Assert.True(facade.CanFit(1000, 800, (int)mode, vertical, horizontal, false));
        SegmentList sheets = facade.GetNester().GetSegments();
        CostModel model = facade.GetNester().GetCostModel();
        List<Box> boxes = AssertSheets(model, sheets, parts, 1000, 800);
        Assert.Equal(parts.Length, boxes.Count);
        // 963 800 of part area needs two sheets of 800 000.
        Assert.Equal(2, sheets.Count());
        foreach (Box box in boxes)
        {
            // No part that was laid out may still be reported available by the nester.
            Assert.False(facade.GetNester().IsAvailable(box.Part));
        }

        // Applying the layout must leave the same valid placement of all parts.
        facade.ApplyParts(sheets);
        Assert.Equal(parts.Length, AssertSheets(model, sheets, parts, 1000, 800).Count);
    }

    [Fact]
    public void FindFirstPlacementFillsOneSheetFromFreeParts()
    {
        NestPart[] parts = Parts(500, 400, 500, 400, 500, 400, 300, 300);
        NestingFacade facade = MakeFacade(parts, SearchMode.Thorough);
        // With part 0 released through ReleasePart(0, true), the placement must leave it out.
        facade.GetNester().ReleasePart(0, true);
        ChainNode sheet = facade.FindFirstPlacement(1000, 400, (int)SearchMode.Thorough, true, true, false);
        Assert.NotNull(sheet);
        SegmentList one = new SegmentList();
        one.Append(sheet);
        List<Box> boxes = AssertSheets(facade.GetNester().GetCostModel(), one, parts, 1000, 400);
        Assert.DoesNotContain(boxes, box => box.Part == 0);
        // Parts 1 and 2, 500 by 400 each, fill the 1000 by 400 sheet exactly, so both must be
        // placed and part 3 has no room.
        Assert.Equal(2, boxes.FindAll(box => box.Part == 1 || box.Part == 2).Count);
    }
}
