/*
 * Gathers customer IDs from the PHB report workbooks for one report date. Each workbook
 * contributes only the sheet named after the date's day of month. Qualifying rows supply a
 * normalized ID, the list is deduplicated after all workbooks are read, and failures are reported
 * instead of rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NPOI.SS.UserModel;
using CR.Utils;
using Exceptionless;
using System.Text.RegularExpressions;

namespace Day2Checking.Services
{
    public partial class DERptService
    {
        /// <summary>
        /// 讀取PHB報表
        /// </summary>
        /// <param name="rptDate">報表日期</param>
        /// <param name="custIdList">撈到的CustId</param>
        /// <param name="accNoList">撈到的AccNo</param>
        public void DEPHB(DateTime rptDate, ref List<string> custIdList, ref List<string> accNoList)
        {
            try
            {
                custIdList = CreateIfNull(custIdList);
                accNoList = CreateIfNull(accNoList);

                foreach (IWorkbook item in LoadDERpt("PHB", null))
                {
                    // For example, 5 March selects sheet "5".
                    ISheet sheet = item.GetSheet(rptDate.Day.ToString());
                    if (sheet == null) { continue; }

                    // Row 0 is treated as a header, and the first missing row ends the scan.
                    for (int i = 1; i <= sheet.LastRowNum; i++)
                    {
                        var row = sheet.GetRow(i);
                        if (row == null) { break; }

                        var custIdCell = (row.GetCell(5) == null) ? row.CreateCell(5) : row.GetCell(5);

                        string careKind1 = (row.GetCell(8).GetValue()!=null) ? row.GetCell(8).GetValue().ToString():"";
                        string careKind2= (row.GetCell(12).GetValue() != null) ? row.GetCell(12).GetValue().ToString() : "";
                        string careKind3 = (row.GetCell(13).GetValue() != null) ? row.GetCell(13).GetValue().ToString() : "";
                        string careKind4 = (row.GetCell(15).GetValue() != null) ? row.GetCell(15).GetValue().ToString() : "";

                        // A row qualifies when column 8 reads PROCESS in any letter case, or when
                        // column 12, 13 or 15 is non-blank.
                        if ((careKind1.ToUpper() == "PROCESS") || !string.IsNullOrWhiteSpace(careKind2) || !string.IsNullOrWhiteSpace(careKind3) || !string.IsNullOrWhiteSpace(careKind4))
                        {
                            if (custIdCell != null && custIdCell.GetValue() != null)
                            {
                                // Spaces and hyphens are removed anywhere, so " A12-345 6 "
                                // becomes "A123456".
                                custIdList.Add(Regex.Replace(custIdCell.GetValue().ToString().Trim(), @"[\s-]", ""));
                            }
                        }
                    }
                }


                // Runs once after all workbooks, so it also collapses duplicates already in the
                // caller's list.
                custIdList = custIdList.Distinct().ToList();
            }
            catch (Exception ex)
            {
                // On failure the list keeps the IDs added so far, without deduplication.
                ExceptionlessClient.Default.SubmitException(ex);
                System.Windows.Forms.MessageBox.Show(String.Format("Load PHB fail:{0}", ex.Message));
            }
        }

    }
}
