/*
 * Defines what a connect-to-server form binds to: host names, authentication types and the
 * selected one, a typed host name, credentials, and auto-connect and remember flags, plus connect
 * and cancel commands and a ReConnect method.
 */
namespace DorvaRel.Interfaces.ViewModels
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Windows.Input;

    public interface IConnectToServerViewModel
    {
        /// <summary>
        /// Has no setter, so callers change the collection's contents rather than replace it.
        /// </summary>
        ObservableCollection<string> HostNames { get; }

        List<string> AuthenticationTypes { get; }

        string AuthenticationTypeSelected { get; set; }

        string HostNameSelected { get; set; }

        string EnteredHostName { get; set; }

        bool IsAutoConnect { get; set; }

        bool IsRemember { get; set; }

        string UserName { get; set; }

        string Password { get; set; }

        string InitialText { get; set; }

        ICommand CancelCommand { get; }

        ICommand ConnectCommand { get; }

        void ReConnect();
    }
}
