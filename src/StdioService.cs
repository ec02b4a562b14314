/*
 * Implements length-prefixed stdio framing: each message is a 4-byte length followed by that many
 * UTF-8 bytes. Reading happens on a background thread that waits for startReadingEvent, reads one
 * message into the shared readMessage field and sets readingDoneEvent. After every read,
 * successful or timed out, the thread and both events are torn down and recreated, so a fresh
 * reader is waiting for the next call.
 */
using System;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Threading;

namespace NativeDsqSignatureApp
{
    public class StdioService: IStdioService
    {
        private AutoResetEvent readingDoneEvent;
        private String readMessage;
        private object readingThreadLock = 0;
        private Thread readingThread;
        private AutoResetEvent startReadingEvent;

        public StdioService()
        {	
            InitReading();
        }
        /// <summary>
        /// Use a separate thread to read the Standard output messages from Chrome
        /// Chrome has a timeout for each message it sends, and it can have only one
        /// message sent at a time.
        /// </summary>
        public String ReadInputMessage(Int32 timeoutInMilliseconds)
        {
            String readMessage = null;
            // Releases the reader thread created by the last InitReading; it has been blocked
            // waiting for this signal.
            startReadingEvent.Set();

            try
            {
                Boolean isReadingDone = readingDoneEvent.WaitOne(timeoutInMilliseconds);

                if (!isReadingDone)
                {
                    // The reader may still be blocked on standard input; CloseReading in the
                    // finally block aborts it.
                    throw new TimeoutException();
                }

                // Copied before CloseReading and InitReading, because the new reader thread clears
                // the field when it starts.
                readMessage = this.readMessage;
            }
            finally
            {
                CloseReading();
                InitReading();
            }

            return readMessage;
        }

        public void WriteOutputMessage(String outputMessage)
        {
            // Null or empty output is not written at all, so the other side receives nothing for
            // it.
            if (!String.IsNullOrEmpty(outputMessage))
            {
                using (Stream stdout = Console.OpenStandardOutput())
                {
                    Byte[] message = Encoding.UTF8.GetBytes(outputMessage);
                    // The length counts UTF-8 bytes, not characters; "{}" is 2 bytes, written as
                    // 02 00 00 00 on a little-endian machine.
                    Byte[] buffer = BitConverter.GetBytes(message.Length);
                    stdout.WriteByte(buffer[0]);
                    stdout.WriteByte(buffer[1]);
                    stdout.WriteByte(buffer[2]);
                    stdout.WriteByte(buffer[3]);
                    stdout.Write(message, 0, message.Length);
                }
            }
        }

        private void InitReading()
        {
            lock (readingThreadLock)
            {
                // A background thread, so it does not keep the process alive on its own.
                readingThread = new Thread(new ThreadStart(ReadStandardInput));
                readingThread.IsBackground = true;
                startReadingEvent = new AutoResetEvent(false);
                readingDoneEvent = new AutoResetEvent(false);
                readingThread.Start();
            }
        }

        private void CloseReading()
        {
            lock (readingThreadLock)
            {
                // A reader still blocked on input is aborted, so only one reader is left to
                // consume standard input.
                if (readingThread.IsAlive)
                {
                    readingThread.Abort();
                }

                startReadingEvent.Close();
                readingDoneEvent.Close();
            }
        }

        private void ReadStandardInput()
        {
            readMessage = String.Empty;
            startReadingEvent.WaitOne();

            using (Stream stdin = Console.OpenStandardInput())
            {
                Int32 length = 0;
                Byte[] buffer = new Byte[4];

                // The length uses the machine's byte order, matching how WriteOutputMessage
                // encodes it.
                stdin.Read(buffer, 0, 4);
                length = BitConverter.ToInt32(buffer, 0);
                Byte[] message = new Byte[length];

                for (Int32 i = 0; i < length; i++)
                {
                    // Bytes are read one at a time until the declared length is filled.
                    message[i] = (Byte)stdin.ReadByte();
                }
                readMessage = Encoding.UTF8.GetString(message);

                // A zero-length message kills the process; closed input produces the same, since
                // the length bytes stay zero.
                if (String.IsNullOrEmpty(readMessage))
                {					
					Process.GetCurrentProcess().Kill();
                }
            }

            // Not reached when the process is killed above.
            readingDoneEvent.Set();
        }
    }
}
