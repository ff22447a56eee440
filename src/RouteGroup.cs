/*
 * Extends Piece into a group that owns a list of child pieces plus a rank, label, total length,
 * group index and tag. CopyFrom rebuilds a group from another one, and SwapDimensions turns the
 * group and every child together. SortItems orders the children by position with ItemComparer.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

[ComVisible(false)]
public sealed class RouteGroup : Piece
{
  private double totalLength;
  private int rank;
  private CapacityRule items = new CapacityRule();
  private string label = string.Empty;
  private int groupIndex = -1;
  private string tag = string.Empty;

  public RouteGroup(double width, double height, int rank, string tag)
    : base(0.0, 0.0, width, height)
  {
    this.SetRank(rank);
    this.tag = tag;
  }

  /// <summary>
  /// Returns a blank group for callers that fill it through CopyFrom.
  /// </summary>
  public override Piece CreateInstance()
  {
    return new RouteGroup(0.0, 0.0, 0, string.Empty);
  }

  /// <summary>
  /// Clears first so children do not pile up across repeated copies. Then it copies base state,
  /// rotation flag, label, length and rank, and adds a new Piece per child. The source must be a
  /// RouteGroup or the cast throws; group index and tag are not copied.
  /// </summary>
  public override void CopyFrom(Piece source)
  {
    this.ResetState();
    base.CopyFrom(source);
    this.SetCanRotate(source.GetCanRotate());
    RouteGroup group = (RouteGroup) source;
    this.SetLabel(group.GetLabel());
    this.SetTotalLength(group.GetTotalLength());
    this.SetRank(group.GetRank());
    for (int index = 0; index < group.GetItemCount(); ++index)
    {
      Piece item = group.GetItem(index);
      this.AddItemWithFlag(item.GetX(), item.GetY(), item.GetWidth(), item.GetHeight(), item.GetCanRotate());
    }
  }

  /// <summary>
  /// Empties the children and zeroes size and rank; label, length, tag and group index stay as they
  /// were.
  /// </summary>
  public void ResetState()
  {
    this.items.Clear();
    this.SetWidth(0.0);
    this.SetHeight(0.0);
    this.SetRank(0);
  }

  public void AddItem(double x, double y, double width, double height)
  {
    this.AddItemWithFlag(x, y, width, height, true);
  }

  /// <summary>
  /// Each child is a new Piece built from the given values, not an object passed in by the caller.
  /// </summary>
  public void AddItemWithFlag(double x, double y, double width, double height, bool canRotate)
  {
    Piece item = new Piece(x, y, width, height);
    item.SetCanRotate(canRotate);
    this.items.Add(item);
  }

  public void SortItems(bool ascending)
  {
    this.items.Sort(new RouteGroup.ItemComparer(ascending));
  }

  public override void SwapDimensions()
  {
    base.SwapDimensions();
    for (int index = 0; index < this.GetItemCount(); ++index)
      this.GetItem(index).SwapDimensions();
  }

  public Piece GetItem(int index)
  {
    return this.items.GetItem(index);
  }

  public int GetItemCount()
  {
    return this.items.GetCount();
  }

  public string GetLabel()
  {
    return this.label;
  }

  public void SetLabel(string value)
  {
    this.label = value;
  }

  public double GetTotalLength()
  {
    return this.totalLength;
  }

  public void SetTotalLength(double value)
  {
    this.totalLength = value;
  }

  public int GetGroupIndex()
  {
    return this.groupIndex;
  }

  public void SetGroupIndex(int value)
  {
    this.groupIndex = value;
  }

  public int GetRank()
  {
    return this.rank;
  }

  public void SetRank(int value)
  {
    this.rank = value;
  }

  public string GetTag2()
  {
    return this.tag;
  }

  public void SetTag(string value)
  {
    this.tag = value;
  }

  private sealed class ItemComparer : IComparer<Piece>
  {
    private sbyte direction = 1;

    public ItemComparer(bool ascending)
    {
      if (ascending)
        return;
      this.direction = -1;
    }

    public int Compare(Piece x, Piece y)
    {
      // Orders by Y, then by X when Y ties, each reversed when descending. Example: Y 2 against Y
      // 5 gives -1 ascending and 1 descending.
      int result = System.Math.Sign(x.GetY() - y.GetY()) * this.direction;
      if (result == 0)
        result = System.Math.Sign(x.GetX() - y.GetX()) * this.direction;
      return result;
    }
  }
}
