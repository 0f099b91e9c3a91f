/*
 * Drives the query-store dashboard. It keeps a tree of registered servers, loads the per-database
 * query-store settings of the chosen server into a grid, and lets the user edit those settings or
 * run maintenance actions on the selected database. Connection results arrive through events from
 * the connect-to-server model and rebuild the tree. Loading data, applying edits and running
 * actions each go through an AsyncRelayCommand whose completion or error handler then posts UI
 * updates to the captured SynchronizationContext. Edits live in QueryTobeUpdated, a clone of
 * SelectedQuery. Apply Changes compares the two to find what changed, and changing the selection
 * with unsaved valid edits runs Apply Changes first.
 */
using DorvaRel.Helper;
using DorvaRel.Interfaces.Models;
using DorvaRel.Interfaces.ViewModels;
using DorvaRel.Interfaces.Views;
using DorvaRel.Models;
using DorvaRel.Properties;
using DorvaRel.Services;
using DorvaRel.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;


namespace DorvaRel.ViewModels
{
    /// <summary>
    /// View model behind the dashboard view. Many property setters have side effects: setting
    /// QueryTobeUpdated rebuilds the command list and resets SelectedQueryOption, and setting
    /// SelectedQuery may start Apply Changes. So the order of assignments in the handlers below
    /// matters.
    /// </summary>
    public class DashboardViewModel : ViewModelBase, Interfaces.ViewModels.IDashboardViewModel
    {
        #region"private variable"

        /// <summary>
        /// Captured from SynchronizationContext.Current during construction. Every Post in this
        /// class relies on it pointing at the UI thread, so the view model has to be created on
        /// that thread.
        /// </summary>
        private SynchronizationContext _viewContext;

        private IDashboardModel _dashboardModel;
        private string _serverConnectionStatus;
        private IMelretroMessageBox _messageBox;
        /// <summary>
        /// Both this field and _launchCommand wrap the same execute and can-execute methods, so the
        /// two commands behave alike.
        /// </summary>
        private ICommand _launchConnectToServerCommand;
        private ICommand _launchCommand;

        /// <summary>
        /// Status strings compared by value: CanLaunchCondition and LaunchCondition block launching
        /// while ServerConnectionStatus equals _connecting.
        /// </summary>
        const string _notConnected = "Not Connected";
        const string _connecting   = "Connecting…";
        const string _connectionFailed = "Connection failed";

        /// <summary>
        /// Lazily created backing fields for the server tree commands; each getter builds its
        /// command on first access.
        /// </summary>
        RelayCommand _addServerCommand;
        RelayCommand _disConnectServerCommand;
        RelayCommand _removeServerCommand;


        const string _connect = "Connect";
        /// <summary>
        /// Used as ConnectContent once a connection completes, which is the value
        /// CheckRefreshCondition requires. It is also the status text shown after a disconnect.
        /// </summary>
        const string _disconnect = "Disconnected";
        /// <summary>
        /// True only while AddServerUI is inside its ShowWindow call; it makes both launch
        /// conditions report false for that time.
        /// </summary>
        bool _isConnectInProgress = false;
        IConnectToServer _connectToServerHandler;


        IConnectToServerModel _connectToServerModel;
        HostInformation _hostInformation;
        TracerX.Logger _log;
        /// <summary>
        /// Created stopped and disposed in app_OnDispose; nothing here starts it.
        /// </summary>
        System.Timers.Timer _timer;


        bool _isUpdateGoingOn = false;
        bool _isRefreshGoingOn = false;

        /// <summary>
        /// Root nodes of the tree, republished from treeviewList after every structural change so
        /// the binding sees a new list.
        /// </summary>
        List<TreeviewItemSource> _servers;
        /// <summary>
        /// Flat list of every tree node. Parent links are ParentId values, and each node's Children
        /// list is recomputed from this list after edits. Id 1 is the "Server" root.
        /// </summary>
        List<TreeviewItemSource> treeviewList = new List<TreeviewItemSource>();

        string _connectContent = null;
        string _instancedetailtext = null;
        string _tooltipContent = null;
        ICommand _refreshCommand;
        bool _isprogressactive = false;
        bool _isConnectEnable = false;

        CommandActionItem _selectedQueryOption;
        ObservableCollection<QueryProperties> _queryProperties;
        QueryProperties _selectedQuery;
        /// <summary>
        /// A selection the user picked while unsaved edits existed. Apply Changes runs first, and
        /// this record becomes SelectedQuery afterwards, or at once if the apply is cancelled.
        /// </summary>
        QueryProperties _selectedQueryUpdated;
        /// <summary>
        /// Editable clone of SelectedQuery. CanApplyChanges diffs it against SelectedQuery to
        /// decide what to send.
        /// </summary>
        QueryProperties _queryTobeUpdated;
        ICommand _applyChangesCommand;
        string _applyChangeStatus;


        ICommand _executeCommand;
        ICommand _clearQueryStoreCommand;
        string _executeCommandStatus;
        /// <summary>
        /// Set after the tree is rebuilt. LaunchConnectToServerUI reads it as the starting value of
        /// its isMissing flag and clears it when the root node is clicked.
        /// </summary>
        bool issourceupdated = false;
        List<CommandActionItem> _queryStoreOprions = new List<CommandActionItem>();
        ICommand _reStartCommand;
        ICommand _recoverFromMemoryCorruptionCommand;
        ICommand _recoverfromDiskCorruptionCommand;
        ICommand _settoDefaultsCommand;
        ICommand _keepOnlyMostRelevantDataCommand;
        ICommand _flushtoDiskCommand;
        ICommand _findandDeleteAdhocQueriesCommand;
        #endregion

        #region"Constructor"

        /// <summary>
        /// The container supplies the message box and the dashboard model; InitComponent then
        /// resolves the remaining services and builds the first tree.
        /// </summary>
        public DashboardViewModel()
        {
            _messageBox = MelretroAppContainer.ResolveInstance<IMelretroMessageBox>();
            _dashboardModel = MelretroAppContainer.ResolveInstance<IDashboardModel>();
            InitComponent();
        }
        #endregion
         /// <summary>
         /// Database name remembered by ResetAllControls so the next fetch can reselect the same
         /// database; FetchData and OnRefreshComplete empty it after use.
         /// </summary>
         string selecteddb = string.Empty;
        #region "public access members"
        /// <summary>
        /// Setting-name to new-value map of pending edits. CanApplyChanges clears and refills it on
        /// every can-execute check.
        /// </summary>
        Dictionary<string, object> Commands = new Dictionary<string, object>();
        /// <summary>
        /// Copy of Commands taken when Apply Changes starts; the apply reads it while CanApplyChanges refills Commands
        /// </summary>
        Dictionary<string, object> _commandsToApply;
        /// <summary>
        /// Bound enablement of the whole dashboard. Refresh turns it off, and the completion and
        /// error paths turn it back on, mostly through a Post to the UI thread.
        /// </summary>
        public bool IsDashboardEnabled {get
            {
                return _isDashboardEnabled;
            }
            set
            {
                _isDashboardEnabled = value;
                NotifyPropertyChanged("IsDashboardEnabled");
            }
        }
        bool _isDashboardEnabled = true;


        bool isdraged = false;

        public bool IsDraged {
            get
            {
                return isdraged;
            }
            set
            {
                isdraged = value;
                NotifyPropertyChanged("IsDraged");
            }
        }

       
        /// <summary>
        /// Selecting a different database while QueryTobeUpdated holds valid changes does not
        /// switch at once. The setter starts Apply Changes and parks the new choice in
        /// _selectedQueryUpdated.
        /// </summary>
        public QueryProperties SelectedQuery
        {
            get { return _selectedQuery; }
            set
            {
                // CanExecute runs CanApplyChanges, which ignores its argument and refills Commands
                // as a side effect, so Commands reflects the current edits when ApplyChanges
                // snapshots it.
                if(ApplyChangesCommand.CanExecute(QueryTobeUpdated))
                {
                    // The apply path either reselects this record after success or assigns it
                    // again after an error or cancel, once the edits have been reset so the check
                    // above fails.
                    _selectedQueryUpdated = value;
                    ApplyChangesCommand.Execute(QueryTobeUpdated);
                }
                else
                {
                    _selectedQueryUpdated = null;
                    _selectedQuery = value;
                    NotifyPropertyChanged("SelectedQuery");

                    if(_selectedQuery != null)
                    {
                        // A fresh clone means no differences, so the next CanApplyChanges returns
                        // false until the user edits something. The model also learns the selected
                        // database name.
                        QueryTobeUpdated = _selectedQuery.Clone(_selectedQuery);
                        _dashboardModel.SelectedDB = QueryTobeUpdated != null ? QueryTobeUpdated.DatabaseName : string.Empty;
                    }
                }
                
            }
        }


        public string ApplyChangeStatus
        {
            get { return _applyChangeStatus; }
            set
            {
                _applyChangeStatus = value;
                NotifyPropertyChanged("ApplyChangeStatus");
            }
        }

        string _statusText;
        public string StatusText
        {
            get { return _statusText; }
            set
            {
                _statusText = value;
                NotifyPropertyChanged("StatusText");
            }
        }

        public string ExecuteCommandStatus
        {
            get { return _executeCommandStatus; }
            set
            {
                _executeCommandStatus = value;
                NotifyPropertyChanged("ExecuteCommandStatus");
            }
        }


        /// <summary>
        /// Each assignment rebuilds or refreshes the command list and resets SelectedQueryOption to
        /// "&lt;select command&gt;", so read the selected option's name before assigning here.
        /// </summary>
        public QueryProperties QueryTobeUpdated
        {
            get
            {
                return _queryTobeUpdated;
            }
            set
            {
                _queryTobeUpdated = value;
                NotifyPropertyChanged("QueryTobeUpdated");
                // This call also posts a cursor reset and re-enables the dashboard.
                AddCommandActionItem();
            }
        }
        public ObservableCollection<QueryProperties> QueryProperties {
            get
            {
                return _queryProperties;
            }
            set
            {
                _queryProperties = value;
               

                NotifyPropertyChanged("QueryProperties");
            }
        }



        DataGridLength _dataGridColWidth ;
        public DataGridLength DataGridColWidth {
            get
            {
            
                return _dataGridColWidth;
            }
            set
            {
                _dataGridColWidth = value;
               
                NotifyPropertyChanged("DataGridColWidth");
            }
        }

        public string TooltipContent {
            get
            {
                return _tooltipContent;
            }
            set
            {
                _tooltipContent = value;
                NotifyPropertyChanged("TooltipContent");
            }
        }

        public List<CommandActionItem> QueryStoreOprions
        {
            get
            {
                return _queryStoreOprions;
            }
            set
            {
                _queryStoreOprions = value;
                NotifyPropertyChanged("QueryStoreOprions");
            }
        }
        /// <summary>
        /// Picking a real command clears the result messages of earlier actions; re-selecting
        /// "&lt;select command&gt;" leaves them in place.
        /// </summary>
        public CommandActionItem SelectedQueryOption
        {
            get
            {
                return _selectedQueryOption;
            }
            set
            {
                _selectedQueryOption = value;
                NotifyPropertyChanged("SelectedQueryOption");
                if(SelectedQueryOption != null && SelectedQueryOption.CommandActionName!="<select command>")
                {
                    ApplyChangeStatus = "";
                    ExecuteCommandStatus = "";

                }
            }
        }

        /// <summary>
        /// Private setter: only tree-building code here replaces the root list.
        /// </summary>
        public List<TreeviewItemSource> Servers
        {
            get { return _servers; }
            private set
            {
                _servers = value;
                NotifyPropertyChanged("Servers");

            }
        }

        
        /// <summary>
        /// Not raised as a property change; it only feeds the Post calls.
        /// </summary>
        public SynchronizationContext ViewContext
        {
            get { return _viewContext; }
            set
            {
                _viewContext = value;
            }
        }

        /// <summary>
        /// Compared by CheckRefreshCondition: Refresh is allowed only while this equals
        /// _disconnect, which OnConnetionComplete sets after a successful connection.
        /// </summary>
        public string ConnectContent {
            get { return _connectContent; }
            set
            {
                _connectContent = value;
                NotifyPropertyChanged("ConnectContent");
            }
        }
        /// <summary>
        /// When true, ExecuteApplyChanges restarts the query store before sending the updates. It
        /// is set only on the path where the maximum disk size is at or below the current size and
        /// the user agreed to restart.
        /// </summary>
        public bool IsSpecialCondition { get; set; }
        public string InstanceDetailText {
            get
            {
                return _instancedetailtext;
            }
            set
            {
                _instancedetailtext = value;
                NotifyPropertyChanged("InstanceDetailText");
            }
        }

        public bool IsUpdateGoingOn
        {
            get
            {
                return _isUpdateGoingOn;
            }

            set
            {
                _isUpdateGoingOn = value;
                NotifyPropertyChanged("IsUpdateGoingOn");
            }
        }
        public bool IsRefreshGoingOn {
            get
            {
                return _isRefreshGoingOn;
            }

            set
            {
                _isRefreshGoingOn = value;
                NotifyPropertyChanged("IsRefreshGoingOn");
            }
        }

        public bool IsProgressActive {
            get
            {
                return _isprogressactive;
            }

            set
            {
                _isprogressactive = value;
                NotifyPropertyChanged("IsProgressActive");
            }
        }

        public string ServerConnectionStatus
        {
            get
            {
                return _serverConnectionStatus;
            }
            set
            {
                _serverConnectionStatus = value;
                NotifyPropertyChanged("ServerConnectionStatus");
            }
        }

        public bool IsConnectEnable
        {
            get
            {
                return _isConnectEnable;
            }
            set
            {
                _isConnectEnable = value;
                NotifyPropertyChanged("IsConnectEnable");
            }
        }


        /* Raising event after Connection process Begin and End*/
        public event ProcessInformer OnBeginProcess;
        public event ProcessInformer OnEndProcess;
        #endregion

        #region"Command"
        /// <summary>
        /// Runs LaunchConnectToServerUI with the clicked tree node, or with no node from a plain
        /// button, and is blocked while a connection is under way.
        /// </summary>
        public ICommand LaunchConnectToServerCommand
        {
            get
            {
                return _launchConnectToServerCommand ?? (_launchConnectToServerCommand = new RelayCommand(LaunchConnectToServerUI, CanLaunchCondition));
            }
        }
        /// <summary>
        /// Separate instance with the same behaviour as LaunchConnectToServerCommand.
        /// </summary>
        public ICommand LaunchCommand
        {
            get
            {
                return _launchCommand ?? (_launchCommand = new RelayCommand(LaunchConnectToServerUI, CanLaunchCondition));
            }
        }

        /*Add Server Command*/
        public ICommand AddServerCommand
        {
            get
            {
                // Adding is limited by LaunchCondition, which also caps the saved server count.
                return _addServerCommand ?? (_addServerCommand = new RelayCommand(AddServerUI, LaunchCondition));
            }
        }

        /*Returns Boolean value of Launch Condition  */
        private bool CanLaunchCondition(object obj)
        {
            // Disallows launching while a connect is under way, judged by either the status text
            // or the AddServerUI flag.
            return (ServerConnectionStatus != _connecting) && (!_isConnectInProgress);
        }
        #region"Apply Changes"
        /*Applychnages Command*/
        public ICommand ApplyChangesCommand
        {
            get
            {
                // The edited clone is passed as the parameter and forwarded to the model as the
                // record to update; the changed values come from the snapshot taken in
                // ApplyChanges.
                return _applyChangesCommand ?? (_applyChangesCommand = new RelayCommand(ApplyChanges, CanApplyChanges));
            }
        }
       
        /// <summary>
        /// Error handler of the apply command. It discards the edits by recloning SelectedQuery
        /// before any reselection, so the SelectedQuery setter below takes its plain branch instead
        /// of starting another apply.
        /// </summary>
        private void OnApplyChangesError(Exception obj)
        {
            StatusText = string.Empty;
            ApplyChangeStatus = "The action 'Apply Changes' failed.";
            QueryTobeUpdated = SelectedQuery.Clone(SelectedQuery);
            if (_selectedQueryUpdated != null)
            {
                SelectedQuery = _selectedQueryUpdated;               
            }
           
            // Cursor and enablement belong to the UI thread, so they are reset through the
            // captured context.
            if (ViewContext != null)
            {
                ViewContext.Post(param => {
                    Mouse.OverrideCursor = null;
                    IsDashboardEnabled = true;


                }, null);
            }

            IsSpecialCondition = false;
               IsProgressActive = false;
        }

        /// <summary>
        /// Once the update succeeds, a second async command reloads the changed database's row and
        /// then reports success through OnUpdateCompleted.
        /// </summary>
        private void OnCompletedApplyChanges(object obj)
        {
            AsyncRelayCommand CommandAfterApplyChanges = new AsyncRelayCommand(x => StartUpdatingUIAfterApplyChanges(), null, OnUpdateCompleted, OnAnyError);

            CommandAfterApplyChanges.Execute(null);
        }

        private void StartUpdatingUIAfterApplyChanges()
        {
            
           
            // All grid changes are posted to the UI thread because the observable collection is
            // bound to the view.
            if (ViewContext != null)
            {
                ViewContext.Post(param =>
                {
                 
                    // Recloning first clears the diff, so assigning SelectedQuery at the end of
                    // this block does not start another apply.
                    QueryTobeUpdated = SelectedQuery.Clone(SelectedQuery);
                    var UpdatedRecord = _dashboardModel.FetchDatabaseQueryProperties(SelectedQuery.DatabaseName);
                    // The reloaded record replaces the old one at the same position so the grid
                    // order is kept; IndexOf uses the existing SelectedQuery reference.
                    var index = QueryProperties.IndexOf(SelectedQuery);
                    QueryProperties.Remove(SelectedQuery);
                    QueryProperties.Insert(index, UpdatedRecord);
                    // Goes to the database the user clicked during the apply if there was one,
                    // otherwise stays on the freshly loaded record.
                    SelectedQuery = _selectedQueryUpdated ?? UpdatedRecord;
                }, null);

            }


        }
        /// <summary>
        /// Resets the command list and the progress indicator after a successful apply and tells
        /// the model which database is current.
        /// </summary>
        private void OnUpdateCompleted(object obj)
        {
            _dashboardModel.SelectedDB = QueryTobeUpdated.DatabaseName;
            StatusText = string.Empty;
            ApplyChangeStatus = "The action ‘Apply Changes’ was completed successfully.";
            AddCommandActionItem();
            IsProgressActive = false;

        }
        /// <summary>
        /// Runs whenever WPF re-queries the command, so it must stay cheap and repeatable. It
        /// rebuilds Commands from scratch each time.
        /// </summary>
        private bool CanApplyChanges(object obj)
        {
            Commands.Clear();

            var isedited = false;
            // Only the eight settings below are compared; a change to any other property of the
            // clone never enables Apply Changes.
            if(SelectedQuery!= null && QueryTobeUpdated !=null)
            {
                if(QueryTobeUpdated.DesiredState != SelectedQuery.DesiredState)
                Commands.Add("DESIREDSTATE", QueryTobeUpdated.DesiredState);

                if (QueryTobeUpdated.MaxSizeOnDiskMB != SelectedQuery.MaxSizeOnDiskMB)
                    Commands.Add("MAXSIZEONDISKMB", QueryTobeUpdated.MaxSizeOnDiskMB);

                if (QueryTobeUpdated.DataFlushIntervalMin != SelectedQuery.DataFlushIntervalMin)
                    Commands.Add("DATAFLUSHINTERVALMIN", QueryTobeUpdated.DataFlushIntervalMin);

                if (QueryTobeUpdated.QueryCaptureMode != SelectedQuery.QueryCaptureMode)
                    Commands.Add("QUERYCAPTUREMODE", QueryTobeUpdated.QueryCaptureMode);

                if (QueryTobeUpdated.StatisticsAggregationInterval != SelectedQuery.StatisticsAggregationInterval)
                    Commands.Add("STATISTICSAGGREGATIONINTERVAL", QueryTobeUpdated.StatisticsAggregationInterval);

                if (QueryTobeUpdated.MaxPlansPerQuery != SelectedQuery.MaxPlansPerQuery)
                    Commands.Add("MAXPLANSPERQUERY", QueryTobeUpdated.MaxPlansPerQuery);

                if (QueryTobeUpdated.QueryRetentionIntervalDays != SelectedQuery.QueryRetentionIntervalDays)
                    Commands.Add("QUERYRETENTIONINTERVALDAYS", QueryTobeUpdated.QueryRetentionIntervalDays);

                if (QueryTobeUpdated.SizeBasedCleanupMode != SelectedQuery.SizeBasedCleanupMode)
                    Commands.Add("SIZEBASEDCLEANUPMODE", QueryTobeUpdated.SizeBasedCleanupMode);
            }
            // Clearing the action message here means any pending edit wipes the result of an
            // earlier maintenance action.
            if(Commands.Count() > 0)
            {
                ExecuteCommandStatus = "";
                isedited = QueryTobeUpdated != null && ValidateData();
            }

            // Example: MaxPlansPerQuery changed from 200 to 1000 gives Commands
            // {"MAXPLANSPERQUERY": 1000}; 1000 lies in 0..9999 and the other fields are in range,
            // so this returns true.
            return isedited && Commands.Count() > 0;
        }

        /// <summary>
        /// Checks four numeric settings of the edited clone every time, whether or not they
        /// changed. Each must consist of digits only and fall in its range, so a value like -5
        /// fails on the pattern before the range is tested.
        /// </summary>
        private bool ValidateData()
        {
            var IsValidated  = true;
            // Allowed range for MaxSizeOnDiskMB is 1 to 1024; for example 2048 passes the digit
            // pattern but fails the upper bound.
            if (!Regex.IsMatch(QueryTobeUpdated.MaxSizeOnDiskMB.ToString(), "^[0-9]*$") || QueryTobeUpdated.MaxSizeOnDiskMB.ToInt() < 1 || QueryTobeUpdated.MaxSizeOnDiskMB.ToInt() > 1024)
            {
                IsValidated = false;
            }
            // DataFlushIntervalMin must be 1 to 1440.
            if (!Regex.IsMatch(QueryTobeUpdated.DataFlushIntervalMin.ToString(),"^[0-9]*$") || QueryTobeUpdated.DataFlushIntervalMin.ToInt() < 1 || QueryTobeUpdated.DataFlushIntervalMin.ToInt() > 1440)
            {
                IsValidated = false;
            }
           
            // MaxPlansPerQuery may be 0 to 9999 and QueryRetentionIntervalDays 0 to 3650; unlike
            // the two above, zero is accepted.
            if (!Regex.IsMatch(QueryTobeUpdated.MaxPlansPerQuery.ToString(), "^[0-9]*$") || QueryTobeUpdated.MaxPlansPerQuery.ToInt() < 0 || QueryTobeUpdated.MaxPlansPerQuery.ToInt() > 9999)
            {
                IsValidated = false;
            }
            if (!Regex.IsMatch(QueryTobeUpdated.QueryRetentionIntervalDays.ToString(), "^[0-9]*$") || QueryTobeUpdated.QueryRetentionIntervalDays.ToInt() < 0 || QueryTobeUpdated.QueryRetentionIntervalDays.ToInt() > 3650)
            {
                IsValidated = false;
            }
            return IsValidated;
        }


        /// <summary>
        /// Confirms and starts Apply Changes. When the new maximum disk size does not exceed the
        /// current size, it first offers to restart the query store.
        /// </summary>
        private void ApplyChanges(object obj)
        {
            // Snapshot taken because CanApplyChanges keeps clearing and refilling Commands while
            // the async update runs; ExecuteApplyChanges reads only this copy.
            _commandsToApply = new Dictionary<string, object>(Commands);

            ApplyChangeStatus = "";
            ExecuteCommandStatus = "";
            _messageBox = MelretroAppContainer.ResolveInstance<IMelretroMessageBox>();
            // Example: current size 100 MB and new maximum 100 MB gives 100 >= 100, so the restart
            // prompt appears instead of the plain confirmation.
            if (Convert.ToInt32(QueryTobeUpdated.CurrentSizeOnDiskMB) >= Convert.ToInt32(QueryTobeUpdated.MaxSizeOnDiskMB))
            {
                var res = _messageBox.ShowWindow("The maximum size on disk is less than or equal to the current size on disk."
                    + "Do you want to restart the query store?", MelretroMessageBoxIcon.Warning, MelretroMessageBoxButtonCaption.OKCancel);
                if (res)
                {
                    // Tells ExecuteApplyChanges to restart before applying the changes.
                    IsSpecialCondition = true;
                    AsyncRelayCommand CommandToExecuteApplyChanges = new AsyncRelayCommand(this.ExecuteApplyChanges, null, this.OnCompletedApplyChanges, this.OnApplyChangesError);
                    CommandToExecuteApplyChanges.Execute(obj);
                }
                else
                {
                    // On cancel the edits are dropped only when another database was waiting to be
                    // selected. Otherwise the edits stay in QueryTobeUpdated and Apply Changes
                    // remains enabled.
                    if (_selectedQueryUpdated != null)
                    {
                        QueryTobeUpdated = SelectedQuery.Clone(SelectedQuery);
                        SelectedQuery = _selectedQueryUpdated;                        
                    }
                   
                    
                    StatusText = string.Empty;
                    ApplyChangeStatus = "The action ‘Apply Changes’ was cancelled.";
                    
                }

            }
            else
            {
                IsSpecialCondition = false;
                // Clears any restart request left from an earlier apply.
                var res = _messageBox.ShowWindow("Are you sure that you want to apply changes?", MelretroMessageBoxIcon.Warning, MelretroMessageBoxButtonCaption.OKCancel);
                if (res)
                    new AsyncRelayCommand(this.ExecuteApplyChanges, null, this.OnCompletedApplyChanges, this.OnApplyChangesError).Execute(obj);
                else
                {
                    if (_selectedQueryUpdated != null)
                    {
                        QueryTobeUpdated = SelectedQuery.Clone(SelectedQuery);
                        SelectedQuery =  _selectedQueryUpdated;
                        
                    }
                    
                    
                  
                    StatusText = string.Empty;
                    ApplyChangeStatus = "The action ‘Apply Changes’ was cancelled.";
                }
            }
            
        }
        /// <summary>
        /// Body of the async apply command. The restart, when flagged, is issued before the
        /// property updates, and both target SelectedQuery's database.
        /// </summary>
        private void ExecuteApplyChanges(object obj)
        {
            _dashboardModel.SelectedDB = SelectedQuery.DatabaseName;
            if (IsSpecialCondition)
                _dashboardModel.RestartQueryStore(SelectedQuery.DatabaseName);
            _dashboardModel.UpdateQueryProperties(obj as QueryProperties, _commandsToApply);
        }
        #endregion
        /*Refresh Command*/
        public ICommand RefreshCommand
        {
            get
            {
                // Refresh reloads all databases of the connected server through RefreshUI.
                return _refreshCommand ?? (_refreshCommand = new RelayCommand(this.RefreshUI, this.CheckRefreshCondition));
            }
        }

        /*Disconnect Server Command*/
        public ICommand DisConnectServerCommand
        {
            get
            {
                // Disconnect and remove are blocked while the progress indicator is on.
                return _disConnectServerCommand ?? (_disConnectServerCommand = new RelayCommand(DisconnectServerUI, x => { return !IsProgressActive; }));
            }
        }

       
       

        #region"ExecuteCommandAction"


        /// <summary>
        /// Runs whichever maintenance action is chosen in SelectedQueryOption, after a
        /// confirmation.
        /// </summary>
        public ICommand ExecuteCommand
        {
            get
            {
                return _executeCommand ?? (_executeCommand = new RelayCommand(this.ExecuteCommandAction, CanExecuteCommandAction));
            }
        }

        /// <summary>
        /// The "&lt;select command&gt;" entry is only a prompt, so it disables Execute.
        /// </summary>
        private bool CanExecuteCommandAction(object obj)
        {
            return SelectedQueryOption != null && SelectedQueryOption.CommandActionName != "<select command>";
        }

        /// <summary>
        /// Builds the confirmation text from the chosen option and then runs that option's own
        /// async command. Two actions get special handling first.
        /// </summary>
        private void ExecuteCommandAction(object obj)
        {
            var confirmationMessage = SelectedQueryOption.ConfirmationMessage;
            _messageBox = MelretroAppContainer.ResolveInstance<IMelretroMessageBox>();
            // The option list stores a fixed message for this action. Here the real counts are
            // fetched, and the action is stopped early when there is nothing to delete.
            if(SelectedQueryOption.CommandActionName == "Find & Delete Ad-hoc Queries")
            {
                var queryplan = _dashboardModel.FetchQueryPlanCount(SelectedQuery.DatabaseName);
                if(queryplan.QueryCounter ==0)
                {
                    confirmationMessage = "There are no queries (and no associated plans) that were executed once and that are more than 24 hours old.";
                    _messageBox.ShowWindow(confirmationMessage, MelretroMessageBoxIcon.Warning, MelretroMessageBoxButtonCaption.OK);
                    return;
                }
                // Example: 12 queries with 30 plans produce a message naming 12 queries and 30
                // plans.
                confirmationMessage=string.Format("Do you want to delete from the query store the {0} queries (and their {1} plans) that were executed once and that are more than 24 hours old?", queryplan.QueryCounter, queryplan.PlanCounter);
            }
            else if (SelectedQueryOption.CommandActionName == "Set to Defaults")
            {


                // Same size check as ApplyChanges: defaults that do not exceed the current disk
                // use need a restart first.
                if (Convert.ToInt32(QueryTobeUpdated.CurrentSizeOnDiskMB) >= Convert.ToInt32(QueryTobeUpdated.MaxSizeOnDiskMB))
                {
                    var res = _messageBox.ShowWindow("The maximum size on disk is less than or equal to the current size on disk." 
                        + "Do you want to restart the query store?", MelretroMessageBoxIcon.Warning, MelretroMessageBoxButtonCaption.OKCancel);
                    if (res )
                    {
                        // The restart runs synchronously here before the async set-to-defaults
                        // command. This path skips the generic confirmation because the restart
                        // prompt already served as one.
                        _dashboardModel.RestartQueryStore(SelectedQuery.DatabaseName);
                        SelectedQueryOption.ActionCommand.Execute(null);
                        return;
                    }
                      
                    else
                    {
                        StatusText = string.Empty;
                        ExecuteCommandStatus = string.Format("The action '{0}' was cancelled.", SelectedQueryOption.CommandActionName);

                    }
                        // Reached after a cancel; neither branch of the size check falls through
                        // to the generic confirmation.
                        return;
                }
            }
            // Generic confirmation for every other action and for Set to Defaults when no restart
            // is needed.
            var res2= _messageBox.ShowWindow(confirmationMessage, MelretroMessageBoxIcon.Warning, MelretroMessageBoxButtonCaption.OKCancel);
            if (res2)
            {
              
                SelectedQueryOption.ActionCommand.Execute(null);
            }
            else
            {
                StatusText = string.Empty;
                ExecuteCommandStatus = string.Format("The action '{0}' was cancelled.", SelectedQueryOption.CommandActionName);

            }

        }
        public ICommand ClearQueryStoreCommand
        {
            get
            {
                // Every maintenance command shares the same completion and error handlers and acts
                // on SelectedQuery's database at the time it runs.
                return _clearQueryStoreCommand ?? (_clearQueryStoreCommand = new AsyncRelayCommand(this.ClearQueryStore, null, this.OnCommandActiionCompleted, this.OnAnyCommandActionError));
            }
        }
        public ICommand ReStartCommand
        {
            get
            {
                return _reStartCommand ?? (_reStartCommand = new AsyncRelayCommand(this.RestartQueryStore, null, this.OnCommandActiionCompleted, this.OnAnyCommandActionError));
            }
        }
        public ICommand RecoverFromMemoryCorruptionCommand
        {
            get
            {
                return _recoverFromMemoryCorruptionCommand ?? (_recoverFromMemoryCorruptionCommand = new AsyncRelayCommand(this.RecoverFromMemoryCorruption, null, this.OnCommandActiionCompleted, this.OnAnyCommandActionError));
            }
        }
        public ICommand RecoverfromDiskCorruptionCommand
        {
            get
            {
                return _recoverfromDiskCorruptionCommand ?? (_recoverfromDiskCorruptionCommand = new AsyncRelayCommand(this.RecoverfromDiskCorruption, null, this.OnCommandActiionCompleted, this.OnAnyCommandActionError));
            }
        }
        public ICommand SettoDefaultsCommand
        {
            get
            {
                return _settoDefaultsCommand ?? (_settoDefaultsCommand = new AsyncRelayCommand(this.SettoDefaults, null, this.OnCommandActiionCompleted, this.OnAnyCommandActionError));
            }
        }
        public ICommand KeepOnlyMostRelevantDataCommand
        {
            get
            {
                return _keepOnlyMostRelevantDataCommand ?? (_keepOnlyMostRelevantDataCommand = new AsyncRelayCommand(this.KeepOnlyMostRelevantData, null, this.OnCommandActiionCompleted, this.OnAnyCommandActionError));
            }
        }
        public ICommand FlushtoDiskCommand
        {
            get
            {
                return _flushtoDiskCommand ?? (_flushtoDiskCommand = new AsyncRelayCommand(this.FlushtoDisk, null, this.OnCommandActiionCompleted, this.OnAnyCommandActionError));
            }
        }
        public ICommand FindandDeleteAdhocQueriesCommand
        {
            get
            {
                return _findandDeleteAdhocQueriesCommand ?? (_findandDeleteAdhocQueriesCommand = new AsyncRelayCommand(this.FindandDeleteAdhocQueries, null, this.OnCommandActiionCompleted, this.OnAnyCommandActionError));
            }
        }

        /// <summary>
        /// Each method below is the background body of one maintenance command and forwards the
        /// selected database name to the matching model call.
        /// </summary>
        private void FindandDeleteAdhocQueries(object obj)
        {
            _dashboardModel.FindAndDeleteQueries(SelectedQuery.DatabaseName);
        }

        private void FlushtoDisk(object obj)
        {
            _dashboardModel.FlushToDisk(SelectedQuery.DatabaseName);
        }
        private void KeepOnlyMostRelevantData(object obj)
        {
            _dashboardModel.KeepOnlyMostRelaventData(SelectedQuery.DatabaseName);
        }
        private void SettoDefaults(object obj)
        {
            _dashboardModel.SetToDefaults(SelectedQuery.DatabaseName);
        }
        private void RecoverfromDiskCorruption(object obj)
        {
            _dashboardModel.RecoverFromDiskCorrpution(SelectedQuery.DatabaseName);
        }
        private void RecoverFromMemoryCorruption(object obj)
        {
            _dashboardModel.RecoverFromMemoryCorrpution(SelectedQuery.DatabaseName);
        }
        private void RestartQueryStore(object obj)
        {
            _dashboardModel.RestartQueryStore(SelectedQuery.DatabaseName);
        }
        /// <summary>
        /// Error handler shared by the maintenance commands. The failure message reads the command
        /// name before QueryTobeUpdated is reassigned, because that assignment resets
        /// SelectedQueryOption.
        /// </summary>
        private void OnAnyCommandActionError(Exception obj)
        {
            StatusText = string.Empty;
            ExecuteCommandStatus = string.Format("The action '{0}' failed.", SelectedQueryOption.CommandActionName);
            QueryTobeUpdated = SelectedQuery.Clone(SelectedQuery);
            
            if (ViewContext != null)
            {
                ViewContext.Post(param => {
                    Mouse.OverrideCursor = null;
                    IsDashboardEnabled = true;


                }, null);
            }
            IsSpecialCondition = false;
            IsProgressActive = false;
        }

        string commandname = "";
        /// <summary>
        /// Success handler shared by the maintenance commands; it reloads the affected row and then
        /// reports the result.
        /// </summary>
        private void OnCommandActiionCompleted(object obj)
        {

            // Captured here because the next assignment resets SelectedQueryOption to "<select
            // command>", and the success message is written later in
            // OnExecuteCommandActionCompleted.
            commandname = SelectedQueryOption.CommandActionName;

            // Recloning clears any diff so later selection changes do not trigger Apply Changes.
            QueryTobeUpdated = SelectedQuery.Clone(SelectedQuery);
            // The "ActionCommand" argument steers StartUpdatingUI to reload only this database
            // instead of the full list.
            AsyncRelayCommand CommandAfterApplyChanges = new AsyncRelayCommand(x => StartUpdatingUI("ActionCommand"), null, OnExecuteCommandActionCompleted, OnAnyError);

            CommandAfterApplyChanges.Execute(null);
        }
        /// <summary>
        /// Reports success and re-finds the row by database name, because StartUpdatingUI swapped
        /// in a new record object.
        /// </summary>
        private void OnExecuteCommandActionCompleted(object obj)
        {
            StatusText = string.Empty;
            ExecuteCommandStatus = string.Format("The action '{0}' was completed successfully.", commandname);
            SelectedQuery = QueryProperties.Where(x => x.DatabaseName == QueryTobeUpdated.DatabaseName).FirstOrDefault();
            _dashboardModel.SelectedDB = SelectedQuery.DatabaseName;
            AddCommandActionItem();
            IsSpecialCondition = false;
            IsProgressActive = false;
        }
        private void ClearQueryStore(object obj)
        {
           
            _dashboardModel.ClearContents(SelectedQuery.DatabaseName);
        }
        #endregion
        #endregion


        /*Remove Server Command*/
        public ICommand RemoveServerCommand
        {
            get
            {
                // With a tree node, removes that server; with no node, offers to remove all
                // servers.
                return _removeServerCommand ?? (_removeServerCommand = new RelayCommand(RemoveServer, x => { return !IsProgressActive; }));
            }
        }





        #region"Private method"


        /// <summary>
        /// Refresh needs a completed connection (ConnectContent equals _disconnect), no refresh
        /// already running, and at least one loaded row.
        /// </summary>
        bool CheckRefreshCondition(object obj)
        {

            return ConnectContent == _disconnect && !IsRefreshGoingOn && QueryProperties != null &&  QueryProperties.Count() > 0; 
        }
        #region"Treeview SelectedItem"
        ICommand _SelectServerCommand;
        public ICommand SelectServerCommand
        {
            get
            {
                return _SelectServerCommand ?? (_SelectServerCommand = new RelayCommand(this.SetSelectectionValue));
            }
        }

        /// <summary>
        /// Keeps at most one selected node. Clicking the node that is already selected does
        /// nothing.
        /// </summary>
        private void SetSelectectionValue(object obj)
        {
            // Compares by reference with the first selected node; a null parameter differs from
            // any selected node, so it clears the selection.
            if (treeviewList.Where(v => v.IsSelected).FirstOrDefault() != (obj as TreeviewItemSource))
            {
                treeviewList.ForEach(v => v.IsSelected = false);
                TreeviewItemSource treeviewItem = obj as TreeviewItemSource;
                if (treeviewItem != null)
                    treeviewItem.IsSelected = true;
                // Republishing the roots gives the binding a new list so the selection change
                // shows.
                Servers = treeviewList.Where(v => !v.ParentId.HasValue).ToList();
            }
        }
        #endregion

        /// <summary>
        /// Sets the initial disconnected state, wires services and events, and builds the tree from
        /// saved connections. The saved servers get no database child node, so clicking one later
        /// goes through the connect flow.
        /// </summary>
        void InitComponent()
        {

            IsUpdateGoingOn = false;
            IsRefreshGoingOn = false;
            ConnectContent = _connect;
            InstanceDetailText = "";
            TooltipContent = "Connect to SQL Server instance";

            ServerConnectionStatus = _notConnected;
            // Must run on the UI thread; see _viewContext.
            ViewContext = SynchronizationContext.Current;
            _log = MelretroAppContainer.ResolveInstance(typeof(TracerX.Logger)) as TracerX.Logger;
            _dashboardModel = MelretroAppContainer.ResolveInstance(typeof(IDashboardModel)) as IDashboardModel;
            _connectToServerModel = MelretroAppContainer.ResolveInstance(typeof(IConnectToServerModel)) as IConnectToServerModel;
            RegisterEvents();
            MelretroAppContainer app = MelretroAppContainer.ResolveInstance(typeof(MelretroAppContainer)) as MelretroAppContainer;
            app.OnDispose += new MelretroAppContainer.DisposeHandler(app_OnDispose);
             // Created and stopped here; only app_OnDispose touches it again.
             _timer = new System.Timers.Timer();
            _timer.Stop();
            _instancedetailtext = "";
            
            // The root "Server" node always has Id 1, which the saved-server nodes below use as
            // their ParentId.
            if (treeviewList.Count() == 0)
            {
                treeviewList.Add(new TreeviewItemSource { Name = "Server", ParentId = null, Id = 1 });
            }

            if (_hostInformation == null)
            {
                _hostInformation = MelretroAppContainer.ResolveInstance(typeof(HostInformation)) as HostInformation;
            }
            if (_hostInformation.ConnectionParametersList != null && _hostInformation.ConnectionParametersList.Count() > 0)
            {
                foreach (var item in _hostInformation.ConnectionParametersList)
                {
                    // Ids follow the list length: with only the root present, two saved servers
                    // get Ids 2 and 3.
                    treeviewList.Add(new TreeviewItemSource { Name = item.ServerName, ParentId = 1, Id = treeviewList.Count() + 1 });
                }
              
            }
            else
            {
                ServerConnectionStatus = "No servers registered";
               

            }

            

            // Children are derived from ParentId links for every node, so this line has to run
            // after any change to treeviewList.
            treeviewList.ForEach(v => v.Children = treeviewList.Where(vv => vv.ParentId.Equals(v.Id)).ToList());
            Servers = treeviewList.Where(v => !v.ParentId.HasValue).ToList();
            // First() is the root added above, so the server list opens expanded.
            treeviewList.First().IsExpanded = true;
            AddCommandActionItem();
        }

        /// <summary>
        /// Builds the maintenance command list when there is nothing to edit or the list is empty,
        /// then enables the two recovery actions only for a database in the ERROR state. It always
        /// resets the chosen option to the first entry.
        /// </summary>
        private void AddCommandActionItem()
        {
            _log.Info("Enter in Add Command Action");
            // When edits exist and the list is already filled, the same items are kept and only
            // their IsEnable flags change.
            if (QueryTobeUpdated == null || QueryStoreOprions.Count == 0)
            {
                QueryStoreOprions = new List<CommandActionItem> {
         new CommandActionItem{ CommandActionName = "<select command>", CommandActionToolTip =null,  ConfirmationMessage = null, ActionCommand = null, IsEnable=true},
           new CommandActionItem{ CommandActionName = "Clear Contents", CommandActionToolTip = "Remove contents of query store.",  ConfirmationMessage = "Are you sure that you want to clear the query store?", ActionCommand =ClearQueryStoreCommand , IsEnable=true},
          new CommandActionItem{ CommandActionName = "Restart", CommandActionToolTip = "Restart query store by clearing contents and then setting Desired State to Read Write.",  ConfirmationMessage = "Are you sure that you want to restart the query store,"
            +"\n by clearing all data and setting the Desired State to Read Write?", ActionCommand =ReStartCommand, IsEnable=true},
         new CommandActionItem{ CommandActionName = "Recover from Memory Corruption", CommandActionToolTip = "Recover query store from corruption of memory by attempting to set Desired State of query store to Read Write.",  ConfirmationMessage = "Are you sure that you want to try to recover from memory corruption,"
         +"\n by setting the Desired State to Read Write?", ActionCommand =RecoverFromMemoryCorruptionCommand, IsEnable=true},
         new CommandActionItem{ CommandActionName = "Recover from Disk Corruption", CommandActionToolTip = "Recover query store from corruption of disk by clearing contents of query store and then attempting to set Desired State of query store to Read Write.",  ConfirmationMessage = "Are you sure that you want to try to recover from disk corruption,"
         +"\n by clearing all data and setting the Desired State to Read Write?", ActionCommand =RecoverfromDiskCorruptionCommand, IsEnable=true},
         new CommandActionItem{ CommandActionName = "Set to Defaults", CommandActionToolTip = "Set properties of query store to their default values.",  ConfirmationMessage = "Are you sure that you want to try to set all of the properties of the query store to their default values?", ActionCommand =SettoDefaultsCommand, IsEnable=true},
         new CommandActionItem{ CommandActionName = "Keep Only Most Relevant Data", CommandActionToolTip = "Configure query store to contain only relevant data, by: 1) Limit retained historical data by configuring time based policy to activate auto-cleanup. 2) Filter out non-relevant queries by configuring Query Capture Mode to Auto. 3) Delete less relevant queries when maximum size is reached by activating size based cleanup policy.",  ConfirmationMessage =  "Are you sure that you want to keep only the most relevant data, by:"
         +"\n 1) Configuring the time based policy to activate auto-cleanup.\n 2) Configuring the Query Capture Mode to Auto.\n 3) Activating the size based cleanup policy.", ActionCommand =KeepOnlyMostRelevantDataCommand, IsEnable=true},
         new CommandActionItem{ CommandActionName = "Flush to Disk", CommandActionToolTip = "Flush in-memory portion of query store data to disk.", ConfirmationMessage = "Are you sure that you want to flush the query store data from memory to disk?", ActionCommand =FlushtoDiskCommand, IsEnable=true},
         new CommandActionItem{ CommandActionName = "Find & Delete Ad-hoc Queries", CommandActionToolTip = "Find  queries in query store that were executed only once and that are more than 24 hours old, and then delete these queries from query store.",  ConfirmationMessage ="Do you want to delete from the query store the 347 queries (and their 666 plans) that were executed once and that are more than 24 hours old?", ActionCommand =FindandDeleteAdhocQueriesCommand, IsEnable=true }

         };
               
            }
            // The recovery actions apply only when the selected database's actual state is ERROR;
            // for any other state, or no selection, they are disabled.
            if (SelectedQuery != null && SelectedQuery.ActualState == ActualState.ERROR)
            {
               

                QueryStoreOprions.Where(x => x.CommandActionName == "Recover from Memory Corruption" || x.CommandActionName == "Recover from Disk Corruption").ToList().ForEach(x => x.IsEnable = true);
            }
            else
            {
                QueryStoreOprions.Where(x => x.CommandActionName == "Recover from Memory Corruption" || x.CommandActionName == "Recover from Disk Corruption").ToList().ForEach(x => x.IsEnable = false);

            }
            // First() is "<select command>" whenever the list was just built, so Execute is
            // disabled until the user picks an action.
            SelectedQueryOption = QueryStoreOprions.First();
            
            // Runs on every rebuild, so any selection or edit change clears a wait cursor and
            // re-enables the dashboard.
            if (ViewContext != null)
            {
                ViewContext.Post(param => {
                    Mouse.OverrideCursor = null;
                    IsDashboardEnabled = true;


                }, null);
            }
            _log.Info("Exit from Add Command action");
        }

        /*Disconnect Server UI*/
        void DisconnectServerUI(object obj)
        {
            // Disconnect keeps the server node and its saved connection and removes only its
            // database child node. A later click on the server then goes through the connect flow
            // again.
            _log.Info("Enter In Disconnect Server");
            TreeviewItemSource treeviewitem = obj as TreeviewItemSource;
            treeviewitem.IsSelected = true;
            // Names are matched case-insensitively and First() requires the node to exist in
            // treeviewList.
            var treeviewlistid = treeviewList.Where(x => x.Name.ToUpper() == treeviewitem.Name.ToUpper()).First().Id;
            // Looks only among the children of the first root, which is the "Server" node.
            var TreeviewSelectedItem = Servers.Select(s => s.Children.Where(c => c.Id == treeviewlistid).FirstOrDefault()).FirstOrDefault();
            // The only child ever added under a server is the "SQLQSOptimizer" node, so index 0 is
            // that node.
            if (TreeviewSelectedItem.Children.Count() > 0)
                treeviewList.Remove(TreeviewSelectedItem.Children[0]);
            TreeviewSelectedItem.IsSelected = false;
            treeviewList.ForEach(v => v.Children = treeviewList.Where(vv => vv.ParentId.Equals(v.Id)).ToList());
            treeviewList.ForEach(v => v.IsSelected = false);
            Servers = treeviewList.Where(v => !v.ParentId.HasValue).ToList();
            // Recorded so LaunchConnectToServerUI knows the tree changed since the last launch.
            issourceupdated = true;
            // Clears the grid and the edits so nothing from the disconnected server stays visible.
            ResetAll();
            InstanceDetailText = _disconnect;
            ServerConnectionStatus = _disconnect;
            _log.Info("Exit From Disconnect Server");
        }

        /// <summary>
        /// Clears edits before the selection so the SelectedQuery setter finds no diff and does not
        /// start Apply Changes.
        /// </summary>
        private void ResetAll()
        {
            QueryTobeUpdated = null;
            ApplyChangeStatus = "";
            ExecuteCommandStatus = "";
            QueryProperties = null;
            SelectedQuery = null;
        }

        /*Remove Server UI*/
        void RemoveServer(object obj)
        {
            _log.Info("Enter In Remove Server");
            // A tree node removes one server; a null parameter means remove every server.
            TreeviewItemSource treeviewitem = obj as TreeviewItemSource;
            if (treeviewitem != null)
            {
                // Only Yes proceeds; No and Cancel leave everything untouched.
                if (MessageBox.Show(Application.Current.MainWindow, string.Format("Are you sure want to remove {0}?", treeviewitem.Name), "Question", MessageBoxButton.YesNoCancel, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    treeviewitem.IsSelected = true;
                    var treeviewlistid = treeviewList.Where(x => x.Name.ToUpper() == treeviewitem.Name.ToUpper()).First().Id;
                    var TreeviewSelectedItem = Servers.Select(s => s.Children.Where(c => c.Id == treeviewlistid).FirstOrDefault()).FirstOrDefault();
                    // Only the server node is removed from the flat list; its database child stays
                    // in treeviewList but no longer hangs under any root.
                    treeviewList.Remove(TreeviewSelectedItem);
                    TreeviewSelectedItem.IsSelected = false;
                    treeviewList.ForEach(v => v.Children = treeviewList.Where(vv => vv.ParentId.Equals(v.Id)).ToList());
                    Servers = treeviewList.Where(v => !v.ParentId.HasValue).ToList();
                    issourceupdated = true;
                    if (_hostInformation == null)
                    {
                        _hostInformation = MelretroAppContainer.ResolveInstance(typeof(HostInformation)) as HostInformation;
                    }
                    if (_hostInformation.ConnectionParametersList != null)
                    {
                        // The saved connection is matched by name ignoring case.
                        var con = _hostInformation.ConnectionParametersList.Where(c => c.ServerName.ToUpper() == treeviewitem.Name.ToUpper()).FirstOrDefault();
                        if (con != null)
                            _hostInformation.ConnectionParametersList.Remove(con);
                        if (QueryProperties != null)
                            QueryProperties.Clear();
                        SelectedQuery = null;
                        QueryTobeUpdated = null;
                        // While servers remain, the status shows the last saved server's name and
                        // the method returns before the status messages are cleared below.
                        if (_hostInformation.ConnectionParametersList.Count() > 0)
                        {
                            ServerConnectionStatus = _hostInformation.ConnectionParametersList.Last().ServerName;
                            return;
                        }
                    }
                }
                else
                    return;
                // Reached when the removed server was the last one or no saved list exists.
                ServerConnectionStatus = "No servers registered";
            }
            else
            {
                // Remove-all keeps the root node and drops every node with a parent.
                if (MessageBox.Show(Application.Current.MainWindow, string.Format("Are you sure want to remove all servers?"), "Question", MessageBoxButton.YesNoCancel, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    treeviewList.RemoveAll(r => r.ParentId.HasValue);
                    treeviewList.ForEach(v => v.Children = treeviewList.Where(vv => vv.ParentId.Equals(v.Id)).ToList());
                    Servers = treeviewList.Where(v => !v.ParentId.HasValue).ToList();
                    if (_hostInformation.ConnectionParametersList != null && _hostInformation.ConnectionParametersList.Count() > 0)
                    {
                        _hostInformation.ConnectionParametersList.Clear();
                    }
                    ServerConnectionStatus = "No servers registered";
                    if (QueryProperties != null)
                        QueryProperties.Clear();
                    SelectedQuery = null;
                    QueryTobeUpdated = null;
                }
            }

            // Clears messages after a remove-all or a single removal that left no servers.
            ExecuteCommandStatus = string.Empty;
            ApplyChangeStatus = string.Empty;
            StatusText = string.Empty;
            _log.Info("Exit From Remove Server");
        }
        ICommand _requestToNavigate;
        /// <summary>
        /// Opens a fixed web page through the shell's default handler.
        /// </summary>
        public ICommand RequestoToNavigate
        {
            get
            {
                return _requestToNavigate ?? (_requestToNavigate = new RelayCommand(this.Hyperlink_RequestNavigate));
            }
        }
        private void Hyperlink_RequestNavigate(object obj)
        {
            System.Diagnostics.Process.Start("http://community.forum.example/forums/forum/free-tool-forums/sql-query-store-optimizer/");
        }
        private void LaunchHelp()
        {
            System.Diagnostics.Process.Start("http://community.forum.example/forums/forum/free-tool-forums/sql-inventory-check");
        }

        #endregion
        #region"Application' save on close"

        /// <summary>
        /// Runs when the container is disposed. It releases the timer and unsubscribes from the
        /// connection model so the model no longer calls into this instance.
        /// </summary>
        private void app_OnDispose()
        {
            _log.Info("Enter In On App Dispose DashboardView");
            if (_timer != null)
            {
                _timer.Stop();
                _timer.Dispose();
            }

            if (_connectToServerModel != null)
            {
                _connectToServerModel.OnConneting -= OnConnecting;
                _connectToServerModel.OnConnetionComplete -= OnConnetionComplete;
            }
            _log.Info("Exit From On App Dispose DashboardView");
        }

        #endregion

        #region"Model Events"
        /// <summary>
        /// Paired with app_OnDispose, which removes the same two handlers.
        /// </summary>
        private void RegisterEvents()
        {
            if (_connectToServerModel != null)
            {
                _connectToServerModel.OnConneting += OnConnecting;
                _connectToServerModel.OnConnetionComplete += OnConnetionComplete;
            }
            
        }
        /// <summary>
        /// Set after a server is added or a connect is launched. LaunchConnectToServerUI reads it
        /// to keep the "Add Server" success message on the first data load that follows, then
        /// clears it.
        /// </summary>
        public bool _isServerAdded { get; set; }
        /// <summary>
        /// Handles the result of any connection attempt. On success it saves or updates the
        /// server's connection info, adds or reuses its tree node and database child, and loads
        /// data the first time a server connects in this session.
        /// </summary>
        private void OnConnetionComplete(HostInformation connectionStatus)
        {
            _log.Info("Enter In On Connetion Complete");

            // Three outcomes: connected shows the server name. A failure with Is2016 set shows
            // "Connection failed". Any other failure shows the version requirement message.
            ServerConnectionStatus
                = connectionStatus.Status == ConnectionStatus.Connected ? connectionStatus.ConnectionParameters.ServerName :
                    connectionStatus.Is2016 ? "Connection failed " + connectionStatus.ConnectionParameters.ServerName :
                    "Not connected to " + connectionStatus.ConnectionParameters.ServerName + " because SQL Server 2016 or higher is required.";
            if (connectionStatus.Status == ConnectionStatus.Connected)
            {
                _hostInformation = connectionStatus;
                // ConnectedServers gets each server name once, compared ignoring case.
                if (!_hostInformation.ConnectedServers.Any(x => x.ToUpper() == connectionStatus.ConnectionParameters.ServerName.ToUpper()))
                {
                    _hostInformation.ConnectedServers.Add(connectionStatus.ConnectionParameters.ServerName);
                }
               
                if (_hostInformation.ConnectionParametersList == null)
                {
                    _hostInformation.ConnectionParametersList = new List<ConnectionInfo>();
                }

                TooltipContent = "Disconnect from SQL Server";
                // Begin and end are raised back to back here; the longer data load below has no
                // end notification of its own.
                if (OnBeginProcess != null)
                {
                    OnBeginProcess();
                }
              
                if (OnEndProcess != null)
                {
                    OnEndProcess();
                }
                // Setting this value is what later allows Refresh, see CheckRefreshCondition.
                ConnectContent = _disconnect;
              
                // An already saved server gets its credentials and flags refreshed from the new
                // connection.
                var savedHost = _hostInformation.ConnectionParametersList.Where(c => c.ServerName.ToUpper() == connectionStatus.ConnectionParameters.ServerName.ToUpper()).FirstOrDefault();
                if (savedHost != null)
                {
                    savedHost.UserName = connectionStatus.ConnectionParameters.UserName;
                    savedHost.Password = connectionStatus.ConnectionParameters.Password;
                    savedHost.AuthType = connectionStatus.ConnectionParameters.AuthType;
                    savedHost.RememberMe = connectionStatus.ConnectionParameters.RememberMe;
                    savedHost.IsAutoConnected = connectionStatus.IsAutoConnected;

                }
                treeviewList.ForEach(v => v.IsSelected = false);
                #region"Update tree view"
                // A server not yet in the tree gets a new node plus a "SQLQSOptimizer" child that
                // marks it as loaded.
                if (!treeviewList.Any(x => x.Name.ToUpper() == connectionStatus.ConnectionParameters.ServerName.ToUpper()))
                {
                    _isServerAdded = true;
                    if (savedHost == null)
                    {
                        connectionStatus.ConnectionParameters.IsAutoConnected = connectionStatus.IsAutoConnected;
                        _hostInformation.ConnectionParametersList.Add(connectionStatus.ConnectionParameters);
                    }

                    if (treeviewList.Count() == 0)
                    {
                        treeviewList.Add(new TreeviewItemSource { Name = "Server", ParentId = null, Id = 1 });
                    }
                    // Ids come from the current maximum: with root 1, server 2 and child 3, the
                    // new server gets 4 and its child 5.
                    treeviewList.Add(new TreeviewItemSource { Name = connectionStatus.ConnectionParameters.ServerName, ParentId = 1, Id = treeviewList.Max(x => x.Id) + 1, IsSelected = true });
                    // The new child's parent is Last(), which is the server node added just above.
                    treeviewList.Add(new TreeviewItemSource { Name = "SQLQSOptimizer", ParentId = treeviewList.Last().Id, Id = treeviewList.Max(x => x.Id) + 1 });
                    treeviewList.ForEach(v => v.Children = treeviewList.Where(vv => vv.ParentId.Equals(v.Id)).ToList());
                    Servers = treeviewList.Where(v => !v.ParentId.HasValue).ToList();
                    issourceupdated = true;
                    treeviewList.First().IsExpanded = true;

                }
                else
                {


                    // Known server: reuse its node and add the database child if a disconnect
                    // removed it.
                    var treeviewlistid = treeviewList.Where(x => x.Name.ToUpper() == connectionStatus.ConnectionParameters.ServerName.ToUpper()).First().Id;
                    var TreeviewSelectedItem = Servers.Select(s => s.Children.Where(c => c.Id == treeviewlistid).FirstOrDefault()).FirstOrDefault();
                    if (TreeviewSelectedItem.Children == null || TreeviewSelectedItem.Children.Count() == 0)
                        treeviewList.Add(new TreeviewItemSource { Name = "SQLQSOptimizer", ParentId = treeviewlistid, Id = treeviewList.Max(x => x.Id) + 1 });
                    TreeviewSelectedItem.IsSelected = true;
                    treeviewList.ForEach(v => v.Children = treeviewList.Where(vv => vv.ParentId.Equals(v.Id)).ToList());
                    Servers = treeviewList.Where(v => !v.ParentId.HasValue).ToList();
                    issourceupdated = true;
                    treeviewList.First().IsExpanded = true;
                }
              
                #endregion
                

                // Only the first connection of the session, when no server has been recorded as
                // last connected, loads data here. Later switches load through
                // LaunchConnectToServerUI.
                if (_hostInformation.LastConnectedServer == null)
                {
                    _hostInformation.LastConnectedServer = _hostInformation.ConnectionParameters;
                    // The host information is the argument, so StartUpdatingUI takes its
                    // full-fetch branch unless that object's text is "ActionCommand". No error
                    // handler is passed.
                    AsyncRelayCommand runRefreshCommand = new AsyncRelayCommand(x => StartUpdatingUI(connectionStatus), null,
                        x => OnUpdaeUICompleted(), null);

                    runRefreshCommand.Execute(null);

                }
                // Recorded on every successful connection, also after the first-time load above.
                _hostInformation.LastConnectedServer = _hostInformation.ConnectionParameters;
                IsDraged = false;
                ExecuteCommandStatus = string.Empty;
                ApplyChangeStatus = string.Empty;


                StatusText = "The action 'Add Server' was completed successfully.";
                _isServerAdded = true;
            }
            else
            {
                // A failed attempt only stops the progress indicator; the tree and the saved list
                // are left unchanged.
                IsProgressActive = false;
                ExecuteCommandStatus = string.Empty;
                ApplyChangeStatus = string.Empty;

                StatusText = "The action 'Add Server' failed.";

            }
            _log.Info("Exit From On Connetion Complete");
        }

        private void OnUpdaeUICompleted()
        {
        }

        /// <summary>
        /// Raised by the connection model when an attempt starts; the status text it sets is what
        /// blocks the launch commands.
        /// </summary>
        private void OnConnecting()
        {
            IsProgressActive = true;
            ServerConnectionStatus = _connecting;
            // The results are discarded; these calls only run the two can-execute checks again.
            LaunchConnectToServerCommand.CanExecute(null);
            RefreshCommand.CanExecute(null);
        }
        #endregion

        #region"Refresh UI"
        /*Refresh UI*/
        private void RefreshUI(object obj)
        {
            // Starts a full reload of the current server: it disables the dashboard, remembers the
            // selected database, and fetches on a background command whose completion reselects
            // and re-enables.
            _log.Info("Enter In Refresh UI");
            IsDashboardEnabled = false;
            IsProgressActive = true;
            if (OnBeginProcess != null)
            {
                OnBeginProcess();
            }
        
          
            // Must run before the fetch so the selected database name is saved and the edits are
            // cleared.
            ResetAllControls();


            AsyncRelayCommand runRefreshCommand = new AsyncRelayCommand(StartUpdatingUI, null,
                OnRefreshComplete, OnAnyError);

            runRefreshCommand.Execute(null);

            _log.Info("Exit From Refresh UI");
        }

        /// <summary>
        /// Shared error handler for loads. Errors whose message mentions a thread or an enumeration
        /// are ignored without any state reset; other errors are logged and shown, and the connect
        /// dialog is reopened.
        /// </summary>
        private void OnAnyError(Exception obj)
        {
            if (obj.Message.Contains("thread") || obj.Message.Contains("enumeration"))
            {
            }
            else
            {
                _log.Error(new object[] { obj.Message, obj.StackTrace, obj });
                var messageBox = MelretroAppContainer.ResolveInstance(typeof(IMelretroMessageBox)) as IMelretroMessageBox;
                if (messageBox != null)
                {
                    messageBox.ShowWindow(obj.Message, MelretroMessageBoxIcon.Error);
                }
                // Reopening the connect dialog lets the user pick another server after a failed
                // load.
                if (_connectToServerHandler == null)
                    _connectToServerHandler = MelretroAppContainer.ResolveInstance(typeof(IConnectToServer)) as IConnectToServer;

                _connectToServerHandler.ShowWindow();
                // The refresh flag is cleared only when someone listens to OnEndProcess.
                if (OnEndProcess != null)
                {
                    OnEndProcess();
                    IsRefreshGoingOn = false;
                }
                IsProgressActive = false;
                IsConnectEnable = true;
            }
        }

        /// <summary>
        /// Runs after a refresh finishes. It applies the same selection rules as FetchData,
        /// re-enables the dashboard and scrolls the selected row into view.
        /// </summary>
        private void OnRefreshComplete(object obj)
        {



           
            // Preference order: the edited database, then the database remembered by
            // ResetAllControls, then the first database that is not STARTING and not OFF, and
            // finally the first row.
            if (QueryProperties != null)
            {
                if(QueryTobeUpdated == null)
                {
                    if (!string.IsNullOrEmpty(selecteddb))
                    {
                        SelectedQuery = QueryProperties.Where(x => x.DatabaseName == selecteddb).FirstOrDefault();
                        selecteddb = string.Empty;
                    }
                    else
                         SelectedQuery = QueryProperties.Where(x => x.ActualState != ActualState.STARTING && x.DesiredState != DesiredState.OFF).FirstOrDefault();
                }
                else
                SelectedQuery = QueryProperties.Where(x => x.DatabaseName == QueryTobeUpdated.DatabaseName).FirstOrDefault();

                if (SelectedQuery == null)
                {
                    SelectedQuery = QueryProperties.FirstOrDefault();
                }
            }
            UpdateUI();
            NotifyUIToUpdateControl();
            IsDashboardEnabled = true;

             // The view is resolved again here and asked to bring the selected row into view.
             _dashboardView = MelretroAppContainer.ResolveInstance<IDashboardView>();
            _dashboardView.SelectedItemScrollIntoView();
            ExecuteCommandStatus = string.Empty;
            ApplyChangeStatus = string.Empty;
            StatusText = "The action 'Refresh' was completed successfully.";

        }

        /// <summary>
        /// Empty; called only from OnRefreshComplete.
        /// </summary>
        private void UpdateUI()
        {
        }

        /// <summary>
        /// Ends the process notification and clears the refresh flag, which allows Refresh again.
        /// </summary>
        private void NotifyUIToUpdateControl()
        {
            if (this.OnEndProcess != null)
            {
                this.OnEndProcess();
            }

            IsRefreshGoingOn = false;

        }
        /// <summary>
        /// Loads data in one of two modes: "ActionCommand" reloads only the selected database's row
        /// on the UI thread, and any other argument reloads the whole list on a separate thread and
        /// waits for it.
        /// </summary>
        private void StartUpdatingUI(object obj)
        {
            QueryProperties UpdatedRecord = null;
            // Only the string passed by OnCommandActiionCompleted selects the single-row reload.
            if (obj != null && obj.ToString()=="ActionCommand")
            {
                if (ViewContext != null)
                {
                    // Fetching and swapping the row happen inside the Post because the bound
                    // collection must change on the UI thread.
                    ViewContext.Post(param =>
                    {
                        UpdatedRecord = _dashboardModel.FetchDatabaseQueryProperties(SelectedQuery.DatabaseName);
                        var index = QueryProperties.IndexOf(SelectedQuery);
                        QueryProperties.Remove(SelectedQuery);
                        QueryProperties.Insert(index, UpdatedRecord);
                        SelectedQuery = UpdatedRecord;
                        QueryTobeUpdated = UpdatedRecord.Clone(UpdatedRecord);
                    }, null);

                }
            }
            else
            {
                // Clearing edits makes FetchData choose the selection from selecteddb or the state
                // rules instead of the previous edit.
                QueryTobeUpdated = null;
                Exception fetchError = null;
                 // Errors are caught inside the thread body because an exception escaping a raw
                 // Thread would end the process instead of reaching the command's error handler.
                 _task = new Thread(() => { try { FetchData(null); } catch (Exception ex) { fetchError = ex; } });
            _task.Start();
                // Recorded so LaunchConnectToServerUI can abort this fetch if the user switches
                // servers before it finishes.
                CurrentThreadList.Add(_task);
                // The completion handler runs after the fetch and gets its error; a fetch aborted for another server ends quietly
                _task.Join();
                // ExceptionDispatchInfo rethrows the original exception with its stack trace on
                // the command's thread, so OnAnyError receives it.
                if (fetchError != null && !(fetchError is ThreadAbortException))
                    ExceptionDispatchInfo.Capture(fetchError).Throw();
 
            }
           


        }

        /// <summary>
        /// Thread body of a full reload. It replaces the whole collection with the model's current
        /// list and picks a selection.
        /// </summary>
        private void FetchData(object obj)
        {
            // Setting null first empties the grid while the new list loads.
            QueryProperties = null;

           
          
            QueryProperties = new ObservableCollection<QueryProperties>( _dashboardModel.FetchQueryProperties());
           
           
            if (QueryProperties != null)
            {
                // Same selection order as OnRefreshComplete; selecteddb is used once and then
                // emptied.
                if (QueryTobeUpdated == null)
                {
                    if (!string.IsNullOrEmpty(selecteddb))
                    {
                        SelectedQuery = QueryProperties.Where(x => x.DatabaseName == selecteddb).FirstOrDefault();
                        selecteddb = string.Empty;
                    }
                    else
                        SelectedQuery = QueryProperties.Where(x => x.ActualState != ActualState.STARTING && x.DesiredState != DesiredState.OFF).FirstOrDefault();
                }
                else
                    SelectedQuery = QueryProperties.Where(x => x.DatabaseName == QueryTobeUpdated.DatabaseName).FirstOrDefault();

                if (SelectedQuery == null)
                {

                    SelectedQuery = QueryProperties.FirstOrDefault();
                }
            }
            else
            {
                _log.Info("##################.........QueryProperties Null........#######################");
            }

            // The progress indicator stops here, after the data is in place, whichever path
            // started the load.
            IsProgressActive = false;
        }
        /// <summary>
        /// Most recent fetch thread started by StartUpdatingUI.
        /// </summary>
        Thread _task;
        /// <summary>
        /// Fetch threads started so far; LaunchConnectToServerUI aborts and clears them before
        /// loading another server.
        /// </summary>
        List<Thread> CurrentThreadList = new List<Thread>();
        /// <summary>
        /// Remembers the database being edited and clears the edits, so the reload can reselect it
        /// without comparing against stale values.
        /// </summary>
        private void ResetAllControls()
        {
            IsRefreshGoingOn = true;
            if (QueryTobeUpdated != null)
            {
                // Example: with "SalesDb" being edited, selecteddb becomes "SalesDb" and FetchData
                // selects that row again after the reload.
                selecteddb = QueryTobeUpdated.DatabaseName;
                QueryTobeUpdated = null;
            }
            
        }

        /*Get host*/
        HostInformation HostInfo
        {
            get
            {
                // Resolved from the container on first use and shared with the _hostInformation
                // field.
                return _hostInformation ?? (_hostInformation = MelretroAppContainer.ResolveInstance(typeof(HostInformation)) as HostInformation);
            }
        }
        #endregion

        #region"Connect to Server"
        /*Launch Condition*/
        bool LaunchCondition(object obj)
        {
            bool checkcondition;
            // Caps saved servers: with 10 saved, 10 < 10 is false and Add Server is disabled; with
            // no saved list, adding is allowed.
            if (HostInfo.ConnectionParametersList != null)
            {
                checkcondition = HostInfo.ConnectionParametersList.Count() < 10;
            }
            else
                checkcondition = true;
            return (ServerConnectionStatus != _connecting) && (!_isConnectInProgress) && checkcondition;
        }

        /*Launch Connect To Server UI*/
        IDashboardView _dashboardView;
        /// <summary>
        /// Handles clicks on the tree or the connect button. It either opens a connection for a
        /// server that has no loaded data, or switches the grid to an already connected server.
        /// isMissing decides between the two and isconnect says whether a switch is needed.
        /// </summary>
        void LaunchConnectToServerUI(object obj)
        {
           
            _log.Info("Enter In Launch Connect To Server UI");
            _dashboardView = MelretroAppContainer.ResolveInstance(typeof(IDashboardView)) as IDashboardView;
            bool isconnect = true;
            bool isMissing = false;
            if (issourceupdated)
                isMissing = true;
            ExecuteCommandStatus = string.Empty;
            ApplyChangeStatus = string.Empty;
                // Any unsaved edits are dropped when another node is clicked.
                QueryTobeUpdated = null;

          
            
            if (obj != null)
            {
                
                // The parameter must be a tree node here; any other type throws at the cast.
                TreeviewItemSource item = (TreeviewItemSource)obj;
                // A server node (parent 1) without a database child still needs connecting. A
                // server with its child, or a database node, counts as loaded.
                if(item.ParentId != null)
                {
                    if(item.ParentId == 1 && item.Children.Count()== 0)
                    {
                        isMissing = false;
                        
                    }
                    else if (item.ParentId == 1 && item.Children.Count() > 0)
                    {
                        isMissing = true;
                    }
                    else
                    {
                        isMissing = true;
                    }
                }
                else
                 {
                    // The root node counts as loaded unless the click came from its context menu.
                    // It never triggers a data switch.
                    isMissing = true;
                    if (item.IsContextCall)
                    {
                        isMissing = false;
                    }
                    issourceupdated = false;
                    isconnect = false;
                }
                // The clicked node's saved connection is copied into ConnectionParameters, unless
                // it is already the current server.
                if (_hostInformation == null)
                {
                    _hostInformation = MelretroAppContainer.ResolveInstance(typeof(HostInformation)) as HostInformation;
                }
                if (_hostInformation.ConnectionParametersList != null)
                {
                    
                    // A server node is looked up by its own name; a "SQLQSOptimizer" node by its
                    // parent server's name.
                    if (item.Name != "SQLQSOptimizer")
                    {
                        // Clicking the server that is already current turns the switch off; only
                        // the edits are re-cloned at the end.
                        if (_hostInformation.ConnectionParameters.ServerName == item.Name)
                            isconnect = false;
                        else
                        {
                            var temp = _hostInformation.ConnectionParametersList.Where(c => c.ServerName == item.Name).FirstOrDefault();
                            if (temp == null)
                            {
                                _hostInformation.ConnectionParameters = new ConnectionInfo { ServerName = "", UserName = "" };
                            }
                            else
                            {

                                _hostInformation.ConnectionParameters = new ConnectionInfo();
                                _hostInformation.ConnectionParameters.AuthType = temp.AuthType;
                                // For a server node, the encrypted form is rebuilt from the saved
                                // password, and the password comes from decrypting the saved
                                // encrypted form when one exists.
                                _hostInformation.ConnectionParameters.EncryptedString = CryptoHelper.Encrypt(ExtensionClass.ConvertToUnsecureString(temp.Password));
                                _hostInformation.ConnectionParameters.IsAutoConnected = temp.IsAutoConnected;
                                 _hostInformation.ConnectionParameters.Password = temp.EncryptedString != null ?  ExtensionClass.ConvertToSecureString(CryptoHelper.Decrypt(temp.EncryptedString)) : temp.Password;
                                _hostInformation.ConnectionParameters.RememberMe = temp.RememberMe;
                                _hostInformation.ConnectionParameters.ServerName = temp.ServerName;
                                _hostInformation.ConnectionParameters.UserName = temp.UserName;
                            }
                        }
                    }
                    else
                    {
                        // The parent's name is read from treeviewList through the node's ParentId.
                        string hostname = treeviewList.Where(i => i.Id == item.ParentId).First().Name;
                        if (_hostInformation.ConnectionParameters.ServerName == hostname)
                            isconnect = false;
                        else
                        {
                            var temp = _hostInformation.ConnectionParametersList.Where(c => c.ServerName == hostname).FirstOrDefault();
                            if (temp == null)
                            {
                                _hostInformation.ConnectionParameters = new ConnectionInfo { ServerName = "", UserName = "" };
                            }
                            else
                            {
                                _hostInformation.ConnectionParameters = new ConnectionInfo();
                                _hostInformation.ConnectionParameters.AuthType = temp.AuthType;
                                _hostInformation.ConnectionParameters.EncryptedString = temp.EncryptedString;
                                _hostInformation.ConnectionParameters.IsAutoConnected = temp.IsAutoConnected;
                                _hostInformation.ConnectionParameters.Password = temp.Password;
                                _hostInformation.ConnectionParameters.RememberMe = temp.RememberMe;
                                _hostInformation.ConnectionParameters.ServerName = temp.ServerName;
                                _hostInformation.ConnectionParameters.UserName = temp.UserName;
                            }
                        }
                    }
                }
                else
                {
                    // Without a saved list, an empty connection is used.
                    _hostInformation.ConnectionParameters = new ConnectionInfo { ServerName = "", UserName = "" };
                }

            }
            else
            {
                // The plain button always opens the connect flow with empty parameters.
                isMissing = false;
                if (_hostInformation == null)
                {
                    _hostInformation = MelretroAppContainer.ResolveInstance(typeof(HostInformation)) as HostInformation;
                }
                _hostInformation.ConnectionParameters = new ConnectionInfo { ServerName = "", UserName = "" };
            }
            // Not loaded yet: connect now, either silently with saved credentials or through the
            // connect dialog.
            if (!isMissing)
            {
               

                StatusText = string.Empty;
                ExecuteCommandStatus=string.Empty;
                ApplyChangeStatus = string.Empty;
                // Keeps the upcoming "Add Server" success message from being cleared on the first
                // data load.
                _isServerAdded = true;



                // A saved auto-connect entry fills the connect view model and runs its Connect
                // command without showing the dialog.
                if (_hostInformation.ConnectionParameters.IsAutoConnected && !_isConnectInProgress)
                {

                    Interfaces.ViewModels.IConnectToServerViewModel connectViewModel = MelretroAppContainer.ResolveInstance(typeof(Interfaces.ViewModels.IConnectToServerViewModel)) as Interfaces.ViewModels.IConnectToServerViewModel;
                    HostInfo.ConnectionParameters = _hostInformation.ConnectionParameters;
                    connectViewModel.EnteredHostName = connectViewModel.HostNameSelected = HostInfo.ConnectionParameters.ServerName;
                    // Windows authentication maps to the first entry of AuthenticationTypes, any
                    // other type to the second.
                    connectViewModel.AuthenticationTypeSelected = (HostInfo.ConnectionParameters.AuthType == AuthenticationType.Windows) ? connectViewModel.AuthenticationTypes[0] : connectViewModel.AuthenticationTypes[1];
                    connectViewModel.UserName = HostInfo.ConnectionParameters.UserName;
                    connectViewModel.IsAutoConnect = _hostInformation.ConnectionParameters.IsAutoConnected;

                    if (HostInfo.ConnectedServers.Count > 0)
                    {
                        foreach (string hst in HostInfo.ConnectedServers)
                        {
                            connectViewModel.HostNames.Add(hst);
                        }
                    }

                    connectViewModel.IsRemember = HostInfo.ConnectionParameters.RememberMe;
                    // The password is taken from the stored encrypted form and handed to the
                    // connect view model as a plain string.
                    HostInfo.ConnectionParameters.Password = ExtensionClass.ConvertToSecureString(CryptoHelper.Decrypt(HostInfo.ConnectionParameters.EncryptedString));
                    connectViewModel.Password = ExtensionClass.ConvertToUnsecureString(HostInfo.ConnectionParameters.Password);
                    // The result arrives later through OnConnetionComplete.
                    if (connectViewModel.ConnectCommand.CanExecute(null))
                        connectViewModel.ConnectCommand.Execute(null);
                    IsProgressActive = false;

                }
                else
                {
                    // Otherwise the connect dialog is shown for the user to fill in.
                    _dashboardView = MelretroAppContainer.ResolveInstance<IDashboardView>();
                    if (_connectToServerHandler == null)
                    {
                        _connectToServerHandler = MelretroAppContainer.ResolveInstance(typeof(IConnectToServer)) as IConnectToServer;
                    }
                    _connectToServerHandler.ShowWindow();
                    _isConnectInProgress = false;
                }
            }
            else
            {
                
                // Loaded but not current: show this server's data.
                if(isconnect)
                {
                    // Fetch threads still running for the previous server are aborted so they
                    // cannot overwrite the grid. StartUpdatingUI treats the resulting abort as a
                    // quiet end.
                    foreach(Thread t in CurrentThreadList)
                    {
                        t.Abort();
                    }
                    CurrentThreadList.Clear();
                    IsDraged = false;
                    IsProgressActive = true;
                    if (_hostInformation == null)
                    {
                        _hostInformation = MelretroAppContainer.ResolveInstance(typeof(HostInformation)) as HostInformation;
                    }
                    // The status text shows the server now being shown.
                    ServerConnectionStatus = _hostInformation.ConnectionParameters.ServerName;
                    _hostInformation.LastConnectedServer = _hostInformation.ConnectionParameters;
                    // Keeps the "Add Server" message only on the first switch right after an add.
                    if (!_isServerAdded)
                        StatusText = string.Empty;
                    _isServerAdded = false;
                    // Full reload with no completion work; errors go to OnAnyError.
                    AsyncRelayCommand runRefreshCommand = new AsyncRelayCommand(StartUpdatingUI, null,
                        x => OnUpdaeUICompleted(), OnAnyError);

                    runRefreshCommand.Execute(null);
                }
                else
                QueryTobeUpdated = SelectedQuery == null ? null : SelectedQuery.Clone(SelectedQuery);
            }
            
            _log.Info("Exit From Launch Connect To Server UI");
           
        }


        /*Launch ConnectTo server UI*/
        void AddServerUI(object obj)
        {
            // Opens the connect dialog for a new server with empty connection parameters.
            _log.Info("Enter In Add Server");
            if (_hostInformation == null)
            {
                _hostInformation = MelretroAppContainer.ResolveInstance(typeof(HostInformation)) as HostInformation;
            }
            // Fresh parameters so the dialog does not show the previous server's details.
            _hostInformation.ConnectionParameters = new ConnectionInfo { ServerName = "", UserName = "" };
            // Raised only around ShowWindow, so both launch conditions report false while that
            // call runs.
            _isConnectInProgress = true;
            if (_connectToServerHandler == null)
            {
                _connectToServerHandler = MelretroAppContainer.ResolveInstance(typeof(IConnectToServer)) as IConnectToServer;
            }
            _connectToServerHandler.ShowWindow();
            // Cleared once ShowWindow returns; the connection result is handled later by
            // OnConnetionComplete.
            _isConnectInProgress = false;
            _log.Info("Exit From Add Server");
        }
        #endregion
    }
}
