/*
 * Holds connection settings for one file-server endpoint: address, port, credentials, root folder,
 * data-connection mode, timeouts and a private-key path. ToString and Key flatten these settings
 * into underscore-joined strings, and GetDefault builds an instance from the DefaultFTP
 * application setting by handing off to FtpInfo.
 */
using FluentFTP;
using System;
using System.Configuration;

namespace Allevik.FrameWorkCore.FileEx.AllevikFile
{
    public class ClientInfo
    {
        private bool _useConnectPool = false;
        private string rootFolder;
        /// <summary>
        /// Passive mode unless a caller sets ConnectionType.
        /// </summary>
        private FtpDataConnectionType connectionType = FtpDataConnectionType.PASV;
        private SslTslNone sslTslNone = SslTslNone.None;
        public int SocketPollInterval = 5000;
        public int ConnectTimeout = 5000;
        public int ReadTimeout = 5000;
        public int DataConnectionConnectTimeout = 5000;
        public int DataConnectionReadTimeout = 5000;
        public string Ip { get; set; }
        public int Port { get; set; }

        public string UserName { get; set; }
        public string PassWord { get; set; }

        public bool UseConnectPool
        {
            set
            {
                _useConnectPool = value;
            }
            get
            {
                return _useConnectPool;
            }
        }
        public string RootFoler
        {
            set
            {
                rootFolder = value;
            }
            get
            {
                return rootFolder;
            }
        }

        public FileClientType ClientType { get; set; }

        public FtpDataConnectionType ConnectionType
        {
            set
            {
                connectionType = value;
            }
            get
            {
                return connectionType;
            }
        }

        public SslTslNone SslTslNone { get; set; }

        public bool IsPrivateKeyValid { get; set; }

        /// <summary>
        /// Set together with IsPrivateKeyValid by FtpInfo.GetDefault when the setting has a fifth
        /// entry.
        /// </summary>
        public string PrivateKeyFile { get; set; }

        public override string ToString()
        {
            // The password is left out of this text, so two settings that differ only by password
            // print the same; Key includes it.
            return String.Format("{0}_{1}_{2}_{3}_{4}", Ip, Port, UserName, ClientType.ToString(), SslTslNone);
        }
        /// <summary>
        /// Joins Ip, Port, UserName, PassWord and ClientType with underscores, so host h, port 21,
        /// user u and password p give "h_21_u_p_" followed by the client type name. SslTslNone
        /// plays no part in it.
        /// </summary>
        public string Key
        {
            get
            {
                return String.Format("{0}_{1}_{2}_{3}_{4}", Ip, Port, UserName, PassWord, ClientType.ToString());
            }
        }

        #region 默认实例
        /// <summary>
        /// Read from the DefaultFTP app setting once, when the type is initialized.
        /// </summary>
        private static string defaultFtpInfo = ConfigurationManager.AppSettings["DefaultFTP"];

        public static ClientInfo GetDefault()
        {
            return FtpInfo.GetDefault();
        }
        #endregion
    }
}
