using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DorvaRel.Common;
using DorvaRel.Interfaces.Models;
using DorvaRel.Interfaces.ViewModels;
using DorvaRel.Interfaces.Views;
using DorvaRel.Models;
using DorvaRel.Services;
using DorvaRel.ViewModels;
using DorvaRel.Views;
using TracerX;

namespace DorvaRel.Helper
{
    /// <summary>
    /// Creates the parts of the program, registers each under the type its callers resolve, and
    /// loads and saves the settings. Its static side holds the registrations and loads no WPF type.
    /// </summary>
    public class MelretroAppContainer
    {
        public delegate void DisposeHandler();

        /// <summary>
        /// Raised when the program closes, before the settings are saved
        /// </summary>
        public event DisposeHandler OnDispose;

        /// <summary>
        /// Every registered part, by the type its callers resolve
        /// </summary>
        public static Dictionary<Type, object> Context { get; } = new Dictionary<Type, object>();

        /// <summary>
        /// Folder of the settings file in the local application data folder
        /// </summary>
        internal static string SettingsFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), MelretroConstants.SettingFolder); }
        }

        private readonly Logger _log;

        /// <summary>
        /// Creates and registers every part, in an order in which each constructor finds what it
        /// resolves
        /// </summary>
        public MelretroAppContainer()
        {
            Context.Add(typeof(MelretroAppContainer), this);
            _log = new Logger(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), MelretroConstants.LogsFolder, "DorvaRel.log"));
            Context.Add(typeof(Logger), _log);
            _log.Info("Enter MelretroAppContainer");
            Context.Add(typeof(HostInformation), LoadHostInformation());
            Context.Add(typeof(IDashboardModel), new DashboardModel());
            Context.Add(typeof(IConnectToServerModel), new ConnectToServerModel());
            Context.Add(typeof(INotificationRoutine), new NotificationRoutine());
            Context.Add(typeof(IMelretroMessageBoxViewModel), new MelretroMessageBoxViewModel());
            Context.Add(typeof(IMelretroMessageBox), new MelretroMessageBox());
            Context.Add(typeof(IConnectToServerViewModel), new ConnectToServerViewModel());
            Context.Add(typeof(IConnectToServer), new ConnectToServerWindow());
            Context.Add(typeof(IDashboardViewModel), new DashboardViewModel());
            Context.Add(typeof(IMainWindowViewModel), new MainWindowViewModel());
            Context.Add(typeof(IDashboardView), new Dashboard());
            Context.Add(typeof(ILevelUpView), new LevelUp());
            Context.Add(typeof(IResourcesView), new Resources());
            Context.Add(typeof(IMoreFreeToolsView), new MoreFreeTools());
            _log.Info("Exit MelretroAppContainer");
        }

        /// <summary>
        /// The part registered under type, or null when there is none
        /// </summary>
        public static object ResolveInstance(Type type)
        {
            object instance;
            return Context.TryGetValue(type, out instance) ? instance : null;
        }

        /// <summary>
        /// The part registered under T, or null when there is none
        /// </summary>
        public static T ResolveInstance<T>() where T : class
        {
            return ResolveInstance(typeof(T)) as T;
        }

        /// <summary>
        /// Starts the new-content check of the three pages off the UI thread
        /// </summary>
        public void BeginNotification()
        {
            _log.Info("Enter Begin Notification");
            Task.Run(() =>
            {
                new LevelUpViewModel();
                new ResourcesViewModel();
                new MoreFreeToolsViewModel();
            });
            _log.Info("Exit Begin Notification");
        }

        /// <summary>
        /// Tells every part that the program closes, then saves the settings
        /// </summary>
        public void OnDisposeApp()
        {
            OnDispose?.Invoke();
            SaveHostInformation(ResolveInstance<HostInformation>());
        }

        /// <summary>
        /// Loads the settings file, or gives a new HostInformation when it is missing or unreadable;
        /// remembered passwords are decrypted back into Password.
        /// </summary>
        internal static HostInformation LoadHostInformation()
        {
            HostInformation host = Utility.LoadData<HostInformation>(SettingsFolder, MelretroConstants.SettingFile) ?? new HostInformation();
            foreach (ConnectionInfo server in SavedServers(host).Where(s => s.EncryptedString != null))
            {
                server.Password = CryptoHelper.Decrypt(server.EncryptedString).ConvertToSecureString();
            }
            return host;
        }

        /// <summary>
        /// Saves host to the settings file, creating its folder when missing; a remembered password
        /// is saved only as its encrypted bytes, and a forgotten one not at all.
        /// </summary>
        internal static void SaveHostInformation(HostInformation host)
        {
            foreach (ConnectionInfo server in SavedServers(host))
            {
                server.EncryptedString = server.RememberMe && server.Password != null ? CryptoHelper.Encrypt(server.Password.ConvertToUnsecureString()) : null;
            }
            Directory.CreateDirectory(SettingsFolder);
            Utility.SaveData(SettingsFolder, MelretroConstants.SettingFile, host);
        }

        /// <summary>
        /// The server list and the current connection parameters of host
        /// </summary>
        private static IEnumerable<ConnectionInfo> SavedServers(HostInformation host)
        {
            return (host.ConnectionParametersList ?? new List<ConnectionInfo>()).Concat(new[] { host.ConnectionParameters }).Where(s => s != null);
        }
    }
}
