/*
 * Backs the Connect to Server dialog: it offers the servers connected before and the two
 * authentication choices, and it enables Connect only once the needed fields are filled. On
 * Connect it hides the dialog and hands the entered values to the registered IConnectToServerModel
 * on a worker thread. The shared HostInformation is the state it works through: its connection
 * parameters are replaced here and then filled in by the model. ReConnect reads those parameters
 * back to repeat the last connection.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using DorvaRel.Helper;
using DorvaRel.Interfaces.Models;
using DorvaRel.Interfaces.ViewModels;
using DorvaRel.Interfaces.Views;
using DorvaRel.Models;
using TracerX;

namespace DorvaRel.ViewModels
{
    /// <summary>
    /// View model of the Connect to Server dialog
    /// </summary>
    public class ConnectToServerViewModel : ViewModelBase, IConnectToServerViewModel
    {
        private string _authenticationTypeSelected;
        private string _hostNameSelected;
        private string _enteredHostName;
        private bool _isAutoConnect;
        private bool _isRemember;
        private string _userName;
        private string _initialText = "Enter or browse for a SQL Server instance.";
        private ICommand _cancelCommand;
        private ICommand _connectCommand;

        /// <summary>
        /// Constructor for ConnectToServerViewModel
        /// </summary>
        public ConnectToServerViewModel()
        {
            // The list is copied once, when the view model is created, so servers added to
            // ConnectedServers later don't show up here.
            HostNames = new ObservableCollection<string>(MelretroAppContainer.ResolveInstance<HostInformation>().ConnectedServers);
            AuthenticationTypes = new List<string> { "Windows Authentication", "SQL Server Authentication" };
            // The list is indexed by AuthenticationType's value, so the two must keep the same
            // order; the dialog starts on Windows authentication.
            _authenticationTypeSelected = AuthenticationTypes[(int)AuthenticationType.Windows];
        }

        /// <summary>
        /// The servers connected before
        /// </summary>
        public ObservableCollection<string> HostNames { get; }

        /// <summary>
        /// The choices in AuthenticationType's order
        /// </summary>
        public List<string> AuthenticationTypes { get; }

        public string AuthenticationTypeSelected
        {
            get { return _authenticationTypeSelected; }
            set
            {
                _authenticationTypeSelected = value;
                NotifyPropertyChanged(nameof(AuthenticationTypeSelected));
                // IsSqlServerAuthentication is computed from this value, so its change is raised
                // here as well, and the user name and password fields follow the choice.
                NotifyPropertyChanged(nameof(IsSqlServerAuthentication));
            }
        }

        /// <summary>
        /// User name and password are asked for SQL Server authentication only
        /// </summary>
        public bool IsSqlServerAuthentication
        {
            // Matching is by text: a value that is not in the list gives -1, and so false.
            get { return AuthenticationTypes.IndexOf(AuthenticationTypeSelected) == (int)AuthenticationType.SQLServer; }
        }

        public string HostNameSelected
        {
            get { return _hostNameSelected; }
            set
            {
                _hostNameSelected = value;
                NotifyPropertyChanged(nameof(HostNameSelected));
            }
        }

        public string EnteredHostName
        {
            get { return _enteredHostName; }
            set
            {
                _enteredHostName = value;
                NotifyPropertyChanged(nameof(EnteredHostName));
            }
        }

        public bool IsAutoConnect
        {
            get { return _isAutoConnect; }
            set
            {
                _isAutoConnect = value;
                NotifyPropertyChanged(nameof(IsAutoConnect));
            }
        }

        public bool IsRemember
        {
            get { return _isRemember; }
            set
            {
                _isRemember = value;
                NotifyPropertyChanged(nameof(IsRemember));
            }
        }

        public string UserName
        {
            get { return _userName; }
            set
            {
                _userName = value;
                NotifyPropertyChanged(nameof(UserName));
            }
        }

        /// <summary>
        /// Set from the dialog's password box, which can't be bound
        /// </summary>
        public string Password { get; set; }

        public string InitialText
        {
            get { return _initialText; }
            set
            {
                _initialText = value;
                NotifyPropertyChanged(nameof(InitialText));
            }
        }

        public ICommand CancelCommand
        {
            // Only hides the window; the values already entered stay on this view model for the
            // next time the dialog shows.
            get { return _cancelCommand ?? (_cancelCommand = new RelayCommand(x => MelretroAppContainer.ResolveInstance<IConnectToServer>().HideWindow())); }
        }

        /// <summary>
        /// Runs when a host name is given, and a user name for SQL Server authentication
        /// </summary>
        public ICommand ConnectCommand
        {
            get
            {
                // Example: host "sql01" with Windows authentication enables Connect, while with
                // SQL Server authentication a non-blank user name is needed too; the password may
                // be empty.
                return _connectCommand ?? (_connectCommand = new RelayCommand(x => Connect(),
                    x => !string.IsNullOrWhiteSpace(EnteredHostName) && (!IsSqlServerAuthentication || !string.IsNullOrWhiteSpace(UserName))));
            }
        }

        /// <summary>
        /// Connects again with the current connection parameters
        /// </summary>
        public void ReConnect()
        {
            ConnectionInfo server = MelretroAppContainer.ResolveInstance<HostInformation>().ConnectionParameters;
            // The model takes the password as text, so the SecureString is turned back into a
            // string, and a null Password becomes an empty one.
            MelretroAppContainer.ResolveInstance<IConnectToServerModel>().Connect(server.UserName, server.Password.ConvertToUnsecureString(), server.ServerName, server.AuthType);
        }

        /// <summary>
        /// Hides the dialog and connects in the background with the entered values
        /// </summary>
        private void Connect()
        {
            MelretroAppContainer.ResolveInstance<Logger>().Info("Enter Connect to Server");
            // The dialog is hidden before the connection starts, so it doesn't stay open while the
            // network call runs.
            MelretroAppContainer.ResolveInstance<IConnectToServer>().HideWindow();
            HostInformation host = MelretroAppContainer.ResolveInstance<HostInformation>();
            host.IsAutoConnected = IsAutoConnect;
            // A new ConnectionInfo replaces the old one before the model runs, because the model
            // writes the server, user, password and authentication type into
            // host.ConnectionParameters. Only the remember and auto-connect choices and the
            // encrypted password are set here. SaveHostInformation works EncryptedString out again
            // from Password and RememberMe.
            host.ConnectionParameters = new ConnectionInfo
            {
                RememberMe = IsRemember,
                IsAutoConnected = IsAutoConnect,
                EncryptedString = IsRemember ? CryptoHelper.Encrypt(Password ?? string.Empty) : null
            };
            // The values are copied into locals before Task.Run, so the worker uses what was
            // entered now and not later edits to the bound properties; ConnectCommand's check
            // keeps EnteredHostName from being blank here.
            string hostName = EnteredHostName.Trim();
            string userName = UserName;
            string password = Password ?? string.Empty;
            IConnectToServerModel model = MelretroAppContainer.ResolveInstance<IConnectToServerModel>();
            // Task.Run returns at once and the model's bool result is dropped; callers learn the
            // outcome through the model's OnConnetionComplete event and HostInformation.Status.
            if (IsSqlServerAuthentication)
                Task.Run(() => model.Connect(userName, password, hostName, AuthenticationType.SQLServer));
            else
                Task.Run(() => model.Connect(hostName, AuthenticationType.Windows));
        }
    }
}
