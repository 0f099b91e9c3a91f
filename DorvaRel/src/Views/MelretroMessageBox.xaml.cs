using System;
using DorvaRel.Interfaces.ViewModels;
using DorvaRel.Interfaces.Views;
using System.Threading;
using System.Windows;
using System.ComponentModel;
using DorvaRel.Models;
using DorvaRel.Helper;

namespace DorvaRel.Views
{
    /// <summary>
    /// Interaction logic for MelretroMessageBox.xaml
    /// </summary>
    public partial class MelretroMessageBox : Window, IMelretroMessageBox
    {
        IMelretroMessageBoxViewModel _melretroMessageBoxViewModel = null;
        private Boolean _appDisposed = false;

        /// <summary>
        /// Constructor for MelretroMessageBox
        /// </summary>
        public MelretroMessageBox()
        {
            InitializeComponent();
            var currentInstance = MelretroAppContainer.ResolveInstance(typeof(MelretroAppContainer)) as MelretroAppContainer;
            currentInstance.OnDispose += ExecuteDispose;
            this.HideWindow();
            _melretroMessageBoxViewModel = MelretroAppContainer.ResolveInstance(typeof(IMelretroMessageBoxViewModel)) as IMelretroMessageBoxViewModel;
            if (_melretroMessageBoxViewModel != null)
            {
                DataContext = _melretroMessageBoxViewModel;
                _melretroMessageBoxViewModel.ViewContext = Dispatcher.Invoke(() => SynchronizationContext.Current);
            }
            Closing += MelretroMessageBox_Closing;
        }

        /// <summary>
        /// Window closing event
        /// </summary>
        /// <param name="sender">Window closing event sender</param>
        /// <param name="e">Window closing event args</param>
        private void MelretroMessageBox_Closing(object sender, CancelEventArgs e)
        {
            if (!_appDisposed)
            {
                e.Cancel = true;
                this.HideWindow();
            }
        }

        /// <summary>
        /// Dispose MelretroMessageBox
        /// </summary>
        private void ExecuteDispose()
        {
            _appDisposed = true;
            this.CloseWindow();
        }

        /// <summary>
        /// Shows the message box in a thread safe fashion
        /// </summary>
        /// <param name="message">Message to be displayed</param>
        /// <param name="icon">Icon to identify the behavior of the view</param>
        public void ShowWindow(string message, MelretroMessageBoxIcon icon)
        {
            Dispatcher.Invoke(() =>
            {
                _melretroMessageBoxViewModel.Message = message;
                _melretroMessageBoxViewModel.IconPath = icon == MelretroMessageBoxIcon.Error ?
                    "../Assets/Error.png" : (icon == MelretroMessageBoxIcon.Warning ?
                    "../Assets/Warning.png" : "../Assets/Information.png");
                _melretroMessageBoxViewModel.ButtonCaption = MelretroMessageBoxButtonCaption.OK;
                this.ShowDialog();
            });
        }

        /// <summary>
        /// Shows the message box in a thread safe fashion
        /// </summary>
        /// <param name="message">Message to be displayed</param>
        /// <param name="icon">Icon to identify the behavior of the view</param>
        /// <param name="buttonCaption">Caption of the button</param>
        public bool ShowWindow(string message, MelretroMessageBoxIcon icon, MelretroMessageBoxButtonCaption buttonCaption)
        {
            Dispatcher.Invoke(() =>
            {
                _melretroMessageBoxViewModel.Message = message;
                _melretroMessageBoxViewModel.IconPath = icon == MelretroMessageBoxIcon.Error ?
                    "../Assets/Error.png" : (icon == MelretroMessageBoxIcon.Warning ?
                    "../Assets/Warning.png" : "../Assets/Information.png");
                _melretroMessageBoxViewModel.ButtonCaption = buttonCaption;
                this.ShowDialog();
            });
            return _melretroMessageBoxViewModel.IsPositive;
        }

        /// <summary>
        /// Hides the message box in a thread safe fashion
        /// </summary>
        public void HideWindow()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.Hide();
            }));
        }

        /// <summary>
        /// Closes the message box in a thread safe fashion
        /// </summary>
        public void CloseWindow()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.Close();
            }));
        }
    }
}
