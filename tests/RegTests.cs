/*
 * Tests the registration server RegTcpServer over its TCP port, along with its DES helpers and its
 * session queue, with Servers.Program.Licence answering as the licence server on port 18089. The
 * licence listener and one shared RegTcpServer on 17979 are static fields, so they start once,
 * licence first by field order, before the first test. xUnit builds a new instance for each test:
 * its stored field snapshots the registry value at construction and Dispose writes it back, so
 * tests may overwrite or delete it. Requests are plain strings such as IsReg or RegCode=1234, and
 * the tests check the code field of the JSON answer.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using Reg;
using Xunit;

public class RegTests : IDisposable
{
    static readonly HttpListener licence = Servers.Program.Licence(18089);
    static readonly RegTcpServer server = Start(17979);
    /// <summary>
    /// Read when xUnit constructs the instance, before the test body runs. It is null if the value
    /// is absent, and then Dispose deletes the value again.
    /// </summary>
    readonly object stored = Stored(null, false);

    static RegTcpServer Start(int port)
    {
        // REG_SERVER is set before the server is created and points at the listener opened by the
        // licence field. OpenServer must succeed, or the class's static setup fails.
        Environment.SetEnvironmentVariable("REG_SERVER", "http://127.0.0.1:18089");
        var s = new RegTcpServer();
        Assert.True(s.OpenServer(port));
        return s;
    }

    // Reads (or writes, when set) the value that RegTcpServer keeps in the registry.
    static object Stored(object value, bool set)
    {
        // Opens SOFTWARE under HKEY_LOCAL_MACHINE for writing and creates the subkey when needed,
        // so even a read leaves an empty key behind. The value inside has the same name as the
        // subkey.
        using (RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE", true).CreateSubKey(RegTcpServer.registryName))
        {
            if (!set)
                return key.GetValue(RegTcpServer.registryName);
            // Setting null deletes the value, and false means an absent value raises no error. The
            // value given is returned in both cases.
            if (value == null)
                key.DeleteValue(RegTcpServer.registryName, false);
            else
                key.SetValue(RegTcpServer.registryName, value);
            return value;
        }
    }

    public void Dispose()
    {
        Stored(stored, true);
    }

    static string Ask(string message, int port = 17979)
    {
        using (var client = new TcpClient("127.0.0.1", port))
        {
            client.Client.Send(Encoding.UTF8.GetBytes(message));
            var buffer = new byte[4096];
            // A single Receive of at most 4096 bytes: the answer is whatever arrived in that one
            // read, decoded as UTF-8.
            int n = client.Client.Receive(buffer);
            return Encoding.UTF8.GetString(buffer, 0, n);
        }
    }

    // Read under the server's own lock, as its threads change the sessions.
    static bool HasSession(RegTcpServer s, string endPoint)
    {
        lock (s.dic_ClientSocket)
            return s.dic_ClientSocket.ContainsKey(endPoint);
    }

    // Started as the README starts it: under a copy of the runtime named Reg, so that Mono names
    // both instances Reg.
    static Process StartReg(string runtime)
    {
        // The -a switch makes xvfb-run pick a free display, so the copy gets a display even where
        // there is no screen.
        var info = new ProcessStartInfo("xvfb-run", "-a " + runtime + " Reg.exe") { UseShellExecute = false };
        info.EnvironmentVariables["REG_SERVER"] = "http://127.0.0.1:18089";
        return Process.Start(info);
    }

    [Fact]
    public void StartListensOn7979AndASecondInstanceExitsAtOnce()
    {
        string runtime = Path.Combine(Path.GetTempPath(), "reg-start-test", "Reg");
        Directory.CreateDirectory(Path.GetDirectoryName(runtime));
        // Copies the running process's own executable, the runtime, under the name Reg, replacing
        // any copy from an earlier run.
        File.Copy(Process.GetCurrentProcess().MainModule.FileName, runtime, true);
        // With nothing stored, the first instance answers IsReg through the licence server with
        // code 005.
        Stored(null, true);
        Process first = StartReg(runtime);
        try
        {
            string answer = null;
            // Up to 100 tries, 100 ms apart (about 10 s), while the new process starts listening
            // on 7979. Until it does, the connection is refused and throws SocketException.
            for (int i = 0; i < 100 && answer == null; i++)
            {
                try { answer = Ask("IsReg", 7979); }
                catch (SocketException) { Thread.Sleep(100); }
            }
            Assert.Contains("\"code\":\"005\"", answer);
            // The second instance must exit on its own within 10 s with exit code 0, while the
            // first keeps running.
            Process second = StartReg(runtime);
            Assert.True(second.WaitForExit(10000));
            Assert.Equal(0, second.ExitCode);
            Assert.False(first.HasExited);
        }
        finally
        {
            // Every process named Reg is killed, including the second one if it never exited, so
            // none is left listening on 7979.
            foreach (Process reg in Process.GetProcessesByName("Reg"))
                reg.Kill();
            first.WaitForExit(10000);
        }
    }

    [Fact]
    public void IsRegWithNothingStoredAsksTheLicenceServerAndStoresNoRefusal()
    {
        Stored(null, true);
        Assert.Contains("\"code\":\"005\"", Ask("IsReg"));
        // The licence server's answer is not written to the registry: the value stays absent.
        Assert.Null(Stored(null, false));
    }

    [Fact]
    public void IsRegWithAnExpiredRegistrationAnswersCode002()
    {
        // The stored value is the DES-encoded JSON reply. Its code 001 with a validDate already
        // past makes IsReg return the same JSON with the code changed to 002.
        Stored(CryptoTools.DESEnCode("{\"code\":\"001\",\"message\":\"ok\",\"data\":{\"validDate\":\"2020-01-01\"}}"), true);
        Assert.Equal("{\"code\":\"002\",\"message\":\"ok\",\"data\":{\"validDate\":\"2020-01-01\"}}", Ask("IsReg"));
    }

    [Fact]
    public void RegCodeAnswersTheLicenceServersReply()
    {
        Stored(null, true);
        Assert.Contains("\"code\":\"005\"", Ask("RegCode=1234"));
        Assert.Null(Stored(null, false));
    }

    [Fact]
    public void CryptoToolsReadBackWhatTheyWriteAndEncryptToUpperHex()
    {
        // A round trip through DESEnCode and DESDeCode keeps a non-ASCII character. Encrypt of a
        // short string gives exactly 16 uppercase hex digits, that is 8 bytes.
        Assert.Equal("mac=00-11&code=Ä", CryptoTools.DESDeCode(CryptoTools.DESEnCode("mac=00-11&code=Ä")));
        Assert.Matches("^([0-9A-F]{2}){8}$", CryptoTools.Encrypt("data"));
    }

    [Fact]
    public void SendDataReachesAClientAndCloseServerClosesTheSessions()
    {
        // A separate server on 17980, so closing it leaves the shared one on 17979 running.
        var own = Start(17980);
        using (var client = new TcpClient("127.0.0.1", 17980))
        {
            string endPoint = client.Client.LocalEndPoint.ToString();
            // The server keys each session by the client's address as ip:port, which is the
            // client's LocalEndPoint. The loop waits up to 50 times 100 ms for the session to
            // appear.
            for (int i = 0; i < 50 && !HasSession(own, endPoint); i++)
                Thread.Sleep(100);
            Assert.True(own.SendData(endPoint, Encoding.UTF8.GetBytes("hello")));
            // An endpoint that has no session gives false.
            Assert.False(own.SendData("127.0.0.1:1", new byte[1]));
            var buffer = new byte[16];
            Assert.Equal("hello", Encoding.UTF8.GetString(buffer, 0, client.Client.Receive(buffer)));
            own.CloseServer();
            Assert.Empty(own.dic_ClientSocket);
            // Receive returning 0 means the server closed the connection in an orderly way.
            Assert.Equal(0, client.Client.Receive(buffer));
        }
    }

    [Fact]
    public void AClientThatClosesIsDropped()
    {
        string endPoint;
        using (var client = new TcpClient("127.0.0.1", 17979))
        {
            endPoint = client.Client.LocalEndPoint.ToString();
            for (int i = 0; i < 50 && !HasSession(server, endPoint); i++)
                Thread.Sleep(100);
            Assert.True(HasSession(server, endPoint));
        }
        // Leaving the using block closes the client. The server must notice this and remove the
        // session within about 5 s.
        for (int i = 0; i < 50 && HasSession(server, endPoint); i++)
            Thread.Sleep(100);
        Assert.False(HasSession(server, endPoint));
    }

    [Fact]
    public void GetBufferTakesAndRemovesFromTheQueue()
    {
        var session = new MySession();
        session.AddQueue(new byte[] { 1, 2, 3, 4, 5 });
        // With 1 to 5 queued, GetBuffer(1, 2) returns 2 and 3 and also removes the leading 1,
        // leaving 4 and 5. Everything up to offset plus count leaves the queue.
        Assert.Equal(new byte[] { 2, 3 }, session.GetBuffer(1, 2));
        Assert.Equal(new byte[] { 4, 5 }, session.m_Buffer.ToArray());
    }
}
