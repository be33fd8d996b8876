/*
 * Lists SQL Server instances on this machine. It sends one request byte to the SQL Server Browser
 * on UDP 1434 of localhost and parses the single datagram that comes back. If no reply arrives
 * within two seconds, the result is an empty array.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;

/// <summary>
/// 查找本机的SQL服务器:向本机的SQL Server Browser(UDP 1434)询问它的实例
/// </summary>
public sealed class ServerFinder
{
    /// <summary>
    /// 返回本机SQL Server实例的名称,默认实例为服务器名,命名实例为"服务器名\实例名"
    /// </summary>
    public string[] FindServers()
    {
        List<string> names = new List<string>();
        using (UdpClient udp = new UdpClient())
        {
            udp.Client.ReceiveTimeout = 2000;
            udp.Connect("localhost", 1434);
            //CLNT_UCAST_EX:请求本机全部实例
            udp.Send(new byte[] { 0x03 }, 1);
            IPEndPoint from = null;
            byte[] answer;
            try
            {
                answer = udp.Receive(ref from);
            }
            catch (SocketException)
            {
                //没有SQL Server Browser应答
                return names.ToArray();
            }
            //SVR_RESP:0x05,两字节长度,然后每个实例为"ServerName;x;InstanceName;y;...;;"
            string text = Encoding.ASCII.GetString(answer, 3, answer.Length - 3);
            foreach (string instance in text.Split(new string[] { ";;" }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = instance.Split(';');
                // For "ServerName;PC;InstanceName;SQLEXPRESS;..." parts[1] is PC and parts[3] is
                // SQLEXPRESS, giving PC\SQLEXPRESS; the default instance gives just PC.
                names.Add(parts[3] == "MSSQLSERVER" ? parts[1] : parts[1] + "\\" + parts[3]);
            }
        }
        return names.ToArray();
    }
}
