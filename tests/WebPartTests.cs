/*
 * Drives the crawl configuration pages over HTTP at Site and checks the results directly in the
 * database named by the "dest" server entry in the system crawlconfig.xml. AddJob seeds Config
 * rows through Rows, Get fetches pages, and PostForm replays a page's form the way a browser
 * submits it. AssertSaved then compares the stored row with what was typed. The tests share one
 * database and never delete their seed rows, so each test finds its rows by the ID AddJob returns
 * or by a name unique to that test.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using CrawlSetting;
using Xunit;

namespace CrawlTests
{
    /// <summary>
    /// The web parts on their pages, as start.sh serves them, against the database that
    /// crawlconfig.xml names.
    /// </summary>
    public class WebPartTests
    {
        /// <summary>
        /// Every request URL is this base plus a page name and query; PostForm also uses it to
        /// build the Referer.
        /// </summary>
        private const string Site = "http://127.0.0.1:8080/";

        // The add and edit forms' fields in the order they are drawn, then their two buttons.
        private static readonly string[] FormFields =
        {
            "ConfigName", "StartUrl", "LoginUrl", "PostUser", "PostPwd", "K_PostUser", "K_PostPwd", "K_PostConfirm",
            "K_PostConfirmImage", "K_SubmitButton", "LoadInterval", "AjaxInterval", "Level", "SaveStyle", "DisableLinks",
            "SPSCrawlCacheFolder", "Save", "Cancel"
        };

        [Fact]
        public void List_ShowsEachJobWithNameStatusAndMenu()
        {
            long id = AddJob("list job");

            string page = Get("CrawlConfig.aspx");

            // In HTML the query separator is rendered as &amp;. The titleid values 3 and 4 select
            // the edit and log page titles that Title_NamesEachPageAndFallsBackToCrawlerConfig
            // checks.
            Assert.Contains("<a href=\"CrawlConfigEdit.aspx?configid=" + id + "&amp;titleid=3\">list job</a>", page);
            Assert.Contains("<a href=\"CrawlConfigEdit.aspx?configid=" + id + "&amp;titleid=3\">Edit</a>", page);
            Assert.Contains("<a href=\"CrawledLog.aspx?configid=" + id + "&amp;titleid=4\">Crawled Log</a>", page);
            // The crawlstate values are 1 to start, 2 to stop and 3 to delete the job.
            Assert.Contains("<a href=\"CrawlConfig.aspx?configid=" + id + "&amp;crawlstate=1\">Start Crawl</a>", page);
            Assert.Contains("<a href=\"CrawlConfig.aspx?configid=" + id + "&amp;crawlstate=2\">Stop Crawl</a>", page);
            Assert.Contains("<a href=\"CrawlConfig.aspx?configid=" + id + "&amp;crawlstate=3\">Delete</a>", page);
            // (.(?!</tr>))* consumes only characters not followed by </tr>, so the Idle cell must
            // be in the same table row as the job's name. Because . does not match a line break,
            // that row must also be on one line.
            Assert.Matches("list job</a>(.(?!</tr>))*<td[^>]*>Idle</td>", page);
        }

        [Fact]
        public void CrawlState_StartsStopsAndDeletesTheJobNamed()
        {
            long id = AddJob("state job");
            long other = AddJob("other job");

            Get("CrawlConfig.aspx?configid=" + id + "&crawlstate=1");
            // Starting sets StateID 1 with its name and adds one CrawlTask row for the job.
            Assert.Equal("1 Crawling", State(id));
            Assert.Equal(1, Rows("select * from CrawlTask where ConfigID=@value", id).Rows.Count);
            Get("CrawlConfig.aspx?configid=" + id + "&crawlstate=2");
            Assert.Equal("2 Stopping Crawl", State(id));
            // An unknown crawlstate (7), and a delete with no configid, must both leave the job in
            // the stopping state.
            Get("CrawlConfig.aspx?configid=" + id + "&crawlstate=7");
            Get("CrawlConfig.aspx?crawlstate=3");
            Assert.Equal("2 Stopping Crawl", State(id));
            Get("CrawlConfig.aspx?configid=" + id + "&crawlstate=3");
            // Delete removes only this job's row; the other job stays at 0 Idle.
            Assert.Equal(0, Rows("select * from Config where ID=@value", id).Rows.Count);
            Assert.Equal("0 Idle", State(other));
        }

        [Fact]
        public void Add_SaveInsertsIdleJobAndCancelDoesNot()
        {
            string url = "CrawlConfigAdd.aspx?titleid=2";
            // Typed lines are joined on CRLF in the form and stored joined by "#####":
            // "a.htm\r\nb.htm" is saved as "a.htm#####b.htm".
            Dictionary<string, string> typed = Typed("added job", "1", "a.htm\r\nb.htm");

            Assert.Equal("/CrawlConfig.aspx", PostForm(url, typed, "Save"));
            AssertSaved(Rows("select * from Config where ConfigName=@value", "added job").Rows[0], typed, "a.htm#####b.htm");

            // AssertSaved has already rewritten DisableLinks in this dictionary to its stored
            // form; Cancel ignores the value anyway.
            typed["ConfigName"] = "cancelled job";
            Assert.Equal("/CrawlConfig.aspx", PostForm(url, typed, "Cancel"));
            Assert.Equal(0, Rows("select * from Config where ConfigName=@value", "cancelled job").Rows.Count);
        }

        [Fact]
        public void Edit_OpensStoredValuesAndSaveUpdatesThatJob()
        {
            long id = AddJob("edited job");
            long other = AddJob("untouched job");
            string url = "CrawlConfigEdit.aspx?configid=" + id + "&titleid=3";

            string page = Get(url);
            Assert.Contains("value=\"edited job\"", page);
            // The stored "x.htm#####y.htm" is shown one link per line, after a line break that
            // follows the opening tag.
            Assert.Contains(">\r\nx.htm\r\ny.htm</textarea>", page);
            // SaveStyle 1 is shown as the selected TXT option.
            Assert.Contains("<option selected=\"selected\" value=\"1\">TXT</option>", page);

            Assert.Equal("/CrawlConfig.aspx", PostForm(url, Typed("cancelled edit", "0", "c.htm"), "Cancel"));
            DataRow job = Rows("select * from Config where ID=@value", id).Rows[0];
            // Cancel must leave name, save style and links exactly as AddJob stored them.
            Assert.Equal("edited job|1|x.htm#####y.htm", job["ConfigName"] + "|" + job["SaveStyle"] + "|" + job["DisableLinks"]);

            Dictionary<string, string> typed = Typed("saved edit", "0", "c.htm\r\nd.htm");
            Assert.Equal("/CrawlConfig.aspx", PostForm(url, typed, "Save"));
            AssertSaved(Rows("select * from Config where ID=@value", id).Rows[0], typed, "c.htm#####d.htm");
            Assert.Equal("untouched job", Rows("select * from Config where ID=@value", other).Rows[0]["ConfigName"]);

            // With no job 0, the page answers with an error status, so WebClient throws. The error
            // page body is still readable from the response.
            WebException missing = Assert.Throws<WebException>(() => Get("CrawlConfigEdit.aspx?configid=0&titleid=3"));
            using (StreamReader error = new StreamReader(missing.Response.GetResponseStream()))
            {
                Assert.Contains("exceptionMessage\">The crawl job could not be loaded: ", error.ReadToEnd());
            }
        }

        [Fact]
        public void CrawledLog_ListsOnlyTheLinksOfTheJobNamed()
        {
            long id = AddJob("logged job");
            long other = AddJob("other logged job");
            // One link is seeded for each job, so the log must show this job's link and not the
            // other's.
            Rows("insert into links (configid, orglink, pointlink, processed, crawldate) values (@value, 'http://site/a.htm', 'http://site/', 1, '2026-12-01 10:00')", id);
            Rows("insert into links (configid, orglink, pointlink, processed, crawldate) values (@value, 'http://other/b.htm', 'http://other/', 1, '2026-12-02 11:00')", other);

            string page = Get("CrawledLog.aspx?configid=" + id + "&titleid=4");

            // The cells are shown in the order original link, pointing link, then crawl date, with
            // the date in the same form as it was inserted.
            Assert.Matches("<td[^>]*>http://site/a.htm</td><td[^>]*>http://site/</td><td[^>]*>2026-12-01 10:00</td>", page);
            Assert.DoesNotContain("http://other/b.htm", page);
            // Without a configid, this job's links are not listed.
            Assert.DoesNotContain("http://site/a.htm", Get("CrawledLog.aspx?titleid=4"));
        }

        [Fact]
        public void Title_NamesEachPageAndFallsBackToCrawlerConfig()
        {
            string[] titles = { "Crawler Config", "Add Content Source", "Edit Content Source", "Crawled Log" };
            // For example, titleid=2 must show titles[1], "Add Content Source"; the log page is
            // used for all four because the title does not depend on the page.
            for (int titleId = 1; titleId <= titles.Length; titleId++)
            {
                Assert.Contains(">" + titles[titleId - 1] + "</span>", Get("CrawledLog.aspx?titleid=" + titleId));
            }
            Assert.Contains(">Crawler Config</span>", Get("CrawledLog.aspx"));
            // Both a missing titleid and an out-of-range one (9) fall back to the first title.
            Assert.Contains(">Crawler Config</span>", Get("CrawledLog.aspx?titleid=9"));
        }

        /// <summary>
        /// The 16 values line up with the first 16 FormFields entries, so value i goes under
        /// FormFields[i]. For example, i=13 puts saveStyle under SaveStyle. Save and Cancel are
        /// left out, so PostForm adds only the pressed button.
        /// </summary>
        private static Dictionary<string, string> Typed(string name, string saveStyle, string disableLinks)
        {
            string[] values = { name, "http://start/", "http://login/", "user", "pwd", "tbUser", "tbPwd", "tbConfirm", "imgConfirm", "btLogin", "10", "20", "3", saveStyle, disableLinks, "/sites/crawl" };
            Dictionary<string, string> typed = new Dictionary<string, string>();
            for (int i = 0; i < values.Length; i++)
            {
                typed[FormFields[i]] = values[i];
            }
            return typed;
        }

        /// <summary>
        /// The job's row holds each typed value, the links as stored, and the job is Idle.
        /// </summary>
        private static void AssertSaved(DataRow job, Dictionary<string, string> typed, string storedLinks)
        {
            // This overwrites the caller's dictionary, so the typed multi-line value is lost after
            // the call.
            typed["DisableLinks"] = storedLinks;
            foreach (KeyValuePair<string, string> field in typed)
            {
                // Every form field name must also be a Config column. ToString lets numeric
                // columns compare as text, as in LoadInterval against "10".
                Assert.Equal(field.Value, job[field.Key].ToString());
            }
            Assert.Equal("0 Idle", job["StateID"] + " " + job["StateName"]);
        }

        /// <summary>
        /// Posts the form as a browser does: the page's hidden fields, the typed values under the
        /// names the page gave its fields, and the button pressed. Returns where it redirects.
        /// </summary>
        private static string PostForm(string url, Dictionary<string, string> typed, string button)
        {
            // The page is fetched first so its current hidden fields go back with the post, as a
            // browser would send them.
            string page = Get(url);
            StringBuilder body = new StringBuilder();
            foreach (Match hidden in Regex.Matches(page, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]+\" value=\"([^\"]*)\""))
            {
                // Hidden values are HTML-decoded from the markup, then URL-encoded for the body.
                body.Append(hidden.Groups[1].Value + "=" + Uri.EscapeDataString(WebUtility.HtmlDecode(hidden.Groups[2].Value)) + "&");
            }
            // Fields are matched in document order and paired with FormFields by position. The
            // post uses whatever name the page rendered for each field, while the value is chosen
            // by the expected field. The count check fails the test if the form gains, loses or
            // reorders fields.
            MatchCollection fields = Regex.Matches(page, "<(?:input type=\"(?:text|submit)\"|select|textarea)[^>]* name=\"([^\"]+)\"");
            Assert.Equal(FormFields.Length, fields.Count);
            for (int i = 0; i < fields.Count; i++)
            {
                // A typed value wins. The pressed button is sent with its own name as value, for
                // example Save=Save. Every other field, including the other button, is left out.
                string value = typed.ContainsKey(FormFields[i]) ? typed[FormFields[i]] : FormFields[i] == button ? button : null;
                if (value != null)
                {
                    body.Append(Uri.EscapeDataString(fields[i].Groups[1].Value) + "=" + Uri.EscapeDataString(value) + "&");
                }
            }

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Site + url);
            request.Method = "POST";
            // Redirects are not followed, so the 302 and its Location header can be returned to
            // the caller.
            request.AllowAutoRedirect = false;
            request.Referer = Site + url;
            request.ContentType = "application/x-www-form-urlencoded";
            byte[] data = Encoding.UTF8.GetBytes(body.ToString());
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                Assert.Equal(HttpStatusCode.Found, response.StatusCode);
                return response.Headers["Location"];
            }
        }

        private static string Get(string url)
        {
            using (WebClient client = new WebClient())
            {
                // DownloadString throws a WebException on an error status, which the edit test
                // relies on.
                return client.DownloadString(Site + url);
            }
        }

        private static long AddJob(string name)
        {
            Rows("insert into Config (ConfigName, StartUrl, SaveStyle, DisableLinks, StateName, StateID) values (@value, 'http://start/', 1, 'x.htm#####y.htm', 'Idle', 0)", name);
            // max(ID) picks the newest row with this name, since earlier runs may have left rows
            // with the same name. The cast expects ID to come back as a 64-bit integer.
            return (long)Rows("select max(ID) from Config where ConfigName=@value", name).Rows[0][0];
        }

        private static string State(object id)
        {
            DataRow job = Rows("select * from Config where ID=@value", id).Rows[0];
            // Returns the state as "id name", for example "1 Crawling".
            return job["StateID"] + " " + job["StateName"];
        }

        /// <summary>
        /// Runs SQL on the database that crawlconfig.xml names, with one parameter @value.
        /// </summary>
        private static DataTable Rows(string sql, object value)
        {
            // Uses the same connection string the installer wrote, so the tests see the database
            // the pages use.
            using (SqlConnection connection = new SqlConnection(Utility.GetParameterString(Environment.SystemDirectory, "//server[@type=\"dest\"]", "cnnstring")))
            {
                SqlDataAdapter adapter = new SqlDataAdapter(sql, connection);
                // The value is always bound as text, whatever its type, including numeric IDs.
                adapter.SelectCommand.Parameters.AddWithValue("@value", value.ToString());
                DataTable table = new DataTable();
                // Fill opens and closes the connection itself; insert statements run through it
                // too and return an empty table.
                adapter.Fill(table);
                return table;
            }
        }
    }
}
