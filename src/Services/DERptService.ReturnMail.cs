/*
 * Gathers customer IDs and account numbers from each loaded return mail report workbook's sheet
 * for the given date and adds them to the caller's lists. The lists are then replaced with
 * deduplicated copies. On any exception the error is reported and shown to the user, and the lists
 * keep whatever was added before the failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using NPOI.SS.UserModel;
using CR.Utils;
using Exceptionless;

namespace Day2Checking.Services
{
	public partial class DERptService
    {
        /* DER Return mail */
        public void DERtnMail(DateTime rptDate, ref List<string> custIdList, ref List<string> accNoList)
        {
            try
            {
                custIdList = CreateIfNull(custIdList);
                accNoList = CreateIfNull(accNoList);

                foreach (IWorkbook item in LoadDERpt("return\\smail", null))
                {
                    // Sheets are named month.day without leading zeros, so 3 July reads sheet
                    // "7.3". Workbooks without that sheet are skipped.
                    ISheet sheet = item.GetSheet(rptDate.ToString("M.d"));
                    
                    if (sheet != null)
                    {
                        // Row 0 is skipped as the header. LastRowNum is inclusive.
                        for (int rr = 1; rr <= sheet.LastRowNum; rr++)
                        {
                            IRow row = sheet.GetRow(rr);

                            if (row != null)
                            {
                                ICell custIdCell = row.GetCell(7) == null ? row.CreateCell(7) : row.GetCell(7);
                                // Whitespace and hyphens are stripped, so " A12-34 5 " becomes
                                // "A12345".
                                if (custIdCell != null && custIdCell.GetValue() != null)
                                    custIdList.Add(Regex.Replace(custIdCell.GetValue().ToString().Trim(), @"[\s-]", ""));

                                ICell accNoCell = row.GetCell(8) == null ? row.CreateCell(8) : row.GetCell(8);
                                if (accNoCell != null && accNoCell.GetValue() != null)
                                {
                                    // The pattern removes hyphens and every whitespace character
                                    // except newline, so a cell "12-3 4\n56" yields "1234" and
                                    // "56".
                                    var accNoListStr = Regex.Replace(accNoCell.GetValue().ToString().Trim(), @"[^\n\S]|-", "");
                                    accNoList.AddRange(accNoListStr.Split('\n'));
                                }
                            }
                        }
                    }
                }

                // Distinct keeps the first occurrence of each value in its original order.
                custIdList = custIdList.Distinct().ToList();
                accNoList = accNoList.Distinct().ToList();
            }
            catch (Exception ex)
            {
                ExceptionlessClient.Default.SubmitException(ex);
                MessageBox.Show(string.Format("Load Return mail fail:{0}", ex.Message));
            }
        }
    }
}
