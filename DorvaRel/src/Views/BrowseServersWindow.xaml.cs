/*
 * Host discovery runs on a background thread while this window shows as a modal dialog, and the
 * chosen machine name is returned. The constructor binds the resolved view model, hides the
 * window, sets a wait cursor and prepares a thread that calls PopulateHostNames. ShowBrowseServers
 * starts that thread and blocks in ShowDialog until HideDailog closes the window. The view model
 * calls ProcessCompleted and HideDailog from other threads, so both marshal onto the dispatcher.
 */
using DorvaRel.Interfaces.Views;
using System;
using System.Windows;
using System.Windows.Input;
using DorvaRel.Interfaces.ViewModels;
using System.Threading;
using DorvaRel.Helper;

namespace DorvaRel.Views
{
    /// <summary>
    /// Interaction logic for BrowseServersWindow.xaml
    /// </summary>
    public partial class BrowseServersWindow : Window, IBrowseServers
    {
        private readonly IBrowseServersViewModel _iBrowseServersViewModel;
        private readonly Thread _task;

        /// <summary>
        /// Default constructor of BrowseServersWindow class
        /// </summary>
        public BrowseServersWindow()
        {
            InitializeComponent();
            _iBrowseServersViewModel = MelretroAppContainer.ResolveInstance(typeof(IBrowseServersViewModel)) as IBrowseServersViewModel;
            DataContext = _iBrowseServersViewModel;
            Hide();
            Mouse.OverrideCursor = Cursors.Wait;
            _task = new Thread(() => _iBrowseServersViewModel.PopulateHostNames()) { IsBackground = true };

        }

        /// <summary>
        /// Window_Loaded event of BrowseServersWindow
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {            
            if (_iBrowseServersViewModel != null)
            {
                // Replaces the context the view model captured when it was built with the UI
                // thread's context, so its posted MachineNames updates run on the dispatcher.
                _iBrowseServersViewModel.ViewContext = Dispatcher.Invoke(() => SynchronizationContext.Current);
            }
        }

        /// <summary>
        /// ShowBrowseServers implemenation of IBrowseServers
        /// </summary>
        /// <returns>string</returns>
        public string ShowBrowseServers()
        {
            _iBrowseServersViewModel.InitialText = "Loading...";
            // The thread starts before ShowDialog because ShowDialog blocks until the window
            // closes; calling this a second time throws, since a Thread can be started only once.
            _task.Start();
            ShowDialog();
            // Null when Cancel cleared the selection or the dialog closed with nothing selected.
            return _iBrowseServersViewModel.SelectedMachineName != null
                       ? _iBrowseServersViewModel.SelectedMachineName.MachineName : null;
        }

        /// <summary>
        /// HideDailog implemenation of IBrowseServers
        /// </summary>
        public void HideDailog()
        {           
            // BeginInvoke lets any thread call this; Close ends the ShowDialog call in
            // ShowBrowseServers.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                Mouse.OverrideCursor = Cursors.Arrow;
                Hide();
                Close();
                try
                {
                    // Stops discovery if it is still running; any exception from Abort is ignored.
                    if (_task.IsAlive)
                    {
                        _task.Abort();
                    }
                }
                catch
                {
                }
            }));
        }

        public void ProcessCompleted()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                Mouse.OverrideCursor = Cursors.Arrow;

                // No hosts were added during discovery.
                if (_iBrowseServersViewModel.MachineNames != null &&
                       _iBrowseServersViewModel.MachineNames.Count == 0)
                {
                    MessageBox.Show("No neighbouring network servers found",
                    "MELRETRO SQL Query Store Optimizer", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }

                // Sorts by MachineName only when there are at least two rows.
                if (serverListDataGrid.Items != null && serverListDataGrid.Items.Count > 1)
                {
                    serverListDataGrid.Items.SortDescriptions.Add(
                       new System.ComponentModel.SortDescription("MachineName",
                           System.ComponentModel.ListSortDirection.Ascending));
                }
            }), null);
        }

        /// <summary>
        /// SelectServerInstance_PreviewKeyDown event handler
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Keyboard event</param>
        private void SelectServerInstance_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter sets IsEnterKeyPressed, which makes the SelectedMachineName setter ignore
            // changes, and any other key clears it; the dialog closes only when OKCommand allows,
            // which needs a selected machine.
            if (e.Key == Key.Return)
            {
                ((IBrowseServersViewModel)DataContext).IsEnterKeyPressed = true;
                if (((IBrowseServersViewModel)DataContext).OKCommand.CanExecute(null))
                {
                    HideDailog();
                }
            }
            else
            {
                ((IBrowseServersViewModel)DataContext).IsEnterKeyPressed = false;
            }
        }

    }
}
