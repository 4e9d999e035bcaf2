/*
 * Collects account numbers from report workbooks into lists passed by reference, so each loader
 * appends to the same accumulated lists. DEMOA and DEWBSVS read the first sheet of every workbook
 * LoadDERpt yields, take one column from each row after the first, strip spaces and hyphens, then
 * deduplicate. DEAMD and DEAO only run fixed sequences of loaders over the shared lists. DEMOA and
 * DEWBSVS report load failures and show them to the user instead of rethrowing.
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
        #region MOA

        public void DEMOA(DateTime rptdate, ref List<String> custIdList, ref List<String> accNoList)
        {
            try
            {
                accNoList = CreateIfNull(accNoList);
                foreach (IWorkbook wk in LoadDERpt("MOA", string.Format("Am@@{0}", rptdate.Year)))
                {
                    ISheet sh = wk.GetSheetAt(0);
                    if (sh != null)
                    {
                        // LastRowNum is the zero-based index of the last row, hence <=; starting
                        // at 1 skips the first row.
                        for (int index = 1; index <= sh.LastRowNum; index++)
                        {
                            // Rows absent from the sheet come back null and are skipped through
                            // ?.; index 2 is the third column.
                            var value = sh.GetRow(index)?.GetCell(2).GetValue();
                            // Whitespace and hyphens are removed, so "12-345 6" is stored as
                            // "123456".
                            if (!string.IsNullOrWhiteSpace(value))
                                accNoList.Add(Regex.Replace(value, @"[\s-]", ""));
                        }
                    }

                }
                // Deduplicates the whole list, including numbers added by earlier loaders; if an
                // exception is thrown first, rows already added stay undeduplicated.
                accNoList = accNoList.Distinct().ToList();
            }
            catch (Exception ex)
            {
                ExceptionlessClient.Default.SubmitException(ex);
                MessageBox.Show(string.Format("Load MOA fail:{0}", ex.Message));
            }
        }

        #endregion

        #region WB SVS

        public void DEWBSVS(ref List<String> custIdList, ref List<String> accNoList)
        {
            try
            {
                // custIdList is only prepared here; this method adds nothing to it.
                custIdList = CreateIfNull(custIdList);
                accNoList = CreateIfNull(accNoList);
                foreach (IWorkbook wk in LoadDERpt("WB SVS", null))
                {
                    ISheet sh = wk.GetSheetAt(0);
                    if (sh != null)
                    {
                        for (int index = 1; index <= sh.LastRowNum; index++)
                        {
                            // Same as DEMOA but reads the fifth column (index 4).
                            var value = sh.GetRow(index)?.GetCell(4).GetValue();
                            if (!string.IsNullOrWhiteSpace(value))
                                accNoList.Add(Regex.Replace(value, @"[\s-]", ""));
                        }
                    }

                }
                accNoList = accNoList.Distinct().ToList();
            }
            catch (Exception ex)
            {
                ExceptionlessClient.Default.SubmitException(ex);
                MessageBox.Show(string.Format("Load WB SVS fail:{0}", ex.Message));
            }
        }

        #endregion

        #region AMD

        public void DEAMD(DateTime rptDate, ref List<String> custIdList, ref List<String> accNoList)
        {
            // All steps share the lists; DEMOA runs last, so when it completes its Distinct covers
            // everything appended before it.
            DEAmendment(ref custIdList, ref accNoList);
            DECOA(ref custIdList, ref accNoList);
            DECS(rptDate, ref custIdList, ref accNoList);
            DERtnMail(rptDate, ref custIdList, ref accNoList);
            DECompany(ref custIdList, ref accNoList);
            DEMOA(rptDate, ref custIdList, ref accNoList);
        }

        #endregion

        #region AO

        public void DEAO(DateTime rptdate, ref List<String> custIdList, ref List<String> accNoList)
        {
            // DEWBSVS runs last, so its deduplication applies to every number the earlier steps
            // appended.
            DEWB(ref custIdList, ref accNoList);
            DESME(ref custIdList, ref accNoList);
            DEGSSC_Daily(rptdate, ref custIdList, ref accNoList);
            DEFATCA(rptdate, ref custIdList, ref accNoList);
            DEClosure(rptdate, ref custIdList, ref accNoList);
            DECDD_GSSC(ref custIdList, ref accNoList);
            DEPHB(rptdate, ref custIdList, ref accNoList);
            DECaseNumber(ref custIdList, ref accNoList);
            DEKYC(ref custIdList, ref accNoList);
            DEWBSVS(ref custIdList, ref accNoList);
        }

        #endregion
    }
}
