using System.Net.Sockets;
using System.Text;

namespace ModuleMemcached
{
    /// <summary>
    /// A plain TCP client for a line-based server such as memcached: sends a command's text and
    /// returns what the server answers.
    /// </summary>
    public class TelnetClient
    {
        private readonly string host;
        private readonly int port;

        public TelnetClient(string host, int port)
        {
            this.host = host;
            this.port = port;
        }

        /// <summary>
        /// Waits up to two seconds for the answer to begin and then reads on while more of it
        /// arrives within 200 ms; an empty string when the server says nothing.
        /// </summary>
        public string SendCommand(string command)
        {
            using (var client = new TcpClient(host, port))
            {
                var stream = client.GetStream();
                var bytes = Encoding.ASCII.GetBytes(command);
                stream.Write(bytes, 0, bytes.Length);

                var answer = new StringBuilder();
                var buffer = new byte[4096];
                var waitMicroseconds = 2000000;
                while (client.Client.Poll(waitMicroseconds, SelectMode.SelectRead))
                {
                    var read = stream.Read(buffer, 0, buffer.Length);
                    if (read == 0)
                    {
                        break;
                    }
                    answer.Append(Encoding.ASCII.GetString(buffer, 0, read));
                    waitMicroseconds = 200000;
                }
                return answer.ToString();
            }
        }
    }
}
