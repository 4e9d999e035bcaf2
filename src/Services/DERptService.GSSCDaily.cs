/*
 * Gathers customer IDs and account numbers from rows marked PROCESS in each workbook's sheet for
 * the report day, then removes duplicates from both ref lists. Errors are submitted to
 * Exceptionless and shown in a message box instead of being rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using CR.Utils;

namespace Day2Checking.Services
{
    public partial class DERptService
    {
        public void DEGSSC_Daily(DateTime rptDate, ref List<string> custIdList, ref List<string> accNoList)
        {
            try
            {
                custIdList = CreateIfNull(custIdList);
                accNoList = CreateIfNull(accNoList);

                foreach (var workbook in LoadDERpt(@"GSSC\sDaily", null))
                {
                    // Sheets are named by day of month, so the 7th reads sheet "7". Workbooks
                    // without that sheet are skipped.
                    var sheet = workbook.GetSheet(rptDate.Day.ToString());
                    if (sheet == null) continue;

                    // Row 0 is skipped as a header. LastRowNum is inclusive.
                    for (int i = 1; i <= sheet.LastRowNum; i++)
                    {
                        var row = sheet.GetRow(i);
                        if (row == null) continue;

                        var custIdCell = row.GetCell(3) == null ? row.CreateCell(3) : row.GetCell(3);
                        // Column 36 matches PROCESS in any letter case.
                        if (row.GetCell(36).GetValue() != null && row.GetCell(36).GetValue().ToString().ToUpper() == "PROCESS")
                        {
                            if (custIdCell != null && custIdCell.GetValue() != null)
                            {
                                // Whitespace and hyphens are stripped, so "A12-345 6" becomes
                                // "A123456".
                                custIdList.Add(Regex.Replace(custIdCell.GetValue().ToString().Trim(), @"[\s-]", ""));
                            }

                            var accNoCell = row.GetCell(4) == null ? row.CreateCell(4) : row.GetCell(4);
                            if (accNoCell != null && accNoCell.GetValue() != null)
                            {
                                // Hyphens and all whitespace except newlines are removed, so a
                                // multi-line cell yields one account number per line.
                                var accNos = Regex.Replace(accNoCell.GetValue().ToString().Trim(), @"[^\n\S]|-", "");
                                accNoList.AddRange(accNos.Split('\n'));
                            }
                        }

                    }

                }

                // Distinct also removes duplicates that were already in the incoming lists.
                custIdList = custIdList.Distinct().ToList();
                accNoList = accNoList.Distinct().ToList();
            }
            catch (Exception ex)
            {
                Exceptionless.ExceptionlessClient.Default.SubmitException(ex);
                System.Windows.Forms.MessageBox.Show(string.Format("Load GSSC Daily fail:{0}", ex.Message));
            }
        }
    }
}
