using System.Data;
using System.Text.RegularExpressions;

namespace RenviRo.Tools
{
    /// <summary>
    /// 递变数据的生成
    /// </summary>
    public static class SequenceTextHelper
    {
        /// <summary>
        /// Builds the sequence table: column 0 is the row number, column 1 (named columnName) the
        /// values. The digits at the end of the text count up by step and keep their width
        /// ("A009" step 1 gives A009, A010, ...; "9" gives 9, 10). A text that does not end in
        /// digits gets a counter appended from 1 ("AB" gives AB1, AB2, ...).
        /// </summary>
        public static DataTable Create(string sourceText, int step, int count, string columnName)
        {
            Match m = Regex.Match(sourceText, "[0-9]+$");
            string prefix = m.Success ? sourceText.Substring(0, m.Index) : sourceText;
            decimal start = m.Success ? decimal.Parse(m.Value) : 1;
            string format = new string('0', m.Success ? m.Length : 1);

            DataTable dt = new DataTable();
            dt.Columns.Add("序号");
            dt.Columns.Add(columnName);
            for (int i = 0; i < count; i++)
            {
                dt.Rows.Add((i + 1).ToString(), prefix + (start + (decimal)i * step).ToString(format));
            }
            return dt;
        }
    }
}
