using System;
using DorvaRel.Exceptions;
using DorvaRel.Helper;
using DorvaRel.Interfaces.Models;
using TracerX;

namespace DorvaRel.Models
{
    /// <summary>
    /// Connects to a SQL Server and tells whether it can be used: it must answer and be SQL Server
    /// 2016 or later.
    /// </summary>
    public class ConnectToServerModel : IConnectToServerModel
    {
        private readonly Logger _log;

        public event ConnectEventHandler OnConneting;

        public event ConnectionCompleteEventHandler OnConnetionComplete;

        /// <summary>
        /// Constructor for ConnectToServerModel
        /// </summary>
        public ConnectToServerModel()
        {
            _log = MelretroAppContainer.ResolveInstance<Logger>();
        }

        /// <summary>
        /// Connects with Windows authentication
        /// </summary>
        public bool Connect(string hostName, AuthenticationType authType)
        {
            return Connect(string.Empty, string.Empty, hostName, authType);
        }

        /// <summary>
        /// Connects and fills HostInformation's connection parameters, Status and Is2016. Is2016 stays
        /// true when the server can't be reached or refuses the login, so that the failure names the
        /// server; it is false only for a server older than 2016.
        /// </summary>
        public bool Connect(string userName, string password, string hostName, AuthenticationType authType)
        {
            _log.Info("Enter Connect to " + hostName);
            OnConneting?.Invoke();
            HostInformation host = MelretroAppContainer.ResolveInstance<HostInformation>();
            host.ConnectionParameters.ServerName = hostName;
            host.ConnectionParameters.UserName = userName;
            host.ConnectionParameters.Password = password.ConvertToSecureString();
            host.ConnectionParameters.AuthType = authType;
            host.Status = ConnectionStatus.Connecting;
            try
            {
                host.Is2016 = MelretroAppContainer.ResolveInstance<IDashboardModel>().IS2016(DashboardModel.ConnectionString(host.ConnectionParameters));
                host.Status = host.Is2016 ? ConnectionStatus.Connected : ConnectionStatus.Failed;
            }
            catch (Exception ex)
            {
                host.Is2016 = true;
                host.Status = ConnectionStatus.Failed;
                new ConnectToServerException("Connection failed " + hostName + ". " + ex.Message, ex);
            }
            OnConnetionComplete?.Invoke(host);
            _log.Info("Exit Connect to " + hostName);
            return host.Status == ConnectionStatus.Connected;
        }
    }
}
