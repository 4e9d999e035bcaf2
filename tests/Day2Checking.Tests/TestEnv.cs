using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CR.Core;
using CR.DataService;
using Day2Checking.Services;
using Mono.Data.Sqlite;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;

// The tests share the program folder (Report/, DayEndRpt/, session.ini), so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Day2Checking.Tests
{
    public class ListLogger : ILogger
    {
        public List<string> Lines { get; } = new List<string>();

        public void Log(string message)
        {
            Lines.Add(message);
        }
    }

    /// <summary>
    /// StorqmService as the program builds it, on a copy of Data/D2C.db.
    /// </summary>
    public class TestEnv
    {
        public static readonly string BaseDir = AppDomain.CurrentDomain.BaseDirectory;
        public string ConnectionString { get; }
        public StorqmService Service { get; }

        public TestEnv()
        {
            string db = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db");
            File.Copy(Path.Combine(BaseDir, "Data", "D2C.db"), db);
            ConnectionString = "Data Source=" + db;
            Service = new StorqmService(new DBHelper(ConnectionString), new MemoryCacheManager(), new ListLogger(), new DERptService());
        }

        public void Exec(string sql, params object[] values)
        {
            using (var connection = new SqliteConnection(ConnectionString))
            using (var command = new SqliteCommand(sql, connection))
            {
                connection.Open();
                for (int i = 0; i < values.Length; i++)
                {
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                }
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// A report saved as the program saves it, its lines ending in CRLF.
        /// </summary>
        public void SaveReport(DateTime date, string name, params string[] lines)
        {
            Service.SaveReport(name, string.Concat(lines.Select(x => x + "\r\n")), date);
        }

        /// <summary>
        /// Writes DayEndRpt/name as a workbook of the given sheets, each a list of rows; a cell
        /// starting with "=" is a formula, null leaves the cell out.
        /// </summary>
        public static void WriteWorkbook(string name, params (string sheet, string[][] rows)[] sheets)
        {
            Directory.CreateDirectory(Path.Combine(BaseDir, "DayEndRpt"));
            var workbook = new XSSFWorkbook();
            foreach (var (sheetName, rows) in sheets)
            {
                ISheet sheet = workbook.CreateSheet(sheetName);
                for (int r = 0; r < rows.Length; r++)
                {
                    // A null row is left out, as Excel leaves out an empty row.
                    if (rows[r] == null) continue;
                    IRow row = sheet.CreateRow(r);
                    for (int c = 0; c < rows[r].Length; c++)
                    {
                        if (rows[r][c] == null) continue;
                        if (rows[r][c].StartsWith("=")) row.CreateCell(c).SetCellFormula(rows[r][c].Substring(1));
                        else row.CreateCell(c).SetCellValue(rows[r][c]);
                    }
                }
            }
            using (var file = File.Create(Path.Combine(BaseDir, "DayEndRpt", name)))
            {
                workbook.Write(file);
            }
        }

        /// <summary>
        /// A row with the given values at the given columns (0-based).
        /// </summary>
        public static string[] Row(params (int column, string value)[] cells)
        {
            var row = new string[cells.Max(x => x.column) + 1];
            foreach (var (column, value) in cells) row[column] = value;
            return row;
        }
    }
}
