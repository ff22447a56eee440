using System.Runtime.InteropServices;

//============================================================
//  Class :  SolverFactory
//============================================================

//
// Фабрика для создания решателей
//
[ComVisible(false)]
public sealed class SolverFactory {
  // Конструктор
  public SolverFactory() {
  }


  //
  // Создание решателя
  //
  public static KnapsackSolverBase CreateSolver(IntList items, int capacity) {
    KnapsackSolverBase  solver;

    // В зависимости от числа элементов создаем
    // соответствующий решатель
    if (items.GetCount() <= SmallSolver.MaxItems) {
      solver = new SmallSolver();
    } else {
      solver = new RandomizedSearchSolver();
    }
    // Items are set before capacity on every solver, whichever type is chosen.
    solver.SetItems(items);
    solver.SetCapacity(capacity);

    return solver;
  }
}
