/*
 * Starts SimpleHTTPServer on a new temporary folder and fetches three paths from it over HTTP: a
 * page, a file in a subfolder, and a name that does not exist. The checks cover the status code,
 * the media type chosen from the file extension, and the body returned byte for byte.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using WinUInative;
using Xunit;

namespace WinUInative.Tests
{
    public class SimpleHTTPServerTests
    {
        [Fact]
        public async Task ServesHelpFolderAndAnswers404ForMissingFile()
        {
            // A GUID in the folder name keeps parallel or repeated runs from sharing files.
            string _Folder = Path.Combine(Path.GetTempPath(), "help_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(_Folder, "images"));
            File.WriteAllText(Path.Combine(_Folder, "TorsaNex.html"), "<html><body>TorsaNex help</body></html>");
            File.WriteAllBytes(Path.Combine(_Folder, "images", "logo.png"), new byte[] { 0x89, 0x50, 0x4E, 0x47 });
            // The server is created before the try, so the finally block runs only once there is a
            // server to stop.
            SimpleHTTPServer _Server = new SimpleHTTPServer(_Folder);
            try
            {
                using (HttpClient _Client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) })
                {
                    // The address frmMain gives the help window.
                    HttpResponseMessage _Page = await _Client.GetAsync(string.Format("http://localhost:{0}/TorsaNex.html", _Server.Port));
                    Assert.Equal(HttpStatusCode.OK, _Page.StatusCode);
                    Assert.Equal("text/html", _Page.Content.Headers.ContentType.MediaType);
                    Assert.Contains("TorsaNex help", await _Page.Content.ReadAsStringAsync());

                    HttpResponseMessage _Image = await _Client.GetAsync(string.Format("http://127.0.0.1:{0}/images/logo.png", _Server.Port));
                    Assert.Equal("image/png", _Image.Content.Headers.ContentType.MediaType);
                    Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, await _Image.Content.ReadAsByteArrayAsync());

                    // A name with no file behind it must get 404 rather than an error or an empty
                    // 200.
                    HttpResponseMessage _Missing = await _Client.GetAsync(string.Format("http://127.0.0.1:{0}/Missing.html", _Server.Port));
                    Assert.Equal(HttpStatusCode.NotFound, _Missing.StatusCode);
                }
            }
            finally
            {
                // The server is stopped before the folder is deleted, so deletion happens only
                // after it has stopped serving.
                _Server.Stop();
                Directory.Delete(_Folder, true);
            }
        }
    }
}
