using System;
using System.Runtime.InteropServices;

/// <summary>
/// Collects scaled sizes and gives their greatest common divisor, the grid unit that every size is
/// a whole multiple of.
/// </summary>
[ComVisible(false)]
public sealed class ResultBuilder
{
	private int divisor;

	public ResultBuilder()
	{
	}

	/// <summary>
	/// Zero does not count, and the sign is ignored.
	/// </summary>
	public void Add(int value)
	{
		value = Math.Abs(value);
		if (value != 0)
		{
			divisor = MathUtils.GreatestCommonDivisor(divisor, value);
		}
	}

	/// <summary>
	/// 1 when nothing but zeros was added.
	/// </summary>
	public int GetFactor()
	{
		return Math.Max(divisor, 1);
	}
}
