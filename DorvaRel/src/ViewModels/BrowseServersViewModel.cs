using System.Collections;
using System.Collections.ObjectModel;
using System.Windows.Input;
using DorvaRel.Interfaces.Models;
using DorvaRel.Interfaces.ViewModels;
using DorvaRel.Interfaces.Views;
using DorvaRel.Models;
using System.Threading;
using System.Collections.Generic;
using DorvaRel.Helper;

namespace DorvaRel.ViewModels
{
    /// <summary>
    /// Model to store the info of the browse server dialog
    /// </summary>
    public sealed class BrowseServersViewModel : ViewModelBase, IBrowseServersViewModel
    {
        /// <summary>
        /// Host machines info list
        /// </summary>
        private ObservableCollection<HostMachineInfo> _machineNames;

        /// <summary>
        /// Selected host machine info details
        /// </summary>
        private HostMachineInfo _selectedMachineName;

        /// <summary>
        /// Initial text which will be shown before discovering neighbour network servers
        /// </summary>
        private string _initialText;

        /// <summary>
        /// Choose command
        /// </summary>
        private ICommand _okCommand;

        /// <summary>
        /// Cancel command
        /// </summary>
        private ICommand _cancelCommand;

        /// <summary>
        /// interface for browse server inmodel
        /// </summary>
        private readonly IBrowseServersModel _serverModel;

        /// <summary>
        /// Synchronization context of the view
        /// </summary>
        public System.Threading.SynchronizationContext ViewContext { get; set; }

        /// <summary>
        /// Default constructor for BrowseServersViewModel
        /// </summary>
        public BrowseServersViewModel()
        {
            MachineNames = new ObservableCollection<HostMachineInfo>();
            ViewContext = System.Threading.SynchronizationContext.Current;
            InitialText = "Loading...";
            IsEnterKeyPressed = false;
            _serverModel = new BrowseServersModel(HostNamePopulateInProgress, HostNamePopulateComplete);
        }
        /// <summary>
        /// Selected machine list
        /// </summary>
        private IList _selectedMachines;
        /// <summary>
        /// Selected machine list(set/get)
        /// </summary>
        public IList SelectedMachines
        {
            get { return _selectedMachines; }
            set
            {
                _selectedMachines = value;
                NotifyPropertyChanged("SelectedMachines");
            }
        }

        /// <summary>
        /// Host machines(set/get)
        /// </summary>
        public ObservableCollection<HostMachineInfo> MachineNames
        {
            get { return _machineNames; }
            set
            {
                _machineNames = value;
                NotifyPropertyChanged("MachineNames");
            }
        }

        /// <summary>
        /// Selected machine info(set/get)
        /// </summary>
        public HostMachineInfo SelectedMachineName
        {
            get { return _selectedMachineName; }
            set
            {
                if (!IsEnterKeyPressed)
                {
                    _selectedMachineName = value;
                    NotifyPropertyChanged("SelectedMachineName");
                }
            }
        }

        /// <summary>
        /// A flag notifies if user entered return key
        /// </summary>
        public bool IsEnterKeyPressed { get; set; }

        /// <summary>
        /// Initial text(set/get)
        /// </summary>
        public string InitialText
        {
            get { return _initialText; }
            set
            {
                _initialText = value;
                NotifyPropertyChanged("InitialText");
            }
        }

        /// <summary>
        /// Function to process Ok button click command and close view
        /// </summary>
        public ICommand OKCommand
        {
            get
            {
                return _okCommand ??
                       (_okCommand = new RelayCommand(x =>
                       {
                           IBrowseServers browseServerView =
                               MelretroAppContainer.ResolveInstance(typeof (IBrowseServers)) as IBrowseServers;
                           browseServerView.HideDailog();
                       }, x => SelectedMachineName != null));
            }
        }

        /// <summary>
        /// Function to process Cancel button click command and close view
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                return _cancelCommand ??
                       (_cancelCommand = new RelayCommand(x =>
                       {
                           SelectedMachineName = null;
                           IBrowseServers browseServerView =
                               MelretroAppContainer.ResolveInstance(typeof (IBrowseServers)) as IBrowseServers;
                           browseServerView.HideDailog();
                       }));
            }
        }

        /// <summary>
        /// Function to populate host names row by row
        /// </summary>
        public void PopulateHostNames()
        {
            if (MachineNames != null && MachineNames.Count > 0)
            {
                if (ViewContext != null)
                {
                    ViewContext.Post(param => MachineNames.Clear(), null);
                }
            }
            _serverModel.GetServerMachinesInfo();
        }

        /// <summary>
        /// Function to continiously populate host name to UI view from model
        /// </summary>
        /// <param name="listHostNames"></param>
        void HostNamePopulateInProgress(List<string> listHostNames)
        {
            foreach (var name in listHostNames)
            {
                ViewContext.Post(param => MachineNames.Add(new HostMachineInfo
                {
                    MachineName = param as string,
                }), name);
            }
        }

        /// <summary>
        /// Function to indicate end of host discovery
        /// </summary>
        void HostNamePopulateComplete()
        {
            InitialText = string.Empty;
            IBrowseServers browseServerView =
                MelretroAppContainer.ResolveInstance(typeof(IBrowseServers)) as IBrowseServers;
            browseServerView.ProcessCompleted();
        }
    }
}
