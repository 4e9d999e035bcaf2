// Stand-in for the StorQM report web server, which is not to be had here. It serves the pages the
// program reads: the login page that hands out a user id and password, the login with a session
// cookie and the report list, a report's page count, the printed text of its pages, and log off.
// Reports are read from <reports folder>/<yyyy-MM-dd>/<report name>.txt.
// Run: mono SqmServer.exe <port> <reports folder> <user id> <password>; the program reaches it
// through http_proxy=http://127.0.0.1:<port>.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace SqmServer
{
    class Program
    {
        const string CookieName = "NetQM";
        const int PageLines = 60;
        static string _reportsFolder, _userId, _password;
        static readonly HashSet<string> _sessions = new HashSet<string>();
        static readonly List<string> _reportNames = new List<string>();

        static int Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.Error.WriteLine("usage: SqmServer.exe <port> <reports folder> <user id> <password>");
                return 2;
            }
            _reportsFolder = args[1];
            _userId = args[2];
            _password = args[3];
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://*:{int.Parse(args[0])}/");
            listener.Start();
            Console.WriteLine($"SqmServer: port {args[0]}, reports in {Path.GetFullPath(_reportsFolder)}");
            while (true)
            {
                var context = listener.GetContext();
                try
                {
                    Write(context.Response, Handle(context));
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                    context.Response.StatusCode = 500;
                }
                finally
                {
                    context.Response.Close();
                }
            }
        }

        static string Handle(HttpListenerContext context)
        {
            string page = context.Request.Url.AbsolutePath.Split('/').Last();
            string lower = page.ToLowerInvariant();
            if (lower == "sqmplus.asp") return LoginPage();
            if (lower == "rjsstorqmverifyuserrouterwebview") return VerifyUser(context);
            if (lower.StartsWith("rjsstorqmreportpagewebview-")) return ReportPage(context, page.Substring(page.IndexOf('-') + 1));
            if (lower == "storqmprintwebview") return PrintPage(context);
            if (lower.StartsWith("rjsstorqmlogoutwebview-")) return Logout(page.Substring(page.IndexOf('-') + 1));
            context.Response.StatusCode = 404;
            return Html($"<font class='systemValues'>No page {HttpUtility.HtmlEncode(page)}</font>");
        }

        static string LoginPage()
        {
            return Html("<table><tr><td>StorQM</td></tr><tr><td></td></tr><tr><td></td></tr><tr><td><form method='post' action='cgi-bin/abtwsam.dll/sqmplusHK1/RJSStorQMVerifyUserRouterWebView'>"
                + "<table><tr><td>User ID / Password</td><td>"
                + $"<input name='userIdEntry' VALUE='{HttpUtility.HtmlAttributeEncode(_userId)}'>"
                + $"<input type='password' name='passwordEntry' VALUE='{HttpUtility.HtmlAttributeEncode(_password)}'>"
                + "</td></tr></table></form></td></tr></table>");
        }

        static string VerifyUser(HttpListenerContext context)
        {
            var form = ReadForm(context.Request);
            if (form["userIdEntry"] != _userId || form["passwordEntry"] != _password)
            {
                return Html("<font class='errorValue'>Invalid user id or password.</font>");
            }
            string session = Guid.NewGuid().ToString("N").ToUpperInvariant();
            _sessions.Add(session);
            context.Response.AppendHeader("Set-Cookie", $"{CookieName}={session}; Path=/");
            var links = new StringBuilder();
            var names = ReportNames();
            for (int i = 0; i < names.Count; i++)
            {
                links.Append($"<tr><td><font><a href='/sqmplusHK1/cgi-bin/abtwsam.dll/sqmplusHK1/RJSStorQMReportPageWebView-{session}?command=viewReport&reportAccessor={i + 1}'>{HttpUtility.HtmlEncode(names[i])}</a></font></td></tr>");
            }
            return Html($"<table><tr><td>Session {session}</td></tr></table><table>{links}</table>");
        }

        static string ReportPage(HttpListenerContext context, string session)
        {
            var query = context.Request.QueryString;
            string[] pages = null;
            string error = CheckSession(context.Request, session) ?? FindPages(query["reportAccessor"], query["reportDate"], out pages);
            if (error != null)
            {
                return Html($"<font class='systemValues'>{HttpUtility.HtmlEncode(error)}</font>");
            }
            string fonts = string.Concat(new[] { "Report", query["reportAccessor"], "Date", query["reportDate"], "Page", "1", "of", pages.Length.ToString() }
                .Select(x => $"<font>{HttpUtility.HtmlEncode(x)}</font>"));
            return Html($"<form><table name='grid2'><tr><td>Report</td></tr><tr><td>{fonts}</td></tr></table></form>");
        }

        static string PrintPage(HttpListenerContext context)
        {
            var form = ReadForm(context.Request);
            // reportInfoHidden is <report id>-1-1-1-<MM/dd/yyyy>-1.
            string[] info = (form["reportInfoHidden"] ?? "").Split('-');
            string[] pages = null;
            string error = CheckSession(context.Request, form["_ABT_SESSION_KEY"])
                ?? (info.Length == 6 ? FindPages(info[0], info[4], out pages) : "Invalid report information.");
            if (error != null)
            {
                return Html($"<font class='systemValues'>{HttpUtility.HtmlEncode(error)}</font>");
            }
            int start = Math.Max(1, int.Parse(form["entryFieldStartPage"]));
            int end = Math.Min(pages.Length, int.Parse(form["entryFieldEndPage"]));
            string text = string.Concat(pages.Skip(start - 1).Take(end - start + 1));
            return Html($"<table><tr><td><pre>{HttpUtility.HtmlEncode(text)}</pre></td></tr></table>");
        }

        static string Logout(string session)
        {
            _sessions.Remove(session);
            return Html("<font class='systemValues'>You have logged off.</font>");
        }

        static string CheckSession(HttpListenerRequest request, string session)
        {
            if (session == null || !_sessions.Contains(session))
            {
                return "Your session has ended. Please log in again.";
            }
            if (request.Cookies[CookieName]?.Value != session)
            {
                return "The session cookie does not belong to this session.";
            }
            return null;
        }

        static string FindPages(string reportId, string reportDate, out string[] pages)
        {
            pages = null;
            var names = ReportNames();
            if (!int.TryParse(reportId, out int id) || id < 1 || id > names.Count)
            {
                return $"No report {reportId}.";
            }
            if (!DateTime.TryParseExact(reportDate, "MM/dd/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date))
            {
                return $"Invalid report date {reportDate}.";
            }
            string file = Path.Combine(_reportsFolder, date.ToString("yyyy-MM-dd"), names[id - 1] + ".txt");
            if (!File.Exists(file))
            {
                return $"Report {names[id - 1]} has no data for {reportDate}.";
            }
            pages = SplitPages(File.ReadAllText(file));
            return null;
        }

        /// <summary>
        /// A page ends after a form feed or after PageLines lines; the pages joined give the text back.
        /// </summary>
        static string[] SplitPages(string text)
        {
            var pages = new List<string>();
            var page = new StringBuilder();
            int lines = 0;
            foreach (string line in Regex.Split(text, "(?<=\n)"))
            {
                foreach (string part in Regex.Split(line, "(?<=\f)"))
                {
                    page.Append(part);
                    if (part.EndsWith("\n")) lines++;
                    if (lines == PageLines || part.EndsWith("\f"))
                    {
                        pages.Add(page.ToString());
                        page.Clear();
                        lines = 0;
                    }
                }
            }
            if (page.Length > 0 || pages.Count == 0) pages.Add(page.ToString());
            return pages.ToArray();
        }

        /// <summary>
        /// Every report name found in the date folders; a name keeps its id (its place + 1) for the
        /// life of the server.
        /// </summary>
        static List<string> ReportNames()
        {
            if (Directory.Exists(_reportsFolder))
            {
                var found = Directory.GetDirectories(_reportsFolder).SelectMany(Directory.GetFiles)
                    .Where(x => x.EndsWith(".txt")).Select(Path.GetFileNameWithoutExtension).Distinct().OrderBy(x => x);
                _reportNames.AddRange(found.Except(_reportNames).ToList());
            }
            return _reportNames;
        }

        static System.Collections.Specialized.NameValueCollection ReadForm(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                return HttpUtility.ParseQueryString(reader.ReadToEnd());
            }
        }

        static string Html(string body)
        {
            return $"<html><head><title>StorQM</title></head><body>{body}</body></html>";
        }

        static void Write(HttpListenerResponse response, string html)
        {
            byte[] buffer = Encoding.UTF8.GetBytes(html);
            response.ContentType = "text/html; charset=utf-8";
            response.ContentLength64 = buffer.Length;
            response.OutputStream.Write(buffer, 0, buffer.Length);
        }
    }
}
