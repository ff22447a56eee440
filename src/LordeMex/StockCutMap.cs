/*
 * Rasterises placed CutLine parts into a grid of cellSize cells per sheet and derives cut segments
 * for each part, leaving out edges that touch a part processed earlier. The constructor gives each
 * part a PartSlot with inclusive cell bounds, then builds one map per flagged sheet, or a single
 * map from width and height. For each part on a sheet, in rule order, CollectSegments records the
 * free pieces of the edges at firstRow and firstColumn, and MarkSlot then updates columnTops and
 * edgeMarks for the parts that follow. The overrides expose a slot's segment count, name and sheet
 * index, and its segments in real units shifted by half the saw width and the configured offsets.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
namespace LordeMex
{
  [ComVisible(false)]
  public sealed class StockCutMap : ItemEvaluatorBase
  {
    /// <summary>
    /// Per column, the last row covered by a part already mapped; -1 means none.
    /// </summary>
    private int[] columnTops;
    /// <summary>
    /// Per column, the rows where some mapped part's last column lies, allocated on first use.
    /// </summary>
    private BitArray[] edgeMarks;
    private StockCutMap.PartSlot[] slots;
    private double cellSize;
    private int rowCount;
    private StockCutMap.PartSlot currentSlot;
    private int columnCount;
    private double offset;
    private double offsetX;
    private double offsetY;

    public StockCutMap(CapacityRule parts, SeriesList stocks, double width, double height, double cellSize)
      : base(parts)
    {
      this.cellSize = cellSize;
      this.slots = new StockCutMap.PartSlot[this.rule.GetCount()];
      for (int index = 0; index < this.rule.GetCount(); ++index)
        this.slots[index] = new StockCutMap.PartSlot(this.cellSize, (CutLine) this.rule.GetItem(index));
      // With active stocks, maps are built for each sheet whose CanRotate flag is set; otherwise
      // one map is built for sheet 0.
      if (stocks.GetActiveCount() > 0)
        this.BuildMaps(stocks);
      else
        this.BuildMap(0, width, height);
    }

    private void FillColumnTops(int value)
    {
      for (int index = 0; index < this.columnTops.Length; ++index)
        this.columnTops[index] = value;
    }

    private void ClearEdgeMarks()
    {
      for (int index = 0; index < this.edgeMarks.Length; ++index)
        this.edgeMarks[index] = null;
    }

    private BitArray GetEdgeMarks(int column)
    {
      if (this.edgeMarks[column] == null)
        this.edgeMarks[column] = new BitArray(this.rowCount);
      return this.edgeMarks[column];
    }

    private void MarkSlot()
    {
      // The flags hold when the part stops short of the last row or last column; GetEdgeCount and
      // ComputeSegment then add the edge at lastRow+1 or lastColumn+1.
      this.currentSlot.hasLeftGap = this.currentSlot.lastRow < this.rowCount - 1;
      this.currentSlot.hasTopGap = this.currentSlot.lastColumn < this.columnCount - 1;
      for (int column = this.currentSlot.firstColumn; column <= this.currentSlot.lastColumn; ++column)
        this.columnTops[column] = this.currentSlot.lastRow;
      BitArray bitArray = this.GetEdgeMarks(this.currentSlot.lastColumn);
      for (int row = this.currentSlot.firstRow; row <= this.currentSlot.lastRow; ++row)
        bitArray[row] = true;
    }

    private void AddHorizontalSegment(int start, int end)
    {
      this.currentSlot.xCoords.Add(start);
      this.currentSlot.yCoords.Add(this.currentSlot.firstRow);
      this.currentSlot.xCoords.Add(end);
      this.currentSlot.yCoords.Add(this.currentSlot.firstRow);
    }

    private void AddVerticalSegment(int start, int end)
    {
      this.currentSlot.xCoords.Add(this.currentSlot.firstColumn);
      this.currentSlot.yCoords.Add(start);
      this.currentSlot.xCoords.Add(this.currentSlot.firstColumn);
      this.currentSlot.yCoords.Add(end);
    }

    /// <summary>
    /// Walks columns right to left and emits runs whose column top does not end just below
    /// firstRow, in cell-edge coordinates from right to left. Example: columns 0..3 with only
    /// column 2 touching give segments 4→3 and 2→0.
    /// </summary>
    private void CollectHorizontalSegments()
    {
      int segmentEnd = this.currentSlot.lastColumn;
      int segmentStart = segmentEnd;
      for (int column = this.currentSlot.lastColumn; column >= this.currentSlot.firstColumn; --column)
      {
        if (this.columnTops[column] == this.currentSlot.firstRow - 1)
        {
          if (segmentStart < segmentEnd)
            this.AddHorizontalSegment(segmentEnd + 1, segmentStart + 1);
          segmentEnd = column - 1;
        }
        else
          segmentStart = column - 1;
      }
      if (segmentStart >= segmentEnd)
        return;
      this.AddHorizontalSegment(segmentEnd + 1, segmentStart + 1);
    }

    private void CollectVerticalSegments()
    {
      int segmentStart = this.currentSlot.firstRow;
      int segmentEnd = segmentStart;
      // Rows marked in the column left of the part are already bordered by a part ending there.
      BitArray bitArray = this.GetEdgeMarks(this.currentSlot.firstColumn - 1);
      for (int row = this.currentSlot.firstRow; row <= this.currentSlot.lastRow; ++row)
      {
        if (bitArray[row])
        {
          if (segmentEnd > segmentStart)
            this.AddVerticalSegment(segmentStart, segmentEnd);
          segmentStart = row + 1;
          segmentEnd = segmentStart;
        }
        else
          segmentEnd = row + 1;
      }
      if (segmentEnd <= segmentStart)
        return;
      this.AddVerticalSegment(segmentStart, segmentEnd);
    }

    private void CollectSegments()
    {
      // Edges at row 0 or column 0 lie on the sheet border, so no segments are collected for them.
      if (this.currentSlot.firstRow > 0)
        this.CollectHorizontalSegments();
      if (this.currentSlot.firstColumn <= 0)
        return;
      this.CollectVerticalSegments();
    }

    private void BuildMap(int stockIndex, double width, double height)
    {
      // Counts are rounded, so a sheet size that is not a multiple of cellSize gains or loses part
      // of a cell.
      this.rowCount = (int) Math.Round(height / this.cellSize);
      this.columnCount = (int) Math.Round(width / this.cellSize);
      this.columnTops = new int[this.columnCount];
      this.edgeMarks = new BitArray[this.columnCount];
      this.FillColumnTops(-1);
      this.ClearEdgeMarks();
      for (int index = 0; index < this.rule.GetCount(); ++index)
      {
        if (((CutLine) this.rule.GetItem(index)).IsPlaced())
        {
          this.currentSlot = this.slots[index];
          // Only parts whose sheet index matches this map are processed; rule order decides which
          // part owns a shared edge.
          if (this.currentSlot.id == stockIndex)
          {
            this.CollectSegments();
            this.MarkSlot();
          }
        }
      }
    }

    private void BuildMaps(SeriesList stocks)
    {
      for (int stockIndex = 0; stockIndex < stocks.GetCount(); ++stockIndex)
      {
        if (stocks.GetItem(stockIndex).GetCanRotate())
        {
          // GetWidth and GetHeight take no index, so the sheet is selected first.
          stocks.SelectItem(stockIndex);
          this.BuildMap(stockIndex, stocks.GetWidth(), stocks.GetHeight());
        }
      }
    }

    public override void Configure(double x, double y, double sawWidth)
    {
      // Half the saw width is subtracted from every coordinate, e.g. sawWidth 4 gives -2.
      this.offset = -sawWidth / 2.0;
      this.offsetX = x;
      this.offsetY = y;
    }

    public override string Format(int index)
    {
      return this.slots[index].name;
    }

    public override int GetOffset(int index)
    {
      return this.slots[index].id;
    }

    public override int GetValue(int index)
    {
      return this.slots[index].GetEdgeCount();
    }

    public override void Combine(int index, int segment, ref DoublePoint start, ref DoublePoint end)
    {
      this.slots[index].ComputeSegment(segment, this.cellSize, this.offset, this.offsetX, this.offsetY, ref start, ref end);
    }

    private sealed class PartSlot
    {
      public IntList xCoords = new IntList();
      public IntList yCoords = new IntList();
      public bool hasLeftGap = true;
      public bool hasTopGap = true;
      public string name;
      public int id;
      public int firstColumn;
      public int firstRow;
      public int lastColumn;
      public int lastRow;

      public PartSlot(double cellSize, CutLine part)
      {
        // Bounds are inclusive cells: x 100, width 200, cell 50 gives columns 2 to round(300/50) -
        // 1 = 5.
        this.firstColumn = (int) Math.Round(part.GetX() / cellSize);
        this.firstRow = (int) Math.Round(part.GetY() / cellSize);
        this.lastColumn = (int) Math.Round((part.GetX() + part.GetWidth()) / cellSize) - 1;
        this.lastRow = (int) Math.Round((part.GetY() + part.GetHeight()) / cellSize) - 1;
        this.id = part.GetSheetIndex();
        this.name = part.GetName();
      }

      /// <summary>
      /// Recorded coordinate pairs plus one for each edge flag that is set.
      /// </summary>
      public int GetEdgeCount()
      {
        int count = this.xCoords.GetCount() / 2;
        if (this.hasLeftGap)
          ++count;
        if (this.hasTopGap)
          ++count;
        return count;
      }

      /// <summary>
      /// Segments are numbered with the recorded pairs first, then the edge at lastRow+1 when
      /// hasLeftGap is set, then the edge at lastColumn+1. remaining is -2 for the first index
      /// after the pairs and below -2 for the next.
      /// </summary>
      public void ComputeSegment(int segment, double cellSize, double offset, double offsetX, double offsetY, ref DoublePoint start, ref DoublePoint end)
      {
        int coordIndex = segment * 2;
        int remaining = this.xCoords.GetCount() - coordIndex - 2;
        if (remaining >= 0)
        {
          start.X = this.xCoords.Values[coordIndex] * cellSize;
          start.Y = this.yCoords.Values[coordIndex] * cellSize;
          end.X = this.xCoords.Values[coordIndex + 1] * cellSize;
          end.Y = this.yCoords.Values[coordIndex + 1] * cellSize;
        }
        else if (remaining < -2)
        {
          if (!this.hasTopGap)
            throw new Exception(string.Format("GetSegment: Index out of bounds {0}", segment));
          start.X = (this.lastColumn + 1) * cellSize;
          start.Y = (this.lastRow + 1) * cellSize;
          end.X = (this.lastColumn + 1) * cellSize;
          end.Y = this.firstRow * cellSize;
        }
        else if (this.hasLeftGap)
        {
          start.X = this.firstColumn * cellSize;
          start.Y = (this.lastRow + 1) * cellSize;
          end.X = (this.lastColumn + 1) * cellSize;
          end.Y = (this.lastRow + 1) * cellSize;
        }
        else
        {
          if (!this.hasTopGap)
            throw new Exception(string.Format("GetSegment: Index out of bounds {0}", segment));
          start.X = (this.lastColumn + 1) * cellSize;
          start.Y = (this.lastRow + 1) * cellSize;
          end.X = (this.lastColumn + 1) * cellSize;
          end.Y = this.firstRow * cellSize;
        }
        // Adds the saw offset and the position offsets; the results are then clamped so that no
        // coordinate is negative.
        start.X = start.X + (offset + offsetX);
        start.Y = start.Y + (offset + offsetY);
        end.X = end.X + (offset + offsetX);
        end.Y = end.Y + (offset + offsetY);
        if (start.X < 0.0)
          start.X = 0.0;
        if (start.Y < 0.0)
          start.Y = 0.0;
        if (end.X < 0.0)
          end.X = 0.0;
        if (end.Y >= 0.0)
          return;
        end.Y = 0.0;
      }
    }
  }
}
