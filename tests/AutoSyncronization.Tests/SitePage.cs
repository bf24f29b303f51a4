/*
 * Fetches SyncronizationDevice.aspx and imitates a browser's WebForms postbacks. Each request
 * yields a new SitePage holding that response and its HTML, so an earlier page can be posted from
 * again. Post carries over the current page's hidden inputs, such as view state, adds the given
 * fields and ticks, and posts the form; Grid and Alerts then search the returned HTML.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;

namespace AutoSyncronization.Tests
{
    // SyncronizationDevice.aspx as served by ./start.sh, posted back the way a browser posts its form.
    class SitePage
    {
        const string Url = "http://127.0.0.1:8080/SyncronizationDevice.aspx";
        /// <summary>
        /// Redirects are not followed, so a test sees a 302 response and its Location header as
        /// they were sent.
        /// </summary>
        static readonly HttpClient Client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });

        public string Html { get; private set; }
        public HttpResponseMessage Response { get; private set; }

        public static SitePage Open()
        {
            var page = new SitePage();
            page.Send(new HttpRequestMessage(HttpMethod.Get, Url));
            return page;
        }

        // Posts the form back with these fields and, of the shown terminals, the CheckBox1 of these rows ticked (1 is the first).
        SitePage Post(Dictionary<string, string> fields, params int[] tickedRows)
        {
            var form = new Dictionary<string, string>();
            // Only hidden inputs written with type, then name, then value are matched; the values
            // are decoded because the page HTML-encodes them.
            foreach (Match hidden in Regex.Matches(Html, "<input type=\"hidden\" name=\"([^\"]+)\"[^>]* value=\"([^\"]*)\""))
            {
                form[hidden.Groups[1].Value] = WebUtility.HtmlDecode(hidden.Groups[2].Value);
            }
            foreach (var field in fields)
            {
                form[field.Key] = field.Value;
            }
            foreach (int row in tickedRows)
            {
                // Row 1 becomes gvTerminal$ctl02$CheckBox1 and row 3 becomes ctl04; an unticked
                // box is left out entirely, as a browser does.
                form["gvTerminal$ctl0" + (row + 1) + "$CheckBox1"] = "on";
            }
            var page = new SitePage();
            page.Send(new HttpRequestMessage(HttpMethod.Post, Url) { Content = new FormUrlEncodedContent(form) });
            return page;
        }

        public SitePage Press(string button, params int[] tickedRows)
        {
            return Post(new Dictionary<string, string> { { button, button } }, tickedRows);
        }

        public SitePage Page(string grid, int number, params int[] tickedRows)
        {
            // Page$2 is the argument a GridView pager link posts to show page 2.
            return Post(new Dictionary<string, string> { { "__EVENTTARGET", grid }, { "__EVENTARGUMENT", "Page$" + number } }, tickedRows);
        }

        // The text of a grid's cells, from its opening tag to the control that follows it.
        public string Grid(string grid, string next)
        {
            int start = Html.IndexOf("id=\"" + grid + "\"");
            // If next is not found, the length goes negative and Substring throws.
            return start < 0 ? "" : Html.Substring(start, Html.IndexOf("id=\"" + next + "\"") - start);
        }

        public bool Alerts(string message)
        {
            return Html.Contains("alert('" + message + "')");
        }

        void Send(HttpRequestMessage request)
        {
            // Blocks until the response and its whole body have arrived.
            Response = Client.SendAsync(request).Result;
            Html = Response.Content.ReadAsStringAsync().Result;
        }
    }
}
