/*
 * Checks that a comparison expression fetches its operand from a Transformer by its ValueKey,
 * turns it into a long and passes it to the subclass's Compare(long) rule.
 */
using System;
using System.Collections.Generic;
using Common.Core.Comparison;
using Xunit;

namespace FolderColorPicker.Tests.Core
{
    public class ComparisonTests
    {
        /// <summary>
        /// Smallest concrete rule: it holds when the fetched value is at least Min.
        /// </summary>
        class AtLeast : AsLongSimpleCompareExpression
        {
            public long Min;
            public override bool Compare(long value) { return value >= Min; }
        }

        /// <summary>
        /// Holds a numeric string, a double and a non-numeric string, so the tests reach both the
        /// parse path and the failing parse.
        /// </summary>
        static readonly Dictionary<object, object> Values = new Dictionary<object, object> { { "size", "42" }, { "count", 3.0 }, { "name", "abc" } };
        /// <summary>
        /// Indexing the dictionary means a key that is absent throws instead of yielding null.
        /// </summary>
        static readonly Transformer Lookup = key => Values[key];

        static CompareExpression Rule(string key, long min) { return new AtLeast { ValueKey = key, Min = min }; }

        [Fact]
        public void ExpressionTestsValueFetchedByItsKey()
        {
            Assert.True(Rule("size", 42).Compare(Lookup));
            Assert.False(Rule("count", 4).Compare(Lookup));
            // CompareTo gives 1 when the rule holds: the stored 3.0 becomes 3, and 3 >= 3. The
            // next line gives -1 because 42 < 43.
            Assert.Equal(1, Rule("count", 3).CompareTo(Lookup));
            Assert.Equal(-1, Rule("size", 43).CompareTo(Lookup));
        }

        [Fact]
        public void ExpressionRefusesNonTransformerAndNonNumbers()
        {
            var rule = Rule("name", 0);
            // CompareTo accepts only a Transformer, so a plain string and null are both refused
            // before any value is fetched.
            Assert.Throws<ArgumentException>(() => rule.CompareTo("size"));
            Assert.Throws<ArgumentException>(() => rule.CompareTo(null));
            // "abc" is fetched but cannot be parsed as a number, so the parse error comes through
            // unchanged.
            Assert.Throws<FormatException>(() => rule.Compare(Lookup));
        }
    }
}
