/*
 * Each test starts from a fresh GET, chains postbacks through SitePage and checks the cells of
 * gvTerminal and gvSelected and the alert scripts. The terminals are expected in id order, five to
 * a page, so row 3 of the first page is 541003. The sync test also reads what the API stub logged.
 */
using System.IO;
using System.Linq;
using System.Net;
using Xunit;

namespace AutoSyncronization.Tests
{
    // Drives the site that ./start.sh serves, with the sample rows of db/schema.sql.
    public class SyncronizationDeviceTests
    {
        /// <summary>
        /// Five levels above the test binaries, where the tests expect the API stub's output to be
        /// written.
        /// </summary>
        static readonly string BiostarLog = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", ".run", "biostar-api.log");

        [Fact]
        public void ListsTheTerminals()
        {
            string terminals = SitePage.Open().Grid("gvTerminal", "btnSelectDevice");

            Assert.Contains("<td>541001</td><td>Main Gate</td>", terminals);
            Assert.Contains("<td>541005</td><td>Store</td>", terminals);
            Assert.Contains("Page$2", terminals);
        }

        [Fact]
        public void SelectDeviceListsTheTickedTerminals()
        {
            var page = SitePage.Open();

            string selected = page.Press("btnSelectDevice", 2, 4).Grid("gvSelected", "btnSyncDevice");
            Assert.Contains("<td>541002</td>", selected);
            Assert.Contains("<td>541004</td>", selected);
            Assert.DoesNotContain("<td>541001</td>", selected);

            // This posts from the first page's HTML again, whose view state holds no selection,
            // and nothing is ticked, so the page only alerts.
            Assert.True(page.Press("btnSelectDevice").Alerts("Please Select Devices"));
        }

        [Fact]
        public void TicksAreKeptAcrossPages()
        {
            // Rows 1 to 5 are ticked on the first page while moving to page 2; the later selection
            // shows that those ticks were kept.
            var secondPage = SitePage.Open().Page("gvTerminal", 2, 1, 2, 3, 4, 5);
            Assert.Contains("<td>541006</td>", secondPage.Grid("gvTerminal", "btnSelectDevice"));

            var selected = secondPage.Press("btnSelectDevice", 1);
            string firstFive = selected.Grid("gvSelected", "btnSyncDevice");
            Assert.Contains("<td>541001</td>", firstFive);
            Assert.Contains("<td>541005</td>", firstFive);
            Assert.Contains("<td>541006</td>", selected.Page("gvSelected", 2, 1).Grid("gvSelected", "btnSyncDevice"));
        }

        [Fact]
        public void UntickingOnAPageDropsTheTerminal()
        {
            // Row 1 is ticked while leaving page 1 and comes back checked; the select press below
            // posts it unticked, which must drop it.
            var backOnFirst = SitePage.Open().Page("gvTerminal", 2, 1).Page("gvTerminal", 1);
            Assert.Contains("checked=\"checked\"", backOnFirst.Grid("gvTerminal", "btnSelectDevice"));

            Assert.True(backOnFirst.Press("btnSelectDevice").Alerts("Please Select Devices"));
        }

        [Fact]
        public void ClearSelectedEmptiesTheSelectionAndClearRedirects()
        {
            var selected = SitePage.Open().Press("btnSelectDevice", 1);

            Assert.DoesNotContain("<td>541001</td>", selected.Press("btnSelectClear").Grid("gvSelected", "btnSyncDevice"));
            // Found is the 302 redirect back to the page itself.
            var cleared = selected.Press("btn_Clear");
            Assert.Equal(HttpStatusCode.Found, cleared.Response.StatusCode);
            Assert.EndsWith("SyncronizationDevice.aspx", cleared.Response.Headers.Location.ToString());
        }

        [Fact]
        public void SyncDeviceSendsTheSelectedReaderIdsToTheApiServer()
        {
            // Only what the stub appends after this length belongs to this sync.
            long logged = new FileInfo(BiostarLog).Length;

            var synced = SitePage.Open().Press("btnSelectDevice", 3, 5).Press("btnSyncDevice");

            Assert.True(synced.Alerts("Device Syncronization its Completed"));
            string body;
            using (var log = new FileStream(BiostarLog, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                log.Seek(logged, SeekOrigin.Begin);
                body = new StreamReader(log).ReadToEnd();
            }
            // Ticked rows 3 and 5 give ids 541003 and 541005; the text must match the request body
            // exactly, spacing included.
            Assert.Contains("\"total\": \"2\", \"rows\": [{ \"id\": \"541003\" },{ \"id\": \"541005\" }]", body);
        }

        [Fact]
        public void SyncDeviceWithNothingSelectedAsksForDevices()
        {
            Assert.True(SitePage.Open().Press("btnSyncDevice").Alerts("Please Select Devices"));
        }

        [Fact]
        public void DecryptReversesEncryptAndRefusesForeignText()
        {
            string secret = Cryptographys.Encrypt("Server=127.0.0.1", "ENCRYPTION_KEY_PLACEHOLDER");

            Assert.Equal("Server=127.0.0.1", Cryptographys.Decrypt(secret, "ENCRYPTION_KEY_PLACEHOLDER"));
            // Text that Encrypt did not make decrypts to an empty string rather than throwing.
            Assert.Equal("", Cryptographys.Decrypt("not made by Encrypt", "ENCRYPTION_KEY_PLACEHOLDER"));
        }
    }
}
