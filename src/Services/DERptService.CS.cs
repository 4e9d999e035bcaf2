/*
 * Gathers customer IDs from column index 7 of each loaded "CS" workbook's sheet for the report
 * date, with whitespace and hyphens removed and duplicates dropped. Failures are reported and
 * shown in a message box, not rethrown; accNoList is only passed through CreateIfNull.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using CR.Utils;
using Exceptionless;

namespace Day2Checking.Services
{
    public partial class DERptService
    {
        public void DECS(DateTime rptDate, ref List<string> custIdList, ref List<string> accNoList)
        {
            try
            {
                custIdList = CreateIfNull(custIdList);
                accNoList = CreateIfNull(accNoList);
                foreach (var workbook in LoadDERpt("CS", null))
                {
                    // Sheet names are unpadded month.day, so month 3, day 5 looks for "3.5".
                    var sheet = workbook.GetSheet(rptDate.ToString("M.d"));
                    if (sheet != null)
                    {
                        // Row 0 is skipped as the header; LastRowNum is inclusive, so the last row
                        // is read.
                        for (var i = 1; i <= sheet.LastRowNum; i++)
                        {
                            var row = sheet.GetRow(i);
                            if (row != null)
                            {
                                var cell = (row.GetCell(7) ?? row.CreateCell(7));
                                if (cell != null && cell.GetValue() != null)
                                    custIdList.Add(Regex.Replace(cell.GetValue().ToString().Trim(), "[\\s-]", ""));
                            }
                        }
                    }
                }
                // Duplicates are removed only after every workbook is read, so an ID repeated
                // across sheets is kept once.
                custIdList = custIdList.Distinct().ToList();
            }
            catch (Exception e)
            {
                // An exception mid-loop leaves custIdList holding only the IDs added so far,
                // without deduplication.
                ExceptionlessClient.Default.SubmitException(e);
                MessageBox.Show(string.Format("Load CS fail:{0}", e.Message));
            }
        }
    }
}
