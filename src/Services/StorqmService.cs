/*
 * Turns daily change reports, saved as plain text files in one folder per date, into Modification
 * records and checks them against manual requests and the DE customer and account lists.
 * SaveReport writes a report's text under Report/yyyy-MM-dd. AnalysisAllSQRpt reads the rpt_list
 * table, loads each listed report with LoadReport, and calls the public parser whose name the
 * table stores. It caches the combined list per date. Each parser splits the text into CRLF lines
 * and reads fixed-width columns into one record per customer or account, each holding field-level
 * ModifyItems. GenerateReport counts a team's changes and the exceptions among them, and
 * GeneratePDFRpt renders the result through an Excel template to a PDF.
 */
using CR.Core;
using CR.DataService.Interface;
using CR.Utils;
using Day2Checking.Class;
using Exceptionless;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web;

namespace Day2Checking.Services
{
    /// <summary>
    /// Parse state is held only in locals of each method. The request mapping, the user list and
    /// each date's change list are shared through the injected ICacheManager under fixed keys.
    /// </summary>
    public class StorqmService
    {
        #region Instance
        private IDBHelper _db;
        private ICacheManager _cache;
        private ILogger _log;
        private DERptService _de;
        /// <summary>
        /// AnlXC00083 reads a first column that starts with one of these two-digit prefixes as a
        /// customer ID. Any other first column that does not start with "*" is read as an account
        /// number.
        /// </summary>
        private string[] custIdPreFix = { "11", "12", "13", "14", "15" };

        public StorqmService(IDBHelper db, ICacheManager cache, ILogger log,DERptService de)
        {
            this._db = db;
            this._cache = cache;
            this._de = de;
            this._log = log;
        }
        #endregion



        #region 解析SQ日常报告
        public string LoadReport(string reportName, DateTime dataTime)
        {
            // Same folder layout as SaveReport: one subfolder per date under the application base
            // directory, e.g. Report/2024-03-05.
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Report", dataTime.ToString("yyyy-MM-dd"));
            if (Directory.Exists(path))
            {
                // Slashes become underscores, matching the name SaveReport writes, so "XC0008/3"
                // is looked up as XC0008_3.txt.
                string fileName = Path.Combine(path, $"{reportName.Replace("/", "_")}.txt");
                if (File.Exists(fileName))
                {
                    return File.ReadAllText(fileName);
                }
                else
                {
                    // A listed report that was not saved for this date gives an empty string,
                    // which AnalysisAllSQRpt skips. A missing date folder instead throws below, so
                    // a whole date with nothing saved fails the analysis.
                    return string.Empty;
                }
            }
            else
            {
                string tipsDate = dataTime == DateTime.Today ? "today" : dataTime.ToString("yyyy-MM-dd");
                throw new Exception($"Please load {tipsDate} report first.");
            }
        }

        private MatchCollection SplitLine(string log)
        {
            // Each match is one line including its trailing "\r\n", so the parsers Trim every
            // captured column. A last line without CRLF is not returned, and text that uses bare
            // "\n" line ends yields no lines at all, because "." does not cross "\n".
            Regex r = new Regex(@".*?\r\n");
            return r.Matches(log);
        }

        /// <summary>
        /// The second column names a public method of this class. AnalysisAllSQRpt looks that
        /// method up by name through reflection. A null table gives an empty list.
        /// </summary>
        public ICollection<SQReport> LoadMethods()
        {
            List<SQReport> reportList = new List<SQReport>();
            var data = _db.GetTable("select RptName,RptAnalystMethod from rpt_list");
            if (data != null)
            {
                foreach (DataRow row in data.Rows)
                {
                    SQReport report = new SQReport();
                    report.ReportName = row[0].ToString();
                    report.AnalysisMethod = row[1].ToString();
                    reportList.Add(report);
                }
            }
            return reportList;
        }
        #endregion

        #region 客户组修改文件解析（XC0122与XC0123）

        /// <summary>
        /// 解析客户组报告（XC0122/XC0123）
        /// </summary>
        /// <param name="hlog"></param>
        /// <param name="file"></param>
        /// <returns></returns>
        private ICollection<Modification> XC012X(string hlog, string file)
        {

            // The whole report is HTML-decoded before it is split. The other parsers decode line
            // by line.
            hlog = HttpUtility.HtmlDecode(hlog);
            var mathList = SplitLine(hlog);
            int rowCount = mathList.Count;
            List<Modification> modList = new List<Modification>();
            Modification mod = null;
            // Yesterday is the fallback date, used only when the report has fewer than two lines.
            DateTime efffDate = DateTime.Now.AddDays(-1);
            if (rowCount > 1)
            {
                // The effective date is read from the second line: the text after "EFF DATE "
                // (IndexOf plus its 9 characters) must trim to exactly a dd/MM/yy date, e.g.
                // "05/03/24" gives 5 March 2024, or ParseExact throws.
                var effline = mathList[1].Value;
                int effIdx = effline.IndexOf("EFF DATE");
                effline = effline.Substring(effIdx + 9).Trim();
                efffDate = DateTime.ParseExact(effline, "dd/MM/yy", System.Globalization.CultureInfo.CurrentCulture);
            }
            for (int i = 0; i < rowCount; i++)
            {
                // A line starting with the report code is a page header. Adding 9 here plus the
                // loop's own increment skips that line and the nine after it.
                if (mathList[i].Value.StartsWith(file))
                {
                    i = i + 9;
                    continue;
                }
                var lineStr = mathList[i].Value;
                // Only lines of at least 110 characters, CRLF included, are data rows. That length
                // keeps the last Substring (102, 8) in range. Columns: 0–20 ID, 21–55 name, 56–58
                // action, 90–101 operator, 102–109 time.
                if (lineStr.Length >= 110)
                {
                    mod = new Modification();
                    mod.CustomerId = lineStr.Substring(0, 21).Trim();
                    mod.CustomerName = lineStr.Substring(21, 35).Trim();
                    mod.Action = lineStr.Substring(56, 3).Trim();
                    mod.OperID = lineStr.Substring(90, 12).Trim();
                    /*XC0123中operid有一个a后缀*/
                    if (file.Equals("XC0123"))
                    {
                        // The last character of the trimmed operator column is dropped for XC0123.
                        mod.OperID = mod.OperID.Substring(0, mod.OperID.Length - 1);
                    }
                    var tstr = lineStr.Substring(102, 8);
                    // The time-of-day column is joined to the effective date, e.g. 2024-03-05 and
                    // "14:23:10" give 2024-03-05 14:23:10.
                    mod.Time = Convert.ToDateTime($"{efffDate.ToString("yyyy-MM-dd")} {tstr}");
                    mod.SourceRpt = file;
                    // SCRN is the screen code that FindMissRequest and FindOverChange use to look
                    // up the request mapping.
                    switch (file)
                    {
                        case "XC0122": mod.SCRN = "INDY";break;
                        case "XC0123": mod.SCRN = "FXID";break;
                    }
                    modList.Add(mod);
                }
            }
            return modList;
        }
        #endregion

        #region 银关账户修改文件解析（XS0404/XC0701）

        /// <summary>
        /// Shared by XS0404, XC0701, XC0318 and XC0730. Each change is a header line holding ID,
        /// operator, time and branch, followed by continuation lines that each hold one changed
        /// field.
        /// </summary>
        private ICollection<Modification> XS0404XC0701(string log,string reportName)
        {
            try
            {
                // A line starting with any of these prefixes is skipped, and the report code
                // itself marks page headers. The EFF DATE check below runs before this skip, so a
                // skipped header still sets the date.
                string[] ignore = {
                "RETENTION",
                "BRANCH",
                reportName,
                "END OF REPORT"
            };
                var mathList = SplitLine(log);
                // Header layout: fixed columns of 24, 24, 27, 27, 10, 9 and 4 characters, so a
                // header is at least 125 characters long. It is tried before pattern2, so any line
                // that long counts as a header.
                var pattern1 = new Regex(@"(^.{24})(.{24})(.{27})(.{27})(.{10})(.{9})(.{4})");
                // Continuation layout: two 24-character columns, then up to 27 and up to 27 more
                // characters to the line end. A line longer than 102 characters before its break
                // does not match.
                var pattern2 = new Regex(@"(^.{24})(.{24})(.{0,27})(.{0,27}$)");
                Modification mod = null;
                DateTime effDate = default;
                List<Modification> modList = new List<Modification>();
                // A record is kept only if at least one item was added to it. At every call the
                // argument is the current mod, so the SCRN and SourceRpt set on mod land on the
                // saved object. A report name outside the switch leaves SCRN unset.
                Action<Modification> saveMod = (x) =>
                {
                    if (x != null && x.Content.Count > 0)
                    {
                        mod.SourceRpt = reportName;
                        switch (reportName)
                        {
                            case "XS0404":mod.SCRN = "RLNP";break;
                            case "XC0701": mod.SCRN = "MLRP"; break;
                            case "XC0318": mod.SCRN = "CUIP"; break;
                            case "XC0730": mod.SCRN = "MDRR"; break;
                                
                        }
                        modList.Add(x);
                    }
                };
                foreach (Match row in mathList)
                {
                    var lineStr = HttpUtility.HtmlDecode(row.Value);
                    if (lineStr.Contains("EFF DATE"))
                    {
                        // The lookbehind takes the text right after "EFF DATE " up to the next
                        // whitespace, i.e. the date token alone.
                        string efStr = Regex.Match(lineStr, @"(?<=EFF DATE ).*?(?=\s+)").Value;
                        effDate = DateTime.ParseExact(efStr, "dd/MM/yy", System.Globalization.CultureInfo.CurrentCulture);
                    }
                    bool checkIgnore = ignore.Any(x => lineStr.StartsWith(x));
                    if (checkIgnore) continue;
                    if (pattern1.IsMatch(lineStr))
                    {
                        Match match = pattern1.Match(lineStr);
                        var cusid = match.Groups[1].Value.Trim();
                        // The column heading row, and any header-shaped line whose first column is
                        // blank, is dropped whole. It is neither a new record nor an item.
                        if (cusid.StartsWith("CUSTOMER ID") || string.IsNullOrWhiteSpace(match.Groups[1].Value)) continue;
                        // The previous customer's record is saved before a new header replaces it.
                        saveMod(mod);
                        mod = new Modification();
                        mod.CustomerId = match.Groups[1].Value.Trim();
                        mod.Action = match.Groups[4].Value.Trim();
                        mod.OperID = match.Groups[5].Value.Trim();
                        // The closing Trim covers a blank time column: "2024-03-05" alone converts
                        // to midnight. Before any EFF DATE line, effDate is DateTime's default,
                        // year 1.
                        mod.Time = Convert.ToDateTime($"{effDate.ToString("yyyy-MM-dd")} {match.Groups[6].Value.Trim()}".Trim());
                        mod.Branch = match.Groups[7].Value.Trim();
                    }
                    else if (pattern2.IsMatch(lineStr) && mod != null)
                    {
                        var match2 = pattern2.Match(lineStr);
                        ModifyItem item = new ModifyItem();
                        item.Field = match2.Groups[2].Value.Trim();
                        item.OldData = match2.Groups[3].Value.Trim();
                        item.NewData = match2.Groups[4].Value.Trim();
                        mod.Content.Add(item);
                    }
                }
                saveMod(mod);
                return modList;
            }
            catch (Exception ex)
            {
                // The error is sent to Exceptionless and rethrown unchanged, so the caller still
                // receives it.
                ex.ToExceptionless().Submit();
                throw;
            }
        }

        #endregion

        #region 客户资料修改文件解析（XC0081x）
        /// <summary>
        /// Serves XC0811 and XC0812. A customer block begins with an ID line, may carry a name
        /// line, and lists items whose OLD and NEW values can sit on separate lines.
        /// </summary>
        private ICollection<Modification> XC0081X(string log, string reportName)
        {
            try
            {
                string[] ignore = {
                "RETENTION",
                "CUSTOMER",
                reportName,
                "END OF REPORT",
                "--"
            };
                var mathList = SplitLine(log);
                // Every group may be empty, so every line that is not skipped matches. The code
                // below branches on which columns are blank: 37 name/ID, 7 action, 4 field, 4
                // OLD/NEW label, 59 value, 12 operator, 8 more.
                var pattern1 = new Regex(@"(^.{0,37})(.{0,7})(.{0,4})(.{0,4})(.{0,59})(.{0,12})(.{0,8})");
                Modification mod = null;
                DateTime effDate = default;
                List<Modification> modList = new List<Modification>();
                ModifyItem item = null;
                // Splits one customer's items by item Action into separate records, all with SCRN
                // "CCBM". Items ADD, ADD, DEL give two records. A customer with no items yields
                // nothing, and mod is cleared afterwards.
                Action<Modification> saveMod = (x) =>
                {
                    if (x != null)
                    {
                        var subGroup = x.Content.GroupBy(y => y.Action).Select(y => new Modification { CustomerId = x.CustomerId, CustomerName =x.CustomerName, Action = y.Key, OperID = x.OperID, Content = y.ToList(), SCRN = "CCBM", Time = x.Time, SourceRpt = reportName });
                        modList.AddRange(subGroup);
                        mod = null;
                    }
                };

                // The pending item is attached and cleared only when there is a record to receive
                // it. With no record it stays pending.
                Action<ModifyItem, Modification> saveItem = (i, mo) =>
                 {
                     if (i != null)
                     {
                         if (mo?.Content != null)
                         {
                             mo.Content.Add(i);
                             item = null;
                         }
                     }
                 };
                foreach (Match row in mathList)
                {
                    var lineStr = HttpUtility.HtmlDecode(row.Value);
                    if (lineStr.Contains("EFF DATE"))
                    {
                        var efStr = Regex.Match(lineStr, @"(?<=EFF DATE ).*?(?=\s+)").Value;
                        effDate = DateTime.ParseExact(efStr, "dd/MM/yy", System.Globalization.CultureInfo.CurrentCulture);
                    }
                    bool checkIgnore = ignore.Any(x => lineStr.StartsWith(x));
                    if (checkIgnore) continue;
                    if (pattern1.IsMatch(lineStr))
                    {
                        var match = pattern1.Match(lineStr);
                        // Spaces are removed from the customer ID, so an ID printed with
                        // separators compares as one string. The pending item is attached to its
                        // own customer before that customer's record is saved.
                        if (Regex.IsMatch(match.Groups[1].Value.Trim() , @"^\d{2}"))
                        {
                            saveItem(item, mod);
                            saveMod(mod);
                            mod = new Modification();
                            mod.CustomerId = match.Groups[1].Value.Trim().Replace(" ", "");
                        }
                        // Lines before the first customer ID line are ignored.
                        if (mod == null) continue;
                        // A non-blank first column that does not start with two digits is the
                        // customer name. It may follow the ID line, and the last such line wins.
                        var custname = match.Groups[1].Value.Trim();
                        if (!Regex.IsMatch(custname, @"^\d{2}") && !string.IsNullOrWhiteSpace(custname))
                        {
                            mod.CustomerName = match.Groups[1].Value.Trim();
                        }
                        // A non-blank action column closes the pending item and opens a new one.
                        // Lines with a blank action column only add values to the open item.
                        var actionType = match.Groups[2].Value.Trim();
                        if (!string.IsNullOrWhiteSpace(actionType))
                        {
                            saveItem(item, mod);
                            item = new ModifyItem();
                            item.Action = actionType;
                            item.Field = match.Groups[3].Value.Trim();
                        }
                        if (item != null)
                        {
                            // actionType is from the current line only. An ADD or DEL line fills
                            // its value at once, while a CHG item takes OLD from one line and NEW
                            // from a later line whose label column says NEW.
                            var oldOrNew = match.Groups[4].Value.Trim();
                            if (oldOrNew == "OLD" || actionType == "DEL") item.OldData = match.Groups[5].Value.Trim();
                            if (oldOrNew == "NEW" || actionType == "ADD") item.NewData = match.Groups[5].Value.Trim();
                        }
                        // The operator is taken from whichever line shows it, and the last
                        // non-blank one wins.
                        var opid = match.Groups[6].Value.Trim();
                        if (!string.IsNullOrWhiteSpace(opid))
                        {
                            mod.OperID = opid;
                        }
                        // This report gives no time of day, so the record's time is the effective
                        // date at midnight.
                        mod.Time = effDate;
                    }
                }
                // Flushes the last pending item and the last customer, which the loop never
                // closes.
                saveItem(item, mod);
                saveMod(mod);
                return modList;
            }
            catch (Exception ex)
            {
                ex.ToExceptionless().Submit();
                throw;
            }
        }
        #endregion

        #region 账户资料修改文件解析（XC00083）
        /// <summary>
        /// Public so that rpt_list can name it. A non-blank action column starts a record. Other
        /// lines of the same shape fill that record's name, customer ID or account number, and
        /// indented lines add field changes.
        /// </summary>
        public ICollection<Modification> AnlXC00083(string hlog)
        {
            // The lookbehind pins the match to start at the second character, and that character
            // must not be a space. Lines indented further fall through to pattern2.
            var pattern1 = new Regex(@"((?<=^\s)\S.{0,42})(.{0,8})(.{0,6})(.{0,6})(.{0,10})(.{0,10})(.{0,3})(.+$)");
            // Item lines start with 11 spaces: a 22-character field name, up to 41 characters of
            // old value, and the rest as new value.
            var pattern2 = new Regex(@"((?<=^\s{11}).{22})(.{0,41})(.+$)");
            var mathList = SplitLine(hlog);
            List<Modification> modList = new List<Modification>();
            DateTime effDate = DateTime.Now;
            Modification mod = null;
            // Tests the captured mod, not the argument. A record is kept even when it has no
            // items.
            Action<Modification> saveMod = (x) =>
            {
                if (mod != null)
                {
                    mod.SourceRpt = "XC0008-3";
                    modList.Add(mod);
                }
            };
            foreach (Match row in mathList)
            {
                var lineStr = HttpUtility.HtmlDecode(row.Value);
                if (lineStr.Contains("EFF DATE"))
                {
                    // This report puts two spaces between the label and the date.
                    var efStr = Regex.Match(lineStr, @"(?<=EFF DATE  ).*?(?=\s+)").Value;
                    effDate = DateTime.ParseExact(efStr, "dd/MM/yy", System.Globalization.CultureInfo.CurrentCulture);
                }
                // Blank lines and "====" rule lines are skipped.
                if (string.IsNullOrWhiteSpace(lineStr) || lineStr.Contains("====")) continue;
                if (pattern1.IsMatch(lineStr))
                {
                    Match match = pattern1.Match(lineStr);
                    /*出现Action的时候就保存前一条*/
                    if (!string.IsNullOrWhiteSpace(match.Groups[2].Value))
                    {
                        saveMod(mod);
                        mod = new Modification();
                    }
                    /*第一个字段比较特殊取客户名字，或者是客户号码或账户*/
                    if (match.Groups[1].Value.StartsWith("*"))
                    {
                        mod.CustomerName = match.Groups[1].Value.Trim();
                    }
                    else if (custIdPreFix.Any(x => match.Groups[1].Value.StartsWith(x)))
                    {
                        mod.CustomerId = Regex.Replace(match.Groups[1].Value.Trim(), @"[\s-]", "");
                    }
                    else
                    {
                        mod.AccountNumber = Regex.Replace(match.Groups[1].Value.Trim(), @"\D{3}\s", "");
                        mod.AccountNumber = Regex.Replace(mod.AccountNumber, @"[\s-]", "");
                    }
                    /*依次取出action，func，screen，time，opributor，tx，branchcode*/
                    if (!string.IsNullOrWhiteSpace(match.Groups[2].Value))
                    {
                        mod.Action = match.Groups[2].Value.Trim();
                    }
                    if (!string.IsNullOrWhiteSpace(match.Groups[3].Value))
                    {
                        mod.FUNC = match.Groups[3].Value.Trim();
                    }
                    if (!string.IsNullOrWhiteSpace(match.Groups[4].Value))
                    {
                        mod.SCRN = match.Groups[4].Value.Trim();
                    }
                    if (!string.IsNullOrWhiteSpace(match.Groups[5].Value))
                    {
                        mod.Time = Convert.ToDateTime($"{effDate.ToString("yyyy-MM-dd")} {match.Groups[5].Value.Trim()}");
                    }
                    if (!string.IsNullOrWhiteSpace(match.Groups[6].Value))
                    {
                        mod.OperID = match.Groups[6].Value.Trim();
                    }
                    if (!string.IsNullOrWhiteSpace(match.Groups[7].Value))
                    {
                        mod.TX = match.Groups[7].Value.Trim();
                    }
                    if (!string.IsNullOrWhiteSpace(match.Groups[8].Value))
                    {
                        mod.Branch = match.Groups[8].Value.Trim();
                    }
                }
                else if (pattern2.IsMatch(lineStr))
                {
                    Match match2 = pattern2.Match(lineStr);
                    ModifyItem item = new ModifyItem();
                    item.Field = match2.Groups[1].Value.Trim();
                    item.OldData = match2.Groups[2].Value.Trim();
                    item.NewData = match2.Groups[3].Value.Trim();
                    // An item is always added to the most recently started record.
                    mod.Content.Add(item);
                }
            }
            saveMod(mod);
            return modList;
        }
        #endregion

        #region 信用卡扣账报告解析（CR0290）
        /// <summary>
        /// Groups credit card account changes under short-name lines. Each item carries its own
        /// operator, time and branch, and it sets no SCRN.
        /// </summary>
        public ICollection<Modification> AnlCR0290(string log)
        {
            try
            {
                var mathList = SplitLine(log);
                List<Modification> modList = new List<Modification>();
                // Operator, time and branch carry forward from the last line that showed them,
                // even across accounts, because continuation lines leave those columns blank.
                string lastOperator = "";
                string lastTime = "";
                string lastBranch = "";
                var pattern1 = new Regex(@"(^.{24})(.{24})(.{27})(.{0,27})(.{0,10})(.{0,10})(.{0,3})");
                Modification mod = null;
                DateTime effDate = default;
                // Splits an account's items into one record per distinct operator, action, time
                // and branch. An account with no items yields nothing.
                Action<Modification> saveMod = (x) =>
                {
                    if (x != null)
                    {
                        var rptGroup = x.Content.GroupBy(y => new { y.Operator, y.Action, y.Time, y.Branch }).Select(y => new Modification { ShortName = x.ShortName, AccountNumber = x.AccountNumber, OperID = y.Key.Operator, Time = y.Key.Time, Branch = y.Key.Branch, Action = y.Key.Action, Content = y.ToList(), SourceRpt = "CR0290" });
                        modList.AddRange(rptGroup);
                    }
                };
                foreach (Match row in mathList)
                {
                    var lineStr = HttpUtility.HtmlDecode(row.Value);
                    if (lineStr.Contains("EFF DATE"))
                    {
                        var efStr = Regex.Match(lineStr, @"(?<=EFF DATE ).*?(?=\s+)").Value;
                        effDate = DateTime.ParseExact(efStr, "dd/MM/yy", System.Globalization.CultureInfo.CurrentCulture);
                    }
                    // Skips blank lines, lines starting with a non-space character (page headers),
                    // and the indented column headings.
                    if (string.IsNullOrWhiteSpace(lineStr) || Regex.IsMatch(lineStr, @"^\S+|^\s{2}(SHORT NAME|ACCOUNT NUMBER)")) continue;
                    // A line shorter than 100 characters and indented 2 to 10 spaces is a
                    // short-name line, which starts a new account record.
                    if (lineStr.Length < 100 && Regex.IsMatch(lineStr, @"^\s{2,10}\S"))
                    {
                        saveMod(mod);
                        mod = new Modification();
                        mod.ShortName = lineStr.Trim();
                    }
                    else if (pattern1.IsMatch(lineStr))
                    {
                        Match match = pattern1.Match(lineStr);
                        // The account number is set only from lines that show it. Later lines of
                        // the same account leave it as set.
                        if (!string.IsNullOrWhiteSpace(match.Groups[1].Value) && mod != null)
                        {
                            mod.AccountNumber = match.Groups[1].Value.Trim().Replace("-", "");
                        }
                        var item = new ModifyItem { Field = match.Groups[2].Value.Trim(), OldData = match.Groups[3].Value.Trim(), NewData = match.Groups[4].Value.Trim() };
                        // A blank old value marks the item ADD, otherwise CHG.
                        item.Action = string.IsNullOrWhiteSpace(item.OldData) ? "ADD" : "CHG";

                        lastOperator = string.IsNullOrWhiteSpace(match.Groups[5].Value) ? lastOperator : match.Groups[5].Value.Trim();
                        lastTime = string.IsNullOrWhiteSpace(match.Groups[6].Value) ? lastTime : match.Groups[6].Value.Trim();
                        lastBranch = string.IsNullOrWhiteSpace(match.Groups[7].Value) ? lastBranch : match.Groups[7].Value.Trim();

                        item.Operator = lastOperator;
                        // With no time seen yet, only the date is converted, giving midnight.
                        item.Time = Convert.ToDateTime($"{effDate.ToString("yyyy-MM-dd")} {lastTime}");
                        item.Branch = lastBranch;
                        mod.Content.Add(item);
                    }
                }
                /*跑完一波数据会有最后一个mod没有保存*/
                saveMod(mod);
                return modList;
            }
            catch (Exception ex)
            {
                ex.ToExceptionless().Submit();
                throw;
            }
        }
        #endregion

        #region 关联客户共享组修改文件解析（XS0404）
        /// <summary>
        /// Parsed by the shared fixed-width parser, with SCRN "RLNP".
        /// </summary>
        public ICollection<Modification> AnlXS0404(string log)
        {
            return XS0404XC0701(log, "XS0404");
        }
        #endregion

        #region 邮寄地址修改文件解析（XC0701）
        /// <summary>
        /// Parsed by the shared fixed-width parser, with SCRN "MLRP".
        /// </summary>
        public ICollection<Modification> AnlXC0701(string log)
        {
            return XS0404XC0701(log, "XC0701");
        }
        #endregion

        #region 关联客户/账户修改文件解析（XC0702）
        /// <summary>
        /// Like the shared fixed-width parser, except that the header line is also an item and
        /// records are split by item action.
        /// </summary>
        public ICollection<Modification> AnlXC0702(string log)
        {
            try
            {
                string[] ignore = {
                "RETENTION",
                "BRANCH",
                "XC0702",
                "END OF REPORT"
            };
                var mathList = SplitLine(log);
                var pattern1 = new Regex(@"(^.{24})(.{24})(.{0,27})(.{0,27})(.{0,10})(.{0,9})(.{0,4})");
                Modification mod = null;
                DateTime effDate = default;
                List<Modification> modList = new List<Modification>();
                // One record per distinct item action, each with SCRN "MDRR" and the header's ID,
                // operator, time and branch.
                Action<Modification> saveMod = (x) =>
                {
                    if (x != null)
                    {
                        var subGroup = x.Content.GroupBy(y => y.Action).Select(y => new Modification {CustomerId = x.CustomerId,OperID = x.OperID,Time=x.Time,Branch=x.Branch,Action = y.Key,SourceRpt="XC0702",SCRN = "MDRR", Content = y.ToList() });
                        modList.AddRange(subGroup);
                    }
                };
                foreach (Match row in mathList)
                {
                    var lineStr = HttpUtility.HtmlDecode(row.Value);
                    if (lineStr.Contains("EFF DATE"))
                    {
                        var efStr = Regex.Match(lineStr, @"(?<=EFF DATE ).*?(?=\s+)").Value;
                        effDate = DateTime.ParseExact(efStr, "dd/MM/yy", System.Globalization.CultureInfo.CurrentCulture);
                    }
                    bool checkIgnore = ignore.Any(x => lineStr.StartsWith(x));
                    if (checkIgnore) continue;
                    if (pattern1.IsMatch(lineStr))
                    {
                        Match match = pattern1.Match(lineStr);
                        if (match.Groups[1].Value.Trim().StartsWith("CUSTOMER ID")) continue;
                        // Lines with both the ID and field columns blank carry nothing and are
                        // skipped.
                        if (string.IsNullOrWhiteSpace(match.Groups[1].Value) && string.IsNullOrWhiteSpace(match.Groups[2].Value)) continue;
                        // A non-blank ID column starts a record whose operator, time and branch
                        // come from the same line. Lines with a blank ID add items to it.
                        if (!string.IsNullOrWhiteSpace(match.Groups[1].Value))
                        {
                            saveMod(mod);
                            mod = new Modification();
                            mod.CustomerId = match.Groups[1].Value.Trim();
                            mod.OperID = match.Groups[5].Value.Trim();
                            mod.Time = Convert.ToDateTime($"{effDate.ToString("yyyy-MM-dd")} {match.Groups[6].Value.Trim()}".Trim());
                            mod.Branch = match.Groups[7].Value.Trim();
                        }
                        if (mod == null) continue;
                        ModifyItem item = new ModifyItem{
                            Field = match.Groups[2].Value.Trim(),
                            OldData = match.Groups[3].Value.Trim(),
                            NewData = match.Groups[4].Value.Trim()
                        };
                        // A blank old value marks the item ADD, otherwise CHG.
                        item.Action = string.IsNullOrWhiteSpace(item.OldData) ? "ADD" : "CHG";
                        mod.Content.Add(item);
                    }
                }
                saveMod(mod);
                return modList;
            }
            catch (Exception ex)
            {
                ex.ToExceptionless().Submit();
                throw;
            }
        }
        #endregion

        #region 账户止付报告解析（XS0031B）
        /// <summary>
        /// Each account line (number plus name) opens a record. Indented lines below it list holds
        /// added or deleted, in one of two column layouts.
        /// </summary>
        public ICollection<Modification> AnlXS0031B(string log)
        {
            try
            {
                var mathList = SplitLine(log);
                // After one leading character, an account number shaped like 012-3-456789-0 is
                // read and stored without hyphens (01234567890). The rest of the line is the
                // customer name.
                var pattern1 = new Regex(@"(?<=^.)(\d{3}-\d{1}-\d{6}-\d)(.+$)");
                // Both detail layouts start after 16 spaces. This one uses widths 5, 3, 27, 42, 8,
                // 9, 10, 6 and the rest, so its operator, time and branch are groups 6, 8 and 9.
                var pattern2 = new Regex(@"(?<=^\s{16})(.{5})(.{3})(.{27})(.{42})(.{8})(.{9})(.{10})(.{6})(.+$)");
                // The alternative layout uses widths 5, 3, 26, 41, 6, 9, 9, 5, 6 and the rest,
                // putting operator, time and branch in groups 6, 9 and 10.
                var pattern3 = new Regex(@"(?<=^\s{16})(.{5})(.{3})(.{26})(.{41})(.{6})(.{9})(.{9})(.{5})(.{6})(.+$)");
                Modification mod = null;
                DateTime effDate = default;
                List<Modification> modList = new List<Modification>();
                Action<Modification> saveMod = (x) =>
                {
                    if (x != null)
                    {
                        // Items are split by operator, time and action. DEL records get SCRN
                        // "RMHD" and all others "PLHD".
                        var modGroup = x.Content.GroupBy(y => new { y.Operator, y.Time, y.Action }).Select(y => new Modification { AccountNumber = x.AccountNumber, CustomerName = x.CustomerName,Action = y.Key.Action,SCRN = y.Key.Action == "DEL" ? "RMHD" : "PLHD", Content = y.ToList(),OperID = y.Key.Operator,Time=y.Key.Time,SourceRpt="XS0031B" });
                        modList.AddRange(modGroup);
                    }
                };
                foreach (Match row in mathList)
                {
                    var lineStr = HttpUtility.HtmlDecode(row.Value);
                    if (lineStr.Contains("EFF DATE"))
                    {
                        var efStr = Regex.Match(lineStr, @"(?<=EFF DATE ).*?(?=\s+)").Value;
                        effDate = DateTime.ParseExact(efStr, "dd/MM/yy", System.Globalization.CultureInfo.CurrentCulture);
                    }
                    // An account line saves the previous account before starting the new one.
                    if (pattern1.IsMatch(lineStr))
                    {
                        Match match = pattern1.Match(lineStr);
                        saveMod(mod);
                        mod = new Modification();
                        mod.AccountNumber = match.Groups[1].Value.Trim().Replace("-", "");
                        mod.CustomerName = match.Groups[2].Value.Trim();
                        continue;
                    }
                    if (pattern2.IsMatch(lineStr))
                    {
                        Match match2 = pattern2.Match(lineStr);
                        // Blank action columns and the "ACT" heading row are skipped.
                        if (string.IsNullOrWhiteSpace(match2.Groups[1].Value) || match2.Groups[1].Value.Trim() == "ACT") continue;
                        if (mod == null) continue;
                        ModifyItem item = new ModifyItem();
                        /*数据行的格式会有不一样，分开处理*/
                        if (match2.Groups[3].Value.EndsWith(" "))
                        {
                            item.Operator = match2.Groups[6].Value.Trim();
                            // The branch is stored on the account record, so the last item line's
                            // branch applies to every record split from it.
                            mod.Branch = match2.Groups[9].Value.Trim();
                            item.Time = Convert.ToDateTime($"{effDate.ToString("yyyy-MM-dd")} {match2.Groups[8].Value.Trim()}");
                            item.Action = match2.Groups[1].Value.Trim();
                            item.Field = match2.Groups[2].Value.Trim();
                            // The value column is the old value for DEL and the new value for any
                            // other action.
                            if (item.Action == "DEL")
                            {
                                item.OldData = match2.Groups[4].Value.Trim();
                            }
                            else
                            {
                                item.NewData = match2.Groups[4].Value.Trim();
                            }
                        }
                        else
                        {
                            match2 = pattern3.Match(lineStr);
                            item.Operator = match2.Groups[6].Value.Trim();
                            mod.Branch = match2.Groups[10].Value.Trim();
                            item.Time = Convert.ToDateTime($"{effDate.ToString("yyyy-MM-dd")} {match2.Groups[9].Value.Trim()}");
                            item.Action = match2.Groups[1].Value.Trim();
                            item.Field = match2.Groups[2].Value.Trim();
                            if (item.Action == "DEL")
                            {
                                item.OldData = match2.Groups[4].Value.Trim();
                            }
                            else
                            {
                                item.NewData = match2.Groups[4].Value.Trim();
                            }
                        }
                        mod.Content.Add(item);
                    }
                }
                /*保存最后一个mod*/
                saveMod(mod);
                return modList;
            }
            catch (Exception ex)
            {
                ex.ToExceptionless().Submit();
                throw;
            }
        }
        #endregion

        #region 邮寄文件修改文件解析（XC0318）
        /// <summary>
        /// Parsed by the shared fixed-width parser, with SCRN "CUIP".
        /// </summary>
        public ICollection<Modification> AnlXC0318(string log)
        {
            return XS0404XC0701(log, "XC0318");
        }
        #endregion

        #region 月结单地址修改文件解析（XC0730）
        /// <summary>
        /// Parsed by the shared fixed-width parser, with SCRN "MDRR".
        /// </summary>
        public ICollection<Modification> AnlXC0730(string log)
        {
            return XS0404XC0701(log, "XC0730");
        }
        #endregion

        #region 客户组修改文件解析（XC0811/XC0812）
        /// <summary>
        /// Both customer group reports go through the same block parser and differ only in the
        /// source report name.
        /// </summary>
        public ICollection<Modification> AnlXC0811(string log)
        {
            return XC0081X(log, "XC0811");
        }
        public ICollection<Modification> AnlXC0812(string log)
        {
            return XC0081X(log, "XC0812");
        }
        #endregion

        #region 客户延期授权修改文件解析（XC0713）
        /// <summary>
        /// Same shape as XC0702, but each customer's items stay in one record with SCRN "CUEX"
        /// instead of being split by action.
        /// </summary>
        public ICollection<Modification> AnlXC0713(string log)
        {
            try
            {
                string[] ignore = {
                "RETENTION",
                "BRANCH",
                "XC0713",
                "END OF REPORT"
            };
                var mathList = SplitLine(log);
                // The match starts at the first position after two whitespace characters where the
                // rest fits. The ID column is 22 characters, and the field column must start with
                // a non-space character.
                var pattern1 = new Regex(@"(?<=\s{2})(.{22})(\S.{23})(.{0,27})(.{0,27})(.{0,10})(.{0,9})(.{0,6})");
                Modification mod = null;
                DateTime effDate = default;
                List<Modification> modList = new List<Modification>();
                // Every started record is kept, even one without items.
                Action<Modification> saveMod = (x) =>
                {
                    if (x != null)
                    {
                        x.SourceRpt = "XC0713";
                        x.SCRN = "CUEX";
                        modList.Add(x);
                    }
                };
                foreach (Match row in mathList)
                {
                    var lineStr = HttpUtility.HtmlDecode(row.Value);
                    if (lineStr.Contains("EFF DATE"))
                    {
                        var efStr = Regex.Match(lineStr, @"(?<=EFF DATE ).*?(?=\s+)").Value;
                        effDate = DateTime.ParseExact(efStr, "dd/MM/yy", System.Globalization.CultureInfo.CurrentCulture);
                    }
                    bool checkIgnore = ignore.Any(x => lineStr.StartsWith(x));
                    if (checkIgnore) continue;
                    if (pattern1.IsMatch(lineStr))
                    {
                        Match match = pattern1.Match(lineStr);
                        if (match.Groups[1].Value.Trim().StartsWith("CUSTOMER ID")) continue;
                        if (!string.IsNullOrWhiteSpace(match.Groups[1].Value))
                        {
                            saveMod(mod);
                            mod = new Modification();
                            mod.CustomerId = match.Groups[1].Value.Trim();
                            mod.OperID = match.Groups[5].Value.Trim();
                            mod.Time = Convert.ToDateTime($"{effDate.ToString("yyyy-MM-dd")} {match.Groups[6].Value.Trim()}".Trim());
                            mod.Branch = match.Groups[7].Value.Trim();
                        }
                        if (mod == null) continue;
                        ModifyItem item = new ModifyItem {
                            Field = match.Groups[2].Value.Trim(),
                            OldData = match.Groups[3].Value.Trim(),
                            NewData = match.Groups[4].Value.Trim()
                        };
                        item.Action = string.IsNullOrWhiteSpace(item.OldData) ? "ADD" : "CHG";
                        mod.Content.Add(item);
                    }
                }
                saveMod(mod);
                return modList;
            }
            catch (Exception ex)
            {
                ex.ToExceptionless().Submit();
                throw;
            }
        }
        #endregion

        #region 姓名地址修改文件解析（XC0123）
        /// <summary>
        /// Parsed by XC012X. Its operator column has one trailing character removed and SCRN is
        /// "FXID".
        /// </summary>
        public ICollection<Modification> AnlXC0123(string log)
        {
            return XC012X(log, "XC0123");
        }
        #endregion

        #region 证件修改文件解析（XC0122）
        /// <summary>
        /// Parsed by XC012X with SCRN "INDY".
        /// </summary>
        public ICollection<Modification> AnlXC0122(string log)
        {
            return XC012X(log, "XC0122");
        }
        #endregion

        #region 找到缺少流水记录
        public ICollection<ManualRequest> FindMissRequest(ICollection<ManualRequest> requestList,ICollection<Modification> hlog)
        {
            List<ManualRequest> missReq = new List<ManualRequest>();
            // The mapping comes from the cache, so the table is read once per cache entry, not
            // once per request.
            var mapping = GetAllMapping();
            foreach (var req in requestList)
            {
                var mappinglist = mapping.Where(x => x.Request == req.RequestType);
                // A request is counted as missing when no change has the same customer ID and, in
                // any mapping row of the request type, the same SCRN and a field match.
                if(hlog.Count( x=> {
                    if (x.CustomerId != req.CustomID)
                    {
                        return false;
                    }
                    else
                    {
                        foreach (var temp in mappinglist)
                        {
                            if(temp.SCRN != x.SCRN)
                            {
                                continue;
                            }
                            else
                            {
                                if (x.Content.Any(y => y.Field == temp.Field))
                                {
                                    return true;
                                }
                                else
                                {
                                    continue;
                                }
                            }
                        }
                        return false;
                    }
                }) == 0)
                {
                    // A request type with no mapping rows can never be matched, so every request
                    // of that type is reported missing. Duplicate requests are each added.
                    missReq.Add(req);
                }
            }
            return missReq;
        }
        #endregion

        #region 找出超出申请的修改
        /// <summary>
        /// Only operators that appear on some request are checked. Each of their changes is
        /// reported when any item falls outside the requests made for that customer.
        /// </summary>
        public ICollection<Modification> FindOverChange(ICollection<ManualRequest> requestList,ICollection<Modification> hlog)
        {
            List<Modification> overChange = new List<Modification>();
            var requestMapping = GetAllMapping();
            foreach (var changes in hlog.GroupBy(x => x.OperID))
            {
                //只查找申请列表中被操作的坐席修改的流水
                if (requestList.Any(x => x.Operator == changes.Key))
                {
                    foreach (var modi in changes)
                    {
                        //如果找到的项未满足修改中的项，则未在范围内的集合到超范围集合中
                        var reqtyplist = (from item in modi.Content
                                          let req = requestMapping
                                                    .FirstOrDefault(x => x.SCRN == modi.SCRN 
                                                    && item.Field == x.Field)
                                          select new { modi.CustomerId,RequestType =  req?.Request}).ToList();
                        // Any unmapped item makes the whole change over-range.
                        if (reqtyplist.Count(x => string.IsNullOrEmpty(x.RequestType)) > 0)
                        {
                            overChange.Add(modi);
                        }
                        else if (reqtyplist.Any(x => !requestList.Any(y => y.CustomID == x.CustomerId && y.RequestType == x.RequestType)))
                        {
                            overChange.Add(modi);
                        }
                    }
                }
            }
            return overChange;
        }
        #endregion

        #region 获取申请/流水映射关系
        /// <summary>
        /// Built once under the key "REQUESTMAPPING" and then served from the cache. Columns are
        /// read by position from select *, so the table's column order must be request type, screen
        /// code, field.
        /// </summary>
        public ICollection<RequestMapping> GetAllMapping()
        {
            return _cache.Get("REQUESTMAPPING", () =>
            {
                List<RequestMapping> mapping = new List<RequestMapping>();
                var data = _db.GetTable("select * from Request_Mapping");
                if (data != null)
                {
                    foreach (DataRow row in data.Rows)
                    {
                        mapping.Add(new RequestMapping { Request = row[0].ToString(), SCRN = row[1].ToString(), Field = row[2].ToString() });
                    }
                }
                return mapping;
            });
        }
        #endregion

        #region 获取所有用户信息
        /// <summary>
        /// Cached under "USERLIST". The first column is the operator ID that change records carry
        /// as OperID.
        /// </summary>
        public List<Operator> GetUserList()
        {
            return _cache.Get("USERLIST", () => {
                var operList = new List<Operator>();
                var data = _db.GetTable("select hoganid,team,name from oper_list");
                if (data != null)
                {
                    foreach (DataRow row in data.Rows)
                    {
                        operList.Add(new Operator { HoganID = row[0].ToString(), Team = row[1].ToString(), Name = row[2].ToString() });
                    }
                }
                return operList;
            });
        }
        #endregion

        #region 保存日常报告
        /// <summary>
        /// Creates the date folder when needed and overwrites any report already saved under the
        /// same name and date.
        /// </summary>
        public void SaveReport(string reportName, string reportContent, DateTime dataTime)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Report", dataTime.ToString("yyyy-MM-dd"));
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            // Slashes in a report name are replaced with underscores to keep the file in the date
            // folder. LoadReport looks for the name the same way.
            reportName = reportName.Replace("/", "_"); 
            File.WriteAllText(Path.Combine(path, $"{reportName}.txt"), reportContent);
        }
        #endregion

        #region 生成D2C报告
        /// <summary>
        /// 生成D2C报告
        /// </summary>
        /// <param name="team">团队名</param>
        /// <param name="rptDate">生私银DE出报告日期</param>
        public D2CReport GenerateReport(string team,DateTime rptDate)
        {
            var operlist = GetUserList();
            // Only the two team names handled below are accepted.
            if (team != "AMD" && team != "AO") throw new Exception("Invaild team name");
            operlist = operlist.Where(x => x.Team == team).ToList();
            D2CReport rpt = new D2CReport() { Team = team};
            // Keeps only changes made by the team's operators, matched on OperID.
            var analysis = AnalysisAllSQRpt(rptDate).Where(x => operlist.Where(y=>y.Team==team).Any(y=>x.OperID == y.HoganID)).ToList();
            // ReportingDate is the day the report is generated. EffDate is the day whose saved
            // reports were analysed.
            rpt.ReportingDate = DateTime.Today;
            rpt.EffDate = rptDate;
            // CustQty counts distinct (account, customer, action, operator) combinations, not raw
            // records.
            rpt.CustQty = analysis.GroupBy(x => new { x.AccountNumber, x.CustomerId, x.Action, x.OperID }).Count();
            List<string> customers = new List<string>();
            List<string> accounts = new List<string>();
            if (team == "AMD")
            {
                // DERptService fills both lists through ref, choosing the team's source.
                _de.DEAMD(rptDate, ref customers, ref accounts);
            }
            else
            {
                _de.DEAO(rptDate, ref customers, ref accounts);
            }
            // Whitespace and hyphens are removed so these entries compare with the same
            // normalisation that FindException applies to changes.
            customers = customers.Select(x => Regex.Replace(x, @"[\s-]", "")).ToList();
            accounts = accounts.Select(x => Regex.Replace(x, @"[\s-]", "")).ToList();
            // Exceptions are the changes whose customer and account are both absent from the DE
            // lists, grouped by the same four keys as CustQty, so ExceptionQty cannot exceed
            // CustQty. The shown customer is the account number when present, and SQMRpt lists the
            // distinct source reports, e.g. "XC0701,XC0811".
            var exception = FindException(analysis, customers, accounts).GroupBy(x => new { x.CustomerId, x.AccountNumber, x.Action, x.OperID }).Select(x => new ExceptionDtl{
                Customer = string.IsNullOrWhiteSpace(x.Key.AccountNumber) ? x.Key.CustomerId : x.Key.AccountNumber,
                Operator = x.Key.OperID,
                Action = x.Key.Action,
                SQMRpt = string.Join(",", x.Select(y => y.SourceRpt).Distinct())
            });
            // exception is a deferred query, so Count and ToList each run FindException again.
            rpt.ExceptionQty = exception.Count();
            rpt.QualifiedQty = rpt.CustQty - rpt.ExceptionQty;
            rpt.Exceptions = exception.ToList();
            return rpt;
        }
        #endregion

        #region 导出D2C报告
        /// <summary>
        /// 导出D2C报告
        /// </summary>
        /// <param name="rptData">数据实体</param>
        public void GeneratePDFRpt(D2CReport rptData)
        {
            // The template is an embedded resource of this assembly and is loaded fresh on each
            // call.
            var template = new XSSFWorkbook(Assembly.GetExecutingAssembly().GetManifestResourceStream("Day2Checking.Template.Rpt_tplt.xlsx"));
            var sheet = template.GetSheetAt(0);
            // The summary values go to column D of rows 2, 3, 4, 6, 7 and 8 (indexes 1–3 and 5–7),
            // creating a cell where the template has none.
            var teamcell = sheet.GetRow(1).GetCell(3) == null ? sheet.GetRow(1).CreateCell(3) : sheet.GetRow(1).GetCell(3);
            teamcell.SetCellValue(rptData.Team);
            var effcell = sheet.GetRow(2).GetCell(3) == null ? sheet.GetRow(2).CreateCell(3) : sheet.GetRow(2).GetCell(3);
            effcell.SetCellValue(rptData.EffDate.ToString("yyyy-MM-dd"));
            var rptDatecell = sheet.GetRow(3).GetCell(3) == null ? sheet.GetRow(3).CreateCell(3) : sheet.GetRow(3).GetCell(3);
            rptDatecell.SetCellValue(rptData.ReportingDate.ToString("yyyy-MM-dd"));
            var custqty = sheet.GetRow(5).GetCell(3) == null ? sheet.GetRow(5).CreateCell(3) : sheet.GetRow(5).GetCell(3);
            custqty.SetCellValue(rptData.CustQty);
            var qualifiedqty = sheet.GetRow(6).GetCell(3) == null ? sheet.GetRow(6).CreateCell(3) : sheet.GetRow(6).GetCell(3);
            qualifiedqty.SetCellValue(rptData.QualifiedQty);
            var exceptionqty = sheet.GetRow(7).GetCell(3) == null ? sheet.GetRow(7).CreateCell(3) : sheet.GetRow(7).GetCell(3);
            exceptionqty.SetCellValue(rptData.ExceptionQty);
            for (int i = 0; i < rptData.Exceptions.Count; i++)
            {
                var exception = rptData.Exceptions[i];
                // Exception rows start at sheet row 11 (index 10), one per exception: operator,
                // customer, action, source reports.
                var temprow = sheet.CreateRow(10 + i);
                temprow.CreateCell(0).SetCellValue(exception.Operator);
                temprow.CreateCell(1).SetCellValue(exception.Customer);
                temprow.CreateCell(2).SetCellValue(exception.Action);
                temprow.CreateCell(3).SetCellValue(exception.SQMRpt);
            }
            string tempDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"temp");
            if (!Directory.Exists(tempDir))
            {
                Directory.CreateDirectory(tempDir);
            }
            // A GUID name keeps concurrent exports from writing the same temporary workbook.
            string tempRptPath = Path.Combine(tempDir, Guid.NewGuid().ToString() + ".xlsx");
            using (MemoryStream ms = new MemoryStream())
            {
                template.Write(ms);
                File.WriteAllBytes(tempRptPath, ms.ToArray());
            }
            // The PDF lands in the base directory, named by team and reporting date, e.g.
            // D2CReport_AMD_20240305.pdf.
            var desFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, $"D2CReport_{rptData.Team}_{rptData.ReportingDate.ToString("yyyyMMdd")}.pdf");
            tempRptPath.SaveAsPdf(desFile);
            // The temporary workbook is deleted after conversion, and the PDF is then opened with
            // its associated program.
            File.Delete(tempRptPath);
            Process.Start(desFile);
        }
        #endregion

        #region 找出NAU处理过的账户/客户
        /// <summary>
        /// Picks the first non-blank of customer ID, account number, customer name, then falls back
        /// to short name.
        /// </summary>
        private string GetCustName(string custName, string custId, string AccountNumber, string shortName)
        {
            if (!string.IsNullOrWhiteSpace(custId)) return custId;
            if (!string.IsNullOrWhiteSpace(AccountNumber)) return AccountNumber;
            if (!string.IsNullOrWhiteSpace(custName)) return custName;
            return shortName;
        }

        /// <summary>
        /// 找出指定集合的异常修改
        /// </summary>
        /// <param name="modlist"></param>
        /// <param name="custIdList"></param>
        /// <param name="accNoList"></param>
        /// <returns></returns>
        private IEnumerable<Modification> FindException(IEnumerable<Modification> modlist, List<string> custIdList, List<string> accNoList)
        {
            // A change is kept when neither its normalised CustomerId is in custIdList nor its
            // normalised AccountNumber is in accNoList. An empty ID or account never matches, so a
            // change with neither is always kept.
            return modlist.Where(x => !custIdList.Any(y => !string.IsNullOrEmpty(x.CustomerId) && Regex.Replace(x.CustomerId, @"[\s-]", "") == y) && !accNoList.Any(y => !string.IsNullOrEmpty(x.AccountNumber) && Regex.Replace(x.AccountNumber, @"[\s-]", "") == y));
        }
        #endregion

        #region 解析当前日期所有SQ报告
        public ICollection<Modification> AnalysisAllSQRpt(DateTime rptDate)
        {
            // The merged list is built through the cache under one key per date, e.g.
            // MODLIST20240305, and GenerateReport reads it from there.
            return _cache.Get($"MODLIST{rptDate.ToString("yyyyMMdd")}", () =>
            {
                List<Modification> analysis = new List<Modification>();
                var sqlist = LoadMethods();
                // GetMethods returns public methods only, so rpt_list can name the public Anl
                // methods but not the private parsers.
                var allmethod = GetType().GetMethods();
                foreach (var sqr in sqlist)
                {
                    // Throws when no folder exists for the date. A listed report with no saved
                    // file is skipped.
                    string report = LoadReport(sqr.ReportName, rptDate);
                    if (!string.IsNullOrEmpty(report))
                    {
                        var method = allmethod.FirstOrDefault(x => x.Name == sqr.AnalysisMethod);
                        if (method != null)
                        {
                            // The named method is called with the report text as its only argument
                            // and must return ICollection<Modification>. With duplicate names, the
                            // first one found is used.
                            analysis.AddRange(method.Invoke(this, new object[] { report }) as ICollection<Modification>);
                        }
                    }
                }
                return analysis;
            });
        }
        #endregion
    }
}
