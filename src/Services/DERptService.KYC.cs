/*
 * Reads the KYC report workbooks and collects identifiers from rows whose status column reads
 * PROCESS and whose flag column reads Y. Each workbook's first sheet is scanned from the sixth
 * row. The column-1 value is stripped of whitespace and hyphens, and the combined list is
 * de-duplicated. Any exception is reported and shown to the user rather than thrown.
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
        /// <summary>
        /// Load DE Report
        /// </summary>
        public void DEKYC(ref List<string> custIdList, ref List<string> accNoList)
        {
            try
            {
                #region
                // Both lists are passed by ref, so the caller receives any list created here.
                custIdList = CreateIfNull(custIdList);
                accNoList = CreateIfNull(accNoList);
                
                //Load Sheet
                List<IWorkbook> wbList = LoadDERpt("KYC", null).ToList();
                foreach (IWorkbook wb in wbList)
                {
                    ISheet sheet = wb.GetSheetAt(0);
                    if (sheet != null)
                    {
                        //Skip to 6th Row
                        for (int i = 5; i <= sheet.LastRowNum; i++)
                        {
                            IRow row_temp = sheet.GetRow(i);
                            if (row_temp == null)
                            {
                                // Scanning stops at the first missing row, so rows after a gap are
                                // never read even when LastRowNum reaches them.
                                break;
                            }
                            ICell cell_AccNo = (row_temp.GetCell(1) == null) ? row_temp.CreateCell(1) : row_temp.GetCell(1);

                            //KYC_STAT == Process
                            if ((row_temp.GetCell(4).GetValue() == null ? "" : row_temp.GetCell(4).GetValue().ToString()).ToUpper() == "PROCESS")
                            {
                                // Upper-casing makes both checks case-insensitive. A matching row
                                // adds its column-1 value with whitespace and hyphens removed, for
                                // example " 12 34-56 " becomes "123456".
                                var accStatus = row_temp.GetCell(3).GetValue() == null ? "" : row_temp.GetCell(3).GetValue().ToString();
                                //ACC_STATUS == Y
                                if (cell_AccNo != null && cell_AccNo.GetValue() != null &&
                                    accStatus.ToUpper() == "Y")
                                {
                                    //Get Cust Id
                                    custIdList.Add(Regex.Replace(cell_AccNo.GetValue().ToString().Trim(), @"[\s-]", ""));
                                }
                            }
                        } //End For
                    }
                }

                //Remove Duplicate Item
                custIdList = custIdList.Distinct().ToList();
                #endregion
            }
            catch (Exception ex)
            {
                //Log Error
                ExceptionlessClient.Default.SubmitException(ex);
                // The exception is swallowed here, so the caller keeps the entries added before
                // the failure, not yet de-duplicated.
                MessageBox.Show(string.Format("Load KYC fail:{0}", ex.Message));
            }

        }
	}
}
