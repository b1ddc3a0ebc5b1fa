/*
 * Starts the process as a single instance: it exits if another process with the same name is
 * running, otherwise it opens the registration TCP server on port 7979 and runs a message loop
 * with no window.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;

namespace Reg
{
    static class Program
    {
        public static RegTcpServer m_tcpServer;

        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            string procname = Process.GetCurrentProcess().ProcessName;
            int procid = Process.GetCurrentProcess().Id;
            Process[] systemprocesses = Process.GetProcesses();
            foreach (Process process in systemprocesses)
            {
                if (procname == process.ProcessName)
                {
                    if (procid != process.Id)
                    {
                        Environment.Exit(0);
                    }
                }
            }
            m_tcpServer = new RegTcpServer();
            m_tcpServer.OpenServer(7979);
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // With no form, this loop does not end by itself, which keeps the process and its
            // background listener threads alive.
            Application.Run();
        }
    }
}
