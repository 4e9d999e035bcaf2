using CR.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Day2Checking.Services
{
    public partial class DERptService
    {
        /// <summary>
        /// Collects customer IDs and account numbers from the first sheet of each SME workbook.
        /// Both lists are replaced with new de-duplicated lists, so callers get the lists back
        /// through ref rather than the originals.
        /// </summary>
        public void DESME(ref List<string> custIdList, ref List<string> accNoList)
        {
            try
            {
                custIdList = CreateIfNull(custIdList);
                accNoList = CreateIfNull(accNoList);

                var workbooks = LoadDERpt("SME");
                // Carries the last matching status down the rows, so a row with an empty status
                // column inherits the status of the matching row above it.
                var lastStatus = "";
                foreach (var workbook in workbooks)
                {
                    var sheet = workbook.GetSheetAt(0);
                    if (sheet != null)
                    {
                        // Row 0 is skipped as the header row.
                        for (int j = 1; j <= sheet.LastRowNum; j++)
                        {
                            var row = sheet.GetRow(j);
                            var accNo = row?.GetCell(6).GetValue();
                            // The first empty row, or row with an empty account number in column G,
                            // ends the scan of that sheet.
                            if (string.IsNullOrWhiteSpace(accNo))
                                break;
                            var custIdCell = row.GetCell(4) == null ? row.CreateCell(4) : row.GetCell(4);
                            var psLabel = row.GetCell(41) == null ? row.CreateCell(41) : row.GetCell(41);
                            string status = row.GetCell(8).GetValue() == null ? string.Empty : row.GetCell(8).GetValue().ToString();
                            string samoFlag = row.GetCell(33).GetValue() == null ? string.Empty : row.GetCell(33).GetValue().ToString();
                            if (string.IsNullOrEmpty(status))
                            {
                                status = lastStatus;
                            }
                            if (status.ToUpper() == "PROCESS" || samoFlag.ToUpper() == "Y")
                            {
                                lastStatus = status;
                                if (custIdCell.GetValue() == null || string.IsNullOrWhiteSpace(custIdCell.GetValue().ToString()))
                                {
                                    // A blank customer ID cell in column E gets a formula pointing at
                                    // the same column one row up. Formula row numbers are 1-based,
                                    // so E{j} is the row above row index j.
                                    custIdCell.SetCellFormula(string.Format("E{0}", j));
                                    if (psLabel.GetValue() == null || string.IsNullOrWhiteSpace(psLabel.GetValue().ToString()))
                                        psLabel.SetCellFormula(string.Format("AP{0}", j));
                                }
                                // Spaces and dashes are stripped, so "12 34-5" becomes "12345"
                                // before de-duplication.
                                custIdList.Add(System.Text.RegularExpressions.Regex.Replace(custIdCell.GetValue().ToString(), "[\\s-]", ""));
                                accNoList.Add(System.Text.RegularExpressions.Regex.Replace(accNo, "[\\s-]", ""));
                            }
                        }
                    }
                }
                custIdList =  custIdList.Distinct().ToList();
                accNoList = accNoList.Distinct().ToList();
            }
            catch (Exception ex)
            {
                // Any failure stops the whole load. Entries added before the failure stay in the
                // lists but are not de-duplicated.
                Exceptionless.ExceptionlessClient.Default.SubmitException(ex);
                MessageBox.Show(string.Format("Load SME fail:{0}", ex.Message));
            }
        }
    }
}
