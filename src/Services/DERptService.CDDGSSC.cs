/*
 * Collects customer IDs from the CDD GSSC report workbooks, keeping only rows whose status reads
 * PROCESS, and adds them to the caller's list without duplicates; errors are reported, not thrown.
 */
using CR.Utils;
using Exceptionless;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Day2Checking.Services
{
    public partial class DERptService
    {
        public void DECDD_GSSC(ref List<string> custIdList, ref List<string> accNoList)
        {
            try
            {
                custIdList = CreateIfNull(custIdList);
                accNoList = CreateIfNull(accNoList);

                foreach (var item in LoadDERpt("CDD\\sGSSC", null))
                {
                    var sheet = item.GetSheetAt(0);
                    if (sheet != null)
                    {
                        // Row 0 is skipped as the header; LastRowNum is inclusive, so the last row
                        // is read.
                        for (var i = 1; i <= sheet.LastRowNum; i++)
                        {
                            var row = sheet.GetRow(i);
                            if (row != null)
                            {
                                var custIdCell = row.GetCell(3) == null ? row.CreateCell(3) : row.GetCell(3);
                                string status = (row.GetCell(16).GetValue() == null ? "" : row.GetCell(16).GetValue().ToString());
                                // The status check ignores case, so "process" also qualifies.
                                if (custIdCell != null && custIdCell.GetValue() != null && status.ToUpper() == "PROCESS")
                                {
                                    // Whitespace and hyphens are stripped, so " 12-34 5 " becomes
                                    // "12345".
                                    custIdList.Add(Regex.Replace(custIdCell.GetValue().ToString().Trim(), "[\\s-]", ""));
                                }
                            }
                        }
                    }
                }
                // Deduplication also covers IDs already in the list on entry.
                custIdList = custIdList.Distinct().ToList();
            }
            catch (Exception ex)
            {
                // A failure skips the Distinct step, so IDs added before it may repeat.
                ExceptionlessClient.Default.SubmitException(ex);
                MessageBox.Show(string.Format("Load CDD GSSC fail:{0}", ex.Message));
            }
        }
    }
}
