namespace Common.Core.Comparison
{
    using System;
    /// <summary>
    /// The compare expression.
    /// </summary>
    public abstract class CompareExpression : IComparable
    {
        #region Fields

        /// <summary>
        /// The value key.
        /// </summary>
        private object valueKey;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the value key.
        /// </summary>
        public virtual object ValueKey
        {
            get
            {
                return this.valueKey;
            }

            set
            {
                this.valueKey = value;
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// The compare.
        /// </summary>
        /// <param name="lazyValuesGetter">
        /// The lazy values getter.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public abstract bool Compare(Transformer lazyValuesGetter);

        /// <summary>
        /// Both rules must hold; the right one is not asked when the left one fails.
        /// </summary>
        public static CompareExpression operator &(CompareExpression left, CompareExpression right)
        {
            return new AndCompareExpression(left, right);
        }

        /// <summary>
        /// The compare to.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <returns>
        /// The <see cref="int"/>.
        /// </returns>
        /// <exception cref="ArgumentException">
        /// </exception>
        public int CompareTo(object value)
        {
            // Only a Transformer can be compared against; any other value, null included, throws.
            var lazyValueGetter = value as Transformer;
            if (lazyValueGetter != null)
            {
                // The result is never 0: 1 when the rule holds and -1 when it does not, so it is
                // not an ordering.
                return this.Compare(lazyValueGetter) ? 1 : -1;
            }

            throw new ArgumentException("value must be Transformer delegate");
        }
        #endregion
    }
}
