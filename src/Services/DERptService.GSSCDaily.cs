using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using CR.Utils;

namespace Day2Checking.Services
{
    public partial class DERptService
    {
        /// <summary>
        /// Reads the day's sheet from each loaded GSSC daily workbook and appends customer IDs and
        /// account numbers from rows whose status is PROCESS. Existing list contents are kept and
        /// deduplicated together with the new values.
        /// </summary>
        public void DEGSSC_Daily(DateTime rptDate, ref List<string> custIdList, ref List<string> accNoList)
        {
            try
            {
                custIdList = CreateIfNull(custIdList);
                accNoList = CreateIfNull(accNoList);

                foreach (var wBook in LoadDERpt(@"GSSC\sDaily", null))
                {
                    // Sheets are named by day of month only, so the sheet name carries no month or
                    // year.
                    var wSheet = wBook.GetSheet(rptDate.Day.ToString());
                    if (wSheet == null) continue;

                    // Starts at row 1 to skip the header row.
                    for (int row = 1; row <= wSheet.LastRowNum; row++)
                    {
                        var xRow = wSheet.GetRow(row);
                        if (xRow == null) continue;

                        var zCol = xRow.GetCell(3) == null ? xRow.CreateCell(3) : xRow.GetCell(3);
                        if (xRow.GetCell(36).GetValue() != null && xRow.GetCell(36).GetValue().ToString().ToUpper() == "PROCESS")
                        {
                            if (zCol != null && zCol.GetValue() != null)
                            {
                                custIdList.Add(Regex.Replace(zCol.GetValue().ToString().Trim(), @"[\s-]", ""));
                            }

                            var fCol = xRow.GetCell(4) == null ? xRow.CreateCell(4) : xRow.GetCell(4);
                            if (fCol != null && fCol.GetValue() != null)
                            {
                                // Strips whitespace other than newlines, plus dashes, so a cell
                                // holding several account numbers on separate lines splits into
                                // one entry per line.
                                var acs = Regex.Replace(fCol.GetValue().ToString().Trim(), @"[^\n\S]|-", "");
                                accNoList.AddRange(acs.Split('\n'));
                            }
                        }

                    }

                }

                custIdList = custIdList.Distinct().ToList();
                accNoList = accNoList.Distinct().ToList();
            }
            catch (Exception ex)
            {
                // Failures are reported and shown but not rethrown, so the lists may hold partial,
                // undeduplicated results.
                Exceptionless.ExceptionlessClient.Default.SubmitException(ex);
                System.Windows.Forms.MessageBox.Show(string.Format("Load GSSC Daily fail:{0}", ex.Message));
            }
        }
    }
}
