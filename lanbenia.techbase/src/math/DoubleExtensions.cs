namespace lanbenia.techbase.math
{
    public static class DoubleExtensions
    {
        /// <summary>
        /// Checks if a double value is equal to another with a tolerance, because of double representation.<br/>
        /// Use this method instead of a simple == operation for two doubles
        /// </summary>
        /// <param name="d"> the original</param>
        /// <param name="compare"> the comparing value</param>
        public static bool IsEqual(this double d, double compare, double epsilon = 1e-9)
        {
            // The default tolerance of 1e-9 makes 0.1 + 0.2 equal to 0.3. An epsilon of 0.0 gives
            // an exact comparison.
            return Math.Abs(d - compare) <= epsilon;
        }
    }
}
