namespace Common.Core.Comparison
{
    using System;
    /// <summary>
    /// The as long simle compare expression.
    /// </summary>
    public abstract class AsLongSimpleCompareExpression : SimpleCompareExpression
    {
        #region Public Methods and Operators

        /// <summary>
        /// The compare.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public abstract bool Compare(long value);

        /// <summary>
        /// The compare.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public override bool Compare(object value)
        {
            // Convert.ToInt64 gives 0 for null, rounds fractions to even (2.5 becomes 2), and
            // throws on text that is not a number or on values out of range.
            return this.Compare(Convert.ToInt64(value));
        }

        #endregion
    }
}
