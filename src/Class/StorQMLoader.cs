/*
 * Manages one web session with the report service: it gets credentials, logs in, parses the
 * available reports, downloads a report's text and logs off. Login, LoadLocalSession or
 * FakeSession must set a session before LoadReport, which requires Status to be Connected. Session
 * changes raise statusChanted, and the session and report list can be saved to and restored from a
 * JSON file.
 */
using CR.Core;
using CR.Utils;
using Day2Checking.Exceptions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.IO;
using System.Web;
using Exceptionless;

namespace Day2Checking.Class
{
    public class StorQMLoader
    {
        /// <summary>
        /// JSON file shared by SaveSession, LoadLocalSession and DeleteLocalSession, kept in the
        /// application base directory.
        /// </summary>
        string tempSessionPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "session.ini");

        private string _username;
        public string Username
        {
            get { return _username; }
            set { _username = value; }
        }

        public delegate void OnStatusChanged();
        public event OnStatusChanged statusChanted;

        /// <summary>
        /// Raises statusChanted only when Status differs after act runs; Login moving from
        /// Disconnected to Connected fires it, while Shutdown with no session does not.
        /// </summary>
        void StatusChangeTrigger(Action act)
        {
            var oldstate = Status;
            act();
            if (Status != oldstate) statusChanted();
        }
        private string _password;
        private List<SQReport> _reportList;
        public List<SQReport> ReportList { get { return _reportList; } }
        private sqmSession _session;
        public sqmSession Session { get { return _session; } }
        /// <summary>
        /// Computed on each read, never stored: a session whose Expired is 10:30 reports Connected
        /// at 10:29 and SessionTimeout at 10:31, unless Active has moved the expiry.
        /// </summary>
        public SqmStatus Status
        {
            get
            {
                if (_session == null)
                {
                    return SqmStatus.Disconnected;
                }
                else if (_session.Expired < DateTime.Now)
                {
                    return SqmStatus.SessionTimeout;
                }
                else
                {
                    return SqmStatus.Connected;
                }

            }
        }

        /// <summary>
        /// Sets a session with the given id without contacting the server, so Status is Connected
        /// for 30 minutes; the report list is left unchanged.
        /// </summary>
        public void FakeSession(string sessionId)
        {
            _session = new sqmSession(sessionId, DateTime.Now);
            _linkLib = new StorQMLinkLib(sessionId);
        }

        private ILogger _log;
        private StorQMLinkLib _linkLib;

        public StorQMLoader(ILogger log)
        {
            _log = log;
        }
        /// <summary>
        /// 获得登录的账号密码
        /// </summary>
        public bool GetLoginInfo()
        {
            // Takes the user name and password from the VALUE attributes of the first two matching
            // inputs. Returns true whenever nothing throws, even if fewer than two inputs match,
            // in which case the stored credentials stay unchanged.
            try
            {
                //Get UserName and Password
                var inputNodes = CR.Utils.HttpHelper.GetNodeFormHtml(HttpHelper.GetRequest("http://sqmplus.hk.example/SQMPLUSHK1/SQMPLUS.asp", new CookieContainer(), true), "html/body/table/tr[4]/td/form/table/tr[1]/td[2]/input");
                if (inputNodes.Count > 1)
                {
                    _username = inputNodes[0].GetAttributeValue("VALUE", null);
                    _password = inputNodes[1].GetAttributeValue("VALUE", null);
                }
                return true;
            }
            catch (Exception ex)
            {
                _log.Log(ex.Message);
                ExceptionlessClient.Default.SubmitException(ex);
                return false;
            }
        }
        private CookieContainer _cookie;
        
        /// <summary>
        /// 登录系统。
        /// </summary>
        public async Task<sqmSession> Login()
        {
            // An active session is reused, so repeated calls do not log in again; credentials are
            // fetched only when one of them is missing.
            if (Status == SqmStatus.Connected) return _session;
            if (string.IsNullOrEmpty(_username) || string.IsNullOrEmpty(_password))
            {
                if (!GetLoginInfo())
                    throw new Exception("Get login identity fail.");
            }
            string reqContent = string.Format("_ABT_FROM_PART=RJSStorQMLoginWebView&userIdEntry={0}&passwordEntry={1}", HttpUtility.UrlEncode(_username), HttpUtility.UrlEncode(_password));
            CookieContainer cookie = new CookieContainer();
            string rtrStr = CR.Utils.HttpHelper.PostLogin(reqContent, StorQMLinkLib.PostLogin,true,  ref cookie);

            if (!CheckIfSuccess(rtrStr))
                throw new Exception( "Login failed" );

            StatusChangeTrigger(()=>{
                // The session id is the value of the first cookie stored for the server host, and
                // its 30-minute window starts now.
                _session = new sqmSession(cookie.GetCookies(new Uri("http://sqmplus.hk.example/"))[0].Value, DateTime.Now);
            });

            _linkLib = new StorQMLinkLib(_session.SessionId);
            _log.Log(string.Format("SessionID:{0}", _session.SessionId));

            var rptNodes = CR.Utils.HttpHelper.GetNodeFormHtml(rtrStr, "html/body/table[2]/tr/td/font/a");
            // Captures everything after reportAccessor= to the end of the href; a link ending in
            // command=viewReport&reportAccessor=ABC1 gives ReportId ABC1.
            var rptRegx = "(?<=reportAccessor\\=).*$";
            // The list is rebuilt on every login, keeping only anchors whose href mentions
            // viewreport in any letter case and also carries a reportAccessor value.
            _reportList = new List<SQReport>();
            foreach (var n in rptNodes)
            {
                string url = n.GetAttributeValue("href", "");
                if (url.ToLower().Contains("viewreport") && Regex.IsMatch(url, rptRegx))
                {
                    var rpt = new SQReport();
                    rpt.ReportName = HttpUtility.HtmlDecode(n.InnerText).Trim();
                    rpt.ReportId = Regex.Match(url, rptRegx).Value;
                    _reportList.Add(rpt);
                }
            }
            return _session;
        }

        public void LoadLocalSession()
        {
            if (File.Exists(tempSessionPath))
            {
                string session = File.ReadAllText(tempSessionPath);
                try
                {
                    StatusChangeTrigger(()=>{
                        // The anonymous template must match the shape SaveSession writes; Expired
                        // is restored as well, so a session whose expiry has passed loads as
                        // SessionTimeout.
                        var obj = JsonConvert.DeserializeAnonymousType(session, new { session = new sqmSession(), rptList = new List<SQReport>() });
                        _session = obj.session;
                        _reportList = obj.rptList;
                    });

                    _linkLib = new StorQMLinkLib(_session.SessionId);
                }
                catch (Exception ex)
                {
                    ExceptionlessClient.Default.SubmitException(ex);
                }
            }
        }

        public void SaveSession()
        {
            if (_session != null)
            {
                var obj = new { session = _session, rptList = _reportList };
                File.WriteAllText(tempSessionPath, JsonConvert.SerializeObject(obj));
            }
        }

        public void DeleteLocalSession()
        {
            if (File.Exists(tempSessionPath))
            {
                File.Delete(tempSessionPath);
            }
        }

        internal void Shutdown()
        {
            StatusChangeTrigger(()=>{
                _session = null;
            });
        }
        public async Task<bool> Logoff()
        {
            if (Status == SqmStatus.Connected)
            {
                var llb = new StorQMLinkLib(_session.SessionId);
                // Sends up to three logoff requests, stopping early once a response passes
                // CheckIfSuccess or the session stops counting as Connected.
                int fails = 3;
                string rtrStr;
                do
                {
                    rtrStr = HttpHelper.GetRequest(llb.Logoff(), null, true);
                    fails--;
                } while (Status == SqmStatus.Connected && !CheckIfSuccess(rtrStr) && fails > 0);

                if (CheckIfSuccess(rtrStr))
                {
                    StatusChangeTrigger(()=>{
                        _session = null;
                    });
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                throw new Exception("Already logged off");
            }
        }

        public string LoadReport(SQReport rpt, DateTime rptDate)
        {
            if (Status != SqmStatus.Connected) throw new Exception("Session invaild. Login first.");
            CookieContainer cookie = GetCookie();
            string result = CR.Utils.HttpHelper.GetRequest(_linkLib.ViewReport(rpt.ReportId, rptDate), cookie, true);
            // Each successful round trip moves the expiry to 30 minutes past now.
            _session.Active();
            var pageNodes = CR.Utils.HttpHelper.GetNodeFormHtml(result, "/html/body/form/table[@name='grid2']/tr[2]/td/font[8]");
            var errNodes = CR.Utils.HttpHelper.GetNodeFormHtml(result, "//font[@class='systemValues']");
            // CheckIfSuccess only logs systemValues text, but here that text counts as a server
            // error and is thrown as SQMException.
            if (errNodes != null)
            {
                throw new SQMException(errNodes[0].InnerText);
            }
            if( pageNodes == null )
                throw new Exception("Cannot load total pages.");
            _cookie = cookie;
            // The page count is parsed from a grid cell's text; a value of 12 makes the print
            // request ask for pages 1 to 12, so the whole report arrives in one response.
            decimal pageCount = Convert.ToDecimal(pageNodes[0].InnerText);
            var printHtml = CR.Utils.HttpHelper.PostRequest(_linkLib.PostPringViewData((int)pageCount, rpt.ReportId, rptDate), _linkLib.PostPringView(),true, cookie);
            _session.Active();
            var sourceNodes = CR.Utils.HttpHelper.GetNodeFormHtml(printHtml, "/html/body/table/tr/td/pre/text()");
            if (sourceNodes == null)
                throw new Exception("Cannot load report text.");
            // The report text is every text node inside the pre elements, joined in document
            // order.
            return string.Join("", sourceNodes.Select(x => x.InnerText).ToArray());
        }

        private CookieContainer GetCookie()
        {
            // The container cached by LoadReport is reused only while its NetQM cookie still holds
            // the current session id; otherwise a fresh one is built.
            if (_cookie != null && _cookie.GetCookies(new Uri("http://sqmplus.hk.example/"))[StorQMLinkLib.CookieName]?.Value == _session.SessionId)
            {
                return _cookie;
            }

            CookieContainer cookie = new CookieContainer();
            cookie.Add(new Uri("http://sqmplus.hk.example/"), new Cookie(StorQMLinkLib.CookieName, _session.SessionId));
            return cookie;
        }

        private bool CheckIfSuccess(string html)
        {
            // An errorValue font marks failure and is logged; a systemValues font is logged but
            // still counts as success, as does a page with neither.
            var errNodes = CR.Utils.HttpHelper.GetNodeFormHtml(html, "//font[@class='errorValue']");
            if (errNodes != null)
            {
                _log.Log(string.Format("StorQM:{0}", errNodes[0].InnerText));
                return false;
            }

            var sysNodes = CR.Utils.HttpHelper.GetNodeFormHtml(html, "//font[@class='systemValues']");

            if (sysNodes != null)
            {
                _log.Log(string.Format("StorQM:{0}", sysNodes[0].InnerText));
            }

            return true;
        }
    }
}
