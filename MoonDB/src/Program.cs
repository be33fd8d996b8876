/*
 * Starts MoonDB: shows the server connection dialog modally, disposes it, then runs the main
 * window whatever the dialog returned.
 */
using System;
using System.Windows.Forms;

static class Program
{
    /// <summary>
    /// 先用服务器连接对话框保存连接,再运行主窗体
    /// </summary>
    [STAThread]
    static void Main()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        ConnectionStore store = new ConnectionStore();
        using (ServerConnectionForm connectionForm = new ServerConnectionForm(store))
        {
            connectionForm.ShowDialog();
        }
        Application.Run(new ContainerForm());
    }
}
