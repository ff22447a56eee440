/*
 * Flattens the ChainNode chains in Segments into an indexed item list, recording each item's
 * source segment and cost. It also keeps, for each segment, a load held in a trailing flagged
 * filler node. Items can be unlinked from their chain or inserted after a chain's head, and the
 * load and filler are adjusted to match. BuildItemList has to run before ComputeItemCosts,
 * RemoveItem and MoveItemAfter, because they index its arrays.
 */
using System;
using System.Runtime.InteropServices;

[ComVisible(false)]
public class PlacementListBase : CostModel
{
    protected int ItemCount;
    protected ChainNode[] ItemNodes;
    protected int[] ItemSourceIndices;
    protected IntList ItemCosts = new IntList();
    protected IntList SheetLoads = new IntList();
    protected IntList spareList = new IntList();

    /// <summary>
    /// Makes two passes over the chains, one to count items and one to fill the arrays, in segment
    /// order and then chain order. Flagged nodes are left out only when skipFlagged is set. With
    /// detach, each visited node's Next is cleared after it has been read, so every chain is split
    /// into single nodes.
    /// </summary>
    protected void BuildItemList(bool detach, bool skipFlagged)
    {
        this.ItemCount = 0;
        for (int index = 0; index < this.Segments.Count(); ++index)
        {
            for (ChainNode node = this.Segments.GetItem(index); node != null; node = node.Next)
            {
                if (node.Tree.CheckFlag())
                {
                    if (!skipFlagged)
                        ++this.ItemCount;
                }
                else
                    ++this.ItemCount;
            }
        }
        this.ItemNodes = new ChainNode[this.ItemCount];
        this.ItemSourceIndices = new int[this.ItemCount];
        int position = 0;
        for (int index = 0; index < this.Segments.Count(); ++index)
        {
            ChainNode node = this.Segments.GetItem(index);
            while (node != null)
            {
                if (node.Tree.CheckFlag() && skipFlagged)
                {
                    ChainNode skipped = node;
                    node = node.Next;
                    if (detach)
                        skipped.Next = null;
                }
                else
                {
                    this.ItemNodes[position] = node;
                    this.ItemSourceIndices[position] = index;
                    node = node.Next;
                    if (detach)
                        this.ItemNodes[position].Next = null;
                    ++position;
                }
            }
        }
    }

    /// <summary>
    /// An item's cost is its tree's width when the node is vertical, and its height otherwise.
    /// </summary>
    protected void ComputeItemCosts()
    {
        this.ItemCosts.SetCount(this.ItemCount);
        for (int index = 0; index < this.ItemCount; ++index)
        {
            TreeNode node = this.ItemNodes[index].Tree;
            if (this.ItemNodes[index].IsVertical)
                this.ItemCosts.Set(index, this.GetWidth(node));
            else
                this.ItemCosts.Set(index, this.GetHeight(node));
            node.CheckFlag();
        }
    }

    /// <summary>
    /// A segment's load is the length of its last node when that node's tree is flagged, and 0
    /// otherwise.
    /// </summary>
    protected void ComputeSheetLoads()
    {
        this.SheetLoads.SetCount(this.Segments.Count());
        for (int index = 0; index < this.Segments.Count(); ++index)
        {
            ChainNode last = this.Segments.GetItem(index).GetLast();
            if (last.Tree.CheckFlag())
                this.SheetLoads.Set(index, this.GetLength(last));
            else
                this.SheetLoads.Set(index, 0);
        }
    }

    /// <summary>
    /// A chain head is unlinked by moving the segment head to its Next. Otherwise the previous
    /// ItemNodes entry is taken as its predecessor. The segment's load then grows by the item's
    /// cost, for example from 40 to 55 for a cost of 15.
    /// </summary>
    protected void RemoveItem(int itemIndex)
    {
        ChainNode node = this.ItemNodes[itemIndex];
        int index = this.ItemSourceIndices[itemIndex];
        if (this.Segments.GetItem(index) != node)
            this.ItemNodes[itemIndex - 1].Next = node.Next;
        else
            this.Segments.SetItem(index, node.Next);
        node.Next = null;
        this.UpdateSheetLoad(index, this.SheetLoads.Get(index) + this.ItemCosts.Get(itemIndex));
    }

    /// <summary>
    /// Inserts the item right after the segment head and lowers that segment's load by the item's
    /// cost.
    /// </summary>
    protected void MoveItemAfter(int segmentIndex, int itemIndex)
    {
        ChainNode node = this.ItemNodes[itemIndex];
        ChainNode head = this.Segments.GetItem(segmentIndex);
        node.Next = head.Next;
        head.Next = node;
        this.UpdateSheetLoad(segmentIndex, this.SheetLoads.Get(segmentIndex) - this.ItemCosts.Get(itemIndex));
    }

    /// <summary>
    /// Finds the last node and its predecessor, which is null for a one-node chain. A flagged last
    /// node with a positive load is resized along the chain's axis. With zero or a negative load it
    /// is dropped by clearing the predecessor's Next, unless it is the head. An unflagged last node
    /// with a positive load gets a new filler of that length, sized across the chain like the
    /// previous node. The load is stored in every case.
    /// </summary>
    protected void UpdateSheetLoad(int segmentIndex, int load)
    {
        ChainNode last = this.Segments.GetItem(segmentIndex).GetLast();
        ChainNode previous = this.Segments.GetItem(segmentIndex);
        if (previous != last)
        {
            while (previous.Next != last)
                previous = previous.Next;
        }
        else
            previous = null;
        if (last.Tree.CheckFlag())
        {
            if (load > 0)
            {
                SwappableTreeNode filler = (SwappableTreeNode) last.Tree;
                if (last.IsVertical)
                    filler.SetValue(load);
                else
                    filler.SetSecondValue(load);
            }
            else if (previous != null)
                previous.Next = null;
        }
        else if (load > 0)
        {
            last.Next = new ChainNode();
            last.Next.IsVertical = last.IsVertical;
            previous = last;
            last = last.Next;
            if (last.IsVertical)
                last.Tree = new SwappableTreeNode(load, this.GetNodeHeight(previous));
            else
                last.Tree = new SwappableTreeNode(this.GetNodeWidth(previous), load);
        }
        this.SheetLoads.Set(segmentIndex, load);
    }

    public int GetItemCount()
    {
        return this.ItemCount;
    }

    public ChainNode[] GetItemNodes()
    {
        return this.ItemNodes;
    }

    public IntList GetItemCosts()
    {
        return this.ItemCosts;
    }

    public int[] GetItemSourceIndices()
    {
        return this.ItemSourceIndices;
    }

    public IntList GetSheetLoads()
    {
        return this.SheetLoads;
    }
}
