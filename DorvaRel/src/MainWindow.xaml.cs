/*
 * Provides the main shell window, which holds one tab view at a time in UserControlGrid.
 * InitSpecificData, called from the constructor, resolves four tab views, the view model and the
 * logger from the container, then opens the Dashboard tab. ShowTab resets every tab button style
 * and view visibility, puts the chosen view alone in the grid with the image button style, and
 * clears that tab's notification flag. The rest of the code handles the custom title bar:
 * dragging, maximizing or restoring by double-click or window size, and a window-message hook that
 * brings this window to the front.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using DorvaRel.Interfaces.ViewModels;
using DorvaRel.Interfaces.Views;
using DorvaRel.Helper;
using DorvaRel.Models;
using System.Windows.Interop;

using TracerX;

namespace DorvaRel
{
    /// <summary>
    /// This class connects different views with different main tabs
    /// </summary>

    public partial class MainWindow : Window, IMainWindowView
    {
        /// <summary>
        /// These fields are set in InitSpecificData; ShowTab and SetDefaultState assume the view
        /// fields are non-null.
        /// </summary>
        private IMainWindowViewModel _mainWindowViewModel;
        private Logger _log;
        private IDashboardView _dashboardView;
        private ILevelUpView _levelUpView;
        private IResourcesView _resourcesView;
        private IMoreFreeToolsView _moreFreeToolsView;

        public MainWindow()
        {
            InitializeComponent();
            // DragMove needs the left button to be down, which this handler's event guarantees.
            melretroTitle.MouseLeftButtonDown += (sender, args) =>
            {
                this.DragMove();
            };
            // Caps the height at the primary screen's maximized window height.
            this.MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight;
            // The native handle exists only after SourceInitialized, so the message hook is added
            // here and not earlier in the constructor.
            this.SourceInitialized += (sender, args) =>
            {
                HwndSource.FromHwnd(new WindowInteropHelper(this).Handle).AddHook(WndProc);
            };
            // Must run after InitializeComponent because ShowTab uses the named buttons and the
            // grid.
            InitSpecificData();
        }

        public void ShowTab(MainTabs maintab)
        {
            try
            {
                // Reset runs first, so only the chosen tab's button gets the image style
                // afterwards.
                Style styleWithImage = SetDefaultState();
                ActivateContentControl(maintab, styleWithImage);
                NotifyToOffNotificationSymbol(maintab);
            }
            catch (Exception mainGridExeption)
            {
                // Failures are logged, not rethrown, so a failed switch can leave the styles reset
                // but the previous view still showing.
                _log.Error(string.Format("Failed to Show Tab. {0}", mainGridExeption.Message), mainGridExeption.StackTrace);
            }
        }

        /// <summary>
        /// Each case clears the grid before adding a view, so the grid holds one tab view at a
        /// time; a value with no case leaves the grid unchanged.
        /// </summary>
        private void ActivateContentControl(MainTabs maintab, Style styleWithImage)
        {
            switch (maintab)
            {
                case MainTabs.Dashboard:
                    btnDashboard.Style = styleWithImage;
                    _dashboardView.MakeVisible = true;
                    UserControlGrid.Children.Clear();
                    UserControlGrid.Children.Add(_dashboardView as UserControl);
                    break;
                case MainTabs.LevelUp:
                    btnLevelUp.Style = styleWithImage;
                    _levelUpView.MakeVisible = true;
                    UserControlGrid.Children.Clear();
                    UserControlGrid.Children.Add(_levelUpView as UserControl);
                    break;
                case MainTabs.Resources:
                    btnResources.Style = styleWithImage;
                    _resourcesView.MakeVisible = true;
                    UserControlGrid.Children.Clear();
                    UserControlGrid.Children.Add(_resourcesView as UserControl);
                    break;
                case MainTabs.MoreFreeTools:
                    btnMoreFreeTools.Style = styleWithImage;
                    _moreFreeToolsView.MakeVisible = true;
                    UserControlGrid.Children.Clear();
                    UserControlGrid.Children.Add(_moreFreeToolsView as UserControl);
                    break;

            }
        }

        public void ShowWindow()
        {
            this.Show();
        }

        public void MinimizeWindow()
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Toggles based on the current WindowState and returns the button image path for the new
        /// state.
        /// </summary>
        public string MaximizeWindow(bool isRestore)
        {
            return ChangeWindowState();
        }
        public void ExitWindow()
        {
            this.Close();
        }
        private void InitSpecificData()
        {
            // Each "as" cast gives null if the container returns another type; only the view model
            // is null-checked.
            _dashboardView = MelretroAppContainer.ResolveInstance(typeof(IDashboardView)) as IDashboardView;
            _levelUpView = MelretroAppContainer.ResolveInstance(typeof(ILevelUpView)) as ILevelUpView;
            _resourcesView = MelretroAppContainer.ResolveInstance(typeof(IResourcesView)) as IResourcesView;
            _moreFreeToolsView = MelretroAppContainer.ResolveInstance(typeof(IMoreFreeToolsView)) as IMoreFreeToolsView;
            _mainWindowViewModel = MelretroAppContainer.ResolveInstance(typeof(IMainWindowViewModel)) as IMainWindowViewModel;
            _log = MelretroAppContainer.ResolveInstance(typeof(Logger)) as Logger;
            // With no view model the DataContext stays unset, and NotifyToOffNotificationSymbol
            // would fail on the first tab switch.
            if (_mainWindowViewModel != null)
            {
                this.DataContext = _mainWindowViewModel;
            }
            // The logger is resolved above before this call, so ShowTab's catch block can log.
            ShowTab(MainTabs.Dashboard);
            this.Closed += (a, b) =>
            {
                this.Close();
            };
        }

        private Style SetDefaultState()
        {
            // FindResource throws if either key is missing, so both styles must exist in the
            // window's reachable resources.
            Style imageStyle = this.FindResource("WindowButtonStyleWithImage") as Style;
            Style style = this.FindResource("WindowButtonStyle") as Style;
            btnDashboard.Style = style;
            btnLevelUp.Style = style;
            btnResources.Style = style;
            btnMoreFreeTools.Style = style;
            // The Dashboard view is left visible, but only the chosen tab's view remains in the
            // grid after ActivateContentControl.
            _dashboardView.MakeVisible = true;
            _levelUpView.MakeVisible = false;
            _resourcesView.MakeVisible = false;
            _moreFreeToolsView.MakeVisible = false;
            return imageStyle;
        }
        /// <summary>
        /// Updates the model variables to let the notification symbol which will off
        /// </summary>
        /// <param name="maintab"></param>
        private void NotifyToOffNotificationSymbol(MainTabs maintab)
        {
            // For example, opening LevelUp while LevelUpNotification is true sets it to false and
            // IsLevelUpClicked to true; opening it again changes nothing, and Dashboard has no
            // flag.
            var model = MelretroAppContainer.ResolveInstance(typeof(HostInformation)) as HostInformation;
            if (maintab == MainTabs.LevelUp)
            {
                if (_mainWindowViewModel.LevelUpNotification)
                {
                    _mainWindowViewModel.LevelUpNotification = false;
                    model.IsLevelUpClicked = true;
                }
            }
            else if (maintab == MainTabs.MoreFreeTools)
            {
                if (_mainWindowViewModel.MoreFreeToolsNotification)
                {
                    _mainWindowViewModel.MoreFreeToolsNotification = false;
                    model.IsMoreFreeToolsClicked = true;
                }
            }
            else if (maintab == MainTabs.Resources)
            {
                if (_mainWindowViewModel.ResourcesNotification)
                {
                    _mainWindowViewModel.ResourcesNotification = false;
                    model.IsResourceesClicked = true;

                }
            }
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Both tests must pass: the height must reach the maximized height and the width must
            // reach the full screen width; any smaller size sets the state to Normal and shows the
            // maximize icon.
            if (e.NewSize.Height >= SystemParameters.MaximizedPrimaryScreenHeight && e.NewSize.Width >= SystemParameters.FullPrimaryScreenWidth)
            {
                WindowState = WindowState.Maximized;
                _mainWindowViewModel.MaxButtonImagePath = "../Assets/Restore-Icon-Green.png";
                maxRestBtn.ToolTip = "Restore";
            }
            else
            {
                WindowState = WindowState.Normal;
                maxRestBtn.ToolTip = "Maximize";
                _mainWindowViewModel.MaxButtonImagePath = "../Assets/Maximize-Uptime.png";
            }
        }

        private void Window_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The double-click toggles the window state only when the target is one of the named
            // title-bar elements (appBorder, melretroTitle, melretroImage, melretroText1,
            // melretroText2 or melretroVersion); each part checks for a null target first, and &&
            // binds before ||.
            if (e.MouseDevice.Target != null && e.MouseDevice.Target.GetType().Name == "Border" && ((Border)e.MouseDevice.Target).Name == "appBorder" || e.MouseDevice.Target != null && e.MouseDevice.Target.GetType().Name == "Grid" && ((Grid)e.MouseDevice.Target).Name == "melretroTitle" || e.MouseDevice.Target != null && e.MouseDevice.Target.GetType().Name == "Image" && ((Image)e.MouseDevice.Target).Name == "melretroImage" || e.MouseDevice.Target != null && e.MouseDevice.Target.GetType().Name == "TextBlock" && (((TextBlock)e.MouseDevice.Target).Name == "melretroText1" || ((TextBlock)e.MouseDevice.Target).Name == "melretroText2") || e.MouseDevice.Target != null && e.MouseDevice.Target.GetType().Name == "TextBlock" && ((TextBlock)e.MouseDevice.Target).Name == "melretroVersion")
            {
                // The returned image path is ignored here; only the tooltip is updated directly.
                ChangeWindowState();
            }
        }

        /// <summary>
        /// Any state other than Maximized, including Minimized, leads to Maximized. The method
        /// returns the icon path for the button's next action: "Maximize-Uptime" after restoring
        /// and "Restore-Icon-Green" after maximizing.
        /// </summary>
        private string ChangeWindowState()
        {
            string maxRestButtonString = string.Empty;
            if (WindowState == WindowState.Maximized)
            {
                WindowState = WindowState.Normal;
                maxRestButtonString = "../Assets/Maximize-Uptime.png";
                maxRestBtn.ToolTip = "Maximize";
            }
            else
            {
                WindowState = WindowState.Maximized;
                maxRestButtonString = "../Assets/Restore-Icon-Green.png";
                maxRestBtn.ToolTip = "Restore";
            }
            return maxRestButtonString;
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // This matches the message named by SingleInstance.WM_SHOWFIRSTINSTANCE, which a
            // second launch sends through ShowFirstInstance in App.OnStartup.
            if (msg == SingleInstance.WM_SHOWFIRSTINSTANCE)
            {
                WinApi.ShowToFront(hwnd);
            }

            // handled is left false and zero is returned, so every message, including this one,
            // still gets default processing.
            return IntPtr.Zero;
        }
    }
}
