/*
 * Gathers customer IDs and account numbers that are flagged for amendment from every workbook that
 * LoadDERpt returns for the Amendment\sGSSC set. Each workbook is read through up to four sheets,
 * named "Date", "mail", "pendig" and "search", and each sheet has its own column layout and its
 * own rule for picking rows. Every value is cleaned by removing whitespace and hyphens, and the
 * results go into the two lists the caller passes by ref. Both lists are de-duplicated once all
 * files have been read. Any exception is reported and shown to the user instead of being thrown
 * back to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using CR.Utils;
using Exceptionless;

namespace Day2Checking.Services
{
    public partial class DERptService
    {
        /// <summary>
        /// Both lists are assigned back through ref, so the caller's variables end up pointing at
        /// new, de-duplicated lists. Any entries the caller passed in are kept and are
        /// de-duplicated together with the new ones.
        /// </summary>
        public void DEAmendment(ref List<string> custIdList, ref List<string> accNoList)
        {
            try
            {
                // Null inputs are replaced first, so the Add and AddRange calls below always have
                // a list to write to.
                custIdList = CreateIfNull(custIdList);
                accNoList = CreateIfNull(accNoList);

                // Sheets that are missing from a workbook are skipped, and the other sheets of
                // that file are still read.
                foreach (var file in LoadDERpt("Amendment\\sGSSC"))
                {
                    var sheet = file.GetSheet("Date");
                    if (sheet != null)
                    {
                        // Row 0 is the header. LastRowNum is the index of the last row, hence <=.
                        for (int i = 1; i <= sheet.LastRowNum; i++)
                        {
                            var row = sheet.GetRow(i);
                            if (row == null) continue;

                            // On the Date sheet, column D holds the account numbers, column C
                            // holds the customer ID and column P holds the amendment flag.
                            var accNo = row.GetCell(3).GetValue();
                            var custIdCell = row.GetCell(2) == null ? row.CreateCell(2) : row.GetCell(2);

                            var accList = new List<string>();

                            if (accNo != null) //accNo have change
                            {
                                // A cell can hold several accounts. For example, "123-456 789"
                                // matches "123-456" and "789", which become "123456" and "789".
                                accList = Regex.Matches(accNo, @"\b\S+\b").Cast<Match>()
                                    .Select(x => Regex.Replace(x.Value, @"[\s-]", "")).ToList();
                            }

                            // This only stops when both the account and the customer ID are blank.
                            // A row that has just one of them still goes on to the flag check.
                            if (string.IsNullOrWhiteSpace(accNo) && string.IsNullOrEmpty(custIdCell.ToString()))
                                break; //存在為空的，代表後面都是空的無須繼續循環

                            var amendment = row.GetCell(15) == null ? row.CreateCell(15) : row.GetCell(15);
                            // The flag is compared to "yes" without regard to case. Each row that
                            // matches adds one customer ID and zero or more accounts.
                            if (amendment.GetValue().ToString().Equals("yes", StringComparison.CurrentCultureIgnoreCase))
                            {
                                custIdList.Add(Regex.Replace(custIdCell.GetValue().ToString(), @"[\s-]", ""));
                                accNoList.AddRange(accList);
                            }
                        }
                    }

                    var mailSheet = file.GetSheet("mail");
                    if (mailSheet != null)
                    {
                        for (int i = 1; i <= mailSheet.LastRowNum; i++)
                        {
                            var row = mailSheet.GetRow(i);
                            if (row == null) continue;
                            // On the mail sheet the columns move one place to the right: the
                            // customer ID is in D, the accounts are in E and the flag is in Q.
                            var custIdCell = row.GetCell(3) == null ? row.CreateCell(3) : row.GetCell(3);
                            var accNo = row.GetCell(4).GetValue(); //此範圍為NA或None會為空
                            var amendment = row.GetCell(16) == null ? row.CreateCell(16) : row.GetCell(16);

                            // Unlike the Date sheet, this sheet does not stop at blank rows. Every
                            // row up to LastRowNum is checked.
                            if (amendment.GetValue() != null && string.Equals(amendment.GetValue().ToString(), "yes", StringComparison.CurrentCultureIgnoreCase))
                            {
                                List<string> accChangeList = new List<string>();

                                if (accNo != null)
                                {
                                    accChangeList = Regex.Matches(accNo, @"\b\S+\b").Cast<Match>()
                                        .Select(x => Regex.Replace(x.Value, @"[\s-]", "")).ToList();
                                }

                                custIdList.Add(Regex.Replace(custIdCell.GetValue().ToString(), @"[\s-]", ""));
                                accNoList.AddRange(accChangeList);
                            }
                        }
                    }

                    var pendingSheet = file.GetSheet("pendig");
                    if (pendingSheet != null)
                    {
                        for (int i = 1; i <= pendingSheet.LastRowNum; i++)
                        {
                            var row = pendingSheet.GetRow(i);
                            if (row == null) continue;
                            // On the pendig sheet the customer ID is in C, the accounts are in E
                            // and the flag is in P.
                            var accNo = row.GetCell(4).GetValue(); //此範圍為NA或None會為空
                            var custIdCell = row.GetCell(2) == null ? row.CreateCell(2) : row.GetCell(2);
                            var amendment = row.GetCell(15) == null ? row.CreateCell(15) : row.GetCell(15);

                            if (amendment.GetValue() != null && amendment.GetValue().ToString().Equals("yes", StringComparison.CurrentCultureIgnoreCase))
                            {
                                List<string> accChangeList = new List<string>();
                                if (accNo != null)
                                {
                                    accChangeList = Regex.Matches(accNo, @"\b\S+\b").Cast<Match>()
                                        .Select(x => Regex.Replace(x.Value, @"[\s-]", "")).ToList();
                                }

                                custIdList.Add(Regex.Replace(custIdCell.GetValue().ToString(), @"[\s-]", ""));
                                accNoList.AddRange(accChangeList);
                            }
                        }
                    }

                    var searchSheet = file.GetSheet("search");
                    if (searchSheet != null)
                    {
                        for (int i = 1; i <= searchSheet.LastRowNum; i++)
                        {
                            var row = searchSheet.GetRow(i);
                            if (row == null) continue;
                            var accNo = row.GetCell(4).GetValue();

                            // On the search sheet, the first row with a blank column E ends the
                            // scan of this sheet.
                            if (string.IsNullOrWhiteSpace(accNo))
                                break; //存在為空的，代表後面都是空的無須繼續循環

                            var searchCustId = row.GetCell(3) == null ? row.CreateCell(3) : row.GetCell(3);
                            var searchAccNo = row.GetCell(34) == null ? row.CreateCell(34) : row.GetCell(34);

                            if (searchCustId.GetValue() == null || string.IsNullOrWhiteSpace(searchCustId.GetValue().ToString()))
                            {
                                // Row indexes start at 0 but spreadsheet rows start at 1, so D{i}
                                // points at the row above. A blank customer ID therefore repeats
                                // the value from the previous row, much like a fill-down. For
                                // example, the row at index 5 gets the formula D5.
                                searchCustId.SetCellFormula($"D{i}");

                                if (searchAccNo.GetValue() == null || string.IsNullOrWhiteSpace(searchAccNo.GetValue().ToString()))
                                {
                                    // AI is column index 34. It is only filled from the row above
                                    // when the customer ID was blank as well.
                                    searchAccNo.SetCellFormula($"AI{i}");
                                }
                            }

                            // Column AI only decides whether the row counts. The account that is
                            // added comes from column E.
                            if (searchAccNo.GetValue() != null && !IsNullOrNA(searchAccNo.GetValue().ToString()))
                            {
                                custIdList.Add(Regex.Replace(searchCustId.GetValue().ToString(), @"[\s-]", ""));
                                accNoList.Add(Regex.Replace(row.GetCell(4).GetValue().ToString(), @"[\s-]", ""));
                            }
                        }
                    }
                }

                // Distinct keeps the first occurrence of each value in its original order. This
                // step only runs when every file was read without error.
                custIdList = custIdList.Distinct().ToList();
                accNoList = accNoList.Distinct().ToList();
            }
            catch (Exception ex)
            {
                // When an error occurs, the lists keep whatever was added before the failure, and
                // those entries have not been de-duplicated.
                ExceptionlessClient.Default.SubmitException(ex);
                MessageBox.Show($"Load Amendment fail:{ex.Message}");
            }
        }
    }
}
