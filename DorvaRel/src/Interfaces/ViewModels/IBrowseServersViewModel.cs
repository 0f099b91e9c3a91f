/*
 * Defines what a server-browsing dialog binds to: a collection of host machines, one selected
 * machine and a list of several, OK and cancel commands, initial text, an Enter-key flag and the
 * view's synchronization context.
 */
namespace DorvaRel.Interfaces.ViewModels
{
    using System.Collections;
    using System.Collections.ObjectModel;
    using System.Threading;
    using System.Windows.Input;

    using DorvaRel.Models;

    public interface IBrowseServersViewModel
    {
        ObservableCollection<HostMachineInfo> MachineNames { get; set; }

        HostMachineInfo SelectedMachineName { get; set; }

        /// <summary>
        /// Non-generic IList, so its items have no element type checked at compile time.
        /// </summary>
        IList SelectedMachines { get; set; }

        void PopulateHostNames();

        ICommand OKCommand { get; }

        ICommand CancelCommand { get; }

        SynchronizationContext ViewContext { get; set; }

        string InitialText { get; set; }

        bool IsEnterKeyPressed { get; set; }
    }
}
