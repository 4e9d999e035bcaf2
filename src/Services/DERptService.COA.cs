/*
 * Collects customer IDs and account numbers from the first sheet of each workbook that LoadDERpt
 * returns for "COA", taking only rows whose company flag is Y. Blank company cells are filled down
 * from the last non-blank flag above them, and that value is written back into the sheet. Both
 * lists are created if null, appended to across all workbooks, then de-duplicated. Any exception
 * is sent to Exceptionless and shown in a message box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using CR.Utils;
using Exceptionless;
using NPOI.SS.UserModel;

namespace Day2Checking.Services
{
    public partial class DERptService
    {
        //Process Col to get custID and Account No
        public void DECOA(ref List<string> custIdList, ref List<string> accNoList)
        {
            try
            {
                custIdList = CreateIfNull(custIdList);
                accNoList = CreateIfNull(accNoList);
                foreach (IWorkbook workbook in LoadDERpt("COA").ToList())
                {
                    ISheet sheet = workbook.GetSheetAt(0);
                    if (sheet != null)
                    {
                        String lastCompanyFlag = "";
                        // Row 0 is skipped.
                        for (int i = 1; i <= sheet.LastRowNum; i++)
                        {
                            IRow row = sheet.GetRow(i);
                            if (row != null)
                            {
                                
                                // A missing cell is created so the fill-down value can be written
                                // into it.
                                ICell companyCell = row.GetCell(10) == null ? row.CreateCell(10) : row.GetCell(10);
                                if (String.IsNullOrEmpty(companyCell.GetValue()))
                                {
                                    // Rows Y, blank, blank are all treated as Y; blanks before any
                                    // flag get an empty string.
                                    companyCell.SetCellValue(lastCompanyFlag);
                                }
                                else
                                {
                                    lastCompanyFlag = companyCell.GetValue().ToString();
                                }

                                //If Company is not Y, don't check
                                if (!(companyCell.GetValue() == null || companyCell.GetValue().ToString().ToUpper() != "Y"))
                                {
                                    //get cust id
                                    ICell custIDCell = row.GetCell(4) == null ? row.CreateCell(4) : row.GetCell(4);
                                    if (custIDCell != null && custIDCell.GetValue() != null && !IsNullOrNA(custIDCell.GetValue().ToString()))
                                    {
                                        // Whitespace and hyphens are removed, so "12-34 5" becomes
                                        // "12345".
                                        custIdList.Add(Regex.Replace(custIDCell.GetValue().ToString().Trim(), @"[\s-]", ""));

                                    }
                                    //get Account No
                                    ICell accNoCell = row.GetCell(5) == null ? row.CreateCell(5) : row.GetCell(5);
                                    if (accNoCell != null && accNoCell.GetValue() != null)    //call extension value
                                    {
                                        // Hyphens and whitespace other than newlines are removed,
                                        // so a cell holding "12-3\n45 6" yields two entries, "123"
                                        // and "456".
                                        var strAccNo = Regex.Replace(accNoCell.GetValue().ToString().Trim(), @"[^\n\S]|-", "");
                                        accNoList.AddRange(strAccNo.Split('\n'));
                                    }
                                }
                            }
                        }
                    }
                }
                // Duplicates collected across rows and workbooks are dropped, keeping first-seen
                // order.
                custIdList = custIdList.Distinct().ToList();
                accNoList = accNoList.Distinct().ToList();
            }
            catch (Exception ex)
            {
                ExceptionlessClient.Default.SubmitException(ex);
                MessageBox.Show(@"Load COA fail:" + ex.Message);
            }
        }
    }
}
