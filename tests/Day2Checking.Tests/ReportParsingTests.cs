/*
 * Checks the report parsers of the service that TestEnv exposes. Each test builds fixed-column
 * report text with L and Text, then hands it straight to one Anl method, or saves it under a date
 * and runs AnalysisAllSQRpt. The tests then assert the fields of the returned Modification
 * objects. XS0404Layout writes the shared layout of one record line plus field lines, which
 * several parsers read. ResetReports clears a date's saved-report folder so files from earlier
 * runs cannot add to the results. Every parsed Time is asserted as the header's EFF DATE plus the
 * time-of-day column.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Day2Checking.Class;
using Xunit;

namespace Day2Checking.Tests
{
    public class ReportParsingTests
    {
        /// <summary>
        /// Matches the EFF DATE written in every header, read day first; parsed times are this date
        /// plus the time column, or this date alone when the layout has no time.
        /// </summary>
        private static readonly DateTime Eff = new DateTime(2026, 3, 4);
        /// <summary>
        /// xUnit makes a new class instance for each test, so each test gets its own TestEnv.
        /// </summary>
        private readonly TestEnv _env = new TestEnv();

        /// <summary>
        /// A report line with each text starting at its column.
        /// </summary>
        public static string L(params (int column, string text)[] parts)
        {
            var line = new StringBuilder();
            foreach (var (column, text) in parts)
            {
                // Pads with spaces up to the column, then appends. If earlier text already runs
                // past the column, Math.Max keeps the pad at zero, so the text is appended rather
                // than overlapping. For example, L((0, "AB"), (5, "C")) pads 5 - 2 = 3 spaces and
                // gives "AB   C".
                line.Append(' ', Math.Max(0, column - line.Length)).Append(text);
            }
            return line.ToString();
        }

        private static string Text(params string[] lines)
        {
            // Every line, the last included, ends in CRLF, which is the form LoadReport hands back
            // for a saved report.
            return string.Concat(lines.Select(x => x + "\r\n"));
        }

        public static string[] XS0404Layout(string report, params (string id, string oper, string[] fields)[] records)
        {
            // Three header lines come first: a title with the report name and EFF DATE, a branch
            // line and the column headings. The parsers must skip all three.
            var lines = new[] { $"{report}   CUSTOMER CHANGES   EFF DATE 04/03/26   PAGE 1", "BRANCH 0001", L((0, "CUSTOMER ID"), (24, "FIELD")) }.ToList();
            foreach (var (id, oper, fields) in records)
            {
                // Record line columns: customer id at 0, RECORD at 24, action at 75, operator at
                // 102, time at 112 and branch at 121.
                lines.Add(L((0, id), (24, "RECORD"), (75, "CHG"), (102, oper), (112, "09:00:00"), (121, "0001")));
                // Field lines follow their record. A record given an empty array gets none, which
                // lets the tests check that records without detail are dropped.
                lines.AddRange(fields.Select(x => L((24, x), (48, "OLD VALUE"), (75, "NEW VALUE"))));
            }
            lines.Add("END OF REPORT");
            return lines.ToArray();
        }

        public static void ResetReports(DateTime date)
        {
            // Saved reports live under BaseDir/Report/yyyy-MM-dd; the folder is deleted
            // recursively only if it exists.
            string folder = Path.Combine(TestEnv.BaseDir, "Report", date.ToString("yyyy-MM-dd"));
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
        }

        [Fact]
        public void AnalysisAllSQRpt_ParsesEachSavedReportByTheParserRptListNames()
        {
            var date = new DateTime(2026, 3, 4);
            ResetReports(date);
            _env.SaveReport(date, "XS0404", XS0404Layout("XS0404", ("1100001111", "OPER01", new[] { "SHARE GROUP" })));
            _env.SaveReport(date, "XC0713", "XC0713   EFF DATE 04/03/26",
                L((2, "1100008888"), (24, "EXPIRY DATE"), (48, "31/12/26"), (75, "31/12/27"), (102, "OPER10"), (112, "17:00:00"), (121, "0004")));
            // Valid XS0404 text saved under a name the parser list does not hold, so customer
            // 1100009999 must not appear in the results.
            _env.SaveReport(date, "NOT LISTED", XS0404Layout("XS0404", ("1100009999", "OPER01", new[] { "SHARE GROUP" })));

            var changes = _env.Service.AnalysisAllSQRpt(date);

            // Only the two listed reports yield changes, each carrying the SCRN of its own parser.
            Assert.Equal(new[] { "XS0404:1100001111:RLNP", "XC0713:1100008888:CUEX" }, changes.Select(x => $"{x.SourceRpt}:{x.CustomerId}:{x.SCRN}"));
        }

        [Fact]
        public void LoadReport_FindsANameWithASlash_AndThrowsForADateNeverLoaded()
        {
            var date = new DateTime(2026, 3, 6);
            // The slash in the name must survive saving and loading.
            _env.SaveReport(date, "XC0008/3", "ONE LINE");

            Assert.Equal("ONE LINE\r\n", _env.Service.LoadReport("XC0008/3", date));
            // A report that was never saved on a date that has reports returns an empty string
            // instead of throwing.
            Assert.Equal("", _env.Service.LoadReport("XC0122", date));
            // A date with no saved reports at all makes AnalysisAllSQRpt throw, with the date in
            // yyyy-MM-dd form in the message.
            var error = Assert.Throws<Exception>(() => _env.Service.AnalysisAllSQRpt(new DateTime(2001, 1, 1)));
            Assert.Equal("Please load 2001-01-01 report first.", error.Message);
        }

        [Fact]
        public void XC012X_ReadsFixedColumns_SkipsPageHeaders_AndCutsXC0123sOperatorSuffix()
        {
            // Ten header lines (title, bank line, eight blanks) come before the single record, and
            // a TOTAL line comes after it. Record columns: id at 0, name at 21, action at 56,
            // operator at 90, time at 102.
            Func<string, string, string> report = (name, oper) => Text(
                $"{name}   CUSTOMER IDENTITY", "HK BANK   EFF DATE 04/03/26", "", "", "", "", "", "", "", "",
                L((0, "1100001234"), (21, "CHAN TAI MAN"), (56, "CHG"), (90, oper), (102, "10:15:30")),
                "TOTAL 1");

            var xc0122 = _env.Service.AnlXC0122(report("XC0122", "OPER01")).Single();
            // The operator is given as OPER02A. XC0123 must return OPER02, while XC0122 keeps
            // OPER01 unchanged.
            var xc0123 = _env.Service.AnlXC0123(report("XC0123", "OPER02A")).Single();

            Assert.Equal(("1100001234", "CHAN TAI MAN", "CHG", "OPER01", "INDY", "XC0122"),
                (xc0122.CustomerId, xc0122.CustomerName, xc0122.Action, xc0122.OperID, xc0122.SCRN, xc0122.SourceRpt));
            Assert.Equal(Eff.AddHours(10).AddMinutes(15).AddSeconds(30), xc0122.Time);
            Assert.Equal(("OPER02", "FXID"), (xc0123.OperID, xc0123.SCRN));
        }

        [Fact]
        public void XS0404XC0701_KeepsRecordsWithDetail_WithTheScreenOfEachReport()
        {
            // Four parsers read the XS0404 layout, each paired with its report name and the SCRN
            // value it must set.
            foreach (var (parse, report, scrn) in new (Func<string, ICollection<Modification>>, string, string)[] {
                (_env.Service.AnlXS0404, "XS0404", "RLNP"), (_env.Service.AnlXC0701, "XC0701", "MLRP"),
                (_env.Service.AnlXC0318, "XC0318", "CUIP"), (_env.Service.AnlXC0730, "XC0730", "MDRR") })
            {
                var changes = parse(Text(XS0404Layout(report,
                    ("1100001111", "OPER01", new[] { "ADDRESS", "PHONE" }), ("1100002222", "OPER02", new string[0]))));

                // The second record has no field lines, so only the first customer yields a
                // change, holding both field lines in order.
                var change = Assert.Single(changes);
                Assert.Equal(("1100001111", "CHG", "OPER01", "0001", scrn, report),
                    (change.CustomerId, change.Action, change.OperID, change.Branch, change.SCRN, change.SourceRpt));
                Assert.Equal(Eff.AddHours(9), change.Time);
                Assert.Equal(new[] { "ADDRESS:OLD VALUE:NEW VALUE", "PHONE:OLD VALUE:NEW VALUE" }, change.Content.Select(x => $"{x.Field}:{x.OldData}:{x.NewData}"));
            }
        }

        [Fact]
        public void XC0081X_SplitsEachCustomersItemsIntoOneChangePerAction()
        {
            // XC0811 layout: the customer id is written with spaces and must parse to 1100003333.
            // The name sits on the following line. An action at column 37 starts a new change. A
            // line holding only a NEW marker continues the item above it, which gives OldData
            // RETAIL and NewData PREMIER. The operator at 111 appears only on the id line but must
            // be carried to every change of that customer.
            string report = Text("XC0811   CUSTOMER GROUP   EFF DATE 04/03/26", "CUSTOMER ID", "----------",
                L((0, "11 0000 3333"), (37, "ADD"), (44, "GRP"), (52, "GROUP A"), (111, "OPER03")),
                L((0, "CHAN SIU MING"), (37, "CHG"), (44, "SEG"), (48, "OLD"), (52, "RETAIL")),
                L((48, "NEW"), (52, "PREMIER")),
                L((37, "DEL"), (44, "GRP"), (52, "GROUP B")),
                L((0, "11 0000 4444"), (37, "DEL"), (44, "GRP"), (52, "GROUP C"), (111, "OPER04")),
                L((0, "WONG MEI LING"), (37, "ADD"), (44, "GRP"), (52, "GROUP D")),
                "END OF REPORT");

            var changes = _env.Service.AnlXC0811(report);

            Assert.Equal(new[] {
                    "1100003333:CHAN SIU MING:OPER03:ADD:GRP::GROUP A", "1100003333:CHAN SIU MING:OPER03:CHG:SEG:RETAIL:PREMIER",
                    "1100003333:CHAN SIU MING:OPER03:DEL:GRP:GROUP B:",
                    "1100004444:WONG MEI LING:OPER04:DEL:GRP:GROUP C:", "1100004444:WONG MEI LING:OPER04:ADD:GRP::GROUP D" },
                changes.Select(x => $"{x.CustomerId}:{x.CustomerName}:{x.OperID}:{x.Action}:{string.Join(",", x.Content.Select(y => $"{y.Field}:{y.OldData}:{y.NewData}"))}"));
            // This layout has no time column, so Time is the effective date alone.
            Assert.All(changes, x => Assert.Equal(("CCBM", "XC0811", Eff), (x.SCRN, x.SourceRpt, x.Time)));
            // XC0812 shares the layout; only SourceRpt differs.
            Assert.Equal("XC0812", _env.Service.AnlXC0812(report.Replace("XC0811", "XC0812")).First().SourceRpt);
        }

        [Fact]
        public void XC00083_ReadsAccountCustomerAndNameRows_AndDetailLines()
        {
            // Each change starts with an account line: account, action, FUNC, SCRN, time,
            // operator, TX and branch. Below it come the customer id line and the name line, whose
            // leading '*' is kept. Detail lines put the field at 11, the old value at 33 and the
            // new value at 74. The next account line starts a new change.
            string report = Text("XC0008-3   ACCOUNT MAINTENANCE   EFF DATE  04/03/26", "==========",
                L((1, "HKD 012-3-456789-0"), (44, "CHG"), (52, "MNT"), (58, "ACMT"), (64, "11:20:00"), (74, "OPER04"), (84, "T1"), (87, "0001")),
                L((1, "1100005555")),
                L((1, "*CHAN TAI MAN")),
                L((11, "ADDRESS LINE 1"), (33, "1 OLD ROAD"), (74, "2 NEW ROAD")),
                L((1, "12-0000-6666"), (44, "ADD"), (52, "NEW"), (58, "CUMT"), (64, "12:00:00"), (74, "OPER05"), (84, "T2"), (87, "0002")));

            // ToList is needed so the results can be indexed by position.
            var changes = _env.Service.AnlXC00083(report).ToList();

            Assert.Equal(2, changes.Count);
            var first = changes[0];
            // The account number is asserted with its dashes and spaces removed.
            Assert.Equal(("01234567890", "1100005555", "*CHAN TAI MAN", "CHG", "MNT", "ACMT", "OPER04", "T1", "0001", "XC0008-3"),
                (first.AccountNumber, first.CustomerId, first.CustomerName, first.Action, first.FUNC, first.SCRN, first.OperID, first.TX, first.Branch, first.SourceRpt));
            Assert.Equal(Eff.AddHours(11).AddMinutes(20), first.Time);
            Assert.Equal("ADDRESS LINE 1:1 OLD ROAD:2 NEW ROAD", first.Content.Select(x => $"{x.Field}:{x.OldData}:{x.NewData}").Single());
            // The second change has no id or name line; its dashed number at column 1 is asserted
            // as CustomerId with the dashes removed.
            Assert.Equal(("1200006666", "ADD", "CUMT"), (changes[1].CustomerId, changes[1].Action, changes[1].SCRN));
        }

        [Fact]
        public void CR0290_CarriesOperatorTimeAndBranchDown_AndSplitsByAction()
        {
            // CR0290 layout: a name line at column 2 precedes each account line. The second
            // account line has no operator, time or branch, yet the test expects OPER06, 001 and
            // 13:00 carried down from the first. A field with no old value, CARD TYPE, must become
            // a separate ADD change.
            string report = Text("CR0290   CREDIT CARD   EFF DATE 04/03/26", "  SHORT NAME", "  ACCOUNT NUMBER",
                "  CHAN TAI MAN",
                L((2, "012-3-456789-0"), (24, "CREDIT LIMIT"), (48, "1000"), (75, "2000"), (102, "OPER06"), (112, "13:00:00"), (122, "001")),
                L((24, "CARD TYPE"), (75, "GOLD")),
                "  WONG SIU MING",
                L((2, "098-7-654321-0"), (24, "CREDIT LIMIT"), (48, "500"), (75, "800"), (110, "")));

            var changes = _env.Service.AnlCR0290(report);

            Assert.Equal(new[] { "CHAN TAI MAN:01234567890:CHG:CREDIT LIMIT", "CHAN TAI MAN:01234567890:ADD:CARD TYPE", "WONG SIU MING:09876543210:CHG:CREDIT LIMIT" },
                changes.Select(x => $"{x.ShortName}:{x.AccountNumber}:{x.Action}:{string.Join(",", x.Content.Select(y => y.Field))}"));
            Assert.All(changes, x => Assert.Equal(("OPER06", "001", Eff.AddHours(13), "CR0290"), (x.OperID, x.Branch, x.Time, x.SourceRpt)));
        }

        [Fact]
        public void XC0702_SplitsACustomersItemsByAddAndChange()
        {
            // The column heading line sits among the data and must be skipped. RELATION has old
            // and new values, so it becomes CHG. LINKED ACCT has only a new value, so it becomes
            // ADD, and the two end up in separate changes.
            string report = Text("XC0702   RELATED CUSTOMERS   EFF DATE 04/03/26", L((0, "CUSTOMER ID"), (24, "FIELD"), (48, "OLD")),
                L((0, "1100007777"), (24, "RELATION"), (48, "SPOUSE"), (75, "CHILD"), (102, "OPER07"), (112, "14:00:00"), (121, "0003")),
                L((24, "LINKED ACCT"), (75, "0123456789")),
                "END OF REPORT");

            var changes = _env.Service.AnlXC0702(report);

            Assert.Equal(new[] { "CHG:RELATION:SPOUSE:CHILD", "ADD:LINKED ACCT::0123456789" },
                changes.Select(x => $"{x.Action}:{string.Join(",", x.Content.Select(y => $"{y.Field}:{y.OldData}:{y.NewData}"))}"));
            Assert.All(changes, x => Assert.Equal(("1100007777", "OPER07", "0003", Eff.AddHours(14), "MDRR"), (x.CustomerId, x.OperID, x.Branch, x.Time, x.SCRN)));
        }

        [Fact]
        public void XS0031B_ReadsBothLineLayouts_AndPutsDeletionsOnRMHD()
        {
            // The account line puts the account at 1 and the name at 16, and the ACT/FLD/BR
            // heading line must be skipped. The two detail layouts differ: the ADD line puts text
            // at 51 and the operator at 101, the DEL line puts text at 50 and the operator at 97.
            // Times carry hours and minutes only.
            string report = Text("XS0031B   STOP PAYMENT   EFF DATE 04/03/26",
                L((1, "012-3-456789-0"), (16, "CHAN TAI MAN")),
                L((16, "ACT"), (21, "FLD"), (126, "BR")),
                L((16, "ADD"), (21, "HLD"), (51, "HOLD FOR REVIEW"), (101, "OPER08"), (120, "15:00"), (126, "001")),
                L((16, "DEL"), (21, "HLD"), (50, "OLD HOLD REMOVED"), (97, "OPER09"), (120, "16:30"), (126, "002")));

            var changes = _env.Service.AnlXS0031B(report);

            // ADD gives SCRN PLHD with the text as NewData; DEL gives RMHD with the text as
            // OldData.
            Assert.Equal(new[] { "ADD:PLHD:OPER08:15:00::HOLD FOR REVIEW", "DEL:RMHD:OPER09:16:30:OLD HOLD REMOVED:" },
                changes.Select(x => $"{x.Action}:{x.SCRN}:{x.OperID}:{x.Time:HH:mm}:{x.Content.Single().OldData}:{x.Content.Single().NewData}"));
            Assert.All(changes, x => Assert.Equal(("01234567890", "CHAN TAI MAN", "XS0031B"), (x.AccountNumber, x.CustomerName, x.SourceRpt)));
        }

        [Fact]
        public void XC0713_KeepsACustomersItemsInOneChangeOnCUEX()
        {
            string report = Text("XC0713   EXTENSION   EFF DATE 04/03/26",
                L((2, "1100008888"), (24, "EXPIRY DATE"), (48, "31/12/26"), (75, "31/12/27"), (102, "OPER10"), (112, "17:00:00"), (121, "0004")),
                L((24, "AUTH LEVEL"), (75, "2")));

            // Unlike XC0702, both items stay in one change, and each Content item carries its own
            // Action: CHG when an old value is present, ADD otherwise.
            var change = Assert.Single(_env.Service.AnlXC0713(report));

            Assert.Equal(("1100008888", "OPER10", "0004", "CUEX", "XC0713", Eff.AddHours(17)), (change.CustomerId, change.OperID, change.Branch, change.SCRN, change.SourceRpt, change.Time));
            Assert.Equal(new[] { "CHG:EXPIRY DATE", "ADD:AUTH LEVEL" }, change.Content.Select(x => $"{x.Action}:{x.Field}"));
        }

        [Fact]
        public void Requests_AreCheckedAgainstTheDaysChanges()
        {
            var date = new DateTime(2026, 3, 7);
            ResetReports(date);
            // Positional inserts link request type ADDR to a SCRN and a field; the second row
            // covers ADDRESS changes on MLRP.
            _env.Exec("insert into Request_Mapping values (@p0, @p1, @p2)", "ADDR", "RLNP", "SHARE GROUP");
            _env.Exec("insert into Request_Mapping values (@p0, @p1, @p2)", "ADDR", "MLRP", "ADDRESS");
            _env.SaveReport(date, "XC0701", XS0404Layout("XC0701",
                ("1100001111", "OPER01", new[] { "ADDRESS" }), ("1100003333", "OPER01", new[] { "ADDRESS" }),
                ("1100001111", "OPER01", new[] { "PHONE" }), ("1100004444", "OPER99", new[] { "PHONE" })));
            var requests = new[] {
                new ManualRequest { CustomID = "1100001111", RequestType = "ADDR", Operator = "OPER01" },
                new ManualRequest { CustomID = "1100009999", RequestType = "ADDR", Operator = "OPER01" } };

            var changes = _env.Service.AnalysisAllSQRpt(date);

            // Only the request for 1100009999 has no matching change; the ADDR request for
            // 1100001111 is met by its ADDRESS change.
            Assert.Equal(new[] { "1100009999" }, _env.Service.FindMissRequest(requests, changes).Select(x => x.CustomID));
            // Changes no request covers: 1100003333's ADDRESS (no request for that customer) and
            // 1100001111's PHONE (not mapped to ADDR). The OPER99 change is not among them.
            Assert.Equal(new[] { "1100003333:ADDRESS", "1100001111:PHONE" },
                _env.Service.FindOverChange(requests, changes).Select(x => $"{x.CustomerId}:{x.Content.Single().Field}"));
        }
    }
}
