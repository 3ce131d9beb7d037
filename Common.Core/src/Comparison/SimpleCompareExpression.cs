namespace Common.Core.Comparison
{
    /// <summary>
    /// The simple compare expression.
    /// </summary>
    public abstract class SimpleCompareExpression : CompareExpression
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
        public abstract bool Compare(object value);

        /// <summary>
        /// The compare.
        /// </summary>
        /// <param name="lazyValuesGetter">
        /// The lazy values getter.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public override bool Compare(Transformer lazyValuesGetter)
        {
            // The getter is called with this rule's ValueKey, and the value it returns is tested
            // against the rule.
            return this.Compare(lazyValuesGetter(this.ValueKey));
        }
        #endregion
    }
}
