/*
 * Packs items into bins by repeated greedy rounds on a shared OrderedIndexSet. Each round rolls
 * the set back to the stamp taken when Solve began and fills a growing number of bins. If items
 * are left over, a ReassignmentStep works on the result, and a snapshot is saved when the set
 * judges the layout better. The best snapshot is restored at the end.
 */
using System.Runtime.InteropServices;

[ComVisible(false)]
public sealed class IterativeOptimizer : BinPackingSolverBase
{
  /// <summary>
  /// Every FillBins rolls back to this stamp, so each round starts from the same state.
  /// </summary>
  private int startStamp;
  private ReassignmentStep lookahead = new ReassignmentStep();
  public int Iterations = 10;

  /// <summary>
  /// Fills up to passes bins. Each pass opens or picks a bin for the first free item, then walks
  /// the free chain in index order and adds every item whose score still fits that bin's remaining
  /// room. Returns true when free items remain.
  /// </summary>
  private bool FillBins(int passes)
  {
    this.indexSet.RollBack(this.startStamp);
    // A fresh stamp, so the next roll back releases what this pass assigns.
    this.indexSet.Advance();
    for (; passes > 0; --passes)
    {
      int item = this.indexSet.GetFirstIndex();
      if (item == -1)
        return false;
      // Picks the bin the tracker pairs with the ceiling of the item's score as free room; -1
      // means none fits, so a new bin is opened.
      int bin = this.indexSet.GetValueAt(this.indexSet.GetScores().Get(item));
      if (bin == -1)
        bin = this.indexSet.TakeFirst();
      // GetNext still works after Assign because unlinking leaves the assigned item's own links in
      // place.
      for (; item != -1; item = this.indexSet.GetNext(item))
      {
        if (this.indexSet.GetScores().Get(item) <= this.indexSet.GetCapacity() - this.indexSet.GetCumulativeWeights().Get(bin))
          this.indexSet.Assign(item, bin);
      }
    }
    return this.indexSet.GetFirstIndex() != -1;
  }

  protected override void Solve()
  {
    this.exactMode = false;
    this.startStamp = this.indexSet.GetStamp();
    this.lookahead.indexSet = this.indexSet;
    // Round i fills at most i bins, so later rounds leave fewer items to the lookahead.
    for (int index = 1; index <= this.Iterations; ++index)
    {
      if (this.FillBins(index))
      {
        this.lookahead.Run();
        if (this.indexSet.ShouldCommit())
          this.indexSet.SaveSnapshot();
      }
    }
    // Puts back the best saved layout; if no snapshot was ever taken this does nothing.
    this.indexSet.RestoreSnapshot();
  }
}
