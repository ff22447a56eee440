/// <summary>
/// The part of StockCutter that holds its placement direction.
/// </summary>
public partial class StockCutter {
	/// <summary>
	/// Where a part goes inside a lowest run: at its start (None), or against its lower (Left) or
	/// higher (Right) neighbour. PlaceSegmentByDirection reads the sign of the value.
	/// </summary>
	public enum CutMode : sbyte {
		None = 0,
		Left = -1,
		Right = 1
	}
}
