// Stand-in for the CR library's extension methods, the maker's own library that is not to be had
// here. Workbooks are read with NPOI; a workbook becomes a PDF through LibreOffice headless.
using System;
using System.Diagnostics;
using System.IO;
using NPOI.SS.UserModel;

namespace CR.Utils
{
    public static class Extensions
    {
        /// <summary>
        /// The cell's shown text: null for no cell, "" for a blank one, the evaluated value of a
        /// formula.
        /// </summary>
        public static string GetValue(this ICell cell)
        {
            if (cell == null)
            {
                return null;
            }
            if (cell.CellType == CellType.Blank)
            {
                return "";
            }
            var formatter = new DataFormatter();
            if (cell.CellType == CellType.Formula)
            {
                return formatter.FormatCellValue(cell, cell.Sheet.Workbook.GetCreationHelper().CreateFormulaEvaluator());
            }
            return formatter.FormatCellValue(cell);
        }

        /// <summary>
        /// Opens an .xls or .xlsx workbook, password-protected ones with pwd, and closes the stream.
        /// </summary>
        public static IWorkbook TransToWorkbook(this Stream stream, string pwd)
        {
            using (stream)
            {
                var buffer = new MemoryStream();
                stream.CopyTo(buffer);
                buffer.Position = 0;
                return WorkbookFactory.Create(buffer, pwd, false);
            }
        }

        /// <summary>
        /// Turns the workbook at workbookPath into the PDF pdfPath.
        /// </summary>
        public static void SaveAsPdf(this string workbookPath, string pdfPath)
        {
            string outDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(outDir);
            try
            {
                var start = new ProcessStartInfo("soffice",
                    $"-env:UserInstallation=file://{outDir}/profile --headless --convert-to pdf --outdir \"{outDir}\" \"{workbookPath}\"")
                { UseShellExecute = false };
                using (var process = Process.Start(start))
                {
                    process.WaitForExit();
                }
                string converted = Path.Combine(outDir, Path.GetFileNameWithoutExtension(workbookPath) + ".pdf");
                if (!File.Exists(converted))
                {
                    throw new IOException($"LibreOffice did not turn {workbookPath} into a PDF.");
                }
                File.Copy(converted, pdfPath, true);
            }
            finally
            {
                Directory.Delete(outDir, true);
            }
        }
    }
}
