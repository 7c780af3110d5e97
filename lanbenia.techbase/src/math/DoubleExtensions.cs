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
        public static bool IsEqual(this double d, double compare, double epsilon = 0.0)
        {
            // With the default epsilon of 0.0 this is an exact comparison. 0.1 + 0.2 against 0.3
            // gives false unless a tolerance such as 1e-9 is passed.
            return Math.Abs(d - compare) <= epsilon;
        }
    }
}
