using System;
using System.Reflection;
using System.Runtime.InteropServices;

//============================================================
//  Class :  SeriesList
//============================================================

//
// Список статистик
//
[ComVisible(false)]
[DefaultMember("Item")]
public sealed class SeriesList : Piece {
  // Поля
  private int selectedIndex;                // порядковый номер выделенной статистики
  /// <summary>
  /// Holds RouteGroup instances; GetItem and the comparers cast items from it to RouteGroup.
  /// </summary>
  private CapacityRule items = new CapacityRule(); // список статистик


  // Конструктор
  public SeriesList(double width, double height) : base(0f,0f,0f,0f) {
    // -1 means nothing is selected; ClearItems restores it.
    selectedIndex = -1;
  }


  //
  // Создает формулу
  //
  public override Piece CreateInstance() {
    return new SeriesList(0, 0);
  }


  //
  // Копирует данные из другого списка
  //
  public void CopyFrom(SeriesList source) {
    ClearItems();
    for (int i = 0; i < source.GetCount(); i++) {
      RouteGroup item = source.GetItem(i);
      // Each item is copied into a new one; items are not shared with the source.
      AddItem(item.GetWidth(), item.GetHeight()).CopyFrom(item);
    }
  }


  //
  // Сбрасывает дополнительные свойства легенд
  //
  public void ResetItems() {
    // After the reset no item passes GetCanRotate, so SelectFirstActive returns false until flags
    // are set again.
    for (int i = 0; i < items.GetCount(); i++) {
      RouteGroup item = GetItem(i);
      item.SetCanRotate(false);
      item.SetLabel("");
      item.SetTotalLength(0);
    }
  }


  //
  // Находит первую дополнительную локальную экстремаль
  //
  public bool SelectFirstActive() {

    for (int i = 0; i < items.GetCount(); i++) {
      if (GetItem(i).GetCanRotate()) {
        SelectItem(i);
        return true;
      } // if
    } // for
    return false;
  }


  //
  // Находит следующую дополнительную локальную экстремаль
  //
  public bool SelectNextActive() {
    // Starting from -1 when nothing is selected scans from item 0, which matches
    // SelectFirstActive.
    for (int i = GetSelectedIndex() + 1; i < items.GetCount(); i++) {
      if (GetItem(i).GetCanRotate()) {
        SelectItem(i);
        return true;
      } // if
    } // for
    return false;
  }


  //
  // Очищает список столбцов
  //
  public void ClearItems() {
    selectedIndex = -1;
    items.Clear();
    // Extents drop to zero because AddItemDetailed only ever grows them.
    SetWidth(0f);
    SetHeight(0f);
  }


  //
  // Добавляет столбец
  //
  public RouteGroup AddItem(double width, double height) {
    // The default label is the item's position at the time it is added, e.g. "0" for the first.
    return AddItemDetailed(width, height, false, 0, items.GetCount().ToString());
  }


  //
  // Добавляет столбец
  //
  public RouteGroup AddItemDetailed(double width, double height,
                            bool canRotate, int index, String label) {
    RouteGroup item = new RouteGroup(width, height, index, label);
    item.SetCanRotate(canRotate);
    items.Add(item);
    // The list's own size tracks the largest width and height seen, each taken separately.
    if (GetWidth() < width) {
      SetWidth(width);
    }
    if (GetHeight() < height) {
      SetHeight(height);
    }
    return item;
  }


  //
  // Устанавливает, нужно ли сортировать список статистик
  // после очередного добавления интервала
  //
  public void SetItemsFlag(bool sorted) {
    items.SetAutoSort(sorted);
  }


  //
  // Сортирует список статистик по убыванию площади
  //
  public void SortByArea(bool descending) {
    items.Sort(new AreaComparer(descending));
  }


  //
  // Сортирует список статистик по приоритету
  //
  public void SortByPriority() {
    items.Sort(new PriorityComparer());
  }


  //
  // Устраняет возможные ошибки
  //
  public override void SwapDimensions() {
    base.SwapDimensions();
    for (int i = 0; i < items.GetCount(); i++) {
      // Every item is swapped along with the list so their orientation stays consistent.
      items.GetItem(i).SwapDimensions();
    }
  }


  //
  // Ищет статистику с максимальной шириной
  // (if onlyActive then ищутся только локальные экстремали)
  //
  public int FindLargestItemIndex(bool onlyActive) {
    // Starting at 0 means items of zero or negative width are never chosen; -1 is returned when
    // nothing qualifies.
    double maxWidth = 0; // максимальная ширина
    int result = -1; // порядковый номер интервала с максимальной шириной
    for (int i = 0; i < items.GetCount(); i++) {
      RouteGroup item = GetItem(i);
      if (item.GetCanRotate() || !onlyActive) {
        if (item.GetWidth() > maxWidth) {
          maxWidth = item.GetWidth();
          result = i;
        } // if
      } // if
    } // if
    return result;
  }


  //
  // Возвращает порядковый номер выделенных данных
  //
  public int GetSelectedIndex() {
    return selectedIndex;
  }


  //
  // Выделяет данные
  //
  public void SelectItem(int index) {
    selectedIndex = index;
    // Copies the selected item's data into this list's own fields, so the list then carries that
    // item's values.
    CopyFrom(items.GetItem(selectedIndex));
  }


  //
  // Возвращает интервал с заданным порядковым номером
  //
  public RouteGroup GetItem(int index) {
    return (RouteGroup)items.GetItem(index);
  }


  //
  // Вычисляет суммарную площадь столбцов в группе
  //
  public double GetTotalValue() {
    double total = 0;
    for (int i = 0; i < items.GetCount(); i++) {
      total = total + items.GetItem(i).GetArea();
    }
    return total;
  }


  //
  // Вычисляет прощадь под локальными экстремалями
  //
  public double GetActiveTotal() {
    RouteGroup item;
    double total = 0;
    for (int i = 0; i < GetCount(); i++) {
      item = (RouteGroup)items.GetItem(i);
      if (item.GetCanRotate()) {
        // This sums total length, not area, of the rotatable items.
        total = total + item.GetTotalLength();
      } // if
    } // for
    return total;
  }


  //
  // Возвращает число столбцов в группе
  //
  public int GetCount() {
    return items.GetCount();
  }


  //
  // Возвращает число локальных экстремалей в группе
  //
  public int GetActiveCount() {
    int count = 0; // порядковый номер столбца
    for (int i = 0; i < GetCount(); i++) {
      if (items.GetItem(i).GetCanRotate()) {
        count = count + 1;
      } // if
    } // if
    return count;
  }


  //------------------------------------------------------
  //  Class PriorityComparer
  //------------------------------------------------------
  private sealed class PriorityComparer : System.Collections.Generic.IComparer<Piece> {
    // Список параметров конструктора
    public PriorityComparer() {
    }


    //
    //
    //
    public int Compare(Piece x, Piece y) {
      RouteGroup first = (RouteGroup)x;
      RouteGroup second = (RouteGroup)y;
      // A higher rank sorts first.
      int  result = (second.GetRank() - first.GetRank());
      if (result == 0) {

        // A zero area gives an infinite or NaN ratio; CompareTo orders NaN first.
        double firstRatio = first.GetTotalLength() / first.GetArea();
        double secondRatio = second.GetTotalLength() / second.GetArea();
        result = secondRatio.CompareTo(firstRatio);
        if (result == 0) {
          // The final tie breaks on labels in reverse order, so the order is fully decided.
          result = second.GetLabel().CompareTo(first.GetLabel());
        }
      }
      return result;
    }
  }


  //------------------------------------------------------
  //  Class AreaComparer
  //------------------------------------------------------
  private sealed class AreaComparer : System.Collections.Generic.IComparer<Piece> {
    // Поля
    public bool   descending;


    // Список параметров конструктора
    public AreaComparer(bool descendingOrder) {
      descending = descendingOrder;
    }


    //
    //
    //
    public int Compare(Piece x, Piece y) {
      RouteGroup first = (RouteGroup)x;
      RouteGroup second = (RouteGroup)y;
      // Rank ordering is applied before the descending flag and is never inverted.
      int  result
         = (second.GetRank()
            -
            first.GetRank());
      if (result == 0) {
        double firstArea
               = (first.GetWidth()
                  *
                  first.GetHeight());
        double secondArea
               = (second.GetWidth()
                  *
                  second.GetHeight());
        result
           = Math.Sign(secondArea - firstArea);
        if (result == 0) {
          result
             = Math.Sign(second.GetWidth()
                         -
                         first.GetWidth());
        }
        // Larger areas come first; ascending order inverts only area and width ties, rank keeps
        // higher first.
        if (!descending) {
          result = -result;
        }
      }
      return result;
    }
  }
}
