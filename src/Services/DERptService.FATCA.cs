/*
 * Collects the customer ids marked for processing in the FATCA report workbooks for one report day
 * into a deduplicated list. Each workbook's sheet for that day is scanned row by row, and any
 * exception is sent to Exceptionless and shown in a message box instead of being thrown.
 */
using CR.Utils;
using Exceptionless;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Day2Checking.Services
{
    public partial class DERptService
    {
        public void DEFATCA(DateTime rptDate, ref List<string> custIdList, ref List<string> accNoList)
        {
            try
            {
                custIdList = CreateIfNull(custIdList);
                accNoList = CreateIfNull(accNoList);

                foreach (var workbook in LoadDERpt("FATCA", null))
                {
                    // Sheets are named by the two-digit day of the month, so a date on the 5th
                    // reads sheet "05", and a workbook without that sheet is skipped.
                    var sheet = workbook.GetSheet(rptDate.ToString("dd"));
                    if (sheet != null)
                    {
                        // Scanning starts at index 1, so the first row is never read, and the
                        // upper bound is inclusive, so the last row is read.
                        for (var idx = 1; idx <= sheet.LastRowNum; idx++)
                        {
                            var row = sheet.GetRow(idx);
                            if (row == null)
                            {
                                continue;
                            }

                            var custIdCell = row.GetCell(3) == null ? row.CreateCell(3) : row.GetCell(3);

                            string status = row.GetCell(6).GetValue() != null ? row.GetCell(6).GetValue().ToString() : "";

                            // ToUpper makes the status match case-insensitive, so "process" also
                            // counts.
                            if (custIdCell != null && custIdCell.GetValue() != null && status.ToUpper() == "PROCESS")
                            {
                                // Whitespace and hyphens are stripped after trimming, so "A12-34
                                // 5" becomes "A12345".
                                custIdList.Add(System.Text.RegularExpressions.Regex.Replace(custIdCell.GetValue().ToString().Trim(), @"[\s-]", ""));
                            }
                        }
                    }
                }

                // Deduplication runs once all workbooks are read, so an id found in several
                // workbooks appears only once. If an exception occurs, this step is skipped and
                // the caller keeps whatever ids were already added.
                custIdList = custIdList.Distinct().ToList();
            }
            catch (Exception ex)
            {
                ExceptionlessClient.Default.SubmitException(ex);
                MessageBox.Show(string.Format("Load FATCA fail:{0}", ex.Message));
            }
        }
    }
}
