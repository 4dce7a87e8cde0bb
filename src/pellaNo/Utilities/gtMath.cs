namespace pellaNo.Utilities
{
	/// <summary>
	/// Numeric helpers.
	/// </summary>
	public class gtMath
	{
		const double DoubleTolerance = 0.000001;

		/// <summary>
		/// True when the two values differ by less than a millionth, so values read from data
		/// files compare equal despite rounding.
		/// </summary>
		public static bool DoubleEqualityCheck(double a, double b)
		{
			return System.Math.Abs(a - b) < DoubleTolerance;
		}
	}
}
