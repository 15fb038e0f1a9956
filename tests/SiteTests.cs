/*
 * Integration tests that start the SilverlightWeb site with its start.sh script on port 18090 and
 * check its upload page and file handler over HTTP. They also call DBTool directly on the same
 * App_Data database. SiteFixture is built once for the test class: it waits until Default.aspx
 * answers, then points DataDirectory at the site's folder, and kills the server in Dispose. Each
 * test uses a Guid file name, so rows from other tests or earlier runs never match it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using SilverlightWeb.portlets.Silverlight_sample;
using FileInfo = SilverlightWeb.portlets.Silverlight_sample.FileInfo;
using Xunit;

namespace Tests
{
    public class SiteFixture : IDisposable
    {
        /// <summary>
        /// Goes four directory levels up from the test output folder to reach the site folder next
        /// to the tests.
        /// </summary>
        public static readonly string Site = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../SilverlightWeb"));
        /// <summary>
        /// The trailing slash lets relative paths such as "Default.aspx" resolve under the portlet
        /// folder; Link also builds its expected absolute href from this address.
        /// </summary>
        public readonly HttpClient Http = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:18090/portlets/Silverlight_sample/") };
        private readonly Process server;

        public SiteFixture()
        {
            ProcessStartInfo start = new ProcessStartInfo("bash", Path.Combine(Site, "start.sh")) { UseShellExecute = false };
            start.EnvironmentVariables["PORT"] = "18090";
            server = Process.Start(start);
            // Polls up to 240 times with 500 ms pauses, about two minutes. A refused connection
            // surfaces through .Result as an AggregateException and is ignored. If the site never
            // answers, the loop just ends and the tests fail later.
            for (int i = 0; i < 240; i++)
            {
                try { if (Http.GetAsync("Default.aspx").Result.IsSuccessStatusCode) break; }
                catch (AggregateException) { }
                Thread.Sleep(500);
            }
            // DBTool works on the site's own database.
            AppDomain.CurrentDomain.SetData("DataDirectory", Path.Combine(Site, "App_Data"));
        }

        public void Dispose()
        {
            Process.Start("kill", server.Id.ToString()).WaitForExit();
        }
    }

    public class SiteTests : IClassFixture<SiteFixture>
    {
        /// <summary>
        /// 20000 bytes whose values cycle through 0 to 255 because the cast truncates, so i = 256
        /// gives 0.
        /// </summary>
        private static readonly byte[] Bytes = Enumerable.Range(0, 20000).Select(i => (byte)i).ToArray();
        private readonly HttpClient http;

        public SiteTests(SiteFixture site)
        {
            http = site.Http;
        }

        private string Page()
        {
            return http.GetStringAsync("Default.aspx").Result;
        }

        private string Upload(string name)
        {
            MultipartFormDataContent form = new MultipartFormDataContent();
            // Copies the hidden ASP.NET fields whose names start with "__" from a fresh GET so the
            // server accepts the postback; the \1 backreference requires the id to equal the name.
            foreach (Match field in Regex.Matches(Page(), "name=\"(__\\w+)\" id=\"\\1\" value=\"([^\"]*)\""))
                form.Add(new StringContent(field.Groups[2].Value), field.Groups[1].Value);
            // This name/value pair tells the page that the upload button raised the postback.
            form.Add(new StringContent("Upload"), "video$UploadButton");
            // A null name sends the form without a file part, for the empty-upload case.
            if (name != null) form.Add(new ByteArrayContent(Bytes), "video$FileUpload1", name);
            return http.PostAsync("Default.aspx", form).Result.Content.ReadAsStringAsync().Result;
        }

        private static FileInfo Stored(string name)
        {
            // Single throws unless exactly one stored row has this name, which is why the tests
            // use unique names.
            return DBTool.getfileInfos().Single(f => f.name == name);
        }

        private string Link(FileInfo file)
        {
            // Rebuilds the exact anchor markup the page should contain; HtmlEncode turns a name
            // like "<i>x" into "&lt;i&gt;x".
            return "href=\"" + http.BaseAddress + "webFileHandler.ashx?mode=download_" + file.id + "\" visible=\"false\" style=\"visibility:hidden\" >" + WebUtility.HtmlEncode(file.name) + "</a>";
        }

        [Fact]
        public void PageListsEachStoredFile()
        {
            string name = Guid.NewGuid() + ".wav";
            DBTool.sendToDb(Bytes, name, "clip");
            Assert.Contains(Link(Stored(name)), Page());
        }

        [Fact]
        public void UploadStoresTheFileAndListsIt()
        {
            // The "<i>" prefix checks that the listing HTML-encodes the name.
            string name = "<i>" + Guid.NewGuid() + ".bin";
            string page = Upload(name);
            FileInfo file = Stored(name);
            // The upload stores the file name as the description as well.
            Assert.Equal(name, file.description);
            Assert.Equal(Bytes, DBTool.getFileContent(file.id.ToString()));
            Assert.Contains(Link(file), page);
        }

        [Fact]
        public void UploadWithNoFileStoresNothing()
        {
            int count = DBTool.getfileInfos().Count;
            // After a postback with no file, the page still renders the upload button.
            Assert.Contains("video$UploadButton", Upload(null));
            Assert.Equal(count, DBTool.getfileInfos().Count);
        }

        [Fact]
        public void DownloadSendsTheStoredBytesAsAnAttachment()
        {
            string name = Guid.NewGuid() + ".wav";
            DBTool.sendToDb(Bytes, name, name);
            HttpResponseMessage response = http.GetAsync("webFileHandler.ashx?mode=download_" + Stored(name).id).Result;
            Assert.Equal(Bytes, response.Content.ReadAsByteArrayAsync().Result);
            Assert.Equal("attachment", response.Content.Headers.ContentDisposition.DispositionType);
            Assert.Equal(name, response.Content.Headers.ContentDisposition.FileName);
        }

        [Theory]
        [InlineData("?mode=play", "Request mode: play not supported.")]
        [InlineData("", "Object reference not set to an instance of an object")]
        [InlineData("?mode=download_x", "Input string was not in a correct format.")]
        public void BadDownloadAnswers500WithTheMessage(string query, string message)
        {
            HttpResponseMessage response = http.GetAsync("webFileHandler.ashx" + query).Result;
            Assert.Equal(500, (int)response.StatusCode);
            Assert.Equal(message, response.ReasonPhrase);
        }

        [Fact]
        public void SendToDbStoresAFileFromDiskAndRefusesAnEmptyOne()
        {
            string name = Guid.NewGuid() + ".wav", path = Path.GetTempFileName();
            File.WriteAllBytes(path, Bytes);
            DBTool.sendToDb(path, name, "clip");
            Assert.Equal(Bytes, DBTool.getFileContent(Stored(name).id.ToString()));
            File.WriteAllBytes(path, new byte[0]);
            // Reuses the same name with a zero-length file, which sendToDb rejects with an
            // ApplicationException.
            Assert.Equal("Empty File", Assert.Throws<ApplicationException>(() => DBTool.sendToDb(path, name, "clip")).Message);
            File.Delete(path);
        }

        [Fact]
        public void DeleteInDbRemovesTheFileFromThePage()
        {
            string name = Guid.NewGuid() + ".wav";
            DBTool.sendToDb(Bytes, name, name);
            FileInfo file = Stored(name);
            Assert.True(DBTool.deleteInDB(file.id));
            Assert.DoesNotContain(Link(file), Page());
            Assert.DoesNotContain(DBTool.getfileInfos(), f => f.id == file.id);
        }
    }
}
