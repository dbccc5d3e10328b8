/*
 * Reads an import file into a DataSet with one DataTable for a text file or for each worksheet.
 * The first row gives the column names, and every cell is stored as a string. Text files are split
 * on tabs if the first line contains one, and on commas otherwise. Files ending in .xls are opened
 * with HSSF and any other extension with XSSF, and cells are rendered as their displayed text with
 * formulas evaluated.
 */
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System.Data;
using System.IO;
using System.Text;

namespace RenviRo.Tools
{
    /// <summary>
    /// 批量导入: 读取 Excel(.xls/.xlsx) 或 TXT 文件为 DataSet, 首行为列名
    /// </summary>
    public static class ImportDataHelper
    {
        public static DataSet ReadFile(string path)
        {
            DataSet ds = new DataSet();
            if (Path.GetExtension(path).ToLower() == ".txt")
            {
                string[] lines = File.ReadAllLines(path, Encoding.UTF8);
                DataTable dt = new DataTable(Path.GetFileNameWithoutExtension(path));
                // The separator is chosen once from the header line and applied to every row.
                char split = lines.Length > 0 && lines[0].Contains("\t") ? '\t' : ',';
                for (int i = 0; i < lines.Length; i++)
                {
                    string[] cells = lines[i].Split(split);
                    if (i == 0)
                    {
                        foreach (string name in cells)
                        {
                            // A repeated header name makes Columns.Add throw.
                            dt.Columns.Add(name);
                        }
                    }
                    else if (lines[i].Trim() != "")
                    {
                        DataRow row = dt.NewRow();
                        // Cells beyond the header's width are dropped, and missing cells stay
                        // DBNull.
                        for (int j = 0; j < cells.Length && j < dt.Columns.Count; j++)
                        {
                            row[j] = cells[j];
                        }
                        dt.Rows.Add(row);
                    }
                }
                ds.Tables.Add(dt);
                return ds;
            }
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                IWorkbook workbook = Path.GetExtension(path).ToLower() == ".xls" ? (IWorkbook)new HSSFWorkbook(fs) : new XSSFWorkbook(fs);
                DataFormatter formatter = new DataFormatter();
                IFormulaEvaluator evaluator = workbook.GetCreationHelper().CreateFormulaEvaluator();
                for (int s = 0; s < workbook.NumberOfSheets; s++)
                {
                    ISheet sheet = workbook.GetSheetAt(s);
                    DataTable dt = new DataTable(sheet.SheetName);
                    IRow header = sheet.GetRow(sheet.FirstRowNum);
                    if (header != null)
                    {
                        // LastCellNum is one past the last cell, so every header position gets a
                        // column, and that count limits every data row.
                        for (int j = 0; j < header.LastCellNum; j++)
                        {
                            dt.Columns.Add(formatter.FormatCellValue(header.GetCell(j), evaluator));
                        }
                        for (int i = sheet.FirstRowNum + 1; i <= sheet.LastRowNum; i++)
                        {
                            IRow r = sheet.GetRow(i);
                            // Rows never written in the sheet come back null and are skipped;
                            // blank cells inside existing rows become empty strings.
                            if (r == null)
                            {
                                continue;
                            }
                            DataRow row = dt.NewRow();
                            for (int j = 0; j < dt.Columns.Count; j++)
                            {
                                row[j] = formatter.FormatCellValue(r.GetCell(j), evaluator);
                            }
                            dt.Rows.Add(row);
                        }
                    }
                    // A sheet without a header row still adds an empty table.
                    ds.Tables.Add(dt);
                }
            }
            return ds;
        }
    }
}
