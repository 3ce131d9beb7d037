namespace Common.Core.Comparison
{
    /// <summary>
    /// Holds when both expressions hold for the same values; the right one is not asked when the
    /// left one fails. Built by the &amp; operator of CompareExpression.
    /// </summary>
    public class AndCompareExpression : CompareExpression
    {
        #region Fields

        private readonly CompareExpression left;

        private readonly CompareExpression right;

        #endregion

        #region Constructors and Destructors

        public AndCompareExpression(CompareExpression left, CompareExpression right)
        {
            this.left = left;
            this.right = right;
        }

        #endregion

        #region Public Methods and Operators

        public override bool Compare(Transformer lazyValuesGetter)
        {
            return this.left.Compare(lazyValuesGetter) && this.right.Compare(lazyValuesGetter);
        }

        #endregion
    }
}
