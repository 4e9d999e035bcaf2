// Stand-in for the CR library's HTTP helper, the maker's own library that is not to be had here.
// Real requests through HttpWebRequest; HTML is read with HtmlAgilityPack.
using System.IO;
using System.Net;
using System.Text;
using HtmlAgilityPack;

namespace CR.Utils
{
    public static class HttpHelper
    {
        public static string GetRequest(string url, CookieContainer cookie, bool allowAutoRedirect)
        {
            var request = CreateRequest(url, cookie, allowAutoRedirect);
            request.Method = "GET";
            return ReadResponse(request);
        }

        /// <summary>
        /// Posts the login form; the cookies the server sets land in cookie, which is created when
        /// null.
        /// </summary>
        public static string PostLogin(string content, string url, bool allowAutoRedirect, ref CookieContainer cookie)
        {
            if (cookie == null)
            {
                cookie = new CookieContainer();
            }
            return PostRequest(content, url, allowAutoRedirect, cookie);
        }

        public static string PostRequest(string data, string url, bool allowAutoRedirect, CookieContainer cookie)
        {
            var request = CreateRequest(url, cookie, allowAutoRedirect);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            byte[] body = Encoding.UTF8.GetBytes(data);
            request.ContentLength = body.Length;
            using (var stream = request.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }
            return ReadResponse(request);
        }

        /// <summary>
        /// The nodes of html at xpath, or null when nothing matches.
        /// </summary>
        public static HtmlNodeCollection GetNodeFormHtml(string html, string xpath)
        {
            var document = new HtmlDocument();
            document.LoadHtml(html);
            return document.DocumentNode.SelectNodes(xpath);
        }

        private static HttpWebRequest CreateRequest(string url, CookieContainer cookie, bool allowAutoRedirect)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.CookieContainer = cookie;
            request.AllowAutoRedirect = allowAutoRedirect;
            return request;
        }

        private static string ReadResponse(HttpWebRequest request)
        {
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
