/*
 * Holds the state the main window binds to: three flags that put a mark on the Level Up, Resources
 * and More Free Tools tabs, the image path of the maximize button, and commands for the tab and
 * window buttons. The flags follow the notification routine's update event, which the constructor
 * subscribes to when the container gives a routine; each setter raises PropertyChanged so the
 * bindings refresh. Every command is made on its first read and then kept. Each command looks up
 * the main window view through the container every time it runs, so that view has to be registered
 * before any button is pressed.
 */
using System.Windows.Input;
using DorvaRel.Helper;
using DorvaRel.Interfaces.Models;
using DorvaRel.Interfaces.ViewModels;
using DorvaRel.Interfaces.Views;
using DorvaRel.Models;

namespace DorvaRel.ViewModels
{
    /// <summary>
    /// View model of the main window: the tab buttons, the window buttons and the new-content marks
    /// of the three page tabs
    /// </summary>
    public class MainWindowViewModel : ViewModelBase, IMainWindowViewModel
    {
        private bool _levelUpNotification;
        private bool _resourcesNotification;
        private bool _moreFreeToolsNotification;
        /// <summary>
        /// This is the image shown at start. MaximizeCommand then replaces it with whatever path
        /// the view's MaximizeWindow returns, so the view chooses the image for each window state.
        /// </summary>
        private string _maxButtonImagePath = "../Assets/Maximize-Uptime.png";
        private ICommand _dashBoardCommand;
        private ICommand _levelUpCommand;
        private ICommand _resourcesCommand;
        private ICommand _moreFreeToolsCommand;
        private ICommand _minimizeCommand;
        private ICommand _maximizeCommand;
        private ICommand _exitCommand;

        /// <summary>
        /// Constructor for MainWindowViewModel: the marks follow the notification routine
        /// </summary>
        public MainWindowViewModel()
        {
            // The null check covers a container that gives no routine; in that case this
            // constructor attaches no handler, and the three marks stay false unless they are set
            // some other way.
            var notificationRoutine = MelretroAppContainer.ResolveInstance<INotificationRoutine>();
            if (notificationRoutine != null)
            {
                notificationRoutine.OnUpdateReceived += NotificationRoutine_OnUpdateReceived;
            }
        }

        /// <summary>
        /// The setters raise PropertyChanged even when the value does not change, so an update that
        /// repeats the same value still notifies the bindings.
        /// </summary>
        public bool LevelUpNotification
        {
            get { return _levelUpNotification; }
            set
            {
                _levelUpNotification = value;
                NotifyPropertyChanged(nameof(LevelUpNotification));
            }
        }

        public bool ResourcesNotification
        {
            get { return _resourcesNotification; }
            set
            {
                _resourcesNotification = value;
                NotifyPropertyChanged(nameof(ResourcesNotification));
            }
        }

        public bool MoreFreeToolsNotification
        {
            get { return _moreFreeToolsNotification; }
            set
            {
                _moreFreeToolsNotification = value;
                NotifyPropertyChanged(nameof(MoreFreeToolsNotification));
            }
        }

        public string MaxButtonImagePath
        {
            get { return _maxButtonImagePath; }
            set
            {
                _maxButtonImagePath = value;
                NotifyPropertyChanged(nameof(MaxButtonImagePath));
            }
        }

        public ICommand DashBoardCommand
        {
            // The parameter x is ignored. The four tab commands differ only in the MainTabs value
            // they pass to ShowTab.
            get { return _dashBoardCommand ?? (_dashBoardCommand = new RelayCommand(x => MainWindowView.ShowTab(MainTabs.Dashboard))); }
        }

        public ICommand LevelUpCommand
        {
            get { return _levelUpCommand ?? (_levelUpCommand = new RelayCommand(x => MainWindowView.ShowTab(MainTabs.LevelUp))); }
        }

        public ICommand ResourcesCommand
        {
            get { return _resourcesCommand ?? (_resourcesCommand = new RelayCommand(x => MainWindowView.ShowTab(MainTabs.Resources))); }
        }

        public ICommand MoreFreeToolsCommand
        {
            get { return _moreFreeToolsCommand ?? (_moreFreeToolsCommand = new RelayCommand(x => MainWindowView.ShowTab(MainTabs.MoreFreeTools))); }
        }

        public ICommand MinimizeCommand
        {
            get { return _minimizeCommand ?? (_minimizeCommand = new RelayCommand(x => MainWindowView.MinimizeWindow())); }
        }

        public ICommand MaximizeCommand
        {
            // False is passed to MaximizeWindow, and the returned path goes through the
            // MaxButtonImagePath setter, so the button image rebinds after each click.
            get { return _maximizeCommand ?? (_maximizeCommand = new RelayCommand(x => MaxButtonImagePath = MainWindowView.MaximizeWindow(false))); }
        }

        public ICommand ExitCommand
        {
            get { return _exitCommand ?? (_exitCommand = new RelayCommand(x => MainWindowView.ExitWindow())); }
        }

        /// <summary>
        /// The main window registers after this view model is made, so it is resolved when used
        /// </summary>
        private IMainWindowView MainWindowView
        {
            get { return MelretroAppContainer.ResolveInstance<IMainWindowView>(); }
        }

        /// <summary>
        /// isFirstRun is not read here. An update with (true, any, Resources) sets
        /// ResourcesNotification to true. Any other tab value, such as Dashboard, matches no case
        /// and changes no flag, so the dashboard tab never gets a mark this way.
        /// </summary>
        private void NotificationRoutine_OnUpdateReceived(bool showNotification, bool isFirstRun, MainTabs notifyTo)
        {
            switch (notifyTo)
            {
                case MainTabs.LevelUp:
                    LevelUpNotification = showNotification;
                    break;
                case MainTabs.Resources:
                    ResourcesNotification = showNotification;
                    break;
                case MainTabs.MoreFreeTools:
                    MoreFreeToolsNotification = showNotification;
                    break;
            }
        }
    }
}
