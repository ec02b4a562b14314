/*
 * Tests the update command (code 4) against the program running as a child process. A local
 * HttpListener on a free loopback port stands in for the update server, and a copy of the program
 * in a fresh temp folder is the exe being replaced. The manifest path returns a version set by
 * each test, and every other path counts as a download and returns SERVED_BUILD. The manifest's
 * "../build.exe", relative to /garretor/static/nativeapp/configs/version-manifest.xml, resolves to
 * /garretor/static/nativeapp/build.exe and so gets the build bytes. A newer version must answer
 * "True", exit, swap in the served bytes and keep the old exe as .ori. An equal version must
 * answer "False", download nothing and leave no .ori.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace NativeDsqSignatureApp.Tests
{
    public class UpdateAppTests: IDisposable
    {
        private static Byte[] SERVED_BUILD = Encoding.ASCII.GetBytes("served build");
        private HttpListener server = new HttpListener();
        private String folder = Path.Combine(Path.GetTempPath(), "NativeDsqSignatureAppTests-" + Guid.NewGuid());
        private String exePath;
        private String baseUrl;
        /// <summary>
        /// Each test sets this before the program asks for the manifest; it is read on the serving
        /// thread.
        /// </summary>
        private String manifestVersion;
        private Int32 downloads;

        public UpdateAppTests()
        {
            // Binding to port 0 lets the system pick a free port, which is read back and released
            // so the HttpListener can take it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            baseUrl = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            server.Prefixes.Add(baseUrl);
            server.Start();
            // A background thread does not keep the test process alive if Dispose is never
            // reached.
            new Thread(Serve) { IsBackground = true }.Start();

            Directory.CreateDirectory(folder);
            exePath = Path.Combine(folder, "NativeDsqSignatureApp.exe");
            File.Copy(typeof(RequestProcessorService).Assembly.Location, exePath);
        }

        private void Serve()
        {
            while (server.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // GetContext blocks until a request arrives; Close in Dispose makes it throw
                    // HttpListenerException, which ends the thread.
                    context = server.GetContext();
                }
                catch (HttpListenerException)
                {
                    return;
                }
                Byte[] body = SERVED_BUILD;
                if (context.Request.Url.AbsolutePath == "/garretor/static/nativeapp/configs/version-manifest.xml")
                {
                    body = Encoding.UTF8.GetBytes("<item><version>" + manifestVersion + "</version><url>../build.exe</url></item>");
                }
                else
                {
                    // Interlocked is used because this runs on the serving thread while the test
                    // thread reads the count.
                    Interlocked.Increment(ref downloads);
                }
                context.Response.OutputStream.Write(body, 0, body.Length);
                // Closing the response sends it and ends the request, so the program's download
                // completes.
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            server.Close();
            // The recursive delete also removes the replaced exe and any .ori copy.
            Directory.Delete(folder, true);
        }

        private String UpdateRequest(String url)
        {
            // The URL is placed into the JSON unescaped, so it must contain no quotes or
            // backslashes.
            return "{\"commandCode\":4,\"commandData\":[\"" + url + "\"],\"id\":\"u\"}";
        }

        [Fact]
        public void NewerVersionReplacesTheExeKeepsTheOldOneAndEnds()
        {
            manifestVersion = "2.0.0.0";
            Byte[] original = File.ReadAllBytes(exePath);
            using (Process program = MessageLoopTests.Start(exePath))
            {
                String reply = MessageLoopTests.Exchange(program, UpdateRequest(baseUrl));

                Assert.Contains("\"commandResultData\":[\"True\"]", reply);
                Assert.True(program.WaitForExit(10000));
            }
            // The files are read only after the program has exited, once the replacement is
            // finished.
            Assert.Equal(SERVED_BUILD, File.ReadAllBytes(exePath));
            Assert.Equal(original, File.ReadAllBytes(exePath + ".ori"));
        }

        [Fact]
        public void UpdateAppRules()
        {
            manifestVersion = "1.0.0.0";
            using (Process program = MessageLoopTests.Start(exePath))
            {
                Assert.Contains("\"errorCode\":13", MessageLoopTests.Exchange(program, UpdateRequest("")));
                Assert.Contains("\"commandResultData\":[\"False\"]", MessageLoopTests.Exchange(program, UpdateRequest(baseUrl)));
                Assert.Contains("\"errorCode\":0", MessageLoopTests.Exchange(program, "{\"commandCode\":3,\"id\":\"n\"}"));
                // No exit command is sent here, so the program is killed before the file checks.
                program.Kill();
            }
            // Zero downloads shows the program fetched only the manifest when the version was not
            // newer.
            Assert.Equal(0, downloads);
            Assert.False(File.Exists(exePath + ".ori"));
        }
    }
}
