using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace Allevik.FrameWorkCore.Utility
{
    public class ServiceEnvironment
    {
        static string _serviceName;
        static string _computerName;
        static string _computerAddress;
        static string _processInfo;
        static string _workPath;
        static int _pid;
        static string _environmentInfo;


        static ServiceEnvironment()
        {
            var process = Process.GetCurrentProcess();
            _serviceName = GetAppNamespace(process);

            _computerName = Environment.MachineName;
            _workPath = AppDomain.CurrentDomain.BaseDirectory;

            _pid = process.Id;
            _processInfo = string.Format("{0}-{1}", _pid, process.ProcessName);

            try
            {
                try
                {
                    using (TcpClient tc = new TcpClient())
                    {
                        tc.SendTimeout = 500;
                        tc.ReceiveTimeout = 500;
                        // Connecting to a public host on port 80 makes the OS pick the local
                        // interface that routes outward. That interface's address is then read
                        // from LocalEndPoint; no data is sent.
                        tc.Connect("www.baidu.com", 80);
                        _computerAddress = ((IPEndPoint)tc.Client.LocalEndPoint).Address.ToString();
                    }
                }
                catch (Exception) { }

                // If no IPv4 address is found here either, the address stays null and
                // EnvironmentInfo ends with "i:" followed by nothing.
                if (string.IsNullOrEmpty(_computerAddress))
                {
                    string hostname = Dns.GetHostName();
                    IPAddress[] addresses = Dns.GetHostAddresses(hostname);
                    foreach (IPAddress adress in addresses)
                    {
                        if (adress.AddressFamily == AddressFamily.InterNetwork)
                        {
                            _computerAddress = adress.ToString();
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
                _computerAddress = "0.0.0.0";
            }


            _environmentInfo = "c:" + _computerName + " i:" + _computerAddress;
        }

        public static string WorkPath
        {
            get { return _workPath; }
        }

        public static int ProcessId
        {
            get { return _pid; }
        }

        public static string ProcessInfo
        {
            get { return _processInfo; }
        }

        public static string ServiceName
        {
            get
            {
                return _serviceName;
            }
            set
            {
                _serviceName = value;
            }
        }

        public static string ComputerName
        {
            get
            {
                return _computerName;
            }
        }

        public static string ComputerAddress
        {
            get
            {
                return _computerAddress;
            }
        }

        /// <summary>
        /// Alias of ComputerName.
        /// </summary>
        public static string HostName
        {
            get
            {
                return _computerName;
            }
        }

        /// <summary>
        /// Alias of ComputerAddress.
        /// </summary>
        public static string HostIp
        {
            get
            {
                return _computerAddress;
            }
        }

        public static string EnvironmentInfo
        {
            get
            {
                return _environmentInfo;
            }
            set
            {
                _environmentInfo = value;
            }
        }

        /// <summary>
        /// GetIISAppPoolName returns the domain's friendly name, so the process name is used only
        /// when that name is empty.
        /// </summary>
        public static string GetAppNamespace(Process process)
        {
            var serviceName = GetIISAppPoolName(process.Id);//尝试获取IIS的AppPool
            if (!string.IsNullOrEmpty(serviceName))
            {
                //获取到IIS的AppPool
                return serviceName;
            }

            return process.ProcessName;
        }

        /// <summary>
        /// 获取IIS进程的AppPool名
        /// </summary>
        /// <param name="pID">进程ID</param>
        /// <returns>AppPool名</returns>
        public static string GetIISAppPoolName(int pID)
        {
            // pID is not used; the result depends only on the current application domain.
            return AppDomain.CurrentDomain.FriendlyName;
        }

    }
}
