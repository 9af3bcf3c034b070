/*
 * Test helpers that read log files from the test output folder, find child controls by name, and
 * start one database server process that xUnit shares across the "Baza" collection. Tests open
 * connections to it through Polacz, and the process is killed when the fixture is disposed.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Telvotia.DBUtils;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Telvotia.Tests
{
    static class Pomoc
    {
        public static string Log(string strFileName)
        {
            string strPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, strFileName);
            // A missing log gives an empty string instead of an exception.
            return File.Exists(strPath) ? File.ReadAllText(strPath) : "";
        }

        public static T Kontrolka<T>(Control parent, string strName) where T : Control
        {
            // Searches all descendants. It throws if no control has the name, or if the match is
            // not of type T.
            return (T)parent.Controls.Find(strName, true)[0];
        }
    }

    // the SQL Server stand-in on a free loopback port with a fresh data folder, for the whole run
    public class SerwerSql : IDisposable
    {
        readonly Process _proces;
        public readonly string Serwer;

        public SerwerSql()
        {
            // Port 0 makes the OS pick a free port; the listener is stopped so the server process
            // can bind it.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int iPort = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            DirectoryInfo bin = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'));
            // From e.g. tests/bin/Debug/net10.0, four parents up is the folder above tests, and
            // bin.Parent.Name supplies "Debug".
            string strDll = Path.Combine(bin.Parent.Parent.Parent.Parent.FullName, "stubs", "SqlServer", "bin", bin.Parent.Name, "net10.0", "SqlServer.dll");
            string strData = Path.Combine(Path.GetTempPath(), "sqldata-" + Guid.NewGuid().ToString("N"));
            _proces = Process.Start(new ProcessStartInfo("dotnet", "\"" + strDll + "\" " + iPort + " \"" + strData + "\"") { UseShellExecute = false });
            Serwer = "127.0.0.1," + iPort;
            // Polls up to 100 times, 100 ms apart (about 10 s), until a TCP connect succeeds;
            // after that the constructor returns anyway.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    new TcpClient("127.0.0.1", iPort).Close();
                    return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public SqlConnection Polacz(string strBaza)
        {
            return Sql.PrepareConnection(Serwer, strBaza, "sa", "", false);
        }

        public void Dispose()
        {
            _proces.Kill();
        }
    }

    /// <summary>
    /// Every test class marked [Collection("Baza")] receives the same SerwerSql instance.
    /// </summary>
    [CollectionDefinition("Baza")]
    public class BazaCollection : ICollectionFixture<SerwerSql>
    {
    }
}
