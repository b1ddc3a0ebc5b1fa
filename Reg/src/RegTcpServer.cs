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
        public Dictionary<string, MySession> dic_ClientSocket = new Dictionary<string, MySession>();

        private Dictionary<string, Thread> dic_ClientThread = new Dictionary<string, Thread>();

        private Boolean Flag_Listen = true;

        private Socket ServerSocket;

        private string m_macAddress;

        public const string registryName = "reg_bind_info";

        /// <summary>
        /// 注册服务器地址: the environment variable REG_SERVER, else the licence server.
        /// </summary>
        private static string RegServer
        {
            get { return Environment.GetEnvironmentVariable("REG_SERVER") ?? "http://r.regservice.example"; }
        }


        public bool OpenServer(int port)
        {

            try
            {
                m_macAddress = GetMacAddress();
                Flag_Listen = true;
                ServerSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                IPEndPoint IP = new IPEndPoint(IPAddress.Any, port);
                try
                {
                    ServerSocket.Bind(IP);
                }
                catch
                {
                    return false;
                }
                ServerSocket.Listen(100);
                Thread td = new Thread(ListenConnecting);
                td.IsBackground = true;
                td.Start();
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
                    Socket SocketMy = ServerSocket.Accept();
                    String IpHort = SocketMy.RemoteEndPoint.ToString();
                    MySession sokConnectionparn = new MySession() { TcpSocket = SocketMy };
                    Thread thr = new Thread(new ParameterizedThreadStart(ReceiveData));
                    thr.IsBackground = true;
                    lock (dic_ClientSocket)
                    {
                        dic_ClientSocket.Add(IpHort, sokConnectionparn);
                    }
                    lock (dic_ClientThread)
                    {
                        dic_ClientThread.Add(IpHort, thr);
                    }
                    thr.Start(sokConnectionparn);
                }
                catch
                {

                }
                Thread.Sleep(200);
            }
        }

        private void ReceiveData(object sokConnectionparn)
        {

            MySession myCSocket = sokConnectionparn as MySession;
            Socket sokClient = myCSocket.TcpSocket;//断开用
            String IpHortc = sokClient.RemoteEndPoint.ToString();
            var isR = true;
            while (isR)
            {
                try
                {
                    byte[] buffer = new byte[1024];
                    int icount = -1;
                    try
                    {
                        icount = sokClient.Receive(buffer);
                    }
                    catch
                    {
                        icount = 0;
                    }
                    if (icount == 0)
                    {
                        isR = false;
                        lock (dic_ClientSocket)
                        {
                            dic_ClientSocket.Remove(IpHortc);
                        }
                        lock (dic_ClientThread)
                        {
                            dic_ClientThread.Remove(IpHortc);
                        }
                        sokClient.Close();
                        myCSocket = null;
                        sokClient = null;
                        Thread.CurrentThread.Abort();
                        break;
                    }

                    byte[] bufferbk = new byte[icount];
                    Array.Copy(buffer, bufferbk, icount);

                    lock (myCSocket.m_Buffer)
                    {
                        myCSocket.AddQueue(bufferbk);
                        if (icount > 0)
                        {

                            string str = System.Text.Encoding.Default.GetString(bufferbk);

                            if (str == "IsReg")
                            {

                                string regInfo2 = GetBindInfo();

                                myCSocket.Send(System.Text.Encoding.UTF8.GetBytes(regInfo2));
                            }
                            else if (str.StartsWith("RegCode="))
                            {
                                str = str.Replace("RegCode=", "");
                                string rr = Register(str);
                                myCSocket.Send(Encoding.UTF8.GetBytes(rr));
                            }
                        }
                    }

                }
                catch
                {
                }
                Thread.Sleep(100);
            }
        }

        public bool SendData(String _endPoint, byte[] _buf)
        {

            MySession m = new MySession();

            bool found;
            lock (dic_ClientSocket)
            {
                found = dic_ClientSocket.TryGetValue(_endPoint, out m);
            }
            if (found)
            {
                m.Send(_buf);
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
                string regInfoJson = getRegInfo();
                if (regInfoJson!=null&& regInfoJson != "")
                {
                
                    Result result = JsonConvert.DeserializeObject<Result>(regInfoJson);
                    if(result.Code=="001")
                    {
                        DateTime now = DateTime.Now;
                        DateTime regDate = Convert.ToDateTime(result.Data["validDate"]);
                        if(DateTime.Compare(now,regDate)>=0)
                        {
                            result.Code = "002";
                            string resultjson = JsonConvert.SerializeObject(result).Replace("Code", "code").Replace("Message", "message").Replace("Data", "data");
                            return resultjson;
                        }

                    }
                    return regInfoJson;
                }
                regInfoJson = getServerBindInfo();
                Result result2 = JsonConvert.DeserializeObject<Result>(regInfoJson);
                if (result2.Code == "001")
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
                string data = CryptoTools.DESEnCode("mac=" + m_macAddress);
                String data2 = "data=" + data;
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(RegServer + "/getBindInfo.action");
                request.Method = "post";
                request.ContentType = "application/x-www-form-urlencoded;charset=UTF-8";
                Stream stream = request.GetRequestStream();
                using (StreamWriter writer = new StreamWriter(stream))
                {
                    writer.Write(data2);
                    writer.Flush();
                }
                var response = (HttpWebResponse)request.GetResponse();
                var responseString = GetResponseString(response);
                return responseString;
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
            RegistryKey man = null;

            try
            {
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
                man = software.CreateSubKey(registryName);
                String s = (string)man.GetValue(registryName);
                return CryptoTools.DESDeCode(s);
            }
            catch
            {
            }
            finally
            {
                man.Close();
                software.Close();
                machine.Close();
            }
            return "";
        }
        private string setRegInfo(string regInfoJson)
        {
            RegistryKey machine = null;
            RegistryKey software = null;
            RegistryKey man = null;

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

                man = software.CreateSubKey(registryName);
                man.SetValue(registryName, CryptoTools.DESEnCode(regInfoJson));
            }
            catch
            {
            }
            finally
            {
                man.Close();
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
                String data2 = "data=" + data;
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(RegServer + "/bind.action");
                request.Method = "post";
                request.ContentType = "application/x-www-form-urlencoded;charset=UTF-8";
                Stream stream = request.GetRequestStream();
                using (StreamWriter writer = new StreamWriter(stream))
                {
                    writer.Write(data2);
                    writer.Flush();
                }
                var response = (HttpWebResponse)request.GetResponse();
                var responseString = GetResponseString(response);
                Result result = JsonConvert.DeserializeObject<Result>(responseString);
                if (result.Code == "006")
                {
                    string regInfoJson = getServerBindInfo();
                    setRegInfo(regInfoJson);
                }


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
