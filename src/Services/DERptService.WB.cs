using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Exceptionless;
using System.Linq;

using CR.Utils;

namespace Day2Checking.Services
{
  public partial class DERptService
  {
    //check data from DE report
    public void DEWB(ref List<string> custIdList, ref List<string> accNoList)
    {
      try
      {
        custIdList = CreateIfNull(custIdList);
        accNoList = CreateIfNull(accNoList);
        foreach (var workbook in LoadDERpt("WB GSSC"))
        {
          var sheet = workbook.GetSheetAt(0);
          if (sheet != null)
          {
            // Index 0 is the header row, so it is never read.
            for (int i = 1; i <= sheet.LastRowNum; i++)
            {
              var row = sheet.GetRow(i);
              // A missing row yields null through row?, which also ends the sheet.
              var accNo = row?.GetCell(6).GetValue();
              if (string.IsNullOrWhiteSpace(accNo))
              {
                // The first empty row, or row with a blank column G, ends the whole sheet, even if
                // later rows have data.
                break;
              }
              var idCol = row.GetCell(4) == null ? row.CreateCell(4) : row.GetCell(4);
              var opCol = row.GetCell(28) == null ? row.CreateCell(28) : row.GetCell(28);
              string caseType =
                row.GetCell(8).GetValue() == null
                ? "PROCESS"
                : row.GetCell(8).GetValue().ToString();
              if (caseType.ToUpper() == "PROCESS")
              {
                if (idCol.GetValue() == null ||
                  string.IsNullOrWhiteSpace(idCol.GetValue().ToString()))
                {
                  idCol.SetCellFormula($"E{i}");
                  if (opCol.GetValue() == null || string.IsNullOrWhiteSpace(opCol.GetValue().ToString()))
                  {
                    opCol.SetCellFormula($"AC{i}");
                  }
                }
                // The AC value is read after any formula has been set above.
                if (
                  opCol.GetValue() != null
                  && !IsNullOrNA(opCol.GetValue().ToString()))
                {
                  // Whitespace and hyphens are stripped, so "12 34-5" becomes "12345".
                  custIdList.Add(Regex.Replace(idCol.GetValue().ToString(), "[\\s-]", ""));
                  accNoList.Add(accNo);
                }
              }
            }
          }
        }
        // Each list is deduplicated on its own, so an index in one list may no longer pair with
        // the same index in the other.
        custIdList = custIdList.Distinct().ToList();
        accNoList = accNoList.Distinct().ToList();
      }
      catch (Exception ex)
      {
        // If this is reached, the lists keep whatever rows were added before the failure, without
        // deduplication.
        ExceptionlessClient.Default.SubmitException(ex);
        System.Windows.Forms.MessageBox.Show($"Load WB fail:{ex.Message}");
      }
    }
  }
}
