/*
 * Gathers customer IDs and account numbers from the first sheet of each "Company" workbook,
 * reading columns 3 and 4 from the third row on, removing whitespace and hyphens, then
 * de-duplicating both lists.
 */
using CR.Utils;
using Exceptionless;
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Day2Checking.Services
{
    public partial class DERptService
    {
        public void DECompany(ref List<string> custIdList, ref List<string> accNoList)
        {
            try
            {
                // Results are appended to whatever the caller's lists already hold.
                custIdList = CreateIfNull(custIdList);
                accNoList = CreateIfNull(accNoList);
                foreach (var workbook in LoadDERpt("Company"))
                {
                    var sheet = workbook.GetSheetAt(0);
                    if (sheet != null)
                    {
                        // Index 2 is the third row, so the first two rows are skipped; LastRowNum
                        // is inclusive.
                        for (int i = 2; i <= sheet.LastRowNum; i++)
                        {
                            IRow row = sheet.GetRow(i);
                            // Reading stops at the first missing row, so later rows in that sheet
                            // are ignored.
                            if (row == null) break;

                            // A missing cell is created on the row, which adds an empty cell to
                            // the in-memory workbook.
                            var cCustId = row.GetCell(3) == null ? row.CreateCell(3) : row.GetCell(3);
                            var cAccNo = row.GetCell(4) == null ? row.CreateCell(4) : row.GetCell(4);
                            // For example, " 12-34 56" becomes "123456".
                            if (cCustId != null && cCustId.GetValue() != null) custIdList.Add(Regex.Replace(cCustId.GetValue().ToString().Trim(), @"[\s-]", ""));
                            if (cAccNo != null && cAccNo.GetValue() != null) accNoList.Add(Regex.Replace(cAccNo.GetValue().ToString().Trim(), @"[\s-]", ""));
                        }
                    }
                }
                // remove the duplicate items
                custIdList = custIdList.Distinct().ToList();
                accNoList = accNoList.Distinct().ToList();
            }
            catch (Exception ex)
            {
                // If an error occurs before de-duplication, the ref lists keep their partial,
                // possibly duplicated contents.
                ExceptionlessClient.Default.SubmitException(ex);
                MessageBox.Show(string.Format("Load Company sheet fail:{0}", ex.Message));
            }
        }
    }
}
