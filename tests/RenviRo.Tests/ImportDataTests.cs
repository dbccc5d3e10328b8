/*
 * Writes small Excel and text files to the temp folder and checks the DataSet that
 * ImportDataHelper.ReadFile makes from them. Each sheet becomes one table named after it, with the
 * first row as column names. Cell values come back as strings, with formulas evaluated, and text
 * lines are split on tabs or commas.
 */
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using RenviRo.Tools;
using System.Data;
using System.IO;
using Xunit;

namespace RenviRo.Tests
{
    public class ImportDataTests
    {
        [Theory]
        [InlineData(".xlsx")]
        [InlineData(".xls")]
        public void Excel_file_gives_one_table_per_sheet_with_first_row_as_names(string extension)
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + extension);
            // HSSF writes the .xls format and XSSF writes .xlsx, so each format is read from an
            // identical workbook.
            IWorkbook workbook = extension == ".xls" ? (IWorkbook)new HSSFWorkbook() : new XSSFWorkbook();
            ISheet sheet = workbook.CreateSheet("产品");
            sheet.CreateRow(0).CreateCell(0).SetCellValue("名称");
            sheet.GetRow(0).CreateCell(1).SetCellValue("编号");
            sheet.CreateRow(1).CreateCell(0).SetCellValue("苹果");
            // The number 6901234 must come back as the string "6901234", with no decimal part or
            // exponent.
            sheet.GetRow(1).CreateCell(1).SetCellValue(6901234);
            sheet.GetRow(0).CreateCell(2).SetCellValue("下一个");
            // The formula column is added to the header after the data cells. B2+1 must be read as
            // its result, "6901235", not as the formula text.
            sheet.GetRow(1).CreateCell(2).SetCellFormula("B2+1");
            // A sheet with only a header row still gives a table, but one with no rows.
            workbook.CreateSheet("Sheet2").CreateRow(0).CreateCell(0).SetCellValue("A");
            using (FileStream fs = File.Create(path))
            {
                workbook.Write(fs);
            }

            DataSet ds = ImportDataHelper.ReadFile(path);

            Assert.Equal(new[] { "产品", "Sheet2" }, new[] { ds.Tables[0].TableName, ds.Tables[1].TableName });
            Assert.Equal("编号", ds.Tables[0].Columns[1].ColumnName);
            // Row 0 becomes the column names, so only row 1 counts as data.
            Assert.Single(ds.Tables[0].Rows);
            Assert.Equal("苹果", ds.Tables[0].Rows[0]["名称"]);
            Assert.Equal("6901234", ds.Tables[0].Rows[0]["编号"]);
            Assert.Equal("6901235", ds.Tables[0].Rows[0]["下一个"]);
            Assert.Empty(ds.Tables[1].Rows);
        }

        [Fact]
        public void Text_file_splits_on_tabs_or_commas()
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".txt");
            // The file has three lines ending in a newline, but only two rows are expected, so the
            // trailing newline adds no empty row. The value '001' keeps its leading zeros.
            File.WriteAllText(path, "名称\t编号\n苹果\t001\n梨\t002\n");
            string path2 = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".txt");
            File.WriteAllText(path2, "a,b\n1,2\n");

            DataTable dt = ImportDataHelper.ReadFile(path).Tables[0];
            DataTable dt2 = ImportDataHelper.ReadFile(path2).Tables[0];

            Assert.Equal(2, dt.Rows.Count);
            Assert.Equal("002", dt.Rows[1]["编号"]);
            Assert.Equal("2", dt2.Rows[0]["b"]);
        }
    }
}
