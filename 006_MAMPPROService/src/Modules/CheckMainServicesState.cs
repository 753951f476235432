/*
 * Runs two background threads, each serving one named pipe in a loop. One pipe is out-only: it
 * sends every connecting client the same two-line text, pairing the DNS and SMTP service constants
 * with the running-state constant. The other pipe is in-only: it reads one length-prefixed string
 * from each client and only logs it. dowork starts both threads; onStop clears their volatile
 * flags and then connects a throwaway client to each pipe so the blocked loops can exit.
 * StreamString defines the framing, and ReadFileToStream sends a file's text through it.
 */
using Logger;
using MAMPCore;
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;

namespace MAMPPROService.Modules
{
    /// <summary>
    /// Responsibilities of this class: create pipe, and send state to pipe when asked.
    /// </summary>
    class CheckMainServicesState
    {
        /// <summary>
        /// Both thread fields stay null until dowork runs, and onStop uses that to skip pipes that
        /// were never served.
        /// </summary>
        Thread threadService;
        Thread threadPipeCommandService;

        LoggerToFile log = null;
        /// <summary>
        /// Volatile bools read across threads, and each loop only checks them after
        /// WaitForConnection returns. A thread blocked waiting does not stop until one
        /// more client connects, so onStop connects one client to each pipe.
        /// </summary>
        volatile bool work = true;
        volatile bool workCommandObject = true;
        public CheckMainServicesState()
        {
            log = new LoggerToFile("mampstateservice.log");
        }
        public void dowork()
        {
            log.Add2Log("I", "Starting state service.");

            threadService = new Thread(() =>
            {
                while (work)
                {
                    try
                    {
                        // A new server instance is created for each client and disposed at the end
                        // of the pass, which frees the pipe name for the next iteration.
                        using (NamedPipeServerStream pipeServer =
                            new NamedPipeServerStream(Constants.NamedPipeMAMPRO, PipeDirection.Out))
                        {
                            pipeServer.WaitForConnection();

                            using (StreamWriter sw = new StreamWriter(pipeServer))
                            {
                                // AutoFlush pushes the WriteLine straight into the pipe instead of
                                // leaving it buffered in the writer.
                                sw.AutoFlush = true;

                                // The reply is "<DNS>:<running>\n<SMTP>:<running>", and WriteLine
                                // adds a final newline; nothing in it changes between clients.
                                var toSend = Constants.NamedPipeMAMPRO_DNSService + ":" + Constants.NamedPipeMAMPRO_StateRunning + "\n" +
                                        Constants.NamedPipeMAMPRO_SMTPService + ":" + Constants.NamedPipeMAMPRO_StateRunning;
                                sw.WriteLine(toSend);
                            }




                        }
                    }
                    catch (Exception e)
                    {
                        // Logging and continuing keeps the loop alive after a failed client, for
                        // example the wake-up client from onStop that disconnects before the reply
                        // is written.
                        log.Add2Log("E", "There was an error in pipe connection: " + e.Message);
                    }
                }
            });


            threadService.Start();





            StartStopInnerService();
        }

        void StartStopInnerService()
        {
            threadPipeCommandService = new Thread(() =>
            {
                while (workCommandObject)
                {
                    try
                    {
                        // In-only, so this server reads and never replies to the client.
                        using (NamedPipeServerStream pipeServer =
                            new NamedPipeServerStream(Constants.NamedPipeMAMPRODNS, PipeDirection.In))
                        {
                            log.Add2Log("I", "MAMPRO Command Process object created");
                            log.Add2Log("I", "MAMPRO Command Process named pipe waiting for client connection...");
                            pipeServer.WaitForConnection();

                            log.Add2Log("I", "Client connected to Command Process.");

                            StreamString ss = new StreamString(pipeServer);

                            // Blocks until the two-byte length and the body arrive; the command is
                            // logged and no action is taken on it.
                            string cmd = ss.ReadString();

                            log.Add2Log("I", "operation:" + cmd);
                        }
                    }
                    catch (Exception e)
                    {
                        log.Add2Log("E", "There was an error in pipe connection: " + e.Message);
                    }
                }
            });


            threadPipeCommandService.Start();
        }

        /// <summary>
        /// Both flags are cleared before either pipe is woken, so each loop sees false right after
        /// its WaitForConnection returns and does not open another server.
        /// </summary>
        public void onStop()
        {
            if (threadService != null)
            {
                work = false;
                log.Add2Log("I", "Stopping states service.");
            }

            if (threadPipeCommandService != null)
            {
                workCommandObject = false;
                log.Add2Log("I", "Stopping command object.");
            }

            if (threadService != null)
            {
                // The client uses the direction opposite to the server's, so the out-only state
                // pipe accepts the connection.
                WakePipe(Constants.NamedPipeMAMPRO, PipeDirection.In);
            }

            if (threadPipeCommandService != null)
            {
                WakePipe(Constants.NamedPipeMAMPRODNS, PipeDirection.Out);
            }
        }

        /// <summary>
        /// Connects and immediately disconnects, waiting at most 1000 ms; a timeout or other error
        /// is logged, not thrown, so onStop always returns.
        /// </summary>
        private void WakePipe(string pipeName, PipeDirection direction)
        {
            try
            {
                using (NamedPipeClientStream client = new NamedPipeClientStream(".", pipeName, direction))
                {
                    client.Connect(1000);
                }
            }
            catch (Exception e)
            {
                log.Add2Log("E", "There was an error in pipe connection: " + e.Message);
            }
        }

        /// <summary>
        /// Frames each string as a two-byte big-endian length followed by its UTF-16 little-endian
        /// bytes, with no byte order mark.
        /// </summary>
        public class StreamString
        {
            private Stream ioStream;
            private UnicodeEncoding streamEncoding;

            public StreamString(Stream ioStream)
            {
                this.ioStream = ioStream;
                streamEncoding = new UnicodeEncoding();
            }

            public string ReadString()
            {
                int len = 0;

                // For example, prefix bytes 0x01 and 0x02 give len = 1*256 + 2 = 258, which is 129
                // UTF-16 characters.
                len = ioStream.ReadByte() * 256;
                len += ioStream.ReadByte();
                var inBuffer = new byte[len];
                ioStream.Read(inBuffer, 0, len);

                return streamEncoding.GetString(inBuffer);
            }

            public int WriteString(string outString)
            {
                byte[] outBuffer = streamEncoding.GetBytes(outString);
                int len = outBuffer.Length;
                // The length must fit in two bytes, so only the first 65535 bytes of a longer
                // string are sent.
                if (len > UInt16.MaxValue)
                {
                    len = (int)UInt16.MaxValue;
                }

                // For example, len 300 is written as 1 (300/256) and then 44 (300 & 255).
                ioStream.WriteByte((byte)(len / 256));
                ioStream.WriteByte((byte)(len & 255));
                ioStream.Write(outBuffer, 0, len);
                ioStream.Flush();

                // Reports the full encoded length plus the two prefix bytes, even when the body
                // was clamped.
                return outBuffer.Length + 2;
            }

        }

        /// <summary>
        /// Start reads the whole file as text and writes it as one framed string; file errors
        /// propagate to the caller.
        /// </summary>
        public class ReadFileToStream
        {
            private string fn;
            private StreamString ss;

            public ReadFileToStream(StreamString str, string filename)
            {
                fn = filename;
                ss = str;
            }

            public void Start()
            {
                string contents = File.ReadAllText(fn);
                ss.WriteString(contents);
            }
        }
        

    }
}
