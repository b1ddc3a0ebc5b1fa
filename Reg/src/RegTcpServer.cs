/*
 * Runs a local TCP server through which clients ask about and submit licence registration for this
 * machine. Each accepted connection gets a MySession and its own receive thread, and both are
 * stored under the remote endpoint in two locked dictionaries. A message that is exactly "IsReg"
 * returns bind info, taken first from an encrypted registry value and otherwise from the HTTP
 * registration server, and a successful server answer is cached. A "RegCode=" message posts the
 * code together with the MAC address and refreshes the cache when the server answers "006".
 * OpenServer must run first because it records the MAC address.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Reg
{
    public class RegTcpServer
    {
        /// <summary>
        /// Keyed by the client's "address:port" string, the same key as dic_ClientThread; each
        /// change is made while holding a lock on the dictionary itself.
        /// </summary>
        public Dictionary<string, MySession> dic_ClientSocket = new Dictionary<string, MySession>();

        private Dictionary<string, Thread> dic_ClientThread = new Dictionary<string, Thread>();

        /// <summary>
        /// ListenConnecting checks this on each pass; because Accept blocks, closing ServerSocket
        /// in CloseServer makes Accept throw, the catch swallows it, and the loop then sees false
        /// and exits.
        /// </summary>
        private Boolean Flag_Listen = true;

        private Socket ServerSocket;

        private string m_macAddress;

        public const string registryName = "reg_bind_info";

        /// <summary>
        /// 注册服务器地址: the environment variable REG_SERVER, else the licence server.
        /// </summary>
        private static string RegServer
        {
            // Read on each access rather than cached.
            get { return Environment.GetEnvironmentVariable("REG_SERVER") ?? "http://r.regservice.example"; }
        }


        public bool OpenServer(int port)
        {

            try
            {
                // Cached once here; getServerBindInfo and Register send it with every request, so
                // calling them before OpenServer sends an empty mac value.
                m_macAddress = GetMacAddress();
                Flag_Listen = true;
                ServerSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                IPEndPoint IP = new IPEndPoint(IPAddress.Any, port);
                try
                {
                    // A port already in use makes Bind throw, which is reported as false instead
                    // of an exception.
                    ServerSocket.Bind(IP);
                }
                catch
                {
                    return false;
                }
                ServerSocket.Listen(100);
                Thread listenThread = new Thread(ListenConnecting);
                listenThread.IsBackground = true;
                // Accepting runs on a background thread, so OpenServer returns at once and the
                // thread does not keep the process alive.
                listenThread.Start();
                return true;
            }
            catch
            {
                return false;
            }
        }

        public void CloseServer()
        {
            lock (dic_ClientSocket)
            {
                foreach (var item in dic_ClientSocket)
                {
                    item.Value.Close();
                }
                dic_ClientSocket.Clear();
            }
            lock (dic_ClientThread)
            {
                foreach (var item in dic_ClientThread)
                {
                    item.Value.Abort();
                }
                dic_ClientThread.Clear();
            }
            Flag_Listen = false;
            if (ServerSocket != null)
            {
                ServerSocket.Close();
            }
        }

        private void ListenConnecting()
        {
            while (Flag_Listen)
            {
                try
                {
                    Socket clientSocket = ServerSocket.Accept();
                    // Add throws if this key is already present; the catch below swallows that and
                    // the receive thread is never started.
                    String endPoint = clientSocket.RemoteEndPoint.ToString();
                    MySession session = new MySession() { TcpSocket = clientSocket };
                    Thread receiveThread = new Thread(new ParameterizedThreadStart(ReceiveData));
                    receiveThread.IsBackground = true;
                    lock (dic_ClientSocket)
                    {
                        dic_ClientSocket.Add(endPoint, session);
                    }
                    lock (dic_ClientThread)
                    {
                        dic_ClientThread.Add(endPoint, receiveThread);
                    }
                    receiveThread.Start(session);
                }
                catch
                {

                }
                // Adds a 200 ms pause after every accept or failure, so at most about five
                // connections are accepted per second.
                Thread.Sleep(200);
            }
        }

        private void ReceiveData(object state)
        {

            MySession session = state as MySession;
            Socket clientSocket = session.TcpSocket;//断开用
            String endPoint = clientSocket.RemoteEndPoint.ToString();
            var isReceiving = true;
            while (isReceiving)
            {
                try
                {
                    byte[] buffer = new byte[1024];
                    int count = -1;
                    try
                    {
                        // A socket error is mapped to zero, so it takes the same cleanup path as a
                        // peer that closed the connection.
                        count = clientSocket.Receive(buffer);
                    }
                    catch
                    {
                        count = 0;
                    }
                    if (count == 0)
                    {
                        isReceiving = false;
                        lock (dic_ClientSocket)
                        {
                            dic_ClientSocket.Remove(endPoint);
                        }
                        lock (dic_ClientThread)
                        {
                            dic_ClientThread.Remove(endPoint);
                        }
                        clientSocket.Close();
                        session = null;
                        clientSocket = null;
                        // Abort raises ThreadAbortException, which the catch below cannot keep
                        // from ending the thread; the removals above must run first so the
                        // endpoint key can be reused.
                        Thread.CurrentThread.Abort();
                        break;
                    }

                    byte[] data = new byte[count];
                    Array.Copy(buffer, data, count);

                    // Each chunk is appended to the session queue under its lock, but only the
                    // chunk itself is matched as a command.
                    lock (session.m_Buffer)
                    {
                        session.AddQueue(data);
                        if (count > 0)
                        {

                            // Each read is treated as one whole command: "IsReg" matches only when
                            // it arrives alone with nothing trailing, and "RegCode=ABC" sends
                            // "ABC" on; Replace removes every occurrence of the prefix, not just
                            // the leading one.
                            string str = System.Text.Encoding.Default.GetString(data);

                            if (str == "IsReg")
                            {

                                string bindInfo = GetBindInfo();

                                session.Send(System.Text.Encoding.UTF8.GetBytes(bindInfo));
                            }
                            else if (str.StartsWith("RegCode="))
                            {
                                str = str.Replace("RegCode=", "");
                                string reply = Register(str);
                                session.Send(Encoding.UTF8.GetBytes(reply));
                            }
                        }
                    }

                }
                catch
                {
                }
                // Any exception while handling a message is ignored, and the loop continues after
                // a 100 ms pause.
                Thread.Sleep(100);
            }
        }

        public bool SendData(String _endPoint, byte[] _buf)
        {

            MySession session;

            bool found;
            lock (dic_ClientSocket)
            {
                // The lookup runs under the lock and the send runs outside it, so a slow send does
                // not block accepts or removals.
                found = dic_ClientSocket.TryGetValue(_endPoint, out session);
            }
            if (found)
            {
                session.Send(_buf);
                return true;
            }
            else
            {
                return false;
            }
        }



        #region 私有方法


        #region 获取MAC地址
        private string GetMacAddress()
        {
            try
            {
                string macAddress = "";
                ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
                ManagementObjectCollection moc = mc.GetInstances();
                foreach (ManagementObject mo in moc)
                {
                    // The first adapter with IPEnabled set wins; with none, the result is an empty
                    // string, and colons in the MAC are turned into dashes.
                    if ((bool)mo["IPEnabled"] == true)
                    {
                        macAddress = mo["MacAddress"].ToString();
                        break;
                    }
                }
                moc = null;
                mc = null;
                return macAddress.Trim().Replace(':', '-');
            }
            catch (Exception err)
            {
                // A failure returns text starting with "error:" instead of throwing, and that text
                // is later sent as the mac value.
                return "error:" + err.Message;
            }
        }
        #endregion

        #region 获取服务器绑定信息
        /// <summary>
        /// 获取服务器绑定信息
        /// </summary>
        /// <returns></returns>
        public string GetBindInfo()
        {
            try
            {
                // The registry cache takes priority, and the server is asked only when the value
                // is missing or cannot be decrypted.
                string regInfoJson = getRegInfo();
                if (regInfoJson!=null&& regInfoJson != "")
                {
                
                    Result result = JsonConvert.DeserializeObject<Result>(regInfoJson);
                    if(result.Code=="001")
                    {
                        DateTime now = DateTime.Now;
                        DateTime regDate = Convert.ToDateTime(result.Data["validDate"]);
                        // With code "001" and a validDate of yesterday, Compare returns 1, so the
                        // reply becomes code "002"; the change is not written back, so the check
                        // repeats on each call.
                        if(DateTime.Compare(now,regDate)>=0)
                        {
                            result.Code = "002";
                            // The Replace calls rename the serialized Code, Message and Data
                            // properties to lower-case keys.
                            string resultjson = JsonConvert.SerializeObject(result).Replace("Code", "code").Replace("Message", "message").Replace("Data", "data");
                            return resultjson;
                        }

                    }
                    return regInfoJson;
                }
                regInfoJson = getServerBindInfo();
                Result serverResult = JsonConvert.DeserializeObject<Result>(regInfoJson);
                // Only a "001" answer is cached. If the request failed, regInfoJson is "",
                // DeserializeObject returns null, .Code throws, and the catch returns "".
                if (serverResult.Code == "001")
                {
                   setRegInfo(regInfoJson);
                }
                return regInfoJson;
            }
            catch (Exception)
            {
                return "";
            }
        }
        #endregion


        #region HTTP绑定信息
        private string getServerBindInfo()
        {
            try
            {
                // The payload "mac=<address>" is DES-encrypted to Base64 and posted as the form
                // field data.
                string data = CryptoTools.DESEnCode("mac=" + m_macAddress);
                String postData = "data=" + data;
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(RegServer + "/getBindInfo.action");
                request.Method = "post";
                request.ContentType = "application/x-www-form-urlencoded;charset=UTF-8";
                Stream stream = request.GetRequestStream();
                using (StreamWriter writer = new StreamWriter(stream))
                {
                    writer.Write(postData);
                    writer.Flush();
                }
                // GetResponse throws for network errors and non-success HTTP statuses; the catch
                // turns these into an empty string.
                var response = (HttpWebResponse)request.GetResponse();
                return GetResponseString(response);
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// 获取注册表中注册信息
        /// </summary>
        /// <returns></returns>
        private string getRegInfo()
        {
            RegistryKey machine = null;
            RegistryKey software = null;
            RegistryKey bindKey = null;

            try
            {
                // Opens HKLM\SOFTWARE for writing, and falls back to HKCU\SOFTWARE if that throws,
                // for example for lack of rights.
                machine= Registry.LocalMachine;
                software = machine.OpenSubKey("SOFTWARE", true);
            }
            catch
            {
                machine = Registry.CurrentUser;
                software = machine.OpenSubKey("SOFTWARE", true);
            }
            try
            {
                // CreateSubKey opens the key or creates it, and the value has the key's name; a
                // missing value reads as null, DESDeCode then throws, and the method returns "".
                bindKey = software.CreateSubKey(registryName);
                String s = (string)bindKey.GetValue(registryName);
                return CryptoTools.DESDeCode(s);
            }
            catch
            {
            }
            finally
            {
                bindKey.Close();
                software.Close();
                machine.Close();
            }
            return "";
        }
        private string setRegInfo(string regInfoJson)
        {
            RegistryKey machine = null;
            RegistryKey software = null;
            RegistryKey bindKey = null;

            try
            {
                machine = Registry.LocalMachine;
                software = machine.OpenSubKey("SOFTWARE", true);
            }
            catch
            {
                machine = Registry.CurrentUser;
                software = machine.OpenSubKey("SOFTWARE", true);
            }
            try
            {

                bindKey = software.CreateSubKey(registryName);
                // Stored as DESEnCode Base64 so that getRegInfo can decode it; write failures are
                // ignored and the return value is always "".
                bindKey.SetValue(registryName, CryptoTools.DESEnCode(regInfoJson));
            }
            catch
            {
            }
            finally
            {
                bindKey.Close();
                software.Close();
                machine.Close();
            }

            return "";
        }


        /// <summary>
        /// 注册
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public string Register(string code)
        {
            try
            {
                string data = CryptoTools.DESEnCode("mac=" + m_macAddress + "&code=" + code);
                String postData = "data=" + data;
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(RegServer + "/bind.action");
                request.Method = "post";
                request.ContentType = "application/x-www-form-urlencoded;charset=UTF-8";
                Stream stream = request.GetRequestStream();
                using (StreamWriter writer = new StreamWriter(stream))
                {
                    writer.Write(postData);
                    writer.Flush();
                }
                var response = (HttpWebResponse)request.GetResponse();
                var responseString = GetResponseString(response);
                Result result = JsonConvert.DeserializeObject<Result>(responseString);
                // Code "006" is the only code that triggers a refetch; a failed fetch stores an
                // encrypted empty string, which GetBindInfo treats as no cache.
                if (result.Code == "006")
                {
                    string regInfoJson = getServerBindInfo();
                    setRegInfo(regInfoJson);
                }


                // The raw server response goes back to the client unchanged, whatever its code.
                return responseString;
            }
            catch
            {
                return "";
            }
        }

        public string GetResponseString(HttpWebResponse response)
        {
            string responseString = null;
            // The body is decoded as UTF-8 whatever charset the response declares, and disposing
            // the reader closes the response stream.
            using (var streamReader = new StreamReader(response.GetResponseStream(), Encoding.GetEncoding("UTF-8")))
            {
                responseString = streamReader.ReadToEnd();
            }
            return responseString;
        }
        #endregion

        #endregion
    }
}
