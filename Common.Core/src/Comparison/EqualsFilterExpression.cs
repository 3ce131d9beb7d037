namespace Common.Core.Comparison
{
    /// <summary>
    /// Holds when the value equals EtalonValue (object.Equals, so strings compare ordinally and
    /// with case).
    /// </summary>
    public class EqualsFilterExpression : SimpleCompareExpression
    {
        #region Public Properties

        public object EtalonValue { get; set; }

        #endregion

        #region Public Methods and Operators

        public override bool Compare(object value)
        {
            return Equals(this.EtalonValue, value);
        }

        #endregion
    }
}
