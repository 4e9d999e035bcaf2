/*
 * Collects customer IDs from the "Closure" report workbooks for one report date. In each workbook,
 * the sheet named after the date's day of month is scanned, and each row's third-column value is
 * normalized and added to the caller's list. The list is deduplicated at the end, and failures are
 * reported instead of thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using CR.Utils;
using Exceptionless;
using NPOI.SS.UserModel;

namespace Day2Checking.Services
{
    public partial class DERptService
    {
        public void DEClosure(DateTime rptDate, ref List<String> custIdList, ref List<String> accNoList)
        {
            try
            {
                custIdList = CreateIfNull(custIdList);
                accNoList = CreateIfNull(accNoList);

                foreach (IWorkbook dataWorkbook in LoadDERpt("Closure"))
                {
                    // For the 5th, the sheet "5" is read; workbooks without that sheet are
                    // skipped.
                    ISheet dateSheet = dataWorkbook.GetSheet(rptDate.Day.ToString());
                    if (dateSheet != null)
                    {
                        // Row 0 is skipped, and LastRowNum is inclusive, so the final row is read.
                        for (int i = 1; i <= dateSheet.LastRowNum; i++)
                        {
                            IRow dataRow = dateSheet.GetRow(i);
                            if (dataRow == null)
                            {
                                continue;
                            }

                            ICell custIdCell = dataRow.GetCell(2) == null ? dataRow.CreateCell(2) : dataRow.GetCell(2);

                            if (custIdCell != null && custIdCell.GetValue() != null)
                            {
                                // Whitespace and hyphens are removed anywhere, so " 12-34 5 "
                                // becomes "12345".
                                custIdList.Add(Regex.Replace(custIdCell.GetValue().ToString().Trim(), @"[\s-]", ""));
                            }
                        }
                    }
                }

                // Runs only without an exception; after a failure, the list keeps the values added
                // so far, possibly with duplicates.
                custIdList = custIdList.Distinct().ToList();
            }
            catch (Exception ex)
            {
                ExceptionlessClient.Default.SubmitException(ex);
                System.Windows.Forms.MessageBox.Show(String.Format("Load Closure fail:{0}", ex.Message));
            }
        }
    }
}
