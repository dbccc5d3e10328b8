/*
 * Checks that SequenceTextHelper.Create builds a table whose second column counts up from a seed
 * text. Trailing digits are incremented by the step with their zero padding kept, widening only on
 * overflow. A seed without trailing digits gets a counter appended from 1.
 */
using System.Data;
using System.Linq;
using RenviRo.Tools;
using Xunit;

namespace RenviRo.Tests
{
    public class SequenceTextTests
    {
        private static string[] Values(string text, int step, int count)
        {
            // Column 1 takes the name passed in, so callers can bind rows by that name.
            DataTable dt = SequenceTextHelper.Create(text, step, count, "rtb_1");
            Assert.Equal("rtb_1", dt.Columns[1].ColumnName);
            return dt.Rows.Cast<DataRow>().Select(r => r[1].ToString()).ToArray();
        }

        [Fact]
        public void TrailingDigitsCountUpKeepingWidth()
        {
            Assert.Equal(new[] { "A001", "A002", "A003" }, Values("A001", 1, 3));
        }

        [Theory]
        [InlineData("9", "10")]
        [InlineData("B099", "B100")]
        public void DigitsOverflowingTheirWidthGrow(string text, string second)
        {
            // Width grows only when the value outgrows its digits: 9 becomes 10, and B099 becomes
            // B100.
            Assert.Equal(new[] { text, second }, Values(text, 1, 2));
        }

        [Fact]
        public void StepAboveOneSkipsValues()
        {
            // X05 with step 3 gives 5, 8, 11, each padded to two digits.
            Assert.Equal(new[] { "X05", "X08", "X11" }, Values("X05", 3, 3));
        }

        [Fact]
        public void TextWithoutTrailingDigitsGetsCounterAppendedFromOne()
        {
            // A1B ends in a letter, so its inner 1 is untouched and the counter starts after the
            // B.
            Assert.Equal(new[] { "A1B1", "A1B2" }, Values("A1B", 1, 2));
        }
    }
}
