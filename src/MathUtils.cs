using System;
using System.Runtime.InteropServices;

//============================================================
//  Class :  MathUtils
//============================================================

//
// Класс математических функций
//
[ComVisible(false)]
public sealed class MathUtils {
  // Конструктор
  public MathUtils() {
  }
//--------------------
// Process / Function
//--------------------

  //
  // Вычисляет логарифм заданного вещественного числа по основанию 2
  //
  public static double Log2(double value) {
    return Math.Log10(value)/Math.Log10(2);
  }


  //
  // Округляет вещественное число до ближайшей степени двойки
  //
  public static double RoundToPowerOfTwo(double value) {
    // Определяет степень округления
    double  power;
    // Below 2 the reciprocal's power is rounded, e.g. 0.3 gives log2(3.33)≈1.74, rounded to 2, so
    // 1/4=0.25.
    if (value < 2) {
      // A zero value gives an infinite power and returns 0; negative values give NaN.
      power = MathUtils.Log2(1/value);
    } else {
      power = MathUtils.Log2(value);
    }
    power = Math.Round(power);
    if (value < 2) {
      return 1 / Math.Pow(2, power);
    } else {
      return Math.Pow(2, power);
    }
  }


  //
  // Подбирает наиболее близкое по значению красивое число
  //
  public static double NearestNiceValue(double value) {
    // The list ends at 10 so a mantissa just below 10 can still round up.
    double[] niceValues = new Double[] {1, 1.25f, 1.6, 2, 2.5f, 4, 5, 6.25f, 8, 10};

    // Вычисляем десятичный порядок, к которому относится value
    double  scale = Math.Pow(10,Math.Floor(Math.Log10(value)));
    double  mantissa = value / scale;

    // Ищем первое число, меньшее нашего
    int lower;
    // Stops at index 0 without testing it, so lower falls back to 1 when nothing smaller is found.
    for (lower = (niceValues.Length - 1); lower > 0; lower = lower - 1) {
      if (niceValues[lower] < mantissa) {
        break;
      }
    }

    // Ищем первое число, большее нашего
    int upper;
    for (upper = 1; upper < niceValues.Length; upper++) {
      if (niceValues[upper]  > mantissa) {
        break;
      }
    }

    // Выбираем на две альтернативы
    if ((mantissa - niceValues[lower]) > (niceValues[upper] - mantissa)) {
      mantissa = niceValues[upper];
    } else {
      mantissa = niceValues[lower];
    }
    return mantissa * scale;
  }


  //
  // Округляет вещественное число до заданной десятичной степени
  //
  public static double RoundToPlaces(double value, int power) {
    // A power of 0 or less means decimal places, e.g. power -2 rounds to hundredths; a positive
    // power rounds to tens, hundreds and so on.
    if (power <= 0) {
      return Math.Round(value,(-power));
    } else {
      double  factor = (Math.Pow(10, power));
      return factor * Math.Round(value / factor);
    }
  }


  //
  // Округляет вещественное число до заданной десятичной
  // степени в меньшую сторону
  //
  public static double FloorToPlaces(double value, int power) {
    double  factor = (Math.Pow(10, power));
    return factor * Math.Floor(value / factor);
  }


  //
  // Округляет вещественное число до заданной десятичной
  // степени в большую сторону
  //
  public static double CeilingToPlaces(double value, int power) {
    double  factor = (Math.Pow(10, power));
    return factor * Math.Ceiling(value / factor);
  }


  //
  // Округляет вещественное число до половины заданной десятичной степени
  //
  public static double RoundToHalfStep(double value, int power) {
    double factor = Math.Pow(10, power);
    double scaled = value / factor;
    double whole = Math.Floor(scaled);
    // The tenth of a unit decides the result: 2.3 at power 0 has a fraction of 3, which rounds to
    // 2.5.
    double fraction = (scaled - whole) * 10;
    if (fraction < 2.5) {
      fraction = 0;
    }
    else if (fraction > 7.5) {
      fraction = 10;
    }
    else {
      fraction = 5;
    }
    scaled = whole + fraction / 10;
    return factor * scaled;
  }


  //
  // Округляет вещественное число до половины заданной десятичной
  // степени в меньшую сторону
  //
  public static double FloorToHalfStep(double value, int power) {
    double factor = Math.Pow(10, power);
    double scaled = value / factor;
    double whole = Math.Floor(scaled);
    double fraction = (scaled - whole) * 10;
    if (fraction != 0) {
      if (fraction < 5) {
        fraction = 0;
      }
      else {
        fraction = 5;
      }
    }
    scaled = whole + fraction / 10;
    return factor * scaled;
  }


  //
  // Округляет вещественное число до половины заданной десятичной
  // степени в большую сторону
  //
  public static double CeilingToHalfStep(double value, int power) {
    double factor = Math.Pow(10, power);
    double scaled = value / factor;
    double whole = Math.Ceiling(scaled);
    // Uses the distance down from the ceiling: 2.7 gives ceiling 3 and distance 3, so the result
    // stays 3.
    double fraction = (whole - scaled) * 10;
    if (fraction != 0) {
      if (fraction >= 5) {
        fraction = 5;
      }
      else {
        fraction = 0;
      }
    }
    scaled = whole - fraction / 10;
    return factor * scaled;
  }


  //
  // Округляет вещественное число до указанного количества значащих разрядов
  //
  public static double RoundToSignificantDigits(double value, int digits) {
    if (value == 0) {
      return 0;
    } else {
      double  scale = Math.Pow(10, Math.Floor(Math.Log10(Math.Abs(value))));
      // Rounds to digits-1 decimals after scaling, e.g. 1234 with 2 digits becomes 1.2*1000 =
      // 1200.
      double  mantissa = Math.Round(value / scale, (digits - 1));
      return mantissa * scale;
    }
  }


  //
  // Проверяет вещественные числа на равенство с точносью 10^-15
  //
  public static bool ApproximatelyEquals(double first, double second) {
    return MathUtils.WithinTolerance(first, second, 1e-15);
  }


  //
  // Проверяет вещественные числа на равенство с заданной точностью
  //
  public static bool WithinTolerance(double first, double second,
      double tolerance) {
    // The comparison is strict, so a difference exactly equal to the tolerance counts as unequal.
    return (Math.Abs(first - second) < tolerance);
  }


  //
  // Проверяет вещественное число на равенство нулю
  //
  public static bool IsNearZero(double value) {
    return ((Math.Abs(value) < 1e-20));
  }

  //
  // Округляет число до ближайшего красивого
  //
  public static double NiceTickStep(double value) {
    float sign = 1;
    if (value < 0) {
      sign = -1;
    }
    // Division by -1 leaves a value that is never negative; zero goes through RoundToPowerOfTwo.
    value = value / sign;

    if (value > 1) {
      if (value <= 10)
      {
          // Maps (1,3) to 1, [3,7.5] to 5 and (7.5,10] to 10.
          if (value < 3) {
            return (sign * 1);
          } else if (value > 7.5f) {
            return (sign * 10);
          } else {
            return (sign * 5);
          } // if
      } else {
        double  scale = Math.Floor(Math.Log10(value));
        scale = Math.Pow(10, scale);
        value = (value / scale);
        // Above 10 the leading digit rounds, e.g. 340 becomes 3 * 100 = 300.
        return (scale * Math.Round(value) * sign);
      }
    } else {
      return (sign * RoundToPowerOfTwo(value));
    }
  }


  //
  // Округляет вещественное число к кратному step
  //
  public static double RoundToMultipleOf(double value, double step) {
    double  multiple = value / step;
    multiple = Math.Round(multiple);
    return (multiple * step);
  }


  //
  // Вычисляет НОД двух целых чисел
  //
  public static int GreatestCommonDivisor(int first, int second) {
    if (second == 0) {
      return first;
    } else {
      // Negative inputs keep the sign of the remainder, so the result can be negative.
      return GreatestCommonDivisor(second, (first % second));
    }
  }


  //
  // Вычисляет НОД двух целых чисел
  //
  public static long GreatestCommonDivisorLong(long first, long second) {
    // Реализация алгоритма Евклида
    if (second == 0) {
      return first;
    } else {
      return GreatestCommonDivisorLong(second, first % second);
    }
  }


  //
  // Вычисляет определитель квадратной матрица "2 на 2"
  // с точностью до целого
  //
  public static long Determinant2x2Long (int a11, int a12, int a21, int a22) {
	    // Widening before multiplying keeps an int overflow out of the product.
	    long  mainProduct = a11 * (long)a22;
    long  sideProduct = a12 * (long)a21;
    return mainProduct - sideProduct;
  }


// Функции

  //
  // Вычисляет определитель квадратной матрицы "2 на 2"
  //
  public static double Determinant2x2 (double a11, double a12,
                            double a21, double a22) {
    return (a11 * a22) - (a12 * a21);
  }


  //
  // Вычисляет корни квадратного уравнения
  // a X^2 + b X + c
  //
  public static bool SolveQuadratic(double a, double b, double c,
                          ref double root1, ref double root2) {
    root1 = 0;
    root2 = 0;

    // Вычисляем дискриминант
    double  discriminant = b * b - 4 * a * c;

    // Анализируем его
    if (discriminant > 0) {
      discriminant = Math.Sqrt(discriminant);
      // a is never checked, so a = 0 divides by zero and gives infinite or NaN roots.
      root1 = (-b - discriminant) / (2 * a);
      root2 = (-b + discriminant) / (2 * a);
    } else if (IsNearZero(discriminant)) {
      root1 = (-b) / (2 * a);
      root2 = root1;
    } else {
      return false;
    } // if
    return true;
  }
}
