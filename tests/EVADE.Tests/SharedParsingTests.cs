/*
 * Tests of the shared parsing helpers: time text into a TimeSpan, number text into a double under
 * the current culture or a chosen pair of separators, and DoubleParser's conversion with its
 * ImportException on bad text.
 */
using System;
using System.Globalization;
using EVADE.Plugins;
using EVADE.Plugins.Shared;
using Xunit;

namespace EVADE.Tests
{
    public class SharedParsingTests
    {
        /// <summary>
        /// In "25:00:01;5" the 25 hours run past a day, giving 1 day and 1 hour, and the 5 after
        /// the semicolon gives 500 ms.
        /// </summary>
        [Theory]
        [InlineData("01:02:03", 0, 1, 2, 3, 0)]
        [InlineData("25:00:01;5", 1, 1, 0, 1, 500)]
        public void ParseTime_reads_clock_times_and_hour_counts_past_a_day(string text, int d, int h, int m, int s, int ms)
        {
            Assert.True(ParseHelpers.ParseTime(text, out var span));
            Assert.Equal(new TimeSpan(d, h, m, s, ms), span);
        }

        [Fact]
        public void ParseTime_refuses_text_that_is_no_time()
        {
            Assert.False(ParseHelpers.ParseTime("noon", out _));
        }

        [Fact]
        public void ParseDataPoint_uses_the_current_culture_then_en_US()
        {
            var saved = CultureInfo.CurrentCulture;
            try
            {
                // fr-FR uses a comma for decimals, so "12,5" parses directly, while "12.5"
                // succeeds only through the en-US fallback.
                CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
                Assert.True(ParseHelpers.ParseDataPoint("12,5", out var d));
                Assert.Equal(12.5, d);
                Assert.True(ParseHelpers.ParseDataPoint("12.5", out d));
                Assert.Equal(12.5, d);
                Assert.False(ParseHelpers.ParseDataPoint("n/a", out _));
            }
            finally
            {
                CultureInfo.CurrentCulture = saved;
            }
        }

        [Fact]
        public void ParseDataPoint_with_a_culture_selection_uses_only_its_separators()
        {
            // With a selection only its separators count: a space groups digits and a comma marks
            // decimals.
            var selection = new CultureSelectionModel { DecimalSeperator = ",", GroupSeperator = " " };
            Assert.True(ParseHelpers.ParseDataPoint("12,5", out var d, selection));
            Assert.Equal(12.5, d);
            Assert.False(ParseHelpers.ParseDataPoint("abc", out _, selection));

            selection = new CultureSelectionModel { DecimalSeperator = ",", GroupSeperator = "." };
            // With a dot grouping the thousands, "1.234,5" reads as 1234.5.
            Assert.True(ParseHelpers.ParseDataPoint("1.234,5", out d, selection));
            Assert.Equal(1234.5, d);
        }

        [Fact]
        public void DoubleParser_converts_with_the_given_separators_and_reports_a_bad_number()
        {
            // The decimal separator comes first and the group separator second, as "1.234,5"
            // giving 1234.5 shows.
            var parser = new DoubleParser(",", ".");
            Assert.Equal(1234.5, parser.ConvertFromString("1.234,5", null, null));
            var ex = Assert.Throws<ImportException>(() => parser.ConvertFromString("abc", null, null));
            // The message quotes the text that failed to parse.
            Assert.Contains("\"abc\"", ex.Message);
        }
    }
}
