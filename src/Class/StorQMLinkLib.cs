/*
 * Builds the URLs and the form body used to talk to the remote report service. Static members give
 * addresses that need no session, plus the cookie name. Instance methods embed the session id
 * passed to the constructor, mostly as a -{sessionId} suffix on the page name. Dates are always
 * written as month/day/year, with a two-digit month and day and a four-digit year.
 */
using System;

namespace Day2Checking.Class
{
    public class StorQMLinkLib
    {
        private string _sessionId;

        public StorQMLinkLib(string sessionId)
        {
            _sessionId = sessionId;
        }

        private static string _baseLink = "http://sqmplus.hk.example/sqmplusHK1/cgi-bin/abtwsam.dll/sqmplusHK1/";

        public static string LoginPage
        {
            get
            {
                return "http://sqmplus.hk.example/SQMPLUSHK1/SQMPLUS.HTM";
            }
        }

        public static string PostLogin
        {
            get
            {
                return _baseLink + "RJSStorQMVerifyUserRouterWebView";
            }
        }

        public static string CookieName
        {
            get
            {
                return "NetQM";
            }
        }

        public string ViewReport(string reportId, DateTime rptDate)
        {
            return _baseLink + string.Format("RJSStorQMReportPageWebView-{0}?command=viewReport&reportAccessor={1}&reportDate={2}",_sessionId,reportId, rptDate.ToString("MM/dd/yyyy"));
        }

        public string PrintView(string reportId)
        {
            // Uses today's date, not a report date, in the report info segment.
            return _baseLink + string.Format("StorQMPrintWebView-{0}?{1}-1-1-1-{2}-1", _sessionId, reportId, DateTime.Today.ToString("MM/dd/yyyy"));
        }

        public string PostPringView()
        {
            return _baseLink+"StorQMPrintWebView";
        }

        public string PostPringViewData(int pageCount, string reportId, DateTime rptDate)
        {
            // Form body asking for pages 1 through pageCount; for pageCount 5 and report id R,
            // reportInfoHidden carries R-1-1-1-{date}-1 URL-encoded, so the slashes in the date
            // become %2f.
            return string.Format("entryFieldStartPage=1&entryFieldEndPage={0}&displayRangeButton.x=49&displayRangeButton.y=13&reportInfoHidden={1}&_ABT_FROM_PART=StorQMPrintWebView&_ABT_SESSION_KEY={2}", 
                pageCount, 
                System.Web.HttpUtility.UrlEncode(string.Format("{0}-1-1-1-{1}-1", reportId, rptDate.ToString("MM/dd/yyyy"))),
                _sessionId);
        }

        public string Logoff()
        {
            return _baseLink + string.Format("RJSStorQMLogoutWebView-{0}",_sessionId);
        }
    }
}
