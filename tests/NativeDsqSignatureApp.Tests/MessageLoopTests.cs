/*
 * Runs the built program as a child process under mono and talks to it over its standard streams,
 * one framed message at a time: a 4-byte length in the machine's byte order (BitConverter), then
 * that many bytes of UTF-8 JSON. Start redirects both streams, Exchange writes one request and
 * then blocks until the whole reply has arrived, and ReadExactly loops until the requested byte
 * count is filled. The test sends command code 3 and then code 2, and expects each reply to echo
 * its id and the program to end by itself.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Xunit;

namespace NativeDsqSignatureApp.Tests
{
    public class MessageLoopTests
    {
        public static Process Start(String exePath)
        {
            // The path is quoted so that a folder containing spaces still reaches mono as one
            // argument.
            ProcessStartInfo startInfo = new ProcessStartInfo("mono", "\"" + exePath + "\"");
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardInput = true;
            startInfo.RedirectStandardOutput = true;
            return Process.Start(startInfo);
        }

        public static String Exchange(Process program, String request)
        {
            Byte[] message = Encoding.UTF8.GetBytes(request);
            Stream stdin = program.StandardInput.BaseStream;
            // The prefix counts UTF-8 bytes, not characters, so "Hélène" adds two bytes for each
            // é.
            stdin.Write(BitConverter.GetBytes(message.Length), 0, 4);
            stdin.Write(message, 0, message.Length);
            // Without the flush the request could stay buffered here while the read below blocks,
            // and neither side would proceed.
            stdin.Flush();

            Stream stdout = program.StandardOutput.BaseStream;
            Byte[] reply = new Byte[BitConverter.ToInt32(ReadExactly(stdout, 4), 0)];
            return Encoding.UTF8.GetString(ReadExactly(stdout, reply.Length));
        }

        private static Byte[] ReadExactly(Stream stream, Int32 count)
        {
            Byte[] buffer = new Byte[count];
            for (Int32 read = 0; read < count; )
            {
                Int32 n = stream.Read(buffer, read, count - read);
                // Read returns 0 once the program has closed stdout; without this check the loop
                // would spin forever instead of failing.
                Assert.True(n > 0, "the program closed its output");
                read += n;
            }
            return buffer;
        }

        [Fact]
        public void NoOpThenKillAnswerEachAndEndTheProgram()
        {
            using (Process program = Start(typeof(RequestProcessorService).Assembly.Location))
            {
                String first = Exchange(program, "{\"commandCode\":3,\"id\":\"Hélène\"}");
                String second = Exchange(program, "{\"commandCode\":2,\"id\":\"2\"}");

                Assert.Contains("\"errorCode\":0", first);
                Assert.Contains("\"id\":\"Hélène\"", first);
                Assert.Contains("\"errorCode\":0", second);
                Assert.Contains("\"id\":\"2\"", second);
                // WaitForExit gives false if the program is still running after ten seconds.
                Assert.True(program.WaitForExit(10000));
            }
        }
    }
}
