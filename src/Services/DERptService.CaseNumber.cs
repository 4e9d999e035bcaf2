/*
 * Gathers the values of columns C, J and P from the data rows of the first sheet of each
 * case-number workbook returned by LoadDERpt into custIdList, with whitespace and hyphens removed,
 * then deduplicates them. Both lists are passed by ref, so any list replaced here reaches the
 * caller. Any exception is reported to Exceptionless and shown in a message box instead of being
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CR.Utils;
using Exceptionless;
using System.Text.RegularExpressions;

namespace Day2Checking.Services
{
    public partial class DERptService
    {
        public void DECaseNumber(ref List<string> custIdList, ref List<string> accNoList)
        {
            try
            {
                custIdList = CreateIfNull(custIdList);
                accNoList = CreateIfNull(accNoList);

                foreach (var wb in LoadDERpt("Case\\snumber", null))
                {
                    var sheet = wb.GetSheetAt(0);
                    if (sheet != null)
                    {
                        //skip header row
                        for (var idx = 1; idx <= sheet.LastRowNum; idx++)
                        {
                            var row = sheet.GetRow(idx);

                            // Reading stops at the first missing row, so rows after a gap are
                            // never read.
                            if (row == null)
                                break;

                            // Indexes 2, 9 and 15 are columns C, J and P; a missing cell is
                            // created empty instead of being left null.
                            var cellC = row.GetCell(2) == null ? row.CreateCell(2) : row.GetCell(2);
                            var cellJ = row.GetCell(9) == null ? row.CreateCell(9) : row.GetCell(9);
                            var cellP = row.GetCell(15) == null ? row.CreateCell(15) : row.GetCell(15);

                            // Trim and the regex strip all whitespace and hyphens, so " 12-34 5"
                            // becomes "12345".
                            if (cellC != null && cellC.GetValue() != null)
                                custIdList.Add(Regex.Replace(cellC.GetValue().ToString().Trim(), @"[\s-]",""));
                            if (cellJ != null && cellJ.GetValue() != null)
                                custIdList.Add(Regex.Replace(cellJ.GetValue().ToString().Trim(), @"[\s-]", ""));
                            if (cellP != null && cellP.GetValue() != null)
                                custIdList.Add(Regex.Replace(cellP.GetValue().ToString().Trim(), @"[\s-]", ""));
                        }
                    }
                }

                // Duplicates are removed once, after all workbooks are read, so a value found in
                // several rows or files is kept once.
                custIdList = custIdList.Distinct().ToList();
            }
            catch (Exception ex)
            {
                // After a failure the lists keep whatever was added before it, and custIdList is
                // not deduplicated.
                ExceptionlessClient.Default.SubmitException(ex);
                MessageBox.Show(string.Format("Load CaseNumber fail:{0}", ex.Message));
            }
        }
    }
}
