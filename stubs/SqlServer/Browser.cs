// Part of the SQL Server stand-in: the SQL Server Browser answer on UDP 127.0.0.1:1434.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    /// <summary>
    /// Answers the instance requests of SQL Server clients with this instance's name and TCP port.
    /// </summary>
    public class Browser
    {
        private readonly string instance;
        private readonly int port;
        private UdpClient udp;

        public Browser(string instance, int port)
        {
            this.instance = instance;
            this.port = port;
        }

        public void Start()
        {
            // Binds to loopback only, so other machines get no answer, unlike SQL Server Browser,
            // which listens on the machine's network interfaces.
            udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 1434));
            Thread thread = new Thread(Serve);
            thread.IsBackground = true;
            thread.Start();
        }

        private void Serve()
        {
            while (true)
            {
                IPEndPoint client = new IPEndPoint(IPAddress.Any, 0);
                byte[] request;
                try
                {
                    request = udp.Receive(ref client);
                }
                catch (SocketException)
                {
                    continue;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                if (request.Length == 0)
                {
                    continue;
                }
                // 0x02/0x03: every instance; 0x04 + name: one instance.
                bool all = request[0] == 0x02 || request[0] == 0x03;
                bool one = request[0] == 0x04 && string.Equals(Encoding.ASCII.GetString(request, 1, request.Length - 1).TrimEnd('\0'), instance, StringComparison.OrdinalIgnoreCase);
                if (!all && !one)
                {
                    continue;
                }
                // The version is fixed here, whereas SQL Server Browser reports each instance's
                // installed version.
                byte[] text = Encoding.ASCII.GetBytes("ServerName;" + Environment.MachineName + ";InstanceName;" + instance + ";IsClustered;No;Version;15.0.2000.5;tcp;" + port + ";;");
                byte[] answer = new byte[text.Length + 3];
                answer[0] = 0x05;
                answer[1] = (byte)text.Length;
                answer[2] = (byte)(text.Length >> 8);
                Buffer.BlockCopy(text, 0, answer, 3, text.Length);
                udp.Send(answer, answer.Length, client);
            }
        }
    }
}
