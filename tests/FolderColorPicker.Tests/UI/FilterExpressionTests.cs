/*
 * Checks the string-containment and equality filter expressions. It covers containment at each
 * substring location with case-insensitive comparison, reading non-strings as text, and an AND of
 * several expressions that each read their own key from a value lookup.
 */
using System;
using System.Collections.Generic;
using Common.Core.Comparison;
using Xunit;

namespace FolderColorPicker.Tests.UI
{
    public class FilterExpressionTests
    {
        /// <summary>
        /// Builds the Transformer the combined filter is compared against: it maps a key to its
        /// dictionary entry, or to null when the key is absent.
        /// </summary>
        static Transformer Values(Dictionary<string, object> values) =>
            key => values.TryGetValue((string)key, out var value) ? value : null;

        /// <summary>
        /// Every expression built here ignores case, so "FIREFOX" matches the end of "Mozilla
        /// Firefox".
        /// </summary>
        static ContainsAsStringFilterExpression Contains(string part, ContainsAsStringFilterExpression.SubstringLocation location) =>
            new ContainsAsStringFilterExpression
            {
                ValueToContain = part,
                ComparisonType = StringComparison.OrdinalIgnoreCase,
                ContainingValueLocation = location
            };

        [Theory]
        [InlineData("mozilla", ContainsAsStringFilterExpression.SubstringLocation.StartsWith, true)]
        [InlineData("firefox", ContainsAsStringFilterExpression.SubstringLocation.StartsWith, false)]
        [InlineData("FIREFOX", ContainsAsStringFilterExpression.SubstringLocation.EndsWith, true)]
        [InlineData("mozilla", ContainsAsStringFilterExpression.SubstringLocation.EndsWith, false)]
        [InlineData("la fire", ContainsAsStringFilterExpression.SubstringLocation.Anywhere, true)]
        [InlineData("chrome", ContainsAsStringFilterExpression.SubstringLocation.Anywhere, false)]
        public void ContainsAsString_HonoursLocationAndComparisonType(string part, ContainsAsStringFilterExpression.SubstringLocation location, bool expected)
        {
            // "la fire" spans the space between the two words, so Anywhere matches inside the text
            // and not only at its ends.
            Assert.Equal(expected, Contains(part, location).Compare("Mozilla Firefox"));
        }

        [Fact]
        public void ContainsAsString_ReadsNonStringsAsTextAndMissingValuesAsNoMatch()
        {
            var expression = Contains("42", ContainsAsStringFilterExpression.SubstringLocation.EndsWith);

            // 1042 is read as the text "1042", which ends with "42".
            Assert.True(expression.Compare(1042));
            Assert.False(expression.Compare(null));
        }

        [Fact]
        public void And_HoldsOnlyWhenEveryPartHoldsForItsOwnKey()
        {
            var name = Contains("Google Chrome", ContainsAsStringFilterExpression.SubstringLocation.EndsWith);
            name.ValueKey = "Name";
            // The & operator joins the three expressions, and each one reads the value under its
            // own ValueKey.
            var filter = name
                         & new EqualsFilterExpression { EtalonValue = "Google Chrome", ValueKey = "DisplayName" }
                         & new EqualsFilterExpression { EtalonValue = "Google Inc.", ValueKey = "Publisher" };
            var values = new Dictionary<string, object> { ["Name"] = "Google Chrome", ["DisplayName"] = "Google Chrome", ["Publisher"] = "Google Inc." };

            Assert.True(filter.Compare(Values(values)));

            // The test expects EqualsFilterExpression to match case, so the lowercase publisher
            // fails the whole filter.
            values["Publisher"] = "google inc.";
            Assert.False(filter.Compare(Values(values)));

            values["Publisher"] = "Google Inc.";
            // "Google Chrome Beta" no longer ends with "Google Chrome", so the Name part fails
            // even though the other two still match.
            values["Name"] = "Google Chrome Beta";
            Assert.False(filter.Compare(Values(values)));
        }
    }
}
