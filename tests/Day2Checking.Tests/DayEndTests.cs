/*
 * Checks DERptService's reading of the day's AMD and AO checklists and of the manual list, and the
 * service's team report built on them. Each test first writes Excel checklists with WriteWorkbook
 * and Row, where Row puts each text at a zero-based column (34 is AI, 28 is AC), and the
 * constructor removes the DayEndRpt folder under BaseDir so no workbook from another test is read.
 * The report tests also add operators and two saved reports through TestEnv, then compare counts,
 * the single exception and the text of the exported PDF.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using Day2Checking.Services;
using Xunit;
using static Day2Checking.Tests.ReportParsingTests;
using static Day2Checking.Tests.TestEnv;

namespace Day2Checking.Tests
{
    public class DayEndTests
    {
        /// <summary>
        /// Sheets named 3.9, 9 and 09 are the ones for this day, so the 3.8 sheet in CS.xlsx is
        /// passed over.
        /// </summary>
        private static readonly DateTime Date = new DateTime(2026, 3, 9);
        private static readonly string[] Header = { "HEADER" };
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own TestEnv and runs
        /// the folder cleanup in the constructor.
        /// </summary>
        private readonly TestEnv _env = new TestEnv();
        private readonly DERptService _de = new DERptService();

        public DayEndTests()
        {
            string folder = Path.Combine(BaseDir, "DayEndRpt");
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
        }

        private static void WriteAmdChecklists()
        {
            WriteWorkbook("Amendment GSSC.xlsx",
                // The one data row is the sheet's last row.
                ("Date", new[] { Header, Row((2, "1100000001"), (3, "012-3-000006-0 01230000007"), (15, "Yes")) }),
                ("mail", new[] { Header, Row((3, "1100000011"), (4, "01230000011"), (16, "yes")), Row((3, "1100000019"), (4, "01230000019"), (16, "no")) }),
                ("pendig", new[] { Header, Row((2, "1100000012"), (4, "01230000012"), (15, "YES")) }),
                // A blank id and AI copy the row above through formulas; N/A in AI drops the row.
                ("search", new[] { Header, Row((3, "1100000013"), (4, "01230000013"), (34, "DONE")), Row((4, "01230000014")),
                    Row((3, "1100000015"), (4, "01230000015"), (34, "N/A")) }));
            // A blank company flag takes the flag of the row above; an account cell holds one account a line.
            WriteWorkbook("COA.xlsx", ("COA", new[] { Header,
                Row((4, "1100000021"), (5, "0123-0000021\n01230000022"), (10, "Y")), Row((4, "1100000022"), (5, "01230000023")),
                Row((4, "1100000029"), (5, "01230000029"), (10, "N")), Row((4, "N/A"), (5, "01230000024"), (10, "Y")) }));
            WriteWorkbook("CS.xlsx", ("3.8", new[] { Header, Row((7, "1100000039")) }), ("3.9", new[] { Header, Row((7, "1100-0000-31")) }));
            WriteWorkbook("Return mail.xlsx", ("3.9", new[] { Header, Row((7, "1100000041"), (8, "01230000041\n0123-0000042")) }));
            WriteWorkbook("Company.xlsx", ("Company", new[] { Header, Header, Row((3, "1100000051"), (4, "01230000051")) }));
            // Every row is read, not only C4; an empty row is passed over.
            WriteWorkbook("MOA.xlsx", ("MOA", new[] { Header, Row((2, "01230000061")), null, Row((2, "01230000062")),
                Row((2, "01230000063")), Row((2, "01230000064")), Row((2, "012-3-000005-0")) }));
        }

        private static void WriteAoChecklists()
        {
            // A blank id and AC copy the row above through formulas; an empty row ends the sheet.
            WriteWorkbook("WB GSSC.xlsx", ("WB", new[] { Header, Row((4, "1100000091"), (6, "01230000091"), (28, "OPER A")),
                Row((6, "01230000092")), Row((4, "1100000093"), (6, "01230000093"), (8, "CANCEL"), (28, "X")),
                null, Row((4, "1100000094"), (6, "01230000094"), (28, "OPER A")) }));
            // A blank status takes the status of the last taken row; an empty row ends the sheet.
            WriteWorkbook("SME.xlsx", ("SME", new[] { Header, Row((4, "1100000101"), (6, "01230000101"), (8, "PROCESS"), (41, "P1")),
                Row((4, "1100000102"), (6, "01230000102")), Row((4, "1100000103"), (6, "01230000103"), (8, "HOLD"), (33, "Y")),
                Row((4, "1100000104"), (6, "01230000104")), null, Row((4, "1100000105"), (6, "01230000105"), (8, "PROCESS")) }));
            WriteWorkbook("GSSC Daily.xlsx", ("9", new[] { Header, Row((3, "1100000111"), (4, "01230000111\n01230000112"), (36, "Process")),
                Row((3, "1100000119"), (36, "HOLD")) }));
            WriteWorkbook("FATCA.xlsx", ("09", new[] { Header, Row((3, "1100000121"), (6, "PROCESS")), Row((3, "1100000129"), (6, "")) }));
            WriteWorkbook("Closure.xlsx", ("9", new[] { Header, Row((2, "1100000131")) }));
            WriteWorkbook("CDD GSSC.xlsx", ("CDD", new[] { Header, Row((3, "1100000141"), (16, "PROCESS")), Row((3, "1100000149"), (16, "DONE")) }));
            WriteWorkbook("PHB.xlsx", ("9", new[] { Header, Row((5, "1100000151"), (8, "PROCESS")), Row((5, "1100000152"), (12, "note")), Row((5, "1100000159")) }));
            WriteWorkbook("Case number.xlsx", ("Case", new[] { Header, Row((2, "1100000161"), (9, "1100000162"), (15, "1100000163")) }));
            WriteWorkbook("KYC.xlsx", ("KYC", new[] { Header, Header, Header, Header, Header,
                Row((1, "1100000171"), (3, "Y"), (4, "PROCESS")), Row((1, "1100000179"), (3, "N"), (4, "PROCESS")) }));
            WriteWorkbook("WB SVS.xlsx", ("SVS", new[] { Header, null, Row((4, "01230000181")), Row((0, "note")) }));
        }

        [Fact]
        public void DEAMD_GathersEveryAmdChecklist()
        {
            WriteAmdChecklists();
            List<string> customers = null, accounts = null;

            _de.DEAMD(Date, ref customers, ref accounts);

            // Traced: 1100000019 is left out for no in mail, 1100000015 for N/A in AI, 1100000029
            // for flag N and 1100000039 for being on sheet 3.8; the id copied into the blank
            // search row is not repeated, and 1100-0000-31 loses its dashes.
            Assert.Equal(new[] { "1100000001", "1100000011", "1100000012", "1100000013", "1100000021", "1100000022", "1100000031", "1100000041", "1100000051" }, customers);
            // A cell may hold two accounts split by a space or a line, and dashes are dropped, so
            // 012-3-000006-0 01230000007 gives 01230000060 and 01230000007; the N/A customer row
            // of COA still gives account 01230000024.
            Assert.Equal(new[] { "01230000060", "01230000007", "01230000011", "01230000012", "01230000013", "01230000014",
                "01230000021", "01230000022", "01230000023", "01230000024", "01230000041", "01230000042", "01230000051",
                "01230000061", "01230000062", "01230000063", "01230000064", "01230000050" }, accounts);
        }

        [Fact]
        public void DEAO_GathersEveryAoChecklist_AndDENormalTheManualList()
        {
            List<string> customers = null, accounts = null, manualCustomers = null, manualAccounts = null;
            // With no DayEndRpt folder there is nothing to read.
            _de.DENormal(ref manualCustomers, ref manualAccounts);
            // Assert.Empty fails on null, so DENormal hands back an empty list when the folder is
            // absent.
            Assert.Empty(manualCustomers);
            WriteAoChecklists();
            // An empty row is passed over, and an absent cell reads as a blank one.
            WriteWorkbook("manual.xlsx", ("manual", new[] { new[] { "CUSTOMER", "ACCOUNT" }, new[] { "1100 000201", "0123 0000201" },
                null, Row((0, "1100 000202")), Row((1, "0123 0000203")) }));

            _de.DEAO(Date, ref customers, ref accounts);
            _de.DENormal(ref manualCustomers, ref manualAccounts);

            // Traced: 1100000093 is dropped for CANCEL, 1100000104 inherits HOLD and is dropped
            // while 1100000103 with HOLD and Y in column 33 is kept, 1100000094 and 1100000105 sit
            // after an empty row, and rows with HOLD, an empty or DONE status, nothing at all, or
            // N are dropped; Case number gives three customers from one row.
            Assert.Equal(new[] { "1100000091", "1100000101", "1100000102", "1100000103", "1100000111", "1100000121", "1100000131",
                "1100000141", "1100000151", "1100000152", "1100000161", "1100000162", "1100000163", "1100000171" }, customers);
            // Accounts come only from WB, SME, GSSC Daily and WB SVS, whose empty row is passed
            // over rather than ending the sheet.
            Assert.Equal(new[] { "01230000091", "01230000092", "01230000101", "01230000102", "01230000103", "01230000111", "01230000112", "01230000181" }, accounts);
            // Unlike the checklists, the manual list keeps a blank cell as an empty string, so
            // both lists have three entries, and spaces are removed from the ids.
            Assert.Equal(new[] { "1100000201", "1100000202", "" }, manualCustomers);
            Assert.Equal(new[] { "01230000201", "", "01230000203" }, manualAccounts);
        }

        private void SaveDaysReports()
        {
            // Operators are stored with their team, so OPER01 and OPER02 count for AMD and OPER03
            // and OPER04 for AO.
            foreach (var (id, team) in new[] { ("OPER01", "AMD"), ("OPER02", "AMD"), ("OPER03", "AO"), ("OPER04", "AO") })
            {
                _env.Exec("insert into oper_list (hoganid, team, name) values (@p0, @p1, @p2)", id, team, "Name of " + id);
            }
            ResetReports(Date);
            _env.SaveReport(Date, "XS0404", XS0404Layout("XS0404", ("1100000001", "OPER01", new[] { "F" }), ("1100000002", "OPER02", new[] { "F" }),
                ("1100000031", "OPER01", new[] { "F" }), ("1100000091", "OPER03", new[] { "F" }), ("1100000092", "OPER04", new[] { "F" })));
            _env.SaveReport(Date, "XC0008-3", "XC0008-3   EFF DATE  09/03/26",
                L((1, "HKD 012-3-000005-0"), (44, "CHG"), (52, "MNT"), (58, "ACMT"), (64, "11:00:00"), (74, "OPER01"), (84, "T1"), (87, "0001")),
                L((1, "HKD 012-3-000006-0"), (44, "CHG"), (52, "MNT"), (58, "ACMT"), (64, "11:00:00"), (74, "OPER02"), (84, "T1"), (87, "0001")));
        }

        [Fact]
        public void GenerateReport_ForAmd_CountsTheTeamsChanges_AndExportsThePdf()
        {
            WriteAmdChecklists();
            SaveDaysReports();

            var report = _env.Service.GenerateReport("AMD", Date);

            // Traced: AMD's changes are 1100000001, 1100000002 and 1100000031 in XS0404 plus
            // accounts 01230000050 and 01230000060 in XC0008-3; all but 1100000002 appear in the
            // AMD checklists, giving 5, 4 and 1.
            Assert.Equal((5, 4, 1), (report.CustQty, report.QualifiedQty, report.ExceptionQty));
            var exception = Assert.Single(report.Exceptions);
            Assert.Equal(("OPER02", "1100000002", "CHG", "XS0404"), (exception.Operator, exception.Customer, exception.Action, exception.SQMRpt));
            // The reporting date is the day the test runs, while the effective date is the one
            // asked for.
            Assert.Equal((DateTime.Today, Date, "AMD"), (report.ReportingDate, report.EffDate, report.Team));

            string pdf = Path.Combine(BaseDir, $"D2CReport_AMD_{DateTime.Today:yyyyMMdd}.pdf");
            // The old file is removed first so the text read below comes from this run.
            File.Delete(pdf);
            try
            {
                _env.Service.GeneratePDFRpt(report);
            }
            catch (Win32Exception)
            {
                // Mono opens no document viewer; the PDF is written before.
            }
            // Needs pdftotext on the path; -layout keeps each table row on one line, which the
            // regex at the end relies on.
            var pdftotext = Process.Start(new ProcessStartInfo("pdftotext", $"-layout \"{pdf}\" -") { UseShellExecute = false, RedirectStandardOutput = true });
            string text = pdftotext.StandardOutput.ReadToEnd();
            pdftotext.WaitForExit();
            foreach (var expected in new[] { "Team", "AMD", "2026-03-09", DateTime.Today.ToString("yyyy-MM-dd"), "Customer Qty", "5", "Qualified Qty", "4", "Exception Qty", "1" })
            {
                Assert.Contains(expected, text);
            }
            Assert.Matches(@"OPER02\s+1100000002\s+CHG\s+XS0404", text);
        }

        [Fact]
        public void GenerateReport_ForAo_UsesTheAoChecklists_AndRefusesAnotherTeam()
        {
            WriteAoChecklists();
            SaveDaysReports();

            var report = _env.Service.GenerateReport("AO", Date);

            // Only OPER03 and OPER04 changes count: 1100000091 is in WB GSSC, while 1100000092 is
            // in no AO checklist, so it is the exception.
            Assert.Equal((2, 1, 1), (report.CustQty, report.QualifiedQty, report.ExceptionQty));
            Assert.Equal(("OPER04", "1100000092"), (report.Exceptions[0].Operator, report.Exceptions[0].Customer));
            // A team name other than AMD or AO, here IT, throws a plain Exception with this exact
            // message.
            Assert.Equal("Invaild team name", Assert.Throws<Exception>(() => _env.Service.GenerateReport("IT", Date)).Message);
        }
    }
}
