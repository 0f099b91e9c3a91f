using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using DorvaRel.Helper;
using DorvaRel.Interfaces.ViewModels;
using DorvaRel.Interfaces.Views;
using DorvaRel.Models;

namespace DorvaRel.Views
{
    /// <summary>
    /// Interaction logic for ConnectToServerWindow.xaml
    /// </summary>
    public partial class ConnectToServerWindow : Window, IConnectToServer
    {
        private readonly IConnectToServerViewModel _connectToServerViewModel;
        private bool _appDisposed = false;
        private bool _isLaunched = false;

        /// <summary>
        /// Constructor for ConnectToServerWindow
        /// </summary>
        public ConnectToServerWindow()
        {
            InitializeComponent();
            var currentInstance = MelretroAppContainer.ResolveInstance<MelretroAppContainer>();
            currentInstance.OnDispose += ExecuteDispose;
            _connectToServerViewModel = MelretroAppContainer.ResolveInstance<IConnectToServerViewModel>();
            DataContext = _connectToServerViewModel;
            Closing += ConnectToServerWindow_Closing;
        }

        /// <summary>
        /// Whether the dialog is shown
        /// </summary>
        public bool IsConnectToServerLaunched
        {
            get { return _isLaunched; }
        }

        /// <summary>
        /// Shows the dialog in a thread safe fashion, filled with the server it is opened for and every server connected before to choose from
        /// </summary>
        public void ShowWindow()
        {
            Dispatcher.Invoke(() =>
            {
                var host = MelretroAppContainer.ResolveInstance<HostInformation>();
                foreach (string server in host.ConnectedServers.Where(s => !_connectToServerViewModel.HostNames.Contains(s)).ToList())
                {
                    _connectToServerViewModel.HostNames.Add(server);
                }
                ConnectionInfo parameters = host.ConnectionParameters;
                _connectToServerViewModel.EnteredHostName = _connectToServerViewModel.HostNameSelected = parameters.ServerName;
                _connectToServerViewModel.AuthenticationTypeSelected = _connectToServerViewModel.AuthenticationTypes[(int)parameters.AuthType];
                _connectToServerViewModel.UserName = parameters.UserName;
                _connectToServerViewModel.IsRemember = parameters.RememberMe;
                _connectToServerViewModel.IsAutoConnect = parameters.IsAutoConnected;
                passwordBox.Password = parameters.Password.ConvertToUnsecureString();
                _isLaunched = true;
                this.ShowDialog();
            });
        }

        /// <summary>
        /// Hides the dialog in a thread safe fashion
        /// </summary>
        public void HideWindow()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                _isLaunched = false;
                this.Hide();
            }));
        }

        /// <summary>
        /// Closes the dialog in a thread safe fashion
        /// </summary>
        public void CloseWindow()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.Close();
            }));
        }

        /// <summary>
        /// The dialog is only hidden while the program runs
        /// </summary>
        private void ConnectToServerWindow_Closing(object sender, CancelEventArgs e)
        {
            if (!_appDisposed)
            {
                e.Cancel = true;
                this.HideWindow();
            }
        }

        private void ExecuteDispose()
        {
            _appDisposed = true;
            this.CloseWindow();
        }

        /// <summary>
        /// Puts the server chosen in the Browse Servers dialog into the host name
        /// </summary>
        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            string serverName = Utility.GetBrowseServer().ShowBrowseServers();
            if (!string.IsNullOrEmpty(serverName))
            {
                _connectToServerViewModel.EnteredHostName = serverName;
            }
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            _connectToServerViewModel.Password = passwordBox.Password;
        }
    }
}
