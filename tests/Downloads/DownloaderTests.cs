using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using PrivaNia.Downloads;
using Xunit;

namespace Tests.Downloads
{
    // The download library against a small HTTP server on a loopback address: /a.txt and /b.txt answer
    // their names, /slow.bin trickles for a few seconds, anything else is 404.
    public class DownloaderTests : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string baseUrl;
        private readonly string folder = Path.Combine(Path.GetTempPath(), "downloader-" + Guid.NewGuid().ToString("N"));

        public DownloaderTests()
        {
            // Next(20000) gives 0 to 19999, so the port lies in 20000 to 39999.
            int port = 20000 + new Random().Next(20000);
            baseUrl = $"http://127.0.0.1:{port}/";
            listener.Prefixes.Add(baseUrl);
            listener.Start();
            // Serve runs on the thread pool and is not awaited, so the constructor returns while
            // the listener keeps accepting requests.
            Task.Run(Serve);
            Directory.CreateDirectory(folder);
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // Once Dispose closes the listener, GetContextAsync throws, and the loop ends
                // instead of faulting.
                try { context = await listener.GetContextAsync(); } catch { return; }
                // Each request gets its own task, so a slow.bin stream does not hold up other
                // requests on the same listener.
                _ = Task.Run(async () =>
                {
                    string path = context.Request.Url.AbsolutePath;
                    try
                    {
                        if (path == "/slow.bin")
                        {
                            // The declared length matches the body: 100 chunks of 1000 zero bytes,
                            // sent with a 50 ms pause after each, so a full transfer takes about 5
                            // seconds.
                            context.Response.ContentLength64 = 100000;
                            for (int i = 0; i < 100; i++)
                            {
                                await context.Response.OutputStream.WriteAsync(new byte[1000], 0, 1000);
                                await Task.Delay(50);
                            }
                        }
                        else if (path == "/a.txt" || path == "/b.txt")
                        {
                            byte[] body = Encoding.UTF8.GetBytes("body of " + path);
                            context.Response.ContentLength64 = body.Length;
                            await context.Response.OutputStream.WriteAsync(body, 0, body.Length);
                        }
                        else
                            context.Response.StatusCode = 404;
                        // Closing the response ends the body; for the 404 branch it sends the
                        // status with no body.
                        context.Response.Close();
                    }
                    catch { }
                });
            }
        }

        /// <summary>
        /// Runs after each test; Directory.Delete with true also removes the sub folder and any
        /// file a downloader left behind.
        /// </summary>
        public void Dispose()
        {
            listener.Close();
            Directory.Delete(folder, true);
        }

        private static void WaitUntil(Func<bool> condition)
        {
            // Polls every 20 ms for up to 20 seconds of wall time; the final Assert checks the
            // condition once more, so a timeout fails the test with "timed out" instead of hanging
            // it.
            DateTime end = DateTime.Now.AddSeconds(20);
            while (!condition() && DateTime.Now < end)
                Thread.Sleep(20);
            Assert.True(condition(), "timed out");
        }

        private DownloaderArgs ToDisk(string name, Action done = null)
        {
            // The target goes to folder/sub/name and the temporary file to folder/name.tmp, which
            // lets the tests check with one "*.tmp" search of folder that no temporary file is
            // left.
            return new DownloaderArgs(Path.Combine(folder, "sub", name), baseUrl + name, Path.Combine(folder, name + ".tmp"), done ?? (() => { }));
        }

        [Fact]
        public void TwoFilesToDiskInOneDownloader()
        {
            int finished = 0, a = 0, b = 0;
            string error = null;
            Downloader downloader = Downloader.New(() => finished++, e => error = e, ToDisk("a.txt", () => a++), ToDisk("b.txt", () => b++));

            WaitUntil(() => downloader.IsDone);
            // The extra 100 ms lets any callback that still arrives after IsDone be counted before
            // the exact counts below are checked.
            Thread.Sleep(100);

            Assert.Null(error);
            Assert.Equal("body of /a.txt", File.ReadAllText(Path.Combine(folder, "sub", "a.txt")));
            Assert.Equal("body of /b.txt", File.ReadAllText(Path.Combine(folder, "sub", "b.txt")));
            Assert.Empty(Directory.GetFiles(folder, "*.tmp"));
            // Each per-file callback and the overall finish callback fire exactly once, and no
            // error is reported.
            Assert.Equal((1, 1, 1), (a, b, finished));
            Assert.Equal(downloader.DownloadCount, downloader.Current);
            Assert.Equal(2, downloader.DownloadCount);
        }

        [Fact]
        public void ToMemoryHandsTheBodyToItsCallback()
        {
            string body = null;
            Downloader downloader = Downloader.New(() => { }, e => { }, new DownloaderArgs(baseUrl + "a.txt", s => body = s));

            WaitUntil(() => downloader.IsDone);

            Assert.Equal("body of /a.txt", body);
        }

        [Fact]
        public void MissingFileStopsTheDownloaderWithItsError()
        {
            bool finished = false;
            string error = null;
            // With the extra true argument, the 404 on the first file ends the whole run: a.txt is
            // never written, the finish callback never fires and the error reaches both the
            // callback and ErrorMessage.
            Downloader downloader = Downloader.New(() => finished = true, e => error = e, true, ToDisk("missing.txt"), ToDisk("a.txt"));

            WaitUntil(() => downloader.IsDone);

            Assert.Contains("404", error);
            Assert.Equal(error, downloader.ErrorMessage);
            Assert.False(finished);
            Assert.False(File.Exists(Path.Combine(folder, "sub", "a.txt")));
            Assert.Empty(Directory.GetFiles(folder, "*.tmp"));

            // A malformed address throws from New; a downloader made on another thread after it still starts
            Assert.Throws<UriFormatException>(() => Downloader.New(() => { }, e => { }, new DownloaderArgs("no address", s => { })));
            // A background thread, so if New blocks, the hung thread cannot keep the test process
            // alive after Join gives up at 5 seconds.
            Thread next = new Thread(() => Downloader.New(() => { }, e => { }, new DownloaderArgs(baseUrl + "a.txt", s => { }))) { IsBackground = true };
            next.Start();
            Assert.True(next.Join(5000), "Downloader.New blocked");
        }

        [Fact]
        public void CancelEndsARunningDownload()
        {
            Downloader downloader = Downloader.New(() => { }, e => { }, ToDisk("slow.bin"));
            // 300 ms into a body that takes about 5 seconds, so the download is certainly still
            // running.
            Thread.Sleep(300);
            Assert.False(downloader.IsDone);

            downloader.Cancel();

            WaitUntil(() => downloader.IsDone);
            // A cancelled download leaves no file at its target path.
            Assert.False(File.Exists(Path.Combine(folder, "sub", "slow.bin")));
        }
    }
}
