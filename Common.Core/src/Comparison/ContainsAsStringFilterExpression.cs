namespace Common.Core.Comparison
{
    using System;
    /// <summary>
    /// Holds when the value, taken as a string, contains ValueToContain at the place
    /// ContainingValueLocation names. A null value never holds.
    /// </summary>
    public class ContainsAsStringFilterExpression : SimpleCompareExpression
    {
        #region Enums

        /// <summary>
        /// Where the substring must stand in the value; Anywhere is the default.
        /// </summary>
        public enum SubstringLocation
        {
            Anywhere,
            StartsWith,
            EndsWith
        }

        #endregion

        #region Public Properties

        public string ValueToContain { get; set; }

        public StringComparison ComparisonType { get; set; }

        public SubstringLocation ContainingValueLocation { get; set; }

        #endregion

        #region Public Methods and Operators

        public override bool Compare(object value)
        {
            var text = value?.ToString();
            if (text == null || this.ValueToContain == null)
            {
                return false;
            }

            switch (this.ContainingValueLocation)
            {
                case SubstringLocation.StartsWith:
                    return text.StartsWith(this.ValueToContain, this.ComparisonType);
                case SubstringLocation.EndsWith:
                    return text.EndsWith(this.ValueToContain, this.ComparisonType);
                default:
                    return text.IndexOf(this.ValueToContain, this.ComparisonType) >= 0;
            }
        }

        #endregion
    }
}
